using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

using SelreRa.qualified;
using SelreRa.utils;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;

namespace SelreRa
{
    internal partial class OldSelreRaChecker
    {
        private const string Value = "value";
        private const string Chain = "chain";
        private const string CertificateStatus = "certificate_status";
        private const string Result = "result";
        private const string QualifiedStatus = "qualified_status";
        private readonly CheckConfig _conf = new CheckConfig();

        public OldSelreRaChecker()
        {
        }

        public OldSelreRaChecker(CheckConfig config)
        {
            _conf = config;
        }

        /// <summary>
        /// A null collection gives the base chain; the given certificates only help build the chain
        /// and are not trusted as roots.
        /// </summary>
        public X509Chain GetVerifyChain(X509Certificate2Collection extraCerts)
        {
            var chain = GetVerifyChain();
            if (extraCerts == null)
            {
                return chain;
            }
            foreach (X509Certificate2 cert in extraCerts)
            {
                chain.ChainPolicy.ExtraStore.Add(cert);
            }
            return chain;
        }

        public X509Chain GetVerifyChain()
        {
            Log.Info("Построение цепочки для проверки сертификата");
            // Revocation and verification settings come from the config, so a default CheckConfig
            // sets how strict every check is.
            return new X509Chain
            {
                ChainPolicy =
                {
                    RevocationFlag = _conf.RevocationFlag,
                    
                    RevocationMode  = _conf.RevocationMode,
                    VerificationFlags = _conf.VerificationFlags
                }
            };
        }

        internal static JObject GetJsonVerifyResult()
        {
            dynamic obj = new JObject();
            obj.result = 0;
            obj.errors = new JArray();
            return obj;
        }

        internal static JObject GetJsonError(string code, string message)
        {
            dynamic obj = new JObject();
            obj.error_code = code;
            obj.error_info = message;
            return obj;
        }
        internal static JObject GetJsonError(CheckError error)
        {
            dynamic obj = new JObject();
            obj.error_code = error.GetErrorCode();
            obj.error_info = error.ToString();
            return obj;
        }
        internal static JObject GetJsonError(string message)
        {
            return GetJsonError("-1", message);
        }
        /// <summary>
        /// Signatures are checked and listed from all signers, or from GOST signers only when
        /// verifyOnlyGost is set; when json holds no result object, as from GetJsonVerifyResult,
        /// a new one replaces its result.
        /// </summary>
        public JObject FullCheckSignature(SignerInfoCollection sInfos, int resultFormat, dynamic json, bool getCerts, SignedCms signedCms, bool verifyOnlyGost)
        {
            
            if (!(json.result is JObject))
            {
                json.result = new JObject();
            }
            json.result.signatures = new JArray();
            json.certificates = new JArray();
            
            // The GOST subset is always computed, even when all signers are checked, because its
            // size is reported as gost_signatures_number.
            var signerInfos = sInfos.Cast<SignerInfo>().Where(SelreRaUtils.IsGostSigner).ToList();
            foreach (var sInfo in verifyOnlyGost ? signerInfos : sInfos.Cast<SignerInfo>().ToList())
            {
                
                // Each signer adds one signature entry, so the signatures array can be shorter
                // than signatures_number when only GOST signers are checked.
                json.result.signatures.Add(FullCheckSignerInfo(sInfo, resultFormat));
                if (!getCerts)
                {
                    continue;
                }
                // Certificates are added in the same order as signatures, so index i in both
                // arrays refers to the same signer.
                json.certificates.Add(new JObject(new JProperty("certificate", Convert.ToBase64String(SelreRaParser.GetSignerInfoCert(sInfo).RawData))));
            }
            // This counts every signer in the message, not only those that were checked.
            json.result.signatures_number = sInfos.Count;
            json.result.gost_signatures_number = signerInfos.Count;
            json.result.verification_conditions = GetVerificationConditions();
            return json;
        }
    }
}
