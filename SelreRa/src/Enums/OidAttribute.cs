using System;

namespace SelreRa.Enums
{
    /// <summary>
    /// Marks a value with its standard object identifier string, read back through reflection.
    /// </summary>
    public class OidAttribute : Attribute
    {
        public OidAttribute(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; private set; }
    }
}
