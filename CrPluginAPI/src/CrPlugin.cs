using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using CrPluginAPI.Implementation;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;

namespace CrPluginAPI
{
    /// <summary>
    /// Базовый класс плагина: жизненный цикл, список функций, настройки, делегаты к хосту
    /// </summary>
    public abstract class CrPlugin
    {
        #region Enums

        /// <summary>
        /// Операции плагинов; хост сопоставляет их по имени
        /// </summary>
        public enum SelreRaOperationEnum
        {
            /// <summary>
            /// Numeric values follow declaration order, so inserting a member shifts every later
            /// value. Matching by name is unaffected.
            /// </summary>
            Unknown = 0,
            [Description("Подпись")] Sign, [Description("Проверка подписи")] Verify,
            [Description("Шифрование")] Encrypt, [Description("Расшифрование")] Decrypt,
            [Description("Подпись XML")] SignXml, [Description("Подпись XML СМЭВ")] SignXmlSmev,
            [Description("Проверка подписи XML")] VerifyXml, [Description("Подпись и шифрование")] SignEncrypt,
            [Description("Расшифрование и проверка подписи")] DecryptVerify, CurrentCertificate,
            [Description("Вычисление хэш")] CalcHash, [Description("Проверка хэш")] VerifyHash,
            [Description("Соподпись")] CounterSign,
            MultipleSign, MultipleVerify, MultipleSignXml, MultipleVerifyXml, MultipleEncrypt, MultipleDecrypt,
            MultipleCounterSign,
            GetExtensions, Init, CheckSession, ChooseCertificate, KillSession, GetCrlData, GetX509NameValueList,
            GetCheckQualConfigVersions, LockFile, SetCertificate, SetLatestCertificate, IsAttachedSignature,
            Complete, GetCaInfo, GetPluginList, GetBinaryData, SelreRaOperationExecuteTask,
            init, signdata, verifydata, hash, chooseCertificate, encryptdata, decryptdata, countersigndata,
            checkdata, requestCertificate, getCryptoProviders, getLastCrlData, kill, loadConfigFiles,
            getQualifiedVersions, checkSession, getSignExtensions, attachtosignature, deleteFromSignature,
            parseSignature, logIn, createHash, checkHash, getHashInfo, checkNotAttachSig, verifyNotAttachSig,
            parseTimestampToken, checkTimestampToken, getCryptoPrints, getX509NameValueList,
            setDefaultCertificate, setDefaultCertificateDate,
            None, SelectCert, InitSession, XmlSmevSign, SignFile, VerifyFile, EncryptFile, DecryptFile,
            SignEncryptFile, DecryptVerifyFile, СounterSignCAdES, SignWithXMLDSigXadesBes, SmevCreateSign,
            SmevVerifyXmlSign
        }

        /// <summary>
        /// Методы, вызываемые у хоста или другого плагина
        /// </summary>
        public enum OpenMethod
        {
            Unknown = 0, GetInfoOfThisAssembly, ReadSettings, CheckPlugin, GetSettings,
            LDAP_STATUS_REQUEST, LDAP_STORAGE_REQUEST, SignCheck,
            /// <summary>
            /// Aliases share values: REQ_SETTINGS equals ReadSettings (2), and HasPluginInstalled
            /// and TryGetAppParameter equal CheckPlugin (3). A switch cannot have separate cases
            /// for them, and ToString may return either name.
            /// </summary>
            REQ_SETTINGS = ReadSettings, HasPluginInstalled = CheckPlugin, TryGetAppParameter = CheckPlugin,
            GetPluginOptions = GetSettings, LdapGetInfo = LDAP_STATUS_REQUEST,
            ExecuteCommand = LDAP_STORAGE_REQUEST, ExportCert = LDAP_STORAGE_REQUEST
        }

        /// <summary>
        /// Value 1 is not defined; file content is 2.
        /// </summary>
        public enum SignContentType { CONTENT_TYPE_BASE64 = 0, CONTENT_TYPE_FILE = 2 }

        #endregion

        #region Delegates and events

        public delegate Dictionary<string, string> GetHashFilesHandler();

        public event GetHashFilesHandler GetHashFiles;

        #endregion

        #region Properties

        private readonly List<string> _errorList = new List<string>();

        public ActionDelegate ActionDelegate { get; protected set; }

        public Abstract.VisualDelegate VisualDelegate { get; protected set; }

        public ActiveIcon ActiveIcon { get; protected set; }

        public string Title { get; protected set; }

        public string Version { get; protected set; }

        public string CommonName { get; protected set; }

        public int OrderNumber { get; protected set; }

        public string NameAndVersion => $"{Title} {Version}";

        protected Dictionary<string, List<string>> FuncList { get; set; }

        protected Dictionary<string, List<string>> WebFuncList { get; set; }

        #endregion

        protected CrPlugin()
        {
            ActionDelegate = new ActionDelegate();
            VisualDelegate = new VisualDelegate();
            FuncList = new Dictionary<string, List<string>>();
            WebFuncList = new Dictionary<string, List<string>>();
            // Version comes from the derived plugin's assembly, not from this API assembly. Title
            // defaults to the class name.
            Version = GetType().Assembly.GetName().Version.ToString();
            Title = GetType().Name;
        }

        #region Lifecycle

        /// <summary>
        /// Запуск плагина: инициализация, функции, иконка, настройки, проверка файлов плагина
        /// </summary>
        public void OnStart(Dictionary<string, object> settings)
        {
            // Order matters: Initialize runs before the common name, function lists and icon are
            // set up. Settings are applied after that, without sync attributes.
            Initialize();
            SetCommonName();
            InitFuncLists();
            InitActiveIcon();
            // With null settings, the stored values are kept.
            if (settings != null)
                SetSettings(settings, false);

            var files = GetFilesForCheck();
            // A null list skips the file check.
            if (files == null) return;
            // Files are checked under <base>/plugins/<plugin directory>, not next to the plugin
            // assembly as in GetFileStructure. A missing file adds an error instead of throwing.
            var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", GetPluginDirectory());
            foreach (var file in files.Where(f => !File.Exists(Path.Combine(directory, f))))
                _errorList.Add($"{Title}: не найден файл {file}");
        }

        /// <summary>
        /// The live list is returned. Each OnStart call appends to it without clearing it first.
        /// </summary>
        public List<string> GetErrorList() => _errorList;

        public Dictionary<string, List<string>> GetFunctionList() => FuncList;

        public Dictionary<string, List<string>> GetWebFunctionList() => WebFuncList;

        /// <summary>
        /// Структура файлов папки плагина: имя, версия и хэш каждого файла
        /// </summary>
        public JArray GetFileStructure(Type type)
        {
            var files = new JArray();
            // Only the top level of the assembly's folder is listed; subfolders are not included.
            var directory = Path.GetDirectoryName(type.Assembly.Location);
            // One SHA1 instance is reused; ComputeHash starts fresh for each file.
            using (var sha = SHA1.Create())
                foreach (var file in Directory.GetFiles(directory))
                {
                    string hash;
                    using (var stream = File.OpenRead(file))
                        hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                    files.Add(new JObject {
                        ["fileInfo"] = new JObject {
                            ["hash"] = hash,
                            ["name"] = Path.GetFileName(file),
                            ["version"] = System.Diagnostics.FileVersionInfo.GetVersionInfo(file).FileVersion
                        }
                    });
                }
            return files;
        }

        /// <summary>
        /// Параметры плагина в виде JSON {"Settings":[{"key","value"}]}
        /// </summary>
        public string GetPluginParamsInfo()
        {
            var settings = new JArray();
            foreach (SettingsProperty property in GetSettingsPropertyCollection())
                settings.Add(new JObject { ["key"] = property.Name, ["value"] = property.DefaultValue?.ToString() });
            return new JObject { ["Settings"] = settings }.ToString();
        }

        public object GetSettings()
        {
            var settings = GetPluginSettings();
            // Requires GetPluginSettings to return a non-null object.
            return settings.Properties.Cast<SettingsProperty>().ToDictionary(p => p.Name, p => settings[p.Name]);
        }

        /// <summary>
        /// Записывает значения в настройки плагина, приводя к типу свойства, и сохраняет их
        /// </summary>
        public virtual void SetSettings(Dictionary<string, object> settings, bool useSyncAttrs = true)
        {
            var pluginSettings = GetPluginSettings();
            // A plugin without settings ignores the call and saves nothing.
            if (pluginSettings == null) return;
            foreach (var pair in settings)
            {
                var property = pluginSettings.Properties[pair.Key];
                // Unknown keys are skipped silently.
                if (property == null) continue;
                // Null values or values already of the property's type are stored as they are.
                // Anything else goes through ToString and the invariant converter, for example
                // "28080" becomes an int. A value that does not convert throws before Save.
                pluginSettings[pair.Key] = pair.Value == null || property.PropertyType.IsInstanceOfType(pair.Value)
                    ? pair.Value
                    : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(pair.Value.ToString());
            }
            pluginSettings.Save();
        }

        protected void SetLevel(string levelName)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // An unknown level name returns null and leaves the level unchanged.
            var level = hierarchy.LevelMap[levelName];
            if (level == null) return;
            hierarchy.Root.Level = level;
            // Tells repository listeners that the configuration changed, so the new level applies.
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Null when no handler is subscribed.
        /// </summary>
        protected Dictionary<string, string> OnGetHashFiles() => GetHashFiles?.Invoke();

        protected object OnCallPluginMethod(string pluginName, OpenMethod method, Dictionary<string, object> parameters)
            => ActionDelegate.OnCallPluginMethod(pluginName, method, parameters);

        public virtual object CallMethodFromAnotherPlugin(string pluginName, OpenMethod method, Dictionary<string, object> parameters)
            => OnCallPluginMethod(pluginName, method, parameters);

        /// <summary>
        /// Делегаты вызывающего плагина для экземпляра, созданного CryptoDelegate
        /// </summary>
        public void SetActionDelegate(ActionDelegate actionDelegate) => ActionDelegate = actionDelegate;

        public void SetVisualDelegate(Abstract.VisualDelegate visualDelegate) => VisualDelegate = visualDelegate;

        /// <summary>
        /// Returns null by default. The two-argument overload calls this one and drops the
        /// parameters unless a plugin overrides it.
        /// </summary>
        public virtual object CallMethodFromThisPlugin(OpenMethod method) => null;

        public virtual object CallMethodFromThisPlugin(OpenMethod method, Dictionary<string, object> parameters)
            => CallMethodFromThisPlugin(method);

        #endregion

        #region Plugin members

        public abstract void SettingsPanel(Panel value);

        public abstract Panel GettingsPanel();

        public abstract void SettingsTabControl(TabControl value);

        public abstract TabControl GettingsTabControl();

        protected abstract void Initialize();

        public abstract void AfterStart();

        protected abstract void InitActiveIcon();

        protected abstract void InitFuncLists();

        public abstract object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb);

        public abstract void OnStop();

        public abstract List<CrMenuItem> GetToolStripItems();

        public abstract JObject GetSpecialInfo(Type getType);

        public abstract string GetFilesPath();

        public abstract SettingsPropertyCollection GetSettingsPropertyCollection();

        public abstract void SaveSettingsFromForm();

        public abstract void MandatoryAction();

        protected abstract void SetCommonName();

        protected abstract ApplicationSettingsBase GetPluginSettings();

        protected abstract string[] GetFilesForCheck();

        public abstract void SetOrderNumber();

        public abstract string GetPluginDirectory();

        public abstract bool IsEnabled();

        public abstract void SetEnabledValue(bool value);

        public abstract void ResetSettings();

        #endregion
    }
}
