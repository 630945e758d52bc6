// Stand-in for the Razorpay .NET SDK (namespace Razorpay.Api), which no package registry serves.
// It talks HTTP to the gateway stand-in's Razorpay routes; the address comes from RAZORPAY_BASE_URL.
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Razorpay.Api
{
    public class RazorpayClient
    {
        internal static readonly HttpClient Http = new HttpClient();
        internal string BaseUrl { get; } = Environment.GetEnvironmentVariable("RAZORPAY_BASE_URL") ?? "http://127.0.0.1:5080/razorpay/";
        internal AuthenticationHeaderValue Auth { get; }

        public RazorpayClient(string key, string secret)
        {
            Auth = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret)));
            Order = new Order(this);
            Payment = new Payment(this);
        }

        public Order Order { get; }
        public Payment Payment { get; }

        /// <summary>
        /// Sends the request and gives the answer as a JObject, or null for a non-success status.
        /// </summary>
        internal JObject Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            request.Headers.Authorization = Auth;
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = Http.Send(request);
            // A non-success status gives null here, so Fetch returns null and Create throws a
            // plain Exception. The real SDK throws its own typed Razorpay errors instead.
            if (!response.IsSuccessStatusCode)
                return null;
            return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
    }

    public class Entity
    {
        protected readonly RazorpayClient _client;
        public dynamic Attributes { get; protected set; }

        protected Entity(RazorpayClient client, JObject attributes = null)
        {
            _client = client;
            Attributes = attributes;
        }

        public dynamic this[string key] => Attributes?[key];
    }

    public class Order : Entity
    {
        public Order(RazorpayClient client, JObject attributes = null) : base(client, attributes) { }

        public Order Create(Dictionary<string, object> data)
        {
            var answer = _client.Send(HttpMethod.Post, "orders", data) ?? throw new Exception("Order could not be created");
            return new Order(_client, answer);
        }
    }

    public class Payment : Entity
    {
        public Payment(RazorpayClient client, JObject attributes = null) : base(client, attributes) { }

        public Payment Fetch(string id)
        {
            var answer = _client.Send(HttpMethod.Get, "payments/" + Uri.EscapeDataString(id ?? ""));
            return answer == null ? null : new Payment(_client, answer);
        }
    }
}
