using System.ComponentModel;
using System.Reflection;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>The [Description] text of an enum value, or its name.</summary>
        public static string GetDescription(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
