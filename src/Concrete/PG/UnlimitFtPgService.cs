/*
 * Starts card payments through an external gateway and records each attempt as a pending partner
 * topup, then settles that topup when the gateway's callback arrives. InitiatePayment gets a
 * bearer token from GenerateTokenAsync, posts the payment request, and only after the gateway
 * returns a redirect URL writes the topup row through AssignAndInsert. The generated merchant
 * order id links the two halves: it is saved as the topup's OrderId, and TxnNotify later uses the
 * callback's order id to find that pending row. GetPgInitiateInfo reads the stored initiation
 * details back by initiate id.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class UnlimitFtPgService : IUnlimitFtPgService
    {
        private IHttpContextHelper _contextHelper = null;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly UnlimitFtPgConfig _unlimitFtPgConfig;
        private readonly ILoggingService _loggingService;
        public UnlimitFtPgService(IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper, IHttpServiceFactory<UnlimitFtPgHttpClientProvider> httpServiceFactory, UnlimitFtPgConfig unlimitFtPgConfig, ILoggingService loggingService)
        {
            _contextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            this._userService = userService;
            // The HTTP service is taken from the factory once, when the service is built, and both
            // the token call and the payment call go through it.
            _httpService = httpServiceFactory.GetHttpService();
            _unlimitFtPgConfig = unlimitFtPgConfig;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Reads the session user from the context helper on each access, giving null when no
        /// helper was injected.
        /// </summary>
        private SessionDataModel UserData { get => _contextHelper?.UserData; }
        public async Task<UnlimitFtPaymentResponse> InitiatePayment(UnlimitFtPaymentRequest request)
        {
            // An empty name throws here, before any token or payment request is sent.
            if (request.Name.Length < 1)
                throw new Exception("Invalid name");

            // A new token is requested for every payment, and a null token ends the call with null
            // before anything is sent or stored.
            var accessTokenResponse = await GenerateTokenAsync();
            if (accessTokenResponse == null)
                return null;
            // Two separate Guids are used: the request id keeps only the first six characters of
            // one, so "Unlimit_3f2a9c" is a typical value, while the merchant order id keeps a
            // whole Guid because TxnNotify later matches it against stored topups.
            var requestBody = new UnlimitRequestPayload
            {
                Request = new RequestModel { Id = "Unlimit_" + Guid.NewGuid().ToString().Substring(0, 6), Time = DateTime.UtcNow },
                MerchantOrder = new MerchantOrder { Id = Guid.NewGuid().ToString(), Description = "Unlimit Payment" },
                PaymentMethod = "BANKCARD",
                PaymentData = new PaymentData { Amount = request.Amount.ToString(), Currency = "INR" },
                Customer = new Customer { Email = request.Email }
            };

            _loggingService.WriteLogToFile("UnlimitFtPgService-InitiatePayment-REQ", JsonConvert.SerializeObject(requestBody));
            var result = await _httpService.PostAsync<UnlimitRequestPayload, UnlimitPgResponse>(_unlimitFtPgConfig.PaymentEndpoint,
                requestBody, "application/json", null, "Bearer " + accessTokenResponse.AccessToken);
            _loggingService.WriteLogToFile("UnlimitFtPgService-InitiatePayment-RES", JsonConvert.SerializeObject(result));
            // A null result or a blank redirect URL returns null without writing a topup row, so a
            // rejected request leaves nothing pending in the database.
            if (result != null && !string.IsNullOrWhiteSpace(result.RedirectUrl))
            {
                // The gateway's own redirect URL is stored as the topup's PaymentLink rather than
                // returned to the caller.
                var pgReq = await AssignAndInsert(request, requestBody.MerchantOrder.Id, result.RedirectUrl);
                return new UnlimitFtPaymentResponse()
                {
                    TopupId = pgReq.TopupId.GetValueOrDefault(),
                    OrderId = requestBody.MerchantOrder.Id,
                    CheckoutUrl = _unlimitFtPgConfig.RedirectUrl + "?redirect=" + pgReq.InitiateId.ToString()
                };
            }
            return null;
        }

        /// <summary>
        /// Builds the pending topup row from the request and the gateway data, inserts it, and
        /// returns the model with the database-assigned TopupId filled in.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(UnlimitFtPaymentRequest request, string orderId, string checkoutUrl)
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
                    Remarks = "UnlilmitFT Payment Gateway",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",
                    UserBy = UserData.Usercode,
                    ServiceId = _unlimitFtPgConfig.ServiceId,
                    TranRef = "",
                    OrderId = orderId,
                    InitiateId = guid,
                    PaymentLink = checkoutUrl,
                    RedirectUri = request.RedirectUri
                };

                // The insert returns the new topup id, which is copied onto the model so
                // InitiatePayment can return it.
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
        /// Posts the configured grant type, terminal code and password as a form-encoded body
        /// without an authorization header, and returns the parsed token model, or null if the HTTP
        /// service yields nothing.
        /// </summary>
        public async Task<UnllimitAccessTokenModel> GenerateTokenAsync()
        {
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", _unlimitFtPgConfig.GrantType),
                new KeyValuePair<string, string>("terminal_code", _unlimitFtPgConfig.TerminalCode),
                new KeyValuePair<string, string>("password", _unlimitFtPgConfig.Password)
            });

            return await _httpService.PostAsync<FormUrlEncodedContent, UnllimitAccessTokenModel>(_unlimitFtPgConfig.TokenEndpoint, content, "application/x-www-form-urlencoded", null, null);
        }

        public async Task TxnNotify(UnlimitPgCallbackModel txnDetails)
        {
            try
            {
                // Only a topup still in status "P" for this agency and order id is matched, so a
                // callback for an order that was already updated finds no row.
                var filterInput = new PartnerTopupFilterRequest
                {
                    OrderId = txnDetails.MerchantOrder.Id,
                    AgencyId = _unlimitFtPgConfig.AgencyId,
                    Status = "P"
                };
                var pgInfo = (await _walletDbServices.GetPartnerTopupAsync(filterInput)).FirstOrDefault();

                if (pgInfo != null)
                {
                    // The callback amount string is converted to decimal and must equal the stored
                    // amount exactly; a mismatch only logs and leaves the row unchanged.
                    if (pgInfo.Amount == Convert.ToDecimal(txnDetails.PaymentData.Amount))
                    {
                        var status = string.Empty;
                        // Enum.Parse is case-sensitive and throws on a status name that is not in
                        // the enum, which the catch below logs and rethrows; AUTH and NEW keep the
                        // row at "P", CAPTURED sets "A", and any other parsed status sets "X".
                        switch (Enum.Parse(typeof(UnlimitTxnStatus), txnDetails.PaymentData.Status))
                        {
                            case UnlimitTxnStatus.AUTH:
                            case UnlimitTxnStatus.NEW:
                                status = "P";
                                break;
                            case UnlimitTxnStatus.CAPTURED:
                                status = "A";
                                break;
                            default:
                                status = "X";
                                break;
                        }

                        // The masked card number becomes the beneficiary account, and issuer,
                        // brand and type are joined with "/" into the bank name field.
                        var update = new PartnerTopupAutoUpdateModel()
                        {
                            TopupId = pgInfo.TopupId,
                            Amount = pgInfo.Amount,
                            TopupMode = (short)TopUpModes.Gateway,
                            BeneAccount = txnDetails.CardAccount.MaskedPan,
                            DepositeBank = "",
                            TranRef = txnDetails.PaymentData.Id,
                            BankTxnNo = "",
                            Remarks = txnDetails.PaymentData.Status,
                            Status = status,
                            BeneBankName = txnDetails.CardAccount.Issuer + "/" + txnDetails.CardAccount.CardBrand + "/" + txnDetails.CardAccount.CardType,
                            DepositeDate = DateTime.Now.ToString("dd/MM/yyyy"),
                            UserBy = "AUTO",
                            Action = "U"
                        };
                        await _walletDbServices.PartnerTopupAutoUpdate(update);
                        _loggingService.WriteLogToFile("UnlimitFtPgService-TxnNotify", "Transaction Updated");
                    }
                    else
                    {
                        _loggingService.WriteLogToFile("UnlimitFtPgService-TxnNotify", $"Requested Amount - {txnDetails.PaymentData.Amount} doesn't match with Topup-{pgInfo.TopupId}");
                    }
                }
                else
                {
                    _loggingService.WriteLogToFile("UnlimitFtPgService-TxnNotify", "Requested order - " + txnDetails.MerchantOrder.Id + " doesn't exist");
                }
            }
            catch (Exception ex)
            {
                _loggingService.WriteLogToFile("UnlimitFtPgService-TxnNotify-Error", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Retrieve payment info during pg initiation process
        /// </summary>
        public async Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId)
        {
            // Passes the initiate id straight to the wallet database layer and returns what it
            // finds.
            return await _walletDbServices.GetPgInitiateInfo(initiateId);
        }
    }
}
