// AEPS requests, sent to the aggregator as they are: member names are its JSON names.
namespace DorlaNia.Payment.Api.Models.AepsInstantPay
{
    public class MerchantRequest
    {
        public string mobile { get; set; }
    }

    public class OutletLoginStatusReq
    {
        public string type { get; set; }
    }

    /// <summary>
    /// Carries type like OutletLoginStatusReq, but repeats that member and adds location and an
    /// external reference instead of inheriting from it.
    /// </summary>
    public class OutletLoginReq
    {
        public string type { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string externalRef { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.Base
{
    /// <summary>
    /// Base of CashWithdrawalReq and, through it, of CashDepositReq; the coordinates are kept as
    /// text.
    /// </summary>
    public class BalanceInquiryReq
    {
        public string bankiin { get; set; }
        public string aadhaar { get; set; }
        public string mobile { get; set; }
        public string externalRef { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.Transaction
{
    /// <summary>
    /// Inherits the six balance-inquiry fields and adds amount as text, so a withdrawal serializes
    /// all seven.
    /// </summary>
    public class CashWithdrawalReq : Base.BalanceInquiryReq
    {
        public string amount { get; set; }
    }

    /// <summary>
    /// Adds nothing, so a deposit has exactly the same fields as a withdrawal.
    /// </summary>
    public class CashDepositReq : CashWithdrawalReq
    {
    }
}

namespace DorlaNia.Payment.Api.Models.Report
{
}
