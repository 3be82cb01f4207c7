namespace SyncPlugin.Enums
{
    /// <summary>
    /// Selects whether a search looks for certificates or CRLs.
    /// </summary>
    public enum SearchType
    {
        Certificate,
        Crl
    }
}
