// STAND-IN (part of the managed CryptoAPI replacement): key container, public key export and request signing.
using System;

namespace SelreRa.Securty
{
    internal static class CsrSupport
    {
        internal static bool GenKey(SafeCryptProvHandle prov, int algId, out SafeCspKeyHandle key) { key = new SafeCspKeyHandle(); return false; }
        internal static bool ExportPublicKeyInfo(SafeCryptProvHandle prov, SafeLocalAllocHandle info, ref uint cb) => false;
        internal static bool SignRequest(SafeCryptProvHandle prov, IntPtr structType, SafeLocalAllocHandle info, byte[] encoded, ref uint cb) => false;
    }
}
