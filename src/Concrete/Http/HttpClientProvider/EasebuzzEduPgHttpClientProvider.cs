/*
 * Supplies a new factory-made client on each call with the configured BaseUrl as its base address
 * and no default headers. new Uri throws when BaseUrl is missing or not absolute.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class EasebuzzEduPgHttpClientProvider(IHttpClientFactory httpClientFactory, EasebuzzEduPgConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly EasebuzzEduPgConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            return client;
        }
    }
}
