using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace SyncPlugin
{
    /// <summary>
    /// P/Invoke declarations and constant values for CryptoAPI certificate, name and CRL functions
    /// in crypt32.dll.
    /// </summary>
    public class Win32
    {
        public const int CertQueryObjectFile          = 0x00000001;
        public const int CertQueryContentCrl          = 3;
        /// <summary>
        /// Content-type flags are one bit per content type, so the CRL flag is 1 &lt;&lt; 3 = 8.
        /// </summary>
        public const int CertQueryContentFlagCrl      = 1 << CertQueryContentCrl;
        public const int CertQueryFormatBinary        = 1;
        public const int CertQueryFormatBase64Encoded = 2;
        public const int CertQueryFormatAsnAsciiHexEncoded = 3;

        /// <summary>
        /// Format flags follow the same one-bit-per-type rule: binary 2, Base64 4, ASN ASCII hex 8.
        /// </summary>
        public const int CertQueryFormatFlagBinary        = 1 << CertQueryFormatBinary;
        public const int CertQueryFormatFlagBase64Encoded = 1 << CertQueryFormatBase64Encoded;
        public const int CertQueryFormatFlagAsnAsciiHexEncoded = 1 << CertQueryFormatAsnAsciiHexEncoded;
        /// <summary>
        /// Accepts any of the three encodings at once: 2 | 4 | 8 = 14.
        /// </summary>
        public const int CertQueryFormatFlagAll = CertQueryFormatFlagBinary | CertQueryFormatFlagBase64Encoded | CertQueryFormatFlagAsnAsciiHexEncoded;
      
        public const int X509AsnEncoding              = 0x00000001;
        /// <summary>
        /// Encoding arguments usually pass X509AsnEncoding | Pkcs7AsnEncoding together
        /// (0x00010001).
        /// </summary>
        public const int Pkcs7AsnEncoding             = 0x00010000;

        public const int X509Name                     = 7;
        public const int CertSimpleNameStr            = 1;
        public const int CertOidNameStr               = 2;
        public const int CertX500NameStr              = 3;
        private const uint CertCompareKeyIdentifier    = 15;
        private const uint CertCompareShift             = 16;
        /// <summary>
        /// The find type is the compare code moved into the upper 16 bits: 15 &lt;&lt; 16 =
        /// 0x000F0000.
        /// </summary>
        public const uint CertFindKeyIdentifier        = CertCompareKeyIdentifier << (int)CertCompareShift;
        public const uint CertNameStrCrlfFlag           = 0x08000000;
        public const uint CertNameStrNoQuotingFlag      = 0x10000000;
        public const uint CertNameStrReverseFlag        = 0x02000000;

        /// <summary>
        /// Bit flags that can be combined in the dwFindFlags argument of CertFindCRLInStore.
        /// </summary>
        [Flags]
        public enum FindFlags
        {
            CrlFindIssuedByAkiFlag           = 0x00000001,
            CrlFindIssuedBySignatureFlag     = 0x00000002,
            CrlFindIssuedByDeltaFlag         = 0x00000004,
            CrlFindIssuedByBaseFlag          = 0x00000008
        }

        public enum FindType
        {
            CrlFindAny                       = 0,
            CrlFindIssuedBy                  = 1,
            CrlFindExisting                  = 2,
            CrlFindIssuedFor                 = 3
        }


        /// <summary>
        /// Returns a CRL context pointer, or IntPtr.Zero when nothing more matches. Pass the
        /// previous result as pPrevCrlContext to keep enumerating.
        /// </summary>
        [DllImport("CRYPT32.DLL", EntryPoint= "CertFindCRLInStore", CharSet= CharSet.Auto, SetLastError=true)]
        public static extern IntPtr CertFindCRLInStore(
                     IntPtr             hCertStore,
                     int                dwEncodingType,
                     FindFlags          dwFindFlags,
                     FindType           dwFindType,
                     IntPtr             pvFindPara,
                     IntPtr             pPrevCrlContext);

        /// <summary>
        /// pvObject is marshalled as a wide-character string, so it must be a file name when
        /// dwObjectType is CertQueryObjectFile. Each out pointer may be IntPtr.Zero when its result
        /// is not needed.
        /// </summary>
        [DllImport("CRYPT32.DLL", EntryPoint="CryptQueryObject", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool CryptQueryObject(
                                  int    dwObjectType,
                                  [MarshalAsAttribute(UnmanagedType.LPWStr)]
                                  String pvObject,
                                  int    dwExpectedContentTypeFlags,
                                  int    dwExpectedFormatTypeFlags,
                                  int    dwFlags,
                                  IntPtr pdwMsgAndCertEncodingType,
                                  IntPtr pdwContentType,
                                  IntPtr pdwFormatType,
                                  IntPtr phCertStore,
                                  IntPtr phMsg,
                                  ref IntPtr ppvContext);

        /// <summary>
        /// Two-call pattern: with a null pbEncoded, pcbEncoded receives the required size. Allocate
        /// that many bytes and call again.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertStrToName(
            uint dwCertEncodingType,
            string pszX500,
            uint dwStrType,
            IntPtr pvReserved,
            byte[] pbEncoded,
            ref uint pcbEncoded,
            StringBuilder ppszError);

        /// <summary>
        /// Each returned context must be released with CertFreeCertificateContext, unless it is
        /// passed back as pPrevCertCntxt for the next search.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertFindCertificateInStore(
            IntPtr hCertStore,
            uint dwCertEncodingType,
            uint dwFindFlags,
            uint dwFindType,
            IntPtr pszFindPara,
            IntPtr pPrevCertCntxt);

        [DllImport("Crypt32.dll", SetLastError=true)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// The return value counts characters including the terminating null. With csz of 0 it
        /// gives the buffer size needed.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern uint CertNameToStr(
            uint dwCertEncodingType,
            IntPtr pName,      //PCERT_NAME_BLOB
            uint dwStrType,
            StringBuilder psz,
            uint csz
        );

        /// <summary>
        /// cch is the StringBuilder capacity in characters. The return value includes the
        /// terminator, so 1 means an empty name.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint CertGetNameString(
            IntPtr certContext,
            uint   lType,
            uint   lFlags,
            IntPtr pTypeParameter,
            StringBuilder  str,
            uint  cch
        );

        [DllImport("CRYPT32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool CertAddCRLContextToStore(
                                  [In] IntPtr hCertStore, 
                                  [In] IntPtr pCrlContext, 
                                  [In] UInt32 dwAddDisposition,
                                  [Out] IntPtr ppStoreContext
                                );

        /// <summary>
        /// The size is passed by value even though it is marked In, Out. The returned context must
        /// be freed with CertFreeCRLContext.
        /// </summary>
        [DllImport("CRYPT32.DLL", SetLastError=true)]
        public static extern IntPtr CertCreateCRLContext(
                                  uint dwCertEncodingType,
                                  [In] Byte[] pbCrlEncoded, 
                                  [In, Out] uint cbCrlEncoded
                                );

        [DllImport("CRYPT32.DLL", SetLastError=true)]
        public static extern bool CertFreeCRLContext(IntPtr pCrlContext);

        /// <summary>
        /// Field order has to match the native blob: a 32-bit length followed by a data pointer.
        /// </summary>
        public struct CertNameBlob
        {
            public uint CbData;
            public IntPtr PbData;
        }


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CertExtension
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pszObjId;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL, which matches the native field.
            /// </summary>
            public bool fCritical;
            public CryptoapiBlob Value;

        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CryptAlgorithmIdentifier
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pszObjId;
            public CryptoapiBlob Parameters;
        }

        /// <summary>
        /// Mirrors the native CRL_CONTEXT. pCrlInfo points to a structure with the CrlInfo layout.
        /// </summary>
        public struct CrlContext
        {
            public int dwCertEncodingType;
            public IntPtr pbCrlEncoded;
            public int cbCrlEncoded;
            public IntPtr pCrlInfo;
            public IntPtr hCertStore;
        }

        /// <summary>
        /// Field order and sizes have to match the native CRL_INFO exactly for
        /// Marshal.PtrToStructure to read it.
        /// </summary>
        public struct CrlInfo
        {
            public int dwVersion;
            public CryptAlgorithmIdentifier SignatureAlgorithm;
            public CryptoapiBlob Issuer;
            public Filetime ThisUpdate;
            public Filetime NextUpdate;
            public int cCRLEntry;
            /// <summary>
            /// Points to cCRLEntry consecutive structures with the CrlEntry layout.
            /// </summary>
            public IntPtr rgCRLEntry;
            public int cExtension;
            public IntPtr rgExtension;
        }

        /// <summary>
        /// The two halves form a 64-bit count of 100-nanosecond ticks: (high &lt;&lt; 32) |
        /// (uint)low.
        /// </summary>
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



        public struct CrlEntry
        {
            public CryptoapiBlob SerialNumber;
            public Filetime RevocationDate;
            public int cExtension;
            public IntPtr rgExtension;
        }

    }
}
