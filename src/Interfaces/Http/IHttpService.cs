/*
 * Declares the HTTP calls used by the payment services, each returning its result as the type
 * argument, with optional transaction id and access token parameters. POST comes without a body,
 * with a pre-serialized string body and content type, or with a typed body and a separate result
 * type.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Interfaces.Http
{
    public interface IHttpService
    {
        HttpClient GetHttpClient();

        Task<T> GetAsync<T>(string url, string transactionId = null);
        Task<T> DeleteAsync<T>(string url, string transactionId = null);

        Task<T> PostAsync<T>(string url, string transactionId = null);
        Task<T> PostAsync<T>(string url, string data, string contentType = "application/json", string transactionId = null);
        Task<T1> PostAsync<T, T1>(string url, T data, string contentType = "application/json", string transactionId = null, string accessToken = null);

        Task<T1> PutAsync<T, T1>(string url, T data, string contentType = "application/json", string transactionId = null);


      
        Task<T> GetAsyncV2<T>(string url, string accessToken = null);
    }
}
