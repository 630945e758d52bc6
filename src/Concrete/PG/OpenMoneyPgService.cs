/*
 * Starts OpenMoney payments by requesting a payment token, and settles them from an already-parsed
 * webhook payload. InitiatePayment posts a token request with a new Mtx id. On a "created" token
 * it records a pending top-up through AssignAndInsert and returns a redirect link plus the token
 * as SessionToken. TxnNotify finds that pending top-up by Mtx and approves it only for a paid
 * token event with a matching amount. It does no hash or signature check of its own.
 */
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.OpenMoney;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DorlaNia.Payment.Api.Database.Interfaces;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class OpenMoneyPgService : IOpenMoneyPgService
    {
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly OpenMoneyConfig _openMoneyConfig;
        private readonly ILoggingService _loggingService;
        public OpenMoneyPgService(
            IWalletDbServices walletDbServices,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            IHttpServiceFactory<OpenMoneyFtPgHttpClientProvider> httpServiceFactory,
            OpenMoneyConfig openMoneyConfig,
            ILoggingService loggingService
            )
        {
            this._httpContextHelper = httpContextHelper;
            this._walletDbServices = walletDbServices;
            this._userService = userService;
            this._httpService = httpServiceFactory.GetHttpService();
            this._openMoneyConfig = openMoneyConfig;
            this._loggingService = loggingService;
        }

        Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest request)
        {
            // Mtx is a new GUID that becomes the stored OrderId. The webhook's Mtx is later
            // matched against it, so it must not change between the request and the insert. The
            // currency is fixed to INR.
            var payload = new OpenMoneyTokenPayload
            {
               
                Amount = request.Amount,
                ContactNumber = request.Mobile,
                Currency = "INR",
                EmailId = request.Email,
                Mtx = Guid.NewGuid().ToString()
            };

            _loggingService.WriteLogToFile("OpenMoneyPgService-InitiatePayment-REQ", JsonConvert.SerializeObject(payload));
            var clientResult = await _httpService.PostAsync<OpenMoneyTokenPayload, OpenMoneyTokenResponse>(_openMoneyConfig.TokenEndpoint, payload, "application/json");
            _loggingService.WriteLogToFile("OpenMoneyPgService-InitiatePayment-RES", JsonConvert.SerializeObject(clientResult));


            // The status is compared without regard to case, so "Created" also passes. A token
            // without an Id, or any other status, returns null and stores nothing.
            if (clientResult != null && string.Equals(clientResult.Status, "created", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(clientResult.Id))
            {
                // The token Id is passed in the checkoutUrl slot, so it is stored as the top-up's
                // PaymentLink.
                var initiatepayInfo = await AssignAndInsert(request, payload.Mtx, clientResult.Id);

                // CheckoutUrl is this service's RedirectUrl keyed by the initiate id. The token
                // itself goes back separately as SessionToken.
                return new InitiatePaymentBaseResponse
                {
                    TopupId = (long)initiatepayInfo.TopupId,
                    OrderId = payload.Mtx,
                    CheckoutUrl = _openMoneyConfig.RedirectUrl + "?redirect=" + initiatepayInfo.InitiateId.ToString(),
                    SessionToken = clientResult.Id
                };
            }

            return null;
        }



        /// <summary>
        /// Writes the pending top-up row and returns the model with TopupId set from the insert.
        /// Apart from its Remarks and config source, it matches the Easebuzz service's version.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(InitiatePaymentBaseRequest request, string orderId, string checkoutUrl)
        {

            try
            {
                var initiateId = Guid.NewGuid();

                // PartnerId falls back to the session user when the request has none, and UserBy
                // always reads the session. Status "P" is what TxnNotify filters on later.
                var partnerTopupAddModel = new PgRequestModel
                {

                    PartnerId = request.PartnerId ?? UserData.UserId,
                    ParentId = 0,
                    TopupType = "C",
                    Amount = request.Amount,
                    Topupmode = (short)TopUpModes.Gateway,
                    Remarks = "OpenMoney Payment Gateway",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",
                    UserBy = UserData.Usercode,
                    ServiceId = _openMoneyConfig.ServiceId,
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
        /// Receives the webhook already deserialized, so this method sees only typed fields. It
        /// neither throws on a missing order nor on a mismatched amount: both cases just log.
        /// </summary>
        public async  Task TxnNotify(OpenMoneyWebhookPayload txnDetails)
        {
            

                var partnerTopupFilterRequest = new PartnerTopupFilterRequest
                {
                    OrderId = txnDetails.Mtx,
                    AgencyId = _openMoneyConfig.AgencyId,
                    Status = "P"
                };

                // Only a pending top-up under this gateway's AgencyId is matched, and only the
                // first row is used if several match.
                var pendingOrder = (await _walletDbServices.GetPartnerTopupAsync(partnerTopupFilterRequest)).FirstOrDefault();

                if (pendingOrder != null)
                {

                    // Decimal equality ignores trailing zeros, so an Amount of 250.00 matches a
                    // stored 250.
                    if (pendingOrder.Amount == Convert.ToDecimal(txnDetails.Amount))
                    {
                        var status = "";
                        // Both the status "paid" and the event "payment_token_paid" are required,
                        // in any letter case. Every other combination only logs, so the top-up
                        // stays in status P and is never set to a failed state here.
                        if (string.Equals(txnDetails.Status, "paid", StringComparison.OrdinalIgnoreCase) && 
                            string.Equals(txnDetails.Event, "payment_token_paid", StringComparison.OrdinalIgnoreCase))
                        {
                            status = "A";
                           
                            // A null Card leaves the network part empty, so a type name "T" alone
                            // gives "/T".
                            var remarks = txnDetails.Payment.Card?.CardNetwork + "/" + txnDetails.Payment.PaymentInstrument.TypeName;

                            var partnerTopupAutoUpdateModel = new PartnerTopupAutoUpdateModel
                            {

                                TopupId = pendingOrder.TopupId,
                                Amount = pendingOrder.Amount,
                                TopupMode = (short)TopUpModes.Gateway,
                                BeneAccount = "",
                                DepositeBank = "",
                                TranRef = txnDetails.Payment.BankReferenceDetails.PgTransactionId,
                                BankTxnNo = txnDetails.Payment.Id,
                                Remarks = txnDetails.Payment.PaymentErrorDescription,
                                Status = status,
                                BeneBankName = remarks,
                                DepositeDate = DateTime.Now.ToString("dd/MM/yyyy"),
                                UserBy = "AUTO",
                                Action = "U",
                            };

                            await _walletDbServices.PartnerTopupAutoUpdate(partnerTopupAutoUpdateModel);
                            _loggingService.WriteLogToFile("OpenMoneyPgService-TxnNotify", "Transaction Updated");
                        }
                        else
                        {
                            _loggingService.WriteLogToFile("OpenMoneyPgService-TxnNotify", $"Invalid Status recieved TopupId:{pendingOrder.TopupId},Event:{txnDetails.Event}");
                        }
            }
                    else
                    {
                        _loggingService.WriteLogToFile("OpenMoneyPgService-TxnNotify", $"Requested Amount - {txnDetails.Amount} doesn't match with Topup-{pendingOrder.TopupId}");
                    }
                }
                else
                {
                    _loggingService.WriteLogToFile("OpenMoneyPgService-TxnNotify", "Requested order - " + txnDetails.Mtx + " doesn't exist");
                }
        }
    }
}
