/*
 * Contract for looking up a client's stored API key by usercode.
 */
using DorlaNia.Payment.Api.Models.Account;

namespace DorlaNia.Payment.Api.Database.Interfaces
{
    public interface IClientConfigRepository
    {
        Task<ClientConfigurationModel> GetClientConfig(string usercode);
    }
}
