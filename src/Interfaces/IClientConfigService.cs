/*
 * Declares a lookup of a client's configuration by user code.
 */
using DorlaNia.Payment.Api.Models.Account;

namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface IClientConfigService
    {
        Task<ClientConfigurationModel> GetClientConfigByUsercode(string usercode);
    }
}
