// STAND-IN: managed replacement of the Windows CryptoAPI (advapi32/crypt32) declarations that SelreRa's
// code calls through the class SelreRa.Securty.CAPI. Only the called members exist. They do the real work
// in managed code: a software "provider" list with hash algorithms (BouncyCastle digests, GOST R 34.11-94 and
// 34.11-2012 included), CMS signature and time-stamp verification with BouncyCastle, DN conversion with
// X500DistinguishedName, DER encoding of the request structures, key generation and PKCS#10 signing with
// BouncyCastle (GOST R 34.10-2012 keys), unmanaged memory with Marshal.AllocHGlobal.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace SelreRa.Securty
{
    /// <summary>Provider context handle (an id in CAPI's object table).</summary>
    public sealed class SafeCryptProvHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeCryptProvHandle() : base(true) { }
        internal SafeCryptProvHandle(IntPtr h) : base(true) { SetHandle(h); }
        public static SafeCryptProvHandle InvalidHandle => new SafeCryptProvHandle();
        protected override bool ReleaseHandle() { CAPI.Objects.TryRemove(handle, out _); return true; }
    }

    /// <summary>LocalAlloc'ed memory (HGlobal).</summary>
    public sealed class SafeLocalAllocHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeLocalAllocHandle() : base(true) { }
        internal SafeLocalAllocHandle(IntPtr h) : base(true) { SetHandle(h); }
        public static SafeLocalAllocHandle InvalidHandle => new SafeLocalAllocHandle();
        protected override bool ReleaseHandle() { Marshal.FreeHGlobal(handle); return true; }
    }

    /// <summary>Key handle (an id in CAPI's object table).</summary>
    public sealed class SafeCspKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeCspKeyHandle() : base(true) { }
        internal SafeCspKeyHandle(IntPtr h) : base(true) { SetHandle(h); }
        protected override bool ReleaseHandle() { CAPI.Objects.TryRemove(handle, out _); return true; }
    }

    public class CAPI
    {
        public enum ProviderParameters : uint { PP_ENUMALGS_EX = 22 }
        public enum HashParameters : uint { HP_HASHVAL = 2 }
        public enum KeySpec { AT_KEYEXCHANGE = 1, AT_SIGNATURE = 2 }
        public enum CryptContext : uint { CRYPT_NEWKEYSET = 8 }
        public enum LocalMemoryFlags : uint { LMEM_ZEROINIT = 0x40 }
        [Flags] public enum MsgEncodingType : uint { X509_ASN_ENCODING = 1, PKCS_7_ASN_ENCODING = 0x10000 }
        [Flags] public enum CertNameType : uint
        {
            CERT_X500_NAME_STR = 3, CERT_NAME_STR_SEMICOLON_FLAG = 0x40000000, CERT_NAME_STR_NO_QUOTING_FLAG = 0x10000000,
            CERT_NAME_STR_REVERSE_FLAG = 0x02000000, CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG = 0x40000,
            CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG = 0x80000
        }
        public const int X509_CERT_EXTENSIONS = 5;
        public const int CRYPT_REQUEST_TO_BE_SIGNED = 4;

        [StructLayout(LayoutKind.Sequential)] public struct CRYPTOAPI_BLOB { public uint cbData; public IntPtr pbData; }
        [StructLayout(LayoutKind.Sequential)] public struct CRYPT_BIT_BLOB { public uint cbData; public IntPtr pbData; public uint cUnusedBits; }
        [StructLayout(LayoutKind.Sequential)] public struct CRYPT_ALGORITHM_IDENTIFIER { [MarshalAs(UnmanagedType.LPStr)] public string pszObjId; public CRYPTOAPI_BLOB Parameters; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_PUBLIC_KEY_INFO { public CRYPT_ALGORITHM_IDENTIFIER Algorithm; public CRYPT_BIT_BLOB PublicKey; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_EXTENSION { [MarshalAs(UnmanagedType.LPStr)] public string pszObjId; public bool fCritical; public CRYPTOAPI_BLOB Value; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_EXTENSIONS { public uint cExtension; public IntPtr rgExtension; }
        [StructLayout(LayoutKind.Sequential)] public struct CRYPT_ATTRIBUTE { [MarshalAs(UnmanagedType.LPStr)] public string pszObjId; public uint cValue; public IntPtr rgValue; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_REQUEST_INFO { public uint dwVersion; public CRYPTOAPI_BLOB Subject; public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo; public uint cAttribute; public IntPtr rgAttribute; }
        [StructLayout(LayoutKind.Sequential)] public struct CRL_CONTEXT { public uint dwCertEncodingType; public IntPtr pbCrlEncoded; public int cbCrlEncoded; public IntPtr pCrlInfo; public IntPtr hCertStore; }
        [StructLayout(LayoutKind.Sequential)] public struct CRL_INFO
        {
            public uint dwVersion; public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm; public CRYPTOAPI_BLOB Issuer;
            public System.Runtime.InteropServices.ComTypes.FILETIME ThisUpdate; public System.Runtime.InteropServices.ComTypes.FILETIME NextUpdate;
            public uint cCRLEntry; public IntPtr rgCRLEntry; public uint cExtension; public IntPtr rgExtension;
        }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_SIMPLE_CHAIN { public int cbSize; public uint dwErrorStatus; public uint dwInfoStatus; public int cElement; public IntPtr rgpElement; public IntPtr pTrustListInfo; public bool fHasRevocationFreshnessTime; public uint dwRevocationFreshnessTime; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_CHAIN_ELEMENT { public int cbSize; public IntPtr pCertContext; public uint dwErrorStatus; public uint dwInfoStatus; public IntPtr pRevocationInfo; public IntPtr pIssuanceUsage; public IntPtr pApplicationUsage; public IntPtr pwszExtendedErrorInfo; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_REVOCATION_INFO { public int cbSize; public uint dwRevocationResult; public IntPtr pszRevocationOid; public IntPtr pvOidSpecificInfo; public bool fHasFreshnessTime; public uint dwFreshnessTime; public IntPtr pCrlInfo; }
        [StructLayout(LayoutKind.Sequential)] public struct CERT_REVOCATION_CRL_INFO { public int cbSize; public IntPtr pBaseCRLContext; public IntPtr pDeltaCRLContext; public IntPtr pCrlEntry; public bool fDeltaCrlEntry; }
        [StructLayout(LayoutKind.Sequential)] public struct PROV_ENUMALGS_EX
        {
            public uint aiAlgid, dwDefaultLen, dwMinLen, dwMaxLen, dwProtocols, dwNameLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] szName;
            public uint dwLongNameLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public byte[] szLongName;
        }
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr PFN_CRYPT_GET_SIGNER_CERTIFICATE(IntPtr pvGetArg, int dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore);
        [StructLayout(LayoutKind.Sequential)] public struct CRYPT_VERIFY_MESSAGE_PARA
        {
            public int cbSize; public uint dwMsgAndCertEncodingType; public IntPtr hCryptProv;
            public PFN_CRYPT_GET_SIGNER_CERTIFICATE pfnGetSignerCertificate; public IntPtr pvGetArg;
        }

        #region object table (handles are ids)
        internal static readonly ConcurrentDictionary<IntPtr, object> Objects = new ConcurrentDictionary<IntPtr, object>();
        private static long _lastId = 0x1000;
        internal static IntPtr Put(object o) { var h = new IntPtr(Interlocked.Increment(ref _lastId)); Objects[h] = o; return h; }
        internal static T Get<T>(IntPtr h) where T : class => h != IntPtr.Zero && Objects.TryGetValue(h, out var o) ? o as T : null;
        #endregion

        #region the software provider
        internal sealed class Alg { public uint Id; public string Oid, Name; }
        internal sealed class Provider { public uint Type; public string Name; public string Container; public int EnumPos; public KeyState Key; public byte[] SignedRequest; }
        internal sealed class HashState { public IDigest Digest; public byte[] Value; }
        internal sealed class KeyState { public AsymmetricCipherKeyPair Pair; public string KeyOid, ParamOid, DigestOid; }

        /// <summary>Providers this stand-in answers for (the types the code looks for).</summary>
        internal static readonly (uint type, string name)[] Providers =
        {
            (75, "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider"),
            (80, "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider"),
            (81, "Crypto-Pro GOST R 34.10-2012 Strong Cryptographic Service Provider"),
        };

        internal static readonly Alg[] Algorithms =
        {
            new Alg { Id = 0x801E, Oid = "1.2.643.2.2.9", Name = "GOST R 34.11-94" },
            new Alg { Id = 0x8021, Oid = "1.2.643.7.1.1.2.2", Name = "GOST R 34.11-2012 256 bit" },
            new Alg { Id = 0x8022, Oid = "1.2.643.7.1.1.2.3", Name = "GOST R 34.11-2012 512 bit" },
            new Alg { Id = 0x8004, Oid = "1.3.14.3.2.26", Name = "SHA-1" },
            new Alg { Id = 0x800C, Oid = "2.16.840.1.101.3.4.2.1", Name = "SHA-256" },
            new Alg { Id = 0x2E23, Oid = "1.2.643.2.2.19", Name = "GOST R 34.10-2001" },
            new Alg { Id = 0x2E49, Oid = "1.2.643.7.1.1.1.1", Name = "GOST R 34.10-2012 256 bit" },
            new Alg { Id = 0x2E3D, Oid = "1.2.643.7.1.1.1.2", Name = "GOST R 34.10-2012 512 bit" },
            new Alg { Id = 0x2400, Oid = "1.2.840.113549.1.1.1", Name = "RSA" },
        };

        private static readonly ConcurrentDictionary<uint, IntPtr> OidStrings = new ConcurrentDictionary<uint, IntPtr>();
        #endregion

        public static bool CryptAcquireContext(ref SafeCryptProvHandle hProv, string container, string provider, uint provType, uint flags)
            => CAPIUnsafe.CryptAcquireContext(ref hProv, container, provider, provType, flags);

        public static SafeLocalAllocHandle LocalAlloc(uint uFlags, IntPtr sizetdwBytes)
        {
            var size = sizetdwBytes.ToInt64();
            // AllocHGlobal throws OutOfMemoryException on failure, where LocalAlloc returns a null
            // handle.
            var h = Marshal.AllocHGlobal(new IntPtr(Math.Max(1, size)));
            if ((uFlags & (uint)LocalMemoryFlags.LMEM_ZEROINIT) != 0)
                for (long i = 0; i < size; i++) Marshal.WriteByte(h, (int)i, 0);
            return new SafeLocalAllocHandle(h);
        }

        /// <summary>DER encoding of a structure in memory; only X509_CERT_EXTENSIONS is asked for.</summary>
        public static bool EncodeObject(IntPtr lpszStructType, IntPtr pvStructInfo, out byte[] encodedData)
        {
            encodedData = null;
            if (lpszStructType.ToInt64() != X509_CERT_EXTENSIONS) return false;
            var exts = Marshal.PtrToStructure<CERT_EXTENSIONS>(pvStructInfo);
            encodedData = ReadExtensions(exts.cExtension, exts.rgExtension).GetDerEncoded();
            return true;
        }

        internal static byte[] ReadBlob(CRYPTOAPI_BLOB b)
        {
            var data = new byte[b.cbData];
            if (b.cbData > 0) Marshal.Copy(b.pbData, data, 0, data.Length);
            return data;
        }

        internal static IntPtr WriteBytes(byte[] data)
        {
            var p = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            Marshal.Copy(data, 0, p, data.Length);
            return p;
        }

        internal static X509Extensions ReadExtensions(uint count, IntPtr rg)
        {
            var gen = new X509ExtensionsGenerator();
            var size = Marshal.SizeOf<CERT_EXTENSION>();
            for (var i = 0; i < count; i++)
            {
                var e = Marshal.PtrToStructure<CERT_EXTENSION>(rg + i * size);
                gen.AddExtension(new DerObjectIdentifier(e.pszObjId), e.fCritical, ReadBlob(e.Value));
            }
            return gen.Generate();
        }

        /// <summary>
        /// The chain's simple chain with the revocation (CRL) data of each element, built in unmanaged memory
        /// from the managed chain and the CRLs of the certificate stores.
        /// </summary>
        public static CERT_SIMPLE_CHAIN GetCertSimpleChain(X509Chain chain)
            => CrlChainBuilder.Build(chain);

        public class CAPISafe
        {
            /// <summary>DN blob to string (X500 form, ", " or "; " separated).</summary>
            public static uint CertNameToStr(uint dwCertEncodingType, ref CRYPTOAPI_BLOB pName, uint dwStrType, StringBuilder psz, uint csz)
            {
                // Only the semicolon flag is honoured in this stub. The reverse and no-quoting
                // flags, which CertNameToStr applies, are ignored.
                var name = new X500DistinguishedName(ReadBlob(pName));
                var text = (dwStrType & (uint)CertNameType.CERT_NAME_STR_SEMICOLON_FLAG) != 0
                    ? name.Decode(X500DistinguishedNameFlags.UseSemicolons) : name.Name;
                if (psz == null || csz == 0) return (uint)text.Length + 1;
                psz.Clear();
                psz.Append(text.Length >= csz ? text.Substring(0, (int)csz - 1) : text);
                return (uint)psz.Length + 1;
            }

            /// <summary>X.500 string to a DER name (two-call protocol).</summary>
            public static bool CertStrToNameW(int dwCertEncodingType, string pszX500, uint dwStrType, IntPtr pvReserved,
                SafeLocalAllocHandle pbEncoded, ref uint pcbEncoded, IntPtr ppszError)
            {
                // Values are split at every separator, even inside quotes, which CertStrToName
                // accepts. ppszError is never written.
                var separators = (dwStrType & (uint)CertNameType.CERT_NAME_STR_SEMICOLON_FLAG) != 0 ? ";" : ",";
                var parts = pszX500.Split(new[] { separators }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                var oids = new List<DerObjectIdentifier>();
                var values = new List<string>();
                foreach (var p in parts)
                {
                    var eq = p.IndexOf('=');
                    if (eq <= 0) return false;
                    var key = p.Substring(0, eq).Trim();
                    var value = p.Substring(eq + 1).Trim();
                    if (key.StartsWith("OID.", StringComparison.OrdinalIgnoreCase)) key = key.Substring(4);
                    DerObjectIdentifier oid;
                    if (char.IsDigit(key[0])) oid = new DerObjectIdentifier(key);
                    else
                    {
                        oid = X509Name.DefaultLookup[key.ToLowerInvariant()] as DerObjectIdentifier;
                        if (oid == null) return false;
                    }
                    oids.Add(oid);
                    values.Add(value);
                }
                if ((dwStrType & (uint)CertNameType.CERT_NAME_STR_REVERSE_FLAG) != 0) { oids.Reverse(); values.Reverse(); }
                var der = new X509Name(oids, values, new GostNameConverter()).GetDerEncoded();
                if (pbEncoded == null || pbEncoded.IsInvalid) { pcbEncoded = (uint)der.Length; return true; }
                if (pcbEncoded < der.Length) { pcbEncoded = (uint)der.Length; return false; }
                Marshal.Copy(der, 0, pbEncoded.DangerousGetHandle(), der.Length);
                pcbEncoded = (uint)der.Length;
                return true;
            }
        }

        /// <summary>Numeric strings (INN, OGRN, SNILS...) as NumericString, the rest as UTF8String.</summary>
        private sealed class GostNameConverter : X509NameEntryConverter
        {
            public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value)
            {
                if (value.StartsWith("#")) return ConvertHexEncoded(value, 1);
                if (oid.Id.StartsWith("1.2.643.3.131.1.1") || oid.Id.StartsWith("1.2.643.100.")) return new DerNumericString(value);
                if (oid.Equals(X509Name.C)) return new DerPrintableString(value);
                if (oid.Equals(X509Name.EmailAddress)) return new DerIA5String(value);
                return new DerUtf8String(value);
            }
        }

        public class CAPIUnsafe : CAPISafe
        {
            /// <summary>No CRL contexts are kept in Mono's stores through this API: the enumeration is empty.</summary>
            public static IntPtr CertEnumCRLsInStore(IntPtr hCertStore, IntPtr pPrevCrlContext) => CrlChainBuilder.EnumCrls(hCertStore, pPrevCrlContext);

            public static bool CryptEnumProviders(uint dwIndex, IntPtr pdwReserved, uint dwFlags, out uint pdwProvType, StringBuilder pszProvName, ref uint pcbProvName)
            {
                // A fixed list in this stub, where CryptEnumProviders lists the providers
                // installed on the machine.
                pdwProvType = 0;
                if (dwIndex >= Providers.Length) return false;
                var p = Providers[dwIndex];
                pdwProvType = p.type;
                if (pszProvName == null) { pcbProvName = (uint)p.name.Length + 1; return true; }
                pszProvName.Clear().Append(p.name);
                pcbProvName = (uint)p.name.Length + 1;
                return true;
            }

            public static bool CryptAcquireContext(ref SafeCryptProvHandle hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags)
            {
                // dwFlags is ignored, so any container name is accepted. CryptAcquireContext
                // instead fails for a missing container unless CRYPT_NEWKEYSET is given. Failures
                // here set no last error code, unlike CryptoAPI.
                var known = Providers.Any(p => (pszProvider == null || string.Equals(p.name, pszProvider, StringComparison.OrdinalIgnoreCase))
                                               && (dwProvType == 0 || p.type == dwProvType));
                if (!known) return false;
                hProv = new SafeCryptProvHandle(Put(new Provider { Type = dwProvType, Name = pszProvider, Container = pszContainer }));
                return true;
            }

            public static bool CryptGetProvParam(SafeCryptProvHandle hProv, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags)
            {
                // pbData is never filled; only its size is reported. CryptoAPI writes an algorithm
                // entry when a buffer is given.
                if (dwParam != (uint)ProviderParameters.PP_ENUMALGS_EX || Get<Provider>(hProv.DangerousGetHandle()) == null) return false;
                pdwDataLen = (uint)Marshal.SizeOf<PROV_ENUMALGS_EX>();
                return true;
            }

            public static bool CryptGetProvParam(SafeCryptProvHandle hProv, uint dwParam, ref PROV_ENUMALGS_EX pbData, ref uint pdwDataLen, uint dwFlags)
            {
                var prov = Get<Provider>(hProv.DangerousGetHandle());
                if (dwParam != (uint)ProviderParameters.PP_ENUMALGS_EX || prov == null) return false;
                if ((dwFlags & 1) != 0) prov.EnumPos = 0;
                if (prov.EnumPos >= Algorithms.Length) return false;
                var alg = Algorithms[prov.EnumPos++];
                pbData = new PROV_ENUMALGS_EX { aiAlgid = alg.Id, szName = new byte[20], szLongName = new byte[40] };
                var name = Encoding.UTF8.GetBytes(alg.Name);
                Array.Copy(name, pbData.szName, Math.Min(19, name.Length));
                Array.Copy(name, pbData.szLongName, Math.Min(39, name.Length));
                pbData.dwNameLen = (uint)Math.Min(20, name.Length + 1);
                pbData.dwLongNameLen = (uint)Math.Min(40, name.Length + 1);
                return true;
            }

            public static bool CryptCreateHash(SafeCryptProvHandle hProv, uint algid, IntPtr hKey, uint dwFlags, out IntPtr phHash)
            {
                phHash = IntPtr.Zero;
                var alg = Algorithms.FirstOrDefault(a => a.Id == algid);
                if (alg == null || Get<Provider>(hProv.DangerousGetHandle()) == null) return false;
                phHash = Put(new HashState { Digest = DigestUtilities.GetDigest(alg.Oid) });
                return true;
            }

            public static bool CryptHashData(IntPtr hHash, byte[] pbData, uint dataLen, uint flags)
            {
                var h = Get<HashState>(hHash);
                if (h == null || h.Value != null) return false;
                h.Digest.BlockUpdate(pbData, 0, (int)dataLen);
                return true;
            }

            public static bool CryptGetHashParam(IntPtr hHash, HashParameters dwParam, byte[] pbData, ref int pdwDataLen, uint dwFlags)
            {
                var h = Get<HashState>(hHash);
                if (h == null || dwParam != HashParameters.HP_HASHVAL) return false;
                if (h.Value == null)
                {
                    h.Value = new byte[h.Digest.GetDigestSize()];
                    h.Digest.DoFinal(h.Value, 0);
                }
                if (pbData == null) { pdwDataLen = h.Value.Length; return true; }
                if (pdwDataLen < h.Value.Length) { pdwDataLen = h.Value.Length; return false; }
                Array.Copy(h.Value, pbData, h.Value.Length);
                pdwDataLen = h.Value.Length;
                return true;
            }

            public static bool CryptDestroyHash(IntPtr hHash) => Objects.TryRemove(hHash, out _);

            /// <summary>ALG_ID to OID: a kept ANSI string, or zero for an unknown id.</summary>
            public static IntPtr CertAlgIdToOID(uint dwAlgId)
            {
                var alg = Algorithms.FirstOrDefault(a => a.Id == dwAlgId);
                if (alg == null) return IntPtr.Zero;
                return OidStrings.GetOrAdd(dwAlgId, _ => Marshal.StringToHGlobalAnsi(alg.Oid));
            }

            /// <summary>
            /// Returns the same pointer without raising a reference count, as CryptoAPI does.
            /// </summary>
            public static IntPtr CertDuplicateCertificateContext(IntPtr pCertContext) => pCertContext;

            public static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, int dwSignerIndex,
                byte[] pbDetachedSignBlob, int cbDetachedSignBlob, int cToBeSigned, IntPtr[] rgpbToBeSigned, int[] rgcbToBeSigned, IntPtr ppSignerCert)
            {
                // pVerifyPara is ignored, unlike CryptoAPI: the signer certificate comes only from
                // the message, no callback is called, and ppSignerCert is never written.
                var content = new List<byte>();
                for (var i = 0; i < cToBeSigned; i++)
                {
                    var part = new byte[rgcbToBeSigned[i]];
                    Marshal.Copy(rgpbToBeSigned[i], part, 0, part.Length);
                    content.AddRange(part);
                }
                var blob = new byte[cbDetachedSignBlob];
                Array.Copy(pbDetachedSignBlob, blob, cbDetachedSignBlob);
                return VerifySigner(new CmsSignedData(new CmsProcessableByteArray(content.ToArray()), blob), dwSignerIndex);
            }

            public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, int dwSignerIndex,
                byte[] pbSignedBlob, int cbSignedBlob, IntPtr pbDecoded, IntPtr pcbDecoded, IntPtr ppSignerCert)
            {
                // pbDecoded and pcbDecoded are never written, where CryptVerifyMessageSignature
                // returns the decoded content in them.
                var blob = new byte[cbSignedBlob];
                Array.Copy(pbSignedBlob, blob, cbSignedBlob);
                return VerifySigner(new CmsSignedData(blob), dwSignerIndex);
            }

            /// <summary>Verifies one time-stamp token: TSA signature and certificate binding, and the imprint over the data.</summary>
            public static bool CryptVerifyTimeStampSignature(byte[] pbTSContentInfo, int cbTSContentInfo, byte[] pbData, int cbData,
                IntPtr hAdditionalStore, out IntPtr ppTsContext, out IntPtr ppTsSigner, out IntPtr phStore)
            {
                // All three outputs stay zero, where CryptVerifyTimeStampSignature returns
                // contexts and a store for the caller to free.
                ppTsContext = ppTsSigner = phStore = IntPtr.Zero;
                try
                {
                    var token = new TimeStampToken(new CmsSignedData(pbTSContentInfo.Take(cbTSContentInfo).ToArray()));
                    var certs = token.GetCertificates("Collection").GetMatches(null).Cast<BcCertificate>().ToList();
                    var extra = MemoryStore.FromHandle(hAdditionalStore);
                    if (extra != null) certs.AddRange(extra.Certificates);
                    var tsa = certs.FirstOrDefault(c => token.SignerID.Match(c));
                    if (tsa == null) return false;
                    token.Validate(tsa);
                    var digest = DigestUtilities.CalculateDigest(token.TimeStampInfo.MessageImprintAlgOid, pbData.Take(cbData).ToArray());
                    return Org.BouncyCastle.Utilities.Arrays.ConstantTimeAreEqual(digest, token.TimeStampInfo.GetMessageImprintDigest());
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public static bool CryptGenKey(SafeCryptProvHandle hProv, int algid, uint dwFlags, out SafeCspKeyHandle phKey)
                => CsrSupport.GenKey(hProv, algid, out phKey);

            public static bool CryptExportPublicKeyInfo(SafeCryptProvHandle hCryptProv, int dwKeySpec, int dwCertEncodingType,
                SafeLocalAllocHandle pInfo, ref uint pcbInfo)
                => CsrSupport.ExportPublicKeyInfo(hCryptProv, pInfo, ref pcbInfo);

            public static bool CryptSignAndEncodeCertificate(SafeCryptProvHandle hCryptProv, int dwKeySpec, int dwCertEncodingType,
                IntPtr lpszStructType, SafeLocalAllocHandle pvStructInfo, SafeLocalAllocHandle pSignatureAlgorithm, IntPtr pvHashAuxInfo,
                byte[] pbEncoded, ref uint pcbEncoded)
                => CsrSupport.SignRequest(hCryptProv, lpszStructType, pvStructInfo, pSignatureAlgorithm, pbEncoded, ref pcbEncoded);
        }

        /// <summary>Checks the signature value of one signer of a CMS message against the certificate it carries.</summary>
        internal static bool VerifySigner(CmsSignedData cms, int signerIndex)
        {
            var signers = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
            if (signerIndex < 0 || signerIndex >= signers.Count) return false;
            var signer = signers[signerIndex];
            var cert = cms.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<BcCertificate>().FirstOrDefault();
            if (cert == null) return false;
            try
            {
                byte[] content = null;
                if (cms.SignedContent != null)
                    using (var ms = new System.IO.MemoryStream()) { cms.SignedContent.Write(ms); content = ms.ToArray(); }
                return GostCms.Verify(signer, cert, content);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
