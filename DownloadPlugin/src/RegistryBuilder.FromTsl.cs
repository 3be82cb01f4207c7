using DownloadPlugin.Abstract;
using DownloadPlugin.Properties;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Returns null on every failure path (fetch, parse, abort), so callers must treat null as
        /// "no registry built"; errors are logged and shown as a tray notification instead of
        /// thrown.
        /// </summary>
        public JObject CreateRegistryFromTslXml(string tslXmlPath)
        {
            Log.Info("Выполняется созданиее реестра на основе существующего списка аккредитованных УЦ");
            // CheckPaths takes the path by ref and may rewrite it; a true result means the path
            // from the registry manager is used instead of the one passed in.
            if (CheckPaths(ref tslXmlPath))
            {
                tslXmlPath = _registryManager.GetDownloadedFilePath();
                // If the file is still absent after the manager supplies its path, the list could
                // not be obtained, so nothing is read.
                if (!File.Exists(tslXmlPath))
                {
                    Log.Error("Ошибка загрузки реестра TSL, сертификатов, CRL. Не удалось загрузить файл реестра аккредитованных УЦ Минкомсвязи (TSL). Проверьте доступ к сети \"Интернет\", проверьте лог приложения.");
                    _registryManager.VisualDelegate.OnShowBaloonTip(_registryManager.Title,
                        "Ошибка загрузки реестра TSL, сертификатов, CRL. Не удалось загрузить файл реестра аккредитованных УЦ Минкомсвязи (TSL). Проверьте доступ к сети \"Интернет\", проверьте лог приложения.",
                        ToolTipIcon.Error, 0);
                    return null;
                }
            }

            // Считываем загруженный файл реестра в виде XML
            XmlDocument xmlTslFileData = new XmlDocument();
            try
            {
                // Any read or XML parse error ends the build with null rather than continuing with
                // an empty document.
                xmlTslFileData.Load(tslXmlPath);
                Log.Info("Список аккредитованных УЦ успешно считан");
            }
            catch (Exception e)
            {
                string str = string.Format(
                        "Ошибка загрузки реестра TSL, сертификатов, CRL. Произошла ошибка при чтении файла реестра аккредитованных УЦ Минкомсвязи (TSL) {0}. Проверьте лог приложения.",
                        tslXmlPath);
                Log.Error(str, e);
                _registryManager.VisualDelegate.OnShowBaloonTip(_registryManager.Title,
                    str, ToolTipIcon.Error, 0);
                return null;
            }

            // Выбираем всех УЦ в файле реестра
            XmlNodeList caNodes = xmlTslFileData.SelectNodes("АккредитованныеУдостоверяющиеЦентры/УдостоверяющийЦентр");

            if (caNodes == null)
            {
                return null;
            }

            // The TSL JSON is built before the parallel loop because every worker adds its results
            // into this shared object.
            dynamic tslData = BuildTslJson(xmlTslFileData);

            GetCounts(xmlTslFileData);

            // The download counters are reset on each call so progress reflects only this run.
            _registryManager.DownloadedCrlCount = 0;
            _registryManager.DownloadedCertificateCount = 0;
            _registryManager.IgneoredCaCount = 0;

            var caCountString = string.Format("Всего УЦ будет обработано: {0}", _registryManager.AllCaCount);
            Log.Info(caCountString);
            var certsCountString = string.Format("Всего сертификатов будет загружено: {0}", _registryManager.AllCertificatesCount);
            Log.Info(certsCountString);
            var crlsCountString = string.Format("Всего CRL будет загружено: {0}", _registryManager.AllCrlsCount);
            Log.Info(crlsCountString);
            OnTextAppend(caCountString);
            OnTextAppend(certsCountString);
            OnTextAppend(crlsCountString);
            OnCountSet(_registryManager.AllCaCount);

            // Parallelism is capped at the processor count; workers run concurrently, so anything
            // GetCertificatesAndCrls writes to must tolerate concurrent access.
            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            Parallel.ForEach(caNodes.Cast<XmlNode>(), options, (caNode, loopState) =>
            {
                GetCertificatesAndCrls(caNode, tslData);
            });

            // An abort during the loop discards the partial results and returns null.
            if (_isAborted)
            {
                Log.Warn("Загрузка была прервана.");
                return null;
            }

            // Extra certificates and CRLs from settings are kept under a separate CustomRegistry
            // node, apart from the TSL data.
            dynamic customRegistry = new JObject();
            customRegistry.CustomRegistry = new JObject();

            string addCertsString = "Производится обработка дополнительных сертификатов.";
            Log.Info(addCertsString);
            OnTextAppend(addCertsString);
            customRegistry.CustomRegistry.Certificates = GetAdditionalCaCertificatesOrCrls(Settings.Default.fileCertUrls, DataType.AdditionalCaCertificates);
            

            string addCrlsString = "Производится обработка дополнительных CRL.";
            Log.Info(addCrlsString);
            OnTextAppend(addCrlsString);
            customRegistry.CustomRegistry.Crls = GetAdditionalCaCertificatesOrCrls(Settings.Default.fileCrlUrls, DataType.AdditionalCaCrls);
            
            var registryJson = BuildRegistryJson(tslData, customRegistry);

            return registryJson;
        }
    }
}
