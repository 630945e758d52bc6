/*
 * Supplies a new factory-made client on each call, with BaseUrl as its base address and three
 * default headers: usercode, x-api-key and access-mode. All three come from the client config, so
 * every request sent through that client carries the same identity.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class DorlaNiaHttpClientProvider(IHttpClientFactory httpClientFactory, DorlaNiaClientConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly DorlaNiaClientConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            client.DefaultRequestHeaders.Add("usercode", _configModel.UserCode);
            client.DefaultRequestHeaders.Add("x-api-key", _configModel.ApiKey);
            client.DefaultRequestHeaders.Add("access-mode", _configModel.AccessMode);
            return client;
        }
    }
}
