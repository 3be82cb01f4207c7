using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;

namespace SelreRa
{
    /// <summary>
    /// Атрибут revocation-values (CAdES-X Long, RFC 5126): списки отзыва [0] и ответы OCSP [1]; отсутствующая часть - null.
    /// </summary>
    public class RevocationValuesSelreRa
    {
        private CertificateList[] _crlVals;
        private BasicOcspResponse[] _ocspVals;

        public static RevocationValuesSelreRa GetInstance(object obj)
        {
            // null and already-parsed instances are returned unchanged.
            if (obj == null || obj is RevocationValuesSelreRa)
                return (RevocationValuesSelreRa)obj;
            var result = new RevocationValuesSelreRa();
            // Every element must be a tagged object; anything else fails the foreach cast with
            // InvalidCastException.
            foreach (Asn1TaggedObject tagged in Asn1Sequence.GetInstance(obj))
            {
                var values = Asn1Sequence.GetInstance(tagged.GetObject()).Cast<Asn1Encodable>();
                // Tags other than 0 and 1 are skipped, and a repeated tag replaces the earlier
                // array.
                if (tagged.TagNo == 0)
                    result._crlVals = values.Select(CertificateList.GetInstance).ToArray();
                else if (tagged.TagNo == 1)
                    result._ocspVals = values.Select(BasicOcspResponse.GetInstance).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Null when the [0] part was absent; the same holds for [1] below.
        /// </summary>
        public CertificateList[] GetCrlVals() => _crlVals;

        public BasicOcspResponse[] GetOcspVals() => _ocspVals;
    }
}
