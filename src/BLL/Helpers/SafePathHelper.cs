namespace Dashboard.Backend.BLL.Helpers
{
    public static class SafePathHelper
    {
        /// <summary>Combine without throwing: false when the path leads out of basePath.</summary>
        public static bool TryCombine(string basePath, string relative, out string fullPath)
        {
            try
            {
                fullPath = Combine(basePath, relative);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                fullPath = null;
                return false;
            }
        }

        /// <summary>The path of relative under basePath; a relative path that leads out of basePath is refused.</summary>
        public static string Combine(string basePath, string relative)
        {
            var root = Path.GetFullPath(basePath);
            var full = Path.GetFullPath(Path.Combine(root, relative.TrimStart('/', '\\')));
            if (full != root && !full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
            {
                throw new UnauthorizedAccessException("Yol yükleme klasörünün dışına çıkıyor: " + relative);
            }
            return full;
        }
    }
}
