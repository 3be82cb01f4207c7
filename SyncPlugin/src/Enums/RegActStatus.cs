namespace SyncPlugin.Enums
{
    /// <summary>
    /// Values are implicit from RegSuccess = 0, so reordering them changes their numbers.
    /// </summary>
    public enum RegActStatus
    {
        RegSuccess = 0,
        ActSuccess,
        RegFail,
        ActFail,
        SyncOff,
        Unknown,
        CorrectCheckSum,
        NotDomenUser
    }
}
