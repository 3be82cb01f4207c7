using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using CrPluginAPI.Implementation;
using CryptoFile.FileService;
using CryptoFile.Properties;
using CryptoFile.Wizards;
using CryptoFile.Wizards.Pages.Init;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncPlugin.Wizards;

namespace CryptoFile
{
    /// <summary>
    /// Плагин работы с файлами: мастер криптографических операций (пункт меню трея), команды CrConsole и
    /// контекстного меню (pipe), сервисы каталогов. Каждая операция выполняется в своей криптосессии CryptoServer.
    /// </summary>
    public class CryptoFile : CrPlugin, IPipeMessageListener
    {
        private const string SystemId = "CryptoFile";

        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoFile));

        /// <summary>
        /// Serializes Execute calls. It is also handed to FileWatcher, so the directory services
        /// share the same lock.
        /// </summary>
        private readonly object _lockExecute = new object();
        private ICryptoDelegate _cryptoDelegate;
        private FileWatcher _fileWatcher;
        private Panel _settingsPanel;
        private TabControl _settingsTabControl;

        /// <summary>
        /// Расширения файлов ЭП (настройка криптосервера)
        /// </summary>
        public List<string> SignExtension { get; private set; }

        #region Операции

        /// <summary>
        /// Открывает сессию (параметры InitSession), выполняет операцию и завершает сессию
        /// </summary>
        public CrResult Execute(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters)
        {
            // The lock is held across session init, the operation and KillSession, so only one
            // crypto session is open at a time.
            lock (_lockExecute)
            {
                // The InitSession parameters are copied so the SystemId and UseDefault writes
                // don't change the caller's dictionary.
                var init = new Dictionary<string, string>(parameters.ContainsKey(SelreRaOperationEnum.InitSession)
                    ? parameters[SelreRaOperationEnum.InitSession]
                    : ParametersBuilder.Defaults(SelreRaOperationEnum.InitSession));
                // Caller-supplied InitSession parameters must contain serialNumbers, because the
                // indexer below throws when the key is missing.
                init[CryptoParamsConst.Systemid] = SystemId;
                // без выбранного на странице сессии сертификата - сертификат по умолчанию
                init[CryptoParamsConst.UseDefault] = string.IsNullOrEmpty(init["serialNumbers"]).ToString();

                var session = _cryptoDelegate.CryptoInit(init);
                // If init fails, its result is returned as is. No session exists, so nothing is
                // killed.
                if (session.Success != 0)
                    return session;
                // On success, Data must be a JSON object that carries the session id.
                var sessionId = JObject.Parse(session.Data).Value<string>(CryptoParamsConst.SessionId);
                try
                {
                    // The dictionary must hold one operation besides InitSession. First throws
                    // when there is none, and only one is run when there are several.
                    var operation = parameters.Keys.First(key => key != SelreRaOperationEnum.InitSession);
                    // The operation parameters are copied so the session id isn't written back
                    // into the wizard's or caller's dictionary.
                    var operationParams = new Dictionary<string, string>(parameters[operation])
                    {
                        [CryptoParamsConst.SessionId] = sessionId
                    };
                    return Run(operation, operationParams);
                }
                finally
                {
                    // The session is killed even when the operation throws. The result of
                    // KillSession is ignored.
                    _cryptoDelegate.KillSession(new Dictionary<string, string>
                    {
                        { CryptoParamsConst.SessionId, sessionId }, { CryptoParamsConst.Systemid, SystemId }
                    });
                }
            }
        }

        /// <summary>
        /// XmlSmevSign is routed to SignXmlSmev. Operations not listed return -1 without calling
        /// the crypto server.
        /// </summary>
        private CrResult Run(SelreRaOperationEnum operation, Dictionary<string, string> p)
        {
            switch (operation)
            {
                case SelreRaOperationEnum.Sign: return _cryptoDelegate.Sign(p);
                case SelreRaOperationEnum.Verify: return _cryptoDelegate.Verify(p);
                case SelreRaOperationEnum.Encrypt: return _cryptoDelegate.Encrypt(p);
                case SelreRaOperationEnum.Decrypt: return _cryptoDelegate.Decrypt(p);
                case SelreRaOperationEnum.SignEncrypt: return _cryptoDelegate.SignEncrypt(p);
                case SelreRaOperationEnum.DecryptVerify: return _cryptoDelegate.DecryptVerify(p);
                case SelreRaOperationEnum.CounterSign: return _cryptoDelegate.CounterSign(p);
                case SelreRaOperationEnum.SignXml: return _cryptoDelegate.SignXml(p);
                case SelreRaOperationEnum.XmlSmevSign: return _cryptoDelegate.SignXmlSmev(p);
                case SelreRaOperationEnum.VerifyXml: return _cryptoDelegate.VerifyXml(p);
                case SelreRaOperationEnum.CalcHash: return _cryptoDelegate.CalcHash(p);
                case SelreRaOperationEnum.VerifyHash: return _cryptoDelegate.VerifyHash(p);
                default: return new CrResult(-1, $"Операция {operation} не поддерживается плагином {Title}", string.Empty);
            }
        }

        /// <summary>
        /// Операция над одним файлом; параметры с именами ключей операции (без учёта регистра) заменяют значения по умолчанию
        /// </summary>
        public CrResult ExecuteFile(SelreRaOperationEnum operation, string file, bool showWindow,
            Dictionary<string, string> param = null)
        {
            var msg = new StringBuilder();
            // Only a non-empty path to a missing file is reported here, so an empty path passes
            // this check.
            SignUtils.CheckValidFilesNames(file, "обрабатываемый", null, null, msg);
            if (msg.Length > 0)
                return new CrResult(-1, msg.ToString().Trim(), string.Empty);

            var p = ParametersBuilder.Defaults(operation);
            // The path is stored as Base64 of its UTF-8 bytes, so "a.txt" becomes "YS50eHQ=".
            p["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(file));
            p["showWindowBefore"] = p["showWindowAfter"] = showWindow.ToString();
            foreach (var pair in param ?? new Dictionary<string, string>())
            {
                // Only keys already present in the defaults are overridden. Keys such as file or
                // current_dir are ignored, and content can never be replaced by a caller.
                var key = p.Keys.FirstOrDefault(k => k.Equals(pair.Key, StringComparison.OrdinalIgnoreCase));
                if (key != null && key != "content")
                    p[key] = pair.Value;
            }
            // параметры CrConsole: -algorithm OID, -hash значение хэша (hex), которое криптосервер принимает в Base64
            if (param != null && param.TryGetValue("algorithm", out var algorithm))
                p["hashAlgorithm"] = algorithm;
            if (param != null && param.TryGetValue("hash", out var hash))
                p["hashValue"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(hash));

            // There is no InitSession entry, so Execute uses the defaults. serialNumbers is empty
            // there, which selects the default certificate.
            return Execute(new Dictionary<SelreRaOperationEnum, Dictionary<string, string>> { { operation, p } });
        }

        public CrResult SignFile(string file, bool showWindow) => ExecuteFile(SelreRaOperationEnum.Sign, file, showWindow);

        public CrResult CounterSign(string file, bool showWindow) => ExecuteFile(SelreRaOperationEnum.CounterSign, file, showWindow);

        public CrResult DecryptFile(string file) => ExecuteFile(SelreRaOperationEnum.Decrypt, file, false);

        /// <summary>
        /// Команда CrConsole или контекстного меню: file - путь или пути в кавычках через '|', относительные - от current_dir
        /// </summary>
        public CrResult ReceivePipeMessage(SelreRaOperationEnum method, Dictionary<string, string> param)
        {
            Log.InfoFormat("Команда {0}: {1}", method, string.Join("; ", param.Select(p => p.Key + "=" + p.Value)));
            if (!param.TryGetValue("file", out var files))
                return new CrResult(-1, "Не указан файл (параметр -file)", string.Empty);
            param.TryGetValue("current_dir", out var currentDir);
            // A missing showwindow means true. A value that bool.Parse rejects throws
            // FormatException.
            var showWindow = !param.TryGetValue("showwindow", out var show) || bool.Parse(show);

            CrResult result = null;
            // "\"a.txt\" | b.txt" yields a.txt and b.txt, and empty entries are dropped.
            foreach (var file in files.Split('|').Select(f => f.Trim().Trim('"')).Where(f => f.Length > 0))
            {
                // An absolute path is left as is by Path.Combine. Without current_dir, a relative
                // path is resolved against the process working directory.
                result = ExecuteFile(method, Path.Combine(currentDir ?? string.Empty, file), showWindow, param);
                // Processing stops at the first failure and returns it. Earlier successes are not
                // reported separately.
                if (result.Success != 0)
                    break;
            }
            // A null result here means the file list held no usable entry.
            return result ?? new CrResult(-1, "Не указан файл (параметр -file)", string.Empty);
        }

        private void StartWizard(object sender, EventArgs e)
        {
            try
            {
                var builder = new ParametersBuilder(_cryptoDelegate);
                using (var wizard = new WizardWindow { StartPage = new StartPage(builder), Text = Title })
                {
                    wizard.LoadWizard();
                    // The wizard is disposed before the operation runs. The entered values survive
                    // in builder.Parameters.
                    if (wizard.ShowDialog() != DialogResult.OK)
                        return;
                }

                // Failures from Execute, including exceptions, reach the user only as a balloon
                // tip.
                var result = Execute(builder.Parameters);
                Log.Info("Результат операции мастера: " + result);
                if (result.Success != 0)
                    VisualDelegate.OnShowBaloonTip(Title, result.Message, ToolTipIcon.Error, 0);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при работе мастера", ex);
                VisualDelegate.OnShowBaloonTip(Title, ex.Message, ToolTipIcon.Error, 0);
            }
        }

        #endregion

        #region CrPlugin

        protected override void Initialize()
        {
            Title = "Работа с файлами";
        }

        protected override void SetCommonName()
        {
            CommonName = "crpSettingsCryptoFile";
        }

        protected override void InitActiveIcon()
        {
        }

        protected override void InitFuncLists()
        {
        }

        /// <summary>
        /// Подключение к криптосерверу, расширения файлов ЭП и запуск сервисов каталогов
        /// </summary>
        public override void AfterStart()
        {
            _cryptoDelegate = new CryptoDelegate(typeof(CryptoFile));

            var extensions = _cryptoDelegate.GetExtensions();
            // If the request fails, SignExtension stays null.
            if (extensions.Success == 0)
                SignExtension = JObject.Parse(extensions.Data).Value<string>("sign")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            else
                Log.Error("Не удалось получить расширения файлов ЭП: " + extensions.Message);

            // A fileServices value of JSON null produces an empty service list.
            _fileWatcher = new FileWatcher(_lockExecute, this,
                JsonConvert.DeserializeObject<List<FileServiceSetting>>(Settings.Default.fileServices)
                ?? new List<FileServiceSetting>());
        }

        public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb)
        {
            return null;
        }

        public override void OnStop()
        {
            _fileWatcher?.Dispose();
        }

        public override List<CrMenuItem> GetToolStripItems()
        {
            return new List<CrMenuItem> { new CrMenuItem("Работа с файлами...", StartWizard) };
        }

        public override void SettingsPanel(Panel value)
        {
            _settingsPanel = value;
        }

        public override Panel GettingsPanel()
        {
            return _settingsPanel;
        }

        public override void SettingsTabControl(TabControl value)
        {
            _settingsTabControl = value;
        }

        public override TabControl GettingsTabControl()
        {
            return _settingsTabControl;
        }

        public override JObject GetSpecialInfo(Type getType)
        {
            return null;
        }

        public override string GetFilesPath()
        {
            return null;
        }

        public override SettingsPropertyCollection GetSettingsPropertyCollection()
        {
            var collection = new SettingsPropertyCollection();
            foreach (SettingsProperty property in Settings.Default.Properties)
            {
                // These are the same SettingsProperty objects that Settings.Default holds, so
                // their DefaultValue is changed there too.
                property.DefaultValue = Settings.Default[property.Name];
                collection.Add(property);
            }
            return collection;
        }

        public override void SaveSettingsFromForm()
        {
        }

        public override void MandatoryAction()
        {
        }

        protected override ApplicationSettingsBase GetPluginSettings()
        {
            return Settings.Default;
        }

        protected override string[] GetFilesForCheck()
        {
            return null;
        }

        public override void SetOrderNumber()
        {
            OrderNumber = 2;
        }

        public override string GetPluginDirectory()
        {
            return "cryptoFile";
        }

        public override bool IsEnabled()
        {
            return Settings.Default.enabled;
        }

        public override void SetEnabledValue(bool value)
        {
            Settings.Default.enabled = value;
            // The new value is persisted immediately rather than through the settings form.
            Settings.Default.Save();
        }

        public override void ResetSettings()
        {
            Settings.Default.Reset();
        }

        #endregion
    }
}
