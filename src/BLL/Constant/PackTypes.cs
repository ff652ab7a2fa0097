namespace Dashboard.Backend.BLL.Constant
{
    /// <summary>PACK_Type: what a package publishes.</summary>
    public static class PackTypes
    {
        public const int Page = 1;
        public const int Menu = 2;
        public const int File = 3;
        public const int Setting = 4;
        public const int Component = 5;
        public const int Container = 6;
        /// <summary>The order of the pages under one parent.</summary>
        public const int ComponentOrder = 7;
    }
}
