// STAND-IN: the encoding-type constants of the CAdES/CryptoAPI interop class the code names as Cades.
namespace SelreRa.utils
{
    public static class Cades
    {
        public enum MsgEncodingType : uint { PKCS_7_ASN_ENCODING = 0x10000 }
        public enum CertEncodingType : uint { X509_ASN_ENCODING = 1 }
    }
}
