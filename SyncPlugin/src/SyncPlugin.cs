using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Security;
using System.Management;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Ninject;
using Ninject.Parameters;
using log4net;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using CrPluginAPI.Implementation;
using CrPluginAPI.Misc;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using SyncPlugin.Forms;
using SyncPlugin.Implimentation;
using SyncPlugin.Properties;
using SyncPlugin.Wizards;

namespace SyncPlugin
{	
	[Serializable]
	public class SyncPlugin : CrPlugin
	{
		internal const string AppName = "Crypto+ DE";

		public SyncPlugin()
		{
			// Subject names may carry the attribute under its short name, its descriptive name or
			// its raw OID, so all three are accepted when matching rdnName in VerifySign.
			_verifyRdnList = new List<string>() {"cn", "UnstructuredName", "1.2.840.113549.1.9.2"};

			try
			{
				// Adds the platform's friendly name for the same OID when it can be resolved; if
				// the lookup throws, the three fixed spellings are used on their own.
				_verifyRdnList.Add(Oid.FromOidValue("1.2.840.113549.1.9.2", OidGroup.All).FriendlyName);
			}
			catch (CryptographicException)
			{
			}

			Log.Debug("Синхронизация настроек");

			try
			{
				// Upgrade runs before any setting is read, so values saved by an earlier assembly
				// version are carried over until this version has saved its own. If any of these
				// steps throws, Version stays unset and the constructor returns early.
				CrUtils.UpgradeSettings(Settings.Default);
				Settings.Default.enabled = IsEnabled();
				Version = Assembly.GetAssembly(GetType()).GetName().Version.ToString();
				Settings.Default.Save();
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при синхронизации настроек.", e);
				return;
			}

			Log.Debug("Синхронизация настроек завершена.");
		}

		/// <summary>
		/// Creates or refreshes the interaction objects through the kernel. This is safe to call
		/// repeatedly: objects that already exist are reused. Before MandatoryAction creates the
		/// kernel, it does nothing.
		/// </summary>
		private void Inject()
		{
			if (_kernel == null)
			{
				Log.Debug("Создание объектов для взаимодействия не требуется до запуска плагина");
				return;
			}

			try
			{
				var url = Settings.Default.syncSkziUrl;

				// Without a syncSkziUrl the management-module object is never created, and because
				// of that the client and updater objects are not created either.
				if (url != null)
				{
					if (_meInteraction == null)
					{
						_meInteraction = _kernel.Get<IMeInteraction>();
					}

					_meInteraction.SetUrl(url);
				}

				if (_ldapInteraction == null)
				{
					_ldapInteraction = _kernel.Get<ILdapInteraction>();
				}
				else
				{
					// On a repeat call the existing LDAP object reconnects, so changed settings
					// take effect without a new instance.
					_ldapInteraction.UpdateLdapConnection();
				}

				if (_deInteraction == null && _ldapInteraction != null && _meInteraction != null)
				{
					_deInteraction = _kernel.Get<IDeInteraction>(new ConstructorArgument("ILdapInteraction", _ldapInteraction),
						new ConstructorArgument("IMeInteraction", _meInteraction));
				}

				if (_storeManager == null && _ldapInteraction != null)
				{
					_storeManager = _kernel.Get<IStoreManager>(new ConstructorArgument("ILdapInteraction", _ldapInteraction));
				}


				// The updater needs both the LDAP and the client objects; if either is missing,
				// the timer below is not started.
				if (_updater == null && _ldapInteraction != null && _deInteraction != null)
				{
					_updater = _kernel.Get<IUpdater>(new ConstructorArgument("ILdapInteraction", _ldapInteraction),
						new ConstructorArgument("IDeInteraction", _deInteraction));
				}
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при привязке зависимостей.", e);
				return;
			}

			Log.Debug((_meInteraction != null
				? "Объект для взаимодействия с управляющим модулем успешно создан."
				: "Объект для взаимодействия с управляющим модулем не был создан."));
			Log.Debug((_ldapInteraction != null
				? "Объект для взаимодействия с LDAP успешно создан."
				: "Объект для взаимодействия с LDAP не был создан."));
			Log.Debug((_deInteraction != null
				? "Объект для взаимодействия с клиентом успешно создан."
				: "Объект для взаимодействия с клиентом не был создан."));
			Log.Debug((_updater != null ? "Объект для операций обновлений успешно создан." : "Объект для операций обновлений не был создан."));

			// The timer starts only after AfterStart has set _pluginRun, so an Inject call made
			// earlier during startup builds the objects but does not begin periodic updates.
			if (_updater != null && _pluginRun)
			{
				_updater.SetVisualDelegate(VisualDelegate);
				_updater.StartTimer();
			}

			Log.Debug("Привязка зависимостей успешно завершена.");
		}

		public override void SettingsPanel(Panel value)
		{
			_settingsPanel = value;
		}

		public override Panel GettingsPanel()
		{
			if (!Settings.Default.enabled)
			{
				return null;
			}

			_settingsPanel = _form.GetSettingsPanel();
			return _settingsPanel;
		}

		public override void SettingsTabControl(TabControl value)
		{
		}

		public override TabControl GettingsTabControl()
		{
			return null;
		}

		protected override void Initialize()
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, иницилизация невозможна.");
				return;
			}

			Log.Debug("Инициализация плагина синхронизации");

			SetLevel(Settings.Default.logLevel);
			Title = "Синхронизация";

			//показывает в логи текущие учетные данные для работы с реестром
			var uid = Settings.Default.uid;
			var checkSum = Settings.Default.checkSum;

			// Registration is skipped while the client object is missing, which happens when
			// Inject ran without a kernel or without a URL.
			if (_deInteraction == null)
			{
				return;
			}

			Log.InfoFormat("Текущие учетные данные для работы с централизованным хранилищем: ");
			Log.InfoFormat("uid : {0}", uid);
			// Only whether a checksum is present is logged; its value is masked.
			Log.InfoFormat("checkSum : {0}", string.IsNullOrEmpty(checkSum) ? string.Empty : "********");

			var result = RegActStatus.Unknown;

			try
			{
				result = _deInteraction.RegisterAndActivate(uid, checkSum);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			PrintResult(result);

			Log.DebugFormat("Плагин синхронизации включен : {0}", Settings.Default.enabled);

			// Writes every setting back in its current type and saves after each property. A value
			// whose text equals the default is replaced by the default converted to the live
			// value's type. A null current or default value throws, which stops the loop at that
			// property.
			try
			{
				foreach (SettingsProperty item in Settings.Default.Properties)
				{
					Log.DebugFormat("key : {0} | value : {1}", item.Name, item.DefaultValue);
					var typeOfValue = Settings.Default[item.Name].GetType();

					if (Settings.Default[item.Name].ToString().Equals(item.DefaultValue.ToString()))
					{
						Settings.Default[item.Name] = Convert.ChangeType(item.DefaultValue, typeOfValue);
					}
					else
					{
						Settings.Default[item.Name] = Settings.Default[item.Name];
					}

					Settings.Default.Save();
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Saves settings only on the outcomes that can change stored credentials or state:
		/// registration, activation, sync turned off, or a correct checksum. Failures and anonymous
		/// access leave the stored settings untouched.
		/// </summary>
		private static void PrintResult(RegActStatus registerAndActivate)
		{
			Log.Info("Получен результат:");

			switch (registerAndActivate)
			{
				case RegActStatus.RegSuccess:
					Log.Info("Успешная регистрация.");
					Settings.Default.Save();
					break;
				case RegActStatus.ActSuccess:
					Log.Info("Успешная активация.");
					Settings.Default.Save();
					break;
				case RegActStatus.RegFail:
					Log.Info("Неудачная регистрация.");
					break;
				case RegActStatus.ActFail:
					Log.Info("Неудачная активация.");
					break;
				case RegActStatus.SyncOff:
					Log.Info("Синхронизаця была отключена пользователем.");
					Settings.Default.Save();
					break;
				case RegActStatus.CorrectCheckSum:
					Log.Info("Пользователь использует корректные учетные данные для работы с хранилищем.");
					Settings.Default.Save();
					break;
				case RegActStatus.NotDomenUser:
					Log.Info("Пользователь не найден в домене, используется анонимный доступ.");
					break;
				case RegActStatus.Unknown:
					break;
				default:
					Log.Error("Произошла непредвиденная ошибка.");
					break;
			}
		}

		/// <summary>
		/// _pluginRun is set only here, so Inject and MandatoryAction start background work only
		/// after the host has finished starting.
		/// </summary>
		public override void AfterStart()
		{
			_cryptoDelegate = GetCryptoDelegate();
			_pluginRun = true;
		}

		protected override void InitActiveIcon()
		{
			if (_form == null)
			{
				_form = new SyncSettingsForm();
			}
		}

		protected override void InitFuncLists()
		{
		}

		//-------------------Блок методов для ядра -------------------
		public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb)
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, выполнение операции OnExecute немозможно.");
				return null;
			}

			switch (methodName)
			{
				case SelreRaOperationEnum.GetPluginList:
					if (_deInteraction == null)
					{
						return null;
					}

					return _deInteraction.GetPluginList();
				case SelreRaOperationEnum.GetBinaryData:

					try
					{
						// A missing key throws KeyNotFoundException, which the catch turns into a
						// logged null result. Any binaryDataType other than "Plugin" or
						// "Signature" also returns null.
						var binaryType = parameters["binaryDataType"];
						var pluginName = parameters["pluginName"];
						sbyte[] result = null;

						switch (binaryType)
						{
							case "Plugin":
								result = _ldapInteraction.GetPluginBinary(pluginName);
								break;
							case "Signature":
								result = _ldapInteraction.GetSignature(pluginName);
								break;
						}

						return result;
					}
					catch (Exception e)
					{
						Log.Error(e);
					}

					return null;
				default:
					return null;
			}
		}

		public override void OnStop()
		{
		}

		public override List<CrMenuItem> GetToolStripItems()
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, пункты меню не будут доступны.");
				return null;
			}

			var toolStrip = new List<CrMenuItem>
			{
				new CrMenuItem("Синхронизация с каталогом", SyncOnClick),
				new CrMenuItem("Формирование запроса на сертификат", ItemOnClick),
				new CrMenuItem("Список задач", TaskOnClick)
			};

			var printFormMenu = new CrMenuItem("Печатные формы");
			printFormMenu.Items.Add(new CrMenuItem("Акт о вводе в эксплуатацию криптосредства", (Stream) null,
				(ddsender, args) => GetPrintForm("actInput")));
			printFormMenu.Items.Add(new CrMenuItem("Акт о выводе из эксплуатации криптосредства", (Stream)null,
				(ddsender, args) => GetPrintForm("actOutput")));
			printFormMenu.Items.Add(new CrMenuItem("Заключение о подготовке и допуске к самостоятельной работе с криптосредствами", (Stream)null,
				(ddsender, args) => GetPrintForm("statementConclusion")));
			printFormMenu.Items.Add(new CrMenuItem("Заявка на обучение работе и установку криптосредства", (Stream)null,
				(ddsender, args) => GetPrintForm("statementTraining")));
			printFormMenu.Items.Add(new CrMenuItem("Заявление на изготовление сертификата ключа проверки ЭП", (Stream)null,
				(ddsender, args) => GetPrintForm("statementCert")));
			toolStrip.Add(printFormMenu);

			var createDocMenu = new CrMenuItem("Создание документов по учету СКЗИ");
			createDocMenu.Items.Add(new CrMenuItem("Мастер создания докуметов по учету СКЗИ", (Stream) null, StartSkziDocWizard));
			createDocMenu.Items.Add(new CrMenuItem("Заявка на обучение работе и установку криптосредства", (Stream)null,
				(ddsender, args) => OpenStatementForm("crpStatementTraining")));
			createDocMenu.Items.Add(new CrMenuItem("Заявление на изготовление сертификата ключа проверки ЭП", (Stream)null,
				(ddsender, args) => OpenStatementForm("crpStatementCert")));
			toolStrip.Add(createDocMenu);

			return toolStrip;
		}

		/// <summary>
		/// Returns true only when the crypto core accepts the signature and the first certificate
		/// of some valid signature chain carries rdnName in an accepted subject attribute. Any
		/// parse failure returns false.
		/// </summary>
		public bool VerifySign(int contentType, string content, int signatureType, string signature, string rdnName)
		{
			if (_cryptoDelegate == null)
			{
				_cryptoDelegate = GetCryptoDelegate();
			}

			if (string.IsNullOrEmpty(signature))
			{
				Log.Error("Отсутствуют данные ЭП.");
				return false;
			}

			Log.Info("Выполняется проверка наличия ЭП довереным сертификатом");
			CrResult result;
			// One lock covers getting or creating the session and the Verify call, so concurrent
			// callers share a single session and never use one that KillSession is tearing down.
			lock (_cryptoSessionLock)
			{
				var session = GetSession();

				if (session == null)
				{
					Log.Error("Не удалось инициализировать сессию");
					return false;
				}

				var verifyParams = new Dictionary<string, string>
				{
					{"sessionId", session},
					{"resultFormat", ((int) VerifyFormatEnum.CrCertificate).ToString()},
					{"showWindowAfter", false.ToString()},
					{"content", content},
					{"contentType", contentType.ToString()},
					{"signature", signature},
					{"signatureType", signatureType.ToString()},
					{"searchFile", false.ToString()},
				};

				result = _cryptoDelegate.Verify(verifyParams);
			}

			if (result.Success != (int) CrErrorCode.CrOk)
			{
				Log.ErrorFormat("Проверка ЭП не пройдена: {0}", result.Message ?? "");
				return false;
			}

			Log.Info("Проверка ЭП завершилась корректно");

			try
			{
				dynamic content_json_object = JObject.Parse(result.Data);

				foreach (var sign in content_json_object.result.signatures)
				{
					// Both statuses must be zero for the signature to count; any other value skips
					// the signature without failing the whole check.
					if (sign.sign_info_status.verification_status != 0 || sign.sign_info_status.certificate_status != 0)
					{
						Log.Info("ЭП не верна");
						continue;
					}

					foreach (dynamic certificate in sign.chain)
					{
						Log.DebugFormat("Проверка имени владельца: {0}", certificate.subject);

						var pairs = (JArray) certificate.subject;

						// A chain element matches when one of its subject "name=value" entries has
						// a name from _verifyRdnList (case-insensitive) and a value exactly equal
						// to rdnName (case-sensitive). Splitting at most once keeps values that
						// themselves contain '=' intact, e.g. "cn=a=b" gives ["cn", "a=b"].
						var foundExpectedPair = pairs.FirstOrDefault(str =>
						{
							var strArray = str.ToString().Split(new[] {'='}, 2);

							return strArray.Length == 2 &&
							       _verifyRdnList.Any(s => s.Equals(strArray[0], StringComparison.OrdinalIgnoreCase)) &&
							       strArray[1].Equals(rdnName);
						}
						);

						// Only the first certificate of each chain that reaches this check is
						// examined: a miss leaves the chain and moves to the next signature, so a
						// matching name further up the chain is never considered.
						if (foundExpectedPair == null)
						{
							break;
						}

						Log.InfoFormat("Найден доверенный сертификат.");
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при проверке ЭП.", e);
			}

			Log.Error("Доверенный сертификат не найден.");
			return false;
		}

		/// <summary>
		/// Must be called while holding _cryptoSessionLock. A stored session is reused only while
		/// the core still reports it alive; otherwise a new one is created. Returns null on
		/// failure.
		/// </summary>
		private string GetSession()
		{
			if (!string.IsNullOrEmpty(_cryptoSession))
			{
				if (CheckSession())
				{
					return _cryptoSession;
				}

				_cryptoSession = null;
			}

			Log.Info("Выполянется инициализация криптографической сессии");

			try
			{
				var param = new Dictionary<string, string>
				{
					{"useDefault", true.ToString()},
					{"forceInit", true.ToString()},
					{"checkQualifiedMode", "0"},
					{"revocationMode", "0"},
					{"revocationFlag", "0"},
					{"systemId", "syncplugin"},
				};

				var cryptoSessionResult = _cryptoDelegate.CryptoInit(param);

				if (cryptoSessionResult.Success != (int) CrErrorCode.CrOk)
				{
					throw new Exception(cryptoSessionResult.Message);
				}

				var jObject = JObject.Parse(cryptoSessionResult.Data);
				// The session id comes from the "sessionId" property of the init result; if that
				// property is missing, the resulting exception is logged and null is returned.
				_cryptoSession = jObject.Property("sessionId").Value.ToString();

				return _cryptoSession;
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при инициализации криптосессии", e);
			}

			return null;
		}

		public void KillSession()
		{
			lock (_cryptoSessionLock)
			{
				if (string.IsNullOrEmpty(_cryptoSession))
				{
					return;
				}

				var param = new Dictionary<string, string>
				{
					{"sessionId", _cryptoSession},
					{"systemId", "syncplugin"},
				};

				var cryptoSessionResult = _cryptoDelegate.KillSession(param);

				if (cryptoSessionResult != null && cryptoSessionResult.Success == (int) CrErrorCode.CrOk)
				{
					Log.Info(string.Format("Сессия с идентификатором {0} успешно завершена.", _cryptoSession));
				}
				else
				{
					Log.Error(string.Format("При завершении сессии с идентификатором {0} произошла ошибка.", _cryptoSession));
				}

				// The id is cleared even when the kill fails, so the next GetSession always starts
				// a fresh session.
				_cryptoSession = null;
			}
		}

		private bool CheckSession()
		{
			try
			{
				Log.InfoFormat("Выполняется операция проверки сессии с идентификатором {0}", _cryptoSession);

				var result = _cryptoDelegate.CheckSession(_cryptoSession);
				if (result.Success != (int) CrErrorCode.CrOk)
				{
					Log.Error(result.Message);
					return false;
				}

				var jObject = JObject.Parse(result.Data);
				// A missing "isAlive" field counts as dead, which forces re-initialization.
				return jObject != null && jObject["isAlive"] != null && (bool) jObject["isAlive"];
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при проверке криптосессии", e);
				return false;
			}
		}

		//-------------------Блок методов для работы с реестром -------------------
		private void GetPrintForm(string formname)
		{
			var uid = Settings.Default.uid;
			// Print forms use the computer id taken from the client settings, while statement
			// forms use the machine name instead.
			var cid = _cid;

			if (string.IsNullOrEmpty(cid))
			{
				VisualDelegate.OnShowBaloonTip("Печатная форма", "Не удалось получить идентификатор компьютера", ToolTipIcon.Error);
				return;
			}
			if (string.IsNullOrEmpty(uid))
			{
				VisualDelegate.OnShowBaloonTip("Печатная форма", "Отсуствует Uid", ToolTipIcon.Error);
				return;
			}

			try
			{
				byte[] binData = _meInteraction.LoadPrintForm(formname, cid, uid);

				var saveDialog = new SaveFileDialog()
				{
					AddExtension = true,
					DefaultExt = ".docx",
					FileName = formname + ".docx",
					Filter = "Word document(*.docx)|"
				};

				if (saveDialog.ShowDialog() == DialogResult.OK)
				{
					File.WriteAllBytes(saveDialog.FileName, binData);
					Shell.Open(saveDialog.FileName);
				}
			}
			catch (Exception e)
			{
				Log.Error(string.Format("Ошибка при загрузке печатной формы {0}, cid - {1}, uid - {2} ", formname, cid, uid), e);
				VisualDelegate.OnShowBaloonTip("Печатная форма", "Не удалось загрузить печатную форму", ToolTipIcon.Error);
			}
		}

		private void StartSkziDocWizard(object sender, EventArgs e)
		{
			try
			{
				var skziDocWizard = new SkziDocumentWizard(VisualDelegate, ActiveIcon);
				skziDocWizard.Execute();
			}
			catch (Exception ex)
			{
				Log.Error("Ошибка при работе мастера создания докуметов СКЗИ", ex);
			}
		}

		private void OpenStatementForm(string formname)
		{
			var uid = Settings.Default.uid;
			var cid = Environment.MachineName;

			if (String.IsNullOrEmpty(cid))
			{
				VisualDelegate.OnShowBaloonTip("Создание заявки", "Не удалось получить идентификатор компьютера", ToolTipIcon.Error);
				return;
			}

			if (String.IsNullOrEmpty(uid))
			{
				VisualDelegate.OnShowBaloonTip("Создание заявки", "В настройках отсуствует Uid пользователя", ToolTipIcon.Error);
				return;
			}

			try
			{
				_meInteraction.OpenStatementForm(formname, cid, uid);
			}
			catch (NullReferenceException e)
			{
				Log.Error(string.Format("Не удалось открыть страницу с формой заявки {0}, cid - {1}, uid - {2}", formname, cid, uid), e);
				VisualDelegate.OnShowBaloonTip("Печатная форма", "Не удалось открыть страницу с формой заявки. " + e.Message
				, ToolTipIcon.Error);
			}

			catch (Exception e)
			{
				Log.Error(string.Format("Не удалось открыть страницу с формой заявки {0}, cid - {1}, uid - {2} ", formname, cid, uid), e);
				VisualDelegate.OnShowBaloonTip("Создание заявки", "Не удалось открыть страницу с формой заявки", ToolTipIcon.Error);
			}
		}

		private void ItemOnClick(object sender, EventArgs e)
		{
			var getUrl = GetCryptoDelegate().GetCertRequestUrl();

			var userDn = _ldapInteraction.GetUserDn();
			Log.DebugFormat("userDn : {0}", userDn);

			var userCmp = _ldapInteraction.GetUserCmp();
			Log.DebugFormat("userCmp : {0}", userCmp);

			// The DN and company are UTF-8 encoded, then Base64, then URL-encoded, because Base64
			// can produce '+', '/' and '='. If encoding fails, the URL is used with whatever
			// parameters were already appended.
			try
			{
				userDn = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(userDn)));
				getUrl = getUrl + "?user=" + userDn;
				userCmp = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(userCmp)));
				getUrl = getUrl + "&cmp=" + userCmp;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			Log.DebugFormat("URL для создания запроса на сертификат: {0}", getUrl);

			// The check runs after the parameters are appended, so a URL that is only the appended
			// query string also counts as not configured.
			if (string.IsNullOrWhiteSpace(getUrl) || getUrl.StartsWith("?"))
			{
				MessageBox.Show(@"URL для формирования запроса на сертификат не задан!", AppName + @" - " + Title, MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
				return;
			}

			Shell.Open(getUrl);
		}

		private void TaskOnClick(object sender, EventArgs e)
		{
			var taskExecuter = _ldapInteraction.GetTaskExecuter();
			if (taskExecuter == null)
			{
				Log.Error("Не запущен сервис по работе с заданиями");
				VisualDelegate.OnShowBaloonTip("Список задач", "Не запущен сервис по работе с заданиями", ToolTipIcon.Error);
				return;
			}

			//проверка пользователя
			var userRegError = CheckUserRegState();
			if (userRegError != null)
			{
				Log.Error(userRegError);
				VisualDelegate.OnShowBaloonTip("Список задач", userRegError, ToolTipIcon.Error);
				return;
			}

			var dialog = new TaskListForm(taskExecuter);
			dialog.ShowDialog();
		}

		private string CheckUserRegState()
		{
			Log.Debug("Проверка пользователя");

			if (String.IsNullOrWhiteSpace(Settings.Default.uid))
			{
				return "Не задан uid пользователя";
			}

			if (_deInteraction == null)
			{
				return "Объект для взаимодействия с клиентом не был создан.";
			}

			// This re-registers with the directory on every call instead of trusting a cached
			// status; only the ActSuccess and CorrectCheckSum outcomes allow the task list.
			var result = _deInteraction.RegisterAndActivate(Settings.Default.uid, Settings.Default.checkSum);
			Log.DebugFormat("Получен результат : {0}", result);

			switch (result)
			{
				case RegActStatus.ActSuccess:
				case RegActStatus.CorrectCheckSum:
					return null;
				default:
					return "Пользователь не может получить список задач, пока активация не завершится корректно.";
			}
		}

		private void SyncOnClick(object sender, EventArgs eventArgs)
		{
			if (_updater != null && _updater.IsAlreadyRun())
			{
				MessageBox.Show(@"Синхронизация с каталогом уже выполняется!", AppName + @" - " + Title, MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}

			//ldap синхронизации
			if (_updater != null) //управляющий есть
			{
				_updater.ExecuteUpdate();
			}
		}

		//------------Блок методов родителей ------------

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
			var retVal = new SettingsPropertyCollection();

			foreach (SettingsProperty property in Settings.Default.Properties)
			{
				// This overwrites each shared property's DefaultValue with its current value,
				// changing the shared Properties objects as well.
				property.DefaultValue = Settings.Default[property.Name];
				retVal.Add(property);
			}

			var propertyVersion = new SettingsProperty("pluginVersion");
			propertyVersion.DefaultValue = Version;
			retVal.Add(propertyVersion);

			return retVal;
		}

		public override void SaveSettingsFromForm()
		{
			if (!Settings.Default.enabled)
			{
				return;
			}

			_form.UpdateAppSettings();

			SetLevel(Settings.Default.logLevel);

			Inject();
		}

		/// <summary>
		/// Order matters here: the computer id must be known before the LDAP binding captures it as
		/// a constructor argument, and the bindings must exist before Inject resolves them. Without
		/// an ActionDelegate only the management-module object can be resolved.
		/// </summary>
		public override void MandatoryAction()
		{
			Log.Info("Получение идентификатора компьютера из настроек.");
			_cid = String.Empty;

			try
			{
				var pars = new Dictionary<string, object>
				{
					{"pluginName", "syncPlugin"},
					{"key", "cid"},
				};

				// Goes through the enabled check in CallMethodFromAnotherPlugin, so when the
				// plugin is disabled _cid stays empty.
				_cid = (string) CallMethodFromAnotherPlugin("client", OpenMethod.REQ_SETTINGS, pars);
				Log.InfoFormat("Получен идентификтаор : {0}", _cid);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			Log.Debug("Привязка зависимостей.");
			_kernel = new StandardKernel();
			_kernel.Bind<IMeInteraction>().To<MeInteraction>().InSingletonScope();

			if (ActionDelegate != null)
			{
				_kernel.Bind<ILdapInteraction>().To<LdapInteraction>().InSingletonScope().WithConstructorArgument("cid", _cid)
					.WithConstructorArgument("syncPlugin", this)
					.WithConstructorArgument("actionDelegate", ActionDelegate);

				_kernel.Bind<IDeInteraction>().To<DeInteraction>().InSingletonScope()
					.WithConstructorArgument("actionDelegate", ActionDelegate);

				_kernel.Bind<IUpdater>().To<Updater>().InSingletonScope().WithConstructorArgument("syncPlugin", this);

				_kernel.Bind<IStoreManager>().To<StoreManager>().InSingletonScope().WithConstructorArgument("actionDelegate", ActionDelegate)
					.WithConstructorArgument("syncPlugin", this);
			}

			Inject();

			if (_pluginRun)
			{
				var checkUserStateError = CheckUserRegState();
				if (checkUserStateError != null)
				{
					Log.Warn(checkUserStateError);
					return;
				}

				// Tasks run only for a user whose activation is confirmed.
				_ldapInteraction?.TaskExecute(false);
			}
		}

		protected override void SetCommonName()
		{
			CommonName = "crpSettingsSyncPlugin";
		}

		public override void SetSettings(Dictionary<string, object> newSettings, bool useSyncAttrs = true)
		{
			base.SetSettings(newSettings, useSyncAttrs);
			Inject();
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
			OrderNumber = 1;
		}

		public override string GetPluginDirectory()
		{
			return "syncPlugin";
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
				Log.DebugFormat("Плагин синхронизации включен : {0}", Settings.Default.enabled);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		public override void ResetSettings()
		{
			Settings.Default.Reload();
		}

		public override object CallMethodFromAnotherPlugin(string plugin, OpenMethod method, Dictionary<string, object> parameters)
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, межплагинное взаимодействие недоступно.");
				return null;
			}

			return OnCallPluginMethod(plugin, method, parameters);
		}

		public override object CallMethodFromThisPlugin(OpenMethod method)
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, межплагинное взаимодействие недоступно.");
				return null;
			}

			if (method == OpenMethod.LDAP_STATUS_REQUEST)
			{
				dynamic result = new JObject();

				if (_ldapInteraction != null)
				{
					result.ldapEnable = _ldapInteraction.HasConnection() ? 1 : 0;
					result.user = _ldapInteraction.GetUserDn();
					result.cmp = _ldapInteraction.GetUserCmp();
				}
				else
				{
					result.ldapEnable = 0;
				}

				return result;
			}

			Log.WarnFormat("Метод {0} не определен для этого плагина.", method);
			return null;
		}

		public override object CallMethodFromThisPlugin(OpenMethod method, Dictionary<string, object> parameters)
		{
			if (!Settings.Default.enabled)
			{
				Log.Info("Плагин не активен, межплагинное взаимодействие недоступно.");
				return null;
			}

			Log.DebugFormat("Для выполнения метода {0} были получены следующие параметры:", method);

			foreach (var item in parameters)
			{
				Log.DebugFormat("{0} : {1}", item.Key, item.Value);
			}

			if (method == OpenMethod.LDAP_STORAGE_REQUEST)
			{
				if (parameters.ContainsKey("resetCache"))
				{
					if (_storeManager != null)
					{
						_storeManager.ResetCache();
					}

					return null;
				}

				// A missing "cert" key throws here, since the indexer is used directly; a value of
				// the wrong type gives null and is logged below.
				var cert = parameters["cert"] as X509Certificate2;
				// Optional flags default to false; a present value that is not a bool makes the
				// cast throw.
				var forceUpdateChain = (bool) (parameters.ContainsKey("forceUpdateChain") ? parameters["forceUpdateChain"] : false);

				if (cert == null)
				{
					Log.Error("Не найден сертификат для проведения поиска недостающих сертификатов.");
					return null;
				}

				var caStore = parameters.ContainsKey("caStore") ? parameters["caStore"] as X509Store : null;
				var rootStore = parameters.ContainsKey("rootStore") ? parameters["rootStore"] as X509Store : null;
				var updateBySubject = (bool) (parameters.ContainsKey("updateBySubject") ? parameters["updateBySubject"] : false);

				if (_storeManager != null)
				{
					// The search always covers both the Tsl and Custom registries. Missing stores
					// are passed on as null.
					return _storeManager.FindAndInstallCertificate(cert, RegistryType.Tsl | RegistryType.Custom, caStore, rootStore,
						updateBySubject, forceUpdateChain);
				}
			}
			else
			{
				Log.WarnFormat("Метод {0} не определен для этого плагина.", method);
			}

			return null;
		}

		public static ICryptoDelegate GetCryptoDelegate()
		{
			ICryptoDelegate cryptoDelegate;

			try
			{
				cryptoDelegate = new CryptoDelegate(typeof(SyncPlugin));
			}
			catch (Exception e)
			{
				Log.Error("Ошибка при обращении к криптоядру.", e);
				return null;
			}

			return cryptoDelegate;
		}

		#region Переменные и константы

		private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

		private StandardKernel _kernel;
		/// <summary>
		/// Guards _cryptoSession and every crypto-core call that uses it.
		/// </summary>
		private object _cryptoSessionLock = new object();
		private IDeInteraction _deInteraction;
		private SyncSettingsForm _form;
		private ILdapInteraction _ldapInteraction;
		private IMeInteraction _meInteraction;
		private IStoreManager _storeManager;
		private ICryptoDelegate _cryptoDelegate;
		private IUpdater _updater;
		private bool _pluginRun;
		private string _cid;
		private string _cryptoSession;
		private readonly List<string> _verifyRdnList;

		#endregion

		#region MyRegion

		public Panel _settingsPanel;
		public TabControl _settingsTabControl;

		#endregion
	}
}
