using System;

namespace SyncPlugin.Enums
{
    /// <summary>
    /// Marker for enumeration members; holds the text label they map to.
    /// </summary>
    public class TextValueAttribute : Attribute
    {
        public TextValueAttribute(string stringValue)
        {
            StringValue = stringValue;
        }

        /// <summary>
        /// Set only by the constructor, so the label stays fixed.
        /// </summary>
        public string StringValue { get; private set; }
    }
}
