/*
 * Hosts cryptographic sessions for a plugin host. A request named by a SelreRaOperationEnum value
 * arrives in OnExecute and is renamed through OperationNames, then either handled directly or
 * passed by reflection to the matching method of the ICryptoApiProvider stored for its sessionId.
 * Sessions live in the static _moduleObjects table under a GUID made in ExecuteInit; each gets an
 * asynchronous _closeSession idle timer unless marked immortal, while KillSession and
 * ClearSessions dispose them explicitly. Every new session reads Properties.Settings.Default, lets
 * request parameters override it temporarily, then reloads it so only the chosen default
 * certificate is saved. Several members use the form that AfterStart creates, so AfterStart must
 * run before them.
 */
using System;
using System.Windows.Forms;
using CrPluginAPI;
using CryptoServer.Abstract;
using CryptoServer.Implementation;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SelreRa;
using SelreRa.CryptoApiProvider;
using SelreRa.Params;
using SelreRa.qualified;
using SelreRa.utils;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Configuration;
using System.Security.Cryptography;

namespace CryptoServer {
    /// <summary>
    /// Plugin entry class, driven by the host through the CrPlugin overrides below. Session storage
    /// and the integrity checker are static, so every instance shares the same session table.
    /// </summary>
    [Serializable()]
    public class CryptoServer : CrPlugin {
        /// <summary>
        /// Live sessions, keyed by the GUID string that ExecuteInit hands out. The request path,
        /// _closeSession on pool threads and KillSession all write it, hence the concurrent type.
        /// ClearSessions replaces the whole instance instead of clearing it, so code that reads the
        /// field again afterwards sees an empty table.
        /// </summary>
        private static IDictionary<string, ICryptoApiProvider> _moduleObjects = new ConcurrentDictionary<string, ICryptoApiProvider>();
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoServer));
        /// <summary>
        /// Signature used with BeginInvoke in ExecuteInit to run _closeSession asynchronously for a
        /// newly created session.
        /// </summary>
        private delegate void CloseSessionHandler(string guid);

        /// <summary>
        /// Parameter key for the payload. It is null until InitFuncLists assigns it, and many
        /// operations' parameter lists include it.
        /// </summary>
        private string _content;
        /// <summary>
        /// Parameter key for the payload type; like _content, it is assigned only in InitFuncLists.
        /// </summary>
        private string _contenttype;
        /// <summary>
        /// Settings form created in AfterStart. GettingsTabControl, menuChooseCert_Click,
        /// SaveSettingsFromForm and ResetSettings all dereference it, so they need AfterStart to
        /// have run first.
        /// </summary>
        private CryptoServerParamsForm _form;

        /// <summary>
        /// Панель настроек
        /// </summary>
        private Panel _settingsPanel;

        /// <summary>
        /// Панель закладок настроек
        /// </summary>
        private TabControl _settingsTabControl;

        /// <summary>
        /// Request parameter keys, matched against the incoming dictionary with these exact
        /// spellings. ExecuteRequestCertificate also retries KeyUsage, SubjectSignTool and
        /// ExtendedKeyUsage in all-lowercase form.
        /// </summary>
        private const string Systemid = "systemId";
        private const string Sessionid = "sessionId";
        private const string UseDefault = "useDefault";        
        private const string TslPath = "tslPath";
        private const string QualConfigPath = "qualConfigPath";
        private const string Lock = "lock";
        private const string Cookies = "cookies";
        /// <summary>
        /// ForceInit and Immortal are presence flags. CreateNewCryptoObject and ExecuteInit test
        /// only ContainsKey, so any value, even "false", turns them on.
        /// </summary>
        private const string ForceInit = "forceInit";
        /// <summary>
        /// Unlike the presence flags, VerifyOnlyGost is read with bool.Parse and defaults to true
        /// when the key is absent.
        /// </summary>
        private const string VerifyOnlyGost = "verifyOnlyGost";
        private const string Policies = "policies";
        private const string Immortal = "immortal";
        private const string KeyUsage = "keyUsage";
        private const string SubjectSignTool = "subjectSignTool";
        private const string ExtendedKeyUsage = "extendedKeyUsage";
        /// <summary>
        /// Static, yet reassigned by every constructor call, so CheckIntegrity uses whichever
        /// checker was created last.
        /// </summary>
        private static IIntegrityChecker _integrityChecker;

        /// <summary>
        /// Имена операций, которые присылают хост, CryptoDelegate и другие плагины, и операции, которые их выполняют
        /// </summary>
        private static readonly Dictionary<SelreRaOperationEnum, SelreRaOperationEnum> OperationNames =
            new Dictionary<SelreRaOperationEnum, SelreRaOperationEnum> {
                { SelreRaOperationEnum.Init, SelreRaOperationEnum.init },
                { SelreRaOperationEnum.CheckSession, SelreRaOperationEnum.checkSession },
                { SelreRaOperationEnum.KillSession, SelreRaOperationEnum.kill },
                { SelreRaOperationEnum.Complete, SelreRaOperationEnum.kill },
                { SelreRaOperationEnum.ChooseCertificate, SelreRaOperationEnum.chooseCertificate },
                { SelreRaOperationEnum.GetCrlData, SelreRaOperationEnum.getLastCrlData },
                { SelreRaOperationEnum.GetX509NameValueList, SelreRaOperationEnum.getX509NameValueList },
                { SelreRaOperationEnum.GetCheckQualConfigVersions, SelreRaOperationEnum.getQualifiedVersions },
                { SelreRaOperationEnum.LockFile, SelreRaOperationEnum.loadConfigFiles },
                { SelreRaOperationEnum.SetCertificate, SelreRaOperationEnum.setDefaultCertificate },
                { SelreRaOperationEnum.SetLatestCertificate, SelreRaOperationEnum.setDefaultCertificateDate },
                { SelreRaOperationEnum.GetExtensions, SelreRaOperationEnum.getSignExtensions },
                { SelreRaOperationEnum.GetCaInfo, SelreRaOperationEnum.getCryptoProviders },
                { SelreRaOperationEnum.signdata, SelreRaOperationEnum.Sign },
                { SelreRaOperationEnum.verifydata, SelreRaOperationEnum.Verify },
                { SelreRaOperationEnum.checkdata, SelreRaOperationEnum.Verify },
                { SelreRaOperationEnum.encryptdata, SelreRaOperationEnum.Encrypt },
                { SelreRaOperationEnum.decryptdata, SelreRaOperationEnum.Decrypt },
                { SelreRaOperationEnum.countersigndata, SelreRaOperationEnum.CounterSign },
                { SelreRaOperationEnum.createHash, SelreRaOperationEnum.CalcHash },
                { SelreRaOperationEnum.checkHash, SelreRaOperationEnum.VerifyHash }
            };

        /// <summary>
        /// Реализация конструктора по умолчанию для класса-наследника
        /// </summary>
        public CryptoServer() {
            // Version and Title are set only when the assembly carries an AssemblyTitleAttribute;
            // otherwise the early return leaves them untouched. Initialize assigns both again
            // later.
            _integrityChecker = new IntegrityChecker();
            var myAssembly = Assembly.GetAssembly(GetType());
            var attCt = myAssembly.GetCustomAttributes(
                typeof(AssemblyTitleAttribute), false).Length;

            // Таки проверка: если атрибут есть, устанавливаем данные
            if (attCt == 0)
                return;

            Version = myAssembly.GetName().Version.ToString();
            Title = "Криптосервер";
        }

        /// <summary>
        /// Заполнение панели настроек плагина
        /// </summary>
        /// <param name="value">панель настроек подключаемого модуля</param>
        public override void SettingsPanel(Panel value) {
            _settingsPanel = value;
        }

        /// <summary>
        /// Получение панели настроек плагина
        /// </summary>
        /// <returns>панель настроек подключаемого модуля</returns>
        public override Panel GettingsPanel() {
            return _settingsPanel;
        }

        /// <summary>
        /// Заполнение панели закладок настроек плагина
        /// </summary>
        /// <param name="value">панель закладок настроек подключаемого модуля</param>
        public override void SettingsTabControl(TabControl value) {
            _settingsTabControl = value;
        }

        /// <summary>
        /// Получение панели закладок настроек плагина
        /// </summary>
        /// <returns>панель закладок настроек подключаемого модуля</returns>
        public override TabControl GettingsTabControl() {
            // Saves pending settings first; a failed save is only logged. The tab control is still
            // rebuilt from _form and cached, replacing whatever SettingsTabControl stored earlier.
            Log.Debug("Синхронизация настроек");
            try {
                Properties.Settings.Default.Save();
            }
            catch (Exception ex) {
                Log.Error("Ошибка при синхронизации настроек.", ex);
            }
            
            _settingsTabControl = _form.GetSettingsTabControl();
            return _settingsTabControl;
        }

        /// <summary>
        /// Инициализация плагина при загрузке приложения
        /// </summary>
        protected override void Initialize() {
            // UpgradeSettings runs before Version is written and saved and before logLevel is
            // read, so both act on the upgraded settings.
            CrUtils.UpgradeSettings(Properties.Settings.Default);
            try {
                Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();
                Properties.Settings.Default.Save();
            }
            catch (Exception ex) {
                Log.Error(ex);
            }
            
            // This Title replaces the one set by the constructor. Logging is initialised before
            // SetLevel applies the configured level to both the base logger and CryptoLogger.
            Title = "Криптосервер 3";
            CryptoLogger.InitLog();
            SetLevel(Properties.Settings.Default.logLevel);
        }

        /// <summary>
        /// Действие, вызываемое после запуска всех модулей
        /// </summary>
        public override void AfterStart() {
            // Initialises the unmanaged XML library before the form and any session are created.
            XmlSecUnmanaged.InitXmlLib();
            // The form receives VisualDelegate and SetLoginPasswordCloud, so cloud credentials it
            // collects are written to settings and saved at once.
            _form = new CryptoServerParamsForm(VisualDelegate, SetLoginPasswordCloud);

            Log.Debug("Установка сертификата по умолчанию");
            try {
                var applicationLocation = Assembly.GetExecutingAssembly().CodeBase;
               
                var uriLocation = new UriBuilder(applicationLocation);


                var location = Path.GetDirectoryName(Uri.UnescapeDataString(uriLocation.Path));
                
                
                // Both qualified-signature configuration files are expected next to the plugin
                // assembly. Any failure is logged and shown as an error balloon, and startup
                // continues without them.
                CryptoApiHelper.LoadQualifiedConfig(Path.Combine(location, "TSLExt.1.0.xml"), Path.Combine(location, "CheckConfig.xml"));
            }
            catch (Exception ex) {
                Log.Error("Ошибка при загрузке конфигурации проверки квалифицированной ЭП", ex);
                VisualDelegate.OnShowBaloonTip(Title, ex.Message, ToolTipIcon.Error);
            }

            // Runs whatever the outcome of the config load, then caches the form's tab control
            // through SettingsTabControl.
            _form.SetDefaultCertificate(true);
            SettingsTabControl(_form.GetSettingsTabControl());

            try {
                // обновление заначений по умолчанию
                foreach (SettingsProperty property in Properties.Settings.Default.Properties) {
                    Log.DebugFormat("key : {0} | value : {1}", property.Name, property.DefaultValue);
                    var propType = Properties.Settings.Default[property.Name].GetType();
                    if (Properties.Settings.Default[property.Name].ToString()
                        .Equals(property.DefaultValue.ToString()))
                    {
                        Properties.Settings.Default[property.Name] = Convert.ChangeType(property.DefaultValue, propType);
                    }
                    else
                    {
                        Properties.Settings.Default[property.Name] = Properties.Settings.Default[property.Name];
                    }

                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex) {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Инициализация списка доступных функций для web и общего списка
        /// </summary>
        protected override void InitFuncLists() {
            // хост ищет функции по имени в PascalCase
            WebFuncList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Both tables ignore case, so "SignData" and "signdata" find the same entry. Every web
            // entry is also registered in FuncList. chooseCertificate, kill, loadConfigFiles,
            // getQualifiedVersions, getSignExtensions and getCryptoPrints appear in FuncList only.
            FuncList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // The same List instance goes into both tables, so changing one table's list changes
            // the other's. Dictionary.Add throws ArgumentException on a repeated name, so each
            // operation can be registered only once per table.
            var parameters = new List<string> { Systemid };
            WebFuncList.Add(SelreRaOperationEnum.init.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.init.ToString(), parameters);

            // The payload key names are assigned here rather than at declaration, so _content and
            // _contenttype stay null until the host calls InitFuncLists.
            _content = "content";
            _contenttype = "contentType";
            parameters = new List<string>() { Sessionid, _content, _contenttype };
            WebFuncList.Add(SelreRaOperationEnum.signdata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.signdata.ToString(), parameters);

            parameters = new List<string>() { Sessionid, _content, _contenttype };
            WebFuncList.Add(SelreRaOperationEnum.verifydata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.verifydata.ToString(), parameters);

            parameters = new List<string>() { Sessionid };
            WebFuncList.Add(SelreRaOperationEnum.hash.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.hash.ToString(), parameters);

            parameters = new List<string> { "excludedCertificate", "titleDialog" };
            FuncList.Add(SelreRaOperationEnum.chooseCertificate.ToString(), parameters);

            parameters = new List<string> { _content };
            WebFuncList.Add(SelreRaOperationEnum.encryptdata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.encryptdata.ToString(), parameters);

            parameters = new List<string> { _content };
            WebFuncList.Add(SelreRaOperationEnum.decryptdata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.decryptdata.ToString(), parameters);

            parameters = new List<string> {_content};
            WebFuncList.Add(SelreRaOperationEnum.countersigndata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.countersigndata.ToString(), parameters);

            parameters = new List<string>() { _content };
            WebFuncList.Add(SelreRaOperationEnum.checkdata.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.checkdata.ToString(), parameters);

            parameters = new List<string>() { "subject" };
            WebFuncList.Add(SelreRaOperationEnum.requestCertificate.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.requestCertificate.ToString(), parameters);

            parameters = new List<string>();
            WebFuncList.Add(SelreRaOperationEnum.getCryptoProviders.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.getCryptoProviders.ToString(), parameters);

            parameters = new List<string>();
            WebFuncList.Add(SelreRaOperationEnum.getLastCrlData.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.getLastCrlData.ToString(), parameters);

            parameters = new List<string>() { Sessionid, Systemid };
            FuncList.Add(SelreRaOperationEnum.kill.ToString(), parameters);

            parameters = new List<string>() { TslPath, QualConfigPath, Lock };
            FuncList.Add(SelreRaOperationEnum.loadConfigFiles.ToString(), parameters);

            parameters = new List<string>();
            FuncList.Add(SelreRaOperationEnum.getQualifiedVersions.ToString(), parameters);

            parameters = new List<string> { Sessionid };
            WebFuncList.Add(SelreRaOperationEnum.checkSession.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.checkSession.ToString(), parameters);

            parameters = new List<string> { };
            FuncList.Add(SelreRaOperationEnum.getSignExtensions.ToString(), parameters);

            parameters = new List<string>() { _content };
            WebFuncList.Add(SelreRaOperationEnum.attachtosignature.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.attachtosignature.ToString(), parameters);

            parameters = new List<string>() { _content };
            WebFuncList.Add(SelreRaOperationEnum.deleteFromSignature.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.deleteFromSignature.ToString(), parameters);

            parameters = new List<string>() { _content };
            WebFuncList.Add(SelreRaOperationEnum.parseSignature.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.parseSignature.ToString(), parameters);

            parameters = new List<string>() { Sessionid, _content, _contenttype };
            WebFuncList.Add(SelreRaOperationEnum.logIn.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.logIn.ToString(), parameters);

            // One list object serves all seven hash, detached-signature and timestamp operations
            // below, in both tables.
            parameters = new List<string>() { Sessionid, "contents" };
            WebFuncList.Add(SelreRaOperationEnum.createHash.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.createHash.ToString(), parameters);
            WebFuncList.Add(SelreRaOperationEnum.checkHash.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.checkHash.ToString(), parameters);
            WebFuncList.Add(SelreRaOperationEnum.getHashInfo.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.getHashInfo.ToString(), parameters);
            WebFuncList.Add(SelreRaOperationEnum.checkNotAttachSig.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.checkNotAttachSig.ToString(), parameters);
            WebFuncList.Add(SelreRaOperationEnum.verifyNotAttachSig.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.verifyNotAttachSig.ToString(), parameters);

            WebFuncList.Add(SelreRaOperationEnum.parseTimestampToken.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.parseTimestampToken.ToString(), parameters);

            WebFuncList.Add(SelreRaOperationEnum.checkTimestampToken.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.checkTimestampToken.ToString(), parameters);

            parameters = new List<string>() { };
            FuncList.Add(SelreRaOperationEnum.getCryptoPrints.ToString(), parameters);
        }

        /// <summary>
        /// Действие, выполняемое при вызове функции в web-интерфейсе
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <param name="isWeb"></param>
        /// <returns></returns>
        public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb) {
            // res starts as a default CrResult. The cases that leave the switch with break return
            // it, unchanged or as filled in by ExecuteMethodByName.
            CrResult res = new CrResult();
            Log.Info("Выполняется " + (isWeb ? "web-" : "") + "функция " + methodName);
            // Parameter values are written only at debug level. Any key containing "password" in
            // any letter case is masked, so cloudPassword=x is logged as cloudPassword=***.
            if (Log.IsDebugEnabled) {
                Log.Debug("С параметрами : ");
                Log.Debug(string.Join(";", parameters.Select(x => x.Key + "=" +
                    (x.Key.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 ? "***" : x.Value))));
            }
            // Host-facing names are translated to the operation that does the work. KillSession
            // and Complete both become kill, verifydata and checkdata both become Verify, and
            // signdata becomes Sign. Names without an entry pass through unchanged, so both the
            // switch and the reflection lookup in ExecuteMethodByName see the translated name.
            if (OperationNames.ContainsKey(methodName))
                methodName = OperationNames[methodName];
            // guid stays empty when no sessionId is supplied. The ContainsKey checks below then
            // find no session, and WasAction is left alone.
            string guid = string.Empty;
            if (parameters.ContainsKey(Sessionid))
                guid = parameters[Sessionid];

            // Switches the tray icon to the active one. OnCleanIcon at the end of the method
            // resets it for the cases that leave the switch with break.
            InitActiveIcon();
            VisualDelegate.OnSetIcon(ActiveIcon);

            CrResult onExecute;
            switch (methodName) {
                // ExecuteInit returns false both on success and when no provider was created, with
                // res filled in either way. It returns true only when creating the provider threw;
                // that error is then shown as a balloon with its message and exception text, and
                // returned.
                case SelreRaOperationEnum.init:
                    if (!ExecuteInit(parameters, ref res, out onExecute))
                        return res;

                    VisualDelegate.OnShowBaloonTip(
                        Title,
                        onExecute.Message + "\r\n\r\n" + onExecute.Data,
                        ToolTipIcon.Error);
                    return onExecute;
                case SelreRaOperationEnum.getCryptoProviders:
                    // Setting WasAction on the caller's session, if there is one, makes its
                    // pending _closeSession wait one more full timeout instead of removing it. The
                    // same pattern repeats in several cases below.
                    if (_moduleObjects != null && _moduleObjects.ContainsKey(guid))
                        _moduleObjects[guid].WasAction = true;
                        
                    VisualDelegate.OnShowBaloonTip(Title, "Выполнение операции \"Получение списка криптопровайдеров\"",
                        ToolTipIcon.Info);
                    res = LocalCryptoApiProvider.EnumProviders().Convert();
                    return res;
                case SelreRaOperationEnum.chooseCertificate:
                    // All five request values are required. A missing key throws
                    // KeyNotFoundException and a malformed number or bool throws from Parse;
                    // neither is caught here. The remaining check options and the cloud
                    // credentials come from saved settings.
                    var chooseCertificateParams = new CheckConfigParams(
                        int.Parse(parameters["revocationFlag"]),
                        int.Parse(parameters["revocationMode"]),
                        int.Parse(parameters["verificationFlag"]),
                        Properties.Settings.Default.extendedKeyUsages,
                        Properties.Settings.Default.policies,
                        (QualifiedMode)int.Parse(parameters["checkQualifiedMode"]),
                        false,
                        bool.Parse(parameters["finalResult"]),
                        false)
                    {
                        UseCloudSign = Properties.Settings.Default.useCloudSign,
                        CloudSignServerUrl = Properties.Settings.Default.cloudServer,
                        CloudSignServerLogin = Properties.Settings.Default.cloudLogin,
                        CloudSignServerPassword = Properties.Settings.Default.cloudPassword
                    };

                    SelreRaResult bad;
                    X509Certificate2 version = CryptoServerUtils.ChooseCertificate(
                        parameters["excludedCertificate"],
                        parameters["titleDialog"],
                        chooseCertificateParams,
                        out bad,
                        SetLoginPasswordCloud);
                    // On success, Data holds the certificate's DER bytes in Base64 and the code is
                    // 0. When no certificate comes back, the result reported through bad is
                    // converted instead.
                    res = version != null ? new CrResult(0, "", Convert.ToBase64String(version.RawData)) : bad.Convert();
                    return res;

                case SelreRaOperationEnum.getLastCrlData:
                    if (_moduleObjects != null && _moduleObjects.ContainsKey(guid))
                        _moduleObjects[guid].WasAction = true;
                    try {
                        // Four keys are required. Any exception, including a missing key, is
                        // logged and becomes Success -1 with a fixed message; the exception text
                        // is not returned.
                        res = LocalCryptoApiProvider.GetCrlData(
                            parameters["key"],
                            parameters["saveFolder"],
                            parameters["buf"],
                            parameters["targetPath"]).Convert();
                    }
                    catch (Exception ex) {
                        Log.Error("Ошибка при получении данных о CRL", ex);
                        res.Success = -1;
                        res.Message = "Ошибка при получении данных о CRL";
                    }
                    return res;
                case SelreRaOperationEnum.getX509NameValueList:
                    try {
                        res = LocalCryptoApiProvider.GetX509NameValueList(
                            parameters["x509Name"],
                            parameters["oid"]).Convert();
                    }
                    catch (Exception ex) {
                        var errMsg = "Ошибка при получении значений из X509Name";
                        Log.Error(errMsg, ex);
                        res.Success = -1;
                        res.Message = errMsg;
                    }
                    return res;
                case SelreRaOperationEnum.kill:
                    Log.Info("Выполняется операция принудительного завершения сессии.");
                    // Only sessionId decides the outcome: without it, the default res is returned
                    // at once. systemId appears only in the balloon text that KillSession shows.
                    var systemId = parameters.SetValueFromParameters(Systemid);
                    var sessionId = parameters.ContainsKey(Sessionid) ? parameters[Sessionid] : null;

                    if (sessionId == null) {
                        Log.WarnFormat("Сессия с идентификатором {0} не найдена.", sessionId);
                        return res;
                    }

                    // Disposes and removes the session; an unknown id is only logged. The pending
                    // _closeSession for that id later finds nothing and returns quietly.
                    KillSession(sessionId, systemId);

                    break;
                case SelreRaOperationEnum.loadConfigFiles:
                    var tslPath = parameters[TslPath];
                    var qualConfigPath = parameters[QualConfigPath];
                    // Lock goes through Convert.ToBoolean, so only "true" or "false", in any
                    // letter case, is accepted. True loads the two given files as the
                    // qualified-signature configuration, and false unloads it. Both paths return
                    // the default res.
                    if (Convert.ToBoolean(parameters[Lock])) {
                        Log.Info($"Выполняется блокировка файлов {tslPath} и {qualConfigPath}.");
                        CryptoApiHelper.LoadQualifiedConfig(tslPath, qualConfigPath);
                    }
                    else
                        CryptoApiHelper.UnloadQualifiedConfig();
                    break;
                case SelreRaOperationEnum.getQualifiedVersions:
                    return CryptoApiHelper.GetCheckQualConfigVersions().Convert();
                case SelreRaOperationEnum.checkSession:
                    // An empty or missing id is rejected with -1. Otherwise the session's idle
                    // timer is renewed before its status is reported.
                    if (string.IsNullOrEmpty(guid))
                        return new CrResult(
                            -1, 
                            "Ошибка при проверке сессии: не был передан идентификатор сессии", 
                            "");
                    if (_moduleObjects != null && _moduleObjects.ContainsKey(guid))
                        _moduleObjects[guid].WasAction = true;
                    return ExecuteCheckSession(parameters);
                case SelreRaOperationEnum.getSignExtensions:
                    if (_moduleObjects != null && _moduleObjects.ContainsKey(guid))
                        _moduleObjects[guid].WasAction = true;
                    res = new CrResult();
                    // Returns a JSON object with the signing extensions under "sign" and the
                    // encryption extensions under "enc", both read directly from settings.
                    dynamic result = new JObject();
                    try {
                        res.Success = 0;
                        res.Message = "Данные о расширения успешно получены";
                        result.sign = Properties.Settings.Default.signExtensions;
                        result.enc = Properties.Settings.Default.encryptExtensions;
                        res.Data = result.ToString();
                    }
                    catch (Exception ex) {
                        res.Success = -1;
                        res.Message = "Произошла ошибка при получении расширений";
                        res.Data = ex.Message;
                    }
                    return res;
                case SelreRaOperationEnum.requestCertificate:
                    if (_moduleObjects != null && _moduleObjects.ContainsKey(guid))
                        _moduleObjects[guid].WasAction = true;
                    res = ExecuteRequestCertificate(parameters);
                    return res;
                case SelreRaOperationEnum.setDefaultCertificate:
                    // Without a serial parameter nothing changes, and a failed save is only
                    // logged. In every case the default res is returned.
                    if (parameters.ContainsKey("serial")) {
                        var serial = parameters["serial"];
                        try {
                            Properties.Settings.Default.defaultCertificate = serial;
                            Properties.Settings.Default.Save();
                        }
                        catch (Exception ex) {
                            Log.Error(ex);
                        }
                    }
                    break;
                case SelreRaOperationEnum.setDefaultCertificateDate:
                    // Picks the most recently valid certificate through GetLatestCertificates.
                    // Every failure there is an exception that is logged here, and the saved
                    // default certificate is then left unchanged.
                    try {
                        var latestCertificates = GetLatestCertificates();
                        Properties.Settings.Default.defaultCertificate = latestCertificates.SerialNumber;
                        Properties.Settings.Default.Save();
                    }
                    catch (Exception ex) {
                        Log.Error(ex);
                    }
                    break;
                default:
                    // All remaining operations go through reflection on ICryptoApiProvider. True
                    // means no session was found, and the prepared error is returned. False means
                    // res now holds the provider's result, or stays default if the interface has
                    // no method of that name.
                    if (ExecuteMethodByName(methodName, parameters, isWeb, ref res, out onExecute))
                        return onExecute;
                    break;
            }
            VisualDelegate.OnCleanIcon();
            return res;
        }

        /// <summary>
        /// Used by the kill operation. Dispose runs before Remove, so the provider's resources are
        /// released while the table still holds it. The warning balloon names the session and the
        /// systemId the caller supplied, which need not match the SystemId the session was created
        /// with.
        /// </summary>
        private void KillSession(string guid, string systemId) {
            if (!_moduleObjects.ContainsKey(guid)) {
                Log.WarnFormat("Сессия с идентификатором {0} отсутствует", guid);
                return;
            }

            _moduleObjects[guid].Dispose();
            _moduleObjects.Remove(guid);

            var strBuilder = new StringBuilder();
            strBuilder.AppendFormat(
                "Сессия с идентификатором {0} была успешно завершена. Объект с идентификатором системы {1} уничтожен",
                guid,
                systemId);
            VisualDelegate.OnShowBaloonTip(Title, strBuilder.ToString(),
                ToolTipIcon.Warning);
        }

        /// <summary>
        /// Reports Success 0 whether or not the session exists; the answer is isAlive, 1 or 0. A
        /// live session also yields sessionId and certificate serial, as
        /// {"isAlive":1,"sessionId":"…","certificateNumber":"…"}, while an unknown id gives
        /// {"isAlive":0}. Any exception, for example from GetCertSerialNumber, becomes -1 with the
        /// exception text as Data.
        /// </summary>
        private static CrResult ExecuteCheckSession(Dictionary<string, string> parameters) {
            var res = new CrResult();

            try {
                string guid = parameters[Sessionid];
                bool isAlive = guid != null && _moduleObjects.ContainsKey(guid);

                res.Success = 0;
                res.Message = isAlive ? "Сессия активна" : "Сессия неактивна";

                dynamic data = new JObject();
                data.isAlive = isAlive ? 1 : 0;
                if (isAlive) {
                    data.sessionId = guid;
                    data.certificateNumber = _moduleObjects[guid].GetCertSerialNumber();
                }
                res.Data = data.ToString();
            }
            catch (Exception ex) {
                const string errMsg = "Ошибка при проверке существования сессии.";
                Log.Error(errMsg, ex);
                res.Success = -1;
                res.Message = errMsg;
                res.Data = ex.Message;
            }

            return res;
        }

        /// <summary>
        /// Collects the request fields and asks LocalCryptoApiProvider to build a certificate
        /// request; no session is involved. keyUsage must be an integer string, and a malformed one
        /// throws FormatException out of this method.
        /// </summary>
        private CrResult ExecuteRequestCertificate(Dictionary<string, string> parameters) {
            VisualDelegate.OnShowBaloonTip(Title, "Выполнение операции \"Создание запроса на сертификат\"",
                ToolTipIcon.Info);

            var subject = parameters.SetValueFromParameters("subject");
            var extKeyUsages = parameters.SetValueFromParameters(ExtendedKeyUsage);
            var policies = parameters.SetValueFromParameters(Policies);
            var keyUsage = parameters.ContainsKey(KeyUsage) ? int.Parse(parameters[KeyUsage]) : 0;
            var provider = parameters.SetValueFromParameters("provider");
            var signAlg = parameters.SetValueFromParameters("signatureAlgorithm");
            var hashAlg = parameters.SetValueFromParameters("hashAlgorithm");
            var subSignTool = parameters.SetValueFromParameters(SubjectSignTool);
            // For subjectSignTool, extendedKeyUsage and keyUsage, the camelCase key wins. The
            // all-lowercase spelling, such as "subjectsigntool", is tried only when the first
            // yields a blank value, or 0 for keyUsage. So keyUsage "0" together with keyusage
            // "128" ends up as 128.
            if (string.IsNullOrWhiteSpace(subSignTool))
                subSignTool = parameters.SetValueFromParameters(SubjectSignTool.ToLower());
            if (string.IsNullOrWhiteSpace(extKeyUsages))
                extKeyUsages = parameters.SetValueFromParameters(ExtendedKeyUsage.ToLower());
            if (keyUsage == 0) {
                keyUsage = parameters.ContainsKey(KeyUsage.ToLower())
                    ? int.Parse(parameters[KeyUsage.ToLower()])
                    : 0;
            }

            var res = LocalCryptoApiProvider.RequestCertificate(
                subject,
                keyUsage,
                extKeyUsages,
                policies,
                subSignTool,
                provider,
                signAlg,
                hashAlg).Convert();

            // The same converted result is returned either way; only the balloon text and icon
            // depend on Success.
            if (res.Success == 0) {
                VisualDelegate.OnShowBaloonTip(Title,
                    "Формирование запроса на сертификат успешно заверешно.",
                    ToolTipIcon.Info);
                return res;
            }

            VisualDelegate.OnShowBaloonTip(Title,
                "Формирование запроса на сертификат завершилось с ошибкой.",
                ToolTipIcon.Error);
            return res;
        }

        /// <summary>
        /// Sends an operation to the caller's session by name. It returns true only when the
        /// session is missing, with the error in onExecute for the caller to return. Otherwise it
        /// returns false and leaves the outcome in res. Type.GetMethod finds the method by the
        /// exact, case-sensitive enum text, so Sign maps to ICryptoApiProvider.Sign; it throws
        /// AmbiguousMatchException if that name is overloaded.
        /// </summary>
        private bool ExecuteMethodByName(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb, 
            ref CrResult res, out CrResult onExecute) {
            ICryptoApiProvider cryptoApiProvider = null;
            string guid = null;
            if (parameters.ContainsKey(Sessionid))
                guid = parameters[Sessionid];

            if (guid != null && _moduleObjects.ContainsKey(guid))
                cryptoApiProvider = _moduleObjects[guid];

            // showTip defaults to true, and "false" suppresses every balloon in this method. A
            // value that is not a bool makes bool.Parse throw before the session check.
            var showTip = !parameters.ContainsKey("showTip") || bool.Parse(parameters["showTip"]);

            if (cryptoApiProvider == null) {
                Log.Error("Сессия с guid='" + guid + "' не существует. Требуется инициализация.");
                if (showTip)
                    VisualDelegate.OnShowBaloonTip(Title,
                        "Сессия не указана либо не существует. Выполните инициализацию",
                        ToolTipIcon.Error);

                // The error result carries the requested guid, possibly null, in Data.
                onExecute = new CrResult(-1, "Сессия не указана либо не существует. Выполните инициализацию.", guid);
                return true;
            }
            Log.Debug("Сессионный объект с guid='" + guid + "' найден.");


            // The operation description shown to web callers comes from turning the enum into text
            // and back through SelreRaOperation.
            if (isWeb)
                VisualDelegate.OnShowBaloonTip(Title,
                    "Выполнение операции \"" + SelreRaOperation.GetDescription(SelreRaOperation.FromString(methodName.ToString())) +
                    "\"", ToolTipIcon.Info);

            var mInfo = typeof(ICryptoApiProvider).GetMethod(methodName.ToString());
            var arrParameters = new List<object>();
            if (mInfo != null) {
                // Marks the session as used before the call, so _closeSession postpones its
                // removal by one more timeout.
                cryptoApiProvider.WasAction = true;

                Log.Info("Вызван метод " + methodName);
                // Arguments are matched to the interface method's parameter names, not to
                // positions: a request key "content" feeds a parameter named content. Missing or
                // blank values become null. For a value-type parameter, MethodInfo.Invoke then
                // passes that type's default, such as 0 or false.
                foreach (ParameterInfo pInfo in mInfo.GetParameters()) {
                    var paramName = pInfo.Name;

                    if (parameters.ContainsKey(paramName) && !string.IsNullOrWhiteSpace(parameters[paramName])) {
                        // анализ параметра и попытка создания 
                        object currentParam = null;
                        var paramValue = parameters[paramName];

                        // The conversion follows the declared type: a string is passed as is and a
                        // bool goes through bool.Parse. Otherwise the first of int, long or double
                        // that the declared type can hold wins. IsAssignableFrom also matches
                        // object and interfaces that int implements, so such a parameter receives
                        // an int parsed from the text. Parse errors throw FormatException, which
                        // is not caught here.
                        if (pInfo.ParameterType == typeof(String)) {
                            currentParam = paramValue;
                        }
                        else if (pInfo.ParameterType == typeof(bool)) {
                            currentParam = bool.Parse(paramValue);
                        }
                        else if (pInfo.ParameterType.IsAssignableFrom(typeof(int))) {
                            currentParam = int.Parse(paramValue);
                        }
                        else if (pInfo.ParameterType.IsAssignableFrom(typeof(long))) {
                            currentParam = long.Parse(paramValue);
                        }
                        else if (pInfo.ParameterType.IsAssignableFrom(typeof(double))) {
                            currentParam = double.Parse(paramValue);
                        }
                        else {
                            // при определении типа в ICryptoProvider нужно брать ровно то же, что используется при его вызове, иначе метод не найдется 
                            // не определено
                            Log.Warn(string.Format("Тип параметра {0} ({1}) метода {2} не опеделен. Будет использовано null.", pInfo.Name, paramValue, methodName));
                        }

                        arrParameters.Add(currentParam);
                    }
                    else {
                        Log.Warn(string.Format("Параметр {0} метода {1} не задан.", pInfo.Name, methodName));
                        arrParameters.Add(null);
                    }
                }
            }
            var parametersArr = arrParameters.ToArray();
            
            if (mInfo != null) {
                // The cast expects each dispatched interface method to return SelreRaResult. An
                // exception from the provider arrives wrapped in TargetInvocationException and is
                // not caught here.
                var cryptoRes = (SelreRaResult)mInfo.Invoke(cryptoApiProvider, parametersArr);
                res = cryptoRes.Convert();

                // After verification or signature parsing succeeds, a per-signature summary
                // balloon is shown before the general result balloon, so a caller with showTip on
                // sees two tips.
                if (methodName.Equals(SelreRaOperationEnum.Verify) || methodName.Equals(SelreRaOperationEnum.checkdata) ||
                    methodName.Equals(SelreRaOperationEnum.parseSignature)) {
                    // съедем избегански со штатной JSON, сделаем по-людски с Newtonsoft
                    if (res.Success == 0) {
                        // Only result.signatures from the provider's JsonVerify is used. When
                        // JsonVerify or that token is null, the summary is skipped.
                        JToken signatures = cryptoRes.JsonVerify != null ? cryptoRes.JsonVerify["result"]["signatures"] : null;
                        if (signatures != null) {
                            StringBuilder stringBuilder;
                            bool status;
                            BuildMessageAfterVerify(out stringBuilder, signatures, out status);
                            if (stringBuilder != null && stringBuilder.Length > 0) {
                                if (showTip)
                                    VisualDelegate.OnShowBaloonTip(Title, stringBuilder.ToString(), status ? ToolTipIcon.Info : ToolTipIcon.Error);
                            }
                        }
                    }
                }
                if (showTip)
                    VisualDelegate.OnShowBaloonTip(Title, res.Message, res.Success == 0 ? ToolTipIcon.Info : ToolTipIcon.Error);
            }
            // onExecute is null whenever false is returned; in that case callers read only res.
            onExecute = null;
            return false;
        }

        /// <summary>
        /// Writes one line per signature, numbered from 1, and sets status to false if any entry
        /// has signature_status -1. For three entries with statuses 0, -1 and 0, the lines report
        /// No1 valid, No2 invalid and No3 valid, and status ends false, so the caller uses the
        /// error icon. An entry without signature_status counts as valid.
        /// </summary>
        private static void BuildMessageAfterVerify(out StringBuilder stringBuilder, JToken signatures, out bool status) {
            stringBuilder = new StringBuilder();
            var index = 1;
            status = true;
            foreach (var jObject in signatures.Select(item => JObject.Parse(item.ToString()))) {
                if (((dynamic)jObject).signature_status == -1) {
                    stringBuilder.AppendLine($"ЭП №{index} не верна.");
                    status = false;
                }
                else
                    stringBuilder.AppendLine($"ЭП №{index}  верна.");
                index++;
            }
        }

        /// <summary>
        /// Creates a session: a new GUID becomes the key, CreateNewCryptoObject supplies the
        /// provider, and res.Data receives JSON with sessionId, certificateNumber, subject and cn.
        /// The method returns true only when creation threw, with the error in crResult. A null
        /// provider is reported through res with -1 and systemId in Data, and the method returns
        /// false.
        /// </summary>
        private bool ExecuteInit(Dictionary<string, string> parameters, ref CrResult res, out CrResult crResult) {
            var systemId = parameters.ContainsKey(Systemid) ? parameters[Systemid] : "";

            Log.Info("Инициализация криптосессии для системы '" + systemId + "'");
            
            string guid = Guid.NewGuid().ToString();

            // A freshly generated GUID is not normally present already; this guard only keeps Add
            // below from throwing on a duplicate key.
            if (_moduleObjects.ContainsKey(guid))
                _moduleObjects.Remove(guid);

            ICryptoApiProvider cryptoApiProvider;
            try {
                cryptoApiProvider =
                    CreateNewCryptoObject(parameters);
            }
            catch (Exception ex) {
                var errMsg = "Ошибка при инициализации криптографической сессии";
                Log.Error(errMsg, ex);
                crResult = new CrResult(-1, errMsg, ex.Message);
                return true;
            }

            if (cryptoApiProvider != null) {
                _moduleObjects.Add(guid, cryptoApiProvider);
                dynamic data = new JObject();
                data.data = new JObject();
                data.data.sessionId = guid;
                data.data.certificateNumber = cryptoApiProvider.GetCertSerialNumber();
                data.data.subject = cryptoApiProvider.GetCertSubject();
                data.data.cn = cryptoApiProvider.GetCommonName();
                res.Data = data.data.ToString();
                Log.Debug("Создан криптографический объект: " + guid + "\n" + cryptoApiProvider);
                Log.Info("При инициализации системы '" + systemId + "' был получен идентификатор сессии " + guid);
                // Without an immortal key, the session gets an idle timer: BeginInvoke runs
                // _closeSession on a thread-pool thread that sleeps for the configured timeout.
                // With the key present, whatever its value, the session lasts until kill,
                // ClearSessions or process exit.
                if (!parameters.ContainsKey(Immortal)) {
                    var delegateInvoker = new CloseSessionHandler(_closeSession);
                    delegateInvoker.BeginInvoke(guid, null, null);
                }
                else {
                    Log.Debug("Объект " + guid + " бессмертен");
                }
                res.Message = "Создан криптографический объект: " + guid;
            }
            else {
                Log.Error("Криптографический объект для системы '" + systemId + "' не был создан");
                res = new CrResult(-1, "Не удалось инициализировать систему", systemId);
            }

            crResult = null;
            return false;
        }

        /// <summary>
        /// Действие, выполняемое при остановке плагина
        /// </summary>
        public override void OnStop() {
            // Releases the qualified-signature configuration loaded in AfterStart or by
            // loadConfigFiles.
            Log.Info("Остановка плагина 'Криптосервер'");
            CryptoApiHelper.UnloadQualifiedConfig();
        }

        /// <summary>
        /// Получение списка выпадающих элементов для иконки
        /// </summary>
        /// <returns>список выпадающий элементов</returns>
        public override List<CrMenuItem> GetToolStripItems() {
            // The first item picks a default certificate through the form. The second starts a TSL
            // refresh on a background thread with showBaloonMessage set, unlike the startup
            // refresh in MandatoryAction.
            return new List<CrMenuItem> {
                new CrMenuItem("Выбрать сертификат по умолчанию", null, menuChooseCert_Click),
                new CrMenuItem("Обновление реестра аккредитованных УЦ ", null,
                    delegate(object sender, EventArgs args) {
                        RunUpdateTsl(true);
                    })
            };
        }

        /// <summary>
        /// After the user picks a certificate, asks the host to save plugin settings. It finds a
        /// loaded assembly whose full name contains a fixed marker, creates its CrClient.CrManager
        /// type with the parameterless constructor, and invokes SavePluginSettings. Without a
        /// matching assembly, First throws; that and any other reflection failure are logged and
        /// shown as an error balloon. A cancelled choice (null) saves nothing.
        /// </summary>
        private void menuChooseCert_Click(object sender, EventArgs e) {
            var cert = _form.ChooseDefaultCertificate(string.Empty, "Выбор сертификата по умолчанию.", false);
            if (cert == null)
                return;

            try {
                var crManagerType = AppDomain.CurrentDomain.GetAssemblies()
                    .First(asm => asm.FullName.Contains("Crypto+DE")).GetType("CrClient.CrManager");
                var saveMethod = crManagerType.GetMethod("SavePluginSettings");
                var clientManger = Activator.CreateInstance(crManagerType);
                saveMethod.Invoke(clientManger, null);
            }
            catch (Exception ex) {
                Log.Error("Не удалось сохранить настройки", ex);
                VisualDelegate.OnShowBaloonTip(Title, "Не удалось сохранить настройки", ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// The update runs on its own thread, so the menu click or startup path returns at once.
        /// The apartment state must be set before Start, and STA gives any Windows Forms or COM
        /// component the updater uses the model it needs. tslUrl is read when the thread runs, not
        /// when it is created.
        /// </summary>
        private void RunUpdateTsl(bool showBaloonMessage) {
            var trustListUpdateThread = new Thread(() => {
                var updater = new TslUpdater(this);
                updater.Update(Properties.Settings.Default.tslUrl, showBaloonMessage);
            });
            trustListUpdateThread.SetApartmentState(ApartmentState.STA);
            trustListUpdateThread.Start();
        }

        /// <summary>
        /// Получение информации о плагине для диагностики
        /// </summary>
        /// <returns>Информация о плагине для диагностического пакета</returns>
        public override JObject GetSpecialInfo(Type getType) {
            // Produces {"cryptoServer":{"cryptoProviders":…,"files":…}}. The provider list is the
            // data member of the EnumProviders JSON, parsed again; if that fails, cryptoProviders
            // is null. files is added only when GetResourceInfo returns something, and an
            // exception from that call is not caught here.
            Log.Info("Получение ифнформации о криптопровайдерах для диагностики");
            dynamic jObject = new JObject();

            jObject.cryptoServer = new JObject();

            // получение информации с помощью EnumProviders (опасно?)
            JObject data = null;
            try {
                data = JObject.Parse(LocalCryptoApiProvider.EnumProviders().JObject["data"].ToString());
            }
            catch (Exception ex) {
                Log.Error("Ошибка при получении информации из JSON", ex);
            }

            jObject.cryptoServer.cryptoProviders = data;

            // получение информации с помощью GetResourceInfo (опасно?)
            var info = LocalCryptoApiProvider.GetResourceInfo();
            if (info != null) {
                jObject.cryptoServer.files = info;
            }
            return jObject;
        }

        /// <summary>
        /// Получение пути, в котором располагаются файлы, которые нужно заархивировать
        /// </summary>
        /// <returns></returns>
        public override string GetFilesPath() {
            // Rebuilds the diagnostic folder under the temp path on every call. It clears and
            // recreates the folder, exports the personal, root and intermediate CA stores plus
            // CRLs into a store subfolder, then copies the two config files beside it. Each step
            // logs its own failure and continues, so the returned path may hold only part of the
            // data.
            var path = Path.Combine(Path.GetTempPath(), "CryptoServerFiles");

            try
            {
                CrUtils.ClearDirectory(path);
                Directory.CreateDirectory(path);
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
            }


            Log.Info("Экспорт личных сертификатов");
            string pathCert = Path.Combine(path, "Хранилища");
            try
            {
                CrUtils.ClearDirectory(pathCert);
                Directory.CreateDirectory(pathCert);
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
            }
            
            // Must follow recreating the subfolder: the .p7b files are written straight into it,
            // and File.WriteAllBytes does not create directories.
            ExportCertificateStores(pathCert);

            try
            {
                // A failed CRL export is logged and does not stop the config files from being
                // copied.
                LocalCryptoApiProvider.ExportCrlFromStore(Path.Combine(pathCert, "crls"));
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при экспорте crl из хранилища", ex);
            }

            // The config files are located in the plugin assembly's folder and copied under their
            // own file names.
            var file = GetResourceFilePath("TSLExt.1.0.xml");
            CopyFile("TSLExt.1.0.xml", file, path);

            file = GetResourceFilePath("CheckConfig.xml");
            CopyFile("CheckConfig.xml", file, path);

            return path;
        }

        /// <summary>
        /// Returns the first file in the plugin assembly's folder whose full path ends with
        /// searchFile, with a case-sensitive match. It returns null when nothing matches (First
        /// throws and the error is logged) or when the folder cannot be read. Matching is by
        /// suffix, so xCheckConfig.xml would also match CheckConfig.xml.
        /// </summary>
        private static string GetResourceFilePath(string searchFile) {
            string filePath = null;
            try
            {
                var appLocation = Assembly.GetAssembly(typeof(CryptoServer)).Location;
                appLocation = Path.GetDirectoryName(appLocation);
                if (appLocation != null) {
                    filePath = Directory.GetFiles(appLocation).First(f => f.EndsWith(searchFile));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return filePath;
        }

        /// <summary>
        /// Copies without overwrite, so an existing file of that name in path makes File.Copy
        /// throw; such an error is only logged. GetFilesPath clears the folder beforehand.
        /// resFileName is used only in log messages.
        /// </summary>
        private static void CopyFile(string resFileName, string filePath, string path) {
            Log.Info($"Подготовка к копированию файла {resFileName}.");
            try {               
                if (filePath != null && File.Exists(filePath)) {
                    var name = Path.GetFileName(filePath);
                    File.Copy(filePath, Path.Combine(path, name));
                }
                else {
                    Log.Error(
                        $"Файл {resFileName} не найден! Копирование в диагностический пакет не будет произведено.");
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Exports the current user's personal, root and intermediate CA stores, one after another,
        /// as PKCS#7 files, reusing a single X509Store variable. Open uses only OpenExistingOnly,
        /// which is read-only because ReadOnly is the zero flag, and fails if the store is missing.
        /// An exception in one store skips the remaining ones; finally closes whichever store was
        /// opened last.
        /// </summary>
        private void ExportCertificateStores(string path)
        {
            X509Store store = null; 
            try {
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                var sizeStore = store.Certificates.Export(X509ContentType.Pkcs7);                
                if (sizeStore != null){
                    var strInfoByte = $"Данных о личных сертификатах получено:{sizeStore.Length}, б";
                    var strErrorMmsg = "Ошибка при сохранении данных о личных сертификатов";
                    const string fileName = "Личные.p7b";
                    SaveStoreOnDisk(strInfoByte, path, fileName, sizeStore, strErrorMmsg);
                }
                else {
                    Log.Error("Данные о личных сертификатах не были получены!");
                }
                store.Close();

                store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                sizeStore = store.Certificates.Export(X509ContentType.Pkcs7);
                if (sizeStore != null){
                    var strInfoByte = $"Данных о корневых сертификатах получено:{sizeStore.Length}, б";
                    var strErrorMmsg = "Ошибка при сохранении данных о корневых сертификатов";
                    const string fileName = "Корневые.p7b";
                    SaveStoreOnDisk(strInfoByte, path, fileName, sizeStore, strErrorMmsg);
                }
                else {
                    Log.Error("Данные о корневых сертификатах не были получены!");
                }
                store.Close();

                store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                sizeStore = store.Certificates.Export(X509ContentType.Pkcs7);
                if (sizeStore != null){
                    var strInfoByte = $"Данных о сертификатах промежуточных центров сертификации получено:{sizeStore.Length}, б";
                    var strErrorMmsg = "Ошибка при сохранении данных о сертификатах промежуточных центров сертификации";
                    const string fileName = "CA.p7b";
                    SaveStoreOnDisk(strInfoByte, path, fileName, sizeStore, strErrorMmsg);
                }
                else {
                    Log.Error("Данные о сертификатах " +
                              "промежуточных центров сертификации не были получены!");
                }
            }
            catch (Exception ex) {
                Log.Error("Ошибка при экспорте хранилищ сертификатов.", ex);
            }
            finally {
                if (store != null)
                    store.Close();
            }
        }

        /// <summary>
        /// Logs the size message first, then writes bytes to path/fileName, replacing any existing
        /// file. A write error is logged with errMMsg and goes no further.
        /// </summary>
        private static void SaveStoreOnDisk(string format, string path, string fileName, byte[] bytes, string errMMsg)
        {
            Log.Info(format);
            try {
                File.WriteAllBytes(Path.Combine(path, fileName), bytes);
            }
            catch (Exception ex) {
                Log.Error(errMMsg, ex);
            }
        }

        /// <summary>
        /// Получение предустановленных настроек
        /// </summary>
        /// <returns/>
        public override SettingsPropertyCollection GetSettingsPropertyCollection()
        {
            // Each SettingsProperty is the object held by the settings class itself, so setting
            // DefaultValue here changes that shared metadata. Afterwards DefaultValue reports the
            // value current at this call rather than the declared default.
            var props = new SettingsPropertyCollection();

            foreach (SettingsProperty prop in Properties.Settings.Default.Properties)
            {
                var property = prop;
                property.DefaultValue = Properties.Settings.Default[prop.Name];
                props.Add(property);
            }

            // pluginVersion is created here, not taken from the settings, so the collection also
            // reports the plugin Version.
            var vProperty = new SettingsProperty("pluginVersion");
            vProperty.DefaultValue = Version;
            props.Add(vProperty);
            return props;
        }

        /// <summary>
        /// Сохранение произведенных настроек
        /// </summary>
        public override void SaveSettingsFromForm()
        {
            //при закрытии окна настроек проверять, активна ли какая-нибудь сессия, при наличии - попереть просьбу подтвердить завершение сессии при нажатии кнопки "ок" в диалоговом окне
            var filteredItems = _moduleObjects
                .Where(item => !string.Equals("CryptoFile", item.Value.SystemId)).ToArray();
            // Sessions whose SystemId is exactly "CryptoFile" are not listed. Any other live
            // session is listed on its own line as "guid - systemId", and the user must confirm.
            // Cancel throws OperationCanceledException, so nothing below runs. OK continues, and
            // ClearSessions at the end disposes every session, the unlisted ones included.
            if (filteredItems.Any()) {
                var result = filteredItems.Aggregate("", 
                    (current, session) => current + session.Key + " - " + session.Value.SystemId + Environment.NewLine);               
                result = "Имеются активные сессии: " + Environment.NewLine + result + Environment.NewLine 
                         + "При сохранении настроек сессии будут уничтожены. Продолжить?";
                if (MessageBox.Show(result, Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) 
                    != DialogResult.OK)
                    throw new OperationCanceledException("Пользователь отменил сохранение настроек");
                Log.Warn("Пользователь выбрал продолжение сохранения настроек");
            }

            Log.Info("Обновление настроек, заданных пользователем.");
            // The form writes its values into settings first, so that SetLevel reads the new
            // logLevel.
            _form.UpdateAppSettings();
            SetLevel(Properties.Settings.Default.logLevel);
            Log.Info("Обновление завершено.");
            ClearSessions();
        }

        /// <summary>
        /// очищает список сессий
        /// </summary>
        private void ClearSessions() {
            // Disposes every session, logging and skipping any that throw, then swaps in a new
            // empty dictionary instead of clearing the old one. Pending _closeSession calls read
            // the field again after their sleep, find nothing, and return without a balloon.
            foreach (var moduleDictObject in _moduleObjects) {
                try {
                    moduleDictObject.Value.Dispose();
                }
                catch (Exception ex) {
                    Log.Error("Ошибка очистки сессии: " + moduleDictObject.Key, ex);
                }
               
            }
            _moduleObjects = new ConcurrentDictionary<string, ICryptoApiProvider>();
        }

        /// <summary>
        /// Обязательное действие подключаемого модуля
        /// </summary>
        public override void MandatoryAction() {
            // Integrity checking runs only when it is enabled and cloud signing is off.
            // tslUpdateOnStartup has three values. -1 means undecided and is settled once, to 0 if
            // the sync plugin is installed and 1 otherwise, then saved so later starts keep that
            // choice. 1 starts a TSL refresh in the background without balloons.
            Log.Debug(this.ActionDelegate);

            if (Properties.Settings.Default.checkIntegrity && !Properties.Settings.Default.useCloudSign) {
                CheckIntegrity();
            }

            var syncPluginEnabled = IsSyncPluginEnabled();

            if (Properties.Settings.Default.tslUpdateOnStartup == -1)
            {
                Properties.Settings.Default.tslUpdateOnStartup = (syncPluginEnabled ? 0 : 1);
                Properties.Settings.Default.Save();
            }

            if (Properties.Settings.Default.tslUpdateOnStartup == 1) {
                Log.Info("Обновления TSL при запуске приложения");
                RunUpdateTsl(false);
            }
        }

        /// <summary>
        /// Asks the host's client whether the plugin named syncplugin is installed. A null or
        /// non-bool reply leaves result null, and result ?? result.HasValue then yields false; a
        /// true or false reply is returned as it is.
        /// </summary>
        private bool IsSyncPluginEnabled() {
            var parameters = new Dictionary<string, object> { { "pluginName", "syncplugin" } };
            var result = ActionDelegate.OnCallPluginMethod("client", OpenMethod.HasPluginInstalled, parameters) as bool?;
            return result ?? result.HasValue;
        }

        /// <summary>
        /// Has three stages. CheckFiles first compares the files with stored hashes. If that fails,
        /// missing or empty hash files, and then missing application files, each end the process
        /// with exit code 1 after a message box. CalcHash then looks for mismatches: Yes recomputes
        /// via RecalcHash and returns once no errors remain, while No or persisting errors exit
        /// with code 1. No errors only logs success.
        /// </summary>
        private void CheckIntegrity() {
            Log.Info("Вызов операции проверки хешей файлов");

            var fileHashPair = OnGetHashFiles();
            Dictionary<string, List<IntegrityCheckError>> dic;
            var notExistFiles = new Dictionary<string, List<IntegrityCheckError>>();

            if (!_integrityChecker.CheckFiles(fileHashPair)) {
                Log.Warn("При проверке целостности приложения были обнаружены ошибки.");
                dic = _integrityChecker.GetErrors();
                // Flattens key-to-errors into pairs and keeps those with a NotFound or Empty
                // error. Each such key is kept with its whole error list, so the message prints
                // all of that key's errors, not only the matching ones.
                notExistFiles = dic.SelectMany(item => item.Value, (item, errMsg) => new { item, errMsg })
                    .Where(t => t.errMsg.ErrorType == ErrorType.NotFound || t.errMsg.ErrorType == ErrorType.Empty)
                    .Select(t => t.item)
                    .ToDictionary(item => item.Key, item => item.Value);
                if (notExistFiles.Count > 0) {
                    var message = new StringBuilder("Обнаружено нарушение целостности файлов.");
                    message.AppendLine(Environment.NewLine);
                    foreach (var errMsg in notExistFiles.SelectMany(item => item.Value)) {
                        message.AppendLine(errMsg.ErrorMessage);
                        message.AppendLine(Environment.NewLine);
                    }

                    Log.Error("Не найдены файлы хэшей. Работа приложения будет остановлена.");
                    MessageBox.Show(message.ToString(), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Environment.Exit ends the whole process here, so nothing after it runs.
                    Environment.Exit(1);
                }

                try {
                    // If this query throws, the error is logged and notExistFiles keeps its
                    // previous contents, which are empty at this point.
                    notExistFiles = dic.SelectMany(item => item.Value, (item, errMsg) => new { item, errMsg })
                        .Where(t => t.errMsg.ErrorType == ErrorType.NotExist)
                        .Select(t => t.item)
                        .ToDictionary(item => item.Key, item => item.Value);
                }
                catch (Exception ex) {
                    Log.Error(ex);
                }

                if (notExistFiles.Count > 0) {
                    var message = new StringBuilder("Обнаружено нарушение целостности файлов");
                    foreach (var errMsg in notExistFiles.SelectMany(item => item.Value)) {
                        message.AppendLine(errMsg.ErrorMessage);
                    }

                    Log.Error("Не найдены файлы приложения. Работа приложения будет остановлена.");
                    MessageBox.Show(message.ToString(), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }
            }

            // Runs whether or not CheckFiles passed. From here on, only the errors read after
            // CalcHash decide whether the process continues.
            _integrityChecker.CalcHash();
            dic = _integrityChecker.GetErrors();
            if (dic.Count > 0) {
                var message = new StringBuilder("Обнаружено нарушение целостности файлов");
                message.AppendLine(Environment.NewLine);
                foreach (var errMsg in dic.SelectMany(item => item.Value)) {
                    message.AppendLine(errMsg.ErrorMessage);
                }

                if (notExistFiles.Count == 0) {
                    message.AppendLine("Пересчитать хэши?");

                    // Yes recomputes the hashes and returns if that clears every error; otherwise
                    // the rebuilt message falls through to the final error box and exit. No exits
                    // at once.
                    var result = MessageBox.Show(message.ToString(), string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    switch (result) {
                        case DialogResult.Yes:
                            _integrityChecker.RecalcHash();
                            if (_integrityChecker.GetErrors().Count == 0) {
                                Log.Info("Проверка целостности приложения успешно завершена.");
                                return;
                            }
                            else {
                                dic = _integrityChecker.GetErrors();
                                message = new StringBuilder("Обнаружено нарушение целостности файлов");
                                message.AppendLine(Environment.NewLine);
                                foreach (var errMsg in dic.SelectMany(item => item.Value)) {
                                    message.AppendLine(errMsg.ErrorMessage);
                                }
                            }
                            break;
                        case DialogResult.No:
                            Environment.Exit(1);
                            break;
                    }
                }

                Log.Info("При проверке хэшей файлов были обнаружены ошибки.");
                MessageBox.Show(message.ToString(), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }
            else
                Log.Info("Проверка целостности приложения успешно завершена.");
        }

        protected override void SetCommonName() {
            CommonName = "crpSettingsCryptoServer";
        }

        #region private functions

        /// <summary>
        /// Exposes the same Properties.Settings.Default instance that every method here reads and
        /// writes.
        /// </summary>
        protected override ApplicationSettingsBase GetPluginSettings() {
            return Properties.Settings.Default;
        }

        /// <summary>
        /// Builds a provider from settings that request parameters override for this session only.
        /// A non-blank parameter whose key exactly matches a setting name is converted to that
        /// setting's runtime type, so revocationMode "1" becomes the int 1. Unknown keys are only
        /// logged, and a failed conversion skips that setting. Every path reloads settings
        /// afterwards, which drops the overrides; success also saves the chosen serial as the new
        /// default.
        /// </summary>
        private ICryptoApiProvider CreateNewCryptoObject(Dictionary<string, string> parameters) {
            Log.Info("Инициализация криптобиблиотеки");
            var cookies = parameters.ContainsKey(Cookies) ? parameters[Cookies] : string.Empty;

            foreach (var property in parameters.Where(property => !string.IsNullOrWhiteSpace(property.Value))) {
                if (!Properties.Settings.Default.Properties.Cast<SettingsProperty>()
                    .Any(prop => prop.Name.Equals(property.Key))) {
                    Log.WarnFormat("Настройка {0} не существует.", property.Key);
                }
                else {
                    try {
                        var propType = Properties.Settings.Default[property.Key].GetType();
                        Properties.Settings.Default[property.Key] = Convert.ChangeType(parameters[property.Key], propType);

                    }
                    catch (Exception ex) {
                        Log.Error(string.Format("Ошибка при изменении настройки {0}.", property.Key), ex);
                    }
                }
            }

            // These helper delegates are static, so they point at the plugin instance that most
            // recently created a session.
            CryptoApiHelper.ActionDelegate = this.ActionDelegate;
            CryptoApiHelper.VisualDelegate = this.VisualDelegate;
            
            var certSerialNumber = string.Empty;
            // useDefault "true" selects the saved default serial; "false" or an absent key leaves
            // it empty. A value that is not a bool throws from bool.Parse, and ExecuteInit catches
            // and reports it.
            if (parameters.ContainsKey(UseDefault)) {
                certSerialNumber = bool.Parse(parameters[UseDefault])
                    ? Properties.Settings.Default.defaultCertificate
                    : string.Empty;
            }

            var systemId = parameters.ContainsKey(Systemid) ? parameters[Systemid] : string.Empty;
            // forceInit is a presence flag, while verifyOnlyGost defaults to true when absent.
            var forceInit = parameters.ContainsKey(ForceInit);
            var verifyOnlyGost = !parameters.ContainsKey(VerifyOnlyGost) || bool.Parse(parameters[VerifyOnlyGost]);

            ICryptoApiProvider cryptoApiProvider;
            try {
                // The settings read here already include this request's overrides. The algorithm
                // OIDs come from SelreRaOids tables keyed by the saved setting. A missing entry
                // throws inside this try and follows the reload-and-rethrow path.
                var cryptoParams = new CryptoApiParams() {
                    SignExtensions = Properties.Settings.Default.signExtensions,
                    EncryptExts = Properties.Settings.Default.encryptExtensions,
                    RevocationFlag = Properties.Settings.Default.revocationFlag,
                    RevocationMode = Properties.Settings.Default.revocationMode,
                    VerificationFlag = Properties.Settings.Default.verificationFlag,
                    DefaultCertificate = certSerialNumber,
                    ExtendedKeyUsages = Properties.Settings.Default.extendedKeyUsages,
                    SerialNumbers = Properties.Settings.Default.serialNumbers,
                    SerialNumbersCa = Properties.Settings.Default.serialNumbersCA,
                    Cookies = cookies,
                    SystemId = systemId,
                    CheckQualifiedMode = Properties.Settings.Default.checkQualifiedMode,
                    Policies = Properties.Settings.Default.policies,
                    ForceInit = forceInit,
                    FinalResult = Properties.Settings.Default.finalResult,
                    VerifyOnlyGost = verifyOnlyGost,
                    SignFlag = Properties.Settings.Default.signFlag,
                    TspUrl = Properties.Settings.Default.tspUrl,
                    EnabledIcon = false,
                    DisableVerifyCades = Properties.Settings.Default.disableVerifyCades,
                    UseCloudSign = Properties.Settings.Default.useCloudSign,
                    CloudSignServerUrl = Properties.Settings.Default.cloudServer,
                    CloudSignServerLogin = Properties.Settings.Default.cloudLogin,
                    CloudSignServerPassword = Properties.Settings.Default.cloudPassword,
                    SetLoginPassword = SetLoginPasswordCloud,
                    EncryptAlgoritmOid = SelreRaOids.EncryptAlgorithmOids[Properties.Settings.Default.encryptAlgoritm],
                    TspHashAlgoritmOid = SelreRaOids.TspHashAlgorithmOids[Properties.Settings.Default.tspHashAlgoritm],
                    AttorneyServiceAddress = Properties.Settings.Default.attorneyServiceAddress
                };

                cryptoApiProvider = CryptoApiProviderFactory.GetCryptoApiProvider(cryptoParams);
            }
            catch (Exception ex) {
                // Reload discards the in-memory overrides and Save writes the reloaded values
                // back. throw then rethrows the original exception, stack intact, for ExecuteInit
                // to turn into an error result.
                Log.Error("Ошибка инициализации криптобиблиотеки", ex);
                Properties.Settings.Default.Reload();
                try {
                    Properties.Settings.Default.Save();
                }
                catch (Exception exSave) {
                    Log.Error(exSave);
                }
                throw;
            }

            // A provider without a certificate subject is returned as it is, with no balloon and
            // no change to the default certificate.
            if (string.IsNullOrWhiteSpace(cryptoApiProvider.GetCertSubject())) {
                Properties.Settings.Default.Reload();
                return cryptoApiProvider;
            }

            var initMessage = new StringBuilder();
            initMessage.AppendFormat("Выполнена инициализация криптографической сессии, выбран сертификат {0}", cryptoApiProvider.GetCertSubject());
            initMessage.Append(Environment.NewLine + cryptoApiProvider.GetActualPrivateKeyMessage());
            VisualDelegate.OnShowBaloonTip(Title, initMessage.ToString(), ToolTipIcon.Info);
            Log.Info(initMessage.ToString());

            // Reload must come before defaultCertificate is written; in the opposite order, the
            // request overrides would be saved along with it.
            Properties.Settings.Default.Reload();
            Properties.Settings.Default.defaultCertificate = cryptoApiProvider.GetCertSerialNumber();
            try {
                Properties.Settings.Default.Save();
            }
            catch (Exception ex) {
                Log.Error(ex);
            }
            return cryptoApiProvider;
        }

        /// <summary>
        /// Callback given to the form, to ChooseCertificate and to CryptoApiParams. It stores the
        /// cloud login and password under those exact setting names and saves at once, so a save
        /// exception reaches the caller.
        /// </summary>
        private void SetLoginPasswordCloud(string login, string password)
        {
            Properties.Settings.Default["cloudLogin"] = login;
            Properties.Settings.Default["cloudPassword"] = password;
            Properties.Settings.Default.Save();
        }

        protected override void InitActiveIcon() {
            ActiveIcon = new ActiveIcon("Криптосервер", Properties.Resources.yellow);
        }

        /// <summary>
        /// Idle timer for one session, started asynchronously from ExecuteInit. It sleeps for
        /// timeOut minutes, so 5 gives 300000 ms, and a negative value falls back to 20 minutes,
        /// 1200000 ms. On waking, a session used meanwhile has WasAction cleared and the method
        /// calls itself to wait another full period. An unused session is removed and a warning
        /// balloon appears; if the session is already gone, the method returns silently.
        /// </summary>
        private void _closeSession(string guid) {
            var timeOut = Properties.Settings.Default.timeOut * 60 * 1000;
            if (timeOut < 0) {
                timeOut = 20 * 60 * 1000;
            }
            Thread.Sleep(timeOut);

            StringBuilder strBuilder = null;

            if (guid != null && _moduleObjects.ContainsKey(guid)) {
                // systemId is captured before the entry is removed, because the final balloon text
                // needs it afterwards.
                string systemId = _moduleObjects[guid].SystemId;

                if (_moduleObjects.ContainsKey(guid) && _moduleObjects[guid].WasAction) {
                    _moduleObjects[guid].WasAction = false;
                    strBuilder = new StringBuilder();
                    strBuilder.AppendFormat(
                        "Найдена активная сессия системы '{1}' с идентификатором {0}",
                        guid,
                        _moduleObjects[guid].SystemId
                    );
                    Log.Info(strBuilder.ToString());
                    _closeSession(guid);
                    return;
                }

                strBuilder = new StringBuilder();
                if (_moduleObjects.ContainsKey(guid)) {
                    strBuilder.AppendFormat("Следующий объект будет уничтожен: {0}",
                        _moduleObjects[guid]);
                }
                Log.Debug(strBuilder.ToString());

                _moduleObjects.Remove(guid);

                strBuilder = new StringBuilder();
                strBuilder.AppendFormat(
                    "Сессия с идентификатором {0} была успешно завершена. Объект с идентификатором системы {1} уничтожен",
                    guid,
                    systemId
                );
            }

            if (strBuilder == null)
                return;

            Log.Info(strBuilder.ToString());
            VisualDelegate.OnShowBaloonTip(Title, strBuilder.ToString(), ToolTipIcon.Warning);
        }

        /// <summary>
        /// Applies one level name to both the base plugin logger and CryptoLogger; Initialize and
        /// SaveSettingsFromForm pass in the logLevel setting.
        /// </summary>
        public void SetLevel(string levelName)
        {
            base.SetLevel(levelName);
            CryptoLogger.SetLevel(levelName);
        }

        /// <summary>
        /// Used by setDefaultCertificateDate. Every failure throws an exception with a message: an
        /// empty personal store, a failed search, no valid certificates, or none with a suitable
        /// start. SelreRaUtils.FindCertificate finds the valid certificates under the saved check
        /// options and serial filters.
        /// </summary>
        private X509Certificate2 GetLatestCertificates() {
            X509Store localStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            Log.Info("Открывается личное хранилище сертификатов.");
            localStore.Open(OpenFlags.OpenExistingOnly);

            string exceptionMsg;
            if (localStore.Certificates.Count == 0) {
                exceptionMsg = "Личное хранилище не содержит сертификатов.";
                Log.Error(exceptionMsg);
                throw new Exception(exceptionMsg);
            }

            Log.InfoFormat("Личное хранилище содержит {0} сертификатов.", localStore.Certificates.Count);

            Log.Info("Выполняется поиск действующих сертификатов.");
            X509Certificate2Collection certificatesInStore;
            try {
                var checkConfig = new CheckConfig(new CheckConfigParams(
                    Properties.Settings.Default.revocationFlag,
                    Properties.Settings.Default.revocationMode,
                    Properties.Settings.Default.verificationFlag,
                    Properties.Settings.Default.extendedKeyUsages,
                    Properties.Settings.Default.policies,
                    (QualifiedMode)Properties.Settings.Default.checkQualifiedMode,
                    false,
                    Properties.Settings.Default.finalResult,
                    Properties.Settings.Default.disableVerifyCades));
                certificatesInStore = SelreRaUtils.FindCertificate(string.Empty,
                    Properties.Settings.Default.serialNumbers,
                    Properties.Settings.Default.serialNumbersCA,
                    checkConfig, false, true);
            }
            catch (Exception ex) {
                exceptionMsg = "Ошибка при поиске сертификатов в хранилище.";
                Log.Error(exceptionMsg, ex);
                throw new Exception(exceptionMsg);
            }

            if (certificatesInStore.Count == 0) {
                exceptionMsg = "Действующих сертификатов не найдено.";
                Log.Warn(exceptionMsg);
                throw new Exception(exceptionMsg);
            }

            // Keeps the certificate with the latest NotBefore that is not in the future; the floor
            // value rejects older ones. With certificates valid since a year ago and a month ago,
            // plus one starting next week, the month-old one wins. Because the test uses >=, on
            // equal NotBefore the one later in the collection replaces the earlier.
            X509Certificate2 latestCertificate = null;
            var latestCertificateDate = new DateTime(2000, 1, 1);
            foreach (X509Certificate2 certificate in certificatesInStore) {
                if (DateTime.Compare(certificate.NotBefore, latestCertificateDate) >= 0 && 
                    DateTime.Compare(certificate.NotBefore, DateTime.Now) <= 0) {
                    latestCertificate = certificate;
                    latestCertificateDate = certificate.NotBefore;
                }
            }

            if (latestCertificate == null) {
                exceptionMsg = "Не найден ни один действующий сертификат, изданный после 01.01.2000 и " +
                    "начинающий действовать до сегодняшнего дня. Сертификат по умолчанию не будет изменен.";
                Log.Warn(exceptionMsg);
                throw new Exception(exceptionMsg);
            }

            return latestCertificate;
        }

        /// <summary>
        /// File names returned to the base class for checking; they include the two configuration
        /// files that AfterStart loads and GetFilesPath copies.
        /// </summary>
        protected override string[] GetFilesForCheck() {
            return new[]
            {
                "TSLExt.1.0.xml",
                "CheckConfig.xml",
                "signature.xsl",
                "signatureTable.xsl",
                "verify.xsl"
            };
        }

        public override void SetOrderNumber() {
            OrderNumber = 0;
        }

        public override string GetPluginDirectory() => "cryptoServer";

        public override bool IsEnabled() {
            return Properties.Settings.Default.enabled;
        }

        public override void SetEnabledValue(bool value) {
            // The enabled flag lives in settings. The new value is set in memory first, so a
            // failed save is only logged while the change stays in effect for this run.
            Properties.Settings.Default.enabled = value;
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception ex) {
                Log.Error(ex);
            }
        }

        public override void ResetSettings() {
            // Reload discards unsaved in-memory changes before the form's certificate fields are
            // reset; _form must already exist from AfterStart.
            Properties.Settings.Default.Reload();
            _form.ResetCertFields();
        }

        #endregion

        #region empty function

        public string GetCertRequestUrl() {
            // Returns the configured certificate request URL straight from settings.
            return Properties.Settings.Default.certRequestURL;
        }

        #endregion
    }
}
