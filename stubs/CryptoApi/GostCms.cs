// STAND-IN (part of the managed CryptoAPI replacement): checks a CMS signer's signature value with BouncyCastle.
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace SelreRa.Securty
{
    internal static class GostCms
    {
        internal static bool Verify(SignerInformation signer, X509Certificate cert)
        {
            return signer.Verify(cert.GetPublicKey());
        }
    }
}
