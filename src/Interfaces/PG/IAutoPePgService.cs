/*
 * Declares starting an AutoPe payment with its own request and response types.
 */
using DorlaNia.Payment.Api.Models.PG.AutoPe;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IAutoPePgService
    {
        Task<AutoPePaymentResponse> InitiatePayment(AutoPePaymentRequest request);
    }
}
