using SelreRa.utils;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SelreRa
{
    partial class OldSelreRaChecker
    {
        /// <summary>
        /// The chain must already be built by the caller; this method only reads its status.
        /// </summary>
        public dynamic JsonCertStatusWithChain(X509Certificate2 cert, X509Chain chain)
        {
            Log.InfoFormat("Выполняется проверка сертификата {0}", cert.SubjectName.Name);
            dynamic jsonVerifyResult = GetJsonVerifyResult();
            SelreRaUtils.CheckCertExtendedKeyUsage(cert, _conf.ExtendedKeyUsages, jsonVerifyResult);
            SelreRaUtils.CheckCertPolicy(cert, _conf.Policies, jsonVerifyResult);

            // Any chain status entry marks the whole result as failed with -1, even when the usage
            // and policy checks above passed. An empty ChainStatus is the only success path here.
            if (chain.ChainStatus.Length > 0)
            {
                jsonVerifyResult.result = -1;
                foreach (var status in chain.ChainStatus)
                {
                    dynamic err = new JObject();
                    // error_code holds the X509ChainStatusFlags value, while the log below writes
                    // the same flag as an int.
                    err.error_code = status.Status;
                    err.error_info = new JValue(status.StatusInformation);
                    jsonVerifyResult.errors.Add(err);

                    Log.WarnFormat(
                        "Ошибка про проверке статуса сертификата. Код ошибки {0}. {1}",
                        (int) status.Status,
                        status.StatusInformation);
                }
            }
            else
            {
                Log.Info("Проверка статуса сертификата пройдена успешно");
            }
            return jsonVerifyResult;
        }
    }
}
