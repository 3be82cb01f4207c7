using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SelreRa.utils.SelreRaUtils;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Returns the JSON result for the certificate. Key-usage and policy checks run first and
        /// write into the same result, so the chain check only adds to what they recorded.
        /// </summary>
        public object JsonCertStatusWithChain(X509Certificate2 cert, X509Chain chain)
        {
            // verifying certificate
            Log.InfoFormat("Выполняется проверка сертификата {0}", cert.SubjectName.Name);

            dynamic result = GetJsonVerifyResult();

            // Extended Key Usage
            CheckCertExtendedKeyUsage(cert, _conf.ExtendedKeyUsages, result);

            // Certificate Policies
            CheckCertPolicy(cert, _conf.Policies, result);

            // check status chain
            if (chain.ChainStatus.Length > 0)
            {
                // Any chain status entry, even one, marks the whole result as failed; an empty
                // ChainStatus leaves the result value as the earlier checks set it.
                result.result = -1;
                foreach (var chainStatus in chain.ChainStatus)
                {
                    dynamic error = new JObject();
                    // Assigned without a cast, unlike the log call below, which writes it as an
                    // int.
                    error.error_code = chainStatus.Status;
                    error.error_info = new JValue(chainStatus.StatusInformation);
                    result.errors.Add(error);
                    Log.WarnFormat("Ошибка про проверке статуса сертификата. Код ошибки {0}. {1}",
                        (int)chainStatus.Status, chainStatus.StatusInformation);
                }
            }
            else
            {
                Log.Info("Проверка статуса сертификата пройдена успешно");
            }

            return result;
        }
    }
}
