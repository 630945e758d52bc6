/*
 * Supplies clients for the BX payout calls: each call makes a new client from the factory, points
 * it at BXUrl and adds the apiToken header, so relative request paths resolve against BXUrl.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider
{
    public class BXPayoutHttpClientProvider(IHttpClientFactory httpClientFactory, BXPayoutConfig configModel) : IHttpClientProvider
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly BXPayoutConfig _configModel = configModel;

        public HttpClient GetHttpClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_configModel.BXUrl);
            client.DefaultRequestHeaders.Add("apiToken", _configModel.BXToken);

            return client;
        }
    }
}
