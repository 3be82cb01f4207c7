using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace SelreRa.Models
{
    /// <summary>
    /// Shows one recipient. Source is either a certificate, used for encryption, or an issuer and
    /// serial pair read from a message.
    /// </summary>
    public class ReceiverModel
    {
        public ReceiverModel(X509Certificate2 certificate)
        {
            Source = certificate;
            SerialNumber = certificate.SerialNumber;
            IssuerName = certificate.IssuerName.Name;
            SubjectName = certificate.SubjectName.Name;
        }

        /// <summary>
        /// This form has no subject, so SubjectName stays null.
        /// </summary>
        public ReceiverModel(X509IssuerSerial issuerSerial)
        {
            Source = issuerSerial;
            SerialNumber = issuerSerial.SerialNumber;
            IssuerName = issuerSerial.IssuerName;
        }

        public object Source { get; }
        public string SerialNumber { get; }
        public string IssuerName { get; }
        public string SubjectName { get; }
    }
}
