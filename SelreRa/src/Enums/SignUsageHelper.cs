using System;
using System.Reflection;

namespace SelreRa.Enums
{
    public static class SignUsageHelper
    {
        /// <summary>
        /// Expects a defined member; a combined or undefined value has no matching field.
        /// </summary>
        public static string GetOidValue(SignUsage value)
        {
            var oidAttributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(OidAttribute), false) as OidAttribute[];
            if (oidAttributes == null || oidAttributes.Length == 0)
                return null;

            // Only the first attribute is used; if none is present the result is null.
            return oidAttributes[0].StringValue;
        }

        public static string GetFriendlyName(SignUsage value)
        {
            var textValueAttributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(TextValueAttribute), false) as TextValueAttribute[];
            if (textValueAttributes == null || textValueAttributes.Length == 0)
                return null;

            return textValueAttributes[0].StringValue;
        }

        public static SignUsage GetValueByOid(string oid)
        {
            // A member without an OidAttribute matches by its own name. If nothing matches,
            // including a null oid, the result is NoUsage.
            var fields = typeof(SignUsage).GetFields();

            foreach (var field in fields)
            {
                var attributes = Attribute.GetCustomAttribute(field, typeof(OidAttribute)) as OidAttribute;
                if (attributes != null)
                {
                    if (attributes.StringValue == oid)
                        return (SignUsage)field.GetValue(null);
                }
                else if (field.Name == oid)
                    return (SignUsage)field.GetValue(null);
            }

            return SignUsage.NoUsage;
        }
    }
}
