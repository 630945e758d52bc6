/*
 * Starts payments through a gateway whose request string is built and encrypted by an integration
 * kit, records each attempt as a pending partner topup, and settles it from the gateway's
 * encrypted callback. InitiatePayment builds the request with a new merchant reference, and only
 * when a non-blank request string comes back does AssignAndInsert store the pending row under that
 * reference. TxnNotify decrypts the callback, parses it with ParseWebhookPayload and
 * GetClntRqstMeta, finds the pending topup whose OrderId equals the callback's client reference,
 * checks the amount and writes the new status. Unlike initiation, the callback path never throws,
 * and always returns a pipe-separated acknowledgement string.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.Worldline;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DotNetIntegrationKit_Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TPSLAESSecurityCipher_Core;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class WorldlinePgService : IWorldlinePgService
    {
        private IHttpContextHelper _contextHelper = null;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly WorldlinePgConfig _worldlinePgConfig;
        private readonly ILoggingService _loggingService;
        public WorldlinePgService(IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper,
            WorldlinePgConfig worldlinePgConfig, ILoggingService loggingService)
        {
            _contextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            this._userService = userService;
            _worldlinePgConfig = worldlinePgConfig;
            _loggingService = loggingService;
        }

        private SessionDataModel UserData { get => _contextHelper?.UserData; }
        public async Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest request)
        {
            try
            {
                // The transaction id embeds the amount's string form, so an amount printed as 100
                // gives "First_100_0.0".
                var txnId = "First_" + request.Amount.ToString() + "_0.0";
                // This Guid is both the merchant reference sent to the gateway and the topup's
                // OrderId, which TxnNotify matches against clnt_txn_ref.
                var merchantTxnRefNumber = Guid.NewGuid().ToString();
                // The configured redirect URL, encryption key and IV go into the request, and the
                // date is formatted as day-month-year with dashes.
                var reqData = new RequestURL().SendRequest("T", _worldlinePgConfig.MerchantId, merchantTxnRefNumber, "DorlaNia", request.Amount.ToString(), "INR",
                    "", _worldlinePgConfig.RedirectUrl, "", "", txnId, DateTime.Now.ToString("dd-MM-yyyy"),
                    request.Email, request.Mobile, "", request.Name, "", "", _worldlinePgConfig.EncryptionKey, _worldlinePgConfig.EncryptionIV);

                // A blank request string returns null and stores nothing.
                if (!string.IsNullOrWhiteSpace(reqData))
                {
                    // The request string from the integration kit is what gets stored as the
                    // PaymentLink.
                    var pgReq = await AssignAndInsert(request, merchantTxnRefNumber, reqData);
                    return new InitiatePaymentBaseResponse()
                    {
                        TopupId = pgReq.TopupId.GetValueOrDefault(),
                        OrderId = merchantTxnRefNumber,
                        CheckoutUrl = _worldlinePgConfig.RedirectUrl + "?redirect=" + pgReq.InitiateId.ToString()
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged before the exception is thrown again to the
                // caller.
                _loggingService.WriteLogToFile("WorldlinePgService-InitiatePayment-Error", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Builds and inserts the pending topup row in the same way as the other gateway service,
        /// differing only in remarks and config, and returns it with the new TopupId.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(InitiatePaymentBaseRequest request, string orderId, string checkoutUrl)
        {
            try
            {
                var guid = Guid.NewGuid();
                var partnerTopupAddModel = new PgRequestModel
                {
                    PartnerId = request.PartnerId ?? UserData.UserId,
                    ParentId = 0,
                    TopupType = "C",
                    Amount = request.Amount,
                    Topupmode = (short)TopUpModes.Gateway,
                    Remarks = "Worlline Payment Gateway",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",
                    UserBy = UserData.Usercode,
                    ServiceId = _worldlinePgConfig.ServiceId,
                    TranRef = "",
                    OrderId = orderId,
                    InitiateId = guid,
                    PaymentLink = checkoutUrl,
                    RedirectUri = request.RedirectUri
                };

                var resp = await _walletDbServices.PartnerTopupRequest(partnerTopupAddModel);
                partnerTopupAddModel.TopupId = resp;
                return partnerTopupAddModel;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns an acknowledgement of the form reference|bank code|flag, where the flag is 1
        /// only after the topup update has been written; any failure is logged and an
        /// acknowledgement is still returned.
        /// </summary>
        public async Task<string> TxnNotify(WebhookQueryParams queryParams)
        {
            // Until decryption and reference checks succeed, the acknowledgement has an empty bank
            // code and a 0 flag.
            var response = queryParams.clnt_txn_ref + "||0";
            try
            {
                // Note the argument order: the IV comes before the key here, while SendRequest
                // takes the key first.
                var decryptedResponse = TPSLAESSecurity.AESDecrypt(queryParams.msg, _worldlinePgConfig.EncryptionIV, _worldlinePgConfig.EncryptionKey);
                _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify-DecryptedResponse", decryptedResponse);
                if (!string.IsNullOrEmpty(decryptedResponse))
                {
                    // Parse the response
                    var txnDetails = ParseWebhookPayload(decryptedResponse);
                    // Log the details
                    _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify-ParsedResponse", JsonConvert.SerializeObject(txnDetails));
                    // The reference inside the encrypted message must name the same topup as the
                    // query, so that one topup's message cannot settle another.
                    if (txnDetails != null && txnDetails.ClntTxnRef == queryParams.clnt_txn_ref)
                    {
                        // From here on, early returns carry the bank code, but the flag stays 0.
                        response = queryParams.clnt_txn_ref + "|" + txnDetails.TpslBankCd + "|0";
                        var filter = new PartnerTopupFilterRequest
                        {
                            OrderId = queryParams.clnt_txn_ref,
                            AgencyId = _worldlinePgConfig.AgencyId,
                            Status = "P"
                        };
                        // Only a topup still in status "P" matches, so a repeated callback for an
                        // already settled topup is logged and acknowledged with 0.
                        var pgInfo = (await _walletDbServices.GetPartnerTopupAsync(filter)).FirstOrDefault();

                        if (pgInfo == null)
                        {
                            _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify", $"No pending txn found for clnt_txn_ref: {queryParams.clnt_txn_ref}");
                            return response;
                        }
                        // The amount from the message is converted to decimal and must equal the
                        // stored amount; a non-numeric value throws and is handled by the catch
                        // below.
                        if (pgInfo.Amount != Convert.ToDecimal(txnDetails.TxnAmt))
                        {
                            _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify", $"Mismatch of TxnAmt:{txnDetails.TxnAmt} with TopupAmount: {pgInfo.Amount}");
                            return response;
                        }
                        // Any status code outside the three checked below marks the topup "X".
                        var status = string.Empty;
                        if (txnDetails.TxnStatus == "0300")//Success
                        {
                            status = "A";
                        }
                        else if (txnDetails.TxnStatus == "0398" || txnDetails.TxnStatus == "0396")//Initiated or awaited: still pending
                        {
                            status = "P";
                        }
                        else
                        {
                            status = "X";
                        }
                        // The callback carries no bank name, so the field is stored empty; the
                        // bank code goes into BeneAccount instead.
                        var beneBankName = string.Empty;

                        // Add/Update the database

                        var update = new PartnerTopupAutoUpdateModel()
                        {
                            TopupId = pgInfo.TopupId,
                            Amount = pgInfo.Amount,
                            TopupMode = (short)TopUpModes.Gateway,
                            BeneAccount = txnDetails.TpslBankCd,
                            DepositeBank = "",
                            TranRef = txnDetails.TpslTxnId,
                            BankTxnNo = txnDetails.BankTransactionID,
                            Remarks = txnDetails.TxnMsg,
                            Status = status,
                            BeneBankName = beneBankName,
                            DepositeDate = DateTime.Now.ToString("dd/MM/yyyy"),
                            UserBy = "AUTO",
                            Action = "U"
                        };
                        await _walletDbServices.PartnerTopupAutoUpdate(update);
                        _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify", "Transaction Updated");
                        // The flag changes to 1 only after PartnerTopupAutoUpdate has returned
                        // without throwing.
                        response = queryParams.clnt_txn_ref + "|" + txnDetails.TpslBankCd + "|1";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the method returns whichever acknowledgement was
                // built before the failure.
                _loggingService.WriteLogToFile("WorldlinePgService-TxnNotify", ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Splits the decrypted text on "|" and each piece on "=", keeping only pieces with exactly
        /// one "=", so "txn_status=a|txn_amt=10" gives two entries and a piece whose value contains
        /// "=" is dropped; a repeated key makes ToDictionary throw, which TxnNotify catches.
        /// </summary>
        private WebhookPayload ParseWebhookPayload(string decryptedResponse)
        {
            // Split the response by '|' to get key-value pairs
            var pairs = decryptedResponse.Split('|')
                                         .Select(part => part.Split('='))
                                         .Where(arr => arr.Length == 2)
                                         .ToDictionary(arr => arr[0].Trim(), arr => arr[1].Trim());

            // Create a WebhookPayload object
            var payload = new WebhookPayload
            {
                TxnStatus = pairs.GetValueOrDefault("txn_status"),
                TxnMsg = pairs.GetValueOrDefault("txn_msg"),
                TxnErrMsg = pairs.GetValueOrDefault("txn_err_msg"),
                ClntTxnRef = pairs.GetValueOrDefault("clnt_txn_ref"),
                TpslBankCd = pairs.GetValueOrDefault("tpsl_bank_cd"),
                TpslTxnId = pairs.GetValueOrDefault("tpsl_txn_id"),
                TxnAmt = pairs.GetValueOrDefault("txn_amt"),
                TpslTxnTime = pairs.GetValueOrDefault("tpsl_txn_time"),
                TpslRfndId = pairs.GetValueOrDefault("tpsl_rfnd_id"),
                BalAmt = pairs.GetValueOrDefault("bal_amt"),
                BankTransactionID = pairs.GetValueOrDefault("BankTransactionID"),
                RqstToken = pairs.GetValueOrDefault("rqst_token"),
                CardId = pairs.GetValueOrDefault("card_id"),
                Hash = pairs.GetValueOrDefault("hash")
            };

            // Now parse the 'clnt_rqst_meta' part separately
            var clntRqstMetaString = pairs.GetValueOrDefault("clnt_rqst_meta");
            // GetValueOrDefault gives null when clnt_rqst_meta is absent, and Regex.Matches throws
            // on a null input, so such a message ends in TxnNotify's catch.
            payload.ClntRqstMeta = GetClntRqstMeta(clntRqstMetaString);

            return payload;
        }
        /// <summary>
        /// Takes each brace-wrapped group, with the lazy match stopping at the first closing brace,
        /// and splits it on ":", so "{itc:a}{mid:M1}" gives itc = a and mid = M1; a group with no
        /// colon or more than one colon is skipped, and a repeated key throws.
        /// </summary>
        private ClntRqstMeta GetClntRqstMeta(string metaString)
        {
            // Parse clnt_rqst_meta as a list of key-value pairs
            var pairs = Regex.Matches(metaString, @"\{(.*?)\}")
                             .Cast<Match>()
                             .Select(m => m.Groups[1].Value.Split(':'))
                             .Where(a => a.Length == 2)
                             .ToDictionary(a => a[0].Trim(), a => a[1].Trim());

            return new ClntRqstMeta
            {
                Itc = pairs.GetValueOrDefault("itc"),
                Mid = pairs.GetValueOrDefault("mid"),
                OrderNo = pairs.GetValueOrDefault("order_no"),
                Mrrn = pairs.GetValueOrDefault("mrrn"),
                FirstName = pairs.GetValueOrDefault("firstname"),
                IFSC = pairs.GetValueOrDefault("IFSC"),
                phone = pairs.GetValueOrDefault("phone"),
                Udf1 = pairs.GetValueOrDefault("udf1"),
                Udf2 = pairs.GetValueOrDefault("udf2"),
                Udf3 = pairs.GetValueOrDefault("udf3"),
                Udf4 = pairs.GetValueOrDefault("udf4"),
                Udf5 = pairs.GetValueOrDefault("udf5"),
                Udf6 = pairs.GetValueOrDefault("udf6"),
                Udf7 = pairs.GetValueOrDefault("udf7"),
                Udf8 = pairs.GetValueOrDefault("udf8"),
                Udf9 = pairs.GetValueOrDefault("udf9"),
                Udf10 = pairs.GetValueOrDefault("udf10"),
                Email = pairs.GetValueOrDefault("email"),
                Mob = pairs.GetValueOrDefault("mob"),
                CustName = pairs.GetValueOrDefault("custname")
            };
        }
    }
}
