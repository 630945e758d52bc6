/*
 * Declares starting Easebuzz or OpenMoney payments from the shared initiate request, each
 * returning the common response.
 */
using DorlaNia.Payment.Api.Models.PG;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface INorlaVikPgService
    {
        Task<InitiatePaymentBaseResponse> InitiateEasebuzzPayment(PgInitiateRequest model);
        Task<InitiatePaymentBaseResponse> InitiateOpenMoneyPayment(PgInitiateRequest model);
    }
}
