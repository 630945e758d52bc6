/*
 * Contract for reading a partner by usercode and that partner's balance.
 */
using DorlaNia.Payment.Api.Models.User;

namespace DorlaNia.Payment.Api.Database.Interfaces
{
    public interface IUserDbServices
    {
        Task<UserModel> ListUser(string usercode);
        Task<PartnerBalanceModel> PartnerAvailBalance(long partnerId);
    }
}
