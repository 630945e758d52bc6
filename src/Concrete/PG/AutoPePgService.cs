/*
 * Starts a card payment with the AutoPe gateway and records it as a pending wallet top-up for the
 * signed-in partner. InitiatePayment builds the order payload, logs it, posts it to the configured
 * payment endpoint and logs the reply. Only an ACTIVE order that has a checkout URL goes on to
 * AssignAndInsert, which writes the top-up row through the wallet database service. The caller
 * then gets the configured redirect URL keyed by a fresh initiate id, while the gateway's own
 * checkout URL is kept in the stored row.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Identity;
using DorlaNia.Payment.Api.Models.PG.AutoPe;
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
    public class AutoPePgService : IAutoPePgService
    {
        readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly AutoPeConfig _autoPeConfig;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// The factory's type argument selects the AutoPe client provider. The HTTP service is
        /// fetched once here and reused by every call on this instance.
        /// </summary>
        public AutoPePgService(IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper, IHttpServiceFactory<AutoPeHttpClientProvider> httpServiceFactory, AutoPeConfig autoPeConfig, ILoggingService loggingService)
        {
            _httpContextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            _userService = userService;
            _httpService = httpServiceFactory.GetHttpService();
            _autoPeConfig = autoPeConfig;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Session data of the current request; the null-conditional yields null when no context
        /// helper was injected.
        /// </summary>
        private SessionDataModel UserData
        {
            get { return _httpContextHelper?.UserData; }
        }


        /// <summary>
        /// When the gateway reply is missing, not ACTIVE or has no checkout URL, this returns null
        /// rather than throwing, and nothing is written to the database.
        /// </summary>
        public async Task<AutoPePaymentResponse> InitiatePayment(AutoPePaymentRequest request)
        {
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            // The order id is "autope_" plus the first 14 characters of a new GUID with hyphens
            // removed. Those 14 characters contain two hyphens, so 12 hex digits remain and the id
            // is 19 characters long. The order expires five minutes after local server time, and
            // only the card method "cc" is offered.
            AutoPeInitiatePaymentPayload payload = new AutoPeInitiatePaymentPayload()
            {
                CustomerDetails = new CustomerDetails() { CustomerAddress = "", CustomerEmail = request.Email, CustomerId = "", CustomerPhone = request.Mobile },
                OrderAmount = request.Amount,
                OrderCurrency = "INR",
                OrderExpiryTime = DateTime.Now.AddMinutes(5),
                OrderId = "autope_" + Guid.NewGuid().ToString().Substring(0, 14).Replace("-", ""),
                OrderNote = "",
                OrderTags = new OrderTags() { Udf1 = "" },
                PaymentMethods = "cc",
                ReturnBaseUrl = _autoPeConfig.RedirectUrl
            };

            _loggingService.WriteLogToFile("AutoPePgService:InitiatePayment-REQ", JsonConvert.SerializeObject(payload));
            // The payload and reply are each written to the log file, so a rejected order can be
            // traced from the REQ/RES pair.
            AutoPeInitiatePaymentResponse clientResult = await _httpService.PostAsync<AutoPeInitiatePaymentPayload, AutoPeInitiatePaymentResponse>(_autoPeConfig.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("AutoPePgService:InitiatePayment-RES", JsonConvert.SerializeObject(clientResult));

            // The comparison with "ACTIVE" is exact and case-sensitive, and a whitespace-only
            // checkout URL counts as missing.
            if (clientResult != null && clientResult.OrderStatus == "ACTIVE" && !string.IsNullOrWhiteSpace(clientResult.CheckoutUrl))
            {
                // The order id and project id stored here are the ones AutoPe returned, not the
                // locally built payload id, so later lookups must use the gateway's values.
                var pgRequestModel = await AssignAndInsert(request, clientResult.OrderId, clientResult.ProjectId, clientResult.CheckoutUrl);
                // TopupId falls back to 0 if the insert returned no id. The returned link is
                // RedirectUrl + "?redirect=" + the initiate GUID in hyphenated form.
                return new AutoPePaymentResponse() { TopupId = pgRequestModel.TopupId.GetValueOrDefault(), OrderId = clientResult.OrderId, CheckoutUrl = _autoPeConfig.RedirectUrl + "?redirect=" + pgRequestModel.InitiateId.ToString() };
            }
            return null;
        }


        #region Functions
        /// <summary>
        /// Builds the pending top-up row from the request and the gateway reply, inserts it, and
        /// returns the same model with the new TopupId set. Partner id and user code are read from
        /// the session, so a current user is required.
        /// </summary>
        private async Task<PgRequestModel> AssignAndInsert(AutoPePaymentRequest request, string orderId, string projectId, string checkoutUrl)
        {
            try
            {
                // The redirect link handed back to the caller carries this id, not the top-up id.
                Guid initiateID = Guid.NewGuid();
                // DepBankBranch holds "email/mobile", DepositeDate is today's date as dd/MM/yyyy,
                // and status "P" leaves the row pending until a later update.
                PgRequestModel partnerTopupAddModel = new PgRequestModel
                {
                    PartnerId = UserData.UserId,
                    ParentId = 0,
                    TopupType = "C",
                    Amount = request.Amount,
                    Topupmode = (short)TopUpModes.Gateway,
                    Remarks = "AutoPe Payment Gateway From Client",
                    DepBankBranch = request.Email + "/" + request.Mobile,
                    DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                    Status = "P",     //Status 'P' for confermation pending
                    UserBy = UserData.Usercode,
                    ServiceId = _autoPeConfig.ServiceId, // autoPper parent ServiceID
                    TranRef = projectId,   //AutoPe Project_Id
                    OrderId = orderId,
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
                // Rethrows unchanged, so database failures reach InitiatePayment's caller with
                // their original stack trace.
                throw;
            }

        }

        #endregion

    }
}
