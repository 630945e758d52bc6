/*
 * Hashes a string with SHA-512 or SHA-256 and returns the digest as hex or Base64 text.
 */
using System.Security.Cryptography;
using System.Text;


namespace DorlaNia.Payment.Api.Services.Concrete.Helpers
{
    public class Encryption_Decryption
    {

        public static string SHAEncrypt(string strData, string SHAType = "SHA512", bool isUpper = false, string retStringType = "HEX")
        {


            // ASCII encoding turns each non-ASCII character into '?', so inputs differing only in
            // such characters hash alike.
            byte[] bytes = Encoding.ASCII.GetBytes(strData);
            byte[] hash = null;

            // SHAType must be exactly "SHA512" or "SHA256"; anything else leaves hash null and
            // both output formats then throw.
            if (SHAType == "SHA512")
            {
                var sha512 = new SHA512Managed();
                hash = sha512.ComputeHash(bytes);
            }
            else if (SHAType == "SHA256")
            {
                var sha256 = new SHA256Managed();
                hash = sha256.ComputeHash(bytes);
            }

            // Hex gives two digits per byte: 128 characters for SHA-512, 64 for SHA-256; any
            // retStringType other than HEX or BASE64 returns an empty string.
            if (retStringType == "HEX")
            {
                StringBuilder hashString = new StringBuilder();
                foreach (byte x in hash)
                {
                    hashString.Append($"{x:x2}");
                }
                if (isUpper)
                    return hashString.ToString().ToUpper();
                else
                    return hashString.ToString().ToLower();
            }
            else if (retStringType == "BASE64")
            {
                return Convert.ToBase64String(hash);
            }
            else
            {
                return "";
            }

        }

    }
}
