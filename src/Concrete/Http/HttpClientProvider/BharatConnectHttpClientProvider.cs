/*
 * Supplies a new factory-made client on each call, with the configured BaseUrl as its base address
 * and no default headers, so any authentication has to be added per request by the caller.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class BharatConnectHttpClientProvider(IHttpClientFactory httpClientFactory, BharatConnectConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly BharatConnectConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            return client;
        }
    }
}
