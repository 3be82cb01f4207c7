using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DownloadPlugin.Abstract;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Загружает списки отзыва ключей УЦ: адреса каждого блока АдресаСписковОтзыва перебираются до первой
        /// успешной загрузки, данные CRL (ReadCrlData) записываются в root.CA.Crls.Crl. Незагруженный CRL попадает
        /// в предупреждения отчёта, обработка продолжается. Возвращает true, только если загрузка была прервана.
        /// </summary>
        private bool GetCrls(XmlNode caNode, dynamic root, string saveFolder)
        {
            var crls = new Dictionary<string, string>();
            var targetPath = Path.Combine(Path.GetTempPath(), "tempCertificates", saveFolder);
            Directory.CreateDirectory(targetPath);
            var keys = caNode.SelectNodes("ПрограммноАппаратныеКомплексы/ПрограммноАппаратныйКомплекс/КлючиУполномоченныхЛиц/Ключ");
            foreach (XmlNode keyNode in keys)
            {
                // A key without ИдентификаторКлюча stays null and shows as empty in the warning.
                var key = keyNode.SelectSingleNode("ИдентификаторКлюча")?.InnerText.Trim();
                foreach (XmlNode addresses in keyNode.SelectNodes("АдресаСписковОтзыва"))
                {
                    // Abort is checked before each address block. On abort the method returns at
                    // once and leaves root.CA.Crls unset.
                    if (_isAborted)
                        return true;
                    string error = null;
                    var loaded = false;
                    // Addresses in one block are tried in order and the first that loads ends the
                    // loop. When none loads, only the error of the last address reaches the
                    // warning.
                    foreach (XmlNode address in addresses.SelectNodes("Адрес"))
                    {
                        try
                        {
                            Log.InfoFormat("Загрузка CRL по адресу {0}", address.InnerText);
                            var buf = _dataLoader.DownloadData(address.InnerText.Trim());
                            loaded = ReadCrlData(key, saveFolder, buf, targetPath, crls, out error);
                        }
                        catch (Exception ex)
                        {
                            error = $"{address.InnerText}: {ex.Message}";
                            Log.Warn("Ошибка при загрузке CRL по адресу " + address.InnerText, ex);
                        }
                        if (loaded)
                            break;
                    }
                    if (loaded)
                    {
                        // The counter is shared, so it is incremented under a lock on
                        // _registryManager.
                        lock (_registryManager)
                            _registryManager.DownloadedCrlCount++;
                        continue;
                    }
                    var message = $"Не удалось загрузить CRL УЦ {saveFolder} с ключом {key}. {error}";
                    Log.Error(message);
                    _registryManager.AddWarning(message);
                    OnTextAppend(message);
                }
            }
            root.CA.Crls = new JObject();
            // This is set even when nothing loaded, giving an empty array. Each value in crls must
            // be JSON text, or JToken.Parse throws.
            root.CA.Crls.Crl = new JArray(crls.Values.Select(JToken.Parse));
            return _isAborted;
        }

        /// <summary>
        /// Имя папки из названия УЦ: буквы, цифры, '_', '.', пробелы - в '_', не длиннее 60 символов
        /// (как ScrtUtils.ConvertSaveFolder в SelreRa, где метод закрытый)
        /// </summary>
        private static string ConvertSaveFolder(string saveFolder)
        {
            if (string.IsNullOrWhiteSpace(saveFolder))
            {
                Log.Error("Строка со значением пути пустая!");
                // Null or blank input is returned unchanged, not converted.
                return saveFolder;
            }
            // Example: "УЦ «Тест»  ООО" becomes "УЦ Тест  ООО", then "УЦ_Тест_ООО". Uppercase Ё is
            // not in the class and is dropped.
            var inputStr = Regex.Replace(saveFolder, @"[^a-zA-Zа-яА-Я0-9_.\sё]+", string.Empty, RegexOptions.Compiled);
            inputStr = Regex.Replace(inputStr, @"[\s]+", "_");
            return inputStr.Substring(0, Math.Min(inputStr.Length, 60));
        }
    }
}
