/*
 * Declares the request and response shapes for bill payment, outlet eKYC, payouts and the
 * partner_outlets rows. Lowercase members go over the wire under exactly those names, while the
 * PascalCase members rely on the serializer's naming and case settings. Responses wrap their
 * payload in a nested Data member, which stays null when the body has none. Of these types,
 * InstantPayRepo reads and writes only InstantPayOutletAddModel and
 * InstantPayOutletAddResponseModel, with snake_case columns matched to their members.
 */
namespace DorlaNia.Payment.Api.Models.InstantPay
{
    public class BBPSBillerCategoryClientModel
    {
        public List<BillerCategoryModel> Data { get; set; }
    }

    public class BillerCategoryModel
    {
        public string CategoryKey { get; set; }
        public string CategoryName { get; set; }
    }

    public class BBPSBillerClientModel
    {
        public BBPSBillerClientData Data { get; set; }
    }

    public class BBPSBillerClientData
    {
        public List<BBPSBillerRecord> Records { get; set; }
    }

    public class BBPSBillerRecord
    {
        public string BillerId { get; set; }
        public string BillerName { get; set; }
    }

    /// <summary>
    /// UpdatedAfterDate is text, so its format is whatever the caller writes into it.
    /// </summary>
    public class BBPSBillerClientRequest
    {
        public Pagination Pagination { get; set; }
        public Filters Filters { get; set; }
    }

    public class Pagination
    {
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
    }

    public class Filters
    {
        public string CategoryKey { get; set; }
        public string UpdatedAfterDate { get; set; }
    }

    public class BillFetchRequest
    {
        public string billerId { get; set; }
        public string externalRef { get; set; }
        /// <summary>
        /// A dictionary serializes as one JSON object whose property names are its keys.
        /// </summary>
        public Dictionary<string, string> inputParameters { get; set; }
    }

    public class BillFetchResponse
    {
        public string Statuscode { get; set; }
        public string Status { get; set; }
        public BillFetchData Data { get; set; }
    }

    public class BillFetchData
    {
        public string CustomerName { get; set; }
        /// <summary>
        /// The amount and due date stay text here, and turning them into numbers or dates is left
        /// to the reader.
        /// </summary>
        public string BillAmount { get; set; }
        public string DueDate { get; set; }
    }

    public class BillerDetailsRequest
    {
        public string BillerId { get; set; }
    }

    public class BillerDetailsResponse
    {
        public string Statuscode { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Reuses BBPSBillerRecord, so only BillerId and BillerName are kept from the details body;
        /// other fields are dropped on deserialization.
        /// </summary>
        public BBPSBillerRecord Data { get; set; }
    }

    public class InstantPayBillPayClientResponse
    {
        public string Statuscode { get; set; }
        public string Status { get; set; }
        public string Orderid { get; set; }
        public InstantPayTxnData Data { get; set; }
    }

    public class InstantPayTxnData
    {
        public string TxnReferenceId { get; set; }
    }

    public class InstantPayBillPayRequest
    {
        public string billerId { get; set; }
        public string transactionAmount { get; set; }
        public string categoryId { get; set; }
        public string externalRef { get; set; }
        public Dictionary<string, string> inputParameters { get; set; }
        /// <summary>
        /// Created with the request, so deviceInfo is never null unless a caller sets it to null;
        /// its three fields still start out null.
        /// </summary>
        public InstantPayDeviceInfo deviceInfo { get; set; } = new InstantPayDeviceInfo();
    }

    public class InstantPayDeviceInfo
    {
        public string terminalId { get; set; }
        public string postalCode { get; set; }
        public string geoCode { get; set; }
    }

    /// <summary>
    /// Its Tran* members mirror the transactions columns that TransactionDbService writes and
    /// GetStatusAsync reads back.
    /// </summary>
    public class InstantPayBillPayResponse
    {
        public long TranId { get; set; }
        public long? PartnerId { get; set; }
        public string Status { get; set; }
        public string ResponseMessage { get; set; }
        public string TranDesc { get; set; }
        public string TranReference { get; set; }
        public string TranReference1 { get; set; }
        public decimal TranAmount { get; set; }
        /// <summary>
        /// For a transactions row with these amounts, submitting takes TranAmount + TranFee from
        /// the partner and a refund gives the same sum back, e.g. 500 + 5 = 505 each way.
        /// </summary>
        public decimal TranFee { get; set; }
    }

    /// <summary>
    /// Outlet eKYC request, sent to the aggregator as it is: member names are its JSON names.
    /// </summary>
    public class InstantPayModel
    {
        public string mobile { get; set; }
        public string pan { get; set; }
        public string email { get; set; }
        public string aadhaar { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string consent { get; set; }
    }

    public class InstantPayEkycOTPValidateModel
    {
        public string otpReferenceID { get; set; }
        public string otp { get; set; }
        public string hash { get; set; }
    }

    /// <summary>
    /// Adding stores all four members, while listing reads only PartnerId and OutletId; a blank
    /// OutletId lists every outlet of the partner.
    /// </summary>
    public class InstantPayOutletAddModel
    {
        public string OutletId { get; set; }
        public long PartnerId { get; set; }
        public string Remarks { get; set; }
        public string ResponseData { get; set; }
    }

    /// <summary>
    /// Filled from outlet_id, partner_id and remarks; ResponseData is not selected, so it has no
    /// member here.
    /// </summary>
    public class InstantPayOutletAddResponseModel
    {
        public string OutletId { get; set; }
        public long PartnerId { get; set; }
        public string Remarks { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.InstantPay.PG
{
}

namespace DorlaNia.Payment.Api.Models.InstantPay.Payout
{
    public class IPayPayoutRequest
    {
        /// <summary>
        /// A decimal here, while InstantPayPayoutRequest carries TransferAmount as text, so the
        /// conversion between them fixes the number format.
        /// </summary>
        public decimal Amount { get; set; }
        public string Name { get; set; }
        public string AccountNumber { get; set; }
        public string BankIfsc { get; set; }
    }

    public class InstantPayPayoutRequest
    {
        /// <summary>
        /// Payer and Payee stay null until they are set, and both nest account details.
        /// </summary>
        public Payer Payer { get; set; }
        public Payee Payee { get; set; }
        public string TransferMode { get; set; }
        public string TransferAmount { get; set; }
        public string ExternalRef { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Remarks { get; set; }
        public string AlertEmail { get; set; }
        public string Purpose { get; set; }
    }

    public class InstantPayPayoutResponse
    {
        public string Statuscode { get; set; }
        public string Status { get; set; }
        public string Orderid { get; set; }
        public InstantPayPayoutData Data { get; set; }
    }

    public class InstantPayPayoutData
    {
        public string TxnReferenceId { get; set; }
    }

    public class Payee
    {
        public string Name { get; set; }
        public string AccountNumber { get; set; }
        public string BankIfsc { get; set; }
    }

    public class Payer
    {
        public string BankProfileId { get; set; }
        public string AccountNumber { get; set; }
    }
}
