/*
 * Starts Cashfree card payments and later settles them from Cashfree webhooks against wallet
 * top-up rows. InitiatePayment posts an order built around a locally generated order id. When
 * Cashfree answers ACTIVE with a payment session id, it stores a pending top-up through
 * AssignAndInsert and returns a redirect link keyed by a new initiate id. TxnNotify later finds
 * that pending row by order id and the configured agency id, checks the amount, maps the payment
 * status to a top-up status and sends the update. The order id generated at initiation is the only
 * link between the two flows.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Identity;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.Cashfree;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DotNetIntegrationKit_Core;
using Microsoft.Extensions.Configuration;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Razorpay.Api;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class CashfreeFtPgService : ICashfreeFtPgService
    {
        readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly CashfreeConfig _cashfreeConfig;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// The factory's type argument selects the Cashfree client provider; the HTTP service is
        /// resolved once per instance.
        /// </summary>
        public CashfreeFtPgService(IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper, IHttpServiceFactory<CashfreeFtPgHttpClientProvider> httpServiceFactory, CashfreeConfig cashfreeConfig, ILoggingService loggingService)
        {
            _httpContextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            _userService = userService;
            _httpService = httpServiceFactory.GetHttpService();
            _cashfreeConfig = cashfreeConfig;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Session data of the current request, or null when no context helper exists.
        /// </summary>
        private SessionDataModel UserData
        {
            get { return _httpContextHelper?.UserData; }
        }


        /// <summary>
        /// Returns null when the reply is missing, not ACTIVE or has a blank payment session id; in
        /// that case no top-up row is written.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> InitiatePayment(CashfreeInitiatePaymentRequest request)
        {
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            var orderId = GenerateOrderId();
            // The amount is cast to double for the payload. CustomerId carries the request's user
            // code, and the return and notify URLs come from configuration.
            CashfreeInitiatePaymentPayload payload = new CashfreeInitiatePaymentPayload()
            {
                OrderId = orderId,
                OrderAmount = (double)request.Amount,
                OrderCurrency = "INR",
                CustomerDetails = new CustomerDetails() { CustomerEmail = request.Email, CustomerId = request.UserCode, CustomerName = request.Name, CustomerPhone = request.Mobile },
                OrderMeta = new OrderMeta() { PaymentMethods = "", ReturnUrl = _cashfreeConfig.RedirectUrl, NotifyUrl = _cashfreeConfig.NotifyUrl }
            };

            _loggingService.WriteLogToFile("CashfreeFtPgService-InitiatePayment-REQ", JsonConvert.SerializeObject(payload));
            CashfreeInitiatePaymentResponse clientResult = await _httpService.PostAsync<CashfreeInitiatePaymentPayload, CashfreeInitiatePaymentResponse>(_cashfreeConfig.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("CashfreeFtPgService-InitiatePayment-RES", JsonConvert.SerializeObject(clientResult));

            if (clientResult != null && clientResult.OrderStatus == "ACTIVE" && !string.IsNullOrWhiteSpace(clientResult.PaymentSessionId))
            {
                // The local order id is stored, because TxnNotify matches webhooks on that same
                // id. The payment session id is stored as the payment link.
                var pgRequestModel = await AssignAndInsert(request, payload.OrderId, clientResult.PaymentSessionId);
                // TopupId falls back to 0 when the insert returned none. The caller gets the
                // configured redirect URL plus "?redirect=" and the initiate id, never the session
                // id.
                return new InitiatePaymentBaseResponse() { TopupId = pgRequestModel.TopupId.GetValueOrDefault(), OrderId = payload.OrderId, CheckoutUrl = _cashfreeConfig.RedirectUrl + "?redirect=" + pgRequestModel.InitiateId.ToString() };
            }
            return null;
        }


        #region Functions
        /// <summary>
        /// Formatting a GUID with "N" gives 32 hex digits without hyphens, so every id is "ORD"
        /// followed by 32 digits, 35 characters in all.
        /// </summary>
        private string GenerateOrderId()
        {
            return "ORD" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Inserts a pending top-up and returns the model with its new TopupId. A partner id sent
        /// in the request takes precedence over the session's user id, but the user code always
        /// comes from the session.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(CashfreeInitiatePaymentRequest request, string orderId, string checkoutUrl)
        {
            try
            {
                Guid initiateID = Guid.NewGuid();
                // TranRef starts empty and is later set by TxnNotify to Cashfree's payment id.
                // DepBankBranch holds "email/mobile", and the date is written as dd/MM/yyyy.
                PgRequestModel partnerTopupAddModel = new PgRequestModel
                {
                    PartnerId = request.PartnerId ?? UserData.UserId,
                    ParentId = 0,
                    TopupType = "C",
                    Amount = request.Amount,
                    Topupmode = (short)TopUpModes.Gateway,
                    Remarks = "CashfreeFT Payment Gateway",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",     //Status 'P' for confermation pending
                    UserBy = UserData.Usercode,
                    ServiceId = _cashfreeConfig.ServiceId,
                    TranRef = "",
                    OrderId = orderId,  //CashfreeFt Order_id
                    InitiateId = initiateID,
                    PaymentLink = checkoutUrl,
                    RedirectUri = request.RedirectUri
                };
                var topupId = await _walletDbServices.PartnerTopupRequest(partnerTopupAddModel);
                partnerTopupAddModel.TopupId = topupId;

                return partnerTopupAddModel;
            }
            catch (Exception ex)
            {
                // Rethrows, so the caller sees the database error unchanged.
                throw;
            }

        }

        #endregion


        /// <summary>
        /// Handles one webhook. Nothing is updated when no pending top-up matches the order or when
        /// the amounts differ; each of those cases only writes a log line.
        /// </summary>
        public async Task TxnNotify(CashfreeWebhookVM txnDetails)
        {
            // Because the filter only matches status "P", a webhook for an order already set to
            // "A" or "X" finds no row, and a repeated notification does not update it again.
            PartnerTopupFilterRequest filterModel = new PartnerTopupFilterRequest() { OrderId = txnDetails.Data.Order.OrderId, AgencyId = _cashfreeConfig.AgencyId, Status = "P" };
            // If several rows match, only the first one returned is used.
            PartnerTopListRespone topupRequest = (await _walletDbServices.GetPartnerTopupAsync(filterModel)).FirstOrDefault();
            if (topupRequest != null)
            {
                // The webhook amount is converted to decimal and must equal the stored amount
                // exactly; for example, a stored 100.00 against a webhook 100.5 is logged and
                // ignored.
                if (topupRequest.Amount == Convert.ToDecimal(txnDetails.Data.Order.OrderAmount))
                {
                    // Enum.Parse is case-sensitive and throws for a status name not defined in
                    // CashfreeTxnStatus, so such a webhook ends here with an exception.
                    string txnStatus = ""; CashfreeTxnStatus cashfreeTxnStatus = Enum.Parse<CashfreeTxnStatus>(txnDetails.Data.Payment.PaymentStatus);
                    // SUCCESS becomes "A", PENDING and NOT_ATTEMPTED stay "P", and FAILED or any
                    // other defined value becomes "X".
                    switch (cashfreeTxnStatus)
                    {
                        case CashfreeTxnStatus.SUCCESS:
                            txnStatus = "A";
                            break;
                        case CashfreeTxnStatus.PENDING:
                        case CashfreeTxnStatus.NOT_ATTEMPTED:
                            txnStatus = "P";
                            break;
                        case CashfreeTxnStatus.FAILED:
                        default:
                            txnStatus = "X";
                            break;

                    }
                    string beneBankName = string.Empty;
                    // Card sub-types "B" and "C" get "Corporate" placed before the network, giving
                    // "bank/Corporate network/type"; other cards give "bank/network/type".
                    if (txnDetails.Data.Payment.PaymentMethod.Card?.CardSubType == "B" || txnDetails.Data.Payment.PaymentMethod.Card?.CardSubType == "C")
                    {
                        beneBankName = txnDetails.Data.Payment.PaymentMethod.Card.CardBankName + "/Corporate " + txnDetails.Data.Payment.PaymentMethod.Card.CardNetwork + "/" + txnDetails.Data.Payment.PaymentMethod.Card.CardType;
                    }
                    else
                    {
                        // With no card data each part is null and concatenates as an empty string,
                        // so the name becomes "//".
                        beneBankName = txnDetails.Data.Payment.PaymentMethod.Card?.CardBankName + "/" + txnDetails.Data.Payment.PaymentMethod.Card?.CardNetwork + "/" + txnDetails.Data.Payment.PaymentMethod.Card?.CardType;
                    }

                    // The amount comes from the stored row, not the webhook. TranRef is Cashfree's
                    // payment id converted to a string, BeneAccount is the card number field from
                    // the webhook, and UserBy is the fixed value "AUTO".
                    PartnerTopupAutoUpdateModel autoUpdateModel = new PartnerTopupAutoUpdateModel()
                    {
                        TopupId = topupRequest.TopupId,
                        Amount = topupRequest.Amount,
                        TopupMode = (short)TopUpModes.Gateway,
                        BeneAccount = txnDetails.Data.Payment.PaymentMethod.Card?.CardNumber,
                        DepositeBank = "",
                        TranRef = Convert.ToString(txnDetails.Data.Payment.CfPaymentId),
                        BankTxnNo = txnDetails.Data.Payment.BankReference,
                        Remarks = txnDetails.Data.Payment.PaymentMessage,
                        Status = txnStatus,
                        BeneBankName = beneBankName,
                        DepositeDate = DateTime.Now.ToString("dd/MM/yyyy"),
                        UserBy = "AUTO",
                        Action = "U",
                    };
                    // Only this call changes the row's status, and the "Transaction Updated" line
                    // is logged only if it returns without throwing.
                    await _walletDbServices.PartnerTopupAutoUpdate(autoUpdateModel);
                    _loggingService.WriteLogToFile("CashfreeFtPgService-TxnNotify", "Transaction Updated");
                }
                else
                {
                    _loggingService.WriteLogToFile("CashfreeFtPgService-TxnNotify", $"Requested Amount - {txnDetails.Data.Order.OrderAmount} doesn't match with Topup-{topupRequest.TopupId}");
                }
            }
            else
            {
                _loggingService.WriteLogToFile("CashfreeFtPgService-TxnNotify", "Requested order - " + txnDetails.Data.Order.OrderId + " doesn't exist");
            }
        }
    }
}
