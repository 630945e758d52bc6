/*
 * Declares the bill payment operations: listing biller categories, listing billers for a category
 * key, reading one biller's details, fetching a bill and paying it. The payout method returns the
 * BxPayout response type, so payouts here share a result shape with IBXPayout.
 */
using DorlaNia.Payment.Api.Models.InstantPay;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorlaNia.Payment.Api.Services.Interfaces.InstantPay
{
    public interface IInstantPayService
    {
        Task<List<BBPSBillerRecord>> GetBillerListAsync(string categoryKey);
        Task<List<BillerCategoryModel>> GetBillerCategoryAsync();
        Task<BillFetchResponse> FetchBillDetailsAsync(BillFetchRequest request);
        Task<BillerDetailsResponse> GetBillerDetailsAsync(string billerId);
        Task<InstantPayBillPayResponse> BillPayAsync(InstantPayBillPayRequest request);
        Task<Models.BxPayout.BxPayoutResponse> PayoutPayment(Models.InstantPay.Payout.IPayPayoutRequest request);
       

    }
}
