/*
 * Loads a user by usercode through the user database service and maps the result to UserModel with
 * HelperMethods.ConvertTo. WalletService uses this lookup to resolve the signed-in partner.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.User;
using DorlaNia.Payment.Api.Services.Interfaces;
using Nexus.Helpers;

namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class UserService : IUserService
    {
 
        private readonly IUserDbServices _userDbServices;
  

        public UserService(
            IUserDbServices userDbServices
       

            )
        {
         
            _userDbServices = userDbServices;
        }

        public async Task<UserModel> GetUserByUsercode(string usercode)
        {
            return HelperMethods.ConvertTo<UserModel>(await _userDbServices.ListUser(usercode));
        }
    }
}
