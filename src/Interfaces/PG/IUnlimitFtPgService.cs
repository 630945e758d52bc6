/*
 * Declares starting a payment with its own request and response types, handling the gateway
 * callback, and reading initiate information by id.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.UnlimitFt;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IUnlimitFtPgService
    {
        Task<UnlimitFtPaymentResponse> InitiatePayment(UnlimitFtPaymentRequest request);
        Task TxnNotify(UnlimitPgCallbackModel request);
        Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId);
    }
}
