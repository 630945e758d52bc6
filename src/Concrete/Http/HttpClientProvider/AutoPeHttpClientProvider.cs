/*
 * Hands out clients for the AutoPe calls: each GetHttpClient call creates a new client from the
 * factory, sets the configured base address and adds the x-client-id and x-client-secret default
 * headers.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using System.Net.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class AutoPeHttpClientProvider(IHttpClientFactory httpClientFactory, AutoPeConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly AutoPeConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            // new Uri throws if BaseUrl is null or not an absolute URI, so a bad config fails
            // here.
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            client.DefaultRequestHeaders.Add("x-client-id", _configModel.ClientId);
            client.DefaultRequestHeaders.Add("x-client-secret", _configModel.ClientSecret);
            return client;
        }
    }
}
