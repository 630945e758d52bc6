/*
 * Declares a payout transfer, a status lookup by transaction id, and a balance read.
 */
using DorlaNia.Payment.Api.Models.BxPayout;

namespace DorlaNia.Payment.Api.Services.Interfaces.BXPayout
{
    public interface IBXPayout
    {
        Task<BxPayoutResponse> Transaction(BxPayoutRequest transactionModel);   // for transaction
        Task<string> GetStatus(string TranId);
        Task<string> GetBalance();
    }
}
