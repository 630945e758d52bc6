/*
 * Declares starting a payment from the base request and handling a notification that arrives as
 * posted form fields.
 */
using DorlaNia.Payment.Api.Models.PG;
using Microsoft.AspNetCore.Http;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IEasebuzzEduPgService
    {
        Task<InitiatePaymentBaseResponse> InitiatePayment(InitiatePaymentBaseRequest model);
        Task TxnNotify(IFormCollection keyValuePairs);
    }
}
