/*
 * Builds an IHttpService for one provider type T: each GetHttpService call asks the provider for a
 * client and wraps it in a new HttpService, so every service gets its own configured client.
 */
using DorlaNia.Payment.Api.Services.Interfaces.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Http
{
    public class HttpServiceFactory<T>(
        ILogger<HttpServiceFactory<T>> logger,
        ILoggerFactory loggerFactory,
        T httpClientProvider) : IHttpServiceFactory<T> where T : IHttpClientProvider
    {
        private readonly ILogger<HttpServiceFactory<T>> _logger = logger;
        private readonly ILoggerFactory _loggerFactory = loggerFactory;
        private readonly T _httpClientProvider = httpClientProvider;
        public IHttpService GetHttpService()
        {
            var httpClient = _httpClientProvider.GetHttpClient();
            return new HttpService(httpClient);
        }
    }
}
