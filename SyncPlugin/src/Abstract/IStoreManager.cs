using System.Security.Cryptography.X509Certificates;
using SyncPlugin.Enums;

namespace SyncPlugin.Abstract
{
    public interface IStoreManager
    {
        /// <summary>
        /// regstryType is a flags value, so Tsl and Custom can be combined. CA and root stores are
        /// passed in separately for the chain.
        /// </summary>
        bool FindAndInstallCertificate(X509Certificate2 x509Certificate2, RegistryType regstryType, X509Store caStore, X509Store rootStore, bool updateBySubject, bool forceUpdateChain);
        void ResetCache();
    }
}
