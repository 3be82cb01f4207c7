using System;

namespace SyncPlugin.Enums
{
    /// <summary>
    /// A flags enum, so Tsl | Custom (3) selects both.
    /// </summary>
    [Flags]
    public enum RegistryType
    {
        Tsl = 1,
        Custom = 2
    }
}
