/*
 * Sends bank payouts, balance queries and status checks to one payout provider over a shared HTTP
 * service, and keeps a local transaction record for each payout. Transaction checks the caller's
 * wallet balance in the database and writes a pending record. That record's generated id becomes
 * the provider's requestId; the reply's status is then mapped to "S", "F" or "P". Success updates
 * the stored record and failure refunds it. Pending, or an exception after the record is written,
 * leaves it as first written. The caller comes from the current HTTP context, and the coordinates
 * sent with each payout come from configuration.
 */
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.BxPayout;
using DorlaNia.Payment.Api.Services.Interfaces.BXPayout;
using DorlaNia.Payment.Api.Services.Interfaces.Http;
using DorlaNia.Payment.Api.Database.Interfaces;
using System.Data;
using Nexus.Models.Settings;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Models.User;
using DorlaNia.Payment.Api.Services.Interfaces;
using Nexus.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Helpers;
using DorlaNia.Payment.Api.Services.Concrete.Http.HttpClientProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DorlaNia.Payment.Api.Services.Concrete.BXPayout
{
    public class BXPayoutService : IBXPayout
    {
        private readonly IHttpService _httpService;
        private readonly AppSettings _appSettings;
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly ITransactionDbService _transactionDbService;
        private readonly IUserDbServices _userDbServices;
        /// <summary>
        /// Read once from the config model in the constructor and added as latitude and longitude
        /// to every payout body.
        /// </summary>
        private string latitude;
        private string longitude;

        public BXPayoutService(IHttpServiceFactory<BXPayoutHttpClientProvider> httpServiceFactory, AppSettings appSettings,
       BXPayoutConfig configModel, IHttpContextHelper httpContextHelper,
       IUserDbServices userDbServices, ITransactionDbService transactionDbService)
        {
            _httpService = httpServiceFactory.GetHttpService();
            _appSettings = appSettings;
            _httpContextHelper = httpContextHelper;
            _transactionDbService = transactionDbService;
            _userDbServices = userDbServices;
            this.latitude = configModel.BXDlatitude;
            this.longitude = configModel.BXDlongitude;



        }
        /// <summary>
        /// Transaction reads UserId from this without a check, so a missing helper or session
        /// throws before anything is stored.
        /// </summary>
        private Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<string> GetBalance()
        {
            string rsp = "";
            try
            {

                // Posts an empty body to the balance endpoint and returns the raw reply text
                // unparsed; errors are written to the console and rethrown.
                rsp = await _httpService.PostAsync<string>("get_balance", string.Empty);
                return rsp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while getting balance " + ex.Message);
                throw;
            }
        }

        public async Task<string> GetStatus(string TranId)
        {
            string rsp = "", reqraw = "";
            try
            {
                // The body is just {"requestId": TranId}; Transaction sends its stored TranId
                // under the same key, so that id identifies a payout here.
                JObject joReq = new JObject();

                joReq.Add("requestId", TranId);
                reqraw = joReq.ToString();

                rsp = await _httpService.PostAsync<string>("status_check", reqraw, "application/json");
                return rsp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while getting Status " + ex.Message);
                throw;
            }
        }

        public async Task<BxPayoutResponse> Transaction(BxPayoutRequest request)
        {
            string rsp = "", reqraw = "";
            string utrnnumber = "", bankrefno = "", status = "";
            // Fixed fee of 25 stored on every transaction and added to the amount checked against
            // the balance.
            int trnfee = 25;
            BxPayoutResponse response = new BxPayoutResponse();
            //check Partner have wallet balance
            PartnerBalanceModel userbalance = await _userDbServices.PartnerAvailBalance(this.UserData.UserId);

            if (userbalance == null)
                throw new Exception("Somthing went wrong, try again later.");
            //has?
            if (userbalance.AvailBal < Convert.ToDecimal(request.amount) + trnfee)
            {
                //nope - show msg that you dont have enuf balance in wallet...
                response.Status = "F";
                response.ResponseMessage = "Insufficient wallet balance, please topup you wallet";
                return response;

            }

            // Stored with status "P" before the provider is called, so a record exists even if the
            // call fails; Udf2 keeps the beneficiary account number.
            TransactionDbModel transactionModel = new TransactionDbModel
            {
                PartnerId = this.UserData.UserId,
                ServiceId = 12,
                AgencyId = 4,
                TranReference = "",
                TranReference1 = "",
                TranType = "D",
                TranDesc = "",
                TranAmount = Convert.ToDecimal(request.amount),
                TranFee = trnfee,
                AgencyComm = 0,
                Status = "P",
                Udf1 = "",
                Udf2 = request.accountNumber,
                Udf3 = "",
                Udf4 = "",
                Udf5 = "",
                Udf6 = "",
                UserBy = this.UserData.Usercode
            };




            // The returned id is the payout's requestId, the fourth argument of PostAsync, and the
            // TranId copied into the response.
            transactionModel.TranId = await _transactionDbService.SubmitTransactionRequest(transactionModel);

            try
            {
                JObject joReq = new JObject();

                joReq.Add("amount", transactionModel.TranAmount.ToString());
                joReq.Add("mobileNumber", request.mobileNumber);
                joReq.Add("requestId", transactionModel.TranId.ToString());
                joReq.Add("accountNumber", request.accountNumber);
                joReq.Add("ifscCode", request.ifscCode);
                joReq.Add("beneficiaryName", request.beneficiaryName);
                joReq.Add("bankName", request.bankName);
                joReq.Add("transferMode", request.transferMode);
                joReq.Add("latitude", latitude);
                joReq.Add("longitude", longitude);
                joReq.Add("emailId", request.emailId);
                joReq.Add("purpose", "Settlement");



                reqraw = joReq.ToString();

                // An exception from here on is rethrown by the catch below without updating or
                // refunding the record, which stays pending.
                rsp = await _httpService.PostAsync<string>("payout", reqraw, "application/json", transactionModel.TranId.ToString());

                // Format 0 wraps the reply under a root node; status and message come from the
                // first row of the first table, nested fields from the table named "data".
                DataSet ds = Helper.JsonStringToDataSet(rsp, 0);

                status = ds.Tables[0].Rows[0]["status"].ToString().ToUpper();
                response.TranDesc = ds.Tables[0].Rows[0]["message"].ToString();

                if (status.ToUpper() == "SUCCESS")
                {
                    // The other branches test for this table first; here it is read directly, so a
                    // SUCCESS reply is expected to carry data with utr and apiTxnId.
                    DataTable dt = ds.Tables["data"];
                    utrnnumber = dt.Rows[0]["utr"].ToString();
                    bankrefno = dt.Rows[0]["apiTxnId"].ToString();

                    response.TranReference = utrnnumber;
                    response.TranReference1 = bankrefno;
                    response.Status = "S";

                }
                else if (status.ToUpper() == "FAILED")
                {
                    if (ds.Tables.Contains("data"))
                    {
                        bankrefno = ds.Tables["data"].Rows[0]["apiTxnId"].ToString();
                        response.TranReference1 = bankrefno;
                    }
                    // A provider message containing "Insufficient" is swapped for a generic text
                    // before it fills both TranDesc and Reason.
                    if (response.TranDesc.Contains("Insufficient"))
                    {
                        response.TranDesc = "Technical Error. Please try later";
                    }
                    response.Reason = response.TranDesc;
                    response.Status = "F";
                }
                else
                {
                    // Any status other than SUCCESS or FAILED is treated as pending; only apiTxnId
                    // is kept, when data is present.
                    if (ds.Tables.Contains("data"))
                    {
                        bankrefno = ds.Tables["data"].Rows[0]["apiTxnId"].ToString();
                        response.TranReference1 = bankrefno;
                    }
                    response.Status = "P";
                }
                response.TranId = transactionModel.TranId;
                // A success settles the stored transaction and a failure refunds it; a pending one
                // stays as it is.
                transactionModel.TranReference = response.TranReference;
                // These fields are copied in every branch, but only the success and failure calls
                // below persist them.
                transactionModel.TranReference1 = response.TranReference1;
                transactionModel.TranDesc = response.TranDesc;
                if (response.Status == "S")
                {
                    transactionModel.Status = "S";
                    transactionModel.IsComm = "N";
                    await _transactionDbService.TransactionUpdate(transactionModel);
                }
                else if (response.Status == "F")
                {
                    await _transactionDbService.TransactionRefund(transactionModel);
                }
                return response;
            }
            catch (Exception ex)
            {
                throw;
            }

        }

    }
}
