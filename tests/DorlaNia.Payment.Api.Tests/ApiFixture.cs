/*
 * Starts two processes for the "api" collection, the gateway process and the API, against a
 * database seeded with partner P1 holding 10000 and two upstream accounts, each with its own API
 * key. The API receives its connection string and a fresh log directory through environment
 * variables, so tests can check both its database rows and the log files it writes. Sql, Query,
 * Balance and TopupStatus read and write that database directly. Call sends requests with partner
 * headers. Dispose kills both process trees when the collection ends.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dapper;
using Npgsql;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    /// <summary>
    /// Test classes marked with this collection share one fixture, and xUnit runs them one after
    /// another, so a test can compare P1's balance before and after its own calls.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture> { }

    /// <summary>
    /// A fresh database, the gateway stand-in on 127.0.0.1:5080 and the API on 127.0.0.1:5000 (the
    /// addresses src/appsettings.json names), with partner P1 and the two upstream accounts.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        public const string Api = "http://127.0.0.1:5000/", StandIn = "http://127.0.0.1:5080/";
        /// <summary>
        /// Field initializers run before the constructor body, so the connection string is set when
        /// the seed SQL runs.
        /// </summary>
        public readonly string ConnectionString = TestDatabase.Create("dorlania_jobs");
        /// <summary>
        /// A new directory name for each run means log files from earlier runs cannot satisfy a log
        /// assertion.
        /// </summary>
        public readonly string LogPath = Path.Combine(Path.GetTempPath(), "dorlania-logs-" + Guid.NewGuid().ToString("N"));
        public readonly HttpClient Http = new HttpClient();
        readonly List<Process> _processes = new();

        public ApiFixture()
        {
            Sql(@"INSERT INTO partners (usercode, name, email, mobile, avail_balance) VALUES
                    ('P1', 'Partner One', 'p1@example.com', '9000000001', 10000),
                    ('DN-UPSTREAM', 'DorlaNia upstream', 'dn@example.com', '9000000002', 0),
                    ('NV-UPSTREAM', 'NorlaVik upstream', 'nv@example.com', '9000000003', 0);
                  INSERT INTO client_configurations (usercode, api_key) VALUES
                    ('P1', 'p1-key'), ('DN-UPSTREAM', 'dn-upstream-key'), ('NV-UPSTREAM', 'nv-upstream-key')");
            // The gateway process starts first, so it already answers when the API starts.
            Start("stubs/GatewayStandIn", "GatewayStandIn.dll", StandIn, new());
            // Double underscores map to nested configuration keys, so the API sees these as
            // ConnectionStrings:Default and AppSettings:LoggingPath.
            Start("src", "DorlaNia.Payment.Api.dll", Api, new()
            {
                ["ConnectionStrings__Default"] = ConnectionString,
                ["AppSettings__LoggingPath"] = LogPath
            });
        }

        void Start(string project, string dll, string url, Dictionary<string, string> environment)
        {
            // Takes the first matching dll anywhere under the project's bin folder, whatever build
            // configuration produced it.
            var path = Directory.GetFiles(Path.Combine(TestDatabase.Root, project, "bin"), dll, SearchOption.AllDirectories).First();
            // Output is redirected and read asynchronously so the child's output pipe keeps
            // draining and never fills.
            var start = new ProcessStartInfo("dotnet", $"\"{path}\" --urls {url}") { WorkingDirectory = Path.GetDirectoryName(path), RedirectStandardOutput = true };
            foreach (var (key, value) in environment)
                start.Environment[key] = value;
            var process = Process.Start(start);
            process.BeginOutputReadLine();
            _processes.Add(process);
            // Polls up to 100 times with 200 ms pauses, about 20 seconds in all. Any HTTP answer,
            // even an error status, counts as started, because only connection failures are
            // caught.
            for (var i = 0; i < 100; i++)
            {
                try { Http.GetAsync(url).GetAwaiter().GetResult(); return; }
                catch (HttpRequestException) { Thread.Sleep(200); }
            }
            throw new Exception(project + " did not start");
        }

        public int Sql(string sql, object args = null)
        {
            using var db = new NpgsqlConnection(ConnectionString);
            // Returns the number of rows affected.
            return db.Execute(sql, args);
        }

        public T Query<T>(string sql, object args = null)
        {
            using var db = new NpgsqlConnection(ConnectionString);
            // Yields default when no row matches: Balance gives 0 for an unknown usercode and
            // TopupStatus gives null for an unknown id.
            return db.QueryFirstOrDefault<T>(sql, args);
        }

        public decimal Balance(string usercode = "P1") => Query<decimal>("SELECT avail_balance FROM partners WHERE usercode = @usercode", new { usercode });

        public string TopupStatus(long topupId) => Query<string>("SELECT status FROM partner_topups WHERE topup_id = @topupId", new { topupId });

        /// <summary>
        /// Calls the API as a partner (usercode and x-api-key headers) and reads the JSON answer.
        /// </summary>
        public async Task<JsonNode> Call(string path, object body = null, string accessMode = null, string usercode = "P1", string key = "p1-key", string url = Api)
        {
            // A null body means GET; any other body means POST.
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url + path);
            request.Headers.Add("usercode", usercode);
            request.Headers.Add("x-api-key", key);
            if (accessMode != null)
                request.Headers.Add("access-mode", accessMode);
            // Ready-made content such as form data is sent unchanged; any other object is
            // serialized as JSON.
            if (body is HttpContent content)
                request.Content = content;
            else if (body != null)
                request.Content = JsonContent.Create(body);
            var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty answer gives null, and any other text that is not JSON makes Parse throw.
            return text.Length == 0 ? null : JsonNode.Parse(text);
        }

        public void Dispose()
        {
            foreach (var process in _processes)
                process.Kill(true);
        }
    }
}
