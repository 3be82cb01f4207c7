using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SelreRa.Models;
using SelreRa.Params;
using Newtonsoft.Json.Linq;

namespace SelreRa.CryptoApiProvider
{
    /// <summary>
    /// Every cryptographic operation is delegated to the cloud service through model objects that
    /// share one authenticated proxy.
    /// </summary>
    public class CloudCryptoApiProvider : CryptoApiProviderBase, ICryptoApiProvider, IDisposable
    {
        private readonly ICloudServiceProxy _cloudServiceProxy;
        private readonly X509Certificate2 _certificate;

        public CloudCryptoApiProvider(CryptoApiParams cryptoApiParams) : base(cryptoApiParams)
        {
            _cloudServiceProxy = new VipNetServiceProxy(cryptoApiParams.CloudSignServerUrl,
                cryptoApiParams.CloudSignServerLogin,
                cryptoApiParams.CloudSignServerPassword,
                cryptoApiParams.SetLoginPassword,
                cryptoApiParams.TspUrl,
                cryptoApiParams.TspHashAlgoritmOid);

            // Authentication must come before the certificate request, since GetCertificate goes
            // through the same proxy session.
            _cloudServiceProxy.Authenticate();

            string serialNumber = cryptoApiParams.DefaultCertificate;
            if (string.IsNullOrEmpty(serialNumber) && !string.IsNullOrEmpty(cryptoApiParams.SerialNumbers))
            {
                 // Only the first entry of the semicolon-separated list is used; an explicit
                 // DefaultCertificate always takes precedence. For example, " A1;B2 " yields "A1".
                 serialNumber = cryptoApiParams.SerialNumbers.Trim().Split(';').ToList().FirstOrDefault();
            }

            _certificate = _cloudServiceProxy.GetCertificate(serialNumber);

            // Installation depends on _certificate, so it has to run after the fetch; a null
            // certificate leaves the store untouched.
            InstallCertificate();
        }

        private void InstallCertificate()
        {
            if (_certificate == null)
            {
                return;
            }
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    // The lookup by serial number keeps repeated construction from adding the same
                    // certificate to the user's personal store twice.
                    var certs = store.Certificates.Find(X509FindType.FindBySerialNumber, _certificate.SerialNumber, false);
                    if (certs.Count > 0)
                    {
                        return;
                    }

                    store.Add(_certificate);
                }
                finally
                {
                    store.Close();
                }
            }
        }

        public void Dispose()
        {
        }
        
        public string GetCertSerialNumber()
        {
            return _certificate?.SerialNumber;
        }

        public string GetCertSubject()
        {
            return _certificate?.Subject;
        }

        public string GetActualPrivateKeyMessage()
        {
            // Returns an empty string, not null, when no certificate was obtained, so callers can
            // concatenate the result directly.
            return _certificate == null ? string.Empty : $"Период использования с {_certificate.NotBefore.ToString(DateFormat)} по {_certificate.NotAfter.ToString(DateFormat)}.";
        }
        
        public string GetCommonName()
        {
            return _certificate?.GetNameInfo(X509NameType.SimpleName, false);
        }

        public SelreRaResult CounterSign(string content, int contentType, string signature, int signatureType,
            string signatureNumber, bool searchFile, bool saveOnDisk, int signFormat, bool showWindowBefore,
            string contentTitle, string contentDescription, string contentExtension, string signComment,
            bool addResourceId, string signUsage)
        {
            // Countersigning is not available through the cloud service, so both entry points
            // always throw.
            throw new NotSupportedException("Облачный криптопровайдер не поддерживает добавление заверяющей ЭП");
        }

        public SelreRaResult MultipleCounterSign(string contents, bool searchFile, bool saveOnDisk,
            int signFormat, bool showWindowBefore, string signComment,
            bool addResourceId, string signUsage)
        {
            throw new NotSupportedException("Облачный криптопровайдер не поддерживает добавление заверяющей ЭП");
        }

        protected override string CalculateHash(byte[] rawContent, string hashAlgorithmOid, out string errMsg)
        {
            errMsg = null;
            try
            {
                return _cloudServiceProxy.CalculateHash(rawContent, hashAlgorithmOid);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                errMsg = e.Message;

                return null;
            }
        }

        protected override X509Certificate2 GetCurrentCertificate()
        {
            return _certificate;
        }

        protected override JObject GetCurrentCertificateData(bool chain, bool fullInfo)
        {
            // The chain and fullInfo flags are ignored; the cloud service always reports the
            // status of its current certificate.
            return _cloudServiceProxy.GetCurrentCertificateStatus();
        }

        protected override void SetEncryptCertificates(string[] b64Certs, EncryptModel model)
        {
            foreach (var cert in b64Certs)
            {
                // Each entry must be valid Base64 DER; a malformed entry throws and aborts the
                // whole receiver list.
                var certificate = new X509Certificate2(Convert.FromBase64String(cert));
                // The provider's own certificate is skipped here and appended once after the loop,
                // so it is always a receiver exactly once. A null own serial number excludes every
                // supplied certificate.
                if (_certificate.SerialNumber != null && !_certificate.SerialNumber.Equals(certificate.SerialNumber))
                {
                    model.AddReceiver(certificate);
                }
            }

            model.AddReceiver(_certificate);
        }

        protected override void SetEncryptCertificates(string[] b64Certs, SignEncryptModel model)
        {
            foreach (var cert in b64Certs)
            {
                var certificate = new X509Certificate2(Convert.FromBase64String(cert));
                // Same rule as the EncryptModel overload: others first, own certificate last and
                // only once.
                if (_certificate.SerialNumber != null && !_certificate.SerialNumber.Equals(certificate.SerialNumber))
                {
                    model.AddReceiver(certificate);
                }
            }

            model.AddReceiver(_certificate);
        }

        protected override EncryptModel CreateEncryptModel()
        {
            return new CloudEncryptModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override DecryptModel CreateDecryptModel()
        {
            return new CloudDecryptModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override SignModel CreateSignModel()
        {
            return new CloudSignModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override VerifyModel CreateVerifyModel()
        {
            return new CloudVerifyModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override VerifyXmlModel CreateVerifyXmlModel()
        {
            return new CloudVerifyXmlModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override SignXmlModel CreateSignXmlModel()
        {
            return new CloudSignXmlModel {CloudServiceProxy = _cloudServiceProxy};
        }

        protected override SignEncryptModel CreateSignEncryptModel()
        {
            return new CloudSignEncryptModel {CloudServiceProxy = _cloudServiceProxy};
        }
    }
}
