namespace SyncPlugin.Enums
{
    /// <summary>
    /// The choices offered when registration or activation needs user input.
    /// </summary>
    public enum UserChoice
    {
        RegUid,
        Reactivate,
        InputUid,
        SyncOff
    }
}
