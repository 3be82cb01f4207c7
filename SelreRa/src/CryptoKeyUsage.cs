using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace SelreRa
{
    /// <summary>
    /// Wraps a key usage extension and reports each flag as 1 or 0 instead of bool, plus a readable
    /// list of enabled usages.
    /// </summary>
    class CryptoKeyUsage
    {
        private readonly X509KeyUsageExtension _ext;
        public CryptoKeyUsage(X509KeyUsageExtension usage)
        {
            _ext = usage;
        }

        public int IsCritical()
        {
            return _ext.Critical ? 1 : 0;
        }

        public int IsCrlSignEnabled()
        {
            // A flag counts as enabled if its bit is set in KeyUsages, whatever other bits are
            // present.
            return (_ext.KeyUsages & X509KeyUsageFlags.CrlSign) != 0x00 ? 1 : 0;
        }

        public int IsDataEnciphermentEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.DataEncipherment) != 0x00 ? 1 : 0;
        }

        public int IsDecipherOnlyEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.DecipherOnly) != 0x00 ? 1 : 0;
        }

        public int IsDigitalSignatureEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0x00 ? 1 : 0;
        }

        public int IsEncipherOnlyEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.EncipherOnly) != 0x00 ? 1 : 0;
        }

        public int IsKeyAgreementEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.KeyAgreement) != 0x00 ? 1 : 0;
        }

        public int IsKeyCertSignEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.KeyCertSign) != 0x00 ? 1 : 0;
        }

        public int IsKeyEnciphermentEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.KeyEncipherment) != 0x00 ? 1 : 0;
        }

        public int IsNonRepudiationEnabled()
        {
            return (_ext.KeyUsages & X509KeyUsageFlags.NonRepudiation) != 0x00 ? 1 : 0;
        }

        public override string ToString()
        {
            // Names are appended in a fixed order, each followed by ", ", regardless of the bit
            // order in the certificate.
            StringBuilder result = new StringBuilder();

            if (IsCrlSignEnabled() == 1)
                result.Append("Подписание списка отзыва (CRL), ");
            if (IsDataEnciphermentEnabled() == 1)
                result.Append("Шифрование данных, ");
            if (IsDecipherOnlyEnabled() == 1)
                result.Append("Только расшифрование, ");
            if (IsDigitalSignatureEnabled() == 1)
                result.Append("Цифровая ЭП, ");
            if (IsEncipherOnlyEnabled() == 1)
                result.Append("Только шифрование, ");
            if (IsKeyAgreementEnabled() == 1)
                result.Append("Согласование ключей, ");
            if (IsKeyCertSignEnabled() == 1)
                result.Append("Формирование ЭП сертификатов, ");
            if (IsKeyEnciphermentEnabled() == 1)
                result.Append("Шифрование ключей, ");
            if (IsNonRepudiationEnabled() == 1)
                result.Append("Неотрекаемость, ");

            // The last two characters, the trailing ", ", are cut. For DigitalSignature and
            // NonRepudiation the result is "Цифровая ЭП, Неотрекаемость". With no flags the empty
            // string comes back unchanged.
            return !string.IsNullOrEmpty(result.ToString()) ? result.ToString().Substring(0, result.Length - 2) : result.ToString();
        }
    }
}
