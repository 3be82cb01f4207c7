using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CrPluginAPI;
using DownloadPlugin.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        private JObject BuildRegistryJson(dynamic tslJson, dynamic hCaJson)
        {
            // объект для финального сохранения
            dynamic registryJson = new Newtonsoft.Json.Linq.JObject();

            // создаем корневой элемент
            registryJson[RootElement] = new JObject();

            // Both fields start empty so that the registry always has them, even when the
            // configuration is missing or any step in the try block fails.
            registryJson[RootElement]["CheckConfigVersion"] = "";
            registryJson[RootElement]["CheckConfigUrl"] = "";
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.fileCheckConfig) ||
                !File.Exists(Properties.Settings.Default.fileCheckConfig))
            {
                var message = "Путь к файлу с конфигурацией проверки имени квалифицированного сертификата не указан, либо не существует";
                Log.Warn(message);
                _registryManager.AddWarning(message);
            }
            else
            {
                // The check configuration is copied into the shared temporary folder and then
                // loaded and signed there, so the source file given in settings is never modified.
                var destFile = Path.Combine(Path.GetTempPath(), "tempCertificates", "CheckConfig.xml");
                try
                {
                    // File.Copy without overwrite throws if CheckConfig.xml is already in the
                    // temporary folder. The catch below then records a warning, leaves both fields
                    // empty and deletes the temporary file.
                    File.Copy(Properties.Settings.Default.fileCheckConfig, destFile);
                    var checkConfig = new XmlDocument();
                    checkConfig.Load(destFile);

                    // SelectSingleNode with a bare name only matches a root element named
                    // CheckConfig. Any other root element fails here, before signing.
                    var rootNode = checkConfig.SelectSingleNode("CheckConfig");
                    if (rootNode == null)
                    {
                        throw new Exception($"В файле с конфигурацией проверки имени квалифицированного сертификата не найден элемент {"CheckConfig"}");
                    }
                    // Signing runs before the version is read, so a file that cannot be signed
                    // never reaches the registry with a version or address.
                    SignCheckConfig(destFile, checkConfig, rootNode);
                   
                    registryJson[RootElement]["CheckConfigVersion"] = GetCheckConfigVersion(rootNode);
                    // The address is the base address from the registry manager followed by the
                    // fixed file name, so it must match the name of the copied file.
                    registryJson[RootElement]["CheckConfigUrl"] = _registryManager.GetBaseUrl() + "CheckConfig.xml";
                }
                catch (Exception ex)
                {
                    var message =  "Ошибка при копировании файла с конфигурацией проверки имени квалифицированного сертификата.";
                    Log.Error($"{message} Исходный файл: {Properties.Settings.Default.fileCheckConfig}, временный файл: {destFile}", ex);
                    _registryManager.AddWarning(message);
                    // Deleting the temporary file is best effort. A failure here is ignored so
                    // that the original error stays the one that is logged.
                    try
                    {
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            // создаем корневой элемент реестра TSL
            registryJson[RootElement][TslElement] = tslJson[TslElement];

            // Both input objects are indexed directly. A missing TslElement or CustomRegistry key
            // gives a null value, not an exception.
            registryJson[RootElement]["CustomRegistry"] = hCaJson["CustomRegistry"];

            return registryJson;
        }

        private string GetCheckConfigVersion(XmlNode rootNode)
        {
            var node = rootNode.SelectSingleNode("Version");
            // A missing Version element throws, which sends the caller into its catch block and
            // leaves the configuration fields empty.
            return node != null ? node.InnerText : throw new Exception("В файле с конфигурацией проверки имени квалифицированного сертификата отсутствует элемент Version");
        }

        private void SignCheckConfig(string filepath, XmlDocument checkConfig, XmlNode rootNode)
        {
            var isMessageSent = 1 == 1;

            var code = _registryManager.SignFile(filepath, isMessageSent);

            // A null result counts as a failed signature, the same as any status other than
            // Success.
            if (code == null || code.Success != CrPluginConst.SUCCESS)
            {
                throw new Exception("Ошибка при подписании файла с конфигурацией проверки имени квалифицированного сертификата");
            }


        }

        /// <summary>
        /// Returns true only when no path was given and no earlier TSL file exists, meaning a
        /// download is needed. A path that is already set is kept, and the method returns false.
        /// </summary>
        private bool CheckPaths(ref string tslXmlPath)
        {
            if (!string.IsNullOrWhiteSpace(tslXmlPath)) return false;
            // чтобы при каждом запуске плагина реестр не подгружался
            var path = Path.Combine(Properties.Settings.Default.targetUploadPath, "TSLExt.1.0.xml");
            if (!File.Exists(path))
            {
                _registryManager.VisualDelegate.OnShowBaloonTip(_registryManager.Title, "Предупреждение: Не найден ранее загруженный файл реестра аккредитованных УЦ Минкомсвязи (TSL), будет произведена его загрузка.", ToolTipIcon.Warning,
               0);
                Log.Warn("Предупреждение: Не найден ранее загруженный файл реестра аккредитованных УЦ Минкомсвязи (TSL), будет произведена его загрузка.");
                _registryManager.AddWarning( "Предупреждение: Не найден ранее загруженный файл реестра аккредитованных УЦ Минкомсвязи (TSL), будет произведена его загрузка.");
                OnTextAppend("Предупреждение: Не найден ранее загруженный файл реестра аккредитованных УЦ Минкомсвязи (TSL), будет произведена его загрузка.");
                return true;
            }
            // Reusing the earlier uploaded file means the registry is not downloaded again on
            // every plugin run.
            tslXmlPath = path;
            return false;
        }

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof(DownloadPlugin));
        private void GetCounts(XmlDocument doc)
        {
            var hCaXml = doc.SelectSingleNode("АккредитованныеУдостоверяющиеЦентры");
            // The list is reset before each count. If the setting is empty or cannot be read, it
            // stays null and every authority is counted.
            _registryManager.IgnoredList = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.CARegistryNumbers))
                {
                    // Registry numbers are separated by semicolons. Empty entries from a trailing
                    // semicolon stay in the list.
                    _registryManager.IgnoredList = Properties.Settings.Default.CARegistryNumbers.Split(';').ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Ошибка при начитке списка игнорируемых УЦ.", ex);
            }

            // When the root element is missing, the counts keep their previous values. Only the
            // list is refreshed.
            if (hCaXml == null) return;
          

            try
            {
                // When the list is present, authorities whose registry number is in it are skipped.
                // An authority without a registry number is always counted.
                var countedCas = hCaXml
                    .SelectNodes("УдостоверяющийЦентр")
                    .Cast<XmlNode>()
                    .Where(element =>
                    {
                        if (_registryManager.IgnoredList == null)
                        {
                            return true;
                        }
                        var caRegistryNumber = element.SelectSingleNode("РеестровыйНомер");
                        return caRegistryNumber == null || !_registryManager.IgnoredList.Contains(caRegistryNumber.InnerText);
                    })
                    .ToList();
                // The descendant axis counts certificate data at any depth under each authority,
                // not only direct children.
                const string descendantCertData = "descendant::ДанныеСертификата";
                _registryManager.AllCertificatesCount = countedCas.Sum(item => item.SelectNodes(descendantCertData).Count);
                const string descendantCrlAdresses = "descendant::АдресаСписковОтзыва";
                _registryManager.AllCrlsCount = countedCas.Sum(item => item.SelectNodes(descendantCrlAdresses).Count);
                _registryManager.AllCaCount = countedCas.Count;
            }
            catch (Exception ex)
            {
                Log.Error($"Ошибка при чтении полей {"TSLExt.1.0.xml"}.", ex);
            }
        }

        #region Реализация события изменения ТСПП

        /// <summary>
        ///     Реализация события отображения сообщения
        /// </summary>
        /// <param name="text"></param>
        protected virtual void OnTextAppend(string text)
        {
            TextAppend?.Invoke(text);
        }

        /// <summary>
        ///     Реализация события обновления прогресса
        /// </summary>
        protected virtual void OnProgressAppend()
        {
            ProgressAppend?.Invoke();
        }

        /// <summary>
        ///     Реализация события обновления общего количества серийных номеров сертификатов для обработки
        /// </summary>
        /// <param name="count">Количество серийников</param>
        protected virtual void OnCountSet(int count)
        {
            CountSet?.Invoke(count);
        }

        #endregion
    }
}
