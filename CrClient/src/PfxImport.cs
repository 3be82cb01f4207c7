using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Pkcs;

namespace CrClient
{
    /// <summary>
    /// Mono stand-in: under Mono X509Certificate2Collection.Import of a PFX returns only the
    /// certificate with the key. The CA certificates of the PFX are then read with BouncyCastle
    /// and put before it in chain order, as InstallHttpsCertificate reads them: [0] intermediate
    /// CA, [1] root, [2] server certificate with its key.
    /// </summary>
    internal static class PfxImport
    {
        internal static void ImportPfx(this X509Certificate2Collection collection, byte[] rawData, string password,
            X509KeyStorageFlags keyStorageFlags)
        {
            collection.Import(rawData, password, keyStorageFlags);
            if (Type.GetType("Mono.Runtime") == null || collection.Count != 1)
                return;

            var store = new Pkcs12Store(new MemoryStream(rawData), password.ToCharArray());
            var chain = store.GetCertificateChain(store.Aliases.Cast<string>().First(store.IsKeyEntry));
            for (var i = 1; i < chain.Length; i++)
                collection.Insert(i - 1, new X509Certificate2(chain[i].Certificate.GetEncoded()));
        }
    }
}
