/*
 * Contract for wallet top-ups in partner_topups: creating one from a model or from separate
 * values, reading one by redirect id or order id, listing them by filters, and applying a gateway
 * result that credits the partner on approval.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.RazorPay;
using DorlaNia.Payment.Api.Models.Wallet;

namespace DorlaNia.Payment.Api.Database.Interfaces
{
    public interface IWalletDbServices
    {
        Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId);
        Task<long> PartnerTopupRequest(PgRequestModel model);
        Task<long> PartnerTopupRequest(long? topupId, long partnerId, decimal amount, short topupMode, string beneAccount, string beneBank, string depBank, string depBankBranch, DateTime requestDate, string tranRef, string remarks, string status, string filePath, string userBy, int serviceId, string orderId);
        Task<IEnumerable<PartnerTopListRespone>> GetPartnerTopupAsync(PartnerTopupFilterRequest filter);
        Task PartnerTopupAutoUpdate(PartnerTopupAutoUpdateModel model);
        /// <summary>
        /// Returns the newest top-up when an order id repeats, or null when there is none.
        /// </summary>
        Task<RazorpayTransactionVM> GetPartnerTopupByOrderId(string orderId);
        Task<IEnumerable<PgRequestDetailModel>> PartnerTopupRequests(long? topupId, long partnerId, string tranRef);
    }
}
