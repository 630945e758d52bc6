/*
 * Talks to the payment gateway through the HTTP client built for EaseBuzzHttpClientProvider. It
 * posts a form to the relative path "payment/initiateLink", reads the reply as a string and
 * deserializes it into EasebuzzPaymentResponseDto, and it also builds the pay page address from
 * the configured BaseUrl. The form carries a SHA512 hex hash over the request fields and the
 * configured Salt, computed from the same dictionary values that are sent.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.Wallet;
using Nexus.Helpers;
using System.Net.Http;

namespace DorlaNia.Payment.Api.Services.Concrete.Wallet.EaseBuzz
{
    public class EaseBuzzPgService : IEaseBuzzPgService
    {
        private readonly IHttpService _httpService;
        private readonly EaseBuzzConfigModel _configModel;
        private const string _initiateLinkUrl = "payment/initiateLink";
        private const string _payUrl = "pay";
        public EaseBuzzPgService(IHttpServiceFactory<EaseBuzzHttpClientProvider> httpServiceFactory,
            EaseBuzzConfigModel configModel)
        {
            _httpService = httpServiceFactory.GetHttpService();
            _configModel = configModel;
        }
        /// <summary>
        /// Exposes the configured ApiKey as it stands.
        /// </summary>
        public string eKey { get { return _configModel.ApiKey; } }
        
        public async Task<EasebuzzPaymentResponseDto> InitiateLink(DorlaNia.Payment.Api.Models.Wallet.EaseBuzz.EasebuzzPaymentRequestDto model)
        {
            
            var request = PrepareRequest(model);
            var response = await _httpService.PostAsync<FormUrlEncodedContent, string>(
                 url: _initiateLinkUrl,
                 data: request,
                 contentType: "application/json"
             );
            return HelperMethods.DeserializeWithSystemText<EasebuzzPaymentResponseDto>(response,true,true);
        }

        private FormUrlEncodedContent PrepareRequest(EasebuzzPaymentRequestDto easeBuzzPGModel)
        {
            // FirstName, Email and Mobile are trimmed before they go in, and the hash reads them
            // back from this dictionary, so the trimmed values are both sent and hashed; a null
            // one throws.
            var dicRequest = new Dictionary<string, string>
            {
                { "txnid", easeBuzzPGModel.TxnId },
                { "key", _configModel.ApiKey },
                { "amount", easeBuzzPGModel.Amount.ToString() },
                { "firstname", easeBuzzPGModel.FirstName.Trim() },
                { "email", easeBuzzPGModel.Email.Trim() },
                { "phone", easeBuzzPGModel.Mobile.Trim() },
                { "productinfo", "Payment" },
                { "surl", easeBuzzPGModel.SUrl },
                { "furl", easeBuzzPGModel.SUrl },
                { "udf1", "" },
                { "udf2", "" },
                { "udf3", "" },
                { "udf4", "" },
                { "udf5", "" },
                { "udf6", "" },
                { "udf7", "" },
                { "udf8", "" },
                { "udf9", "" },
                { "udf10", "" }
            };

            // Fields are joined as key|txnid|amount|productinfo|firstname|email|udf1…udf10|salt.
            // With every udf empty, eleven pipes sit between email and salt, and changing any sent
            // value or this order would make the hash disagree with the form.
            var hashString = Encryption_Decryption.SHAEncrypt(_configModel.ApiKey + '|' + dicRequest["txnid"] + '|' + dicRequest["amount"] + '|' + dicRequest["productinfo"] + '|' + dicRequest["firstname"] + '|' + dicRequest["email"] + '|' +
                dicRequest["udf1"] + '|' + dicRequest["udf2"] + '|' + dicRequest["udf3"] + '|' + dicRequest["udf4"] + '|' + dicRequest["udf5"] + '|' + dicRequest["udf6"] + '|' + dicRequest["udf7"] + '|' +
                dicRequest["udf8"] + '|' + dicRequest["udf9"] + '|' + dicRequest["udf10"] + '|' + _configModel.Salt
                , "SHA512", false, "HEX");

            dicRequest.Add("hash", hashString);
            return new FormUrlEncodedContent(dicRequest);
        }
        /// <summary>
        /// This is plain concatenation, so BaseUrl must carry its own trailing slash: a BaseUrl
        /// ending in "/" with data "abc" gives BaseUrl followed by "pay/abc".
        /// </summary>
        public string PayUrl(string data)
        {
           return _configModel.BaseUrl + _payUrl+"/"+data;
        }
    
    }
}
