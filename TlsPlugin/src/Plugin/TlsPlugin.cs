using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrPluginAPI;
using Newtonsoft.Json.Linq;
using log4net;
using TlsPlugin.Properties;

namespace TlsPlugin.Plugin
{
	public class TlsPlugin : CrPlugin
	{
		private const string HomePageFile = @"tlsinfo.html";

		private static readonly ILog Log = LogManager.GetLogger(typeof(TlsPlugin));

		/// <summary>
		/// панель с настройками
		/// </summary>
		private Panel _settingsPanel;

		/// <summary>
		/// форма с доп. настройками
		/// </summary>
		private TabControl _settingsTabControl;

		private ParamsForm _form;

		private readonly TlsTunnelHandler _tlsTunnelHandler;

		/// <summary>
		/// Settings are upgraded and saved before anything else. If that fails, the constructor
		/// returns early and skips the default-value pass.
		/// </summary>
		public TlsPlugin()
		{
			_tlsTunnelHandler = new TlsTunnelHandler(VisualDelegate);

			Log.Debug($@"Синхронизация настроек");

			try
			{
				CrUtils.UpgradeSettings(Settings.Default);
				Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();
				Settings.Default.Save();
			}
			catch (Exception e)
			{
				Log.Error($@"Ошибка при синхронизации настроек.", e);
				return;
			}

			try
			{
				// A stored value whose text equals its default is written back, converted to the
				// type it currently has, so the setting keeps its runtime type.
				foreach (SettingsProperty key in Settings.Default.Properties)
				{
					Log.DebugFormat(@"key : {0} | value : {1}", key.Name, key.DefaultValue);
					var orgType = Settings.Default[key.Name].GetType();

					if (Settings.Default[key.Name].ToString().Equals(key.DefaultValue.ToString()))
						Settings.Default[key.Name] = Convert.ChangeType(key.DefaultValue, orgType);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			Log.Debug($@"Синхронизация настроек завершена.");
		}

		public override void SettingsPanel(Panel value)
		{
			_settingsPanel = value;
		}

		public override Panel GettingsPanel()
		{
			// Reads _form, which is only created in AfterStart, so this must not be called before
			// AfterStart.
			_settingsPanel = _form.GetSettingsPanel();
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

		/// <summary>
		/// инициализация плагина
		/// </summary>
		protected override void Initialize()
		{
			CrUtils.UpgradeSettings(Settings.Default);
            Log.Debug("Инициализация TLS-плагина");

            Title = @"TLS-плагин";
            SetLevel(Settings.Default.logLevel);
        }

        /// <summary>
        /// Действия выполняемые после запуска плагина
        /// </summary>
        public override void AfterStart()
		{
			_form = new ParamsForm();
			SettingsTabControl(_form.GetSettingsTabControl());
		}

		/// <summary>
		/// инициализация иконки для плагина
		/// </summary>
		protected override void InitActiveIcon()
		{
		}

		/// <summary>
		/// инициализация списка функций плагина
		/// </summary>
		protected override void InitFuncLists()
		{
			FuncList = new Dictionary<string, List<string>>();
			WebFuncList = new Dictionary<string, List<string>>();
		}

		/// <summary>
		/// Выполнение метода
		/// </summary>
		/// <param name="methodName">Enum > OperationSelreRa</param>
		/// <param name="parameters">Доп. параметры</param>
		/// <param name="isWeb">Флаг метода из вэб сервера(service)</param>
		/// <returns>Результат выполнения</returns>
		public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb)
		{
			return null;
		}

		/// <summary>
		/// Выполняет остановку listener-а
		/// </summary>
		public override void OnStop()
		{
            // Disposing the handler is the only step that stops running tunnels when the client
            // stops.
            _tlsTunnelHandler.Dispose();
		}

		public override List<CrMenuItem> GetToolStripItems()
		{
			var tlsLogMenuItem = new CrMenuItem(@"Показать сведения о tls-туннелях", null, menuItemTlsLog_Click);
			var browserMenuItem = new CrMenuItem(@"Запустить браузер с поддержкой tls-соединений", null, menuItemOpenBrowser_Click);

			return new List<CrMenuItem>
			{
				new CrMenuItem(@"Tls-плагин", null, null, new List<CrMenuItem>
				{
					tlsLogMenuItem,
					browserMenuItem,
				}),
			};
		}

		private void menuItemOpenBrowser_Click(object sender, EventArgs e)
		{
			// CodeBase is a file URI, so its path is unescaped before the directory is taken.
			// Spaces arrive as %20.
			UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			string pluginPath = Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));

			Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? @"xdg-open" : @"IExplore.exe", Path.Combine(pluginPath, HomePageFile));
		}

		/// <summary>
		/// Обработчик показа формы tls-логов
		/// </summary>
		/// <param name="sender"></param>
        /// <param name="e"></param>
		private void menuItemTlsLog_Click(object sender, EventArgs e)
		{
			var tlsLogForm = new TlsTunnelLogForm(_tlsTunnelHandler.StunnelLogFile);
			tlsLogForm.ShowDialog();
		}

		/// <summary>
		/// Получает специальную информацию по плагину
		/// </summary>
		/// <returns>JSON объект</returns>
		public override JObject GetSpecialInfo(Type getType)
		{
			return null;
		}

		/// <summary>
		/// Возвращает путь до директории с хранимой информацией плагина
		/// </summary>
		/// <returns></returns>
		public override string GetFilesPath()
		{
			return null;
		}

		/// <summary>
		/// Создаёт список свойств для сохранения в конфигурационном файле плагина
		/// </summary>
		/// <returns></returns>
		public override SettingsPropertyCollection GetSettingsPropertyCollection()
		{
			var collection = new SettingsPropertyCollection();

			foreach (SettingsProperty key in Settings.Default.Properties)
			{
				// This overwrites each property's DefaultValue with its current value, so the
				// returned collection carries the live settings.
				key.DefaultValue = Settings.Default[key.Name];
				collection.Add(key);
			}

			// The plugin version is added as an extra entry that is not part of Settings.Default.
			var setting = new SettingsProperty(@"pluginVersion");
			setting.DefaultValue = Version;
			collection.Add(setting);

			return collection;
		}

		/// <summary>
		/// Сохранение настроек для формы настроек
		/// </summary>
		public override void SaveSettingsFromForm()
		{
			// Running tunnels are stopped before the form values are written, so the restart below
			// picks up the new parameters and log level.
			_tlsTunnelHandler.Stop();
			// Записываем значения настроек из формы
			_form.UpdateAppSettings();
            SetLevel(Settings.Default.logLevel);

			StartTlsTunnels();
		}

		/// <summary>
		/// Запускает тунели при запуске агента
		/// </summary>
		public override void MandatoryAction()
		{
			StartTlsTunnels();
		}

        /// <summary>
        /// Метод, запускающий Tls-туннели
        /// </summary>
        private void StartTlsTunnels()
        {
            // Any failure, including from the provider check, is logged and shown as a balloon tip
            // rather than thrown to the host.
            try
            {
                // Tunnels are skipped when TLS is off, and also when the competing provider is
                // detected.
                if (!Settings.Default.enableTls)
                    return;
                
                if (IsVipNetInstalled())
                    return;

                _tlsTunnelHandler.Start(Settings.Default.tunnelParams, Settings.Default.logLevel);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось запустить Tls-туннели", e);
                VisualDelegate.OnShowBaloonTip(Title, "Не удалось запустить Tls-туннели: " + e.Message, ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Finds the host's CrManager by reflection and asks for CA info. It returns true only when
        /// the answer names Infotecs and not Crypto-Pro.
        /// </summary>
        private bool IsVipNetInstalled()
        {
            // First throws when no loaded assembly name contains "Crypto+DE". That exception is
            // caught in StartTlsTunnels, so no tunnels start.
            var crManagerType = AppDomain.CurrentDomain.GetAssemblies()
                .First(asm => asm.FullName.Contains("Crypto+DE"))
                .GetType("CrClient.CrManager");
            // If the type or its method is not found, the provider is treated as absent and
            // tunnels may start.
            var exMethod = crManagerType?.GetMethod("ExecuteMethod");
			if (exMethod == null)
				return false;
			var crManager = Activator.CreateInstance(crManagerType);
			CrResult res = (CrResult)exMethod.Invoke(crManager, new object[] { "cryptoserver", SelreRaOperationEnum.GetCaInfo.ToString(), new Dictionary<string, string>(), false, false });
			if (res.Data.Contains("Infotecs") && !res.Data.Contains("Crypto-Pro"))
			{
				return true;
            }
            return false;
        }

        /// <summary>
        /// Устанавливает имя свойств в конфигурационном файле
        /// </summary>
        protected override void SetCommonName()
		{
			// This name is the key under which the plugin's settings are stored in the
			// configuration file.
			CommonName = @"crpSettingsTlsPlugin";
		}

		/// <summary>
		/// Получает используемые для сохранения настроек свойства
		/// </summary>
		/// <returns></returns>
		protected override ApplicationSettingsBase GetPluginSettings()
		{
			return Settings.Default;
		}

		/// <summary>
		/// Получает список файлов папки плагина для проверки
		/// </summary>
		/// <returns></returns>
		protected override string[] GetFilesForCheck()
		{
			return new string[0];
		}

		public override void SetOrderNumber()
		{
			OrderNumber = 8;
		}

		public override string GetPluginDirectory()
		{
			return @"tlsPlugin";
		}

		public override bool IsEnabled()
		{
			return Settings.Default.enabled;
		}

		public override void SetEnabledValue(bool value)
		{
			Settings.Default.enabled = value;

			try
			{
				Settings.Default.Save();
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		public override void ResetSettings()
		{
			// Reload discards unsaved in-memory changes and re-reads the stored values.
			Settings.Default.Reload();
		}
	}
}
