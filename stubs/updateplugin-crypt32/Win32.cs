// STAND-IN for crypt32.dll (Windows CryptoAPI) as UpdatePlugin's Updater calls it. The Windows declarations are
// SyncPlugin/src/Win32.cs; Mono has no crypt32 and its X509Store.StoreHandle is always zero. This class keeps
// their names, constants and structures for the members UpdatePlugin calls and does the work on Mono's certificate stores
// (Mono.Security X509StoreManager, files under ~/.config/.mono/certs): certificates are found by SHA-1 hash or key
// identifier, CRLs are parsed, stored (CERT_STORE_ADD_NEWER) and found by issuer signature. Store and certificate
// handles are GCHandles of the managed objects; CRL contexts are real CRL_CONTEXT/CRL_INFO blocks in native memory.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MonoCrl = Mono.Security.X509.X509Crl;

namespace UpdatePlugin
{
    public class Win32
    {
        public const int X509AsnEncoding = 0x00000001;
        public const int PkcsAsn7Encoding = 0x00010000;
        public const uint CertFindSha1Hash = 1u << 16;
        public const uint CertFindKeyidentifier = 15u << 16;

        [Flags]
        public enum FindFlags
        {
            CrlFindIssuedByAkiFlag = 0x00000001,
            CrlFindIssuedBySignatureFlag = 0x00000002,
            CrlFindIssuedByDeltaFlag = 0x00000004,
            CrlFindIssuedByBaseFlag = 0x00000008
        }

        public enum FindType
        {
            CrlFindAny = 0,
            CrlFindIssuedBy = 1,
            CrlFindExisting = 2,
            CrlFindIssuedFor = 3
        }

        public struct CertNameBlob
        {
            public uint CbData;
            public IntPtr PbData;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CryptAlgorithmIdentifier
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pszObjId;
            public CryptoapiBlob Parameters;
        }

        public struct CrlContext
        {
            public int dwCertEncodingType;
            public IntPtr pbCrlEncoded;
            public int cbCrlEncoded;
            public IntPtr pCrlInfo;
            public IntPtr hCertStore;
        }

        public struct CrlInfo
        {
            public int dwVersion;
            public CryptAlgorithmIdentifier SignatureAlgorithm;
            public CryptoapiBlob Issuer;
            public Filetime ThisUpdate;
            public Filetime NextUpdate;
            public int cCRLEntry;
            public IntPtr rgCRLEntry;
            public int cExtension;
            public IntPtr rgExtension;
        }

        public struct Filetime
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        public struct CryptoapiBlob
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// Certificate context: the certificate found and its place in the store, for continuing a search
        /// </summary>
        private class CertContext
        {
            public X509Store Store;
            public int Index;
        }

        private static readonly ConditionalWeakTable<object, object> Handles = new ConditionalWeakTable<object, object>();

        /// <summary>
        /// Handle of an open store (replaces X509Store.StoreHandle, which is zero on Mono)
        /// </summary>
        public static IntPtr StoreHandle(X509Store store) => HandleOf(store);

        /// <summary>
        /// Handle of a certificate for CertFindCRLInStore (replaces X509Certificate2.Handle)
        /// </summary>
        public static IntPtr CertificateHandle(X509Certificate2 certificate) => HandleOf(certificate);

        /// <summary>
        /// Certificate of a context returned by CertFindCertificateInStore (replaces new X509Certificate2(IntPtr))
        /// </summary>
        public static X509Certificate2 CertificateFromContext(IntPtr certContext)
        {
            var context = (CertContext)GCHandle.FromIntPtr(certContext).Target;
            return new X509Certificate2(context.Store.Certificates[context.Index].RawData);
        }

        private static IntPtr HandleOf(object target)
        {
            return (IntPtr)Handles.GetValue(target, t => GCHandle.ToIntPtr(GCHandle.Alloc(t, GCHandleType.Weak)));
        }

        private static T Target<T>(IntPtr handle) => (T)GCHandle.FromIntPtr(handle).Target;

        private static byte[] ReadBlob(IntPtr blobPointer)
        {
            var blob = (CryptoapiBlob)Marshal.PtrToStructure(blobPointer, typeof(CryptoapiBlob));
            var data = new byte[blob.cbData];
            Marshal.Copy(blob.pbData, data, 0, blob.cbData);
            return data;
        }

        private static Mono.Security.X509.X509Store MonoStore(X509Store store)
        {
            return Mono.Security.X509.X509StoreManager.CurrentUser.Open(store.Name, true);
        }

        /// <summary>
        /// Find types other than SHA-1 hash and key identifier throw here, while crypt32 supports
        /// more.
        /// </summary>
        public static IntPtr CertFindCertificateInStore(IntPtr hCertStore, uint dwCertEncodingType, uint dwFindFlags,
            uint dwFindType, IntPtr pszFindPara, IntPtr pPrevCertCntxt)
        {
            var store = Target<X509Store>(hCertStore);
            var value = ReadBlob(pszFindPara);
            var start = 0;
            if (pPrevCertCntxt != IntPtr.Zero)
            {
                start = Target<CertContext>(pPrevCertCntxt).Index + 1;
                CertFreeCertificateContext(pPrevCertCntxt);
            }
            for (var i = start; i < store.Certificates.Count; i++)
            {
                var certificate = store.Certificates[i];
                byte[] id;
                if (dwFindType == CertFindSha1Hash)
                    id = certificate.GetCertHash();
                else if (dwFindType == CertFindKeyidentifier)
                    id = (certificate.Extensions["2.5.29.14"] as X509SubjectKeyIdentifierExtension)?.SubjectKeyIdentifier is string ski
                        ? Enumerable.Range(0, ski.Length / 2).Select(n => Convert.ToByte(ski.Substring(n * 2, 2), 16)).ToArray()
                        : null;
                else
                    throw new NotSupportedException($"dwFindType {dwFindType}");
                if (id != null && id.SequenceEqual(value))
                    return GCHandle.ToIntPtr(GCHandle.Alloc(new CertContext { Store = store, Index = i }));
            }
            return IntPtr.Zero;
        }

        public static bool CertFreeCertificateContext(IntPtr pCertContext)
        {
            GCHandle.FromIntPtr(pCertContext).Free();
            return true;
        }

        public static uint CertNameToStr(uint dwCertEncodingType, IntPtr pName, uint dwStrType, StringBuilder psz, uint csz)
        {
            var blob = (CertNameBlob)Marshal.PtrToStructure(pName, typeof(CertNameBlob));
            var raw = new byte[blob.CbData];
            Marshal.Copy(blob.PbData, raw, 0, raw.Length);
            var flags = X500DistinguishedNameFlags.None;
            if ((dwStrType & 0x02000000) != 0) flags |= X500DistinguishedNameFlags.Reversed;
            if ((dwStrType & 0x10000000) != 0) flags |= X500DistinguishedNameFlags.DoNotUseQuotes;
            var name = new X500DistinguishedName(raw).Decode(flags);
            if (psz != null && csz > name.Length)
                psz.Clear().Append(name);
            return (uint)name.Length + 1;
        }

        public static IntPtr CertCreateCRLContext(uint dwCertEncodingType, byte[] pbCrlEncoded, uint cbCrlEncoded)
        {
            MonoCrl crl;
            try
            {
                crl = new MonoCrl(pbCrlEncoded.Take((int)cbCrlEncoded).ToArray());
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
            return NewCrlContext(crl, (int)dwCertEncodingType);
        }

        /// <summary>
        /// ppStoreContext is never written here, unlike crypt32. Any disposition other than 6
        /// replaces CRLs of the same issuer, whereas crypt32's CERT_STORE_ADD_ALWAYS keeps them.
        /// </summary>
        public static bool CertAddCRLContextToStore(IntPtr hCertStore, IntPtr pCrlContext, uint dwAddDisposition, IntPtr ppStoreContext)
        {
            var crl = ReadCrl(pCrlContext);
            var store = MonoStore(Target<X509Store>(hCertStore));
            // CERT_STORE_ADD_NEWER (6): an older CRL of the same issuer is replaced, a newer or equal one is kept
            foreach (var old in store.Crls.Cast<MonoCrl>().Where(old => old.IssuerName == crl.IssuerName).ToList())
            {
                if (dwAddDisposition == 6 && old.ThisUpdate >= crl.ThisUpdate)
                    return false;
                store.Remove(old);
            }
            store.Import(crl);
            return true;
        }

        /// <summary>
        /// Unlike crypt32, this stub ignores dwFindType, dwFindFlags and pPrevCrlContext. It always
        /// returns the first CRL whose issuer name and signature match, and it never frees the
        /// previous context.
        /// </summary>
        public static IntPtr CertFindCRLInStore(IntPtr hCertStore, int dwEncodingType, FindFlags dwFindFlags,
            FindType dwFindType, IntPtr pvFindPara, IntPtr pPrevCrlContext)
        {
            var issuer = new Mono.Security.X509.X509Certificate(Target<X509Certificate2>(pvFindPara).RawData);
            var crl = MonoStore(Target<X509Store>(hCertStore)).Crls.Cast<MonoCrl>()
                .FirstOrDefault(c => c.IssuerName == issuer.SubjectName && c.VerifySignature(issuer));
            return crl == null ? IntPtr.Zero : NewCrlContext(crl, dwEncodingType);
        }

        public static bool CertFreeCRLContext(IntPtr pCrlContext)
        {
            var context = (CrlContext)Marshal.PtrToStructure(pCrlContext, typeof(CrlContext));
            Marshal.FreeHGlobal(context.pbCrlEncoded);
            Marshal.FreeHGlobal(context.pCrlInfo);
            Marshal.FreeHGlobal(pCrlContext);
            return true;
        }

        private static MonoCrl ReadCrl(IntPtr pCrlContext)
        {
            var context = (CrlContext)Marshal.PtrToStructure(pCrlContext, typeof(CrlContext));
            var data = new byte[context.cbCrlEncoded];
            Marshal.Copy(context.pbCrlEncoded, data, 0, data.Length);
            return new MonoCrl(data);
        }

        /// <summary>
        /// Only the version, the update times and the entry count are filled. Unlike crypt32,
        /// Issuer, SignatureAlgorithm and the entry and extension arrays stay zero, and hCertStore
        /// stays zero.
        /// </summary>
        private static IntPtr NewCrlContext(MonoCrl crl, int encodingType)
        {
            var info = new CrlInfo
            {
                dwVersion = crl.Version - 1,
                ThisUpdate = ToFiletime(crl.ThisUpdate),
                NextUpdate = ToFiletime(crl.NextUpdate),
                cCRLEntry = crl.Entries.Count
            };
            var context = new CrlContext
            {
                dwCertEncodingType = encodingType,
                pbCrlEncoded = Marshal.AllocHGlobal(crl.RawData.Length),
                cbCrlEncoded = crl.RawData.Length,
                pCrlInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CrlInfo)))
            };
            Marshal.Copy(crl.RawData, 0, context.pbCrlEncoded, crl.RawData.Length);
            Marshal.StructureToPtr(info, context.pCrlInfo, false);
            var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CrlContext)));
            Marshal.StructureToPtr(context, pointer, false);
            return pointer;
        }

        private static Filetime ToFiletime(DateTime time)
        {
            var value = time == DateTime.MinValue ? 0 : time.ToFileTimeUtc();
            return new Filetime { dwLowDateTime = (int)(value & 0xFFFFFFFF), dwHighDateTime = (int)(value >> 32) };
        }
    }
}
