/*
 * Builds an HttpClient whose base address comes from the injected config model, with no default
 * headers.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;

public class EaseBuzzHttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly EaseBuzzConfigModel _configModel;
    
    public EaseBuzzHttpClientProvider(IHttpClientFactory httpClientFactory, EaseBuzzConfigModel configModel)
    {
        _httpClientFactory = httpClientFactory;
        _configModel = configModel;
    }

    public HttpClient GetHttpClient()
    {
        // A new client per call, so relative request paths resolve against BaseUrl; an empty or
        // relative BaseUrl makes the Uri constructor throw.
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_configModel.BaseUrl);
        return client;
    }
}
