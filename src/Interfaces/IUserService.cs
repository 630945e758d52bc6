/*
 * Declares a lookup of one user by user code.
 */
using DorlaNia.Payment.Api.Models.User;

namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface IUserService
    {
        Task<UserModel> GetUserByUsercode(string usercode);
    }
}
