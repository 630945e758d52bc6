/*
 * Looks up a client's configuration by usercode through the injected repository and turns the
 * stored record into the API's account ClientConfigurationModel with HelperMethods.ConvertTo. The
 * service keeps no state of its own beyond that repository.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Services.Interfaces;
using Nexus.Helpers;


namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class ClientConfigService : IClientConfigService
    {
        private readonly IClientConfigRepository _clientConfigRepository;

        public ClientConfigService(IClientConfigRepository clientConfigRepository)
        {
            _clientConfigRepository = clientConfigRepository;
        }

        public async Task<DorlaNia.Payment.Api.Models.Account.ClientConfigurationModel> GetClientConfigByUsercode(string usercode)
        {
            return HelperMethods.ConvertTo<Models.Account.ClientConfigurationModel>(await _clientConfigRepository.GetClientConfig(usercode));
        }
    }
}
