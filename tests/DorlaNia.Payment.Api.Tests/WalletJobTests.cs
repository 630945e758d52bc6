/*
 * Runs end-to-end checks against the running API through the shared ApiFixture. The tests cover
 * partner sign-in, transaction status lookup, wallet top-ups through EaseBuzz and Razorpay, and
 * the stored initiate info of a redirect checkout. Some tests seed rows straight into the database
 * with api.Query. Others pay orders at the gateway endpoint under ApiFixture.StandIn through
 * PayAtGateway, to get payment ids the API then looks up. Balance assertions compare the wallet
 * before and after a call.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    /// <summary>
    /// Tests in the "api" collection share one ApiFixture and run one after another under xUnit, so
    /// balance deltas are not mixed with other tests.
    /// </summary>
    [Collection("api")]
    public class WalletJobTests(ApiFixture api)
    {
        [Fact]
        public async Task SignIn_RefusesAWrongKeyOrAnUnknownPartner()
        {
            // Three failing cases are tried: a known partner with the wrong key, an unknown
            // usercode, and both values blank. Each one must be answered with 401.
            foreach (var (usercode, key) in new[] { ("P1", "wrong-key"), ("NOBODY", "p1-key"), ("", "") })
            {
                var response = await api.Http.SendAsync(new HttpRequestMessage(HttpMethod.Get, ApiFixture.Api + "api/v1/InstantPay/GetBillerCategoryAsync")
                { Headers = { { "usercode", usercode }, { "x-api-key", key } } });
                Assert.Equal(401, (int)response.StatusCode);
            }
            // The same endpoint called with api.Call's default credentials must succeed, so the
            // 401s above come from the credentials and not from the route.
            Assert.True((bool)(await api.Call("api/v1/InstantPay/GetBillerCategoryAsync"))["status"]);
        }

        [Fact]
        public async Task TransactionStatus_ByIdOrReference()
        {
            // Seeds a status 'S' transaction for partner P1 directly and takes the generated
            // tran_id, so the lookup depends on no other endpoint.
            var tranId = api.Query<long>(@"INSERT INTO transactions (partner_id, service_id, agency_id, tran_reference, tran_amount, status)
                SELECT id, 14, 6, 'REF-STATUS', 50, 'S' FROM partners WHERE usercode = 'P1' RETURNING tran_id");
            var byId = await api.Call("api/v1/Transaction/GetStatusAsync", new { TransactionId = tranId });
            Assert.Equal("REF-STATUS", (string)byId["data"]["tranReference"]);
            var byReference = await api.Call("api/v1/Transaction/GetStatusAsync", new { TransactionReference = "REF-STATUS" });
            Assert.Equal(tranId, (long)byReference["data"]["tranId"]);

            // An id of 0 with a whitespace-only reference counts as neither being given. The id
            // 999999 is expected to match no row in the fresh database.
            var neither = await api.Call("api/v1/Transaction/GetStatusAsync", new { TransactionId = 0, TransactionReference = " " });
            Assert.False((bool)neither["status"]);
            Assert.Equal("Please provide either TransactionId or TransactionReference for fetching status", (string)neither["message"]);
            Assert.Equal("No Record found", (string)(await api.Call("api/v1/Transaction/GetStatusAsync", new { TransactionId = 999999 }))["message"]);
        }

        [Fact]
        public async Task EaseBuzzTopup_GivesWebThePayUrlAndAppTheFieldsAndKey_ThenItsStatus()
        {
            // The same request is sent twice: once with the default access mode, which returns a
            // pay URL, and once as APP, which returns the form fields and key.
            var request = new { TxnId = "MY-REF-1", Amount = 150.5m, FirstName = "Asha", Email = "a@example.com", Mobile = "9000000001", SUrl = "http://127.0.0.1/done" };
            var web = (await api.Call("api/v1/Wallet/InitEasebuzzPGTransaction", request))["data"];
            Assert.Equal(1, (int)web["status"]);
            Assert.StartsWith("http://127.0.0.1:5080/easebuzz/pay/", (string)web["data"]);

            var app = (await api.Call("api/v1/Wallet/InitEasebuzzPGTransaction", request, accessMode: "APP"))["data"];
            Assert.Equal("Asha", (string)app["firstName"]);
            Assert.False(string.IsNullOrEmpty((string)app["eKey"]));
            // For APP, txnId carries the same number as transactionId, only as text.
            Assert.Equal((long)app["transactionId"], long.Parse((string)app["txnId"]));

            // Nothing has been paid, so the top-up stays pending as "P" and keeps the caller's own
            // TxnId as tranRef.
            var status = (await api.Call("api/v1/Wallet/GetTransactionStatus", new { TopupId = (long)web["transactionId"] }))["data"];
            Assert.Equal(("P", 150.5m, "MY-REF-1"), ((string)status["status"], (decimal)status["amount"], (string)status["tranRef"]));
            Assert.False((bool)(await api.Call("api/v1/Wallet/GetTransactionStatus", new { TopupId = 999999 }))["status"]);
        }

        /// <summary>
        /// Pays an order at the gateway endpoint with Basic auth of the gateway's key pair and
        /// returns the payment id from the reply.
        /// </summary>
        async Task<string> PayAtGateway(string orderId)
        {
            var pay = new HttpRequestMessage(HttpMethod.Post, ApiFixture.StandIn + $"razorpay/orders/{orderId}/pay") { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            pay.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("rzp_test_dorlania:razorpay-secret")));
            return (string)JsonNode.Parse(await (await api.Http.SendAsync(pay)).Content.ReadAsStringAsync())["id"];
        }

        [Fact]
        public async Task RazorpayTopup_PaidByCard_IsLookedUpAndApprovedOnce()
        {
            var order = (await api.Call("api/v1/Razorpay/InitiateTransaction", new { Amount = 250m, Email = "a@example.com", Mobile = "9000000001" }))["data"];
            Assert.Equal("rzp_test_dorlania", (string)order["razorpayKey"]);
            var topupId = (long)order["topupId"];
            var paymentId = await PayAtGateway((string)order["orderId"]);

            var detail = await api.Call("api/v1/Razorpay/GetRazorpayTransactionDetail?transactionId=" + paymentId);
            Assert.True((bool)detail["status"]);
            Assert.Equal((topupId, true, "captured"), ((long)detail["data"]["topupId"], (bool)detail["data"]["captured"], (string)detail["data"]["razorpayTxnStatus"]));

            // Approving the same top-up a second time must answer "Invalid Topup Id" and leave the
            // balance at before + 250, so the credit is applied once.
            var before = api.Balance();
            var approve = new { TopupId = topupId, TransactionId = paymentId, OrderId = (string)order["orderId"] };
            var approved = (await api.Call("api/v1/Razorpay/ManualUpdateRazorpayTransaction", approve))["data"];
            Assert.Equal((true, "Updated"), ((bool)approved["status"], (string)approved["message"]));
            Assert.Equal(before + 250m, api.Balance());
            Assert.Equal("Invalid Topup Id", (string)(await api.Call("api/v1/Razorpay/ManualUpdateRazorpayTransaction", approve))["data"]["message"]);
            Assert.Equal(before + 250m, api.Balance());
        }

        [Fact]
        public async Task Razorpay_RefusesAPaymentOfAnotherOrder()
        {
            var first = (await api.Call("api/v1/Razorpay/InitiateTransaction", new { Amount = 10m }))["data"];
            var second = (await api.Call("api/v1/Razorpay/InitiateTransaction", new { Amount = 10m }))["data"];
            var paymentOfSecond = await PayAtGateway((string)second["orderId"]);
            // The payment belongs to the second order, so approving the first top-up with it must
            // fail, and the first top-up must stay pending.
            var refused = (await api.Call("api/v1/Razorpay/ManualUpdateRazorpayTransaction", new { TopupId = (long)first["topupId"], TransactionId = paymentOfSecond }))["data"];
            Assert.False((bool)refused["status"]);
            Assert.Equal("P", api.TopupStatus((long)first["topupId"]));

            // The order is created straight at the gateway, bypassing InitiateTransaction, so no
            // top-up refers to it and its payment cannot be matched. The expected message must
            // match character for character.
            var unknownOrder = (string)JsonNode.Parse(await (await api.Http.SendAsync(new HttpRequestMessage(HttpMethod.Post, ApiFixture.StandIn + "razorpay/orders")
            {
                Content = new StringContent("{\"amount\":100,\"currency\":\"INR\",\"receipt\":\"r\"}", Encoding.UTF8, "application/json"),
                Headers = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("rzp_test_dorlania:razorpay-secret"))) }
            })).Content.ReadAsStringAsync())["id"];
            var lookup = await api.Call("api/v1/Razorpay/GetRazorpayTransactionDetail?transactionId=" + await PayAtGateway(unknownOrder));
            Assert.Equal("Invaild transaction id !", (string)lookup["message"]);
        }

        [Fact]
        public async Task InitiateInfo_FindsTheStoredTopupOfARedirect()
        {
            var initiated = (await api.Call("api/v1/AutoPePg/InitiatePayment", new { Name = "Asha", Amount = 75m, Email = "a@example.com", Mobile = "9000000001", RedirectUri = "http://127.0.0.1/back" }))["data"];
            // The initiate id is the text after "?redirect=" in the checkout URL.
            var initiateId = ((string)initiated["checkoutUrl"]).Split("?redirect=")[1];
            // These lookups pass key as an empty string and must still return the stored top-up
            // and redirect URI.
            var info = await api.Call("api/v1/PaymentGateway/GetPgInitiateInfo?initiateId=" + initiateId, key: "");
            Assert.Equal(((long)initiated["topupId"], "http://127.0.0.1/back"), ((long)info["data"]["topupId"], (string)info["data"]["redirectUri"]));
            Assert.StartsWith("http://127.0.0.1:5080/autope/checkout/", (string)info["data"]["paymentLink"]);
            // The same id also resolves through the UnlimitFtPg route, while a fresh random Guid
            // matches nothing.
            Assert.Equal(initiateId, (string)(await api.Call("api/v1/UnlimitFtPg/GetPgInitiateInfo?initiateId=" + initiateId, key: ""))["data"]["initiateId"]);
            Assert.False((bool)(await api.Call("api/v1/PaymentGateway/GetPgInitiateInfo?initiateId=" + Guid.NewGuid(), key: ""))["status"]);
        }
    }
}
