using SelreRa.utils;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography.X509Certificates;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Returns an empty array, never null, when no chain can be obtained or the chain has no
        /// elements; callers only need to check the count.
        /// </summary>
        public JArray GetChainJson(X509Certificate2 cert, bool isFull, bool readCrl)
        {
            JArray jarr = new JArray();
            var toStore = new X509Certificate2Collection { cert };
            X509Chain verifyChain = null;
            try
            {
                verifyChain = GetVerifyChain(toStore);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // GetVerifyChain failures are logged and swallowed, so a null chain here ends
            // processing with the empty array.
            if (verifyChain == null)
                return jarr;
            var builded = verifyChain.Build(cert);
            if (!builded)
            {
                Log.Warn(
                    "****При построении цепочки сертификатов произоша ошибка. Будет предпринята попытка скачать и установить недостающие сертификаты.****");
                Log.Info("При построении цепочки были получены следующие ошибки:");

                // A failed build is retried once, and only when UpdateCert reports that the store
                // changed; a second Build call on the same chain picks up the newly installed
                // certificates.
                if (cert.UpdateCert())
                {
                    Log.Info("Хранилище сертификатов было обновлено, необходимо перестроить цепочку.");
                    builded = verifyChain.Build(cert);
                    Log.InfoFormat("Результ перестроения цепочки : {0}", builded);
                }
                else
                {
                    Log.Error("Невозможно получить недостающие сертификаты из LDAP.");
                }

                if (!builded)
                {
                    foreach (var x509ChainStatus in verifyChain.ChainStatus)
                    {
                        Log.Info(x509ChainStatus.StatusInformation);
                    }
                }
            }
            // An unbuilt chain may still carry partial elements, which are reported anyway.
            if (verifyChain.ChainElements == null || verifyChain.ChainElements.Count <= 0)
                return jarr;
            if (readCrl)
            {
                try
                {
                    // If CRL reading throws, the result stays the empty array rather than falling
                    // back to certificate-only data.
                    jarr = ReadCrlAndCertData(verifyChain, isFull);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            else
            {
                var elems = verifyChain.ChainElements.GetEnumerator();
                while (elems.MoveNext())
                {
                    var certEl = elems.Current;
                    jarr.Add(GetCertJson(certEl.Certificate, isFull, null));
                }
            }

            return jarr;
        }
    }
}
