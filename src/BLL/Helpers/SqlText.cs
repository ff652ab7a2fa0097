namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>SQL written into a script as it is.</summary>
    public readonly record struct SqlText(string Sql);
}
