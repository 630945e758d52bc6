/*
 * Starts Easebuzz Edu gateway payments and settles them from the gateway's callback.
 * InitiatePayment builds a hashed form body in PrepareRequest, posts it, turns the returned key
 * into a gateway page link with PayUrl, and records a pending top-up through AssignAndInsert. The
 * caller gets a redirect link keyed by a fresh initiate id. TxnNotify later takes the gateway's
 * form post, checks its reverse hash, finds the pending top-up by the order id that was sent as
 * txnid, and marks it approved or failed when the amounts agree. Both hashes depend on the
 * configured Key and Salt.
 */
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.EaseBuzzEdu;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DorlaNia.Payment.Api.Database.Interfaces;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class EasebuzzEduPgService : IEasebuzzEduPgService
    {
        readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly EasebuzzEduPgConfig _easebuzzEduPgConfig;
        private readonly ILoggingService _loggingService;
        public EasebuzzEduPgService(
            IWalletDbServices walletDbServices,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            IHttpServiceFactory<EasebuzzEduPgHttpClientProvider> httpServiceFactory,
            EasebuzzEduPgConfig easebuzzEduPgConfig,
            ILoggingService loggingService
            )
        {
            this._httpContextHelper = httpContextHelper;
            this._walletDbServices = walletDbServices;
            this._userService = userService;
            this._httpService = httpServiceFactory.GetHttpService();
            this._easebuzzEduPgConfig = easebuzzEduPgConfig;
            this._loggingService = loggingService;
        }


        /// <summary>
        /// AssignAndInsert reads UserId and Usercode from this, so initiation depends on a request
        /// that carries session data.
        /// </summary>
        Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest request)
        {
            // An empty name is refused here. A name of only spaces passes this check and is sent
            // as an empty firstname after Trim in PrepareRequest.
            if (request.Name.Length < 1)
            {
                throw new Exception("Invalid name");
            }

            // The GUID is both the gateway txnid and the stored OrderId, and TxnNotify finds the
            // pending top-up by this same string.
            var orderId = Guid.NewGuid().ToString();
            var payload = PrepareRequest(request, orderId);

            _loggingService.WriteLogToFile("EasebuzzEduPgService-InitiatePayment-REQ", JsonConvert.SerializeObject(payload));
            var result = await _httpService.PostAsync<FormUrlEncodedContent, EasebuzzPaymentResponseDto>(_easebuzzEduPgConfig.PaymentEndpoint, payload, "application/json");
            _loggingService.WriteLogToFile("EasebuzzEduPgService-InitiatePayment-RES", JsonConvert.SerializeObject(result));

           
            // Status 1 is the gateway's success; on a refusal Data holds its error text.
            if (result != null && result.Status == 1 && !string.IsNullOrWhiteSpace(result.Data))
            {
                // The insert happens only after the gateway accepted, so a refused request leaves
                // no pending record. The gateway link is stored with the top-up rather than
                // returned.
                var checkoutUrl = PayUrl(result.Data);
                var initiatepayInfo = await AssignAndInsert(request, orderId, checkoutUrl);

                // The caller gets this service's own RedirectUrl with ?redirect= and the initiate
                // id, not the gateway link.
                return new UnlimitFtPaymentResponse()
                {
                    TopupId = (long)initiatepayInfo.TopupId,
                    OrderId = orderId,
                    CheckoutUrl = _easebuzzEduPgConfig.RedirectUrl + "?redirect=" + initiatepayInfo.InitiateId.ToString()
                };
            }

            return null;
        }

        private FormUrlEncodedContent PrepareRequest(InitiatePaymentBaseRequest request, string orderId)
        {
            // udf1 to udf10 are sent empty but stay in the form because the hash covers each of
            // them. Name and email are trimmed here, so the hash sees the exact values sent. Both
            // surl and furl take SUrl.
            var payload = new Dictionary<string, string>
                {
                    {"txnid" , orderId},
                    {"key" , _easebuzzEduPgConfig.Key},
                    {"amount" , $"{request.Amount}"},
                    {"firstname" , $"{request.Name.Trim()}"},
                    {"email" , $"{request.Email.Trim()}"},
                    {"phone" , "9000000000"},
                    {"productinfo" , $"Payment"},
                    {"surl" , $"{_easebuzzEduPgConfig.SUrl}"},
                    {"furl" , $"{_easebuzzEduPgConfig.SUrl}"},
                    {"udf1" , "" },
                    {"udf2" , "" },
                    {"udf3" , "" },
                    {"udf4" , "" },
                    {"udf5" , "" },
                    {"udf6" , "" },
                    {"udf7" , "" },
                    {"udf8" , "" },
                    {"udf9" , "" },
                    {"udf10" , "" }
                };


            // The hash reads its inputs back from the dictionary, so it covers the strings
            // actually sent. The order is
            // key|txnid|amount|productinfo|firstname|email|udf1..udf10|salt. With every udf empty,
            // the email is followed by eleven pipes and then the salt. TxnNotify checks the reply
            // against the same fields in reverse order.
            string hash = Encryption_Decryption.SHAEncrypt(
                _easebuzzEduPgConfig.Key + "|" +
                payload["txnid"] + "|" +
                payload["amount"] + "|" +
                payload["productinfo"] + "|" +
                payload["firstname"] + "|" +
                payload["email"] + "|" +
                payload["udf1"] + "|" +
                payload["udf2"] + "|" +
                payload["udf3"] + "|" +
                payload["udf4"] + "|" +
                payload["udf5"] + "|" +
                payload["udf6"] + "|" +
                payload["udf7"] + "|" +
                payload["udf8"] + "|" +
                payload["udf9"] + "|" +
                payload["udf10"] + "|" +
                _easebuzzEduPgConfig.Salt,
                "SHA512", false, "HEX");

            payload.Add("hash", hash);

            return new FormUrlEncodedContent(payload);
        }




        /// <summary>
        /// Adds no separator between BaseUrl and PayUrl, so configuration has to supply it. For
        /// example, BaseUrl "B", PayUrl "/p" and data "k" give "B/p/k".
        /// </summary>
        public string PayUrl(string data)
        {
            return _easebuzzEduPgConfig.BaseUrl + _easebuzzEduPgConfig.PayUrl + "/" + data;
        }


        /// <summary>
        /// Writes the pending top-up row that links the order id, a second new GUID (the initiate
        /// id) and the gateway link. It returns the same model with TopupId filled from the insert.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(InitiatePaymentBaseRequest request, string orderId, string checkoutUrl)
        {

            try
            {
                var initiateId = Guid.NewGuid();

                // PartnerId falls back to the session user when the request names none, while
                // UserBy always comes from the session. Status "P" is the state TxnNotify filters
                // on. DepBankBranch joins email and mobile as "E/M".
                var partnerTopupAddModel = new PgRequestModel
                {

                    PartnerId = request.PartnerId ?? UserData.UserId,
                    ParentId = 0,
                    TopupType = "C",
                    Amount = request.Amount,
                    Topupmode = (short)TopUpModes.Gateway,
                    Remarks = "Easebuzz Edu Payment Gateway",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",
                    UserBy = UserData.Usercode,
                    ServiceId = _easebuzzEduPgConfig.ServiceId,
                    TranRef = "",
                    OrderId = orderId,
                    InitiateId = initiateId,
                    PaymentLink = checkoutUrl,
                    RedirectUri = request.RedirectUri
                };


                var topupId = await _walletDbServices.PartnerTopupRequest(partnerTopupAddModel);
                partnerTopupAddModel.TopupId = topupId;
                return partnerTopupAddModel;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// A missing form field such as status or udf10 raises KeyNotFoundException on lookup. That
        /// error and a hash mismatch are both logged by the catch and rethrown to the caller.
        /// </summary>
        public async Task TxnNotify(IFormCollection keyValuePairs)
        {
            try
            {
                _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", "Start");

                string requestData = "";
                Dictionary<string, string> data = new Dictionary<string, string>();
                foreach (string key in keyValuePairs.Keys)
                {
                    data.Add(key, keyValuePairs[key]);
                }

                _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", JsonConvert.SerializeObject(data));

                // The reply hash runs in the reverse field order of the request hash. It starts
                // with the Salt and the returned status and ends with the Key:
                // salt|status|udf10..udf1|email|firstname|productinfo|amount|txnid|key.
                var rHash = Encryption_Decryption.SHAEncrypt(
               _easebuzzEduPgConfig.Salt + "|" +
               data["status"] + "|" +
               data["udf10"] + "|" +
               data["udf9"] + "|" +
               data["udf8"] + "|" +
               data["udf7"] + "|" +
               data["udf6"] + "|" +
               data["udf5"] + "|" +
               data["udf4"] + "|" +
               data["udf3"] + "|" +
               data["udf2"] + "|" +
               data["udf1"] + "|" +
               data["email"] + "|" +
               data["firstname"] + "|" +
               data["productinfo"] + "|" +
               data["amount"] + "|" +
               data["txnid"] + "|" +
               _easebuzzEduPgConfig.Key,
               "SHA512", false, "HEX");

                requestData = JsonConvert.SerializeObject(data);

                _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", requestData);
                // The received hash is lowercased and then compared exactly, so a match needs
                // rHash to be lowercase hex. A mismatch stops processing before any database
                // lookup.
                if (string.Compare(data["hash"].ToLower(), rHash) != 0)
                {
                    _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", "Hash mismatched");
                    throw new Exception("Hash mismatched");
                }

                // Round-tripping the dictionary through JSON maps the form fields onto the typed
                // payload by name.
                var txnDetails = JsonConvert.DeserializeObject<EasebuzzWebhookPayload>(requestData);
                _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", JsonConvert.SerializeObject(txnDetails));

                // Only a top-up that is still in status P, under this gateway's AgencyId, is
                // matched. A record no longer pending is therefore reported as missing below, and
                // only the first match is used.
                var partnerTopupFilterRequest = new PartnerTopupFilterRequest
                {
                    OrderId = txnDetails.txnid,
                    AgencyId = _easebuzzEduPgConfig.AgencyId,
                    Status = "P"
                };

                var pendingOrder = (await _walletDbServices.GetPartnerTopupAsync(partnerTopupFilterRequest)).FirstOrDefault();

                if (pendingOrder != null)
                {

                    // Decimal equality ignores trailing zeros, so a returned "500.00" matches a
                    // stored 500. A mismatch only logs and leaves the record pending.
                    if (pendingOrder.Amount == Convert.ToDecimal(txnDetails.amount))
                    {
                        var remarks = "";
                        // card_details is a JSON string. Its bank name, upper-cased card type and
                        // card brand are joined with slashes, so "B", "debit" and "N" give
                        // "B/DEBIT/N". A missing token leaves its slot empty.
                        if (!string.IsNullOrWhiteSpace(txnDetails.card_details))
                        {
                            JObject jsondata = JObject.Parse(txnDetails.card_details);
                            JToken? bankName = jsondata.SelectToken("bank_name");

                            var paymentType = jsondata.SelectToken("card_type")?.ToString().ToUpper();
                            var cardNetwork = jsondata.SelectToken("card_brand");

                            remarks = bankName + "/" + paymentType + "/" + cardNetwork;
                        }

                        // Status becomes A for "success" in any letter case and X for every other
                        // status, so failed payments are settled here too. bank_ref_num fills
                        // TranRef and easepayid fills BankTxnNo.
                        var partnerTopupAutoUpdateModel = new PartnerTopupAutoUpdateModel
                        {

                            TopupId = pendingOrder.TopupId,
                            Amount = pendingOrder.Amount,
                            TopupMode = (short)TopUpModes.Gateway,
                            BeneAccount = txnDetails.cardnum,
                            DepositeBank = txnDetails.name_on_card,
                            TranRef = txnDetails.bank_ref_num,
                            BankTxnNo = txnDetails.easepayid,
                            Remarks = txnDetails.error,
                            Status =txnDetails.status.ToLower() == "success"? "A": "X",
                            BeneBankName = remarks,
                            DepositeDate = DateTime.Now.ToString("dd/MM/yyyy"),
                            UserBy = "AUTO",
                            Action = "U",
                        };

                        await _walletDbServices.PartnerTopupAutoUpdate(partnerTopupAutoUpdateModel);
                        _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", "Transaction Updated");
                    }
                    else
                    {
                        _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", $"Requested Amount - {txnDetails.amount} doesn't match with Topup-{pendingOrder.TopupId}");
                    }
                }
                else
                {
                    // An unknown or no-longer-pending order only logs; the call returns normally
                    // without an exception.
                    _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify", "Requested order - " + txnDetails.txnid + " doesn't exist");
                }
            }
            catch (Exception ex)
            {
                _loggingService.WriteLogToFile("EasebuzzEduPgService-TxnNotify-Error", JsonConvert.SerializeObject(ex));
                throw;
            }
        }
    }
}
