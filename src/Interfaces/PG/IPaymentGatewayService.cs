/*
 * Declares a lookup of payment initiate information by initiate id.
 */
using DorlaNia.Payment.Api.Models.PG;

namespace DorlaNia.Payment.Api.Services.Interfaces.PG
{
    public interface IPaymentGatewayService
    {
        Task<InitiatePaymentInfoVM> GetPgInitiateInfo(string initiateId);
    }
}
