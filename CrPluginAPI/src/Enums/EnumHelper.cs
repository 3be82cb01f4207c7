using System;
using System.ComponentModel;
using System.Reflection;

namespace CrPluginAPI.Enums
{
    /// <summary>
    /// Maps an enum value to its Description attribute text.
    /// </summary>
    public static class EnumHelper
    {
        public static string GetEnumDescription(this Enum value)
        {
            // Combined flag values or undefined numbers produce a name with no matching field, so
            // fi is null and ToString() is returned.
            var fi = value.GetType().GetField(value.ToString());

            if (fi != null)
            {
                var attribute = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (attribute != null)
                    return attribute.Description;
            }

            return value.ToString();
        }
    }
}
