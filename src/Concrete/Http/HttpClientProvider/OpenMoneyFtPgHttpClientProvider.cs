/*
 * Builds an HttpClient with a configured base address whose every request carries an Authorization
 * header.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;

public class OpenMoneyFtPgHttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly OpenMoneyConfig _configModel;
    
    public OpenMoneyFtPgHttpClientProvider(IHttpClientFactory httpClientFactory, OpenMoneyConfig configModel)
    {
        _httpClientFactory = httpClientFactory;
        _configModel = configModel;
    }

    public HttpClient GetHttpClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_configModel.BaseUrl); 
        // The header value is "Bearer " followed by the API key and secret joined by a colon, sent
        // as plain text with no encoding.
        client.DefaultRequestHeaders.Add("Authorization", "Bearer "+ _configModel.ApiKey+":"+_configModel.ApiSecret);
        
        return client;
    }
}
