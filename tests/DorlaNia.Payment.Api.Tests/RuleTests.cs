/*
 * Unit-tests helpers without the API running. HttpService is tested over a RecordingHandler that
 * answers with a fixed status and body. The other tests cover Helper's JSON-to-DataSet conversion,
 * SHAEncrypt's output formats, LoggingService's file naming and HttpContextHelper's request
 * readers. Each HttpService check reads only the last request the handler recorded, so every
 * assertion has to follow the call it refers to.
 */
using System.Net;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Services.Concrete;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http;
using Microsoft.AspNetCore.Http;
using Nexus.Models.Settings;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Answers every request with the given status and body, and keeps what was sent.
        /// </summary>
        class RecordingHandler(HttpStatusCode status, string body) : HttpMessageHandler
        {
            /// <summary>
            /// Overwritten on every request, so they always describe the most recent one.
            /// </summary>
            public string ContentType, Body, Authorization;

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            {
                Authorization = request.Headers.Authorization?.ToString();
                ContentType = request.Content?.Headers.ContentType?.MediaType;
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                // RequestMessage is set so the response links back to the request that produced
                // it.
                return new HttpResponseMessage(status) { Content = new StringContent(body), RequestMessage = request };
            }
        }

        class Sample { public string Name { get; set; } public int Count { get; set; } }

        static (HttpService, RecordingHandler) Service(HttpStatusCode status = HttpStatusCode.OK, string body = "{\"name\":\"x\",\"count\":2}")
        {
            var handler = new RecordingHandler(status, body);
            // The BaseAddress lets the tests pass relative paths such as "a".
            return (new HttpService(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") }), handler);
        }

        [Fact]
        public async Task HttpService_ChoosesTheBodyByTheDataType()
        {
            var (service, handler) = Service();
            await service.PostAsync<FormUrlEncodedContent, string>("a", new FormUrlEncodedContent(new Dictionary<string, string> { ["k"] = "v w" }));
            // Form content keeps the form media type, and the space is encoded as a plus.
            Assert.Equal(("application/x-www-form-urlencoded", "k=v+w"), (handler.ContentType, handler.Body));

            // A string body is sent as it is, with the media type given.
            await service.PostAsync<string, string>("a", "raw text", "text/plain");
            Assert.Equal(("text/plain", "raw text"), (handler.ContentType, handler.Body));

            var answer = await service.PostAsync<Sample, Sample>("a", new Sample { Name = "n", Count = 1 });
            // Objects go out as JSON with property names unchanged, and the lower-case names in
            // the answer still bind to Name and Count.
            Assert.Equal(("application/json", "{\"Name\":\"n\",\"Count\":1}"), (handler.ContentType, handler.Body));
            Assert.Equal(("x", 2), (answer.Name, answer.Count));
        }

        [Fact]
        public async Task HttpService_AnswersDefaultOnANonSuccessStatus()
        {
            var (service, _) = Service(HttpStatusCode.BadRequest);
            // A 400 answer yields default: null for both the typed POST and the string GET.
            Assert.Null(await service.PostAsync<Sample, Sample>("a", new Sample()));
            Assert.Null(await service.GetAsync<string>("a"));
        }

        [Fact]
        public async Task HttpService_SendsAnAccessTokenWithItsOwnRequestOnly()
        {
            var (service, handler) = Service();
            await service.PostAsync<Sample, Sample>("a", new Sample(), accessToken: "Bearer one");
            Assert.Equal("Bearer one", handler.Authorization);
            await service.GetAsyncV2<Sample>("a", "Bearer two");
            Assert.Equal("Bearer two", handler.Authorization);
            await service.PostAsync<Sample, Sample>("a", new Sample());
            // A token from an earlier call is not kept, so a call without one sends no
            // Authorization header.
            Assert.Null(handler.Authorization);
        }

        [Fact]
        public void Helper_JsonStringToDataSet_PutsANestedObjectInItsOwnTable()
        {
            // Top-level values land in table 0, and the nested data object gets a table named
            // data.
            var ds = Helper.JsonStringToDataSet("{\"status\":\"SUCCESS\",\"message\":\"ok\",\"data\":{\"utr\":\"U1\",\"apiTxnId\":\"A1\"}}", 0);
            Assert.Equal("SUCCESS", ds.Tables[0].Rows[0]["status"]);
            Assert.Equal("U1", ds.Tables["data"].Rows[0]["utr"]);
            Assert.Equal("A1", ds.Tables["data"].Rows[0]["apiTxnId"]);
            // An empty object gives a table with no rows.
            Assert.Equal(0, Helper.JsonStringToDataTable("{}").Rows.Count);
        }

        [Fact]
        public void SHAEncrypt_GivesHexBase64OrNothing()
        {
            // The digests are compared as fixed strings; passing true as the third argument
            // upper-cases the hex.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Encryption_Decryption.SHAEncrypt("abc", "SHA256"));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Encryption_Decryption.SHAEncrypt("abc", "SHA256", true));
            // BASE64 as the fourth argument switches the output encoding.
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", Encryption_Decryption.SHAEncrypt("abc", "SHA256", false, "BASE64"));
            // With no algorithm named, the result is 128 hex characters, which is a 64-byte
            // digest.
            Assert.Equal(128, Encryption_Decryption.SHAEncrypt("abc").Length);
            // An unknown output format yields an empty string.
            Assert.Equal("", Encryption_Decryption.SHAEncrypt("abc", "SHA256", false, "BIN"));
        }

        [Fact]
        public void LoggingService_WritesOneFilePerActionAndDay_AndNothingWithoutAPath()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var logging = new LoggingService(new AppSettings { LoggingPath = path });
            logging.WriteLogToFile("Pay-REQ", "first");
            logging.WriteLogToFile("Pay-REQ", "second");
            logging.WriteLogToFile("Other", "third");
            // The file name lower-cases the action and adds today's date, so two actions give two
            // files and repeated writes append to the same file.
            var file = Path.Combine(path, $"lorratro_pay-req_{DateTime.Now:ddMMyyyy}.txt");
            Assert.Equal(2, Directory.GetFiles(path).Length);
            Assert.Contains("first", File.ReadAllText(file));
            Assert.Contains("second", File.ReadAllText(file));

            // With an empty LoggingPath the write does nothing and throws nothing.
            new LoggingService(new AppSettings { LoggingPath = "" }).WriteLogToFile("Pay-REQ", "lost");
            Assert.Equal(2, Directory.GetFiles(path).Length);
        }

        [Fact]
        public void HttpContextHelper_ReadsVersionUserDataAndAccessMode()
        {
            var context = new DefaultHttpContext();
            context.Request.Path = "/api/v1/Wallet/GetTransactionStatus";
            var helper = new HttpContextHelper(new HttpContextAccessor { HttpContext = context });
            // The version is read from the path segment that follows api.
            Assert.Equal("v1", helper.Version);
            // There is no user-data item yet, so UserData is null.
            Assert.Null(helper.UserData);
            // Without an access-mode header the mode is WEB.
            Assert.Equal("WEB", helper.AccessMode);

            // The helper reads the context on every access, so items and headers added after it
            // was built are still seen.
            context.Items["user-data"] = new SessionDataModel { UserId = 7, Usercode = "P7" };
            context.Request.Headers["access-mode"] = "app";
            Assert.Equal(7, helper.UserData.UserId);
            // The header value comes back upper-cased.
            Assert.Equal("APP", helper.AccessMode);
        }
    }
}
