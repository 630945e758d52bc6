// Stand-in for Worldline's integration kit (DotNetIntegrationKit_Core, TPSLAESSecurityCipher_Core),
// which no package registry serves. The request is AES-256-CBC encrypted with the merchant's key and
// IV and carried in the payment URL of the gateway stand-in (WORLDLINE_BASE_URL).
using System.Security.Cryptography;
using System.Text;

namespace DotNetIntegrationKit_Core
{
    public class RequestURL
    {
        public string SendRequest(string requestType, string merchantCode, string merchantTxnRefNumber, string itc, string amount, string currencyCode,
            string uniqueCustomerId, string returnUrl, string s2sReturnUrl, string tpslTxnId, string shoppingCartDetails, string txnDate,
            string email, string mobileNumber, string bankCode, string customerName, string cardId, string accountNo, string key, string iv)
        {
            var request = $"rqst_type={requestType}|tpsl_clnt_cd={merchantCode}|clnt_txn_ref={merchantTxnRefNumber}|rqst_amnt={amount}|rqst_crncy={currencyCode}" +
                $"|clnt_cstmr_id={uniqueCustomerId}|rtrn_url={returnUrl}|s2s_url={s2sReturnUrl}|tpsl_txn_id={tpslTxnId}|cart={shoppingCartDetails}|txn_dt={txnDate}" +
                $"|tpsl_bank_cd={bankCode}|card_id={cardId}|accnt_no={accountNo}|clnt_rqst_meta={{itc:{itc}}}{{email:{email}}}{{mob:{mobileNumber}}}{{custname:{customerName}}}";
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            var encrypted = Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(request), aes.IV));
            var baseUrl = Environment.GetEnvironmentVariable("WORLDLINE_BASE_URL") ?? "http://127.0.0.1:5080/worldline/";
            return $"{baseUrl}pay?mid={Uri.EscapeDataString(merchantCode)}&msg={encrypted}";
        }
    }
}

namespace TPSLAESSecurityCipher_Core
{
    public static class TPSLAESSecurity
    {
        /// <summary>
        /// Decrypts hex text written by AES-256-CBC with the given key and IV.
        /// </summary>
        public static string AESDecrypt(string data, string iv, string key)
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(data), Encoding.UTF8.GetBytes(iv)));
        }
    }
}
