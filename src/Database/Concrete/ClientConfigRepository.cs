/*
 * Reads a client's usercode and API key from client_configurations and returns null when no row
 * has that usercode; api_key reaches ApiKey through the base class's underscore name matching.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;

namespace DorlaNia.Payment.Api.Database.Concrete
{
    public class ClientConfigRepository : DbRepositoryBase, IClientConfigRepository
    {
        public ClientConfigRepository(IConfiguration configuration) : base(configuration)
        {
        }

        public Task<ClientConfigurationModel> GetClientConfig(string usercode) => FirstOrNull<ClientConfigurationModel>(
            "SELECT usercode, api_key FROM client_configurations WHERE usercode = @usercode", new { usercode });
    }
}
