/*
 * Declares starting a payment from the base request and handling a webhook payload sent by the
 * gateway.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.OpenMoney;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IOpenMoneyPgService
    {
        Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest model);
        Task TxnNotify(OpenMoneyWebhookPayload payload);
    }
}
