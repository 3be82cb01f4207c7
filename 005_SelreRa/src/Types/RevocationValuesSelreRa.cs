using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;

namespace SelreRa
{
    /// <summary>Атрибут revocation-values (CAdES-X Long): списки отзыва и ответы OCSP.</summary>
    public class RevocationValuesSelreRa
    {
        private readonly RevocationValues _values;

        private RevocationValuesSelreRa(RevocationValues values)
        {
            _values = values;
        }

        public static RevocationValuesSelreRa GetInstance(object obj)
        {
            return obj == null ? null : new RevocationValuesSelreRa(RevocationValues.GetInstance(obj));
        }

        public CertificateList[] GetCrlVals() => _values.GetCrlVals();

        public BasicOcspResponse[] GetOcspVals() => _values.GetOcspVals();
    }
}
