namespace DorlaNia.Payment.Api.Services.Interfaces.Http
{
    /// <summary>
    /// Common for all type of IHttpService and IHttpClientProvider.
    /// It all implemented by it's generic type one by one
    /// </summary>
    /// <typeparam name="THttpClient">IHttpClientProvider</typeparam>
    public interface IHttpServiceFactory<THttpClient> where THttpClient : IHttpClientProvider
    {
        /// <summary>
        /// Returns a service bound to the client of provider THttpClient.
        /// </summary>
        IHttpService GetHttpService();
    }
}
