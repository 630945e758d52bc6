/*
 * Builds an HttpClient with a configured base address and usercode, x-api-key and access-mode
 * default headers, so every request through it carries these credentials.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;

public class NorlaVikHttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly NorlaVikClientConfig _configModel;
    
    public NorlaVikHttpClientProvider(IHttpClientFactory httpClientFactory, NorlaVikClientConfig configModel)
    {
        _httpClientFactory = httpClientFactory;
        _configModel = configModel;
    }

    public HttpClient GetHttpClient()
    {
        // A fresh client per call, so the three headers are set once per client; a missing or
        // relative BaseUrl throws in the Uri constructor.
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_configModel.BaseUrl); 
        client.DefaultRequestHeaders.Add("usercode", _configModel.UserCode);
        client.DefaultRequestHeaders.Add("x-api-key", _configModel.ApiKey);
        client.DefaultRequestHeaders.Add("access-mode",_configModel.AccessMode);
        return client;
    }
}
