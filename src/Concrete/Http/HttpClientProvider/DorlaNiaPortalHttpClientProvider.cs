/*
 * Supplies a new factory-made client on each call whose only setting is the configured BaseUrl. It
 * adds no headers, so requests go out with whatever the caller attaches.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class DorlaNiaPortalHttpClientProvider(IHttpClientFactory httpClientFactory, DorlaNiaPortalConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly DorlaNiaPortalConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            return client;
        }
    }
}
