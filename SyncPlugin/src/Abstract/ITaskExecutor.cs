using SyncPlugin.Enums;
using System.Collections.Generic;
using SyncPlugin.Structs;

namespace SyncPlugin.Abstract
{
    /// <summary>
    /// Runs the user's tasks and lists all tasks or only the completed ones.
    /// </summary>
    public interface ITaskExecutor
    {
        TaskResult ExecuteTask(bool launchMethod);
        List<Task> GetAllUserTasks();
        List<Task> GetCompletedTasks();
    }
}
