namespace SyncPlugin.Enums
{
    /// <summary>
    /// Tells whether a dialog was shown because registration or activation failed.
    /// </summary>
    public enum DialogShowReason
    {
        RegError,
        ActError
    }
}
