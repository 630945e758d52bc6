/*
 * Forwards payment start requests for several gateways to another service over HTTP, instead of
 * calling each gateway directly. Each public method checks the name and builds the same
 * InitiatePaymentBaseRequest from the request plus the session's user id and user code. It then
 * logs the payload, posts it to the endpoint configured for that gateway, and logs the wrapped
 * reply. The inner Data is returned only when it carries a checkout URL; otherwise the method
 * returns null. No database row is written here.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Identity;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.AutoPe;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Nexus.Models;
using Razorpay.Api;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Cryptography;
using DorlaNia.Payment.Api.Models.PG.Cashfree;

namespace DorlaNia.Payment.Api.Services.Concrete.PG
{
    public class DorlaNiaPgService : IDorlaNiaPgService
    {
        readonly IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly DorlaNiaClientConfig _dorlaNiaClientConfig;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// The factory's type argument selects the DorlaNia client provider, so all four methods
        /// share one HTTP service and differ only in the endpoint taken from _dorlaNiaClientConfig.
        /// </summary>
        public DorlaNiaPgService(IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper, IHttpServiceFactory<Services.Concrete.Http.HttpClientProvider.DorlaNiaHttpClientProvider> httpServiceFactory, DorlaNiaClientConfig dorlaNiaClientConfig, ILoggingService loggingService)
        {
            _httpContextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            _userService = userService;
            _httpService = httpServiceFactory.GetHttpService();
            _dorlaNiaClientConfig = dorlaNiaClientConfig;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Session data of the current request. Every payload below reads UserId and Usercode from
        /// it, so a signed-in user is required.
        /// </summary>
        private SessionDataModel UserData
        {
            get { return _httpContextHelper?.UserData; }
        }


        /// <summary>
        /// Takes an AutoPePaymentRequest, unlike the other three methods, but sends the same
        /// payload shape to the OpenMoney endpoint.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> CreateOpenMoneyPayment(AutoPePaymentRequest request)
        {
            // An empty name is rejected before anything is logged or posted.
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            // Partner id and user code always come from the session, whatever the caller sent, and
            // are passed to the remote service as ordinary request fields.
            InitiatePaymentBaseRequest payload = new InitiatePaymentBaseRequest()
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                Name = request.Name,
                PartnerId = UserData.UserId,
                UserCode = UserData.Usercode,
                RedirectUri = request.RedirectUri
            };

            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateOpenMoneyPayment-REQ", JsonConvert.SerializeObject(payload));
            // The reply is wrapped in ResponseModel; a reply whose Data is null is treated the
            // same as a missing reply.
            var clientResult = await _httpService.PostAsync<InitiatePaymentBaseRequest, ResponseModel<InitiatePaymentBaseResponse>>(_dorlaNiaClientConfig.OpenMoneyFtPg.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateOpenMoneyPayment-RES", JsonConvert.SerializeObject(clientResult));

            // The remote Data is returned as is, including its TopupId and OrderId, so the caller
            // sees whatever ids the remote service assigned.
            if (clientResult != null && !string.IsNullOrWhiteSpace(clientResult.Data?.CheckoutUrl))
            {
                return clientResult.Data;
            }
            return null;
        }

        /// <summary>
        /// Same flow as CreateOpenMoneyPayment, taking a PgInitiateRequest and posting to the
        /// UnlimitFt endpoint.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> CreateUnlimitFtPayment(PgInitiateRequest request)
        {
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            InitiatePaymentBaseRequest payload = new InitiatePaymentBaseRequest()
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                Name = request.Name,
                PartnerId = UserData.UserId,
                UserCode = UserData.Usercode,
                RedirectUri = request.RedirectUri

            };

            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateUnlimitFtPayment-REQ", JsonConvert.SerializeObject(payload));
            var clientResult = await _httpService.PostAsync<InitiatePaymentBaseRequest, ResponseModel<InitiatePaymentBaseResponse>>(_dorlaNiaClientConfig.UnlimitFtPg.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateUnlimitFtPayment-RES", JsonConvert.SerializeObject(clientResult));

            // A blank or whitespace checkout URL counts as failure, so callers only need to check
            // the result for null.
            if (clientResult != null && !string.IsNullOrWhiteSpace(clientResult.Data?.CheckoutUrl))
            {
                return clientResult.Data;
            }
            return null;
        }

        /// <summary>
        /// Same flow, posted to the CashfreeFt endpoint; a null result means no usable checkout URL
        /// came back.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> CreateCashfreeFtPayment(PgInitiateRequest request)
        {
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            InitiatePaymentBaseRequest payload = new InitiatePaymentBaseRequest()
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                Name = request.Name,
                PartnerId = UserData.UserId,
                UserCode = UserData.Usercode,
                RedirectUri = request.RedirectUri
            };

            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateCashfreeFtPayment-REQ", JsonConvert.SerializeObject(payload));
            var clientResult = await _httpService.PostAsync<InitiatePaymentBaseRequest, ResponseModel<InitiatePaymentBaseResponse>>(_dorlaNiaClientConfig.CashfreeFtPg.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateCashfreeFtPayment-RES", JsonConvert.SerializeObject(clientResult));

            if (clientResult != null && !string.IsNullOrWhiteSpace(clientResult.Data?.CheckoutUrl))
            {
                return clientResult.Data;
            }
            return null;
        }

        /// <summary>
        /// Same flow, posted to the WorldlineFt endpoint read from configuration.
        /// </summary>
        public async Task<InitiatePaymentBaseResponse> CreateWorldlineFtPayment(PgInitiateRequest request)
        {
            if (request.Name.Length < 1) { throw new Exception("Invalid name"); }

            InitiatePaymentBaseRequest payload = new InitiatePaymentBaseRequest()
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                Name = request.Name,
                PartnerId = UserData.UserId,
                UserCode = UserData.Usercode,
                RedirectUri = request.RedirectUri
            };

            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateCashfreeFtPayment-REQ", JsonConvert.SerializeObject(payload));
            var clientResult = await _httpService.PostAsync<InitiatePaymentBaseRequest, ResponseModel<InitiatePaymentBaseResponse>>(_dorlaNiaClientConfig.WorldlineFtPg.PaymentEndpoint, payload);
            _loggingService.WriteLogToFile("DorlaNiaPgService:CreateCashfreeFtPayment-RES", JsonConvert.SerializeObject(clientResult));

            // As in the other methods, the remote response is passed through only when Data exists
            // and its CheckoutUrl is non-blank.
            if (clientResult != null && !string.IsNullOrWhiteSpace(clientResult.Data?.CheckoutUrl))
            {
                return clientResult.Data;
            }
            return null;
        }

    }
}
