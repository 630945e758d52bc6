/*
 * Handles wallet top-ups through the Razorpay gateway. InitiateTransaction creates a gateway order
 * for the requested amount, stores a pending top-up row that carries that order id, and returns
 * the order id, the new top-up id and the public key for checkout. GetRazorpayTransactionDetail
 * and ManualUpdateRazorpayTransaction take a Razorpay payment id, fetch the payment, and find the
 * stored top-up through the payment's order_id. The manual path also approves the pending row once
 * the payment is captured. The current user is read from the HTTP context helper, so the
 * initiating calls need session data.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.AppSettings;
using DorlaNia.Payment.Api.Models.RazorPay;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.RazorPay;
using Microsoft.Extensions.Logging;
using Nexus.Models;
using Razorpay.Api;
namespace DorlaNia.Payment.Api.Services.Concrete.RazorPay
{
    public class RazorpayService : IRazorpayService
    {
        /// <summary>
        /// Built once per service instance from the configured key and secret.
        /// </summary>
        private readonly RazorpayClient _razorpayClient; 
        private readonly IWalletDbServices _walletDbServices;
        private readonly IUserService _userService;
        private readonly IHttpContextHelper _httpContextHelper;
        private readonly ILogger<RazorpayService> _logger;
        private readonly RazorpayConfig _configModel;
        public RazorpayService(RazorpayConfig configModel, IWalletDbServices walletDbServices, IUserService userService, IHttpContextHelper httpContextHelper, ILogger<RazorpayService> logger)
        {
            _razorpayClient = new RazorpayClient(configModel.Key, configModel.Secret);
            _walletDbServices = walletDbServices;
            _userService = userService;
            this._httpContextHelper = httpContextHelper;
            _logger= logger;
            _configModel = configModel;
        }
        /// <summary>
        /// Is null when the helper is null. Callers read UserId and Usercode from it directly, so
        /// they throw when there is no session data.
        /// </summary>
        private SessionDataModel UserData
        {
            get
            {
                return _httpContextHelper?.UserData;
            }
        }
        public async Task<RazorpayOrderResponse> CreateOrderAsync(RazorpayOrderRequest model)
        {
            try
            {
                // Receipt example: user 42, amount 500 and random draw 1234 give
                // "rec_42_500_1234". The random part lies in 1000–9999, so receipts can still
                // repeat.
                var recMessage = "rec_" + model.UserId + "_" + model.Amount + "_" + new Random().Next(1000, 10000);
                Dictionary<string, object> options = new Dictionary<string, object>();
                // Razorpay expects amounts in paise, so 500 rupees is sent as 50000.
                options.Add("amount", model.Amount * 100);
                options.Add("receipt", recMessage);
                options.Add("currency", "INR");
                // The gateway call is synchronous. The method contains no await, so it runs
                // entirely on the caller's thread.
                var response = _razorpayClient.Order.Create(options);

                // Amount is returned in rupees as the caller gave it, not in paise.
                return new RazorpayOrderResponse()
                {
                    OrderId = response["id"],
                    Amount = model.Amount
                };
            }

            catch (Exception)
            {
                throw;
            }
        }
        public async Task<RazorpayPGModel> InitiateTransaction(RazorpayInitiatePaymentRequest inputRequest)
        {
            try
            {
                var result = new RazorpayPGModel();
                var request = new RazorpayOrderRequest()
                {
                    Amount = inputRequest.Amount,
                    UserId = UserData.UserId
                };
                // The order is created first because the top-up row stores its id. If creation
                // throws, no row is inserted.
                var orderResponse = await CreateOrderAsync(request);
                result.OrderId = orderResponse.OrderId;

                // The top-up id is whatever PartnerTopupRequest returns for the inserted row.
                result.TopupId = await AssignAndInsert(inputRequest, result.OrderId);

                // Only the key is returned. The secret stays in the service.
                result.RazorpayKey = _configModel.Key;
                return result;
            }
            catch (Exception)
            {
                throw;
            }

        }
        private async Task<long> AssignAndInsert(RazorpayInitiatePaymentRequest model, string orderId)
        {
            var topupModel = new PgRequestModel()
            {
                PartnerId = UserData.UserId,
                ParentId = 0,
                TopupType = "C",
                Amount = Convert.ToDecimal(model.Amount),
                Topupmode = (short)TopUpModes.Gateway,
                Remarks = "Razorpay Payment Gateway",
                DepBankBranch = model.Email + "/" + model.Mobile,
                DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                Status = "P",
                UserBy = UserData.Usercode,
                ServiceId = (int)ServiceTypes.Topup,
                OrderId = orderId,
            };
            // DepositeDate from the model is not passed. DateTime.Now is sent in its place.
            return await _walletDbServices.PartnerTopupRequest(topupModel.TopupId, topupModel.PartnerId, topupModel.Amount, topupModel.Topupmode, topupModel.BeneAccount, topupModel.BeneBank, topupModel.DepBank, topupModel.DepBankBranch, DateTime.Now, topupModel.TranRef, topupModel.Remarks, topupModel.Status, topupModel.FilePath, UserData.Usercode, topupModel.ServiceId, topupModel.OrderId);
        }
        public async Task<ResponseModel<RazorpayTransactionVM>> GetRazorpayTransactionDetail(string transactionId)
        {
            var response = new ResponseModel<RazorpayTransactionVM>();
            // transactionId is the Razorpay payment id. The gateway is queried before any local
            // lookup.
            var paymentDetails = _razorpayClient.Payment.Fetch(transactionId);
            if (paymentDetails == null || paymentDetails.Attributes == null)
            {
                response.Status = false;
                response.Message = "Please enter a valid Transaction Id.";
                response.Data = null;
                return response;
            }
            // order_id links the payment to the row written by AssignAndInsert, whose OrderId is
            // the gateway order id.
            string orderId = paymentDetails.Attributes["order_id"];
            // If no row matches, the method returns failure and the payment details are discarded.
            response.Data = await _walletDbServices.GetPartnerTopupByOrderId(orderId);
            if (response.Data == null)
            {
                response.Status = false;
                response.Message = "Invaild transaction id !";
                response.Data = null;
                return response;
            }
            // Gateway attributes are copied onto the row loaded from the database, so the response
            // mixes stored and live data.
            response.Data.Captured = paymentDetails.Attributes["captured"];
            response.Data.RazorpayTxnStatus = paymentDetails.Attributes["status"];
            response.Data.PaymentMethod = paymentDetails.Attributes["method"];
            response.Data.ContactNo = paymentDetails.Attributes["contact"];
            response.Data.TransactionId = transactionId;

            // Card fields are filled only when the card attribute is non-null. Data.Card is
            // dereferenced, so it must already be non-null.
            dynamic card = paymentDetails.Attributes["card"];

            if (card!=null)
            {
                response.Data.Card.Name = card.name;
                response.Data.Card.Entity = card.entity;
                // Only the last four digits are kept, behind a fixed masked prefix.
                response.Data.Card.Last4 ="XXXX XXXX XXXX "+ card.last4;
                response.Data.Card.Network = card.network;
                response.Data.Card.Type = card.type;
                response.Data.Card.Issuer = card.issuer;
            }
            response.Status = true;
            response.Message = "Payment details fetched successfully";

            return response;
        }
        public async Task<VerifyRazorpayResponse> ManualUpdateRazorpayTransaction(ManualUpdateRPGTransactionRequest model)
        {
            var response = new VerifyRazorpayResponse();
            // Only a top-up with this id, AgencyId 13 and status "P" qualifies. A row that is
            // already approved is not found, so it reports "Invalid Topup Id".
            var filter = new PartnerTopupFilterRequest()
            {
                TopupId = model.TopupId,
                AgencyId = 13,
                Status = "P",
            };
            // Only the first matching row is used.
            var topupData =(await _walletDbServices.GetPartnerTopupAsync(filter)).FirstOrDefault();
            if (topupData == null)
            {
                response.Status= false;
                response.Message = "Invalid Topup Id";
                return response;
            }
             
            // If the fetch yields null or has no attributes, the response returns with default
            // Status and no message.
            var paymentDetails = _razorpayClient.Payment.Fetch(model.TransactionId);
            if (paymentDetails != null && paymentDetails.Attributes != null)
            {
                // Both conditions must hold: the payment is captured, and it belongs to this
                // top-up's order. A captured payment for another order is rejected.
                if (paymentDetails.Attributes["status"] == "captured" && paymentDetails.Attributes["order_id"] == topupData.OrderId)
                {
                    response.PaymentMethod = paymentDetails.Attributes["method"];
                    dynamic card = paymentDetails.Attributes["card"];
                    // A captured payment without a card attribute goes to the else branch and is
                    // reported invalid, with no update.
                    if (card != null)
                      {
                        response.Card.Id = card.id;
                        response.Card.Name = card.name;
                        response.Card.Entity = card.entity;
                        response.Card.Last4 = "XXXX XXXX XXXX " + card.last4;
                        response.Card.Network = card.network;
                        response.Card.SubType = card.sub_type;
                        // Example: network "Visa", type "credit" and sub_type "business" give
                        // "Corporate Visa/credit". Any other sub_type gives "Visa/credit".
                        if (response.Card.SubType == "business")
                        {
                            response.Card.Type = "Corporate "+response.Card.Network + "/" + card.type ;
                        }
                        else
                        {
                            response.Card.Type = response.Card.Network + "/" + card.type;
                        }
                        response.Card.Issuer = card.issuer;
                        // Falls back to the issuer when the card has no name.
                        if (string.IsNullOrWhiteSpace(response.Card.Name))
                        {
                            response.Card.Name =  response.Card.Issuer;
                        }
                        response.TopupId = model.TopupId;
                        response.Status = true;
                        response.Message = "Updated";
                        response.TxnDate = DateTime.Now;
                        // Amount comes from the stored row, not from the gateway. TranRef holds
                        // the payment id and BankTxnNo holds the order id. Status "A", Action "U"
                        // and UserBy "Manual" mark a manual approval.
                        var updateModel = new PartnerTopupAutoUpdateModel()
                        {
                            TopupId = model.TopupId,
                            Amount = Convert.ToDecimal(topupData.Amount),
                            TopupMode =(Int16) TopUpModes.Gateway,
                            BeneAccount = response.Card.Last4,
                            DepositeBank = "",
                            TranRef = model.TransactionId,
                            BankTxnNo = topupData.OrderId,
                            Remarks = response.Message,
                            Status = "A",
                            DepBankBranch = response.Card.Type,
                            BeneBankName = response.PaymentMethod+"/"+response.Card.Issuer+"/"+ response.Card.Type,
                            DepositeDate =DateTime.Now.ToString("dd/MM/yyyy"),
                            UserBy = "Manual",
                            Action = "U",
                        };
                        // This is the only database write in the method. It runs only for a
                        // captured, order-matched card payment.
                        await _walletDbServices.PartnerTopupAutoUpdate(updateModel);
                     }
                    else
                    {
                        response.Status = false;
                        response.Message = "Please enter a valid Transaction Id.";
                        response.TxnDate = DateTime.Now;
                    }
                }
                else
                {
                    response.Status = false;
                    response.Message = "Please enter a valid Transaction Id.";
                    response.TxnDate = DateTime.Now;
                }
            }
            // Every path ends here except the invalid-topup early return.
            return response;
        }
    }
}
