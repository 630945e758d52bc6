/*
 * Data shapes for partner wallet top-ups through payment gateways: the full top-up request,
 * filters for finding one, a detail row, an auto-update record, and the answer sent back after a
 * gateway payment starts. The wallet routes bind PgRequestFilterModel and the Easebuzz request DTO
 * from JSON. The Easebuzz DTOs repeat fields of PgResponseModel. The request matches its TxnId
 * through SUrl fields, and the response matches its Status and Data.
 */
namespace DorlaNia.Payment.Api.Models.Wallet
{
    public class PartnerTopListRespone
    {
        public long TopupId { get; set; }
        public decimal Amount { get; set; }
        public string OrderId { get; set; }
    }

    public class PartnerTopupAutoUpdateModel
    {
        public long TopupId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// A short here, as in PgRequestModel, where it is spelled Topupmode. JSON binding ignores
        /// that casing difference.
        /// </summary>
        public short TopupMode { get; set; }
        public string BeneAccount { get; set; }
        public string BeneBankName { get; set; }
        public string DepositeBank { get; set; }
        public string DepBankBranch { get; set; }
        /// <summary>
        /// Dates travel as strings, so no date format is checked when the model binds.
        /// </summary>
        public string DepositeDate { get; set; }
        public string TranRef { get; set; }
        public string BankTxnNo { get; set; }
        public string Remarks { get; set; }
        public string Status { get; set; }
        public string UserBy { get; set; }
        public string Action { get; set; }
    }

    public class PartnerTopupFilterRequest
    {
        /// <summary>
        /// TopupId and OrderId are optional in a filter. AgencyId is not nullable and binds to 0
        /// when it is absent.
        /// </summary>
        public long? TopupId { get; set; }
        public string OrderId { get; set; }
        public int AgencyId { get; set; }
        public string Status { get; set; }
    }

    public class PgRequestDetailModel
    {
        public long TopupId { get; set; }
        public decimal Amount { get; set; }
        public string TranRef { get; set; }
        public string OrderId { get; set; }
        public string Remarks { get; set; }
        public string Status { get; set; }
    }

    public class PgRequestFilterModel
    {
        public long? TopupId { get; set; }
        public string TranRef { get; set; }
    }

    public class PgRequestModel
    {
        public long? TopupId { get; set; }
        public long PartnerId { get; set; }
        public long ParentId { get; set; }
        public string TopupType { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Same short mode value as TopupMode on the auto-update model.
        /// </summary>
        public short Topupmode { get; set; }
        public string BeneAccount { get; set; }
        public string BeneBank { get; set; }
        public string DepBank { get; set; }
        public string DepBankBranch { get; set; }
        public string DepositeDate { get; set; }
        public string TranRef { get; set; }
        public string Remarks { get; set; }
        public string Status { get; set; }
        public string FilePath { get; set; }
        public string UserBy { get; set; }
        public int ServiceId { get; set; }
        public string OrderId { get; set; }
        public Guid InitiateId { get; set; }
        public string PaymentLink { get; set; }
        public string RedirectUri { get; set; }
    }

    /// <summary>
    /// WEB callers get the pay URL in Data; other access modes get the request fields back with the
    /// gateway access key.
    /// </summary>
    public class PgResponseModel
    {
        public long TransactionId { get; set; }
        /// <summary>
        /// Status is an integer code here, matching EasebuzzPaymentResponseDto.Status. It is not
        /// the bool Status that ResponseModel carries around this object.
        /// </summary>
        public int Status { get; set; }
        public string Data { get; set; }
        public string EKey { get; set; }
        public string TxnId { get; set; }
        public decimal Amount { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string SUrl { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.Wallet.EaseBuzz
{
    public class EasebuzzPaymentRequestDto
    {
        public string TxnId { get; set; }
        /// <summary>
        /// Decimal. Under ASP.NET Core's web JSON defaults, a quoted value such as "100.50" also
        /// binds here.
        /// </summary>
        public decimal Amount { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string SUrl { get; set; }
    }

    public class EasebuzzPaymentResponseDto
    {
        /// <summary>
        /// An integer code like PgResponseModel.Status; Data is free text.
        /// </summary>
        public int Status { get; set; }
        public string Data { get; set; }
    }
}
