using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using DownloadPlugin.Abstract;
using DownloadPlugin.Entities;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DownloadPlugin.Properties;

namespace DownloadPlugin.Implementation
{
    /// <summary>
    /// Runs one registry update. It prepares a crypto session whose certificate has the expected
    /// name, downloads and checks the TSL, writes the registry XML files into a temporary
    /// directory, and then publishes them and mails a report.
    /// </summary>
    public class RegistryManager : IRegistryManager, IDisposable
    {
        /// <summary>
        /// The numeric values of this enum are the downloadMode values that CreateRegistry accepts.
        /// </summary>
        private enum DownloadMode
        {
            [Description("Загрузка реестра и обновление crl")] DownloadRegistryAndUpdateCrl,
            [Description("Только обновление crl")] JustUpdateCrl
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadPlugin));
        private const string GostR3411_2012_512 = "1.2.643.7.1.1.2.3";
        private readonly ICryptoDelegate _cryptoDelegate;
        private readonly IDataLoader _dataLoader;
        private readonly IMailReporter _mailReporter;
        private IRegistryBuilder _registryBuilder;
        private LoadWindow _loadWindow;
        private string _sourceDirName;
        public int IgneoredCaCount;
        private Report _report = new Report();

        public string SessionIdValue { get; set; }

        public int AllCertificatesCount { get; set; }

        public int AllCrlsCount { get; set; }

        public int DownloadedCertificateCount { get; set; }

        public int DownloadedCrlCount { get; set; }

        public List<string> IgnoredList { get; set; }

        public VisualDelegate VisualDelegate { get; set; }

        public string Title { get; set; }

        public int AllAdditionlaCertificates { get; set; }

        public int AllAdditionalCrls { get; set; }

        public int DownloadedAdditionalCertificateCount { get; set; }

        public int DownloadedAdditionalCrlCount { get; set; }
        public int AllCaCount { get; set; }

        private delegate void TextAppender(string text);

        private event TextAppender TextAppend;

        public RegistryManager(
            VisualDelegate visualDelegate,
            ICryptoDelegate cryptoDelegate,
            string title)
        {
            VisualDelegate = visualDelegate;
            _cryptoDelegate = cryptoDelegate;
            Title = title;
            AllCertificatesCount = 0;
            AllCrlsCount = 0;
            AllAdditionlaCertificates = 0;
            AllAdditionalCrls = 0;
            DownloadedCertificateCount = 0;
            DownloadedCrlCount = 0;
            DownloadedAdditionalCertificateCount = 0;
            DownloadedAdditionalCrlCount = 0;
            IgneoredCaCount = 0;

            _mailReporter = new MailReporter();
            _dataLoader = new DataLoader();

            // One load window is created per manager. Text sent through OnTextAppend is shown in
            // it.
            _loadWindow = new LoadWindow(VisualDelegate);
            TextAppend += _loadWindow.AddText;
            // The builder receives this manager, the same data loader and the window, so it shares
            // this run's state.
            _registryBuilder = new RegistryBuilder(this, _cryptoDelegate, _dataLoader, _loadWindow);
        }

        /// <summary>
        /// Runs when the builder reports an abort. Clearing _report also makes SendReport do
        /// nothing for this run.
        /// </summary>
        private void LoadWindowOnBreakLoad()
        {
            Log.Info("Форма загрузки была закрыта.");
            _registryBuilder = null;
            _report = null;
        }

        public CrResult CreateRegistry(int downloadMode)
        {
            Log.Info("Выполняется операция обновления реестра");
            var builder = new StringBuilder();
            builder.AppendLine("Параметры для выполнения обновления")
                .Append("sourceType : ").AppendLine(Settings.Default.sourceType.ToString())
                .Append("tslUrl : ").AppendLine(Settings.Default.tslUrl)
                .Append("fileCertUrls : ").AppendLine(Settings.Default.fileCertUrls)
                .Append("fileCrlUrls : ").AppendLine(Settings.Default.fileCrlUrls)
                .Append("downloadMode : ").AppendLine(Settings.Default.downloadMode.ToString())
                .Append("baseUrl : ").AppendLine(Settings.Default.baseUrl)
                .Append("targetUploadPath : ").AppendLine(Settings.Default.targetUploadPath)
                .Append("unloadedCrlAction : ").AppendLine(Settings.Default.unloadedCrlAction.ToString())
                .Append("closeWindow : ").AppendLine(Settings.Default.closeWindow.ToString())
                .Append("logLevel : ").AppendLine(Settings.Default.logLevel)
                .Append("mailServer : ").AppendLine(Settings.Default.mailServer)
                .Append("mailPort : ").AppendLine(Settings.Default.mailPort.ToString())
                .Append("mailFrom : ").AppendLine(Settings.Default.mailFrom)
                .Append("fileCheckConfig : ").AppendLine(Settings.Default.fileCheckConfig);
            Log.Info(builder.ToString());

            if (string.IsNullOrWhiteSpace(Settings.Default.targetUploadPath))
            {
                string msg = "Ошибка загрузки реестра TSL, сертификатов, CRL. Не задан путь сохранения для загружаемых файлов. Проверьте настройки плагина загрузки!";
                VisualDelegate.OnShowBaloonTip(Title, msg, ToolTipIcon.Error, 0);
                OnTextAppend(msg);
                return null;
            }

            var resultSession = GetSession();
            if (resultSession == null || resultSession.Success != CrPluginConst.SUCCESS)
            {
                const string msg = "Не удалось инициализировать сессию перед обновлением.";
                Log.Error(msg);
                _report.Errors.Add(msg);
                return new CrResult(CrPluginConst.ERROR, msg, string.Empty);
            }
            Log.Debug("Сертификат прошел проверку имени, сессия будет уничтожена.");

            _sourceDirName = Path.Combine(Path.GetTempPath(), "tempCertificates");
            try
            {
                // Each run starts with an empty tempCertificates directory. Every file written
                // there is later published by CopyFiles, so leftovers from an earlier run would be
                // copied as well.
                if (Directory.Exists(_sourceDirName))
                {
                    Directory.Delete(_sourceDirName, true);
                    // The pause gives the recursive delete time to settle before the directory is
                    // created again.
                    Thread.Sleep(1000);
                    Directory.CreateDirectory(_sourceDirName);
                    Log.Info("Очистка временной директории успешно завершена");
                }
                else
                {
                    Directory.CreateDirectory(_sourceDirName);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Ошибка при очистке временной директории {_sourceDirName}", e);
            }
            JObject registryContent = null;

            // ShowDialog blocks, so the window runs on its own thread while the load continues
            // here. WinForms needs an STA thread for it. IsBackground lets the process exit even
            // if the window is still open.
            var windowThread = new Thread(() =>
            {
                try
                {
                    _loadWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    Log.Warn("Форма загрузки была закрыта.", e);
                }
            })
            {
                IsBackground = true
            };
            windowThread.SetApartmentState(ApartmentState.STA);
            windowThread.Start();

            var needToCrlPublishing = true;

            try
            {
                // The int is matched against DownloadMode values: 0 downloads the TSL and updates
                // CRLs, and 1 only updates CRLs. Any other value matches no case, so
                // registryContent stays null and the method ends by returning null.
                switch (downloadMode)
                {
                    case (int)DownloadMode.DownloadRegistryAndUpdateCrl:
                        Log.Info("Выбран режим обновления:Загрузка реестра и обновление crl.");
                        var filePath = GetDownloadedFilePath();
                        if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                        {
                            Log.Info("Файл с реестром УЦ успешно загружен");
                            var msg = "Необходимо выполнить проверку ЭП TSL.";
                            Log.Info(msg);
                            OnTextAppend(msg);
                            var isValid = VerifyTslSign(filePath);
                            if (!isValid)
                            {
                                msg = "Проверка ЭП не пройдена. Будет использован ранее загруженный файл реестра.";
                                Log.Warn(msg);
                                OnTextAppend(msg);
                                // The signed download failed, so the copy on the upload share is
                                // fetched over the same local path and used in its place. A null
                                // path means that fetch failed and the run stops here.
                                filePath = GetLoadedTsl(filePath);
                                if (filePath == null)
                                {
                                    var error = "Не удалось получить ранее загруженный файл TSL, дальнейшая работа невозможна.";
                                    Log.Error(error);
                                    OnTextAppend(error);
                                    return new CrResult(CrPluginConst.ERROR, msg + " " + error, string.Empty);
                                }
                            }
                            msg = "Проверка ЭП пройдена успешно";
                            Log.Info(msg);
                            OnTextAppend(msg);
                            if (_registryBuilder != null)
                            {
                                registryContent = _registryBuilder.CreateRegistryFromTslXml(filePath);
                                if (_registryBuilder.IsAborted())
                                {
                                    LoadWindowOnBreakLoad();
                                }
                            }
                            if (registryContent != null)
                            {
                                // The index result replaces needToCrlPublishing, and
                                // CreateNewRegistry then ANDs its own result onto it. With the
                                // initial true, a failure in either file ends as false and blocks
                                // publishing.
                                needToCrlPublishing = CreateRegistryIndex(registryContent, needToCrlPublishing);
                                needToCrlPublishing = CreateNewRegistry(registryContent, needToCrlPublishing);
                            }
                        }
                        else
                        {
                            var msg = "Ошибка загрузки реестра TSL, сертификатов, CRL. Не удалось загрузить файл реестра аккредитованных УЦ Минкомсвязи(TSL). Проверьте доступ к сети \"Интернет\", проверьте лог приложения.";
                            VisualDelegate.OnShowBaloonTip(Title, msg, ToolTipIcon.Error, 0);
                            Log.Error(msg);
                            OnTextAppend(msg);
                        }
                        break;
                    case (int)DownloadMode.JustUpdateCrl:
                        Log.Info("Выбран режим обновления:Только обновление crl.");
                        if (_registryBuilder != null)
                        {
                            // A null path is passed in this mode, so no TSL is downloaded or
                            // verified here.
                            registryContent = _registryBuilder.CreateRegistryFromTslXml(null);
                            if (_registryBuilder.IsAborted())
                            {
                                LoadWindowOnBreakLoad();
                            }
                        }
                        if (registryContent != null)
                        {
                            needToCrlPublishing = CreateRegistryIndex(registryContent, needToCrlPublishing);
                            needToCrlPublishing = CreateNewRegistry(registryContent, needToCrlPublishing);
                        }
                        else
                        {
                            // Returns before the report counters are filled, but the finally block
                            // still closes the window.
                            return null;
                        }
                        break;
                }

                // The registry JSON is still returned with the error so the caller keeps the
                // content that was built.
                if (!needToCrlPublishing)
                {
                    Log.Error("При сохранении реестра произошла ошибка, копирование на сетевой ресурс не будет произведено");
                    _report.Errors.Add("При сохранении реестра произошла ошибка, копирование на сетевой ресурс не будет произведено");
                    return new CrResult(CrPluginConst.ERROR, "При сохранении реестра произошла ошибка, копирование на сетевой ресурс не будет произведено",
                        registryContent?.ToString());
                }

                // LoadWindowOnBreakLoad sets _report to null when the user aborts the load. That
                // state returns null here, and the counter copy below is skipped.
                if (_report == null)
                {
                    return null;
                }
            }
            finally
            {
                // The window is closed and released only when the closeWindow setting is on.
                // Otherwise it stays open after the method returns.
                if (Settings.Default.closeWindow)
                {
                    try
                    {
                        if (_loadWindow != null && !_loadWindow.IsDisposed)
                        {
                            // The window belongs to windowThread, so Close is marshalled there
                            // through Invoke instead of being called from this thread.
                            _loadWindow.Invoke(new MethodInvoker(() => { _loadWindow.Close(); }));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("Произошла ошибка при закрытии окна по окончании загрузки", e);
                    }
                    try
                    {
                        _loadWindow = null;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Произошла ошибка при освобождении окна по окончании загрузки", e);
                    }
                }
            }

            // Copies the counters gathered on this instance during the run into the report that
            // SendReport mails.
            _report.AllAdditionalCrls = AllAdditionalCrls;
            _report.AllAdditionlaCertificates = AllAdditionlaCertificates;
            _report.AllCertificatesCount = AllCertificatesCount;
            _report.AllCrlsCount = AllCrlsCount;
            _report.DownloadedAdditionalCertificateCount = DownloadedAdditionalCertificateCount;
            _report.DownloadedAdditionalCrlCount = DownloadedAdditionalCrlCount;
            _report.DownloadedCertificateCount = DownloadedCertificateCount;
            _report.DownloadedCrlCount = DownloadedCrlCount;
            _report.IgneoredCaCount = IgneoredCaCount;

            // Success is reported only when a registry was built. The result carries the registry
            // JSON as its data.
            return registryContent == null ? null : new CrResult(CrPluginConst.SUCCESS, "Реестр успешно обновлён", registryContent.ToString());
        }

        private bool VerifyTslSign(string tslFilePath)
        {
            // The content is the base64 of the file path, not of the file bytes. With contentType
            // FILE the crypto service reads the file from that path itself.
            var sParams = new Dictionary<string, string>
            {
                {"sessionId", SessionIdValue},
                {"content", Convert.ToBase64String(Encoding.UTF8.GetBytes(tslFilePath))},
                {"contentType", ((int) CrParameters.ContentType.FILE).ToString()}
            };
            var resultVerify = _cryptoDelegate.VerifyXml(sParams);
            Log.InfoFormat("Результат проверки ЭП : {0}", resultVerify);
            // The signature counts as valid only when the call succeeded and ParseVerifyResult
            // accepts its data.
            return resultVerify != null && resultVerify.Success == CrPluginConst.SUCCESS 
                   && ParseVerifyResult(resultVerify);
        }

        private static bool ParseVerifyResult(CrResult res)
        {
            try
            {
                Log.Info("*** Парсинг результата проверки ЭП ***");
                // The crypto service reply is expected to carry result.signatures as an array. If
                // "result" is missing, the indexer throws and the catch below returns false.
                var verification = (JArray)JObject.Parse(res.Data)["result"]["signatures"];
                if (verification == null)
                {
                    Log.Error("Не найдены ЭП у файла TSL.");
                    return false;
                }
                Log.DebugFormat("Блок ЭП: {0}", verification);
                // The TSL is accepted only with exactly one signature. Zero or two or more
                // signatures are both rejected.
                if (verification.Count != 1)
                {
                    Log.Error("В документе должна быть одна ЭП.");
                    return false;
                }
                // A signature_status of 0 is the only value treated as valid. A missing or
                // non-numeric status throws and also yields false.
                var status = Convert.ToInt32(verification[0]["signature_status"].ToString());
                if (status != 0)
                {
                    Log.Error("ЭП недействительна!");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("При проверке статуса ЭП TSL произошла ошибка", e);
                return false;
            }
            Log.Info("*** Проверка ЭП реестра успешно завершена. ***");
            return true;
        }

        private string GetLoadedTsl(string tslFilePath)
        {
            Log.InfoFormat("Будет произведена загрузка файла TSL по unc-пути {0}.", Settings.Default.targetUploadPath);
            var targetPath = "";
            try
            {
                // Only the separator between the share and the file name depends on the setting.
                // For example, "\\srv\share" and "\\srv\share\" both give
                // "\\srv\share\TSLExt.1.0.xml".
                if (Settings.Default.targetUploadPath.EndsWith("\\"))
                {
                    targetPath = Settings.Default.targetUploadPath + "TSLExt.1.0.xml";
                }
                else
                {
                    targetPath = Settings.Default.targetUploadPath + @"\" + "TSLExt.1.0.xml";
                }
                // This writes over the file at tslFilePath, so the rejected download is replaced
                // by the copy from the upload share. Any exception makes the method return null.
                _dataLoader.DownloadFile(targetPath, tslFilePath);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось загрузить файл: " + targetPath, e);
                tslFilePath = null;
            }
            Log.Info("Загрузка успешно завершена.");
            return tslFilePath;
        }

        private bool CreateNewRegistry(JObject registry, bool shouldCopy)
        {
            var regContent = _registryBuilder.CreateNewRegistry(registry);
            var regXml = JsonConvert.DeserializeXmlNode(regContent.ToString());
            if (regXml != null)
            {
                Log.DebugFormat("Получена XML для {0} : {1}", "Registry.2.0.xml", regXml.InnerXml);
                var saved = SaveRegistryXml(regXml, "Registry.2.0.xml");
                // The flag stays false once false, so a failure reported by CreateRegistryIndex is
                // kept even when this file saves.
                shouldCopy = shouldCopy && saved;
                if (!saved)
                {
                    string msg = string.Format("Не удалось создать файл {0}", "Registry.2.0.xml");
                    Log.Error(msg);
                    _report.Errors.Add(msg);
                }
            }
            return shouldCopy;
        }

        private bool CreateRegistryIndex(JObject registry, bool shouldCopy)
        {
            string registryUrl = GetBaseUrl() + "Registry.2.0.xml";
            string tslUrl = GetBaseUrl() + "TSLExt.1.0.xml";

            var index = _registryBuilder.CreateRegistryIndex(registry, registryUrl, tslUrl);
            // DeserializeXmlNode needs the JSON to have a single root property, which becomes the
            // XML root element.
            var indexXml = JsonConvert.DeserializeXmlNode(index.ToString());
            if (indexXml != null)
            {
                Log.DebugFormat("Получена XML для {0} : {1}", "RegistryIndex.xml", indexXml.InnerXml);
                // The incoming flag is overwritten rather than combined, so this returns the
                // outcome of this save alone.
                shouldCopy = SaveRegistryXml(indexXml, "RegistryIndex.xml");
                if (!shouldCopy)
                {
                    var errorMessage = $"Не удалось создать файл {"RegistryIndex.xml"}";
                    Log.Error(errorMessage);
                    _report.Errors.Add(errorMessage);
                    return false;
                }

            }
            return shouldCopy;
        }


        private bool SaveRegistryXml(XmlDocument xmlRegistry, string fileName)
        {
            // Files always go into tempCertificates, the directory CopyFiles later publishes.
            // FileMode.Create overwrites an existing file of the same name.
            var pathToSaveRegistry = Path.Combine(Path.GetTempPath(), "tempCertificates", fileName);
            Log.InfoFormat("Выполняется сохранение файла {0}", fileName);
            try
            {
                FileStream fStream = new FileStream(pathToSaveRegistry, FileMode.Create);
                XmlTextWriter textWriterValue = new XmlTextWriter(fStream, Encoding.UTF8)
                {
                    Formatting = System.Xml.Formatting.Indented
                };
                xmlRegistry.WriteContentTo(textWriterValue);
                textWriterValue.Flush();
                fStream.Flush();
                fStream.Close();
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при сохранении файла", e);
                return false;
            }
            Log.Info(string.Format("Файл успешно создан. Временный путь: {0}", pathToSaveRegistry));
            return true;
        }
        public string GetDownloadedFilePath()
        {
            if (Settings.Default.tslUrl != null)
            {
                var msg = string.Format(
                    "Выполняется загрузка файла {0}. Адрес для загрузки: {1}",
                    "TSLExt.1.0.xml",
                    Settings.Default.tslUrl);
                OnTextAppend(msg);
                Log.Info(msg);

                // A null tslUrl is handled by the outer check. This catches empty and
                // whitespace-only values.
                if (string.IsNullOrWhiteSpace(Settings.Default.tslUrl))
                {
                    var message = "Не указан адрес для загрузки реестра аккредитованных УЦ";
                    Log.Error(message);
                    OnTextAppend(message);
                    return null;
                }

                string targetPath = null;
                try
                {
                    targetPath = Path.Combine(Path.GetTempPath(), "tempCertificates", "TSLExt.1.0.xml");
                    _dataLoader.DownloadFile(Settings.Default.tslUrl, targetPath);
                }
                catch (Exception exception)
                {
                    const string error = "Ошибка при загрузке реестра УЦ";
                    Log.Error(error, exception);
                    OnTextAppend(error);
                    _report.Errors.Add(error);

                    // Returns the path even when the download throws. CreateRegistry goes on only
                    // if a file actually exists at that path.
                    return targetPath;
                }

                var message1 = string.Format("Файл с реестром УЦ успешно загружен. Расположение: {0}", targetPath);
                Log.Info(message1);
                OnTextAppend(message1);

                return targetPath;
            }
            Log.Error("Проблема с настройкой, отвечающей за адрес загрузки");
            return null;
        }

        private CrResult GetSession()
        {

            // An existing session is reused only when CheckSession succeeds and reports isAlive =
            // true. Otherwise a new session is initialised.
            if (!string.IsNullOrEmpty(SessionIdValue))
            {
                var checkSessionResult = CheckSession();
                if (checkSessionResult.Success == CrPluginConst.SUCCESS)
                {
                    JObject data = JObject.Parse(checkSessionResult.Data);
                    if (data != null && data["isAlive"] != null && data["isAlive"].Value<bool>())
                    {
                        return checkSessionResult;
                    }
                }
            }

            var result = InitCryptoSession();
            if (result == null)
            {
                const string msg = "Ошибка при получении данных от Криптосервера во время инициализации.";
                _report.Errors.Add(msg);
                return new CrResult(CrPluginConst.ERROR, msg, "");
            }

            if (result.Success != CrPluginConst.SUCCESS)
            {
                string msg = string.Format(
                    "Ошибка при инициализации сессии. Сообщение: {0}. Данные: {1}",
                    result.Message,
                    result.Data);
                Log.Error(msg);
                VisualDelegate.OnShowBaloonTip(Title, "Ошибка при инициализации сессии", ToolTipIcon.Error, 0);
                _report.Errors.Add(msg);

                return new CrResult(CrPluginConst.ERROR, result.Message, result.Data);
            }
            try
            {
                JObject certInfo = JObject.Parse(result.Data);
                var subject = certInfo.Property("subject").Value.ToString();
                Log.Info(string.Format("Значение subject, которое было получено в результате инициализации:{0}", subject));
                var newSessionIdValue = certInfo.Property("sessionId").Value.ToString();
                // Reads the values of PKCS#9 unstructuredName (1.2.840.113549.1.9.2) from the
                // subject. These are checked as an alternative to the CN.
                var propertiesResult = _cryptoDelegate.GetX509NameValueList(new Dictionary<string, string>
                {
                    { "x509Name", subject },
                    { "oid", "1.2.840.113549.1.9.2" }
                });
                if (propertiesResult.Success == CrPluginConst.SUCCESS)
                {
                    Log.Info("Проверка имени владельца");
                    var cert = certInfo.Property("cn").Value.ToString();
                    // The session's certificate is accepted if either its CN or any
                    // unstructuredName value equals "Crypto+ Download Service" exactly, with case
                    // counted.
                    if ("Crypto+ Download Service".Equals(cert) ||
                        JArray.Parse(propertiesResult.Data).Any(val => "Crypto+ Download Service".Equals(val.ToString())))
                    {
                        Log.Info("Проверка имени владельца пройдена");
                        // SessionIdValue is replaced only after the name check passes. On a
                        // mismatch, the new session is killed and the previous id is left as it
                        // was.
                        SessionIdValue = newSessionIdValue;
                        Log.Info(string.Format("Инициализация сессии для подписания реестра выполнена успешно, идентификатор сессии: {0}", SessionIdValue));
                        return result;
                    }
                    Log.Error("Не найдено значение Crypto+ Download Service");
                }
                else
                {
                    Log.Error(propertiesResult.Message);
                }
                var msg = string.Format("Проверка имени не пройдена, формирование реестра невозможно. Значение subject, которое было получено в результате инициализации:{0}", subject);
                Log.Error(msg);
                _report.Errors.Add(msg);
                // Ends the session just opened, not SessionIdValue, so a rejected certificate
                // leaves no session open on the crypto service.
                KillSession(newSessionIdValue);
                const string funcResult = "Ошибка загрузки реестра TSL, сертификатов, CRL. Сертификат по умолчанию не содержит верное значение в имени владельца. Для загрузки должен использоваться сертификат с CN/UnstructuredName = Crypto+ Download Service";
                Log.InfoFormat("Пользователю будет выдано сообщение {0}", funcResult);
                VisualDelegate.OnShowBaloonTip(Title, funcResult, ToolTipIcon.Error, 0);
                return new CrResult(CrPluginConst.ERROR, msg, "");
            }
            catch (Exception e)
            {
                var msg = String.Format("Ошибка при чтении данных из ответа Криптосервера после инициализации. Cодержимое ответа: {0}", result.Data);

                Log.Error(msg, e);
                return new CrResult(CrPluginConst.ERROR, msg, "");
            }
        }

        private CrResult CheckSession()
        {
            try
            {
                Log.InfoFormat("Выполняется операция проверки сессии с идентификатором {0}", SessionIdValue);
                return _cryptoDelegate.CheckSession(SessionIdValue);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при проверке криптосессии", ex);
                return new CrResult(CrPluginConst.ERROR, "Ошибка при проверке криптосессии", "");
            }
        }

        /// <summary>
        /// Clears SessionIdValue even when ending the session fails, so the next GetSession
        /// initialises a new session.
        /// </summary>
        private void KillSession()
        {
            if (string.IsNullOrEmpty(SessionIdValue))
            {
                return;
            }
            KillSession(SessionIdValue);
            SessionIdValue = string.Empty;
        }

        /// <summary>
        /// An empty id is ignored. A failure to end the session is only logged.
        /// </summary>
        private void KillSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            var param = new Dictionary<string, string>
            {
                { "sessionId", sessionId },
                { "systemId", "Плагин обновления сертификатов" }
            };
            var result = _cryptoDelegate.KillSession(param);
            if (result != null && result.Success == CrPluginConst.SUCCESS)
            {
                Log.Info(string.Format("Сессия с идентификатором {0} успешно завершена.", sessionId));
            }
            else
            {
                Log.Error(string.Format("При завершении сессии с идентификатором {0} произошла ошибка.", sessionId));
            }
        }

        private CrResult InitCryptoSession()
        {
            Log.Info("Выполянется инициализация криптографической сессии");
            try
            {

                // Requests a forced initialisation with the default certificate. The remaining
                // keys are sent as null.
                var dictionary = new Dictionary<string, string>
                {
                    {"useDefault", bool.TrueString},
                    {"revocationFlag", null},
                    {"revocationMode", null},
                    {"signExtensions", null},
                    {"signFlag", null},
                    {"verificationFlag", null},
                    {"systemId", "Crypto+ Download Service"},
                    {"checkQualifiedMode", null},
                    {"forceInit", bool.TrueString}
                };
                return _cryptoDelegate.CryptoInit(dictionary);
            }
            catch (Exception ex)
            {
                const string str = "Ошибка при инициализации криптосессии";
                Log.Error(str, ex);
                _report.Errors.Add(str);
            }
            // Null tells GetSession that initialisation threw, as opposed to returning a failed
            // result.
            return null;
        }

        public CrResult SignFile(string fileName, bool xmlSign = false)
        {
            // A session is obtained before the file is checked, so a missing file can still leave
            // a live session behind.
            var sessionIdResult = GetSession();
            string filePath = Path.Combine(Path.GetTempPath(), "tempCertificates", fileName);
            if (!File.Exists(filePath))
            {
                var msg = string.Format("Файл {0} не найден, подписание не возможно", filePath);
                Log.Error(msg);
                return new CrResult(CrPluginConst.ERROR, msg, string.Empty);
            }
            if (sessionIdResult == null || sessionIdResult.Success == CrPluginConst.ERROR)
            {
                const string msg = "Не удалось инициализировать сессию. Подписание невозможно.";
                Log.Error(msg);
                return new CrResult(CrPluginConst.ERROR, msg, string.Empty);
            }
            Log.InfoFormat("Выполняется подписание файла {0}", fileName);
            CrResult result;
            // With xmlSign, an enveloped XMLDSig is written back over the file itself. Otherwise a
            // detached PKCS#7 signature is saved to disk next to the file.
            if (xmlSign)
            {
                Log.Info("Тип подписи XMLDSig enveloped");
                var sParams = new Dictionary<string, string>
                {
                    {"sessionId", SessionIdValue},
                    {"content", Convert.ToBase64String(Encoding.UTF8.GetBytes(filePath))},
                    {"contentType", ((int) CrParameters.ContentType.FILE).ToString()},
                    {"saveOnDisk", true.ToString()},
                    {"overwrite", true.ToString()}
                };
                result = _cryptoDelegate.SignXml(sParams);
            }
            else
            {
                Log.Info("Тип подписи отделенная pkcs7");
                var sParams = new Dictionary<string, string>
                {
                    {"sessionId", SessionIdValue},
                    {"content", Convert.ToBase64String(Encoding.UTF8.GetBytes(filePath))},
                    {"contentType", ((int) CrParameters.ContentType.FILE).ToString()},
                    {"saveOnDisk", true.ToString()},
                    {"searchFile", false.ToString()},
                    { "attached", false.ToString()}
                };
                result = _cryptoDelegate.Sign(sParams);
            }

            // Callers see three outcomes: an ERROR result when the service returned nothing (the
            // session is also ended), the service result on success, and null when the service
            // reported a failure.
            if (result == null)
            {
                const string msg = "Подписание реестра не было произведено. Криптосервер вернул пустой объект";
                Log.Error(msg);
                _report.Errors.Add(msg);
                KillSession();
                return new CrResult(CrPluginConst.ERROR, msg, string.Empty);
            }
            if (result.Success == CrPluginConst.SUCCESS)
            {
                Log.Info("Подписание прошло успешно");
                return result;
            }
            var errorMessage = string.Format("Подписание не было произведено. Сообщение: {0}. Данные: {1}", result.Message, result.Data);
            Log.Error(errorMessage);
            _report.Errors.Add(errorMessage);
            return null;
        }

        /// <summary>
        /// Hashes the base64 content with GOST R 34.11-2012 (512-bit) and returns the service's
        /// base64 answer decoded as UTF-8 text. Both failure paths return an empty string.
        /// </summary>
        public string CalcHash(string base64Content)
        {
            var sessionIdResult = GetSession();
            if (sessionIdResult == null || sessionIdResult.Success == CrPluginConst.ERROR)
            {
                const string msg = "Не удалось инициализировать сессию. Подписание невозможно.";
                Log.Error(msg);
                return "";
            }
            Log.InfoFormat("Выполняется вычисление хэша");
            var sParams = new Dictionary<string, string>
            {
                { "sessionId", SessionIdValue },
                { "content", base64Content },
                { "contentType", ((int)CrParameters.ContentType.BASE64).ToString() },
                { "hashAlgorithm", GostR3411_2012_512 }
            };
            // sessionIdResult is reused here to hold the hash result.
            sessionIdResult = _cryptoDelegate.CalcHash(sParams);
            if (sessionIdResult.Success == CrPluginConst.SUCCESS)
            {
                Log.Info("Вычисление хэша прошло успешно");
                return Encoding.UTF8.GetString(Convert.FromBase64String(sessionIdResult.Data));
            }
            var errorMessage = string.Format("Вычисление хэша не было произведено. Сообщение: {0}. Данные: {1}", sessionIdResult.Message, sessionIdResult.Data);
            Log.Error(errorMessage);
            _report.Errors.Add(errorMessage);
            return "";
        }
        
        public void SendReport()
        {
            if (_report == null)
            {
                return;
            }
            // The mail is sent as an error report if any error was recorded during the run, even
            // one that did not stop it.
            var messageType = _report.Errors.Count > 0 ? MessageType.Error : MessageType.Info;
            if (_mailReporter.SendReport(messageType, _report))
            {
                VisualDelegate.OnShowBaloonTip(Title, "Информация о результате выполнения загрузки реестра TSL, сертификатов, CRL отправлена на почтовый ящик " + Settings.Default.mailTo, ToolTipIcon.Info, 0);
            }
            else
            {
                VisualDelegate.OnShowBaloonTip(Title, "Предупреждение: Не удалось отправить информацию о результате выполнения загрузки реестра TSL, сертификатов, CRL на почтовый ящик " + Settings.Default.mailTo + ". Проверьте настройки плагина загрузки и лог приложения", ToolTipIcon.Warning, 0);
            }
        }

        public bool CopyFiles()
        {
            var str = "Производится копирование загруженных данных на сетевой ресурс...";
            Log.Info(str);
            VisualDelegate.OnShowBaloonTip(Title, str, ToolTipIcon.Info, 0);

            // _sourceDirName is set only by CreateRegistry, so CopyFiles depends on that having
            // run first.
            if (!Directory.Exists(_sourceDirName))
            {
                var msg = "Ошибка загрузки реестра TSL, сертификатов, CRL. Копирование файлов невозможно. Отсутствует или нет доступа к временному каталогу для загрузки файлов. Проверьте лог приложения.";
                VisualDelegate.OnShowBaloonTip(Title, msg, ToolTipIcon.Error, 0);
                msg = msg + " " + _sourceDirName;
                _report.Errors.Add(msg);
                Log.Error(msg);

                return false;
            }

            // The additional folder is filled before the main copy. Failures there are recorded
            // but do not stop copying to targetUploadPath.
            if (!string.IsNullOrEmpty(Settings.Default.additionalUploadPath))
            {
                CopyToAdditionalFolder(_sourceDirName, Settings.Default.additionalUploadPath);
            }

            try
            {
                CrUtils.DirectoryCopy(_sourceDirName, Settings.Default.targetUploadPath, true, false);
                str = "Перенос файлов на сетевой ресурс успешно завершён";
                Log.Info(str);
                VisualDelegate.OnShowBaloonTip(Title, str, ToolTipIcon.Info, 0);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(
                    "Ошибка загрузки реестра TSL, сертификатов, CRL. Произошла ошибка во время копирования данных на сетевой ресурс. Проверьте лог приложения.", e);
                _report.Errors.Add(
                    "Ошибка загрузки реестра TSL, сертификатов, CRL. Произошла ошибка во время копирования данных на сетевой ресурс. Проверьте лог приложения.");
                VisualDelegate.OnShowBaloonTip(Title,
                    "Ошибка загрузки реестра TSL, сертификатов, CRL. Произошла ошибка во время копирования данных на сетевой ресурс. Проверьте лог приложения.",
                    ToolTipIcon.Error, 0);
                return false;
            }
        }

        private void CopyToAdditionalFolder(string source, string target)
        {
            Log.Info("Указан дополнительный каталог для копирования сертификатов и СОС: " + target);

            if (!Directory.Exists(target))
            {
                try
                {
                    Directory.CreateDirectory(target);
                }
                catch (Exception e)
                {
                    string message = "Предупреждение: Не удается создать дополнительный каталог для копирования сертификатов и CRL! Проверьте настройки плагина загрузки!";
                    VisualDelegate.OnShowBaloonTip(Title, message, ToolTipIcon.Warning, 0);
                    message = message + "Путь до каталога: " + target;
                    Log.Warn(message, e);
                    _report.Warnings.Add(message);
                    return;
                }
            }
            string str = "Производится копирование сертификатов и CRL в дополнительный каталог: " + target;
            Log.Info(str);
            VisualDelegate.OnShowBaloonTip(Title, str, ToolTipIcon.Info, 0);
            try
            {
                // Only subdirectories of the source are scanned. Files directly in
                // tempCertificates, such as the registry XML files, are never copied to the
                // additional folder.
                foreach (var dir in Directory.GetDirectories(source))
                {
                    CopyCrlAndCert(dir, target);
                }
            }
            catch (Exception e)
            {
                string message = "Не удалалось скопировать файлы в дополнительный каталог " + target;
                Log.Info(str, e);
                _report.Errors.Add(message);
            }
        }

        private void CopyCrlAndCert(string source, string target)
        {
            // Extensions are compared in lower case, so ".CER" and ".Crl" match as well.
            var ext = new[] { ".cer", ".crl" };
            IEnumerable<string> files;
            try
            {
                files = Directory.GetFiles(source).Where(file => ext.Contains(Path.GetExtension(file).ToLowerInvariant()));
            }
            catch (Exception)
            {
                Log.ErrorFormat("Нет доступа к каталогу {0}", source);
                return;
            }
            foreach (var file in files)
            {
                try
                {
                    // All matching files from every subdirectory land flat in one target folder.
                    // Files with the same name overwrite each other, and the last one copied wins.
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Не удалось скопировать файл {0} в папку {1}. {2}", file, target, e.Message);
                }
            }
        }

        public void AddWarning(string msg)
        {
            _report.Warnings.Add(msg);
        }

        public string GetBaseUrl()
        {
            string baseUrl = Settings.Default.baseUrl;
            if (baseUrl.Length == 0 || (baseUrl[baseUrl.Length - 1] != '\\' && baseUrl[baseUrl.Length - 1] != '/'))
                return baseUrl + "/";
            return baseUrl;
        }

        protected virtual void OnTextAppend(string text)
        {
            if (TextAppend != null)
                TextAppend(text);
        }

        /// <summary>
        /// Disposing ends the current crypto session.
        /// </summary>
        public void Dispose()
        {
            KillSession();
        }
    }
}
