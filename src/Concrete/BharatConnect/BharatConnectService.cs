/*
 * Calls a bill-payment provider's category and biller-info endpoints, each time first obtaining a
 * bearer token for the signed-in user. GenerateTokenAsync posts the user's id and code with a
 * configured API token as a form. Each public call logs its request and response through the
 * logging service around the HTTP call. No token is kept between calls, so every request makes two
 * round trips.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.BharatConnect;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Account;
using AccessTokenResponse = DorlaNia.Payment.Api.Models.DorlaNiaPortal.AccessTokenResponse;

namespace DorlaNia.Payment.Api.Services.Concrete.BharatConnect
{
    public class BharatConnectService : IBharatConnectService
    {
        private readonly ILoggingService _logger;
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly BharatConnectConfig _bharatConnectConfig;
        private readonly IHttpService _httpService;
        public BharatConnectService(
            ILoggingService loggingService,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            IHttpServiceFactory<Services.Concrete.Http.HttpClientProvider.BharatConnectHttpClientProvider> httpServiceFactory,
            BharatConnectConfig bharatConnectConfig)
        {
            _logger = loggingService;
            this._httpContextHelper = httpContextHelper;
            this._bharatConnectConfig = bharatConnectConfig;
            _httpService = httpServiceFactory.GetHttpService();
        }


        /// <summary>
        /// GenerateTokenAsync reads UserId and Usercode from this directly, so a session must be
        /// present for any call here.
        /// </summary>
        private SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<Models.BharatConnect.CategoryApiResponse> BillerCategory()
        {
            var token = await GenerateTokenAsync();
            _logger.WriteLogToFile("BharatConnectService:BillerCategory-REQ", "");
            // The category path comes from configuration and is fetched with a GET that passes the
            // freshly generated token.
            var response = await _httpService.GetAsyncV2<Models.BharatConnect.CategoryApiResponse>(_bharatConnectConfig.Bbps.BillerCategory, token);
            _logger.WriteLogToFile("DorlaNiaPgService:CreateOpenMoneyPayment-RES", JsonConvert.SerializeObject(response));
            return response;
        }

        /// <summary>
        /// Posts the request to the biller-info endpoint with a fresh token and returns the body as
        /// it comes.
        /// </summary>
        public async Task<string> GetBillerInfoAsync(Models.BharatConnect.BillerInfoRequest billerInfoRequest)
        {
            var token = await GenerateTokenAsync();
            _logger.WriteLogToFile("BharatConnectService:GetBillerInfo-REQ", JsonConvert.SerializeObject(billerInfoRequest));
            var response = await _httpService.PostAsync<Models.BharatConnect.BillerInfoRequest, string>(_bharatConnectConfig.Bbps.BillerInfo, billerInfoRequest, "application/json", null, token);
            _logger.WriteLogToFile("BharatConnectService:GetBillerInfo-RES", response);
            return response;
        }

        /// <summary>
        /// Returns the token already prefixed with "Bearer ", ready to pass on as it is; a null
        /// reply or empty AccessToken throws rather than yielding an empty header.
        /// </summary>
        public async Task<string> GenerateTokenAsync()
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
             {
               new KeyValuePair<string, string>("user_id",UserData.UserId.ToString()) ,
               new KeyValuePair<string, string>("user_code",UserData.Usercode),
               new KeyValuePair<string, string>("api_token", _bharatConnectConfig.ApiToken)
            });

            // Sent as form-encoded content to the configured token endpoint, with null for the two
            // trailing arguments where the biller calls pass the token.
            var response = await _httpService.PostAsync<FormUrlEncodedContent, AccessTokenResponse>(_bharatConnectConfig.TokenEndpoint, content, "application/x-www-form-urlencoded", null, null);
            if (response == null || string.IsNullOrEmpty(response.AccessToken))
            {
                throw new Exception("Failed to generate access token");
            }
            return "Bearer " + response.AccessToken;
        }
    }
}
