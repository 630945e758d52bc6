/*
 * Starts a hosted payment for the signed-in partner in two posts. The session user's id and
 * usercode go with the configured API token as a form to the token endpoint, and the returned
 * bearer value then goes with a JSON payment request to the configured payment URL. Partner
 * identity comes from the per-request session through IHttpContextHelper, so both calls need an
 * authenticated request context. The request and response bodies are written to the file log
 * around the payment call.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.DorlaNiaPortal;
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class DorlaNiaPortalService : IDorlaNiaPortalService
    {
        private IHttpContextHelper _httpContextHelper;
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpService _httpService;
        private readonly DorlaNiaPortalConfig _dorlaNiaPortalConfig;
        private readonly ILoggingService _loggingService;

        public DorlaNiaPortalService(
            IWalletDbServices walletDbServices,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            IHttpServiceFactory<DorlaNiaPortalHttpClientProvider> httpServiceFactory,
            DorlaNiaPortalConfig dorlaNiaPortalConfig,
            ILoggingService loggingService
        )
        {
            this._httpContextHelper = httpContextHelper;
            _walletDbServices = walletDbServices;
            _userService = userService;
            // The service comes from the factory typed by DorlaNiaPortalHttpClientProvider, so the
            // token call and the payment call go through that same client.
            _httpService = httpServiceFactory.GetHttpService();
            _dorlaNiaPortalConfig = dorlaNiaPortalConfig;
            _loggingService = loggingService;
        }


        private Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<InitiatePaymentBaseResponse> CreateUnlimit3Payment(PgInitiateRequest request)
        {
            // A null Name throws NullReferenceException here instead of the "Invalid name"
            // exception, and a single space passes, because only length zero is rejected.
            if (request.Name.Length < 1)
            {
                throw new Exception("Invalid name");
            }

            // PartnerId is taken from the session, not from the request, so the payment is booked
            // to the signed-in user; with no session this throws.
            var payload = new InitiatePgPaymentRequest
            {
                Amount = request.Amount,
                Email = request.Email,
                Mobile = request.Mobile,
                FirstName = request.Name,
                PartnerId = UserData.UserId,
                
                RedirectUri = request.RedirectUri,
            };

            // A fresh token is requested for every payment, and nothing is cached between calls.
            var apiToken = await GenerateTokenAsync();

            _loggingService.WriteLogToFile($"DorlaNiaPgService:CreateUnlimitFtPayment-REQ", JsonConvert.SerializeObject(payload));

            var response = await _httpService.PostAsync<InitiatePgPaymentRequest, InitiatePaymentBaseResponse>(
              url: _dorlaNiaPortalConfig.Pg.Unlimit3,
              data: payload,
              contentType: "application/json",
              accessToken: apiToken
          );
            _loggingService.WriteLogToFile($"DorlaNiaPgService:CreateUnlimitFtPayment-RES", JsonConvert.SerializeObject(response));


            // A null response, or any response without a non-blank CheckoutUrl, reaches the caller
            // as null, not as an exception.
            if (response != null && !string.IsNullOrWhiteSpace(response.CheckoutUrl))
            {
                return response;
            }

            return null;
        }

        /// <summary>
        /// Builds the form from the session's UserId and Usercode plus the configured ApiToken. A
        /// reply with a missing or empty AccessToken throws; a reply carrying "abc" returns "Bearer
        /// abc", ready to pass as the accessToken argument of the payment post.
        /// </summary>
        public async Task<string> GenerateTokenAsync()
        {
            var formData = new FormUrlEncodedContent(new[]
            {
            new KeyValuePair<string, string>("user_id",UserData.UserId.ToString()),
            new KeyValuePair<string, string>("user_code", UserData.Usercode),
            new KeyValuePair<string, string>("api_token", _dorlaNiaPortalConfig.ApiToken)
        });


            var tokenResponse = await _httpService.PostAsync<FormUrlEncodedContent, AccessTokenResponse>(
                url: _dorlaNiaPortalConfig.TokenEndpoint,
                data: formData,
                contentType: "application/x-www-form-urlencoded"
            );

            if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.AccessToken))
                throw new Exception("Failed to generate access token");


            return $"Bearer {tokenResponse.AccessToken}";
        }
    }
}
