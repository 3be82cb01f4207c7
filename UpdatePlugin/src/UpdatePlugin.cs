/*
 * Runs certificate and CRL updates as a plugin of the host client: it picks an updater when the
 * plugin is installed, runs it from a menu click, an external call, a startup thread or a
 * repeating timer, and hands its settings to the host. MandatoryAction chooses between the
 * LDAP-based updater and the registry updater and subscribes the chosen one's UpdateFromRegistry
 * to the ExecuteUpdate event. Every entry point goes through OnExecuteUpdate, which invokes that
 * event and counts failed runs. AfterStart must run before the settings panel is requested or
 * saved, because it creates the ParamsForm those calls use. State kept between calls lives in
 * Properties.Settings.Default, including the failure counter.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using CrPluginAPI.Implementation;
using log4net;
using Newtonsoft.Json.Linq;

namespace UpdatePlugin
{
    /// <summary>
    /// Exception type with only a parameterless constructor and a message constructor, both passing
    /// straight to Exception.
    /// </summary>
    class UpdateRegistryException : Exception
    {
        public UpdateRegistryException()
        {
            // no op 
        }

        public UpdateRegistryException(string message)
            : base(message)
        {
            // no op 
        }
    }

    public class UpdatePlugin : CrPlugin
    {
        /// <summary>
        /// Signature of the update handlers attached to ExecuteUpdate; each returns a CrResult
        /// whose Success is negative on failure.
        /// </summary>
        private delegate CrResult UpdateExecutor();

        /// <summary>
        /// Number of counted failures after which the counter is reset and the error balloon may be
        /// shown.
        /// </summary>
        const int DownloadTriesMax = 5;
        
        private ParamsForm _form;

		private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatePlugin));

        private const string AppName = "Crypto+ DE";

        /// <summary>
        /// Set at the end of the first MandatoryAction call, so the startup update thread is
        /// started at most once per instance.
        /// </summary>
        private bool _isStarted;

        private Panel _settingsPanel;

        private TabControl _settingsTabControl;

        /// <summary>
        /// Updater that ExecuteUpdate is bound to; it is either the LDAP updater or the same object
        /// as _registryUpdater, and its IsActive flag blocks overlapping runs.
        /// </summary>
        private Abstract.IUpdater _activeUpdater;

        /// <summary>
        /// Обновление клиента из реестра
        /// </summary>
        private Implementation.Updater _registryUpdater;

        public UpdatePlugin()
        {
            Title = "Плагин обновления";

            Log.Debug("Синхронизация настроек");
            try
            {
                // Upgrades stored settings and then saves them; a failure here is only logged, so
                // construction always continues.
                CrUtils.UpgradeSettings(Properties.Settings.Default);
                Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            try
            {
                foreach (SettingsProperty sp in Properties.Settings.Default.Properties)
                {
                    Log.DebugFormat("key : {0} | value : {1}", sp.Name, sp.DefaultValue);
                    var t = Properties.Settings.Default[sp.Name].GetType();
                    // Compares by text because the default may be stored as a string while the
                    // current value is typed; when the texts match, the default is reassigned
                    // converted to the current value's runtime type.
                    if (Properties.Settings.Default[sp.Name].ToString().Equals(sp.DefaultValue.ToString()))
                    {
                        Properties.Settings.Default[sp.Name] = Convert.ChangeType(sp.DefaultValue, t);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            Log.Debug("Синхронизация настроек завершена.");
            //sync settings
        }
        
        public string SessionId { get; set; }
        
        /// <summary>
        /// Событие обновления
        /// </summary>
        private event UpdateExecutor ExecuteUpdate;

        /// <summary>
        /// Установить панель
        /// </summary>
        /// <param name="value"> Панель на которую разместить настройки </param>
        public override void SettingsPanel(Panel value)
        {
            _settingsPanel = value;
        }

        /// <summary>
        /// Получить панель с настройками
        /// </summary>
        /// <returns>Панель с настройки для размещения в окне настроек клиента</returns>
        public override Panel GettingsPanel()
        {
            Log.Debug("Синхронизация настроек");
            // Rebuilds the panel from the form each time, so AfterStart must already have created
            // _form.
            _settingsPanel = _form.GetSettingsPanel();
             

            return _settingsPanel;
        }

        /// <summary>
        /// Установить таб контрол
        /// </summary>
        /// <param name="value"></param>
        public override void SettingsTabControl(TabControl value)
        {
            _settingsTabControl = value;
        }

        /// <summary>
        /// Получить панель с таб контролом для настроек
        /// </summary>
        /// <returns></returns>
        public override TabControl GettingsTabControl()
        {
            return _settingsTabControl;
        }

		

        #region Override methods

        /// <summary>
        /// Метод инициализации плагина
        /// </summary>
        /// <returns></returns>
        protected override void Initialize()
        {
            CrUtils.UpgradeSettings(Properties.Settings.Default);
            Log.Debug("Инициализация плагина обновления сертификатов");
            Title = "Обновление сертификатов, CRL";
            // Applies the configured log level; SaveSettingsFromForm applies it again after the
            // user changes settings.
            SetLevel(Properties.Settings.Default.logLevel);
        }
        
        /// <summary>
        /// Выполнить после запуска плагина
        /// </summary>
        /// <returns></returns>
        public override void AfterStart()
        {
            // Creates the settings form here rather than in the constructor, so panel requests and
            // saving from the form depend on this method having run.
            _form = new ParamsForm();
            SettingsPanel(_form.GetSettingsPanel());
            
            if (!Properties.Settings.Default.useSchedule)
                return;

            // Zero is the fallback if reading the setting throws, so a read error ends up on the
            // same default path as a non-positive value.
            int interval = 0;
            try
            {
                interval = Properties.Settings.Default.updateInterval;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при получении значения интервала.", ex);
            }
            if (interval <= 0)
            {
                Log.Error("Значение интервала обновления некорректно, будет выставлено значение в 240 минут");
                interval = 240;
            }

            // Minutes are converted to milliseconds, e.g. the 240 minute fallback gives 240 * 1000
            // * 60 = 14,400,000 ms; Enabled starts the timer and AutoReset makes it fire
            // repeatedly.
            var timer = new System.Timers.Timer(interval * 1000 * 60)
            {
                Enabled = true,
                AutoReset = true
            };
            timer.Elapsed += TimerOnElapsed;
        }

        
        /// <summary>
        /// Действие при запуске по расписанию
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="elapsedEventArgs"></param>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Called on a timer thread; unlike OnClick and OnExecute, this path does not check
            // whether an update is already running.
            OnExecuteUpdate();
        }

        /// <summary>
        /// Установить значок вызова функций по умолчанию
        /// </summary>
        protected override void InitActiveIcon()
        {
            //no op
        }

        /// <summary>
        /// Инициализировать список функций
        /// </summary>
        protected override void InitFuncLists()
        {
            // The same empty list instance is registered under the execute-task name in both the
            // web and the plain function lists, so OnExecute accepts this name from either kind of
            // call.
            List<string> oldStateWebFuncList = new List<string>();
 
            WebFuncList.Add(SelreRaOperationEnum.SelreRaOperationExecuteTask.ToString(CultureInfo.InvariantCulture),
                oldStateWebFuncList);
           
            FuncList.Add(SelreRaOperationEnum.SelreRaOperationExecuteTask.ToString(CultureInfo.InvariantCulture),
                oldStateWebFuncList);
        }

        /// <summary>
        /// Обработчик внешнего вызова
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <param name="isWeb">флаг веб или простая функция</param>
        /// <returns></returns>
        public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb)
        {
            // A run already in progress is reported to the user and returned as a -1 result
            // without changing any setting.
            if(_activeUpdater.IsActive)
            {
                const string alreadyExecuting = "Обновление уже выполняется!";
                MessageBox.Show(alreadyExecuting, "Crypto+ DE - "+ Title, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return new CrResult(-1, alreadyExecuting);
            }

            // Web calls are checked against WebFuncList and plain calls against FuncList, both
            // keyed by the enum's name.
            if (isWeb && !WebFuncList.ContainsKey(methodName.ToString()))
            {
                var err = string.Format("Метод {0} не задан.", methodName);
                Log.Error(err);
                return new CrResult(-1, err);
            }


            if (!isWeb && !FuncList.ContainsKey(methodName.ToString()))
            {
                var err = string.Format("Метод {0} не задан.", methodName);
                Log.Error(err);
                return new CrResult(-1, err);
            }

            Log.Info("Выполняется " + (isWeb ? "web-" : "") + "функция " + methodName + " с параметрами : " +
                     string.Join(";", parameters.Select(valuePair => valuePair.Key + "=" + valuePair.Value).ToArray()));

            // updateUrl arrives Base64-encoded UTF-8 text; if decoding fails, the error is logged
            // and the setting keeps its current value.
            if (parameters.ContainsKey("updateUrl"))
            {
                try
                {
                    var encodedUrl = parameters["updateUrl"];
                    Properties.Settings.Default.updateUrl = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodedUrl));
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при установке настройки из параметров. Будет использовано значение по умолчанию.", ex);
                }
            }

            if (parameters.ContainsKey("showMessage"))
            {
                try
                {
                    // bool.Parse accepts only true or false in any letter case, so a value such as
                    // 1 throws and the current setting is kept.
                    Properties.Settings.Default.showMessage = bool.Parse(parameters["showMessage"]);
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при установке настройки из параметров. Будет использовано значение по умолчанию.", ex);
                }
            }
            
            var result = OnExecuteUpdate();
            // Clears the busy flag after the run so that later calls and menu clicks are accepted
            // again.
            if(_activeUpdater != null)
                _activeUpdater.IsActive = false;
            // Reloads the persisted settings, so the updateUrl and showMessage values taken from
            // parameters apply only to this call.
            Properties.Settings.Default.Reload();
            return result;
        }

        /// <summary>
        /// Обновить сертификаты
        /// </summary>
        protected virtual CrResult OnExecuteUpdate()
        {
            // No handler is attached until MandatoryAction has run, so before then every entry
            // point gets a -1 result.
            if (ExecuteUpdate == null)
            {
                var result = new CrResult(-1, "Не удалось выполнить обновление.");
                return result;
            }
            // A local copy is invoked so the null check and the call use the same delegate; with
            // several handlers, Invoke returns the last one's result.
            var handler = ExecuteUpdate;
            var updateResult = handler.Invoke();
            // A null result is passed through without logging or failure counting.
            if (updateResult == null)
                return null;
            Log.Info(string.Format("Результат выполнения функции обновления сертификатов. {0}", updateResult));
            if (updateResult.Success >= 0)
            {
                return updateResult;
            }

            // Each failed run raises the counter. For example, failures 1 to 4 return quietly; the
            // 5th reaches DownloadTriesMax, resets the counter to 0 and shows the balloon if
            // showMessage is set. A success returns without touching the counter.
            Properties.Settings.Default.downloadTriesCount++;
            if (Properties.Settings.Default.downloadTriesCount < DownloadTriesMax)
                return updateResult;

            Properties.Settings.Default.downloadTriesCount = 0;
            if (Properties.Settings.Default.showMessage)
            {
					VisualDelegate.OnShowBaloonTip(Title, updateResult.Message, ToolTipIcon.Error, 0);
            }
            return updateResult;
        }

        /// <summary>
        /// При выполнении
        /// </summary>
        public override void OnStop()
        {
			//no op
        }

        /// <summary>
        /// Вернуть пункты меню
        /// </summary>
        /// <returns></returns>
        public override List<CrMenuItem> GetToolStripItems()
        {
            return new List<CrMenuItem>
            {
                new CrMenuItem("Обновление сертификатов, CRL", null, OnClick)
            };
        }

        /// <summary>
        /// Menu handler; it repeats the busy check from OnExecute, but its result is discarded, so
        /// only the balloon or the updater itself informs the user.
        /// </summary>
        private void OnClick(object sender, EventArgs eventArgs)
        {
            if(_activeUpdater.IsActive)
            {
                MessageBox.Show("Обновление уже выполняется!", "Crypto+ DE - "+ Title, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            OnExecuteUpdate();
        }

        /// <summary>
        /// Get special information
        /// </summary>
        /// <param name="getType"></param>
        /// <returns></returns>
        public override JObject GetSpecialInfo(Type getType)
        {
            var ping = new Ping();
            PingReply pr = null;
            const string pingError = "Ошибка при проверке доступности сервера обновлений.";
            try
            {
                // Pings the host part of the configured update URL with a 60,000 ms timeout; an
                // invalid URI or a ping error is logged, and pr stays null.
                pr = ping.Send(new Uri(Properties.Settings.Default.updateUrl).Host, 60000);
            }
            catch (Exception ex)
            {
                Log.Error(pingError, ex);
            }
            // Builds {updatePlugin: {lastDate, lastResult, status}} from the stored last update
            // date and result; status is added only when a ping reply was received.
            dynamic result = new JObject();
            result.updatePlugin = new JObject();
            result.updatePlugin.lastDate = Properties.Settings.Default.lastUpdateDate;
            result.updatePlugin.lastResult = Properties.Settings.Default.lastUpdateResult;
            if (pr != null)
                result.updatePlugin.status = pr.Status.ToString() ?? pingError;


            return result;

        }

        /// <summary>
        /// Путь к файлам
        /// </summary>
        /// <returns></returns>
        public override string GetFilesPath()
        {
            return null;
        }

        /// <summary>
        /// Получить коллекцию параметров
        /// </summary>
        /// <returns>коллекция параметров плагина</returns>
        public override SettingsPropertyCollection GetSettingsPropertyCollection()
		{
			var settingsCollection = new SettingsPropertyCollection();
			// Reports each setting's current value through DefaultValue, then adds a pluginVersion
			// entry holding the assembly version set in the constructor.
			foreach (SettingsProperty property in Properties.Settings.Default.Properties)
			{
				var tmp = property;
				tmp.DefaultValue = Properties.Settings.Default[property.Name];
				settingsCollection.Add(tmp);
			}
			var settingsProperty = new SettingsProperty("pluginVersion") {DefaultValue = Version};
			settingsCollection.Add(settingsProperty);

            return settingsCollection;
            
        }

        /// <summary>
        /// Сохранить настройки, согласно значениям элементов панели настроек
        /// </summary>
        public override void SaveSettingsFromForm()
        {
            // The form writes its control values into the settings, and the log level is then
            // reapplied from them; this needs _form from AfterStart.
            _form.UpdateAppSettings();
            SetLevel(Properties.Settings.Default.logLevel);
        }

        #endregion

        #region Abstract implementation

        /// <summary>
        /// Действие при установке плагина
        /// </summary>
        public override void MandatoryAction()
        {
            try
            {
                var parameters = new Dictionary<string, object>
                {
                    {"pluginName","syncplugin"}
                };
                // Asks the client whether an application parameter exists for syncplugin; the as
                // cast yields null when the answer is not a bool, which selects the registry
                // updater.
                var hasParamPlugin = ActionDelegate.OnCallPluginMethod("client", OpenMethod.TryGetAppParameter, parameters) as bool?;
                Log.Debug("Создание криптографического делегата.");
                var cryptoDelegate = new CryptoDelegate(typeof(UpdatePlugin));

                Log.Debug("Создание криптографического делегата успешно завершено.");
                //определим установщик сервиса обновлений
                _registryUpdater = new Implementation.Updater(cryptoDelegate, VisualDelegate, Title);
                //если определено, что есть файл с настройками обновлений, то используется сервис на основе LDAP 
                if(hasParamPlugin != null && hasParamPlugin == true)
                {
                    _activeUpdater = new Implementation.LdapUpdater(cryptoDelegate, VisualDelegate, Title, ActionDelegate, _registryUpdater);
                }
                else
                    _activeUpdater = _registryUpdater;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Runs even after a caught exception, so it relies on _activeUpdater having been
            // assigned by the block above.
            ExecuteUpdate += _activeUpdater.UpdateFromRegistry;
            // The first call with useSchedule set runs one update right away on a separate thread,
            // so installation does not wait for it; later runs come from the timer set up in
            // AfterStart.
            if (!_isStarted)
            {
                if (Properties.Settings.Default.useSchedule)
                {
                    var t = new Thread(() =>
                    {
                        OnExecuteUpdate();

                    });
                    t.Start();
                }
            }
            _isStarted = true;
        }

        protected override void SetCommonName()
        {
            // Name under which the host identifies this plugin's settings.
            CommonName = "crpSettingsUpdatePlugin";
        }

        protected override ApplicationSettingsBase GetPluginSettings()
        {
            return Properties.Settings.Default;
        }

        /// <summary>
        /// Установить пути к файлам плагина
        /// </summary>
        /// <returns></returns>
        protected override string[] GetFilesForCheck()
        {
            return new string[0];
        }

        /// <summary>
        /// Получить папку плагина
        /// </summary>
        /// <returns></returns>
        public override string GetPluginDirectory()
        {
            return "updatePlugin";
        }

        /// <summary>
        /// Задать порядковый номер плагина
        /// </summary>
        /// <returns></returns>
        public override void SetOrderNumber()
        {
            // Fixed position of this plugin among the host's plugins.
            OrderNumber = 5;
        }

		/// <summary>
		/// Установлен плагин или нет
		/// </summary>
		/// <returns></returns>
		public override bool IsEnabled()
        {
			return Properties.Settings.Default.enabled;

		}

		/// <summary>
		///  Установить значение свойства enabled
		/// </summary>
		/// <param name="value"></param>
		public override void SetEnabledValue(bool value)
        {
			Properties.Settings.Default.enabled = value;
			// The enabled flag is saved at once; a save failure is only logged, and the in-memory
			// value stays changed.
			try
			{
				Properties.Settings.Default.Save();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
        }

        /// <summary>
        /// Сбросить настройки к значениям по умолчанию
        /// </summary>
        public override void ResetSettings()
        {
            // Reload reads the stored values again and drops unsaved in-memory changes.
            Properties.Settings.Default.Reload();
        }

        /// <summary>
        /// Вызвать метод другого плагина
        /// </summary>
        /// <param name="plugin">Название плагина</param>
        /// <param name="method">Метод плагина</param>
        /// <param name="parameters">Параметры</param>
        /// <returns></returns>
        public override object CallMethodFromAnotherPlugin(string plugin, OpenMethod method,
            Dictionary<string, object> parameters)
        {
            // Passes the call to the base class's OnCallPluginMethod with the same arguments.
            return OnCallPluginMethod(plugin, method, parameters);
        }

        #endregion
    }
}
