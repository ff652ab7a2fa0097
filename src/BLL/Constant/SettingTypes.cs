namespace Dashboard.Backend.BLL.Constant
{
    /// <summary>Values of SET_Type that need care; a password setting is never shown in the clear.</summary>
    public static class SettingTypes
    {
        public const int Password = 1;

        public static bool IsPassword(int type) => type == Password;
    }
}
