namespace SyncPlugin.Enums
{
    /// <summary>
    /// Each value is mapped to a message box icon in MessageTypeHelper.
    /// </summary>
    public enum MessageType
    {
        Information,
        Question,
        Warning,
        Exclamation,
        Error
    }
}
