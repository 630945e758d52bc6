/*
 * Drives the bill-pay, payout and AEPS routes of the running API as partner P1, checking the
 * answers against P1's wallet balance and the API's log files. The money tests read the balance
 * first and assert exact changes: each debit is the amount plus a fee of 25, and refused or failed
 * operations must leave the balance as it was. Data unwraps the data member of the response
 * envelope. Raw goes one step further for routes whose data is the aggregator's JSON carried as a
 * string. The AEPS tests chain their calls, feeding values from one answer into the next request.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace DorlaNia.Payment.Api.Tests
{
    [Collection("api")]
    public class BillPayAepsJobTests(ApiFixture api)
    {
        /// <summary>
        /// The responseMessage expected when the wallet cannot cover the amount plus the fee.
        /// </summary>
        const string LowBalance = "Insufficient wallet balance, please topup you wallet";

        /// <summary>
        /// Throws a NullReferenceException if the answer body was empty, because Call then returns
        /// null.
        /// </summary>
        async Task<JsonNode> Data(string path, object body = null) => (await api.Call("api/v1/" + path, body))["data"];

        /// <summary>
        /// The AEPS and BX routes answer the aggregator's own JSON as a string.
        /// </summary>
        async Task<JsonNode> Raw(string path, object body = null) => JsonNode.Parse((string)await Data(path, body));

        [Fact]
        public async Task BharatConnect_CategoriesAndBillerInfoComeWithTheToken()
        {
            // The category list is nested under data.data, while the biller info arrives as a JSON
            // string that has to be parsed again.
            Assert.Contains("Electricity", (await Data("BharatConnect/BillerCategory"))["data"].AsArray().Select(x => (string)x));
            Assert.Equal("BESCOM", (string)JsonNode.Parse((string)await Data("BharatConnect/GetBillerInfoAsync", new { BillerId = "BESCOM000KAR01" }))["data"]["billerName"]);
        }

        [Fact]
        public async Task BillPayLookups_CategoriesBillersDetailsAndFetch_AreLogged()
        {
            Assert.Contains("C04", (await Data("InstantPay/GetBillerCategoryAsync")).AsArray().Select(x => (string)x["categoryKey"]));
            var billers = (await Data("InstantPay/GetBillerListAsync?categoryKey=C04")).AsArray().Select(x => (string)x["billerId"]).ToList();
            // Category C04 must list exactly these two billers, in this order.
            Assert.Equal(new[] { "BESCOM000KAR01", "TATAPWR00MUM01" }, billers);
            Assert.Equal("BESCOM", (string)(await Data("InstantPay/GetBillerDetailsAsync?billerId=BESCOM000KAR01"))["data"]["billerName"]);
            var bill = await Data("InstantPay/FetchBillDetailsAsync", new { billerId = "BESCOM000KAR01", externalRef = "F1", inputParameters = new { param1 = "1234567890" } });
            Assert.Equal("TXN", (string)bill["statuscode"]);
            Assert.False(string.IsNullOrEmpty((string)bill["data"]["billAmount"]));

            // A log file name is the prefix, the lower-cased action name and today's date as
            // ddMMyyyy. Requests and responses go to separate files.
            var log = Path.Combine(api.LogPath, $"lorratro_instantpay-getbillerlistasync-clientcallrequest_{DateTime.Now:ddMMyyyy}.txt");
            Assert.Contains("\"categoryKey\":\"C04\"", File.ReadAllText(log));
            Assert.Contains("TATAPWR00MUM01", File.ReadAllText(log.Replace("clientcallrequest", "clientcallresponse")));
        }

        [Fact]
        public async Task BillPay_DebitsAmountAndFee_RefundsARefusedBill_AndRefusesALowBalance()
        {
            // The changes below are measured from this reading, because other tests in the
            // collection also spend P1's balance.
            var before = api.Balance();
            var paid = await Data("InstantPay/BillPayAsync", new { billerId = "HDFCCC000NAT01", transactionAmount = "200", categoryId = "c15", inputParameters = new { param1 = "4111" } });
            // A bill of 200 carries a fee of 25, so 225 leaves the wallet.
            Assert.Equal(("S", 25m), ((string)paid["status"], (decimal)paid["tranFee"]));
            Assert.False(string.IsNullOrEmpty((string)paid["tranReference1"]));
            Assert.Equal(before - 225m, api.Balance());
            // The stored transaction row carries the same S status as the answer.
            Assert.Equal("S", api.Query<string>("SELECT status FROM transactions WHERE tran_id = @id", new { id = (long)paid["tranId"] }));

            // Without a billerId the bill is refused with F and the debit comes back, so the
            // balance stays at before - 225.
            var refused = await Data("InstantPay/BillPayAsync", new { transactionAmount = "300", categoryId = "C04" });
            Assert.Equal("F", (string)refused["status"]);
            Assert.Equal(before - 225m, api.Balance());

            // An amount of 99999999 exceeds the balance, so nothing is debited and only the
            // low-balance message comes back.
            Assert.Equal(LowBalance, (string)(await Data("InstantPay/BillPayAsync", new { billerId = "BESCOM000KAR01", transactionAmount = "99999999", categoryId = "C04" }))["responseMessage"]);
            Assert.Equal(before - 225m, api.Balance());
        }

        [Fact]
        public async Task Payouts_DebitTheWalletAndCarryTheReferences_OrRefuseALowBalance()
        {
            var before = api.Balance();
            // 100 plus the fee of 25 leaves the balance at before - 125.
            var payout = await Data("InstantPay/PayoutPayment", new { Amount = 100m, Name = "Ravi", AccountNumber = "123456789", BankIfsc = "HDFC0001234" });
            Assert.Equal("S", (string)payout["status"]);
            Assert.False(string.IsNullOrEmpty((string)payout["tranReference"]));
            Assert.Equal(before - 125m, api.Balance());

            var transfer = new { amount = "50", mobileNumber = "9000000001", accountNumber = "123456789", ifscCode = "HDFC0001234", beneficiaryName = "Ravi", bankName = "HDFC", transferMode = "IMPS", emailId = "r@example.com" };
            var bx = await Data("BXPayout/Transaction", transfer);
            Assert.Equal("S", (string)bx["status"]);
            // The BX transfer of 50 plus its fee of 25 brings the total spent to 200.
            Assert.Equal(before - 200m, api.Balance());
            var status = await Raw("BXPayout/GetStatus?tranId=" + (long)bx["tranId"]);
            // A status lookup by tranId returns the references stored from the transfer:
            // tranReference as utr and tranReference1 as apiTxnId.
            Assert.Equal(((string)bx["tranReference"], (string)bx["tranReference1"]), ((string)status["data"]["utr"], (string)status["data"]["apiTxnId"]));
            Assert.Equal("SUCCESS", (string)(await Raw("BXPayout/GetBalance"))["status"]);

            // An empty IFSC ends in F. Because the balance is still before - 200 at the end, none
            // of these failures kept any money.
            Assert.Equal("F", (string)(await Data("InstantPay/PayoutPayment", new { Amount = 100m, Name = "Ravi", AccountNumber = "123456789", BankIfsc = "" }))["status"]);
            Assert.Equal("F", (string)(await Data("BXPayout/Transaction", transfer with { ifscCode = "" }))["status"]);
            Assert.Equal(LowBalance, (string)(await Data("InstantPay/PayoutPayment", new { Amount = 99999999m, Name = "Ravi", AccountNumber = "1", BankIfsc = "HDFC0001234" }))["responseMessage"]);
            // A body holding only an amount is enough to get the low-balance answer.
            Assert.Equal(LowBalance, (string)(await Data("BXPayout/Transaction", new { amount = "99999999" }))["responseMessage"]);
            Assert.Equal(before - 200m, api.Balance());
        }

        [Fact]
        public async Task AepsOutlet_EkycOtpStoresTheOutlet_ThenListLoginStatusAndLogin()
        {
            // The otpReferenceID and hash from the eKYC answer are passed on to the OTP submit.
            var ekyc = await Raw("AepsInstantPay/AgentOutletEkycInitiate", new { mobile = "9000000009", pan = "ABCDE1234F", email = "ravi@example.com", aadhaar = "123412341234", latitude = "28.6", longitude = "77.2", consent = "Y" });
            var otp = await Raw("AepsInstantPay/AgentOutletOTPSubmit", new { otpReferenceID = (string)ekyc["data"]["otpReferenceID"], otp = "123456", hash = (string)ekyc["data"]["hash"] });
            // ToString lets the comparison work whether the id comes back as a JSON number or a
            // string.
            var outletId = otp["data"]["outletId"].ToString();
            // The outlet created by the OTP step must now appear among the partner's stored
            // outlets.
            var outlets = await Data("AepsInstantPay/ListPartnerOutletId", new { });
            Assert.Contains(outletId, outlets.AsArray().Select(x => (string)x["outletId"]));

            Assert.Contains(outletId, (await Raw("AepsInstantPay/MerchanList", new { mobile = "9000000009" }))["data"]["records"].AsArray().Select(x => x["outletId"].ToString()));
            // The login status must be false before OutletLogin and true after it, so these three
            // calls depend on their order.
            Assert.False((bool)(await Raw("AepsInstantPay/OutletLoginStatus", new { type = "DAILY_LOGIN" }))["data"]["loginStatus"]);
            Assert.True((bool)(await Raw("AepsInstantPay/OutletLogin", new { type = "DAILY_LOGIN", latitude = "28.6", longitude = "77.2", externalRef = "L1" }))["data"]["loginStatus"]);
            Assert.True((bool)(await Raw("AepsInstantPay/OutletLoginStatus", new { type = "DAILY_LOGIN" }))["data"]["loginStatus"]);
        }

        [Fact]
        public async Task AepsCash_WithdrawalDepositBalanceAndStatementAgree()
        {
            // Inquiries pass a null amount, and every call gets its own externalRef.
            object Request(string amount, string externalRef) => new { bankiin = "607152", aadhaar = "999988887777", mobile = "9000000009", externalRef, latitude = "28.6", longitude = "77.2", amount };
            var start = (decimal)(await Raw("AepsInstantPay/BalanceInquiry", Request(null, "B0")))["data"]["bankAccountBalance"];
            await Raw("AepsInstantPay/CashWithdrawal", Request("500", "W1"));
            // The Aadhaar number must not appear in this log. Reading the file also requires it to
            // exist.
            Assert.DoesNotContain("999988887777", File.ReadAllText(Path.Combine(api.LogPath, $"lorratro_aepsinstantpayservice outletlogin-req_{DateTime.Now:ddMMyyyy}.txt")));
            var deposit = await Raw("AepsInstantPay/CashDeposit", Request("200", "D1"));
            // A withdrawal of 500 followed by a deposit of 200 leaves start - 300, both in the
            // deposit answer and in a fresh inquiry.
            Assert.Equal(start - 300m, (decimal)deposit["data"]["bankAccountBalance"]);
            Assert.Equal(start - 300m, (decimal)(await Raw("AepsInstantPay/BalanceInquiry", Request(null, "B1")))["data"]["bankAccountBalance"]);
            var statement = (await Raw("AepsInstantPay/MiniStatement", Request(null, "M1")))["data"]["miniStatement"].AsArray();
            // The mini statement lists the withdrawal as Dr, then the deposit as Cr.
            Assert.Equal(new[] { "Dr", "Cr" }, statement.Select(x => (string)x["txnType"]));
            Assert.NotEmpty((await Raw("AepsInstantPay/BankList"))["data"].AsArray());
        }
    }
}
