// STAND-IN (part of the managed CryptoAPI replacement): the CRL side of CryptoAPI. A chain's simple
// chain (CERT_SIMPLE_CHAIN with its elements and, per element, the CRL of its issuer) is laid out in
// unmanaged memory from the managed X509Chain and the CRLs kept in the CA store (Mono keeps them as
// files in ~/.config/.mono/certs/CA); the CRL enumeration of a store walks the same CRLs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SelreRa.Securty
{
    internal static class CrlChainBuilder
    {
        private const uint CRYPT_E_REVOKED = 0x80092010;
        private static readonly ConcurrentDictionary<IntPtr, int> EnumPositions = new ConcurrentDictionary<IntPtr, int>();

        private static List<byte[]> StoreCrls()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "CA");
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.crl").OrderBy(f => f).Select(File.ReadAllBytes).ToList() : new List<byte[]>();
        }

        /// <summary>Next CRL context of the store after prev (zero starts), or zero at the end.</summary>
        internal static IntPtr EnumCrls(IntPtr store, IntPtr prev)
        {
            var next = prev == IntPtr.Zero ? 0 : EnumPositions.TryRemove(prev, out var pos) ? pos + 1 : int.MaxValue;
            var crls = StoreCrls();
            if (next >= crls.Count) return IntPtr.Zero;
            var context = CrlContext(crls[next]);
            EnumPositions[context] = next;
            return context;
        }

        internal static CAPI.CERT_SIMPLE_CHAIN Build(X509Chain chain)
        {
            var crls = StoreCrls().Select(der => new { der, crl = new X509CrlParser().ReadCrl(der) }).ToList();
            var count = chain.ChainElements.Count;
            var rgp = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(1, count));
            for (var i = 0; i < count; i++)
            {
                var element = chain.ChainElements[i];
                var cert = DotNetUtilitiesFrom(element.Certificate);
                var issuer = i + 1 < count ? DotNetUtilitiesFrom(chain.ChainElements[i + 1].Certificate) : cert;
                // Only CRL files already in the CA folder can match here. CryptoAPI can also fetch
                // a CRL from a certificate's distribution points.
                var crl = crls.Where(c => c.crl.IssuerDN.Equivalent(cert.IssuerDN) && Verifies(c.crl, issuer))
                    .OrderByDescending(c => c.crl.ThisUpdate).FirstOrDefault();
                var info = new CAPI.CERT_CHAIN_ELEMENT
                {
                    cbSize = Marshal.SizeOf<CAPI.CERT_CHAIN_ELEMENT>(),
                    pCertContext = element.Certificate.Handle,
                    dwErrorStatus = element.ChainElementStatus.Aggregate(0u, (s, st) => s | (uint)st.Status),
                    pRevocationInfo = crl == null ? IntPtr.Zero : RevocationInfo(crl.der, crl.crl.IsRevoked(cert))
                };
                Marshal.WriteIntPtr(rgp, i * IntPtr.Size, Put(info));
            }
            return new CAPI.CERT_SIMPLE_CHAIN { cbSize = Marshal.SizeOf<CAPI.CERT_SIMPLE_CHAIN>(), cElement = count, rgpElement = rgp };
        }

        private static X509Certificate DotNetUtilitiesFrom(X509Certificate2 cert) => new X509CertificateParser().ReadCertificate(cert.RawData);

        private static bool Verifies(X509Crl crl, X509Certificate issuer)
        {
            try
            {
                crl.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static IntPtr RevocationInfo(byte[] der, bool revoked)
        {
            var crlInfo = new CAPI.CERT_REVOCATION_CRL_INFO { cbSize = Marshal.SizeOf<CAPI.CERT_REVOCATION_CRL_INFO>(), pBaseCRLContext = CrlContext(der) };
            return Put(new CAPI.CERT_REVOCATION_INFO
            {
                cbSize = Marshal.SizeOf<CAPI.CERT_REVOCATION_INFO>(),
                dwRevocationResult = revoked ? CRYPT_E_REVOKED : 0,
                pCrlInfo = Put(crlInfo)
            });
        }

        /// <summary>CRL_CONTEXT with its encoded CRL and CRL_INFO (issuer, dates, extensions).</summary>
        private static IntPtr CrlContext(byte[] der)
        {
            var crl = new X509CrlParser().ReadCrl(der);
            var oids = crl.GetNonCriticalExtensionOids().Cast<string>().Select(o => (o, false))
                .Concat(crl.GetCriticalExtensionOids().Cast<string>().Select(o => (o, true))).ToList();
            var extSize = Marshal.SizeOf<CAPI.CERT_EXTENSION>();
            var rgExtension = Marshal.AllocHGlobal(extSize * Math.Max(1, oids.Count));
            for (var i = 0; i < oids.Count; i++)
            {
                var value = Asn1OctetString.GetInstance(crl.GetExtensionValue(oids[i].Item1)).GetOctets();
                Marshal.StructureToPtr(new CAPI.CERT_EXTENSION
                {
                    pszObjId = oids[i].Item1, fCritical = oids[i].Item2,
                    Value = new CAPI.CRYPTOAPI_BLOB { cbData = (uint)value.Length, pbData = CAPI.WriteBytes(value) }
                }, rgExtension + i * extSize, false);
            }
            var issuer = crl.IssuerDN.GetDerEncoded();
            var info = new CAPI.CRL_INFO
            {
                Issuer = new CAPI.CRYPTOAPI_BLOB { cbData = (uint)issuer.Length, pbData = CAPI.WriteBytes(issuer) },
                ThisUpdate = FileTime(crl.ThisUpdate),
                NextUpdate = crl.NextUpdate == null ? default(ComTypes.FILETIME) : FileTime(crl.NextUpdate.Value),
                cExtension = (uint)oids.Count,
                rgExtension = rgExtension
            };
            return Put(new CAPI.CRL_CONTEXT { dwCertEncodingType = 1, pbCrlEncoded = CAPI.WriteBytes(der), cbCrlEncoded = der.Length, pCrlInfo = Put(info) });
        }

        private static ComTypes.FILETIME FileTime(DateTime time)
        {
            var ft = time.ToFileTimeUtc();
            return new ComTypes.FILETIME { dwLowDateTime = (int)(ft & 0xFFFFFFFF), dwHighDateTime = (int)(ft >> 32) };
        }

        private static IntPtr Put<T>(T value)
        {
            var p = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, p, false);
            return p;
        }
    }
}
