/*
 * Builds an HttpClient from the factory with the configured base address and no default headers.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;

public class UnlimitFtPgHttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UnlimitFtPgConfig _configModel;
    
    public UnlimitFtPgHttpClientProvider(IHttpClientFactory httpClientFactory, UnlimitFtPgConfig configModel)
    {
        _httpClientFactory = httpClientFactory;
        _configModel = configModel;
    }

    public HttpClient GetHttpClient()
    {
        // Created fresh on each call; BaseUrl must be an absolute URI or the Uri constructor
        // throws.
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_configModel.BaseUrl);
        
        return client;
    }
}
