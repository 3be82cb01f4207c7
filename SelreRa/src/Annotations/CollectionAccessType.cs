using System;

namespace SelreRa.Annotations
{
    /// <summary>
    /// Specifies the type of collection access.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,

        Read = 1,

        ModifyExistingContent = 2,

        /// <summary>
        /// UpdatedContent is 6, so it includes the ModifyExistingContent bit.
        /// </summary>
        UpdatedContent = 2 | 4
    }
}
