namespace Dashboard.Backend.BLL.Helpers
{
    public static class MailHelper
    {
        /// <summary>The smtp_ssl setting: "true" or "1" turns SSL on.</summary>
        public static bool IsSslEnabled(string? value)
        {
            return bool.TryParse(value?.Trim(), out var enabled) ? enabled : value?.Trim() == "1";
        }
    }
}
