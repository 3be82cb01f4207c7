// STAND-IN: managed replacement of SelreRa's in-memory certificate store (a CryptoAPI CERT_STORE_PROV_MEMORY
// in the original). StoreHandle is a GC handle to the store itself, so the managed CAPI can read its certificates.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Org.BouncyCastle.X509;

namespace SelreRa.Securty
{
    public sealed class MemoryStore : IDisposable
    {
        private GCHandle _self;
        internal readonly List<X509Certificate> Certificates = new List<X509Certificate>();

        public MemoryStore()
        {
            _self = GCHandle.Alloc(this);
        }

        public IntPtr StoreHandle => _self.IsAllocated ? GCHandle.ToIntPtr(_self) : IntPtr.Zero;

        public void Add(byte[] certificate)
        {
            Certificates.Add(new X509CertificateParser().ReadCertificate(certificate));
        }

        internal static MemoryStore FromHandle(IntPtr handle)
            => handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target as MemoryStore;

        public void Dispose()
        {
            if (_self.IsAllocated) _self.Free();
        }
    }
}
