namespace SelreRa {
    using Newtonsoft.Json.Linq;
    using Org.BouncyCastle.Security;
    using System.Collections.Generic;
    using System.Linq;
    using Org.BouncyCastle.X509;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using log4net;

    public partial class SelreRaChecker{
        /// <summary>
        /// Default settings apply when the parameterless constructor is used; the other constructor
        /// replaces them, so a null config fails only when a chain is built.
        /// </summary>
        private readonly CheckConfig _conf = new CheckConfig();

        public SelreRaChecker(){
        }
        public SelreRaChecker(CheckConfig config){
            _conf = config;
        }

        private const string Chain = "chain";
        private const string CertificateStatus = "certificate_status";
        private const string Result = "result";
        private const string QualifiedStatus = "qualified_status";
        private const string Certificate = "certificate";
        private const string Value = "value";

        /// <summary>
        ///     Построить цепочку сертификата, чтобы использовать ее как начало цепочки сертификатов для проверки (возможно добавить
        ///     в цепочку дополнительные сертификаты, чтобы потом построить из них цепочку сертификатов)
        /// </summary>
        public X509Chain GetVerifyChain(X509Certificate2Collection extraCerts){
            var chain = GetVerifyChain();
            // A null collection is allowed and yields a chain with no extra certificates.
            if (extraCerts == null)
                return chain;
            // Each extra certificate goes only into ExtraStore, which supplies candidate
            // intermediates for building but does not make them trusted roots.
            var enumerator = extraCerts.GetEnumerator();
            while (enumerator.MoveNext()){
                X509Certificate2 extraCert = enumerator.Current;
                chain.ChainPolicy.ExtraStore.Add(extraCert);
            }
            return chain;
        }
        /// <summary>
        ///     Построить цепочку для заполнения дополнительными сертификатами из подписи
        /// </summary>
        public X509Chain GetVerifyChain() {
            Log.Info("Построение цепочки для проверки сертификата");
            // Revocation and verification rules come from the config on every call, so each chain
            // reflects the current settings.
            var chain = new X509Chain {
                ChainPolicy = {
                    RevocationFlag = _conf.RevocationFlag,
                    RevocationMode = _conf.RevocationMode,
                    VerificationFlags = _conf.VerificationFlags
                }
            };
            return chain;
        }

        public X509Chain GetVerifyChainBc(List<Org.BouncyCastle.X509.X509Certificate> extraCertificatesBc){
            Log.Info("Построение цепочки для проверки сертификата");
            var chain = new X509Chain{
                ChainPolicy ={
                    RevocationFlag = _conf.RevocationFlag,
                    RevocationMode = _conf.RevocationMode,
                    VerificationFlags = _conf.VerificationFlags
                }
            };
            // BouncyCastle certificates are converted to X509Certificate2 because X509Chain
            // accepts only .NET certificates; a null list throws here.
            X509Certificate2[] certificates = extraCertificatesBc.Select(certificate => new X509Certificate2(DotNetUtilities.ToX509Certificate(certificate))).ToArray();
            chain.ChainPolicy.ExtraStore.AddRange(certificates);
            return chain;
        }

        internal static JObject GetJsonVerifyResult(){
            dynamic jObject = new JObject();
            // A result of 0 and an empty errors array form the starting state that callers fill
            // in.
            jObject.result = 0;
            jObject.errors = new JArray();
            return jObject;
        }

        internal static JObject GetJsonError(string code, string message){
            dynamic jObject = new JObject();
            jObject.error_code = code;
            jObject.error_info = message;
            return jObject;
        }
        internal static JObject GetJsonError(qualified.CheckError error) {
            dynamic jObject = new JObject();
            jObject.error_code = error.GetErrorCode();
            // The bare error text is used when no description exists, so the message is never an
            // empty prefix like "Проверка X: ".
            jObject.error_info = string.IsNullOrWhiteSpace(error.Description)
                ? error.ToString()
                : "Проверка " + error.GetErrorType() + ": " + error.Description;
            return jObject;
        }
        internal static JObject GetJsonError(string message){
            // "-1" marks errors that carry no specific code.
            return GetJsonError("-1", message);
        }
    }
}
