using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DroneCharts.Application.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>The enum member's [Display] name, else its own name (also for numbers with no member).</summary>
        public static string GetDisplayName(this Enum value)
        {
            var member = value.GetType().GetField(value.ToString());
            return member?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }
}
