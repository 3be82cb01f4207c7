// STAND-IN: the CryptoAPI szOID_* names (wincrypt.h) that the request code uses.
namespace SelreRa.Securty
{
    public static class WellKnownOids
    {
        public static class Csr_Attr
        {
            public const string szOID_RSA_certExtensions = "1.2.840.113549.1.9.14";
        }

        public static class Csr_Extensions
        {
            public const string szOID_KEY_USAGE = "2.5.29.15";
            public const string szOID_SUBJECT_KEY_IDENTIFIER = "2.5.29.14";
        }
    }
}
