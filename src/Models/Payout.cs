/*
 * Plain data shapes with no behaviour of their own: request and response bodies for the BX payout,
 * transaction-status, Bharat Connect biller and portal calls, plus a transaction record with fees
 * and commission. The endpoint routes bind BxPayoutRequest, TransactionStatusRequest and
 * BillerInfoRequest from JSON request bodies.
 */
namespace DorlaNia.Payment.Api.Models.BxPayout
{
    public class BxPayoutRequest
    {
        /// <summary>
        /// Every field here, the amount included, is a string, so a client must send the amount
        /// quoted, because System.Text.Json does not read a JSON number into a string property. The
        /// lower-case names still bind from any casing, since ASP.NET Core reads request bodies
        /// case-insensitively by default.
        /// </summary>
        public string amount { get; set; }
        public string mobileNumber { get; set; }
        public string accountNumber { get; set; }
        public string ifscCode { get; set; }
        public string beneficiaryName { get; set; }
        public string bankName { get; set; }
        public string transferMode { get; set; }
        public string emailId { get; set; }
    }

    public class BxPayoutResponse
    {
        public string Status { get; set; }
        public string ResponseMessage { get; set; }
        public string TranDesc { get; set; }
        public string TranReference { get; set; }
        public string TranReference1 { get; set; }
        public string Reason { get; set; }
        public long TranId { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.TransactionVm
{
    public class TransactionDbModel
    {
        public long TranId { get; set; }
        public long PartnerId { get; set; }
        public int ServiceId { get; set; }
        public int AgencyId { get; set; }
        public string TranReference { get; set; }
        public string TranReference1 { get; set; }
        public string TranType { get; set; }
        public string TranDesc { get; set; }
        /// <summary>
        /// Money values are decimal, so an amount such as 10.10 keeps its exact cents instead of
        /// picking up binary floating-point error.
        /// </summary>
        public decimal TranAmount { get; set; }
        public decimal TranFee { get; set; }
        public decimal AgencyComm { get; set; }
        public string Status { get; set; }
        public string Udf1 { get; set; }
        public string Udf2 { get; set; }
        public string Udf3 { get; set; }
        public string Udf4 { get; set; }
        public string Udf5 { get; set; }
        public string Udf6 { get; set; }
        public string UserBy { get; set; }
        public string IsComm { get; set; }
    }

    public class TransactionStatusRequest
    {
        /// <summary>
        /// Nullable, so a body that leaves the id out binds as null and can be told apart from an
        /// id of 0.
        /// </summary>
        public long? TransactionId { get; set; }
        public string TransactionReference { get; set; }
    }

    public class TransactionStatusResponse
    {
        public long TranId { get; set; }
        public string TranReference { get; set; }
        public string TranReference1 { get; set; }
        public string TranDesc { get; set; }
        public decimal TranAmount { get; set; }
        public decimal TranFee { get; set; }
        public string Status { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.BharatConnect
{
    public class BillerInfoRequest
    {
        public string BillerId { get; set; }
    }

    public class CategoryApiResponse
    {
        public string Status { get; set; }
        public List<string> Data { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.DorlaNiaPortal
{
    public class AccessTokenResponse
    {
        /// <summary>
        /// The JSON carries the token under the snake-case key access_token. Without this attribute
        /// the property would stay null, because case-insensitive matching does not ignore the
        /// underscore.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
    }

    public class InitiatePgPaymentRequest
    {
        public decimal Amount { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string FirstName { get; set; }
        public long PartnerId { get; set; }
        public string RedirectUri { get; set; }
    }
}
