using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using DownloadPlugin.Abstract;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation
{
    /// <summary>
    /// Реализация построителя реестра
    /// </summary>
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Reads a list of download addresses, one per line, and fetches each one. Returns the
        /// "Certificates" node for certificate mode or the "Crls" node for CRL mode. Returns null
        /// when the path is empty, the file is missing or the file has no lines. Any other data
        /// type throws before the file is touched.
        /// </summary>
        private object GetAdditionalCaCertificatesOrCrls(string filePath, DataType dataType)
        {
            string infoType;

            switch (dataType)
            {
                case DataType.AdditionalCaCertificates:
                    infoType = "дополнительных сертификатах";
                    break;

                case DataType.AdditionalCaCrls:
                    infoType = "дополнительных CRL";
                    break;

                default:
                    Log.Error("При обработке дополнительных УЦ и сертификатов не был явно указан тип для получения списка адресов загрузки.");
                    throw new ArgumentOutOfRangeException("dataType", dataType, string.Format(@"Передан некорректный тип данных: {0}. Ожидалось {1} или {2}", dataType, DataType.AdditionalCaCertificates, DataType.AdditionalCaCrls));
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                Log.Warn("Предупреждение: Путь до файла, содержащего информацию о " + infoType + ", не задан.");
                return null;
            }

            if (!File.Exists(filePath))
            {
                string warningMessage = string.Format(@"Предупреждение: Не найден файл {0}, содержащий информацию о {1}. Проверьте настройки плагина загрузки.",
                    filePath, infoType);

                Log.Warn(warningMessage);

                _registryManager.VisualDelegate.OnShowBaloonTip(_registryManager.Title, warningMessage, ToolTipIcon.Warning);

                return null;
            }

            // Every line counts as an address, blank lines included, so the totals and progress
            // count include them. A blank line then fails its download individually.
            List<String> certificates = File.ReadAllLines(filePath).ToList();

            if (!certificates.Any())
            {
                string warningMessage = @"Предупреждение: Файл, содержащий информацию о " + infoType +
                                        @", не содержит ссылок для их загрузки, либо ссылки недоступны / недействительны.";

                _registryManager.VisualDelegate.OnShowBaloonTip(_registryManager.Title, warningMessage, ToolTipIcon.Warning);
                _registryManager.AddWarning(warningMessage);
                return null;
            }

            string message = "";

            switch (dataType)
            {
                case DataType.AdditionalCaCertificates:
                    message = string.Format("Загрузка дополнительных сертификатов. Всего доступно адресов для скачивания {0}", certificates.Count);
                    Log.Info(message);

                    // These totals are set before any download so that the downloaded counts can
                    // be compared against them later.
                    _registryManager.AllAdditionlaCertificates = certificates.Count;
                    break;

                case DataType.AdditionalCaCrls:
                    message = string.Format("Загрузка дополнительных crl. Всего доступно адресов для скачивания {0}", certificates.Count);
                    Log.Info(message);

                    _registryManager.AllAdditionalCrls = certificates.Count;
                    break;
            }

            OnTextAppend(message);
            OnCountSet(certificates.Count);

            // Both data types share this folder, and the CRL reader writes into it as well.
            string certPath = Path.Combine(Path.GetTempPath(), "tempCertificates",
                "Дополнительные УЦ");

            if (!Directory.Exists(Path.Combine(certPath)))
                Directory.CreateDirectory(Path.Combine(certPath));

            // Both sections are always built, but only the one matching dataType is returned.
            dynamic jObj = new JObject();
            jObj.Certificates = new JObject();
            jObj.Certificates.Certificate = new JArray();
            jObj.Crls = new JObject();
            jObj.Crls.Crl = new JArray();

            // Keyed by server so that the JSON from ReadCrlData is collected once per key. The
            // entries are added to the Crls array only after the loop finishes.
            Dictionary<string, string> loadCrlServers = new Dictionary<string, string>();
            
            foreach (string certUrl in certificates)
            {
                try
                {
                    switch (dataType)
                    {
                        case DataType.AdditionalCaCertificates:
                            Log.Info(string.Format("Производится скачивание дополнительного сертификата по адресу {0} .", certUrl));
                            break;

                        case DataType.AdditionalCaCrls:
                            Log.Info(string.Format("Производится скачивание дополнительного CRL по адресу {0} .", certUrl));
                            break;

                        default:
                            Log.Info(string.Format("Производится скачивание дополнительного сертификата/CRL по адресу {0} .", certUrl));
                            break;
                    }

                    byte[] dataBytes = _dataLoader.DownloadData(certUrl);
                    
                    // Only a null result is treated as a failed download. An empty array goes on
                    // to parsing, throws, and is handled by the outer catch.
                    if (dataBytes == null)
                    {
                        string errorMessage;
                        switch (dataType)
                        {
                            case DataType.AdditionalCaCertificates:
                                errorMessage = string.Format("При скачивании сертификата по адресу {0} был получен пустой массив байт", certUrl);
                                break;

                            case DataType.AdditionalCaCrls:
                                errorMessage = string.Format("При скачивании CRL по адресу {0} был получен пустой массив байт", certUrl);
                                break;

                            default:
                                errorMessage = string.Format("Ошибка при загрузке данных по адресу {0} .", certUrl);
                                break;
                        }

                        Log.Error(errorMessage);
                        _registryManager.AddWarning(errorMessage);
                        continue;
                    }

                    switch (dataType)
                    {
                        case DataType.AdditionalCaCertificates:

                            X509Certificate2 cert = new X509Certificate2(dataBytes);

                            dynamic certObj = new JObject();

                            // Сформируем данные о сертификате в формате JSON

                            certObj.Subject = cert.SubjectName.Name;
                            // The hash is computed over the Base64 text of the raw bytes, not over
                            // the bytes themselves.
                            certObj.GostThumbprint = _registryManager.CalcHash(Convert.ToBase64String(dataBytes));
                            certObj.Thumbprint = cert.Thumbprint;
                            certObj.SerialNumber = cert.SerialNumber;
                            certObj.NotBefore = cert.NotBefore.ToUniversalTime().ToString(DateTimeFormat);
                            certObj.NotAfter = cert.NotAfter.ToUniversalTime().ToString(DateTimeFormat);
                            // The URL and the file name both use the serial number, so two
                            // certificates with the same serial overwrite one file while both
                            // appear in the JSON.
                            certObj.Url = _registryManager.GetBaseUrl() + "Дополнительные УЦ" + "/" + cert.SerialNumber + ".cer";

                            string fullPath = Path.Combine(Path.GetTempPath(), "tempCertificates", "Дополнительные УЦ", cert.SerialNumber + ".cer");

                            // A failed write is only logged. The certificate is still added to the
                            // JSON and counted, and signing may then run on a file that does not
                            // exist.
                            try
                            {
                                System.IO.File.WriteAllBytes(fullPath, dataBytes);
                                Log.Info((string.Format(@"Дополнительный сертификат успешно загружен. Расположение: {0}.", fullPath)));
                            }
                            catch (Exception e)
                            {
                                Log.Error(@"Ошибка при сохранении сертификата на диск.", e);
                            }

                            // The self-signed check is an ordinal comparison of subject and issuer
                            // names. No signature is checked, so names that differ only in case or
                            // spacing count as different.
                            bool isSelfsigned = string.CompareOrdinal(cert.SubjectName.Name, cert.IssuerName.Name) == 0;

                            if (isSelfsigned)
                            {
                                Log.InfoFormat(
                                    "Сертификат с серийным номером {0} определён как самоподписанный. Выполняется формирование ЭП для самоподписаного сертификата.",
                                    certObj.SerialNumber);

                                // The property is added only for self-signed certificates, so
                                // other entries have no Selfsigned field at all. Inside this
                                // branch the value is always 1.
                                certObj.Selfsigned = isSelfsigned ? 1 : 0;

                                string relativePath = Path.Combine("Дополнительные УЦ",
                                    cert.SerialNumber + ".cer");

                                // The path is relative to the temp "tempCertificates" folder,
                                // matching where the file was written above. It is assumed to sit
                                // under the same root that SignFile uses.
                                _registryManager.SignFile(relativePath, false);
                            }

                            // certObj is round-tripped through its JSON text, so the array gets
                            // its own copy of the node.
                            jObj.Certificates.Certificate.Add(JObject.Parse(certObj.ToString()));

                            _registryManager.DownloadedAdditionalCertificateCount++;

                            break;

                        case DataType.AdditionalCaCrls:
                            {
                                string newFullPath;

                                // On failure, newFullPath carries the error text that goes into
                                // the warning rather than a path.
                                if (!ReadCrlData(null, "Дополнительные УЦ", dataBytes, certPath, loadCrlServers, out newFullPath))
                                {
                                    _registryManager.AddWarning(String.Format(@"При обработке CRL ({0}) произошла ошибка. {1}.", certUrl, newFullPath));
                                }
                                else
                                {
                                    Log.Info((string.Format(@"Дополнительный CRL успешно загружен. Расположение: {0}.", certPath)));
                                    _registryManager.DownloadedAdditionalCrlCount++;
                                }

                                break;
                            }

                        default:
                            Log.Error("При обработке дополнительных УЦ и сертификатов не был явно указан тип для получения данных.");
                            throw new ArgumentOutOfRangeException("dataType", dataType, null);
                    }

                    OnProgressAppend();
                }
                catch (Exception e)
                {
                    // A failure on one address is logged and that address is skipped. Progress is
                    // not advanced for it and the loop carries on with the next one. The counters
                    // then stay below the totals set earlier.
                    Log.Error(String.Format(@"Ошибка при получении данных дополнительного сертификата по адресу {0}", certUrl), e);
                }
            }

            switch (dataType)
            {
                case DataType.AdditionalCaCertificates:
                    return (object)jObj.Certificates;
                case DataType.AdditionalCaCrls:
                    // Запишем полученные для загрузки crl сервера jsonом в объект реестра
                    foreach (var loadCrlServer in loadCrlServers)
                    {
                        // Each value is parsed as JSON text, so ReadCrlData must store well-formed
                        // JSON per server. A malformed entry throws here, outside the per-address
                        // try block, and aborts the whole call.
                        jObj.Crls.Crl.Add(JToken.Parse(loadCrlServer.Value));
                    }

                    return (object)jObj.Crls;
                default:
                    return null;
            }
        }
    }
}
