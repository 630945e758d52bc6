/*
 * Declares one entry point per gateway for creating a payment; all four return the common initiate
 * response, and all but CreateOpenMoneyPayment take the shared PgInitiateRequest.
 */
using DorlaNia.Payment.Api.Models.PG;
using DorlaNia.Payment.Api.Models.PG.AutoPe;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IDorlaNiaPgService
    {
        Task<InitiatePaymentBaseResponse> CreateUnlimitFtPayment(PgInitiateRequest model);
        Task<InitiatePaymentBaseResponse> CreateCashfreeFtPayment(PgInitiateRequest model);
        Task<InitiatePaymentBaseResponse> CreateOpenMoneyPayment(AutoPePaymentRequest request);
        Task<InitiatePaymentBaseResponse> CreateWorldlineFtPayment(PgInitiateRequest model);
    }
}
