// STAND-IN (part of the managed CryptoAPI replacement): the CRL side of a certificate chain context.
using System;
using System.Security.Cryptography.X509Certificates;

namespace SelreRa.Securty
{
    internal static class CrlChainBuilder
    {
        internal static CAPI.CERT_SIMPLE_CHAIN Build(X509Chain chain)
        {
            return new CAPI.CERT_SIMPLE_CHAIN();
        }

        internal static IntPtr EnumCrls(IntPtr store, IntPtr prev) => IntPtr.Zero;
    }
}
