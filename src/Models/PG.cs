/*
 * Declares the wallet top-up shapes for each payment gateway: shared initiate request and response
 * bases, the stored redirect record, and per-gateway payloads, responses and webhook or callback
 * bodies. Members marked JsonPropertyName are written and read under the given snake_case names
 * whatever their C# name. Unmarked members go under their own names, which is why some webhook
 * types keep lowercase or mixed-case members. Several per-gateway request and response types
 * derive from InitiatePaymentBaseRequest, InitiatePaymentBaseResponse or PgInitiateRequest without
 * adding members, so each gateway has its own type with the shared fields. Among the types
 * declared here, only InitiatePaymentInfoVM is filled from the database, by GetPgInitiateInfo from
 * partner_topups.
 */
using System.Text.Json.Serialization;

namespace DorlaNia.Payment.Api.Models.PG
{
    /// <summary>
    /// Base of CashfreeInitiatePaymentRequest and UnlimitFtPaymentRequest. PartnerId is nullable
    /// and stays null when not sent, unlike the long partner ids of the database models.
    /// </summary>
    public class InitiatePaymentBaseRequest
    {
        public decimal Amount { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Name { get; set; }
        public long? PartnerId { get; set; }
        public string UserCode { get; set; }
        public string RedirectUri { get; set; }
    }

    /// <summary>
    /// CheckoutUrl and SessionToken sit side by side, matching a gateway answer with a checkout_url
    /// and one with a payment_session_id; AutoPePaymentResponse and UnlimitFtPaymentResponse
    /// inherit it unchanged.
    /// </summary>
    public class InitiatePaymentBaseResponse
    {
        public long TopupId { get; set; }
        public string OrderId { get; set; }
        public string CheckoutUrl { get; set; }
        public string SessionToken { get; set; }
    }

    /// <summary>
    /// The stored top-up behind a redirect id, so the payer's browser can be sent on to the gateway.
    /// </summary>
    public class InitiatePaymentInfoVM
    {
        /// <summary>
        /// GetPgInitiateInfo looks up a row by this id only after the incoming text parses as a
        /// Guid.
        /// </summary>
        public Guid InitiateId { get; set; }
        public long TopupId { get; set; }
        /// <summary>
        /// The stored amount, which PartnerTopupAutoUpdate credits on approval instead of the
        /// amount the gateway reports.
        /// </summary>
        public decimal Amount { get; set; }
        public string OrderId { get; set; }
        public string PaymentLink { get; set; }
        public string RedirectUri { get; set; }
        /// <summary>
        /// A new top-up stores 'P' when no status is given, and PartnerTopupAutoUpdate changes only
        /// 'P' rows, so with any other value a later update changes nothing.
        /// </summary>
        public string Status { get; set; }
    }

    /// <summary>
    /// Holds the initiate fields without PartnerId and UserCode; AutoPePaymentRequest derives from
    /// it and adds nothing.
    /// </summary>
    public class PgInitiateRequest
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string RedirectUri { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.Identity
{
    /// <summary>
    /// Shared by the AutoPe and Cashfree payloads under customer_details; fields left null are
    /// written as null unless the serializer is told to skip them.
    /// </summary>
    public class CustomerDetails
    {
        [JsonPropertyName("customer_id")]
        public string CustomerId { get; set; }
        [JsonPropertyName("customer_name")]
        public string CustomerName { get; set; }
        [JsonPropertyName("customer_email")]
        public string CustomerEmail { get; set; }
        [JsonPropertyName("customer_phone")]
        public string CustomerPhone { get; set; }
        [JsonPropertyName("customer_address")]
        public string CustomerAddress { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.PG.AutoPe
{
    public class AutoPeInitiatePaymentPayload
    {
        [JsonPropertyName("customer_details")]
        public Identity.CustomerDetails CustomerDetails { get; set; }
        [JsonPropertyName("order_amount")]
        public decimal OrderAmount { get; set; }
        [JsonPropertyName("order_currency")]
        public string OrderCurrency { get; set; }
        /// <summary>
        /// System.Text.Json writes a DateTime as ISO 8601 text whose offset follows its Kind: Z for
        /// Utc, the local offset for Local, and none for Unspecified.
        /// </summary>
        [JsonPropertyName("order_expiry_time")]
        public DateTime OrderExpiryTime { get; set; }
        [JsonPropertyName("order_id")]
        public string OrderId { get; set; }
        [JsonPropertyName("order_note")]
        public string OrderNote { get; set; }
        [JsonPropertyName("order_tags")]
        public OrderTags OrderTags { get; set; }
        [JsonPropertyName("payment_methods")]
        public string PaymentMethods { get; set; }
        [JsonPropertyName("return_base_url")]
        public string ReturnBaseUrl { get; set; }
    }

    public class AutoPeInitiatePaymentResponse
    {
        [JsonPropertyName("order_status")]
        public string OrderStatus { get; set; }
        [JsonPropertyName("checkout_url")]
        public string CheckoutUrl { get; set; }
        [JsonPropertyName("order_id")]
        public string OrderId { get; set; }
        [JsonPropertyName("project_id")]
        public string ProjectId { get; set; }
    }

    public class OrderTags
    {
        [JsonPropertyName("udf1")]
        public string Udf1 { get; set; }
    }

    public class AutoPePaymentRequest : PgInitiateRequest
    {
    }

    public class AutoPePaymentResponse : InitiatePaymentBaseResponse
    {
    }
}

namespace DorlaNia.Payment.Api.Models.PG.Cashfree
{
    public class CashfreeInitiatePaymentPayload
    {
        [JsonPropertyName("order_id")]
        public string OrderId { get; set; }
        /// <summary>
        /// A double while InitiatePaymentBaseRequest.Amount is decimal, so filling it needs an
        /// explicit cast, and values such as 0.1 are then held only approximately.
        /// </summary>
        [JsonPropertyName("order_amount")]
        public double OrderAmount { get; set; }
        [JsonPropertyName("order_currency")]
        public string OrderCurrency { get; set; }
        [JsonPropertyName("customer_details")]
        public Identity.CustomerDetails CustomerDetails { get; set; }
        [JsonPropertyName("order_meta")]
        public OrderMeta OrderMeta { get; set; }
    }

    public class OrderMeta
    {
        [JsonPropertyName("payment_methods")]
        public string PaymentMethods { get; set; }
        /// <summary>
        /// The return and notify addresses line up with RedirectUrl and NotifyUrl in
        /// CashfreeConfig.
        /// </summary>
        [JsonPropertyName("return_url")]
        public string ReturnUrl { get; set; }
        [JsonPropertyName("notify_url")]
        public string NotifyUrl { get; set; }
    }

    public class CashfreeInitiatePaymentRequest : InitiatePaymentBaseRequest
    {
    }

    public class CashfreeInitiatePaymentResponse
    {
        [JsonPropertyName("order_status")]
        public string OrderStatus { get; set; }
        [JsonPropertyName("payment_session_id")]
        public string PaymentSessionId { get; set; }
    }

    /// <summary>
    /// With no explicit values SUCCESS is 0, the same as the default of an unset field of this
    /// type. Enum.Parse matches these upper-case names case-sensitively unless it is told to ignore
    /// case.
    /// </summary>
    public enum CashfreeTxnStatus
    {
        SUCCESS,
        FAILED,
        PENDING,
        NOT_ATTEMPTED
    }

    /// <summary>
    /// The body nests order and payment under data; a section missing from the JSON leaves its
    /// member null, so each level needs a null check.
    /// </summary>
    public class CashfreeWebhookVM
    {
        [JsonPropertyName("data")]
        public CashfreeWebhookData Data { get; set; }
    }

    public class CashfreeWebhookData
    {
        [JsonPropertyName("order")]
        public CashfreeWebhookOrder Order { get; set; }
        [JsonPropertyName("payment")]
        public CashfreeWebhookPayment Payment { get; set; }
    }

    public class CashfreeWebhookOrder
    {
        [JsonPropertyName("order_id")]
        public string OrderId { get; set; }
        /// <summary>
        /// A double, while the stored top-up amount is a decimal, so comparing the two needs a
        /// conversion one way or the other.
        /// </summary>
        [JsonPropertyName("order_amount")]
        public double OrderAmount { get; set; }
    }

    public class CashfreeWebhookPayment
    {
        /// <summary>
        /// A JSON number; by default System.Text.Json refuses a quoted number here and throws.
        /// </summary>
        [JsonPropertyName("cf_payment_id")]
        public long CfPaymentId { get; set; }
        [JsonPropertyName("payment_status")]
        public string PaymentStatus { get; set; }
        [JsonPropertyName("payment_message")]
        public string PaymentMessage { get; set; }
        [JsonPropertyName("bank_reference")]
        public string BankReference { get; set; }
        /// <summary>
        /// Only a card member is modelled, so a payment by another method leaves Card null.
        /// </summary>
        [JsonPropertyName("payment_method")]
        public CashfreePaymentMethod PaymentMethod { get; set; }
    }

    public class CashfreePaymentMethod
    {
        [JsonPropertyName("card")]
        public CashfreeCard Card { get; set; }
    }

    public class CashfreeCard
    {
        [JsonPropertyName("card_number")]
        public string CardNumber { get; set; }
        [JsonPropertyName("card_network")]
        public string CardNetwork { get; set; }
        [JsonPropertyName("card_type")]
        public string CardType { get; set; }
        [JsonPropertyName("card_sub_type")]
        public string CardSubType { get; set; }
        [JsonPropertyName("card_bank_name")]
        public string CardBankName { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.PG.EaseBuzzEdu
{
    /// <summary>
    /// Member names are the form fields that the gateway posts.
    /// </summary>
    public class EasebuzzWebhookPayload
    {
        public string txnid { get; set; }
        /// <summary>
        /// The amount arrives as form text and stays a string here.
        /// </summary>
        public string amount { get; set; }
        public string status { get; set; }
        public string error { get; set; }
        public string easepayid { get; set; }
        public string bank_ref_num { get; set; }
        public string cardnum { get; set; }
        public string name_on_card { get; set; }
        public string card_details { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.PG.OpenMoney
{
    /// <summary>
    /// Mtx is the same JSON key that OpenMoneyWebhookPayload carries, so the value sent here can be
    /// compared with the one a webhook reports.
    /// </summary>
    public class OpenMoneyTokenPayload
    {
        [JsonPropertyName("amount")]
        public decimal Amount { get; set; }
        [JsonPropertyName("contact_number")]
        public string ContactNumber { get; set; }
        [JsonPropertyName("currency")]
        public string Currency { get; set; }
        [JsonPropertyName("email_id")]
        public string EmailId { get; set; }
        [JsonPropertyName("mtx")]
        public string Mtx { get; set; }
    }

    public class OpenMoneyTokenResponse
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("status")]
        public string Status { get; set; }
    }

    public class OpenMoneyWebhookPayload
    {
        [JsonPropertyName("event")]
        public string Event { get; set; }
        [JsonPropertyName("mtx")]
        public string Mtx { get; set; }
        /// <summary>
        /// A decimal here, unlike the double amounts of CashfreeWebhookOrder.
        /// </summary>
        [JsonPropertyName("amount")]
        public decimal Amount { get; set; }
        [JsonPropertyName("status")]
        public string Status { get; set; }
        [JsonPropertyName("payment")]
        public OpenMoneyWebhookPayment Payment { get; set; }
    }

    /// <summary>
    /// Card, PaymentInstrument and BankReferenceDetails are each null when the payment section
    /// omits them.
    /// </summary>
    public class OpenMoneyWebhookPayment
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("payment_error_description")]
        public string PaymentErrorDescription { get; set; }
        [JsonPropertyName("card")]
        public OpenMoneyCard Card { get; set; }
        [JsonPropertyName("payment_instrument")]
        public OpenMoneyPaymentInstrument PaymentInstrument { get; set; }
        [JsonPropertyName("bank_reference_details")]
        public OpenMoneyBankReferenceDetails BankReferenceDetails { get; set; }
    }

    public class OpenMoneyBankReferenceDetails
    {
        [JsonPropertyName("pg_transaction_id")]
        public string PgTransactionId { get; set; }
    }

    public class OpenMoneyCard
    {
        [JsonPropertyName("card_network")]
        public string CardNetwork { get; set; }
    }

    public class OpenMoneyPaymentInstrument
    {
        [JsonPropertyName("type_name")]
        public string TypeName { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.PG.UnlimitFt
{
    public class Customer
    {
        [JsonPropertyName("email")]
        public string Email { get; set; }
    }

    public class MerchantOrder
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Used in both UnlimitRequestPayload and UnlimitPgCallbackModel, so the same members carry the
    /// outgoing amount and the reported status; Amount is text in both.
    /// </summary>
    public class PaymentData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("amount")]
        public string Amount { get; set; }
        [JsonPropertyName("currency")]
        public string Currency { get; set; }
        [JsonPropertyName("status")]
        public string Status { get; set; }
    }

    public class RequestModel
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        /// <summary>
        /// Written as ISO 8601 text, with the offset set by the value's Kind.
        /// </summary>
        [JsonPropertyName("time")]
        public DateTime Time { get; set; }
    }

    public class UnlimitFtPaymentRequest : InitiatePaymentBaseRequest
    {
    }

    public class UnlimitFtPaymentResponse : InitiatePaymentBaseResponse
    {
    }

    /// <summary>
    /// Nests merchant_order, payment_data and card_account, each of which is null when the callback
    /// omits it.
    /// </summary>
    public class UnlimitPgCallbackModel
    {
        [JsonPropertyName("merchant_order")]
        public MerchantOrder MerchantOrder { get; set; }
        [JsonPropertyName("payment_data")]
        public PaymentData PaymentData { get; set; }
        [JsonPropertyName("card_account")]
        public UnlimitCardAccount CardAccount { get; set; }
    }

    public class UnlimitCardAccount
    {
        [JsonPropertyName("masked_pan")]
        public string MaskedPan { get; set; }
        [JsonPropertyName("issuer")]
        public string Issuer { get; set; }
        [JsonPropertyName("card_brand")]
        public string CardBrand { get; set; }
        [JsonPropertyName("card_type")]
        public string CardType { get; set; }
    }

    public class UnlimitPgResponse
    {
        [JsonPropertyName("redirect_url")]
        public string RedirectUrl { get; set; }
    }

    public class UnlimitRequestPayload
    {
        [JsonPropertyName("request")]
        public RequestModel Request { get; set; }
        [JsonPropertyName("merchant_order")]
        public MerchantOrder MerchantOrder { get; set; }
        [JsonPropertyName("payment_method")]
        public string PaymentMethod { get; set; }
        [JsonPropertyName("payment_data")]
        public PaymentData PaymentData { get; set; }
        [JsonPropertyName("customer")]
        public Customer Customer { get; set; }
    }

    /// <summary>
    /// NEW is 0, the default of an unset value, and parsing a status string into this enum is
    /// case-sensitive by default.
    /// </summary>
    public enum UnlimitTxnStatus
    {
        NEW,
        AUTH,
        CAPTURED
    }

    /// <summary>
    /// Only access_token is read from the token answer, and other fields are dropped.
    /// </summary>
    public class UnllimitAccessTokenModel
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
    }
}

namespace DorlaNia.Payment.Api.Models.PG.Worldline
{
    /// <summary>
    /// Has no JsonPropertyName, so the keys go under the member names as written, including the
    /// lowercase phone, and matching on read depends on the serializer's case setting.
    /// </summary>
    public class ClntRqstMeta
    {
        public string Itc { get; set; }
        public string Mid { get; set; }
        public string OrderNo { get; set; }
        public string Mrrn { get; set; }
        public string FirstName { get; set; }
        public string IFSC { get; set; }
        public string phone { get; set; }
        public string Udf1 { get; set; }
        public string Udf2 { get; set; }
        public string Udf3 { get; set; }
        public string Udf4 { get; set; }
        public string Udf5 { get; set; }
        public string Udf6 { get; set; }
        public string Udf7 { get; set; }
        public string Udf8 { get; set; }
        public string Udf9 { get; set; }
        public string Udf10 { get; set; }
        public string Email { get; set; }
        public string Mob { get; set; }
        public string CustName { get; set; }
    }

    /// <summary>
    /// Amounts such as TxnAmt and BalAmt are kept as text; ClntRqstMeta nests the request meta and
    /// is null when it is absent.
    /// </summary>
    public class WebhookPayload
    {
        public string TxnStatus { get; set; }
        public string TxnMsg { get; set; }
        public string TxnErrMsg { get; set; }
        public string ClntTxnRef { get; set; }
        public string TpslBankCd { get; set; }
        public string TpslTxnId { get; set; }
        public string TxnAmt { get; set; }
        public string TpslTxnTime { get; set; }
        public string TpslRfndId { get; set; }
        public string BalAmt { get; set; }
        public string BankTransactionID { get; set; }
        public string RqstToken { get; set; }
        public string CardId { get; set; }
        public string Hash { get; set; }
        public ClntRqstMeta ClntRqstMeta { get; set; }
    }

    /// <summary>
    /// Bound from the gateway's callback query: member names are the query keys.
    /// </summary>
    public class WebhookQueryParams
    {
        public string msg { get; set; }
        public string clnt_txn_ref { get; set; }
    }
}
