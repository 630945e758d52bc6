/*
 * Starts a gateway top-up for the signed-in partner and reads back its status. The partner is
 * resolved from the session usercode, and a pending top-up request is written through the wallet
 * database service. That request's id becomes the gateway transaction id before InitiateLink is
 * called, and the request's access mode decides how the result is shaped.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.AppConstants;
using DorlaNia.Payment.Api.Models.Wallet;
using DorlaNia.Payment.Api.Models.Wallet.EaseBuzz;
using DorlaNia.Payment.Api.Services.Interfaces;
using DorlaNia.Payment.Api.Services.Interfaces.Wallet;
using Nexus.Helpers;


namespace DorlaNia.Payment.Api.Services.Concrete.Wallet
{
    public class WalletService : IWalletService
    {
        private readonly IWalletDbServices _walletDbServices;

        private readonly IEaseBuzzPgService _easeBuzzPgService;
        private readonly IUserService _userService;
        private readonly IHttpContextHelper _httpContextHelper;
        public WalletService(
            IWalletDbServices walletDbServices,
           
         IEaseBuzzPgService easeBuzzPgService,
        IUserService userService,
        IHttpContextHelper httpContextHelper
            )
        {
            _walletDbServices = walletDbServices;
          
            _easeBuzzPgService = easeBuzzPgService;
            _userService = userService;
            _httpContextHelper = httpContextHelper;
        }
        private Models.Account.SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<PgResponseModel> InitEasebuzzPGTransaction(Models.Wallet.EaseBuzz.EasebuzzPaymentRequestDto model)
        {
           
            // Needs a session: a null UserData throws here, before anything is stored.
            var user = await _userService.GetUserByUsercode(UserData.Usercode);

            var pgModel = new PgRequestModel
            {
                PartnerId = user.UserId,
                TranRef = model.TxnId,
                ParentId = 0,
                TopupType = "C",
                Amount = model.Amount,
                Topupmode = (short)TopUpModes.Gateway,
                Remarks = "Payment Gateway",
                DepBankBranch = model.Email + "/" + model.Mobile,
                DepositeDate = DateTime.Today.ToString("dd/MM/yyyy"),
                Status = "P",
                UserBy = UserData.Usercode,
                ServiceId = 15
            };
            // The top-up row is written before the gateway is contacted, so a gateway failure
            // still leaves a pending "P" request. The caller's original TxnId is kept as TranRef.
            var topupRequestId = await _walletDbServices.PartnerTopupRequest(pgModel.TopupId, user.UserId, model.Amount, pgModel.Topupmode,pgModel.BeneAccount,pgModel.BeneBank,pgModel.DepBank,pgModel.DepBankBranch,DateTime.Now, pgModel.TranRef,pgModel.Remarks,pgModel.Status,pgModel.FilePath,UserData.Usercode,pgModel.ServiceId,pgModel.OrderId);
            // Overwriting TxnId means the gateway's txnid and hash use the database id; for
            // example, id 1234 is sent as "1234".
            model.TxnId = topupRequestId.ToString();

            var easeBuzzResponse = await _easeBuzzPgService.InitiateLink(model);
            PgResponseModel pgResponseModel;
            // For WEB, the caller gets the full pay page address built from the returned Data.
            // Otherwise it gets a copy of the request model with that Data as EKey. Both carry the
            // new top-up id.
            if(HelperMethods.EqualsCheck(_httpContextHelper.AccessMode, "WEB"))
            {
                pgResponseModel = new PgResponseModel
                {
                    TransactionId = topupRequestId,
                    Status = easeBuzzResponse.Status,
                    Data = _easeBuzzPgService.PayUrl(easeBuzzResponse.Data)
                };
            }
            else
            {
                pgResponseModel = HelperMethods.ConvertTo<PgResponseModel>(model);
                pgResponseModel.TransactionId = topupRequestId;
                pgResponseModel.EKey = easeBuzzResponse.Data;
            }
            return pgResponseModel;
        }

        public async Task<PgRequestDetailModel?> GetTransactionStatus(PgRequestFilterModel model)
        {
            // Filtering on the session's UserId limits results to the caller's own requests. The
            // first match is mapped, and no match gives null.
            var detail = (await _walletDbServices.PartnerTopupRequests(model.TopupId, UserData.UserId, model.TranRef)).FirstOrDefault();
            return detail == null ? null : HelperMethods.ConvertTo<PgRequestDetailModel>(detail);
        }
    }
}
