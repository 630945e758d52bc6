/*
 * Forwards payment initiation for two gateways to another service over the HTTP client bound to
 * NorlaVikHttpClientProvider. Both public methods differ only in the endpoint they pass. The
 * shared sender rebuilds the request with the session user's ids, posts it as JSON, and unwraps
 * the reply's Data. Nothing is stored locally.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.EaseBuzzEdu;
using DorlaNia.Payment.Api.Models.PG.OpenMoney;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using DorlaNia.Payment.Api.Database.Interfaces;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Nexus.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class NorlaVikPgService : INorlaVikPgService
    {
        readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly NorlaVikClientConfig _norlaVikClientConfig;
        private readonly ILoggingService _loggingService;
        public NorlaVikPgService(
            IWalletDbServices walletDbServices,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            IHttpServiceFactory<NorlaVikHttpClientProvider> httpServiceFactory,
            NorlaVikClientConfig norlaVikClientConfig,
            ILoggingService loggingService
            )
        {
            this._httpContextHelper = httpContextHelper;
            this._walletDbServices = walletDbServices;
            this._userService = userService;
            this._httpService = httpServiceFactory.GetHttpService();
            this._norlaVikClientConfig = norlaVikClientConfig;
            this._loggingService = loggingService;
        }

        Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        /// <summary>
        /// Uses the EasebuzzEduPg endpoint from the NorlaVik client configuration;
        /// InitiateOpenMoneyPayment below uses the OpenMoney one.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> InitiateEasebuzzPayment(PgInitiateRequest request)
        {
            return await BuildAndSendApiClient(request, _norlaVikClientConfig.EasebuzzEduPg.PaymentEndpoint);
        }


        public async Task<InitiatePaymentBaseResponse> InitiateOpenMoneyPayment(PgInitiateRequest request)
        {
            return await BuildAndSendApiClient(request, _norlaVikClientConfig.OpenMoney.PaymentEndpoint);
        }

        private async Task<InitiatePaymentBaseResponse> BuildAndSendApiClient(PgInitiateRequest request, string endpoint) {
            // An empty name is refused before any call is made.
            if (request.Name.Length < 1)
            {
                throw new Exception("Invalid name");
            }

            // PartnerId and UserCode always come from the session and never from the request, so a
            // caller cannot post on behalf of another partner. This also means the call needs
            // session data.
            var payload = new InitiatePaymentBaseRequest
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                Name = request.Name,
                PartnerId = UserData.UserId,
                UserCode = UserData.Usercode,
                RedirectUri = request.RedirectUri
            };

            // The endpoint is part of the log tag, so entries from the two gateways stay apart.
            _loggingService.WriteLogToFile("NorlaVikPgService:InitiatePayment-" + endpoint + "-REQ", JsonConvert.SerializeObject(payload));
            var result = await _httpService.PostAsync<InitiatePaymentBaseRequest, ResponseModel<InitiatePaymentBaseResponse>>(endpoint, payload, "application/json");
            _loggingService.WriteLogToFile("NorlaVikPgService:InitiatePayment-" + endpoint + "-RES", JsonConvert.SerializeObject(result));


            // The reply counts as usable only when its Data carries a non-blank CheckoutUrl. Any
            // other reply, including a null one, yields null.
            if (result != null && !string.IsNullOrWhiteSpace(result.Data?.CheckoutUrl))
            {
                return result.Data;
            }

            return null;
        }
    }
}
