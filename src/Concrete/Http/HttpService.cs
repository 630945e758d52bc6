/*
 * Wraps one HttpClient, handed in already configured by a provider, with typed GET, POST, PUT and
 * DELETE helpers. Each helper sends the request and passes the response to LogRequest. It then
 * turns a success body into the requested type through Deserialise, and returns default on any
 * non-success status, so callers must treat null or zero as failure. Request bodies are built from
 * the payload type: form and multipart content pass through, strings go as they are, and any other
 * object is JSON-serialized. Transport errors from HttpClient are not caught and reach the caller.
 */
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Nexus.Helpers;

namespace DorlaNia.Payment.Api.Services.Concrete.Http
{
    public class HttpService(HttpClient httpClient) : IHttpService
    {
        private readonly HttpClient _httpClient = httpClient;

        /// <summary>
        /// Returns the same client the helpers use, so headers changed on it affect all later
        /// calls.
        /// </summary>
        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }

        public async Task<T> GetAsync<T>(string url, string? transactionId = null)
        {
            var responseHTTP = await _httpClient.GetAsync(url);
            await LogRequest(transactionId, responseHTTP);
            if (responseHTTP.IsSuccessStatusCode)
            {
                return await Deserialise<T>(responseHTTP);
            }
            else
            {
                // A failed status yields default: null for reference types and zero or false for
                // value types. The status code itself is not exposed.
                return default;
            }
        }

        public async Task<T> DeleteAsync<T>(string url, string? transactionId = null)
        {
            var responseHTTP = await _httpClient.DeleteAsync(url);
            await LogRequest(transactionId, responseHTTP);
            if (responseHTTP.IsSuccessStatusCode)
            {
                return await Deserialise<T>(responseHTTP);
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Sends a POST with no body: data is null, so the content stays null.
        /// </summary>
        public Task<T> PostAsync<T>(string url, string? transactionId = null)
        {
            return PostAsync<string, T>(url, null!, "application/json", transactionId);
        }

        /// <summary>
        /// Sends the string exactly as given, with the given content type, instead of JSON-encoding
        /// it again.
        /// </summary>
        public Task<T> PostAsync<T>(string url, string data, string contentType = "application/json", string? transactionId = null)
        {
            return PostAsync<string, T>(url, data, contentType, transactionId);
        }

        public async Task<T1> PostAsync<T, T1>(string url, T data, string contentType = "application/json", string? transactionId = null, string? accessToken = null)
        {
            HttpContent httpContent = null!;
            string dataSerialized = string.Empty;
            if (data != null)
            {
                // Types are matched by simple name only. Form content is sent unchanged, and its
                // text is read into dataSerialized.
                if (typeof(T).Name == typeof(FormUrlEncodedContent).Name)
                {
                    httpContent = data as FormUrlEncodedContent;
                    dataSerialized = await httpContent.ReadAsStringAsync();
                }
                else if (typeof(T).Name == typeof(MultipartFormDataContent).Name)
                {
                    // Multipart content is sent as is and is not read, so dataSerialized stays
                    // empty.
                    httpContent = data as MultipartFormDataContent;
                }
                else
                {
                    // A string payload is sent raw. Any other object goes through System.Text.Json
                    // with default options; for example, an object with Id 5 becomes {"Id":5}.
                    if (typeof(T).Name == typeof(string).Name)
                        dataSerialized = data.ToString();
                    else
                        dataSerialized = JsonSerializer.Serialize(data);
                    httpContent = new StringContent(dataSerialized, Encoding.UTF8, contentType);
                }

            }
            // The header goes on this request alone, not on the shared client's defaults.
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = httpContent };
            // A null or whitespace-only token adds no header. The token is used as the whole
            // Authorization value, so any scheme prefix must already be part of it.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                request.Headers.Add("Authorization", accessToken);
            }
            var responseHTTP = await _httpClient.SendAsync(request);
            await LogRequest(transactionId, responseHTTP);
            if (responseHTTP.IsSuccessStatusCode)
            {
                return await Deserialise<T1>(responseHTTP);
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Follows the POST body rules for form content, strings and other objects, but takes no
        /// access token and sends through PutAsync.
        /// </summary>
        public async Task<T1> PutAsync<T, T1>(string url, T data, string contentType = "application/json", string? transactionId = null)
        {
            HttpContent httpContent = null!;
            string dataSerialized = string.Empty;
            if (data != null)
            {

                if (typeof(T).Name == typeof(FormUrlEncodedContent).Name)
                {
                    httpContent = data as FormUrlEncodedContent;
                    dataSerialized = await httpContent.ReadAsStringAsync();
                }
                else
                {
                    if (typeof(T).Name == typeof(string).Name)
                        dataSerialized = data.ToString();
                    else
                        dataSerialized = JsonSerializer.Serialize(data);
                    httpContent = new StringContent(dataSerialized, Encoding.UTF8, contentType);
                }

            }
            var responseHTTP = await _httpClient.PutAsync(url, httpContent);
            await LogRequest(transactionId, responseHTTP);
            if (responseHTTP.IsSuccessStatusCode)
            {
                return await Deserialise<T1>(responseHTTP);
            }
            else
            {
                return default;
            }
        }

        private async Task<T> Deserialise<T>(HttpResponseMessage httpResponse)
        {
            try
            {
                // The body is read as text first. For a string target it is returned unchanged;
                // otherwise it goes to the shared System.Text.Json helper.
                string responseValue = await httpResponse.Content.ReadAsStringAsync();

                if (typeof(T).Name == typeof(string).Name)
                {
                    return (T)Convert.ChangeType(responseValue, typeof(T));
                }
                return HelperMethods.DeserializeWithSystemText<T>(responseValue);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any exception while reading the request or the response is swallowed, so this step never
        /// fails a call.
        /// </summary>
        private async Task LogRequest(string? referenceId, HttpResponseMessage httpResponse, string? requestData = null)
        {
            try
            {
                var url = httpResponse.RequestMessage.RequestUri?.ToString();
                var headers = httpResponse.RequestMessage.Headers;
                var headerString = headers?.SerializeWithSystemText();

                var requestContent = httpResponse.RequestMessage.Content;
                if (requestContent != null)
                {
                    var requestBody = await httpResponse.RequestMessage.Content?.ReadAsStringAsync();
                }


                var responseBody = await httpResponse.Content?.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // Ignore logging exceptions
            }
        }

        /// <summary>
        /// Unlike GetAsync, builds its own request message, so an Authorization value can be
        /// attached to this call only.
        /// </summary>
        public async Task<T> GetAsyncV2<T>(string url, string? accessToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                request.Headers.Add("Authorization", accessToken);
            }
            var responseHTTP = await _httpClient.SendAsync(request);
            await LogRequest("transactionId", responseHTTP);
            if (responseHTTP.IsSuccessStatusCode)
            {
                return await Deserialise<T>(responseHTTP);
            }
            else
            {
                return default;
            }
        }
    }
}
