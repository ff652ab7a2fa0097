namespace Dashboard.Backend.BLL.Helpers
{
    public static class SafePathHelper
    {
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
