/*
 * Wraps the InstantPay AEPS HTTP API: outlet sign-up by eKYC then OTP, outlet list, login status
 * and login, cash withdrawal and deposit, balance inquiry, mini statement and the bank list. Most
 * methods serialize the request, write it to a dated log file and the logger, send it through the
 * HTTP service from the factory, log the response and return the body as a string. The eKYC
 * initiate call encrypts the aadhaar before sending; five calls log a masked copy but send the
 * unmasked JSON. Only the OTP step stores data, the returned outlet id for a partner, which
 * ListPartnerOutletId lists from the same repository.
 */
using DorlaNia.Payment.Api.Models.AepsInstantPay;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.Base;
using DorlaNia.Payment.Api.Models.InstantPay;
using DorlaNia.Payment.Api.Models.Report;
using DorlaNia.Payment.Api.Models.Transaction;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.AepsInstantPay;
using DorlaNia.Payment.Api.Services.Interfaces.PG;
using Razorpay.Api;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Nexus.Models.Settings;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Models.Account;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using DorlaNia.Payment.Api.Database.Interfaces;
using Nexus.Models;

namespace DorlaNia.Payment.Api.Services.Concrete.AepsInstantPay
{
    public class AepsInstantPayService : IAepsInstantPayService
    {
        #region private prop.
        /// <summary>
        /// Built once in the constructor by the factory typed with InstantPayHttpClientProvider;
        /// every provider call below goes through it with a relative path.
        /// </summary>
        private readonly IHttpService _httpService;
        /// <summary>
        /// Supplies EncryptionKey for the eKYC aadhaar encryption, whose UTF-8 byte length must be
        /// 16, 24 or 32 for Aes to accept it.
        /// </summary>
        private readonly InstantPayConfigModel _configModel;
        /// <summary>
        /// LoggingPath decides where WriteLogToFile writes; an empty value turns file logging off.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly ITransactionDbService _transactionDbService;
        private readonly IUserDbServices _userDbServices;
        private readonly IInstantPayRepo _instantPayRepo;
        private readonly ILogger<AepsInstantPayService> _logger;
        #endregion
        #region cons.

        public AepsInstantPayService(IHttpServiceFactory<InstantPayHttpClientProvider> httpServiceFactory,
            InstantPayConfigModel configModel, AppSettings appSettings,
            IHttpContextHelper httpContextHelper, ITransactionDbService transactionDbService,
            IInstantPayRepo instantPayRepo, ILogger<AepsInstantPayService> logger, IUserDbServices userDbServices)
        {
            _httpService = httpServiceFactory.GetHttpService();
            _configModel = configModel;
            _appSettings = appSettings;
            _httpContextHelper = httpContextHelper;
            _transactionDbService = transactionDbService;
            _userDbServices = userDbServices;
            _instantPayRepo = instantPayRepo;
            _logger = logger;
        }
        #endregion

        #region public prop

        private SessionDataModel UserData => _httpContextHelper?.UserData;
        private void WriteLogToFile(string actionName, string message)
        {
            // Local date as day, month and four-digit year with no separators; it ends the file
            // name, so each action starts a new file every day.
            string now = DateTime.Now.ToString("ddMMyyyy");

            string path = _appSettings.LoggingPath;

            // An empty or missing path skips file logging without affecting the call.
            if (!string.IsNullOrEmpty(path))
            {
                // Directory creation sits outside the try, so an error here reaches the caller,
                // unlike a failed write.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                try
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine(message);
                    stringBuilder.AppendLine("---------------------------------------------------------------------------------------");

                    // The action name is lowercased but otherwise kept, spaces included, so the
                    // REQ, RES and ERR entries of one method go to three separate files.
                    File.AppendAllText(Path.Combine(path, $"lorratro_{actionName.ToLower()}_{now}.txt"), stringBuilder.ToString());
                }
                catch (Exception)
                {
                    // A logging failure is swallowed, so it never fails a call that the provider
                    // has already processed.
                }
            }
        }

        /// <summary>
        /// The request as JSON for the logs, with the aadhaar number masked but for its last four
        /// digits and the OTP masked whole.
        /// </summary>
        private static string MaskedJson(object request)
        {
            // Works on a new JObject, so the request that is sent keeps its real values; property
            // names match case-sensitively, so only properties serialized exactly as aadhaar and
            // otp are masked.
            JObject json = JObject.FromObject(request);
            // A 12-digit value keeps its last four, so 123456789012 becomes XXXXXXXX9012; a
            // missing key or a value of four characters or fewer is left as it is.
            if (json["aadhaar"]?.ToString() is { Length: > 4 } aadhaar)
                json["aadhaar"] = new string('X', aadhaar.Length - 4) + aadhaar[^4..];
            if (json["otp"] != null)
                json["otp"] = "XXXXXX";
            // Formatting.None writes the JSON on one line, so each log entry stays on a single
            // line.
            return json.ToString(Formatting.None);
        }
        #endregion

        /// <summary>
        /// Returns Base64 of a fresh random IV followed by the CBC cipher text, so the same aadhaar
        /// encrypts differently on every call and a reader must split off the first 16 bytes as the
        /// IV.
        /// </summary>
        private string Aes256Encrypt(string Aadhaar, string EncryptionKey)
        {
            try
            {
                // The key is the UTF-8 bytes of the configured string, so its length picks the AES
                // variant: 32 bytes gives AES-256, 16 or 24 give the shorter keys, and any other
                // length throws when assigned.
                using (Aes aes = Aes.Create())
                {
                    // Set the encryption key and IV (Initialization Vector)
                    aes.Key = Encoding.UTF8.GetBytes(EncryptionKey);
                    aes.Mode = CipherMode.CBC;  // Cipher Block Chaining
                    aes.GenerateIV();           // Automatically generates a random IV

                    byte[] iv = aes.IV;  // Save the IV for later use in decryption

                    // Perform encryption
                    using (var encryptor = aes.CreateEncryptor(aes.Key, iv))
                    {
                        byte[] plainBytes = Encoding.UTF8.GetBytes(Aadhaar);
                        byte[] encryptedBytes;

                        using (var ms = new MemoryStream())
                        {
                            using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                            {
                                cs.Write(plainBytes, 0, plainBytes.Length);
                                // Writes the padded final block; reading the stream before this
                                // would miss the last block of cipher text.
                                cs.FlushFinalBlock();
                                encryptedBytes = ms.ToArray();
                            }
                        }

                        // Prepend the IV to the encrypted data for decryption later
                        byte[] combinedIvAndEncryptedData = new byte[iv.Length + encryptedBytes.Length];
                        Array.Copy(iv, 0, combinedIvAndEncryptedData, 0, iv.Length);
                        Array.Copy(encryptedBytes, 0, combinedIvAndEncryptedData, iv.Length, encryptedBytes.Length);

                        // For a 12-character aadhaar: 12 bytes pad to one 16-byte block, plus the
                        // 16-byte IV gives 32 bytes, which encode as 44 Base64 characters.
                        return Convert.ToBase64String(combinedIvAndEncryptedData); // Return Base64 string
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack; AgentOutletEkycInitiate's catch logs the
                // message.
                throw;
            }
        }

        /// <summary>
        /// Replaces aadhaar on the caller's model in place, so the caller sees cipher text
        /// afterwards and a second call with the same model would encrypt it again; the logs get
        /// the encrypted value, and the raw response is returned without parsing.
        /// </summary>
        public async Task<string> AgentOutletEkycInitiate(InstantPayModel instantPayModel)
        {
            try
            {
                instantPayModel.aadhaar = Aes256Encrypt(instantPayModel.aadhaar, _configModel.EncryptionKey);
                string JsonString = JsonConvert.SerializeObject(instantPayModel);
                WriteLogToFile("AepsInstantPayService AgentOutletEkycInitiate-REQ", JsonString);
                _logger.LogInformation("AepsInstantPayService AgentOutletEkycInitiate-REQ: {JsonString}", JsonString);
                var strResponse = await _httpService.PostAsync<string>("user/outlet/signup/initiate", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService AgentOutletEkycInitiate-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService AgentOutletEkycInitiate-RES: {strResponse}", strResponse);
                return strResponse;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack; throw keeps the original
                // exception for the caller.
                WriteLogToFile("AepsInstantPayService AgentOutletEkycInitiate-ERR", ex.Message);
                _logger.LogError("AepsInstantPayService AgentOutletEkycInitiate-ERR: {Message}", ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Sends the OTP validation with real values, logs only the masked copy, and on success
        /// stores the returned outlet id against PartnerId; the provider response is returned
        /// whether or not it succeeded.
        /// </summary>
        public async Task<string> AgentOutletOTPSubmit(InstantPayEkycOTPValidateModel instantPayEkycOTPValidateModel, long PartnerId)
        {
            string outletId = "";
            try
            {
                string JsonString = JsonConvert.SerializeObject(instantPayEkycOTPValidateModel);
                _logger.LogInformation("AepsInstantPayService AgentOutletOTPSubmit-REQ: {JsonString}", MaskedJson(instantPayEkycOTPValidateModel));
                WriteLogToFile("AepsInstantPayService AgentOutletOTPSubmit-REQ", MaskedJson(instantPayEkycOTPValidateModel));
                var strResponse = await _httpService.PostAsync<string>("user/outlet/signup/validate", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService AgentOutletOTPSubmit-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService AgentOutletOTPSubmit-RES: {strResponse}", strResponse);
                // The code below reads the DataSet by table position and by the name data, so it
                // needs a first table with a statuscode column and a data table with an outletId
                // column; a missing table or column throws and ends in the catch.
                DataSet ds = Helper.JsonStringToDataSet(strResponse, 0);
                // Only an exact, case-sensitive TXN status stores the outlet id; any other status,
                // or an empty first table, returns the response without saving.
                if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["statuscode"].ToString() == "TXN")
                {
                    // Only the first row of the data table is read.
                    outletId = ds.Tables["data"].Rows[0]["outletId"].ToString();
                    InstantPayOutletAddModel instantPayOutletAddModel = new InstantPayOutletAddModel()
                    {
                        OutletId = outletId,
                        PartnerId = PartnerId,
                        Remarks = "Success",
                        ResponseData = strResponse
                    };
                    _logger.LogInformation("AepsInstantPayService AgentOutletOTPSubmit-AddPartnerOutletId: {instantPayOutletAddModel}", JsonConvert.SerializeObject(instantPayOutletAddModel));
                    // If this save throws, the caller gets an exception although the provider has
                    // already accepted the OTP.
                    await _instantPayRepo.AddPartnerOutletId(instantPayOutletAddModel);
                }
                return strResponse;
            }
            catch (Exception ex)
            {
                WriteLogToFile("AepsInstantPayService AgentOutletOTPSubmit-ERR", ex.Message);
                _logger.LogError("AepsInstantPayService AgentOutletOTPSubmit-ERR: {Message}", ex.Message);
                throw;
            }
        }


        public async Task<IEnumerable<InstantPayOutletAddResponseModel>> ListPartnerOutletId(InstantPayOutletAddModel instantPayOutletAddModel)
        {
            try
            {
                WriteLogToFile("AepsInstantPayService ListPartnerOutletId-REQ", JsonConvert.SerializeObject(instantPayOutletAddModel));
                _logger.LogInformation("AepsInstantPayService ListPartnerOutletId-REQ: {instantPayOutletAddModel}", JsonConvert.SerializeObject(instantPayOutletAddModel));
                var obj = await _instantPayRepo.ListPartnerOutletId(instantPayOutletAddModel);


                // A null result from the repository becomes an empty list, so callers can
                // enumerate without a null check.
                return obj ?? new List<InstantPayOutletAddResponseModel>();


            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<string> BankList()
        {
            try
            {
                // The GET has no body, so the file entry holds only the separator line.
                WriteLogToFile("AepsInstantPayService BankList-REQ", "");
                _logger.LogInformation("AepsInstantPayService BankList-REQ: {Request}", "fi/remit/out/domestic/banks");
                string strResponse = await _httpService.GetAsync<string>("fi/remit/out/domestic/banks");
                WriteLogToFile("AepsInstantPayService BankList-RES", strResponse);
                // DeserializeObject hands the logger a parsed JSON token instead of the raw
                // string; malformed JSON throws here, before the return.
                _logger.LogInformation("AepsInstantPayService BankList-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                // JObject.Parse accepts only a JSON object at the top level, so an array body
                // throws, and ToString returns it re-indented rather than the original text.
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the merchant request to the outlet list endpoint; logging, parsing and the
        /// returned text follow BankList.
        /// </summary>
        public async Task<string> MerchanList(MerchantRequest merchantRequest)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(merchantRequest);
                WriteLogToFile("AepsInstantPayService MerchanList-REQ", JsonString);
                _logger.LogInformation("AepsInstantPayService MerchanList-REQ: {Request}", JsonString);
                string strResponse = await _httpService.PostAsync<string>("user/outlet/list", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService MerchanList-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService MerchanList-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Same pattern as MerchanList against the outlet login status endpoint, with the request
        /// logged unmasked.
        /// </summary>
        public async Task<string> OutletLoginStatus(OutletLoginStatusReq outletLoginStatusReq)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(outletLoginStatusReq);
                WriteLogToFile("AepsInstantPayService OutletLoginStatus-REQ", JsonString);
                _logger.LogInformation("AepsInstantPayService OutletLoginStatus-REQ: {Request}", JsonString);

                string strResponse = await _httpService.PostAsync<string>("fi/aeps/outletLoginStatus", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService OutletLoginStatus-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService OutletLoginStatus-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Same pattern as MerchanList against the outlet login endpoint, with the request logged
        /// unmasked.
        /// </summary>
        public async Task<string> OutletLogin(OutletLoginReq outletLoginReq)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(outletLoginReq);
                WriteLogToFile("AepsInstantPayService OutletLogin-REQ", JsonString);
                _logger.LogInformation("AepsInstantPayService OutletLogin-REQ: {Request}", JsonString);
                string strResponse = await _httpService.PostAsync<string>("fi/aeps/outletLogin", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService OutletLogin-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService OutletLogin-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public async Task<string> CashWithdrawal(CashWithdrawalReq cashWithdrawalReq)
        {
            try
            {
                // The unmasked JSON is what is sent; only the two log copies pass through
                // MaskedJson.
                string JsonString = JsonConvert.SerializeObject(cashWithdrawalReq);
                WriteLogToFile("AepsInstantPayService OutletLogin-REQ", MaskedJson(cashWithdrawalReq));
                _logger.LogInformation("AepsInstantPayService OutletLogin-REQ: {Request}", MaskedJson(cashWithdrawalReq));
                string strResponse = await _httpService.PostAsync<string>("fi/aeps/cashWithdrawal", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService OutletLogin-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService OutletLogin-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the unmasked deposit request and logs only masked copies; response handling
        /// follows BankList.
        /// </summary>
        public async Task<string> CashDeposit(CashDepositReq cashDepositReq)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(cashDepositReq);
                WriteLogToFile("AepsInstantPayService CashDeposit-REQ", MaskedJson(cashDepositReq));
                _logger.LogInformation("AepsInstantPayService CashDeposit-REQ: {Request}", MaskedJson(cashDepositReq));
                string strResponse = await _httpService.PostAsync<string>("fi/aeps/cashDeposit", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService CashDeposit-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService CashDeposit-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the unmasked request and logs only masked copies; response handling follows
        /// BankList.
        /// </summary>
        public async Task<string> BalanceInquiry(BalanceInquiryReq balanceInquiry)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(balanceInquiry);
                WriteLogToFile("AepsInstantPayService BalanceInquiry-REQ", MaskedJson(balanceInquiry));
                _logger.LogInformation("AepsInstantPayService BalanceInquiry-REQ: {Request}", MaskedJson(balanceInquiry));
                string strResponse = await _httpService.PostAsync<string>("fi/aeps/balanceInquiry", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService BalanceInquiry-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService BalanceInquiry-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Takes the same BalanceInquiryReq as BalanceInquiry; only the endpoint differs.
        /// </summary>
        public async Task<string> MiniStatement(BalanceInquiryReq miniStatementReq)
        {
            try
            {
                string JsonString = JsonConvert.SerializeObject(miniStatementReq);
                WriteLogToFile("AepsInstantPayService MiniStatement-REQ", MaskedJson(miniStatementReq));
                _logger.LogInformation("InstantPayService MiniStatement-REQ: {Request}", MaskedJson(miniStatementReq));
                string strResponse = await _httpService.PostAsync<string>("fi/aeps/miniStatement", JsonString, "application/json");
                WriteLogToFile("AepsInstantPayService MiniStatement-RES", strResponse);
                _logger.LogInformation("AepsInstantPayService MiniStatement-RES: {strResponse}", JsonConvert.DeserializeObject(strResponse));
                return JObject.Parse(strResponse).ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
