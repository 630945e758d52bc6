/*
 * Declares starting a payment and handling a webhook given as query parameters; the handler's
 * string result may be null.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.Worldline;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IWorldlinePgService
    {
        Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest model);
        Task<string?> TxnNotify(WebhookQueryParams queryParams);
    }
}
