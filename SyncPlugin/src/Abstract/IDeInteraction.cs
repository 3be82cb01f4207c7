using System.Collections.Generic;
using CrPluginAPI;
using SyncPlugin.Enums;

namespace SyncPlugin.Abstract
{
    /// <summary>
    /// Higher-level flow that combines directory sync with user registration and activation.
    /// </summary>
    public interface IDeInteraction
    {
        /// <summary>
        /// сделать синхронизацию(с учетом псевдонима)
        /// </summary>
        bool ClientSync(bool launchMethod);

        /// <summary>
        /// The checksum is passed alongside the uid; the outcome is reported as a RegActStatus
        /// rather than a bool.
        /// </summary>
        RegActStatus RegisterAndActivate(string uid, string checkSum);

        List<LdapPlugin> GetPluginList();
        bool SendComputerInfo(string computerEntryUuid);
    }
}
