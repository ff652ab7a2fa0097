using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class GenericHelper
    {
        public static string? GetIPAddress(HttpRequest request) => request.HttpContext.Connection.RemoteIpAddress?.ToString();

        /// <summary>
        /// Reads a value the site stored encrypted: base64 of a 16-byte IV followed by AES-CBC
        /// ciphertext, under the SHA-256 of the setting BaseConfig:EncryptionKey.
        /// </summary>
        public static string Decrypt(string cipherText, IConfiguration configuration)
        {
            var bytes = Convert.FromBase64String(cipherText);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(configuration["BaseConfig:EncryptionKey"] ?? ""));
            aes.IV = bytes[..16];
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], aes.IV));
        }

        /// <summary>A URL slug: Turkish letters to Latin, lower case, anything else to single dashes.</summary>
        public static string GenerateSeoLink(string text)
        {
            var latin = new StringBuilder();
            foreach (var c in (text ?? "").ToLower(new System.Globalization.CultureInfo("tr-TR")))
            {
                latin.Append(c switch { 'ç' => 'c', 'ğ' => 'g', 'ı' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' => 'u', _ => c });
            }
            return Regex.Replace(latin.ToString(), "[^a-z0-9]+", "-").Trim('-');
        }
    }
}
