/*
 * Reads one partner row from partners, by usercode for identity or by id for the available
 * balance; both calls return null when no row matches.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.User;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    public class UserDbServices : DbRepositoryBase, IUserDbServices
    {
        public UserDbServices(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// The alias user_id is what fills UserModel.UserId, since id alone would match no member.
        /// </summary>
        public Task<UserModel> ListUser(string usercode) => FirstOrNull<UserModel>(
            "SELECT id AS user_id, usercode, name FROM partners WHERE usercode = @usercode", new { usercode });

        public Task<PartnerBalanceModel> PartnerAvailBalance(long partnerId) => FirstOrNull<PartnerBalanceModel>(
            "SELECT avail_balance AS avail_bal FROM partners WHERE id = @partnerId", new { partnerId });
    }
}
