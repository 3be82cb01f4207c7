using System;

namespace SelreRa.Enums
{
    /// <summary>
    /// Marks a value with a readable label, read back through reflection for display.
    /// </summary>
    public class TextValueAttribute : Attribute
    {
        public TextValueAttribute(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; private set; }
    }
}
