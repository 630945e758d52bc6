/*
 * Declares the row shapes that the repositories fill from PostgreSQL, matching snake_case columns
 * such as api_key and avail_bal to PascalCase members, plus two enums.
 */
namespace DorlaNia.Payment.Api.Models.Account
{
    public class ClientConfigurationModel
    {
        public string Usercode { get; set; }
        public string ApiKey { get; set; }
    }

    public class SessionDataModel
    {
        public long UserId { get; set; }
        public string Usercode { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.User
{
    public class UserModel
    {
        public long UserId { get; set; }
        public string Usercode { get; set; }
        public string Name { get; set; }
    }

    public class PartnerBalanceModel
    {
        /// <summary>
        /// Filled from avail_balance through its alias avail_bal; a missing partner gives a null
        /// model, not zero.
        /// </summary>
        public decimal AvailBal { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.AppConstants
{
    public enum ServiceTypes
    {
        Topup = 13
    }

    public enum TopUpModes
    {
        Gateway = 5
    }
}
