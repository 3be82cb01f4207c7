using CrPluginAPI.Abstract;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using UpdatePlugin.Abstract;

namespace UpdatePlugin.Implementation
{
    public class Updater : IUpdater
    {
        private readonly VisualDelegate _visualDelegate;

        #region Пути в XML-реестре

        private const string CaXmlPath = "Root/Registry/CA";
        private const string CaShortNameXmlPath = "CAShortName";
        private const string CertificatesXmlPath = "Certificates";
        private const string CertificateXmlPath = "Certificate";
        private const string SerialNumberXmlPath = "SerialNumber";
        private const string CrlsXmlPath = "Crls";
        private const string CrlXmlPath = "Crl";
        private const string UrlXmlPath = "Url";
        private const string AuthorityKeyIdentifierXmlPath = "AuthorityKeyIdentifier";
        private const string SignUrlXmlPath = "Root/SignUrl";
        private const string OtherCaXmlPath = "Root/CustomRegistry";
        private const string TempCrlFolder = "tempCrls";
        private const string TempCertFolder = "tempCerts";
        private const string NotAfterXmlPath = "NotAfter";
        private const string NotBeforeXmlXpath = "NotBefore";
        private const string IssuerXmlPath = "Issuer";
        private const string ThisUpdateXmlPath = "ThisUpdate";
        private const string ThumbprintXmlPath = "Thumbprint";
        private const string GostThumbprintXmlPath = "GostThumbprint";

        private const sbyte ErrorResultCode = -1;
        private const uint CertStoreAddNewer = 6;
        private const uint CertX500NameStr = 3;
        private const uint CertNameStrReverseFlag = 0x02000000;
        private const uint CertNameStrNoQuotingFlag = 0x10000000;
        
        private int _caCount = 0;
        private int _certificatesCount = 0;
        private int _certificatesErrorCount = 0;
        private int _crlsCount = 0;
        private int _crlsErrors = 0;

        #endregion
        private readonly RegistryHelper _registryHelper;
        private int _installedCertificatesCount = 0;
        private int _updatedCrlsCount = 0;

        #region Списки для хранения файлов, которые нужно установить

        private readonly List<string> _listCrlForInstall = new List<string>();
        private readonly List<InstallCertificate> _listCertForInstall = new List<InstallCertificate>();

        #endregion

        #region Сертификат установки

        public class InstallCertificate
        {
            public string Path;
            public string Thumbprint;
            public bool Selfsigned;
        }
        #endregion

        private readonly string _title;
        private readonly ICryptoDelegate _cryptoDelegate;

        public Updater(ICryptoDelegate cryptoDelegate, VisualDelegate visualDelegate, string title)
        {
            _registryHelper = new RegistryHelper(cryptoDelegate, visualDelegate, title, DownloadData);
            _visualDelegate = visualDelegate;
            _cryptoDelegate = cryptoDelegate;
            _title = title;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatePlugin));

        public CrPluginAPI.CrResult UpdateFromRegistry()
        {
            // This guards against a second run while one is still active. The flag is a plain
            // property, so two threads entering together are not excluded.
            if (IsActive)
                return new CrPluginAPI.CrResult(ErrorResultCode, $"Обновление уже запущено.", string.Empty);
            
            _visualDelegate.OnShowBaloonTip(_title, 
                                            "Производится обновление сертификатов и CRL из реестра...",
                                            ToolTipIcon.Info,
                                            0);
            Log.Info($"Производится обновление сертификатов и CRL из реестра...");

            if (Properties.Settings.Default.showMessage)
                Log.Info("Отображение сообщений включено.");
            else
                Log.Warn("Отображение сообщений выключено.");

            // Every return path below this point should reset IsActive; otherwise later calls get
            // the "already running" error.
            IsActive = true;

            XmlDocument document;
            bool isOnlyCrlUpdate;
            try
            {
                // The attempt time is saved before any network access, so it is recorded even when
                // the update later fails.
                Properties.Settings.Default.lastUpdateDate = DateTime.Now.ToString("G");
                Properties.Settings.Default.Save();

                Log.Info("Значение параметра lastUpdateDate обновлено.");
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при изменении параметра lastUpdateDate.", ex);
            }

            try
            {
                //true - обновление только списков отзыва
                isOnlyCrlUpdate = !PreUpdateActions(out document);
            }
            catch (UpdateRegistryException ex)
            {
                Properties.Settings.Default.lastUpdateResult = ex.Message;
                try
                {
                    Properties.Settings.Default.Save();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                
                Log.Error(ex.Message);
                
                _visualDelegate.OnShowBaloonTip(_title, 
                                                ex.Message, 
                                                ToolTipIcon.Error, 
                                                0);
                IsActive = false;

                return new CrPluginAPI.CrResult(ErrorResultCode, ex.Message, string.Empty);
            }

            var caStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            var rootStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);

            try
            {
                caStore.Open(OpenFlags.ReadWrite);
                rootStore.Open(OpenFlags.ReadWrite);
            }
            catch (Exception e)
            {
                const string message = "Обновление сертификатов и CRL невозможно. Не удалось открыть хранилище сертификатов пользователя. Обратитесь к администратору для проверки лога приложения.";

                Log.Error(message, e);

                Properties.Settings.Default.lastUpdateResult = message;
                try
                {
                    Properties.Settings.Default.Save();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                IsActive = false;

                return new CrPluginAPI.CrResult(ErrorResultCode, message, string.Empty);
            }

            var certificationNodes = document.SelectNodes(CaXmlPath);
            if (certificationNodes == null)
                return new CrPluginAPI.CrResult(ErrorResultCode, $"Обновление сертификатов и CRL невозможно. Реестр Registry2.0.xml не содержит ни одного блока CA", string.Empty);

            Log.Info($"Количество УЦ в реестре: {certificationNodes.Count}");

            if (Properties.Settings.Default.showMessage)
            {
                string tipText = isOnlyCrlUpdate ? "Начинается обновление CRL..." : "Начинается обновление сертификатов и CRL...";
                _visualDelegate.OnShowBaloonTip(_title, 
                                                tipText,
                                                ToolTipIcon.Info,
                                                0);
            }

            
            // Lists are cleared before processing so entries left by an earlier aborted run are
            // not installed.
            _listCertForInstall.Clear();
            _listCrlForInstall.Clear();

            foreach (XmlNode caNode in certificationNodes)
            {
                try
                {
                    ProcessingCa(caNode, caStore,rootStore, isOnlyCrlUpdate );
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при обработке записи УЦ.", e);
                }
                
                // Each CA can create many certificate objects and native handles; forcing
                // collection and finalizers after each one releases them before the next CA.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                _caCount++;
            }

            // Обработка всех найденных файлов

            foreach (var certFile in _listCertForInstall)
            {
                AddCertificateToStore(certFile, caStore, rootStore);
            }

            _listCertForInstall.Clear();

            foreach (var crlFile in _listCrlForInstall)
            {
                InstallCrlToStrore(crlFile, caStore);
            }

            _listCrlForInstall.Clear();

            // Обработка дополнительных списков
            Log.Info("Выполняется обработка дополнительных сертификатов и CRL.");
            // The custom registry is processed after the main registry has been installed, using
            // the same open stores and counters.
            try
            {
                ProcessingCustomRegistry(document, caStore, rootStore, isOnlyCrlUpdate);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при обработке дополнительных сертификатов и CRL.", e);
            }

            caStore.Close();
            rootStore.Close();

            // The session is ended before temp cleanup and reporting, after the last download.
            _registryHelper.KillSession();

            // Очищение временных директорий
            RemoveTempDirectories(Path.Combine(Path.GetTempPath(), TempCrlFolder));
            RemoveTempDirectories(Path.Combine(Path.GetTempPath(), TempCertFolder));

            Log.Info("Обновление сертификатов и списков отзывов завершено");

            var resultString = new StringBuilder();
            resultString.AppendLine("Обновление сертификатов и CRL из реестра успешно завершено");
            resultString.AppendFormat("Обработано записей УЦ - {0}", _caCount);
            resultString.Append(Environment.NewLine);
            resultString.AppendLine($"Обработано сертификатов - {_certificatesCount}");
            resultString.AppendLine($"Установлено сертификатов - {_installedCertificatesCount}");
            resultString.AppendLine($"Ошибок загрузки сертификатов - {_certificatesErrorCount}");
            resultString.AppendLine($"Обработано CRL - {_crlsCount}");
            resultString.AppendLine($"Обновлено CRL  - {_updatedCrlsCount}");
            resultString.AppendLine($"Ошибок загрузки CRL  - {_crlsErrors}");
            
            Log.Info(resultString.ToString());

            Properties.Settings.Default.lastUpdateResult = resultString.ToString();

            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            IsActive = false;

            if (Properties.Settings.Default.showMessage)
            {
                _visualDelegate.OnShowBaloonTip(_title,
                                                resultString.ToString(),
                                                ToolTipIcon.Info,
                                                0);
            }

            return new CrPluginAPI.CrResult((sbyte) CrPluginAPI.ErrorCode.ERROR_SUCCESS,
                                            "Обновление сертификатов и списков отзывов завершено",
                                            resultString.ToString());
        }

        private void AddCertificateToStore(InstallCertificate certFile, X509Store caStore, X509Store rootStore)
        {
            try
            {
                var certificateByteArray = File.ReadAllBytes(certFile.Path);

                var certificate = new X509Certificate2(certificateByteArray);

                if (certFile.Selfsigned)
                {
                    Log.Warn("Обнаружен самоподписанный сертификат, будет произведена установка в корневое хранилище.");
                    
                    // The root store is changed only after the file passes hash verification; a
                    // failure is counted as a certificate error.
                    if (!ThumbprintValid(certificateByteArray, certFile.Thumbprint))
                    {
                        throw new Exception("Хэш файла не соотвествует отпечатку сертификата. Возможно файл поврежден или изменен");
                    }

                    rootStore.Add(certificate);

                    Log.Info($"Сертификат c серийным номером {certificate.SerialNumber} успешно добавлен в корневое хранилище.");
                }
                else
                {
                    caStore.Add(certificate);
                    Log.Info($"Сертификат c серийным номером {certificate.SerialNumber} успешно добавлен в хранилище промежуточных УЦ.");
                }

                _installedCertificatesCount++;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при установке сертификата. ", e);
                _certificatesErrorCount++;
            }
        }

        /// <summary>
        /// Удаление всего содержимого директории с временными файлами
        /// </summary>
        /// <param name="directory"></param>
        private static void RemoveTempDirectories(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                    Log.InfoFormat("Удаление директории {0} с временными файлами успешно завершено", 
                                   directory);
                }
                else
                {
                    Log.InfoFormat("Директория {0} не существует, удаление не требуется",
                                   directory);
                }

            }
            catch (Exception e)
            {
                Log.Error($"Ошибка при удалении директории {directory} с временными файлами", e);
            }
        }

        public bool IsActive { get; set; }

        public void UpdateCheckConfigAndTls()
        {
            try
            {
                XmlDocument document;

                // The index is read with false here; the document it returns is not used.
                _registryHelper.ReadRegistryIndex(out document, false);
            }
            catch (UpdateRegistryException e)
            {
                Log.Error(e.Message, e);
            }
        }

        private bool PreUpdateActions(out XmlDocument document)
        {
            // Обнуление значений
            _installedCertificatesCount = 0;
            _crlsCount = 0;
            _crlsErrors = 0;
            _caCount = 0;
            _certificatesCount = 0;
            _certificatesErrorCount = 0;
            _updatedCrlsCount = 0;
            
            Log.Info("Начинается обновление сертификатов и CRL...");

            // Проверка на наличае свойства
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.updateUrl))
            {
                document = null;
                throw new UpdateRegistryException("Обновление сертификатов и CRL невозможно. Не указан URL-путь до сервера обновления. Обратитесь к администратору для проверки настройки плагина обновления \"URL сервера обновления\".");
            }

            //обновление только списков отзыва
            var isOnlyCrlUpdate = _registryHelper.ReadRegistryIndex(out document, true);

            // Чтение шлюза
            string errorMessage;
            // A read failure becomes an UpdateRegistryException so the caller can report it and
            // reset IsActive.
            if (!_registryHelper.ReadXmlDocument("Registry.2.0.xml", SignUrlXmlPath, out document, out errorMessage))
            {
                throw new UpdateRegistryException(errorMessage);
            }

            Log.InfoFormat("---- Файл {0} обработан ----", "Registry.2.0.xml");

            return isOnlyCrlUpdate;
        }

        private void ProcessingCustomRegistry(XmlDocument document, X509Store caStore, X509Store rootStore, bool updateOnlyCrl)
        {
            Log.Info("Выполняется обработка вложенного реестра с дополнительными сертификатами и списками отзывов.");

            XmlNodeList otherCa = document.SelectNodes(OtherCaXmlPath);
            if (otherCa == null || otherCa.Count == 0)
            {
                Log.Warn("Не обнаружены данные о дополнительных сертификатах и отзывах");
            }
            else
            {
                Log.Info("Обнаружены записи о дополнительных сертификатах и отзывах");

                // Обработка добавленных центров сертификации
                foreach (XmlNode otherCaNode in otherCa)
                {
                    // In CRL-only mode certificate entries are skipped, but their CRLs are still
                    // checked.
                    if (!updateOnlyCrl)
                    {
                        ProcessCustomRegistryCert(otherCaNode, caStore, rootStore);
                    }

                    XmlNode crlsNode = otherCaNode.SelectSingleNode(CrlsXmlPath);
                    if (crlsNode == null)
                    {
                        Log.Warn("Записей о допопнительных списках отзывов сертификатов нет");
                    }
                    else
                    {
                        XmlNodeList crlNodeList = crlsNode.SelectNodes(CrlXmlPath);
                        if (crlNodeList != null)
                        {
                            Log.Info($"Найдено записей о дополнительных списках отзывов сертификатов: {crlNodeList.Count}");
                            foreach (XmlNode crlNode in crlNodeList)
                            {
                                string crlFile = GetCrlToInstallStore(crlNode, caStore);
                                if (crlFile != null)
                                {
                                    _listCrlForInstall.Add(crlFile);
                                }
                                _crlsCount++;
                            }

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                }
            }

            // Обработка всех найденных файлов в дополнительном реестре
            foreach (var certFile in _listCertForInstall)
            {
                AddCertificateToStore(certFile, caStore, rootStore);
            }

            _listCertForInstall.Clear();

            foreach (var crlFile in _listCrlForInstall)
            {
                InstallCrlToStrore(crlFile, caStore);
            }

            _listCrlForInstall.Clear();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void ProcessCustomRegistryCert(XmlNode caNode, X509Store caStore, X509Store rootStore)
        {
            XmlNode certificatesNode = caNode.SelectSingleNode(CertificatesXmlPath);

            if (certificatesNode == null)
            {
                Log.Warn("Записей о допопнительных сертификатах нет");
                return;
            }

            XmlNodeList certificateNodeList = certificatesNode.SelectNodes(CertificateXmlPath);

            if (certificateNodeList == null)
                return;

            Log.Info($"Найдено записей о дополнительных сертификах: {certificateNodeList.Count}");

            foreach (XmlNode certNode in certificateNodeList)
            {
                InstallCertificate certFile = GetCertToInstall(certNode, rootStore, caStore);
                if (certFile != null)
                {
                    _listCertForInstall.Add(certFile);
                }
                _certificatesCount++;
            }
        }

        private void ProcessingCa(XmlNode caNode, X509Store caStore, X509Store rootStore, bool updateOnlyCrl)
        {
            XmlNode caShortNameNode = caNode.SelectSingleNode(CaShortNameXmlPath);
            if (caShortNameNode == null)
            {
                Log.Error($"Не найден элемент {CaShortNameXmlPath}.");
                return;
            }
            // Entries without CAShortName are skipped entirely, including their CRLs, and are
            // still counted by the caller as processed CAs.
            string caName = caShortNameNode.InnerText;

            Log.Info($"В реестре найден УЦ {caName}");
            
            if (!updateOnlyCrl)
            {
                ProcessCaCert(caNode, caStore, rootStore, caName);
            }

            XmlNode crlsNode = caNode.SelectSingleNode(CrlsXmlPath);
            if (crlsNode == null)
            {
                Log.Error($"Не найден элемент {CrlsXmlPath}.");
                return;
            }

            XmlNodeList crlNodeList = crlsNode.SelectNodes(CrlXmlPath);
            if (crlNodeList == null)
            {
                Log.Error($"Не найден элемент {CrlXmlPath}.");
                return;
            }

            Log.Info($"УЦ {caName} включает в себя {crlNodeList.Count} списков отзывов сертификатов");

            foreach (XmlNode crlNode in crlNodeList)
            {
                string crlFile = GetCrlToInstallStore(crlNode, caStore);
                if (crlFile != null)
                {
                    _listCrlForInstall.Add(crlFile);

                }
                // Every CRL entry is counted as processed, whether it was queued, current, or
                // failed.
                _crlsCount++;
            }
        }

        private void ProcessCaCert(XmlNode caNode, X509Store caStore, X509Store rootStore, string caName)
        {
            XmlNode certificatesNode = caNode.SelectSingleNode(CertificatesXmlPath);
            if (certificatesNode == null)
            {
                Log.Error($"Не найден элемент {CertificatesXmlPath}.");
                return;
            }

            XmlNodeList certificateNodeList = certificatesNode.SelectNodes(CertificateXmlPath);
            if (certificateNodeList == null)
            {
                Log.Error($"Не найден элемент {CertificateXmlPath}.");
                return;
            }

            Log.Info($"УЦ {caName} включает в себя {certificateNodeList.Count} сертификатов");

            foreach (XmlNode certNode in certificateNodeList)
            {
                InstallCertificate certFile = GetCertToInstall(certNode, rootStore, caStore);
                if (certFile != null)
                {
                    _listCertForInstall.Add(certFile);

                }
                // Every certificate entry is counted as processed, whatever the outcome.
                _certificatesCount++;
            }
        }

        private string GetCrlToInstallStore(XmlNode crlNode, X509Store store)
        {
            //издатель сертификата в списке отзывов сертификатов
            XmlNode issuer = crlNode.SelectSingleNode(IssuerXmlPath);
            if (issuer == null)
            {
                Log.Error("В реестре не указан издатель!");
                return null;
            }
            string issuerName = issuer.InnerText;

            //ключ центра сертификации
            XmlNode authorityKeyIdentifier = crlNode.SelectSingleNode(AuthorityKeyIdentifierXmlPath);
            if (authorityKeyIdentifier == null)
            {
                Log.Error("Отсутсвует элемент AuthorityKeyIdentifier");
                return null;
            }
            string key = authorityKeyIdentifier.InnerText;
            Log.Info($"Перед установкой crl будет выполнен поиск сертификата по ключу {key}");

            // 1. поиск сертификата в сертификатном хранилище (по ключу)
            // 3. если он был найден:
            // 4. получение значения ThisUpdate из реестра (регистра) (для данного УЦ)
            // 5. получение значения ThisUpdate из найденного ранее сертификата
            // 6. при сравнении, если значения равны, отзыв свежий - выполнение прерывается
            // 7. если значения не равны, если отсутсвует CRL или старый
            // 8. Определение адреса получения CRL (из реестра)
            // 9. Загрузка CRL с сервера удостоверяющего центра (УЦ)
            // 10. сохранение CRL в локальном хранилище для последующей установки в случае положительного ответа сервера поддержки
            // 11. Обработка сертификатов окончена
            if (SearchCertificateByKey(key, store, issuerName, out DateTime thisUpdate))
            {
                XmlNode thisUpdateNode = crlNode.SelectSingleNode(ThisUpdateXmlPath);
                // A missing ThisUpdate element compares as DateTime.MinValue, which never equals a
                // real CRL date, so the CRL is always downloaded. A present but unparsable value
                // throws out of this method and out of the whole update run.
                DateTime registryThisUpdate = thisUpdateNode != null ? DateTime.Parse(thisUpdateNode.InnerText) : default(DateTime);
                Log.Info($"Значение элемента {ThisUpdateXmlPath} из реестра: {registryThisUpdate}");
                Log.Info($"Значение элемента {ThisUpdateXmlPath} из CRL: {thisUpdate}");

                // Only an exact match of the two ThisUpdate values skips the download; any
                // difference, older or newer, queues the CRL for install.
                if (CompareDates(thisUpdate, registryThisUpdate))
                {
                    return null;
                }
            }

            Log.Info("Начинается обновление CRL.");

            XmlNode urlNode = crlNode.SelectSingleNode(UrlXmlPath);
            if (urlNode == null)
                return null;

            string url = urlNode.InnerText;
            Log.Info($"Загружается CRL по адресу {url} .");
            // A failed or empty download counts as a CRL error, but a missing Url element returns
            // without counting one.
            byte[] crlByteArray = DownloadData(url);
            if (crlByteArray == null || crlByteArray.Length == 0)
            {
                Log.Error("Нет данных для добавления списка отзывов сертификата в хранилище");
                _crlsErrors++;
                return null;
            }
            // Сохранение во временную папку
            string directory = Path.Combine(Path.GetTempPath(), TempCrlFolder);
            if (!Directory.Exists(directory))
            {
                Log.Info($"Создаётся временная директория для хранения скачанных отзывов сертфикатов");
                Directory.CreateDirectory(directory);
            }
            string filepath = Path.Combine(directory, Path.GetRandomFileName());
            try
            {
                File.WriteAllBytes(filepath, crlByteArray);
            }
            catch (Exception e)
            {

                Log.Error("Ошибка при сохранении списка отзывов сертификата во временной директории", e);
                return null;
            }

            return filepath;
        }

        private void InstallCrlToStrore(string pathToCrl, X509Store store)
        {
            byte[] crlByteArray;

            try
            {
                crlByteArray = File.ReadAllBytes(pathToCrl);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось загрузить crl из временного файла", e);
                return;
            }

            const uint encodingType = Win32.X509AsnEncoding | Win32.PkcsAsn7Encoding;
            IntPtr crlPointer = IntPtr.Zero;

            try
            {
                // The data must be a DER-encoded CRL; a zero handle means it could not be parsed
                // and nothing is added.
                crlPointer = Win32.CertCreateCRLContext(encodingType, crlByteArray, (uint)crlByteArray.Length);
                if(crlPointer != IntPtr.Zero)
                  Win32.CertAddCRLContextToStore(Win32.StoreHandle(store), crlPointer, CertStoreAddNewer, IntPtr.Zero);

                _updatedCrlsCount++;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при установке CRL.", e);
                _crlsErrors++;
            }
            finally
            {
                if (crlPointer != IntPtr.Zero)
                {
                    Win32.CertFreeCRLContext(crlPointer);
                }
            }
        }

        #region Сравнение значений ThisUpdate
        /// <summary>
        /// true - обновление не требуется
        /// false - требуется обновление
        /// </summary>
        /// <param name="thisUpdate"></param>
        /// <param name="registryThisUpdate"></param>
        private bool CompareDates(DateTime thisUpdate, DateTime registryThisUpdate)
        {
            // View compare thisUpdate in registry and certificate in store
            var equal = false;
            if (DateTime.Compare(thisUpdate, registryThisUpdate) == 0)
            {
                Log.Info($"Значение элементов {ThisUpdateXmlPath} равны. Обновление не требуется.");
                equal = true;
            }

            if (equal)
                return true;

            Log.Info($"Значение элементов {ThisUpdateXmlPath} не равны. Crl нуждается в обновлении");

            return false;
        }

        /// <summary>
        /// Поиск сертификата по ключу в сертификатном хранилище 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="store"></param>
        /// <param name="dn"></param>
        /// <param name="thisUpdate"></param>
        /// <returns></returns>
        private bool SearchCertificateByKey(string key, X509Store store, string dn, out DateTime thisUpdate)
        {
            thisUpdate = default(DateTime);
            
            const uint myEncodingType = Win32.X509AsnEncoding | Win32.PkcsAsn7Encoding;
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa376560.aspx
            var gcHandle = new GCHandle();
            GCHandle gcPbData;
            try
            {
                var certId = new Win32.CryptoapiBlob();
                byte[] keyIdentifier = DecodeHex(key);
                certId.cbData = keyIdentifier.Length;

                // Both the key bytes and the blob that points to them are pinned, so the GC cannot
                // move either while native code reads them through the pointer passed to the find
                // call.
                gcPbData = GCHandle.Alloc(keyIdentifier, GCHandleType.Pinned);
                certId.pbData = gcPbData.AddrOfPinnedObject();
                gcHandle = GCHandle.Alloc(certId, GCHandleType.Pinned);

            } catch (Exception e)
            {
                Log.Error("Ошибка при преобразовании ключа.", e);
                return false;
            }

            List<X509Certificate2> certIntPtrs;
            try
            {
                bool searchCertificateByKey;
                certIntPtrs = GetCertificatesCollection(store, out searchCertificateByKey, myEncodingType, gcHandle);
                if (!searchCertificateByKey || certIntPtrs == null || certIntPtrs.Count==0)
                    return false;

                Log.Info($"Сертификаты найдены, будет произведена проверка DN. Проверяемое значение, взятое из CRL:{dn}.");

            }
            catch (Exception e)
            {
                string message = $"Ошибка при поиске сертификата по ключу {key}";
                Log.Error(message, e);
                return false;
            }
            finally
            {
                // Both handles are freed even on the early return above, because the collection
                // has already been copied into managed certificates.
                gcPbData.Free();
                gcHandle.Free();
            }

            return FindCrlByCertificate(dn, certIntPtrs, myEncodingType, Win32.StoreHandle(store), out thisUpdate);
        }

        private static byte[] DecodeHex(string key)
        {
            // An odd-length string drops its last character. Example: "ABC" decodes to one byte
            // 0xAB. A non-hex pair makes Convert throw.
            var len = key.Length / 2;
            var decoded = new byte[len];
            var curPos = 0;
            for (var i = 0; i < len; i++)
            {
                var curHex = key.Substring(curPos, 2);
                decoded[i] = (byte)Convert.ToInt32(curHex, 16);
                curPos += 2;
            }
            return decoded;
        }

        private bool FindCrlByCertificate(string dn, List<X509Certificate2> certificatesCollection, uint myEncodingType, IntPtr storeHandle, out DateTime thisUpdate)
        {
            IntPtr ptrCrlContext = IntPtr.Zero;
            thisUpdate = default(DateTime);

            //проверка dn найденных сертификатов
            certificatesCollection = certificatesCollection.Where(certificate2 => CompareDistinguishedNames(dn, myEncodingType, certificate2)).ToList();
            if (!GetCrlPointer(dn, certificatesCollection, myEncodingType, storeHandle, ref ptrCrlContext))
                return false;

            try
            {
                var structCrlContext = (Win32.CrlContext)Marshal.PtrToStructure(ptrCrlContext, typeof(Win32.CrlContext));
                var crlInfo = (Win32.CrlInfo)Marshal.PtrToStructure(structCrlContext.pCrlInfo, typeof(Win32.CrlInfo));
                thisUpdate = GetDateTimeFromCrl(crlInfo.ThisUpdate.dwHighDateTime, crlInfo.ThisUpdate.dwLowDateTime);
            }
            catch(Exception e)
            {
                Log.Error("Ошибка при получении данных о CRL.",e);
            }

            finally
            {
                // The CRL context from the find call is released here; the caller gets only the
                // copied ThisUpdate value.
                Win32.CertFreeCRLContext(ptrCrlContext);
            }

            // Returns true even when reading ThisUpdate failed; thisUpdate then stays at its
            // default and differs from any registry date, so the CRL is downloaded.
            return true;
        }

        private bool GetCrlPointer(string dn, List<X509Certificate2> certIntPtrs, uint myEncodingType, IntPtr storeHandle, ref IntPtr crlPointer)
        {
            foreach (var certificate2 in certIntPtrs)
            {
                Log.Info($"Получение данных о CRL для сертификата {dn}.");

                try
                {
                    // Looks for a CRL in the same store whose signature verifies against this
                    // certificate. The first certificate that yields a CRL wins.
                    crlPointer = Win32.CertFindCRLInStore(
                        storeHandle,
                        0,
                        Win32.FindFlags.CrlFindIssuedBySignatureFlag,
                        Win32.FindType.CrlFindIssuedBy,
                        Win32.CertificateHandle(certificate2),
                        IntPtr.Zero);
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при поиске crl.", e);
                    continue;
                }

                if (crlPointer == IntPtr.Zero)
                    continue;
                Log.Info("Crl найден, будет выполнена проверка актуальности");
                break;
            }

            if (crlPointer != IntPtr.Zero)
                return true;
            Log.Info("Crl не был найден, будет произведена установка.");
            return false;
        }
        #endregion

        private DateTime GetDateTimeFromCrl(int dwHighDateTime, int dwLowDateTime)
        {
            // FILETIME is split into two signed ints; each half is cast to uint before widening so
            // a high bit in the low half does not sign-extend over the high half. Example: high
            // 0x01D00000, low 0x80000000 gives 0x01D0000080000000, not a negative value.
            long hFT = (long)(((long)(uint)dwHighDateTime << 32) | (uint)dwLowDateTime);
            // FromFileTime converts the UTC file time to local time, so the result is compared
            // against the registry value as local time.
            return DateTime.FromFileTime(hFT);
        }

        private bool CompareDistinguishedNames(string dn, uint myEncodingType, X509Certificate2 certificate)
        {
            byte[] rawData;
            var unManagedHandler = new Win32.CertNameBlob();
            try
            {
                rawData = certificate.SubjectName.RawData;
                unManagedHandler.PbData = Marshal.AllocHGlobal(rawData.Length);
                Marshal.Copy(rawData, 0, unManagedHandler.PbData, rawData.Length);
                unManagedHandler.CbData = (uint)rawData.Length;

                // Only the blob structure is copied into this buffer, not the name bytes.
                IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf(unManagedHandler));
                Marshal.StructureToPtr(unManagedHandler, memory, false);

                string subjectName;
                try
                {
                    // The first call with a null buffer returns the needed length in characters,
                    // including the terminator; zero means the name could not be formatted.
                    uint requiredSize = Win32.CertNameToStr(
                            myEncodingType,
                            memory,
                            CertX500NameStr | CertNameStrNoQuotingFlag | CertNameStrReverseFlag,
                            null,
                            0);

                    if (requiredSize == 0)
                    {
                        Log.Error("Ошибка при получении DN сертификата.");
                        return false;
                    }

                    var sb = new StringBuilder((int)requiredSize);

                    Win32.CertNameToStr(
                            myEncodingType,
                            memory,
                            CertX500NameStr | CertNameStrNoQuotingFlag | CertNameStrReverseFlag,
                            sb,
                            requiredSize);

                    Log.Info($"Значение DN у найденного сертификата: {sb}");

                    subjectName = sb.ToString();
                }

                catch (Exception e)
                {
                    Log.Error("Ошибка при получении DN из сертификата.", e);
                    return false;
                }
                finally
                {
                    Marshal.FreeHGlobal(unManagedHandler.PbData);
                    Marshal.FreeHGlobal(memory);
                }

                if (subjectName.Equals(dn))
                {
                    Log.Info("Проверка DN успешно пройдена.");
                    return true;
                }

                Log.Warn($"Проверка DN не пройдена. Значение в реестре:{dn}. Значение в сертификате:{subjectName}.");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получении данных о сертификате.", e);
                return false;
            }
        }

        private List<X509Certificate2> GetCertificatesCollection(X509Store store, out bool searchCertificateByKey, uint myEncodingType, GCHandle gcHandle)
        {
            var certIntPtrs = new List<X509Certificate2>();
            IntPtr certIntPtr = IntPtr.Zero;
            try
            {
                certIntPtr = Win32.CertFindCertificateInStore(
                        Win32.StoreHandle(store),
                        myEncodingType,
                        0,
                        Win32.CertFindKeyidentifier,
                        gcHandle.AddrOfPinnedObject(),
                        IntPtr.Zero);

                // Если сертификат не был найден
                if (certIntPtr == IntPtr.Zero)
                {
                    Log.Info("Не найден ни один сертификат, будет произведена установка CRL.");
                    searchCertificateByKey = false;
                    return null;
                }

                {
                    var newCert = Win32.CertificateFromContext(certIntPtr);
                    // Contains compares by certificate equality, so the same certificate returned
                    // twice is listed once.
                    if (!certIntPtrs.Contains(newCert))
                    {
                        certIntPtrs.Add(newCert);
                    }
                }

                // Passing the previous context as the last argument continues the enumeration.
                // CryptoAPI frees that previous context itself, so only the final non-zero pointer
                // needs freeing in finally.
                while (certIntPtr != IntPtr.Zero)
                {
                    certIntPtr = Win32.CertFindCertificateInStore(
                        Win32.StoreHandle(store),
                        myEncodingType,
                        0,
                        Win32.CertFindKeyidentifier,
                        gcHandle.AddrOfPinnedObject(),
                        certIntPtr);
                    // A zero result ends the loop at the while check; continue only skips the add.
                    if (certIntPtr == IntPtr.Zero)
                        continue;
                    var newCert = Win32.CertificateFromContext(certIntPtr);
                    if (!certIntPtrs.Contains(newCert))
                    {
                        certIntPtrs.Add(newCert);
                    }
                }

                Log.Info($"Всего найдено сертификатов: {certIntPtrs.Count}.");
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получении указателей на сертификаты.", e);
            }
            finally
            {
                if (certIntPtr != IntPtr.Zero)
                {
                    Win32.CertFreeCertificateContext(certIntPtr);
                }
            }

            // Reaching here means at least one match was found, even if an exception cut
            // enumeration short; the caller then works with the partial list.
            searchCertificateByKey = true;
            return certIntPtrs;
        }


        private InstallCertificate GetCertToInstall(XmlNode certNode, X509Store rootStore, X509Store caStore)
        { 
            XmlNode serialNumberNode = certNode.SelectSingleNode(SerialNumberXmlPath);
            if (serialNumberNode == null)
            {
                Log.Error("Не обнаружен серийный номер сертификата");
                return null;
            }

            if (certNode.SelectSingleNode(NotAfterXmlPath) == null)
            {
                Log.Error("Не обнаружено значение NotAfter сертификата");
                return null;
            }

            if (certNode.SelectSingleNode(NotBeforeXmlXpath) == null)
            {
                Log.Error("Не обнаружено значение NotBefore сертификата");
                return null;
            }

            XmlNode thumbPrintNode = certNode.SelectSingleNode(ThumbprintXmlPath);
            if (thumbPrintNode == null)
            {
                Log.Error("Не обнаружено значение Thumbprint сертификата");
                return null;
            }

            var selfsigned = false;
            XmlNode selfsignedNode = certNode.SelectSingleNode("Selfsigned");
            if (selfsignedNode != null)
            {
                // Only the value 1 marks a certificate as self-signed. A non-integer value throws
                // out of this method and the whole update run.
                selfsigned = int.Parse(selfsignedNode.InnerText) == 1;
            }

            var thumbprint = thumbPrintNode.InnerText;

            string serialNumber = serialNumberNode.InnerText;

            Log.Info($"Выполняется поиск сертификата в локальном хранилище с серийным номером {serialNumber} по отпечатку.");

            // Self-signed entries are looked up in the root store, all others in the intermediate
            // store, matching where AddCertificateToStore installs them.
            X509Store store = selfsigned ? rootStore : caStore;
            // Presence is decided only by the SHA-1 thumbprint from the registry, so a certificate
            // already in the store is never downloaded again.
            if (!CertExistInStore(store, thumbprint))
            {
                Log.Info($"Сертификат с серийным номером {serialNumber} не был найден в хранилище сертификатов, будет произведена установка");
            }
            else
            {
                Log.Info($"Сертификат с серийным номером {serialNumber} не нуждается в обновлении");
                return null;
            }

            XmlNode urlNode = certNode.SelectSingleNode(UrlXmlPath);
            if (urlNode == null)
                return null;

            string url = urlNode.InnerText;
            
            Log.Info($"Скачивается сертификат по адресу {url}");
            
            byte[] certificateByteArray = DownloadData(url);
            
            // Network failures come back as null from DownloadData and are counted here as
            // certificate download errors.
            if (certificateByteArray == null || certificateByteArray.Length == 0)
            {
                Log.Error("Нет данных для добавления сертификата");
                _certificatesErrorCount++;
                return null;
            }

            // Intermediate certificates are accepted only if their SHA-1 thumbprint matches the
            // registry. Self-signed ones skip this and are checked later against the
            // GostThumbprint value before going into the root store.
            if (!selfsigned && !CertificateMatchesThumbprint(certificateByteArray, thumbprint))
            {
                Log.Error($"Отпечаток скачанного сертификата не соответствует значению {ThumbprintXmlPath} из реестра. Возможно файл поврежден или изменен");
                _certificatesErrorCount++;
                return null;
            }

            //достоверность сертификата
            string data = null;
            if (selfsigned)
            {
                XmlNode gostThumbprintNode = certNode.SelectSingleNode(GostThumbprintXmlPath);

                if (gostThumbprintNode == null)
                {
                    Log.ErrorFormat("Не обнаружено значение {0} сертификата. Достоверность сертификата не может быть подтверждена", GostThumbprintXmlPath);
                    return null;
                }

                // For self-signed certificates, Thumbprint in InstallCertificate carries the
                // GostThumbprint value used by ThumbprintValid, not the SHA-1 value. For other
                // certificates it stays null.
                data = gostThumbprintNode.InnerText;
            }

            // Сохранение во временную папку
            string directory = Path.Combine(Path.GetTempPath(), TempCertFolder);
            if (!Directory.Exists(directory))
            {
                Log.Info($"Создаётся временная директория для хранения скачанных сертификатов");
                Directory.CreateDirectory(directory);
            }

            // A random name per download keeps files from different entries from overwriting each
            // other before installation.
            string filepath = Path.Combine(directory, Path.GetRandomFileName());
            try
            {
                File.WriteAllBytes(filepath, certificateByteArray);
            }
            catch (Exception e)
            {

                Log.Error("Ошибка при сохранении списка отзывов сертификата во временной директории", e);
                return null;
            }

            return new InstallCertificate
            {
                Path = filepath,
                Selfsigned = selfsigned,
                Thumbprint = data
            };
        }

        /// <summary>
        /// Проверяет в хранилище наличие сертификата с пришедшим отпечатком
        /// </summary>
        /// <param name="x509Store"></param>
        /// <param name="thumbprint"></param>
        /// <returns></returns>
        private bool CertExistInStore(X509Store x509Store, string thumbprint)
        {
            byte[] thumbprintByteArray = DecodeHex(thumbprint);

            IntPtr thumbprintPtr = Marshal.AllocHGlobal(thumbprintByteArray.Length);

            try
            {
                Marshal.Copy(thumbprintByteArray, 0, thumbprintPtr, thumbprintByteArray.Length);
                var cryptBlob = new Win32.CryptoapiBlob
                                {
                                    cbData = thumbprintByteArray.Length,
                                    pbData = thumbprintPtr
                };

                IntPtr cryptBlobPointer = Marshal.AllocHGlobal(Marshal.SizeOf(cryptBlob));

                try
                {
                    Marshal.StructureToPtr(cryptBlob, cryptBlobPointer, false);

                    const uint encodingType = Win32.X509AsnEncoding | Win32.PkcsAsn7Encoding;

                    // CertFindSha1Hash compares the blob with each certificate's SHA-1 hash; the
                    // blob is marshalled into unmanaged memory because the native call takes a
                    // pointer.
                    IntPtr certHandle = Win32.CertFindCertificateInStore(
                        Win32.StoreHandle(x509Store),
                        encodingType,
                        0,
                        Win32.CertFindSha1Hash,
                        cryptBlobPointer,
                        IntPtr.Zero);

                    // Если сертификат не был найден
                    if (certHandle == IntPtr.Zero)
                        return false;

                    Win32.CertFreeCertificateContext(certHandle);

                    return true;

                }
                finally
                {
                    Marshal.FreeHGlobal(cryptBlobPointer);
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при преобразовании ключа.", e);
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(thumbprintPtr);
            }
        }

        private static bool CertificateMatchesThumbprint(byte[] data, string thumbprint)
        {
            try
            {
                using (var certificate = new X509Certificate2(data))
                {
                    // Thumbprint is uppercase hex, so case is ignored when comparing with the
                    // registry text.
                    return string.Equals(certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при чтении скачанного сертификата.", e);
                return false;
            }
        }

        private bool ThumbprintValid(byte[] data, string thumbprint)
        {
            // An empty hash fails verification, so a self-signed certificate is never installed
            // without one.
            if (string.IsNullOrEmpty(thumbprint))
            {
                Log.Error("Не указан хэш сертификата");
                return false;
            }
            // The downloaded file bytes are sent as Base64 to the registry helper, which checks
            // them against the expected hash.
            var base64Data = Convert.ToBase64String(data);
            var verificateResult = _registryHelper.VerifyHash(base64Data, thumbprint);
            return verificateResult;
        }

        private byte[] DownloadData(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Log.Error("Вместо адреса на вход поступила пустая строка!");
                return null;
            }

            byte[] inputByteArray;

            try
            {
                // WebClient is created per call and is not disposed; any failure, including a
                // malformed URL, is logged and returned as null.
                var wc = new WebClient();

                inputByteArray = wc.DownloadData(new Uri(url));
            }
            catch (Exception e)
            {
                string message = $"Ошибка при получении данных по адресу {url}";
                Log.Error(message, e);
                return null;
            }

            return inputByteArray;
        }
    }
}
