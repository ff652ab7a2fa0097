namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>VRS_Source: what made a version.</summary>
    public enum VersionAction
    {
        Edit = 0,
        Deploy = 1,
        Rollback = 2
    }
}
