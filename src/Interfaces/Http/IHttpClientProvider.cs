using System.Net.Http;

namespace DorlaNia.Payment.Api.Services.Interfaces.Http
{
    /// <summary>
    /// Common IHttpClientProvider interface.
    /// This interface declaration used by all type of IHttpClientProvider for DIP injection.
    /// </summary>
    public interface IHttpClientProvider
    {
        /// <summary>
        /// To get the HttpClient by using IHttpClientFactory
        /// </summary>
        /// <returns></returns>
        HttpClient GetHttpClient();
    }
}
