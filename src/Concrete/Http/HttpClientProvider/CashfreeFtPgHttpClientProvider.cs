/*
 * Supplies a new factory-made client on each call, aimed at BaseUrl and carrying three default
 * headers: the client id, the secret and an API version taken from the config's Vesrion value.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class CashfreeFtPgHttpClientProvider(IHttpClientFactory httpClientFactory, CashfreeConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly CashfreeConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BaseUrl);
            client.DefaultRequestHeaders.Add("x-client-id", _configModel.ClientId);
            client.DefaultRequestHeaders.Add("x-client-secret", _configModel.Secret);
            // The version is a default header, so every request made with this client sends the
            // same version.
            client.DefaultRequestHeaders.Add("x-api-version", _configModel.Vesrion);
            return client;
        }
    }
}
