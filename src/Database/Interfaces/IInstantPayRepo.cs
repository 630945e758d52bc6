/*
 * Contract for storing a partner's outlet ids and listing them from partner_outlets.
 */
using DorlaNia.Payment.Api.Models.InstantPay;

namespace DorlaNia.Payment.Api.Database.Interfaces
{
    public interface IInstantPayRepo
    {
        Task AddPartnerOutletId(InstantPayOutletAddModel model);
        Task<IEnumerable<InstantPayOutletAddResponseModel>> ListPartnerOutletId(InstantPayOutletAddModel model);
    }
}
