namespace SyncPlugin.Enums
{
    /// <summary>
    /// Only Success is 0; the other results follow it implicitly in order.
    /// </summary>
    public enum TaskResult
    {
        Success = 0,
        NoConnection,
        NoTasks,
        TaskNotEnabled,
        CheckTimeFailed,
        PriorityFail,
        Exception
    }
}
