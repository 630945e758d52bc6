/*
 * Declares the settings shapes for the gateways and partner APIs that the service calls: base
 * URLs, credentials, endpoint paths, and the service and agency ids tied to each gateway. Every
 * class is plain, with public setters and no defaults or checks. A value that is left out stays
 * null for strings and nested sections and 0 for the ints. Nested classes such as BbpsEndpoints,
 * PgEndpointConfig and PortalPgEndpoints group endpoint paths under a parent, so code reaches them
 * through a parent member that may be null.
 */
namespace DorlaNia.Payment.Api.Models.AppSettings
{
    public class AutoPeConfig
    {
        public string BaseUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string PaymentEndpoint { get; set; }
        public string RedirectUrl { get; set; }
        /// <summary>
        /// An int like the serviceId that PartnerTopupRequest stores in partner_topups.service_id;
        /// it is 0 when left unset.
        /// </summary>
        public int ServiceId { get; set; }
    }

    public class BXPayoutConfig
    {
        public string BXUrl { get; set; }
        public string BXToken { get; set; }
        public string BXDlatitude { get; set; }
        public string BXDlongitude { get; set; }
    }

    public class BharatConnectConfig
    {
        public string BaseUrl { get; set; }
        public string ApiToken { get; set; }
        public string TokenEndpoint { get; set; }
        /// <summary>
        /// Stays null when the settings lack this section, so reading Bbps.BillerCategory would
        /// then throw.
        /// </summary>
        public BbpsEndpoints Bbps { get; set; }
    }

    public class BbpsEndpoints
    {
        public string BillerCategory { get; set; }
        public string BillerInfo { get; set; }
    }

    public class CashfreeConfig
    {
        public string BaseUrl { get; set; }
        public string ClientId { get; set; }
        public string Secret { get; set; }
        public string Vesrion { get; set; }
        public string PaymentEndpoint { get; set; }
        public string RedirectUrl { get; set; }
        public string NotifyUrl { get; set; }
        public int ServiceId { get; set; }
        /// <summary>
        /// Is 0 when left unset, and GetPartnerTopupAsync's AgencyId filter treats 0 as not given.
        /// </summary>
        public int AgencyId { get; set; }
    }

    /// <summary>
    /// Each gateway gets its own PgEndpointConfig with one PaymentEndpoint, while BaseUrl,
    /// UserCode, ApiKey and AccessMode serve all four.
    /// </summary>
    public class DorlaNiaClientConfig
    {
        public string BaseUrl { get; set; }
        public string UserCode { get; set; }
        public string ApiKey { get; set; }
        public string AccessMode { get; set; }
        public PgEndpointConfig OpenMoneyFtPg { get; set; }
        public PgEndpointConfig UnlimitFtPg { get; set; }
        public PgEndpointConfig CashfreeFtPg { get; set; }
        public PgEndpointConfig WorldlineFtPg { get; set; }
    }

    /// <summary>
    /// Used by both DorlaNiaClientConfig and NorlaVikClientConfig, one instance per gateway member.
    /// </summary>
    public class PgEndpointConfig
    {
        public string PaymentEndpoint { get; set; }
    }

    public class DorlaNiaPortalConfig
    {
        public string BaseUrl { get; set; }
        public string ApiToken { get; set; }
        public string TokenEndpoint { get; set; }
        /// <summary>
        /// Nests PortalPgEndpoints; it is null when that section is absent.
        /// </summary>
        public PortalPgEndpoints Pg { get; set; }
    }

    public class PortalPgEndpoints
    {
        public string Unlimit3 { get; set; }
    }

    public class EaseBuzzConfigModel
    {
        public string BaseUrl { get; set; }
        public string ApiKey { get; set; }
        public string Salt { get; set; }
    }

    public class EasebuzzEduPgConfig
    {
        public string BaseUrl { get; set; }
        public string PaymentEndpoint { get; set; }
        public string PayUrl { get; set; }
        public string RedirectUrl { get; set; }
        public string Key { get; set; }
        public string Salt { get; set; }
        public string SUrl { get; set; }
        public int ServiceId { get; set; }
        public int AgencyId { get; set; }
    }

    /// <summary>
    /// Holds separate endpoint paths for the biller list, bill fetch, biller details and bill pay,
    /// and keeps the coordinates as text like the request models do.
    /// </summary>
    public class InstantPayConfigModel
    {
        public string BaseUrl { get; set; }
        public string AuthCode { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string OutletId { get; set; }
        public string IPAddress { get; set; }
        public string EncryptionKey { get; set; }
        public string BillerListEndpoint { get; set; }
        public string BillerFetchEndpoint { get; set; }
        public string BillerDetailsEndpoint { get; set; }
        public string BillPayEndpoint { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    /// <summary>
    /// Has the same shape as DorlaNiaClientConfig except for its two gateway members.
    /// </summary>
    public class NorlaVikClientConfig
    {
        public string BaseUrl { get; set; }
        public string UserCode { get; set; }
        public string ApiKey { get; set; }
        public string AccessMode { get; set; }
        public PgEndpointConfig EasebuzzEduPg { get; set; }
        public PgEndpointConfig OpenMoney { get; set; }
    }

    public class OpenMoneyConfig
    {
        public string BaseUrl { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string TokenEndpoint { get; set; }
        public string RedirectUrl { get; set; }
        public int ServiceId { get; set; }
        public int AgencyId { get; set; }
    }

    /// <summary>
    /// Holds only the key pair, with no URL, service id or agency id members.
    /// </summary>
    public class RazorpayConfig
    {
        public string Key { get; set; }
        public string Secret { get; set; }
    }

    public class UnlimitFtPgConfig
    {
        public string BaseUrl { get; set; }
        public string TokenEndpoint { get; set; }
        public string GrantType { get; set; }
        public string TerminalCode { get; set; }
        public string Password { get; set; }
        public string PaymentEndpoint { get; set; }
        public string RedirectUrl { get; set; }
        public int ServiceId { get; set; }
        public int AgencyId { get; set; }
    }

    /// <summary>
    /// Carries no BaseUrl or PaymentEndpoint; it holds only the merchant id, key and IV alongside
    /// the redirect URL and the ids.
    /// </summary>
    public class WorldlinePgConfig
    {
        public string MerchantId { get; set; }
        public string RedirectUrl { get; set; }
        public string EncryptionKey { get; set; }
        public string EncryptionIV { get; set; }
        public int ServiceId { get; set; }
        public int AgencyId { get; set; }
    }
}
