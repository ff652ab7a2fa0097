using System.Text;
using System.Text.RegularExpressions;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class GenericHelper
    {
        public static string? GetIPAddress(HttpRequest request) => request.HttpContext.Connection.RemoteIpAddress?.ToString();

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
