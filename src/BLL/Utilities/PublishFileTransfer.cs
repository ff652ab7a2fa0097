using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;

namespace Dashboard.Backend.BLL.Utilities
{
    /// <summary>Moving uploaded files between servers.</summary>
    public static class PublishFileTransfer
    {
        private const string UploadsPrefix = "uploads/";

        /// <summary>Whether a value is a link to a file uploaded here ("uploads/...").</summary>
        public static bool IsUploadsLink(string? value) => !string.IsNullOrEmpty(value) && value.TrimStart('/').StartsWith(UploadsPrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>Where a link's file lies under each upload root.</summary>
        public static List<string> PhysicalPaths(string link, BaseConfig baseConfig)
        {
            var relative = link.TrimStart('/').Substring(UploadsPrefix.Length);
            return baseConfig.UploadPath.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(root => SafePathHelper.Combine(root, relative)).ToList();
        }
    }
}
