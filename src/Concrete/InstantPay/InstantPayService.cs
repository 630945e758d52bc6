/*
 * Runs bill-payment and payout operations against one aggregator through a single HttpService
 * taken at construction, so all calls share one client. Lookup calls post a request and
 * deserialize the text reply, while biller categories come from a local file. BillPayAsync and
 * PayoutPayment share a money path: check the wallet balance against amount plus fee, store a
 * pending debit, and send the request with the new transaction id as external reference. They then
 * settle or refund the stored row based on the reply. WriteLogToFile also appends requests and
 * replies to daily text files.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.BxPayout;
using DorlaNia.Payment.Api.Models.InstantPay;
using DorlaNia.Payment.Api.Models.InstantPay.Payout;
using DorlaNia.Payment.Api.Models.InstantPay.PG;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Services.Interfaces.InstantPay;
using Newtonsoft.Json;
using Nexus.Helpers;
using Nexus.Models.Settings;
using System.Net.Http.Json;
using System.Reflection;

namespace DorlaNia.Payment.Api.Services.Concrete.InstantPay
{
    public class InstantPayService : IInstantPayService
    {
        private readonly IHttpService _httpService;
        private readonly InstantPayConfigModel _configModel;
        private readonly AppSettings _appSettings;
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly ITransactionDbService _transactionDbService;
        private readonly IUserDbServices _userDbServices;
        private readonly IInstantPayRepo _instantPayRepo;
        private readonly ILogger<InstantPayService> _logger;

        /// <summary>
        /// Fixed coordinates set in the constructor and sent only with payouts; bill payments take
        /// their coordinates from the config instead.
        /// </summary>
        private string Latitude;
        private string Longitude;

        public InstantPayService(
            IHttpServiceFactory<InstantPayHttpClientProvider> httpServiceFactory,
             InstantPayConfigModel configModel,
             AppSettings appSettings,
            IHttpContextHelper httpContextHelper,
            ITransactionDbService transactionDbService,
            IInstantPayRepo instantPayRepo,
            ILogger<InstantPayService> logger,
            IUserDbServices userDbServices
            )
        {
            // The service is fetched once here, so this instance reuses the same client in every
            // method.
            _httpService = httpServiceFactory.GetHttpService();
            _configModel = configModel;
            _appSettings = appSettings;
            _httpContextHelper = httpContextHelper;
            _transactionDbService = transactionDbService;
            _userDbServices = userDbServices;
            _instantPayRepo = instantPayRepo;
            _logger = logger;
            Latitude = "34.2335";
            Longitude = "12.3325";
        }
        /// <summary>
        /// BillPayAsync and PayoutPayment read UserId and Usercode from this, so they need a
        /// request with session data; a null value throws there.
        /// </summary>
        private SessionDataModel UserData => _httpContextHelper?.UserData;
        public async Task<List<BBPSBillerRecord>> GetBillerListAsync(string categoryKey)
        {
            // Only the first page of up to 199 records is requested, and no further pages are
            // fetched. An empty UpdatedAfterDate is sent as given.
            var request = new BBPSBillerClientRequest
            {
                Pagination = new Pagination
                {
                    PageNumber=1,
                    RecordsPerPage=199
                },
                Filters = new Filters
                {
                    CategoryKey = categoryKey,
                    UpdatedAfterDate=""
                }
            };


            // Serialized once up front, so the logged text and the posted body are the same
            // string.
            var serializeObject = HelperMethods.SerializeWithSystemText(request);
            WriteLogToFile("InstantPay-GetBillerListAsync-ClientCallRequest", serializeObject);
            var response = await _httpService.PostAsync<string>(_configModel.BillerListEndpoint, serializeObject, "application/json");
            WriteLogToFile("InstantPay-GetBillerListAsync-ClientCallResponse", response);
            // A failed HTTP call yields a null response string here, since PostAsync returns
            // default on non-success, and so an empty list.
            BBPSBillerClientModel billerClientRes = response?.DeserializeWithSystemText<BBPSBillerClientModel>();
            // A reply without Data also falls through to the empty list.
            if (billerClientRes?.Data != null)
            {
                return billerClientRes.Data.Records;
            }

            return [];
        }

        /// <summary>
        /// Uses reflection over the object's public properties, drops those whose value is null,
        /// and sends the rest as name=ToString() pairs. For example, an object with Name "A", Age 3
        /// and Note null yields Name=A&amp;Age=3.
        /// </summary>
        public FormUrlEncodedContent ConvertToFormUrlEncodedContent(object obj)
        {

            return new FormUrlEncodedContent(obj.GetType()
                .GetProperties()
                .Where(prop => prop.GetValue(obj) != null)
                .ToDictionary(prop => prop.Name, prop => prop.GetValue(obj)?.ToString()));
        }

        /// <summary>
        /// Reads categories from a local sample file rather than the aggregator.
        /// </summary>
        public async Task<List<BillerCategoryModel>> GetBillerCategoryAsync()
        {
            // The file is read synchronously, so the method completes without awaiting anything. A
            // missing file or a null SampleDataPath throws.
            var filePath = Path.Combine(_appSettings.SampleDataPath, "BillerCategoryList.txt");
            var file = File.ReadAllText(filePath);
            var deserializeObject = file.DeserializeWithSystemText<BBPSBillerCategoryClientModel>();
            return deserializeObject.Data;
        }
        public async Task<BillFetchResponse> FetchBillDetailsAsync(BillFetchRequest request)
        {
            // This string is only for the log; PostAsync serializes the request object again with
            // System.Text.Json to build the body.
            string requestObject = request.SerializeWithSystemText();
            WriteLogToFile("InstantPay-FetchBillDetailsAsync-ClientCallRequest", requestObject);
            // Asking for string returns the raw reply text, which is logged before it is parsed.
            var response = await _httpService.PostAsync<BillFetchRequest, string>(_configModel.BillerFetchEndpoint, request);
            WriteLogToFile("InstantPay-FetchBillDetailsAsync-ClientCallResponse", response);
            return response.DeserializeWithSystemText<BillFetchResponse>();
        }

        /// <summary>
        /// Appends to one file per action per day, e.g. action "X" on 5 March 2024 goes to
        /// lorratro_x_05032024.txt. Nothing is written when LoggingPath is empty.
        /// </summary>
        private void WriteLogToFile(string actionName, string message)
        {
            string path = _appSettings.LoggingPath;
            if (!string.IsNullOrEmpty(path))
            {
                // Directory creation sits outside the try, so an error creating the folder reaches
                // the caller.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                try
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.AppendLine(message);
                    sb.AppendLine("---------------------------------------------------------------------------------------");
                    // The date part uses local time, so entries after midnight go to a new file.
                    // actionName is lowercased for the file name.
                    File.AppendAllText(Path.Combine(path, $"lorratro_{actionName.ToLower()}_{DateTime.Now.ToString("ddMMyyyy")}.txt"), sb.ToString());
                }
                catch (Exception)
                {
                    // Logging failures are swallowed, so a file error never aborts the calling
                    // operation.
                }
            }
        }
        public async Task<BillerDetailsResponse> GetBillerDetailsAsync(string billerId)
        {
            var request = new BillerDetailsRequest
            {
                BillerId = billerId
            };

            // The logged text is the exact body posted to BillerDetailsEndpoint.
            var serializeObject = HelperMethods.SerializeWithSystemText(request);
            WriteLogToFile("InstantPay-GetBillerDetailsAsync-ClientCallRequest", serializeObject);
            var response = await _httpService.PostAsync<string>(_configModel.BillerDetailsEndpoint, serializeObject, "application/json");
            WriteLogToFile("InstantPay-GetBillerDetailsAsync-ClientCallResponse", response);
            return response.DeserializeWithSystemText<BillerDetailsResponse>();
        }
        public async Task<InstantPayBillPayResponse> BillPayAsync(InstantPayBillPayRequest request)
        {

            // Any exception, such as a balance lookup failure or a non-numeric amount, is logged
            // to file and to the logger and then rethrown. The catch does not change the stored
            // transaction.
            try
            {
                var response = new InstantPayBillPayResponse();
                var balance = await _userDbServices.PartnerAvailBalance(UserData.UserId);
                // A missing balance record aborts with an exception before anything is stored.
                if (balance == null)
                {
                    throw new Exception("Somthing went wrong, try again later.");
                }
                // Compares against the amount plus the fee that is set below.
                if (balance.AvailBal < Convert.ToDecimal(request.transactionAmount) + (request.categoryId.ToUpper() == "C15" ? 25 : 0))
                {
                    // A short balance returns status "F" before any transaction is stored, so
                    // nothing needs refunding.
                    response.Status = "F";
                    response.ResponseMessage = "Insufficient wallet balance, please topup you wallet";
                    return response;
                }
                // Stored as a pending "P" debit with the same fee the balance check used. For
                // example, amount "100" with category "c15" gives TranAmount 100 and TranFee 25,
                // which needs a balance of at least 125, since ToUpper makes the category match
                // case-insensitive.
                TransactionDbModel transactionModel = new()
                {
                    PartnerId = UserData.UserId,
                    ServiceId = 14,
                    AgencyId = 6,
                    TranReference = "",
                    TranReference1 = "",
                    TranType = "D",
                    TranDesc = "",
                    TranAmount = Convert.ToDecimal(request.transactionAmount),
                    TranFee = request.categoryId.ToUpper() == "C15" ? 25 : 0,
                    AgencyComm = 0,
                    Status = "P",
                    Udf1 = "",
                    Udf2 = "",
                    Udf3 = "",
                    Udf4 = "422388",
                    Udf5 = "",
                    Udf6 = "",
                    UserBy = UserData.Usercode
                };


                // The database assigns the id, and the outgoing request carries it as externalRef.
                transactionModel.TranId = await _transactionDbService.SubmitTransactionRequest(transactionModel);
                request.externalRef=transactionModel.TranId.ToString();
                // Device fields are overwritten with fixed values and the config's coordinates,
                // whatever the caller sent; request.deviceInfo must already be non-null.
                request.deviceInfo.terminalId = "12813923";
                request.deviceInfo.postalCode = "110044";
                request.deviceInfo.geoCode = $"{_configModel.Latitude},{_configModel.Longitude}";
                var serializeObject = HelperMethods.SerializeWithSystemText(request);
                WriteLogToFile("InstantPay-BillPayAsync-ClientCallRequest", serializeObject);
                var serResponse = await _httpService.PostAsync<InstantPayBillPayRequest, string>(_configModel.BillPayEndpoint, request);
                WriteLogToFile("InstantPay-BillPayAsync-ClientCallResponse", serResponse);

                // A null reply leaves the references and the description null on the stored row.
                var billPayRes = serResponse?.DeserializeWithSystemText<InstantPayBillPayClientResponse>();
                transactionModel.TranReference = billPayRes?.Orderid;
                transactionModel.TranReference1 = billPayRes?.Data?.TxnReferenceId;
                // TranDesc takes the aggregator's Status text, which later becomes the message
                // returned to the caller.
                transactionModel.TranDesc = billPayRes?.Status;
                // Any status code other than these three leaves the status "P", which is then
                // updated like a success and not refunded; no answer at all counts as "ERR".
                switch (billPayRes?.Statuscode ?? "ERR")
                {
                    case "TXN":
                        transactionModel.Status = "S";
                        break;
                    case "F":
                        transactionModel.Status = "F";
                        break;
                    case "ERR":
                        transactionModel.Status = "F";
                        break;
                }
                // A settled or pending row is updated with IsComm set to "N"; a failed row goes to
                // TransactionRefund instead.
                if (transactionModel.Status == "S" || transactionModel.Status == "P")
                {
                    transactionModel.IsComm = "N";
                    await _transactionDbService.TransactionUpdate(transactionModel);
                }
                else
                {
                    await _transactionDbService.TransactionRefund(transactionModel);
                }

                // The reply mirrors the stored row, with the aggregator's status text as both
                // TranDesc and ResponseMessage.
                response.TranId = transactionModel.TranId;
                response.TranDesc = transactionModel.TranDesc;
                response.Status = transactionModel.Status;
                response.ResponseMessage = transactionModel.TranDesc;
                response.TranReference = transactionModel.TranReference;
                response.TranReference1 = transactionModel.TranReference1;
                response.TranFee = transactionModel.TranFee;
                response.TranAmount = transactionModel.TranAmount;
                response.PartnerId = transactionModel.PartnerId;
                return response;

            }
            catch (Exception ex)
            {
                WriteLogToFile("InstantPay-BillPayAsync-Error", ex.Message);
                _logger.LogError(ex, $"InstantPayService-BillPayAsync-Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Records a debit with a fixed fee of 25, sends an IMPS payout, and maps only "TXN" to
        /// success; any other outcome is refunded.
        /// </summary>
        public async Task<BxPayoutResponse> PayoutPayment(IPayPayoutRequest request)
        {
            // For example, an Amount of 1000 needs an available balance of at least 1025. In bill
            // payment, by contrast, the fee depends on the category.
            decimal tranFee = 25;
            string response = "";
            var transactionResponse = new BxPayoutResponse();
            var balance = await _userDbServices.PartnerAvailBalance(UserData.UserId);
            // As with bill payment, a missing balance record throws before anything is stored.
            if (balance == null)
            {
                throw new Exception("Somthing went wrong, try again later.");
            }
            if (balance.AvailBal < Convert.ToDecimal(request.Amount) + tranFee)
            {
                transactionResponse.Status = "F";
                transactionResponse.ResponseMessage = "Insufficient wallet balance, please topup you wallet";
                return transactionResponse;
            }


            // Stored as a pending debit under service 40 and agency 30, with the payee account
            // number kept in Udf2.
            TransactionDbModel transactionModel = new()
            {
                PartnerId = UserData.UserId,
                ServiceId = 40,
                AgencyId = 30,
                TranReference = "",
                TranReference1 = "",
                TranType = "D",
                TranDesc = "",
                TranAmount = Convert.ToDecimal(request.Amount),
                TranFee = tranFee,
                AgencyComm = 0,
                Status = "P",
                Udf1 = "",
                Udf2 = request.AccountNumber,
                Udf3 = "",
                Udf4 = "",
                Udf5 = "",
                Udf6 = "",
                UserBy = UserData.Usercode
            };
            // The returned id becomes ExternalRef on the payout request below.
            transactionModel.TranId = await _transactionDbService.SubmitTransactionRequest(transactionModel);
            #region "Send request to broker"
            var payoutReq = new InstantPayPayoutRequest();
            payoutReq.TransferAmount = request.Amount.ToString();

            // The payer is fixed; only the payee comes from the caller.
            payoutReq.Payer = new Payer
            {
                BankProfileId = "0",
                AccountNumber = "9000000000",
            };

            payoutReq.Payee = new Payee
            {
                Name = request.Name,
                AccountNumber = request.AccountNumber,
                BankIfsc = request.BankIfsc,
            };


            // Every payout is sent as IMPS, with the constructor's fixed coordinates.
            payoutReq.TransferMode = "IMPS";

            payoutReq.Latitude = Latitude;
            payoutReq.Longitude = Longitude;
            payoutReq.AlertEmail = "";
            payoutReq.ExternalRef = transactionModel.TranId.ToString();


            payoutReq.Purpose = "";
            payoutReq.Remarks = "Remark";


            // Newtonsoft serialization is used only for the log. PostAsync builds the real body
            // with System.Text.Json, so the logged text can differ from the sent body if the
            // models carry library-specific attributes.
            var requestSerialized = JsonConvert.SerializeObject(payoutReq);
            WriteLogToFile("InstantPayService-PayoutPayment2-REQ", requestSerialized);

            // The path is relative, so it resolves against the base address the client provider
            // set.
            response = await _httpService.PostAsync<InstantPayPayoutRequest, string>("payments/payout", payoutReq);

            WriteLogToFile("InstantPayService-PayoutPayment2-RES", response);
            // A null response string deserializes to null, leaving Status unset in the returned
            // object, and the debit is refunded.
            var payoutResponse = JsonConvert.DeserializeObject<InstantPayPayoutResponse>(response ?? "");
            // When the reply parses, the stored TranId is copied into the response; when it does
            // not, TranId stays unset as well.
            if (payoutResponse != null)
            {
                // The references are the other way round from bill payment: TranReference takes
                // TxnReferenceId and TranReference1 takes Orderid.
                transactionResponse.TranReference = payoutResponse.Data?.TxnReferenceId;
                transactionResponse.TranReference1 = payoutResponse.Orderid;
                transactionResponse.TranDesc = payoutResponse.Status;
                transactionResponse.TranId = transactionModel.TranId;
                if (payoutResponse.Statuscode == "TXN")
                {
                    transactionResponse.Status = "S";
                }
                else
                {
                    transactionResponse.Status = "F";
                }
            }
            // A success settles the stored transaction; anything else refunds it.
            transactionModel.TranReference = transactionResponse.TranReference;
            transactionModel.TranReference1 = transactionResponse.TranReference1;
            transactionModel.TranDesc = transactionResponse.TranDesc;
            // Settling sets IsComm to "N" before the update, as the bill-payment path does.
            if (transactionResponse.Status == "S")
            {
                transactionModel.Status = "S";
                transactionModel.IsComm = "N";
                await _transactionDbService.TransactionUpdate(transactionModel);
            }
            else
            {
                await _transactionDbService.TransactionRefund(transactionModel);
            }
            return transactionResponse;
            #endregion
        }
    }
}
