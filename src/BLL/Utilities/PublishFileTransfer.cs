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

        /// <summary>Writes a file sent by the previous server under every upload root and returns its link.</summary>
        public static async Task<string> SaveIncomingAsync(Stream stream, string link, BaseConfig baseConfig)
        {
            if (!IsUploadsLink(link))
            {
                throw new ArgumentException("Dosya yolu uploads/ ile başlamalı: " + link);
            }
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            foreach (var path in PhysicalPaths(link, baseConfig))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                await System.IO.File.WriteAllBytesAsync(path, buffer.ToArray());
            }
            return link.TrimStart('/');
        }

        /// <summary>The links whose file is not here.</summary>
        public static List<string> GetMissingLinks(List<string> links, BaseConfig baseConfig)
        {
            return (links ?? new List<string>()).Where(link => IsUploadsLink(link) && !System.IO.File.Exists(PhysicalPaths(link, baseConfig).First())).Distinct().ToList();
        }
    }
}
