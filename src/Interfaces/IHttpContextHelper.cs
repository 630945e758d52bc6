/*
 * Exposes per-request values: a version, the session user data and an access mode, where version
 * and access mode may be null.
 */
using DorlaNia.Payment.Api.Models.Account;

namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface IHttpContextHelper
    {
        public string? Version { get;  }
        SessionDataModel UserData { get; }
        string? AccessMode { get; }
       
    }
}
