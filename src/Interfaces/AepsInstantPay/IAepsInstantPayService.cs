/*
 * Declares the AEPS outlet and banking operations that AepsInstantPayService implements. Every
 * method but ListPartnerOutletId returns the provider's response as a string rather than a typed
 * model, so callers parse it themselves.
 */
using DorlaNia.Payment.Api.Models.AepsInstantPay;
using DorlaNia.Payment.Api.Models.Base;
using DorlaNia.Payment.Api.Models.InstantPay;
using DorlaNia.Payment.Api.Models.Transaction;
using System.Collections.Generic;
using Nexus.Models;
using System.Threading.Tasks;


namespace DorlaNia.Payment.Api.Services.Interfaces.AepsInstantPay
{
    public interface IAepsInstantPayService
    {
        Task<string> AgentOutletEkycInitiate(InstantPayModel instantPayModel); // to create a partner outlet


        Task<string> AgentOutletOTPSubmit(InstantPayEkycOTPValidateModel instantPayEkycOTPValidateModel, long PartnerId); // to create a partner outlet submit otp
        Task<string> MerchanList(MerchantRequest merchantRequest);
        Task<string> OutletLoginStatus(OutletLoginStatusReq outletLoginStatusReq);
        Task<string> OutletLogin(OutletLoginReq outletLoginReq);
        Task<string> CashWithdrawal(CashWithdrawalReq cashWithdrawalReq);
        Task<string> CashDeposit(CashDepositReq cashDepositReq);
        Task<string> BalanceInquiry(BalanceInquiryReq balanceInquiry);
        Task<string> MiniStatement(BalanceInquiryReq miniStatementReq);

        Task<string> BankList();
        
        /// <summary>
        /// The implementation returns an empty sequence, not null, when the repository returns
        /// null.
        /// </summary>
        Task<IEnumerable<InstantPayOutletAddResponseModel>> ListPartnerOutletId(InstantPayOutletAddModel instantPayOutletAddModel);
       
    }
}
