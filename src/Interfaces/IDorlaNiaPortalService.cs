/*
 * Declares creating an Unlimit3 payment from a gateway initiate request.
 */
using DorlaNia.Payment.Api.Models.PG;

namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface IDorlaNiaPortalService
    {
        Task<InitiatePaymentBaseResponse> CreateUnlimit3Payment(PgInitiateRequest request);
    }
}
