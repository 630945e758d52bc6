/*
 * Runs payment-gateway top-ups end to end as partner P1. An initiate route stores a pending top-up
 * and returns a checkout url, then the matching TxnNotify webhook is posted to the API in the form
 * the gateway would send. Settles wraps each webhook and asserts that the wallet moved by exactly
 * the top-up amount if the top-up became approved, and not at all otherwise, so each test pairs
 * rejected webhooks with an accepted one. Webhooks go out with an empty x-api-key. Further tests
 * check that upstream routes store the top-up under the calling partner with the expected service
 * id.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    [Collection("api")]
    public class GatewayJobTests(ApiFixture api)
    {
        /// <summary>
        /// Only the name and the amount vary between tests; the other fields are fixed.
        /// </summary>
        static object Payer(string name = "Asha", decimal amount = 100m) => new { Name = name, Amount = amount, Email = "a@example.com", Mobile = "9000000001", RedirectUri = "http://127.0.0.1/back" };

        async Task<(long TopupId, string OrderId)> Initiate(string route, decimal amount = 100m)
        {
            var data = (await api.Call("api/v1/" + route, Payer(amount: amount)))["data"];
            // The checkout url returned by the initiate route must carry a redirect query.
            Assert.Contains("?redirect=", (string)data["checkoutUrl"]);
            return ((long)data["topupId"], (string)data["orderId"]);
        }

        /// <summary>
        /// The webhook is sent with an empty x-api-key.
        /// </summary>
        async Task<JsonNode> Notify(string route, object body) => await api.Call("api/v1/" + route, body, key: "");

        /// <summary>
        /// Each call runs one webhook and tells whether the top-up was settled and the wallet credited.
        /// </summary>
        async Task<bool> Settles(long topupId, decimal amount, Func<Task> webhook)
        {
            var before = api.Balance();
            await webhook();
            // Status A means the top-up was approved.
            var settled = api.TopupStatus(topupId) == "A";
            // This assertion makes a webhook count as settled only if it also credited exactly the
            // given amount.
            Assert.Equal(settled ? before + amount : before, api.Balance());
            return settled;
        }

        [Fact]
        public async Task Initiate_RefusesAnEmptyName()
        {
            // Each of these routes must answer an empty name with the same message.
            foreach (var route in new[] { "AutoPePg/InitiatePayment", "CashfreeFtPg/InitiatePayment", "EasebuzzEduPg/InitiatePayment", "UnlimitFtPg/InitiatePayment",
                "DorlaNiaPg/CreateUnlimitFtPayment", "NorlaVikPg/InitiateOpenMoneyPayment", "DorlaNiaPortal/CreateUnlimit3Payment" })
                Assert.Equal("Invalid name", (string)(await api.Call("api/v1/" + route, Payer("")))["message"]);
        }

        [Fact]
        public async Task Cashfree_InitiateStoresThePendingTopup_AndItsWebhookSettlesIt()
        {
            var (topupId, orderId) = await Initiate("CashfreeFtPg/InitiatePayment");
            // A top-up started on CashfreeFtPg is stored under service 42 with the order id
            // returned to the caller.
            Assert.Equal((42, orderId), api.Query<(int, string)>("SELECT service_id, order_id FROM partner_topups WHERE topup_id = @topupId", new { topupId }));
            // Builds the webhook body. The order defaults to this test's order, and method is
            // either a card or a UPI object.
            object Webhook(double amount, object method, string order = null) => new
            {
                data = new
                {
                    order = new { order_id = order ?? orderId, order_amount = amount },
                    payment = new { cf_payment_id = 5001, payment_status = "SUCCESS", payment_message = "ok", bank_reference = "B1", payment_method = method }
                }
            };
            var card = new { card = new { card_number = "XXXX1111", card_network = "visa", card_type = "credit_card", card_sub_type = "R", card_bank_name = "HDFC" } };
            // An amount of 99 against a top-up of 100 does not settle, while the correct 100 does.
            Assert.False(await Settles(topupId, 100m, () => Notify("CashfreeFtPg/TxnNotify", Webhook(99, card))));
            Assert.True(await Settles(topupId, 100m, () => Notify("CashfreeFtPg/TxnNotify", Webhook(100, card))));

            // A second top-up checks that a UPI payment method also settles.
            var (upiTopupId, upiOrderId) = await Initiate("CashfreeFtPg/InitiatePayment");
            Assert.True(await Settles(upiTopupId, 100m, () => Notify("CashfreeFtPg/TxnNotify", Webhook(100, new { upi = new { upi_id = "asha@upi" } }, upiOrderId))));
        }

        [Fact]
        public async Task EasebuzzEdu_WebhookWithTheGatewaysHashSettles_AndAWrongHashDoesNot()
        {
            var (topupId, orderId) = await Initiate("EasebuzzEduPg/InitiatePayment");
            var form = new Dictionary<string, string>
            {
                ["txnid"] = orderId, ["amount"] = "100.00", ["status"] = "success", ["email"] = "a@example.com", ["firstname"] = "Asha", ["productinfo"] = "Payment",
                ["error"] = "", ["easepayid"] = "E1", ["bank_ref_num"] = "B1", ["cardnum"] = "XXXX1111", ["name_on_card"] = "Asha",
                ["card_details"] = "{\"bank_name\":\"HDFC\",\"card_brand\":\"VISA\"}"
            };
            // The ten udf fields are sent empty and still take part in the hash.
            for (var i = 1; i <= 10; i++)
                form["udf" + i] = "";
            // A hash of 0 is rejected: the webhook answers status false and nothing is credited.
            form["hash"] = "0";
            Assert.False(await Settles(topupId, 100m, async () => Assert.False((bool)(await Notify("EasebuzzEduPg/TxnNotify", new FormUrlEncodedContent(form)))["status"])));
            // The hash covers the salt, the status, the ten empty udf fields (hence eleven pipes),
            // email, first name, product info, amount, order id and key, in that order, using
            // SHAEncrypt's default algorithm.
            form["hash"] = Encryption_Decryption.SHAEncrypt("easebuzzedu-salt|success" + new string('|', 11) + "a@example.com|Asha|Payment|100.00|" + orderId + "|easebuzzedu-key");
            Assert.True(await Settles(topupId, 100m, () => Notify("EasebuzzEduPg/TxnNotify", new FormUrlEncodedContent(form))));
        }

        [Fact]
        public async Task OpenMoney_PaidWebhookSettles_AndAnUnpaidOneDoesNot()
        {
            var (topupId, orderId) = await Initiate("OpenMoneyPg/InitiatePayment");
            object Webhook(string status) => new
            {
                @event = "payment_token_paid", mtx = orderId, amount = 100, status,
                payment = new { id = "P1", payment_error_description = "", payment_instrument = new { type_name = "upi" }, bank_reference_details = new { pg_transaction_id = "PG1" } }
            };
            // A pending status does not settle, while paid does.
            Assert.False(await Settles(topupId, 100m, () => Notify("OpenMoneyPg/TxnNotify", Webhook("pending"))));
            Assert.True(await Settles(topupId, 100m, () => Notify("OpenMoneyPg/TxnNotify", Webhook("paid"))));
        }

        [Fact]
        public async Task Unlimit_CapturedCallbackSettles_AndAnUnknownOrderIsLogged()
        {
            var (topupId, orderId) = await Initiate("UnlimitFtPg/InitiatePayment");
            object Callback(string order) => new
            {
                merchant_order = new { id = order },
                payment_data = new { id = "U1", amount = "100", status = "CAPTURED" },
                card_account = new { masked_pan = "4111...1111", issuer = "HDFC", card_brand = "VISA", card_type = "CREDIT" }
            };
            // An unknown order id credits nothing and is written to the TxnNotify log.
            Assert.False(await Settles(topupId, 100m, () => Notify("UnlimitFtPg/TxnNotify", Callback("no-such-order"))));
            Assert.Contains("Requested order - no-such-order doesn't exist", File.ReadAllText(Path.Combine(api.LogPath, $"lorratro_unlimitftpgservice-txnnotify_{DateTime.Now:ddMMyyyy}.txt")));
            Assert.True(await Settles(topupId, 100m, () => Notify("UnlimitFtPg/TxnNotify", Callback(orderId))));
        }

        [Fact]
        public async Task Worldline_EncryptedWebhookSettlesAndAcknowledges_AndAMismatchedAmountEndsInZero()
        {
            var (topupId, orderId) = await Initiate("WorldlinePg/InitiatePayment");
            var (otherTopupId, otherOrderId) = await Initiate("WorldlinePg/InitiatePayment");
            // The stored payment link points at the gateway process's worldline pay path.
            Assert.StartsWith("http://127.0.0.1:5080/worldline/pay?", api.Query<string>("SELECT payment_link FROM partner_topups WHERE topup_id = @topupId", new { topupId }));
            async Task<string> Webhook(string amount, string status = "0300", string queryReference = null)
            {
                // Encrypts the message the way the gateway would: AES in CBC mode with a 32-byte
                // key and a 16-byte IV, then hex-encoded.
                using var aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes("worldline-key-0123456789abcdefgh");
                // clnt_txn_ref inside the encrypted message is always this test's first order,
                // whatever the query string names.
                var message = $"txn_status={status}|txn_msg=success|txn_err_msg=|clnt_txn_ref={orderId}|tpsl_bank_cd=470|tpsl_txn_id=T1|txn_amt={amount}|clnt_rqst_meta={{itc:x}}{{email:a@example.com}}|BankTransactionID=B1";
                var msg = Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(message), Encoding.UTF8.GetBytes("worldline-iv-012")));
                // The data of the answer is the acknowledgement text returned to the gateway.
                return (string)(await Notify($"WorldlinePg/TxnNotify?msg={msg}&clnt_txn_ref={queryReference ?? orderId}", new { }))["data"];
            }
            string answer = null;
            // 99.00 against a top-up of 100 does not settle, and the acknowledgement is the order
            // id, the bank code and 0, joined by pipes.
            Assert.False(await Settles(topupId, 100m, async () => answer = await Webhook("99.00")));
            Assert.Equal(orderId + "|470|0", answer);
            // The query names the other order while the encrypted message names the first, and the
            // other top-up is not settled.
            Assert.False(await Settles(otherTopupId, 100m, () => Webhook("100.00", queryReference: otherOrderId)));
            // Status 0398 with the right amount does not settle.
            Assert.False(await Settles(topupId, 100m, () => Webhook("100.00", "0398")));
            // Status 0300 with the right amount settles, and the acknowledgement then ends in 1.
            Assert.True(await Settles(topupId, 100m, async () => answer = await Webhook("100.00")));
            Assert.Equal(orderId + "|470|1", answer);
        }

        [Fact]
        public async Task UpstreamPayments_GoThroughThisApi_AndStoreTheTopupForTheCallingPartner()
        {
            // Maps each route to the service id its stored top-up must carry.
            var routes = new Dictionary<string, int>
            {
                ["DorlaNiaPg/CreateOpenMoneyPayment"] = 44, ["DorlaNiaPg/CreateUnlimitFtPayment"] = 45, ["DorlaNiaPg/CreateCashfreeFtPayment"] = 42,
                ["DorlaNiaPg/CreateWorldlineFtPayment"] = 46, ["NorlaVikPg/InitiateEasebuzzPayment"] = 43, ["NorlaVikPg/InitiateOpenMoneyPayment"] = 44
            };
            foreach (var (route, serviceId) in routes)
            {
                var (topupId, _) = await Initiate(route);
                // The top-up belongs to P1, the calling partner, with that route's service id and
                // the pending status P.
                Assert.Equal(("P1", serviceId, "P"), api.Query<(string, int, string)>(
                    "SELECT p.usercode, t.service_id, t.status FROM partner_topups t JOIN partners p ON p.id = t.partner_id WHERE t.topup_id = @topupId", new { topupId }));
            }
            foreach (var route in new[] { "DorlaNiaPg/CreateOpenMoneyPayment", "NorlaVikPg/InitiateOpenMoneyPayment" })
                Assert.Equal("No data", (string)(await api.Call("api/v1/" + route, Payer(amount: 0)))["message"]);
        }

        [Fact]
        public async Task PortalPayment_ReturnsTheGatewaysCheckoutUrl()
        {
            var data = (await api.Call("api/v1/DorlaNiaPortal/CreateUnlimit3Payment", Payer()))["data"];
            // The portal route passes back the gateway's checkout url under its portal/checkout
            // path.
            Assert.StartsWith("http://127.0.0.1:5080/portal/checkout/", (string)data["checkoutUrl"]);
        }
    }
}
