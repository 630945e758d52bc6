/*
 * Builds an HttpClient with a configured base address and five identity headers: auth code, client
 * id, client secret, outlet id and endpoint IP, all from the injected config model.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;

public class InstantPayHttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly InstantPayConfigModel _configModel;
    
    public InstantPayHttpClientProvider(IHttpClientFactory httpClientFactory, InstantPayConfigModel configModel)
    {
        _httpClientFactory = httpClientFactory;
        _configModel = configModel;
    }

    public HttpClient GetHttpClient()
    {
        // Each call gets a fresh client from the factory, so adding default headers here does not
        // stack them across calls.
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_configModel.BaseUrl); 
        client.DefaultRequestHeaders.Add("X-Ipay-Auth-Code", _configModel.AuthCode);
        client.DefaultRequestHeaders.Add("X-Ipay-Client-Id", _configModel.ClientId);
        client.DefaultRequestHeaders.Add("X-Ipay-Client-Secret",_configModel.ClientSecret);
        client.DefaultRequestHeaders.Add("X-Ipay-Outlet-Id",_configModel.OutletId);
        client.DefaultRequestHeaders.Add("X-Ipay-Endpoint-Ip",_configModel.IPAddress);
        return client;
    }
}
