/*
 * Reads per-request values from the current ASP.NET Core HttpContext: the version segment of the
 * path, the session model stored in Items under "user-data", and the upper-cased "access-mode"
 * header.
 */
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Services.Interfaces;
using Microsoft.AspNetCore.Http;

namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class HttpContextHelper : IHttpContextHelper
    {
        readonly IHttpContextAccessor _httpContextAccessor;
        public HttpContextHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string Version
        {
            get
            {
                // Splitting "/api/v1/wallet" gives "", "api", "v1" and "wallet", so index 2 is the
                // second real segment; "/api" yields only two parts and so null.
                var path = _httpContextAccessor.HttpContext.Request.Path.ToString().Split('/');
                if (path.Length > 2)
                {
                    return path[2]; // Return the version part of the path (e.g., "v1")
                }
                return null;
            }
        }

        public SessionDataModel UserData
        {
            get
            {
                object obj;
                // A value stored under "user-data" that is not a SessionDataModel makes the cast
                // throw.
                if (_httpContextAccessor?.HttpContext?.Items.TryGetValue("user-data", out obj) == true)
                    return (SessionDataModel)obj;
                return null;
            }
        }

        /// <summary>
        /// A missing or empty header falls back to "WEB", and "app" becomes "APP".
        /// </summary>
        public string AccessMode => _httpContextAccessor?.HttpContext?.Request.Headers["access-mode"] is { } value && !string.IsNullOrEmpty(value.ToString()) ? value.ToString().ToUpper() : "WEB";


      
    }
}
