using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using log4net;
using Newtonsoft.Json.Linq;
using UpdatePlugin.Properties;

namespace UpdatePlugin
{
    public class RegistryHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatePlugin));

        private const string CheckConfigVersionXmlPath = "RegistryIndex/CheckConfigVersion";
        private const string PathXmlTslUrl = "RegistryIndex/TslUrl";
        private const string PathXmlCheckConfigUrl = "RegistryIndex/CheckConfigUrl";
        private const string PathXmlSignUrl = "RegistryIndex/SignUrl";
        private const string RegistryDateInIndex = "RegistryIndex/RegistryDate";
        private const string CurrentRegistryDate = "Root/RegistryDate";
        private const string TslIdXmlPath = "RegistryIndex/TslId";

        private const string RegistryDirName = "Registry";
        private const string SignUrlCheckConfigPath = "CheckConfig/SignUrl";
        private const string GostR3411_2012_512 = "1.2.643.7.1.1.2.3";

        private readonly List<string> _verifyRdnList;

        private readonly Func<string, byte[]> _downloadData;
        private readonly ICryptoDelegate _cryptoDelegate;
        private readonly VisualDelegate _visualDelegate;
        private readonly string _title;

        private string SessionIdValue { get; set; }
        /// <summary>
        /// This directory holds each downloaded file and its .p7s. It is also where
        /// NeedUpdateRegistry reads Registry.2.0.xml.
        /// </summary>
        public string RegistryTempPath { get; private set; }

        public RegistryHelper(ICryptoDelegate cryptoDelegate, VisualDelegate visualDelegate, string title, Func<string, byte[]> downloadData)
        {
            // These are the subject attribute names under which the signer name is looked for in
            // VerifySign.
            _verifyRdnList = new List<string> { "cn", "UnstructuredName", "1.2.840.113549.1.9.2" };

            try
            {
                // The OID's friendly name, where the platform knows it, is also accepted as an RDN
                // name. An unknown OID throws CryptographicException, and the list then keeps only
                // the three fixed names.
                _verifyRdnList.Add(System.Security.Cryptography.Oid.FromOidValue("1.2.840.113549.1.9.2", OidGroup.All).FriendlyName);
            }
            catch (CryptographicException) { }

            RegistryTempPath = Path.Combine(Path.GetTempPath(), RegistryDirName);
            _cryptoDelegate = cryptoDelegate;
            _visualDelegate = visualDelegate;
            _downloadData = downloadData;

            _title = title;
        }

        public bool ReadRegistryIndex(out XmlDocument document, bool needCheckRegistry = true)
        {
            Log.InfoFormat("---- Начинается загрузка и обработка файла '{0}' ----", "RegistryIndex.xml");

            string message;
            // Download, parse or signature failure is raised as UpdateRegistryException carrying
            // the user-facing message.
            if (!ReadXmlDocument("RegistryIndex.xml", PathXmlSignUrl, out document, out message))
            {
                throw new UpdateRegistryException(message);
            }

            var result = CheckCurrentConfiguration(document, needCheckRegistry);

            Log.InfoFormat("----Обработка файла '{0}' завершена----", "RegistryIndex.xml");

            //Если не требуется проверка реестров - результат загрузки = false, если требуется, то true, если была необходимость загрузки
            return needCheckRegistry && result;
        }

        public bool LoadXmlDocument(string filePath, string fileName, out XmlDocument document, out string message)
        {
            // The document is created before loading, so on failure the caller gets an empty
            // document together with false.
            document = new XmlDocument();
            try
            {
                document.Load(filePath);
                message = $"Чтение файла '{fileName}' успешно завершено";
                Log.Info(message);
                return true;
            }
            catch (Exception ex)
            {
                message = $"Обновление сертификатов и CRL невозможно. Произошла ошибка при чтении файла \"{fileName}\". Обратитесь к администратору для проверки лога приложения.";
                Log.Error(message, ex);
                return false;
            }
        }

        public bool ReadXmlDocument(string fileName, string signUrlPath, out XmlDocument document, out string message)
        {
            var reglink = Settings.Default.updateUrl;

            // This ensures exactly one separator before the file name. For example, "updates"
            // becomes "updates/RegistryIndex.xml", and an empty setting gives
            // "/RegistryIndex.xml".
            if (reglink.Length == 0 || (reglink[reglink.Length - 1] != '\\' && reglink[reglink.Length - 1] != '/'))
            {
                reglink = reglink + "/";
            }
            reglink = reglink + fileName;

            var downloadFilePath = DownloadAndSaveFile(out message, reglink, fileName);

            if (downloadFilePath == null)
            {
                document = null;
                return false;
            }

            //Чтение файла
            if (!LoadXmlDocument(downloadFilePath, fileName, out document, out message))
            {
                return false;
            }

            Log.Info("Выполняется проверка ЭП файла" + fileName);

            //Проверка на отделенную подпись
            var signUrlNode = document.SelectSingleNode(signUrlPath);
            bool isXmlSignature = false;
            // A missing or blank SignUrl node means the signature is expected to be enveloped
            // inside the XML itself.
            if (signUrlNode == null || string.IsNullOrWhiteSpace(signUrlNode.InnerText))
            {
                message = "Тип подписи XMLDSig enveloped";
                Log.Info(message);
                isXmlSignature = true;
            }
            else
            {
                //Загрузка файла подписи
                var signFileUrl = signUrlNode.InnerText;
                Log.DebugFormat("Расположение файла ЭП: {0}", signFileUrl);
                // The detached signature is saved next to the file as fileName + ".p7s".
                // VerifySign receives no signature here, so its request carries searchFile
                // instead.
                var signFilePath = DownloadAndSaveFile(out message, signFileUrl, fileName + ".p7s");
                if (signFilePath == null)
                {
                    Log.Error("Не удалось скачать файл ЭП");
                    return false;
                }
            }
            // The string sent for verification is the base64 of the saved file's path, not of its
            // bytes. It is passed with content type 2.
            var content = Convert.ToBase64String(Encoding.UTF8.GetBytes(downloadFilePath));
            var resultVerify = VerifySign(content, 2, isXmlSignature);
            // The session is ended after every verification, so the next VerifySign or VerifyHash
            // opens a new one through GetSession.
            KillSession();
            if (!resultVerify)
            {
                message = $"Обновление сертификатов и CRL невозможно. Проверка ЭП не пройдена или значение имени сертификата, с помощью которого сформирована ЭП для {fileName}," +
                          " отличается от CN/UnstructuredName = \"Crypto+ Download Service\". Обратитесь к администратору для проверки настроек плагина загрузки.";
                Log.Error(message);
                return false;
            }

            return true;
        }

        public string DownloadAndSaveFile(out string message, string downloadUrl, string fileName)
        {
            //Скачивание файла
            Log.Info($"Выполняется загрузка  по адресу '{downloadUrl}'");
            var data = _downloadData(downloadUrl);
            // Null and empty data are both treated as a failed download. The method returns null
            // with the user message already set.
            if (data == null || data.Length == 0)
            {
                message = $"Обновление сертификатов и CRL невозможно. Не удалось загрузить файл \"{fileName}\", необходимый для выполнения функции обновления сертификатов и CRL. Обратитесь к администратору для проверки настроек плагинов загрузки и обновления/синхронизации";
                return null;
            }

            try
            {
                if (!Directory.Exists(RegistryTempPath))
                {
                    Directory.CreateDirectory(RegistryTempPath);
                }
                var downloadFilePath = Path.Combine(RegistryTempPath, fileName);
                if (File.Exists(downloadFilePath))
                {
                    Log.WarnFormat("Файл '{0}' уже существует во временной директории, будет перезаписан", fileName);
                }
                // An existing file with the same name is overwritten, after the warning above.
                File.WriteAllBytes(downloadFilePath, data);
                message = $"Файл '{fileName}' успешно сохранён во временной директории. Расположение: '{downloadFilePath}'";
                Log.Info(message);

                return downloadFilePath;
            }
            catch (Exception ex)
            {
                message = $"Обновление сертификатов и CRL невозможно. Произошла ошибка при сохранении файла \"{fileName}\". Обратитесь к администратору для проверки лога приложения.";
                Log.Error(message, ex);
                return null;
            }
        }


        private bool CheckCurrentConfiguration(XmlDocument registryIndex, bool needCheckRegistry = true)
        {
            // This goes two directory levels up from the assembly that called this method. That
            // assembly is this plugin, since only ReadRegistryIndex calls it. For example,
            // X\Plugins\Update\UpdatePlugin.dll gives X\Plugins, so cryptoServerPath becomes
            // X\Plugins\cryptoServer.
            var dir = Path.GetDirectoryName((Path.GetDirectoryName(Assembly.GetCallingAssembly().Location)));
            if (dir == null)
            {
                throw new UpdateRegistryException("Директория плагинов не определена.");
            }
            var cryptoServerPath = Path.Combine(dir, "cryptoServer");

            //узел версии актуального TSLExt.1.0.xml
            var tslIdNode = registryIndex.SelectSingleNode(TslIdXmlPath);
            if (tslIdNode == null)
            {
                throw new UpdateRegistryException("Обновление сертификатов и CRL невозможно. В файле индекса реестров отсутствует информация о версии файла реестра аккредитованных УЦ Минкомсвязи (TSL). Обратитесь к администратору для проверки настроек плагина загрузки.");
            }
            //если не находим в файле индекса версию -> выбрасываем исключение
            var actualCurrentTslFileVersion = Convert.ToInt32(tslIdNode.InnerText);
            Log.InfoFormat("Актуальная версия реестра:{0}", actualCurrentTslFileVersion);

            // Поиск Актуальной версии CheckConfig для сравнения
            var checkConfigNode = registryIndex.SelectSingleNode(CheckConfigVersionXmlPath);
            if (checkConfigNode == null)
            {
                throw new UpdateRegistryException(
                    "Обновление сертификатов и CRL невозможно. В файле индекса реестров отсутствует информация о версии файла конфигурации проверки квалифицированной ЭП. " +
                    "Обратитесь к администратору для проверки настроек плагина загрузки.");
            }

            // If the version does not parse, it stays 0. The comparison qVers >= 0 then treats
            // CheckConfig.xml as current for any non-negative installed version.
            var cfgVersion = 0;
            try
            {
                cfgVersion = Convert.ToInt32(checkConfigNode.InnerText);
            }
            catch(Exception ex)
            {
                Log.Error("Предупреждение: Отсутствует информация о файле конфигурации проверки квалифицированной ЭП CheckConfig.xml.", ex);
                // это не критично, дальше будет учтено
            }
            Log.InfoFormat("Актуальная версия CheckConfig.xml:{0}", cfgVersion);

            // Поиск текущей версии TSL и CheckConfig, для сравнения
            bool isCurrentTslXmlActual;
            bool isCurrentCheckConfigXmlActual;
            try
            {
                var res = _cryptoDelegate.GetCheckQualConfigVersions(new Dictionary<string, string>());
                dynamic obj = JObject.Parse(res.Data);
                var vers = (int)obj.tsl;             

                Log.InfoFormat("Текущая версия {0}:{1}", "TSLExt.1.0.xml", vers);

                var qVers = (int)obj.qual;

                Log.InfoFormat("Текущая версия {0}:{1}", "CheckConfig.xml", qVers);
                // An installed version that is equal or newer counts as current. Only a strictly
                // lower one triggers a download.
                isCurrentTslXmlActual = vers >= actualCurrentTslFileVersion;
                isCurrentCheckConfigXmlActual = qVers >= cfgVersion;
            }
            catch (Exception ex)
            {
                var mes = "Обновление сертификатов и CRL невозможно. Возникла ошибка при получении сведений о текущих версиях файлов и реестров. Обратитесь к администратору для проверки настроек плагина обновления/синхронизации.";
                Log.Error(mes, ex);
                throw new UpdateRegistryException(mes);
            }

            // The lock is released only when at least one file must be rewritten. Writing into the
            // cryptoServer directory happens between this unlock and the lock below.
            if (!isCurrentTslXmlActual || !isCurrentCheckConfigXmlActual)
            {
                Log.InfoFormat("Снимается блокировка с файлов {0} и {1}", "TSLExt.1.0.xml", "CheckConfig.xml");
                //Снятие блокировки
                _cryptoDelegate.LockFile(new Dictionary<string, string> { { "tslPath", string.Empty }, { "qualConfigPath", string.Empty }, { "lock", false.ToString() } });

                if (isCurrentTslXmlActual)
                {
                    Log.InfoFormat("Обновление {0} не требуется", "TSLExt.1.0.xml");
                }
                else
                {
                    // No checkSign is passed here, so TSLExt.1.0.xml is written exactly as
                    // downloaded.
                    XmlFileUpdate("TSLExt.1.0.xml", registryIndex, PathXmlTslUrl, cryptoServerPath);
                }

                if (isCurrentCheckConfigXmlActual)
                {
                    Log.InfoFormat("Обновление {0} не требуется", "CheckConfig.xml");
                }
                else
                {
                    XmlFileUpdate("CheckConfig.xml", registryIndex, PathXmlCheckConfigUrl, cryptoServerPath, true, SignUrlCheckConfigPath);
                }
            }
            else
            {
                Log.InfoFormat("Обновление {0} и {1} не требуется.", "TSLExt.1.0.xml", "CheckConfig.xml");
            }

            //Блокировка
            _cryptoDelegate.LockFile(new Dictionary<string, string>
            {
                { "tslPath", Path.Combine(cryptoServerPath, "TSLExt.1.0.xml") },
                { "qualConfigPath", Path.Combine(cryptoServerPath, "CheckConfig.xml") },
                { "lock", true.ToString() }
            });

            // When the registry is not checked, this returns true. ReadRegistryIndex still reports
            // false because it ANDs the result with needCheckRegistry.
            if (!needCheckRegistry)
            {
                Log.Info("Проверка текущей конфигурации выполнена.");
                return true;
            }

            Log.Info("**** Выполняется проверка актуальности текущего реестра ****");
            var needUpdateRegistry = NeedUpdateRegistry(registryIndex);
            Log.Info("**** Проверка актуальности текущего реестра завершена****");
            return needUpdateRegistry;
        }

        private void XmlFileUpdate(string xmlFileName, XmlDocument newRegistry, string regPath, string cryptoServerPath, bool checkSign = false, string signUrlPathXml = null)
        {
            // Из файла индекса получает путь для скачивания файла
            // Скачивается файл
            // Если необходимо, проверяется ЭП
            // При успешной проверке файл сохраняется в папку с Крипто сервером
            try
            {
                Log.InfoFormat("Требуется обновление '{0}'.", xmlFileName);
                var regNode = newRegistry.SelectSingleNode(regPath);
                if (regNode == null)
                {
                    // The exceptions thrown inside this try are caught by the outer catch. Their
                    // message goes into the warning text.
                    throw new Exception("В загруженном реестре отсутствует блок с адресом для загрузки файла");
                }
                var regLink = regNode.InnerText;
                Log.InfoFormat("Адрес новой версии файла {0}: {1}", xmlFileName, regLink);

                var data = _downloadData(regLink);

                if (data == null || data.Length == 0)
                {
                    throw new Exception("Не удалось загрузить файл по указанному в реестре адресе");
                }

                if (checkSign)
                {
                    Log.Info("Выполняется проверка ЭП");
                    try
                    {
                        var content = Convert.ToBase64String(data);
                        // The downloaded data is parsed as XML to look for its own SignUrl. A null
                        // result means an enveloped XMLDSig signature. Data that is not XML throws
                        // and is wrapped by the catch below.
                        var signFile = GetSignFile(data, signUrlPathXml);
                        var resultVerify = signFile == null
                          ? VerifySign(content, 0, true) // ЭП в формате XMLDSig.
                          : VerifySign(content, 0, false, Convert.ToBase64String(signFile));

                        KillSession();
                        if (!resultVerify)
                        {
                            throw new Exception("Проверка ЭП не пройдена");
                        }
                        Log.Info("Проверка ЭП завершена");
                    }
                    catch (Exception ex)
                    {
                       // The inner reason is kept only as the inner exception. The outer catch
                       // shows this message.
                       throw new Exception($"Проверка ЭП не пройдена или значение имени сертификата, с помощью которого сформирована ЭП, отличается от CN/UnstructuredName = \"Crypto+ Download Service\". Обратитесь к администратору для проверки настроек плагина загрузки.", ex);
                    }
                }

                var qualFilePath = Path.Combine(cryptoServerPath, xmlFileName);
                Log.Info($"Текущий файл '{xmlFileName}' расположен в '{qualFilePath}'");
                try
                {
                    // This overwrites the file the crypto server uses. When checkSign is set, it
                    // is reached only after verification succeeded.
                    File.WriteAllBytes(qualFilePath, data);
                    Log.InfoFormat("Файл '{0}' успешно обновлён.", xmlFileName);
                }
                catch (Exception ex)
                {
                    throw new Exception("Не удалось сохранить файл на диск", ex);
                }
            }
            catch (Exception ex)
            {
                var mes = $"Предупреждение! {ex.Message}. {xmlFileName} не был обновлен.";
                Log.Error(mes, ex);
                _visualDelegate.OnShowBaloonTip(_title, mes, ToolTipIcon.Warning, 0);
            }
        }

        //Получение файла ЭП.
        private byte[] GetSignFile(byte[] file, string signUrlPathXml)
        {
            if (signUrlPathXml == null)
            {
                return null;
            }

            string signUrl;
            using (var stream = new MemoryStream(file))
            {
                var document = new XmlDocument();
                document.Load(stream);

                var signUrlNode = document.SelectSingleNode(signUrlPathXml);
                if (signUrlNode == null)
                {
                    return null;
                }

                signUrl = signUrlNode.InnerText;
                if (string.IsNullOrEmpty(signUrl))
                {
                    return null;
                }
            }

            var signFile = _downloadData(signUrl);
            if (signFile == null || signFile.Length == 0)
            {
                throw new FileLoadException("Ошибка при загрузке файла - файл не был загружен.", signUrl);
            }

            return signFile;
        }

        private bool NeedUpdateRegistry(XmlDocument registryIndex)
        {
            var registryDateNode = registryIndex.SelectSingleNode(RegistryDateInIndex);
            if (registryDateNode == null)
            {
                throw new UpdateRegistryException("Обновление сертификатов и CRL невозможно. В файле индекса реестров отсутствуют сведения о дате формирования реестра. Обратитесь к администратору для проверки настроек плагина загрузки.");
            }

            DateTime regDateFromRegInd;
            try
            {
                regDateFromRegInd = DateTime.Parse(registryDateNode.InnerText);
                Log.InfoFormat("Дата реестра из файла '{0}' : {1}", "RegistryIndex.xml", regDateFromRegInd);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                throw new UpdateRegistryException("Обновление сертификатов и CRL невозможно. В файле индекса реестров отсутствуют сведения о дате формирования реестра. Обратитесь к администратору для проверки настроек плагина загрузки.");
            }

            // загрузка текущего реестра
            var path = Path.Combine(RegistryTempPath, "Registry.2.0.xml");

            // A missing current registry file means an update is needed. The same holds when the
            // file fails to load.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                Log.Error($"Файл текущего реестра '{"Registry.2.0.xml"}' не найден.");
                return true;
            }

            XmlDocument currentRegistryDocument;
            string message;
            if (!LoadXmlDocument(path, "Registry.2.0.xml", out currentRegistryDocument, out message))
            {
                return true;
            }

            try
            {
                var registryDateNodeCurrentReg = currentRegistryDocument.SelectSingleNode(CurrentRegistryDate);
                if (registryDateNodeCurrentReg == null)
                {
                    // A missing RegistryDate node is thrown into the catch below, so it also
                    // results in an update attempt.
                    throw new NullReferenceException();
                }

                var regDateCurrentReg = DateTime.Parse(registryDateNodeCurrentReg.InnerText);
                Log.InfoFormat("Дата текущего реестра  : {0}", regDateCurrentReg);

                // An update is needed only when the index date is strictly later. Equal dates
                // count as current. Both dates are parsed with the current culture.
                if (DateTime.Compare(regDateFromRegInd, regDateCurrentReg) > 0)
                {
                    Log.Info("Требуется провести обновление реестра.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при получении даты текущего реестра. Будет произведена попытка обновления", ex);
                return true;
            }

            Log.Info("Обновление реестра не требуется.");
            return false;
        }

        private CrResult GetSession()
        {
            // An existing session is reused only if CheckSession succeeds and reports isAlive
            // true. Any other answer falls through to a new initialisation.
            if (!string.IsNullOrEmpty(SessionIdValue))
            {
                Log.InfoFormat("Проверка активности сессии {0}", SessionIdValue);
                var checkResult = CheckSession();

                if (checkResult.Success == 0)
                {
                    var r = JObject.Parse(checkResult.Data);
                    if (r != null && r["isAlive"] != null && r["isAlive"].Value<bool>())
                    {
                        // The check result is returned instead of the init result. Callers look
                        // only at Success, which is 0 here.
                        return checkResult;
                    }
                }
                Log.Info("Сессия не активна");
            }

            var initResult = InitCryptoSession();
            // A null result comes only from an exception in InitCryptoSession. It is turned into
            // the -1 failure code that callers test with Success != 0.
            if (initResult == null)
            {
                const string mesNull = @"Ошибка при получении данных от Криптосервера во время инициализации.";
                return new CrResult(-1, mesNull, "");
            }

            if (initResult.Success == 0)
            {
                try
                {
                    var obj = JObject.Parse(initResult.Data);
                    // If there is no sessionId property, the resulting exception is caught below
                    // and reported as a -1 result.
                    SessionIdValue = obj.Property("sessionId").Value.ToString();
                    Log.Info($"Инициализация сессии выполнена успешно, идентификатор сессии: {SessionIdValue}");
                    return initResult;
                }
                catch (Exception ex)
                {
                    var mes = $"Ошибка при чтении данных из ответа Криптосервера после инициализации. Cодержимое ответа: {initResult.Data}";
                    Log.Error(mes, ex);
                    return new CrResult(-1, mes, "");
                }
            }
            var mesError = $"Ошибка при инициализации сессии. Сообщение: {initResult.Message}. Данные: {initResult.Data}";
            Log.Error(mesError);
            return new CrResult(-1, initResult.Message, initResult.Data);
        }

        private CrResult InitCryptoSession()
        {
            Log.Info("Выполянется инициализация криптографической сессии");
            try
            {
                var setOptions = new Dictionary<string, string>
                {
                    {"useDefault", true.ToString()},
                    {"revocationFlag", "0"},
                    {"revocationMode", ((int) X509RevocationMode.NoCheck).ToString()},
                    {"signExtensions", null},
                    {"signFlag", null},
                    {"verificationFlag", null},
                    {"systemId", "Crypto+ DE Update Plugin"},
                    {"checkQualifiedMode", "0" },
                    {"forceInit", true.ToString()}
                };
                return _cryptoDelegate.CryptoInit(setOptions);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при инициализации криптосессии", ex);
            }
            // Null tells GetSession that initialisation threw, as opposed to a server-side
            // failure.
            return null;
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
            }
            return new CrResult(-1, "Ошибка при проверке криптосессии", "");            
        }

        /// <summary>
        /// Проверка файла по ЭП
        /// </summary>
        /// <param name="content">Исходный контент файла</param>
        /// <param name="contentType">Тип исходного контента</param>
        /// <param name="xmlSign">Тип подписи: true - XSMLDSig false - отделенная</param>
        /// <param name="signature">Значение ЭП</param>
        /// <returns></returns>
        public bool VerifySign(string content, int contentType, bool xmlSign, string signature = null)
        {
            var initResult = GetSession();
            if (initResult == null || initResult.Success != 0)
            {
                Log.Error("Не удалось инициализировать сессию");
                return false;
            }

            var options = new Dictionary<string, string>
            {
                {"sessionId", SessionIdValue},
                {"resultFormat", 0.ToString()},
                {"showWindowAfter", false.ToString()},
                {"content", content},
                {"contentType", contentType.ToString()}
            };

            CrResult checkResult;
            if (xmlSign)
            {
                Log.Info("Производится проверка ЭП формата XMLDSig.");
                checkResult = _cryptoDelegate.VerifyXml(options);
            }
            else
            {
                Log.Info("Производится проверка отделенной ЭП.");
                if (signature != null)
                {
                    options.Add("signature", signature);
                    // The signature type is sent with the same value as the content type.
                    options.Add("signatureType", contentType.ToString());
                }
                else
                {
                    options.Add("searchFile", true.ToString());
                }
                checkResult = _cryptoDelegate.Verify(options);
            }

            // A non-zero Success means the crypto server rejected the signature. The signer's
            // subject is then not examined at all.
            if (checkResult.Success != 0)
            {
                Log.Error("Проверка ЭП не пройдена");
                return false;
            }

            Log.Info("Проверка ЭП завершилась корректно. Выполняется поиск доверенного сертификата");

            //Поиск среди разрешённых сертификатов
            try
            {
                dynamic obj = JObject.Parse(checkResult.Data);
                foreach (var sign in obj.result.signatures)
                {
                    // Only signatures whose verification status and certificate status are both 0
                    // go on to the subject check. Any other signature is logged and skipped.
                    if (sign.sign_info_status.verification_status == 0 && sign.sign_info_status.certificate_status == 0)
                    {
                        var allVerNames = sign.chain;
                        foreach (var res in allVerNames)
                        {
                            var onlyValidCert = (JArray)res.subject;
                            Log.DebugFormat("Проверка имени владельца: {0}", onlyValidCert);
                            // An entry matches only if it splits at its first '=' into exactly two
                            // parts. The name part must equal a name in _verifyRdnList, ignoring
                            // case. The value must equal "Crypto+ Download Service" exactly, with
                            // case counted. For example, "CN=Crypto+ Download Service" matches,
                            // while "cn=crypto+ download service" does not.
                            if (onlyValidCert.FirstOrDefault(str =>
                            {
                                var parts = str.ToString().Split(new[] { '=' }, 2);
                                return parts.Length == 2
                                       && _verifyRdnList.Any(s => s.Equals(parts[0], StringComparison.OrdinalIgnoreCase))
                                       && parts[1].Equals("Crypto+ Download Service");
                            }) != null)
                            {
                                Log.InfoFormat("Найден доверенный сертификат.");
                                return true;
                            }
                            // Only the first element of each chain is examined. If its subject has
                            // no matching entry, the loop moves on to the next signature rather
                            // than to the issuers.
                            break;
                        }
                    }
                    else
                    {
                        Log.Info("ЭП не верна");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при проверке ЭП.", ex);
            }
            Log.Error("Доверенный сертификат не найден.");
            return false;
        }

        public bool VerifyHash(string base64Content, string hashValue)
        {
            var initResult = GetSession();
            if (initResult == null || initResult.Success != 0)
            {
                Log.Error("Не удалось инициализировать сессию");
                return false;
            }

            Log.Info("Выполняется проверка хэша сертификата");

            var options = new Dictionary<string, string>
            {
                {"sessionId", SessionIdValue},
                {"content", base64Content},
                {"contentType", 0.ToString()},
                {"hashAlgorithm", GostR3411_2012_512}, // алгоритм всегда ГОСТ Р 34.11-2012-512, длина 128.
                {"hashValue", Convert.ToBase64String(Encoding.UTF8.GetBytes(hashValue))}
            };

            var verifyResult = _cryptoDelegate.VerifyHash(options);
            if (verifyResult.Success != 0)
            {
                Log.ErrorFormat("Проверка хэша не пройдена. Сообщение: {0}. Данные: {1}", verifyResult.Message, verifyResult.Data);
                return false;
            }

            // Only data that parses as a boolean true counts as a match. Any other text, or data
            // that does not parse, means a mismatch.
            if (bool.TryParse(verifyResult.Data, out var success) && success)
            {
                Log.Info("Хэш совпадает");
                return true;
            }

            Log.Info("Хэш не совпадает");
            return false;
        }

        public void KillSession()
        {
            // This does nothing when no session has been opened or the last one was already
            // cleared.
            if (string.IsNullOrEmpty(SessionIdValue))
            {
                return;
            }

            var options = new Dictionary<string, string>
            {
                {"sessionId", SessionIdValue},
                {"systemId", "Crypto+ DE Update Plugin"}
            };

            var killResult = _cryptoDelegate.KillSession(options);

            if (killResult != null && killResult.Success == 0)
            {
                Log.Info($"Сессия с идентификатором {SessionIdValue} успешно завершена.");
            }
            else
            {
                Log.Error($"При завершении сессии с идентификатором {SessionIdValue} произошла ошибка.");
            }
            // The id is cleared even when the kill fails, so the next GetSession always
            // initialises a new session.
            SessionIdValue = string.Empty;
        }
    }
}
