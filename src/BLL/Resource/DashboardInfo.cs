namespace Dashboard.Backend.BLL.Resource
{
    /// <summary>The figures of /dashboard/info.</summary>
    public class DashboardInfo
    {
        public int UserCount { get; set; }
        public int RoleCount { get; set; }
        public int SettingCount { get; set; }
        public int LogCount { get; set; }
    }
}
