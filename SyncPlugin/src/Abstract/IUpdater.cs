using CrPluginAPI.Abstract;

namespace SyncPlugin.Abstract
{
    /// <summary>
    /// IsAlreadyRun lets callers avoid starting an update that is already running.
    /// </summary>
    public interface IUpdater
    {
        void ExecuteUpdate();
        void StartTimer();
        bool IsAlreadyRun();
        void SetVisualDelegate(VisualDelegate visualDelegate);
    }
}
