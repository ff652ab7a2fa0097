namespace Dashboard.Backend.BLL.Resource
{
    /// <summary>The figures of /dashboard/info.</summary>
    public class DashboardInfo
    {
        public int UserCount { get; set; }
        public int RoleCount { get; set; }
        public int SettingCount { get; set; }
        public int LogCount { get; set; }
        /// <summary>Pages that are not deleted.</summary>
        public int PageCount { get; set; }
        public int PublishedPageCount { get; set; }
    }
}
