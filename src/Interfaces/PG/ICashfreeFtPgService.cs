/*
 * Declares starting a Cashfree payment, returning the common initiate response, and handling the
 * gateway's webhook notification.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.AutoPe;
using DorlaNia.Payment.Api.Models.PG.Cashfree;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface ICashfreeFtPgService
    {
        Task<InitiatePaymentBaseResponse> InitiatePayment(CashfreeInitiatePaymentRequest request);
        Task TxnNotify(CashfreeWebhookVM txnDetails);
    }
}
