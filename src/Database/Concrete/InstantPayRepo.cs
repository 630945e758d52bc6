/*
 * Writes and reads rows of partner_outlets, opening one connection per call through the base class
 * helpers. Adding stores all four members of the model. Listing takes the same model type but uses
 * only PartnerId and OutletId, and returns rows in id order.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.InstantPay;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    public class InstantPayRepo : DbRepositoryBase, IInstantPayRepo
    {
        public InstantPayRepo(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// ResponseData is stored but never selected back, so InstantPayOutletAddResponseModel has
        /// no member for it.
        /// </summary>
        public Task AddPartnerOutletId(InstantPayOutletAddModel model) => Execute(@"
            INSERT INTO partner_outlets (partner_id, outlet_id, remarks, response_data)
            VALUES (@PartnerId, @OutletId, @Remarks, @ResponseData)", model);

        /// <summary>
        /// The partner's outlets, narrowed to model.OutletId only when it is given.
        /// </summary>
        public Task<IEnumerable<InstantPayOutletAddResponseModel>> ListPartnerOutletId(InstantPayOutletAddModel model) =>
            List<InstantPayOutletAddResponseModel>(@"
                SELECT outlet_id, partner_id, remarks FROM partner_outlets
                WHERE partner_id = @PartnerId AND (@OutletId IS NULL OR outlet_id = @OutletId)
                ORDER BY id", new { model.PartnerId, OutletId = Given(model.OutletId) });
    }
}
