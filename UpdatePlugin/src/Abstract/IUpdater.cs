using CrPluginAPI;

namespace UpdatePlugin.Abstract
{
    /// <summary>
    /// Contract for a component that refreshes from the registry and reports the outcome.
    /// </summary>
    public interface IUpdater
    {
        bool IsActive { get; set; }
        /// <summary>
        /// Returns a CrResult describing how the registry refresh went.
        /// </summary>
        CrResult UpdateFromRegistry();
    }
}
