using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SelreRa.Attorney;
using SelreRa.Enums;
using SelreRa.forms;
using SelreRa.Helpers;
using SelreRa.Models;
using SelreRa.Params;
using SelreRa.Properties;
using SelreRa.Securty;
using SelreRa.utils;
using CrPluginAPI.Enums;
using CrPluginAPI.Implementation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Org.BouncyCastle.Cms;
using log4net;
using Newtonsoft.Json.Schema;
using System.Runtime.ExceptionServices;

namespace SelreRa.CryptoApiProvider {
	/// <summary>
	/// Базовый класс провайдера КриптоАРМ
	/// </summary>
	public abstract class CryptoApiProviderBase {
		/// <summary>
		/// Every derived provider writes to this one logger, named after CryptoLogger.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
		protected const string DateFormat = "dd.MM.yyyy";
		private bool _wasAction;
		private readonly SignCadesFormat _defaultSignFormat;
		protected string EncryptExt;
		/// <summary>
		/// Passed to every ContentManager load, so URL content is fetched with these cookies.
		/// </summary>
		protected readonly string Cookies;
		protected readonly bool VerifyOnlyGost;
		protected readonly bool EnabledIcon;
		internal readonly string[] SignExts;
		protected string EncryptAlgoritmOid;
		/// <summary>
		/// One validator instance is shared by every model this provider creates.
		/// </summary>
		AttorneyValidator _attorneyValidator;

		/// <summary>
		/// Возвращает или задает признак "сессии активна".<br/>
		/// При попытке задать true - увеличивает время сессии,
		/// при попытке задать false - обнуляет сессию.
		/// </summary>
		public bool WasAction {
			get { return _wasAction; }
			// Only the flag is stored here. Setting it to true also logs that the session was
			// extended.
			set {
				if (value) {
					Log.Debug("Сессия была продлена.");
				}
				_wasAction = value;
			}
		}

		/// <summary>
		/// Возвращает идентификатор системы к которой подключен плагин
		/// </summary>
		public string SystemId { get; set; }

		/// <summary>
		/// Copies the settings every operation passes to its models. The extension list and the
		/// default signature format are normalised once here.
		/// </summary>
		protected CryptoApiProviderBase(CryptoApiParams cryptoApiParams) {
			// Once blocking is set, every new provider fails here. The message says the block
			// lasts until the application restarts.
			if (CryptoApiHelper.IsBlocked) {
				throw new Exception("Инициализация была заблокирована пользователем до следующего запуска приложения");
			}
			SystemId = cryptoApiParams.SystemId;
			VerifyOnlyGost = cryptoApiParams.VerifyOnlyGost;
			EnabledIcon = cryptoApiParams.EnabledIcon;
			Cookies = cryptoApiParams.Cookies;
			EncryptExt = cryptoApiParams.EncryptExts;
			if (!string.IsNullOrWhiteSpace(cryptoApiParams.SignExtensions)) {
				// The setting is split on ';' after an outer Trim only. Entries are not trimmed
				// one by one, so ".p7s; .sig" yields " .sig" with a leading space.
				SignExts = cryptoApiParams.SignExtensions.Trim().Split(';');
			}
			// For a non-blank setting, Split always returns at least one element. In practice the
			// fallback to .p7s and .sig applies when the setting is null or blank.
			if (SignExts == null || SignExts.Length == 0) {
				SignExts = new[] { ".p7s", ".sig" };
			}
			_attorneyValidator = new AttorneyValidator(cryptoApiParams.AttorneyServiceAddress);
			// An unknown SignFlag in settings does not fail construction. It falls back to
			// CAdES-BES with a warning. Requests that pass their own format are checked later by
			// ParseSignFormat.
			if (Enum.IsDefined(typeof(SignCadesFormat), cryptoApiParams.SignFlag)) {
				_defaultSignFormat = (SignCadesFormat)cryptoApiParams.SignFlag;
			}
			else {
				_defaultSignFormat = SignCadesFormat.Bes;
				Log.WarnFormat("Не удалось определить формат ЭП указанный в настройках - {0}. Будет использовано значение по умолчанию - {1}", cryptoApiParams.SignFlag, _defaultSignFormat.GetEnumDescription());
			}

			EncryptAlgoritmOid = cryptoApiParams.EncryptAlgoritmOid;
		}

		/// <summary>
		/// Providers implement these members. The models they create are fully configured by the
		/// operations in this class before use.
		/// </summary>
		protected abstract string CalculateHash(byte[] rawContent, string hashAlgorithmOid, out string errMsg);

		protected abstract System.Security.Cryptography.X509Certificates.X509Certificate2 GetCurrentCertificate();

		protected abstract JObject GetCurrentCertificateData(bool chain, bool fullInfo);

		protected abstract SignModel CreateSignModel();

		protected abstract VerifyModel CreateVerifyModel();

		protected abstract VerifyXmlModel CreateVerifyXmlModel();

		protected abstract SignXmlModel CreateSignXmlModel();

		protected abstract DecryptModel CreateDecryptModel();

		protected abstract EncryptModel CreateEncryptModel();

		protected abstract SignEncryptModel CreateSignEncryptModel();

		protected abstract void SetEncryptCertificates(string[] b64Certs, EncryptModel model);

		protected abstract void SetEncryptCertificates(string[] b64Certs, SignEncryptModel model);

		/// <summary>
		/// Десериализация данных ContentData
		/// </summary>
		/// <param name="contents"></param>
		/// <returns></returns>
		protected static List<ContentItem> DeserializeContentItem(string contents) {
			// Snake case naming maps JSON keys to properties, for example "content_type" to
			// ContentType and "mchd_uid" to MchdUid. Keys written in PascalCase are not matched.
			var settings = new JsonSerializerSettings {
				ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
			};
			return JsonConvert.DeserializeObject<List<ContentItem>>(contents, settings);
		}

		/// <summary>
		/// Отображение модальной формы проверки списка файлов
		/// </summary>
		/// <param name="verifyModelList"></param>
		protected static void ShowMultiplyVerifyModalForm(object verifyModelList) {
			// The whole body is wrapped so any exception from the form is logged. An unhandled
			// exception on this background thread would end the process.
			try {
				var multipleVerifyForm = new MultipleVerifyForm((List<IVerifyControlModel>)verifyModelList);
				multipleVerifyForm.ShowDialog();
			}
			catch (Exception ex) {
				Log.Error("На форме проверки списка файлов произошла ошибка", ex);
			}
			// Forces a collection once the form has closed, while still on the window thread.
			GC.Collect();
		}

		/// <summary>
		/// Загрузка данных контента для подписи из ContentItem
		/// </summary>
		/// <param name="contentItem">Данные контента</param>
		/// <param name="searchFile">Поиск файла с расширением .sig</param>
		/// <param name="cookies">cookie</param>
		/// <param name="signExts"></param>
		/// <param name="bContent">Загруженные данные контента</param>
		/// <param name="bSign">Загруженные данные ЭП</param>
		/// <param name="signFileName">Имя файла ЭП</param>
		/// <returns>Результат загрузки</returns>
		protected static SelreRaResult LoadData(ContentItem contentItem, bool searchFile, string cookies, string[] signExts, out byte[] bContent, out byte[] bSign, out string signFileName) {
			// The out values start as null, so every early return leaves them null, and a failed
			// signature load still leaves bContent set.
			bContent = null;
			bSign = null;
			signFileName = null;

			Log.Info("Получение контента для подписания.");
			bContent = ContentManager.LoadData(contentItem.Content, contentItem.ContentType, out SelreRaResult result, cookies, false);
			// Any non-null result from ContentManager counts as a failure. Some other call sites
			// here stop only on a non-null result that is not Success.
			if (result != null) {
				Log.Error("Возникла ошибка при получении контента.");
				return result;
			}

			Log.Info("Получение ЭП.");
			bSign = ContentManager.LoadData(contentItem.Signature, contentItem.SignatureType, out result, cookies, true);
			if (result != null) {
				Log.Error("Возникла ошибка при получении ЭП.");
				return result;
			}

			// Only having neither part is an error. Content without a signature, or a signature
			// without content, are both accepted here and left for the model to handle.
			if (bSign == null && bContent == null) {
				var msg = "Нет данных ни о контенте, ни о ЭП.";
				Log.Info(msg);
				return new SelreRaResult(ResultType.Error, msg, string.Empty);
			}

			// bSign is passed by ref, so the file name search can fill it in, for example with a
			// signature file found next to the content. The caller then gets the value it holds
			// after this call.
			signFileName = ContentManager.GetSignFileName(signExts, contentItem.Content, contentItem.ContentType, contentItem.Signature, contentItem.SignatureType, searchFile, false, ref bSign, bContent);
			return new SelreRaResult(ResultType.Success, "Контент загружен", "");
		}

		/// <summary>
		/// Создание ЭП для контента.<br/>Выполняется множественное подписание.
		/// </summary>
		/// <param name="contents">Контент и форматы с строковом формате</param>
		/// <param name="searchFile">Производить ли поиск файла ЭП ".sig" если сама ЭП не передана. Игнорируется при attached = true.</param>
		/// <param name="attached">Признак того что нужно подписать контент, false - подписать хэш</param>
		/// <param name="signFormat">Тип подписи:<p/>
		/// 1 - Электронная подпись в формате CMS/CAdES-BES ГОСТ Р 34.11/34.10.<p/>
		/// 2 - Электронная подпись в формате CMS/CAdES-T ГОСТ Р 34.11/34.10.<p/>
		/// 3 - Электронная подпись в формате CMS/CAdES-X Long ГОСТ Р 34.11/34.10.<p/>
		/// 4 - Электронная подпись в формате CMS/CAdES-A ГОСТ Р 34.11/34.10.<p/>
		/// Любое другое значение - DefaultSignFormat из настроек.
		/// </param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="saveOnDisk">Сохранить файл и ЭП на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// </param>
		/// <param name="signComment">Комментарий к подписи. Юникод, Base64</param>
		/// <param name="addResourceId">Добавлять ли информацию о плагине в комментарий к подписи</param>
		/// <param name="signUsage">Указание назначения подписи</param>
		public SelreRaResult MultipleSign(string contents, bool searchFile, bool attached, int? signFormat, bool showWindowBefore, bool saveOnDisk, string signComment, bool addResourceId, string signUsage) {
			try {
				Log.Info("Выполняется множественное создание ЭП");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Вызвана функция подписания с параметрами")
						.Append("contents : ").AppendLine(contents)
						.Append("searchFile : ").AppendLine(searchFile.ToString())
						.Append("attached : ").AppendLine(attached.ToString())
						.Append("signFormat : ").AppendLine(signFormat.ToString())
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("signComment : ").AppendLine(signComment)
						.Append("addResourceId : ").AppendLine(addResourceId.ToString())
						.Append("signUsage : ").AppendLine(signUsage);
					Log.Debug(sb.ToString());
				}

				//Проверки перед подписанием
				var result = CheckBeforeSign();
				if (result != null) { return result; }

				var format = ParseSignFormat(signFormat);

				List<ContentItem> contentItems;
				try {
					contentItems = DeserializeContentItem(contents);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", "");
				}

				// Every item is built, checked against its power of attorney and loaded before
				// anything is signed. A failure on any item returns at once, so nothing in the
				// batch is signed and no partial results are returned.
				var signModelList = new List<ICryptoControlModel>(contentItems.Count);
				foreach (var contentItem in contentItems) {
					var model = CreateSignModel();
					model.SearchFile = searchFile;
					model.SaveOnDisk = saveOnDisk;
					model.SignFormat = format;
					model.SystemId = SystemId;
					model.SignComment = signComment;
					model.AddResourceId = addResourceId;
					model.SignUsage = SignUsageHelper.GetValueByOid(signUsage);
					model.OnlyGost = VerifyOnlyGost;
					model.EnabledIcon = EnabledIcon;
					model.SignExts = SignExts;
					model.PowerOfAttorneyId = contentItem.MchdUid;
					model.PowerOfAttorneyDocType = contentItem.MchdDocType;
					model.AttorneyValidator = _attorneyValidator;

					model.SetContentItem(contentItem);

					// The check runs after the model is configured but before any data is loaded.
					// An item with an invalid power of attorney stops the whole batch.
					var attorneyResult = CheckAttorneyBeforeSign(model.PowerOfAttorneyId, model.PowerOfAttorneyDocType);
					if (attorneyResult != null) {
						return attorneyResult;
					}

					result = LoadData(contentItem, searchFile, Cookies, SignExts, out var bContent, out var bSign, out var signFileName);
					if (result.ResultType != ResultType.Success) {
						return result;
					}

					model.SignFileName = signFileName;
					model.SetContentData(bContent, bSign, attached);

					signModelList.Add(model);
				}

				//Показ окна выделения сертификатов
				if (showWindowBefore) {
					using (var form = new MultipleCryptoForm(SelreRaOperationEnum.Sign, signModelList)) {
						// Cancelling the dialog returns Warn before any model has executed, so
						// nothing in the batch is signed.
						if (form.ShowDialog() != DialogResult.OK) {
							var msg = "Пользователь отказался от выполнения операции \"Множественное создание ЭП\"";
							Log.Warn(msg);
							return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				//Выполнение подписания
				var jsonResult = new JArray();
				var countSuccessfull = 0;
				// Once signing starts, a failed item does not stop the others. Each failure gets
				// its own balloon, and the overall result is Success even if every item failed.
				// number_successful_operations tells the caller how many succeeded.
				foreach (var controlModel in signModelList) {
					var model = controlModel.Execute();
					if (model.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{model.Message}\r\nИсточник: {controlModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					// Results are added in input order, so results[i] matches the i-th item of
					// contents.
					jsonResult.Add(model.ResultToJson());
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественное создание ЭП выполнено", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при множественном создании ЭП", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при множественном создании ЭП", ex.Message);
			}
		}

		/// <summary>
		/// Проверка ЭП.<br/>Выполняется множественная проверка.
		/// </summary>
		/// <param name="contents">Контенты и ЭП для проверки</param>
		/// <param name="resultFormat">
		///Формат выводимого результата:<p/> 1 - полный,<p/> 2 - краткий,<p/> 3 - предельно краткий.
		/// </param>
		/// <param name="searchFile">Производить ли поиск внешней ЭП".sig" если сама ЭП не передана. Игнорируется при attached = true.</param>
		/// <param name="showWindowAfter">Отображать ли результат проверки в окне</param>
		/// <param name="loadContent">Загружать ли содержимое документа в результат проверки</param>
		/// <param name="saveOnDisk">Сохранить подписанный файл и ЭП на диск.</param>
		/// <param name="getCertificates">Получить все сертификаты в цепочке для ЭП в результат проверки</param>
		/// <param name="saveProtocol">Сохранить протокол проверки</param>
		public SelreRaResult MultipleVerify(string contents, int resultFormat, bool searchFile, bool showWindowAfter, bool loadContent, bool saveOnDisk, bool getCertificates, bool saveProtocol) {
			try {
				Log.Info("Выполняется множественная проверка ЭП");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры проверки ЭП")
						.Append("contents : ").AppendLine(contents)
						.Append("resultFormat : ").AppendLine(resultFormat.ToString())
						.Append("searchFile : ").AppendLine(searchFile.ToString())
						.Append("showWindowAfter : ").AppendLine(showWindowAfter.ToString())
						.Append("loadContent : ").AppendLine(loadContent.ToString())
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
						.Append("getCertificates : ").AppendLine(getCertificates.ToString())
						.Append("saveProtocol : ").AppendLine(saveProtocol.ToString());
					Log.Debug(sb.ToString());
				}

				List<ContentItem> contentItems;
				try {
					var settings = new JsonSerializerSettings {
						ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
					};
					contentItems = JsonConvert.DeserializeObject<List<ContentItem>>(contents, settings);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", ex.Message);
				}

				var verifyModelList = new List<VerifyModel>(contentItems.Count);
				foreach (var contentItem in contentItems) {
					var model = CreateVerifyModel();
					model.ResultFormat = resultFormat;
					model.SearchFile = searchFile;
					model.LoadContent = loadContent;
					model.SaveOnDisk = saveOnDisk;
					model.GetCertificates = getCertificates;
					model.SaveProtocol = saveProtocol;
					model.OnlyGost = VerifyOnlyGost;
					model.EnabledIcon = EnabledIcon;
					model.SystemId = SystemId;
					model.SignExts = SignExts;
					model.VisualDelegate = CryptoApiHelper.VisualDelegate;
					model.PowerOfAttorneyId = contentItem.MchdUid;
					model.PowerOfAttorneyDocType = contentItem.MchdDocType;
					model.AttorneyValidator = _attorneyValidator;

					model.SetContentItem(contentItem);

					// The model is added before its data is loaded. An item that fails to load
					// still appears in the results, with the load error as its result.
					verifyModelList.Add(model);

					var loadDataResult = LoadData(contentItem, searchFile, Cookies, SignExts, out var bContent, out var bSign, out var _);
					// Unlike the signing batch, a load failure only marks this item and the loop
					// goes on to the next one.
					if (loadDataResult.ResultType != ResultType.Success) {
						model.Result = loadDataResult;
						continue;
					}
					
					model.SetContentData(bContent, bSign);
					// Each item is verified right away inside this loop. No dialog is shown before
					// verification, only an optional result window afterwards.
					model.Verify();
				}

				//Показ формы с результатом проверки
				if (showWindowAfter) {
					// WinForms dialogs need an STA thread. The thread is marked as background so
					// an open result window does not keep the process alive. This method returns
					// the JSON without waiting for the window to close.
					var th = new Thread(ShowMultiplyVerifyModalForm) { IsBackground = true };
					th.SetApartmentState(ApartmentState.STA);
					// The list is copied into a new List<IVerifyControlModel> because the thread
					// entry point casts its argument to exactly that type. List<VerifyModel> would
					// fail the cast, since List<T> is invariant. The form and the result loop
					// below then read the same model objects at the same time.
					th.Start(verifyModelList.Cast<IVerifyControlModel>().ToList());
				}

				var jsonResult = new JArray();
				var countSuccessfull = 0;
				// Every item has a Result at this point, either from loading or from Verify. The
				// reads below rely on that.
				foreach (var verifyModel in verifyModelList) {
					if (verifyModel.Result.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{verifyModel.Result.Message}\r\nИсточник: {verifyModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					jsonResult.Add(verifyModel.ResultJson);
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественная проверка ЭП выполнена", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении множественной проверки ЭП", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении множественной проверки ЭП", ex.Message);
			}
		}

		/// <summary>
		/// Метод множественного шифрования контентов с получателями.
		/// </summary>
		/// <param name="contents">Список ссылок на файлы</param>
		/// <param name="certificates">Список b64 сертификатов получателей.</param>
		/// <param name="showWindowBefore">Отображать ли окно перед шифрованием</param>
		/// <param name="saveOnDisk">Сохранить файл на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// </param>
		public SelreRaResult MultipleEncrypt(string contents, string certificates, bool showWindowBefore, bool saveOnDisk) {
			try {
				Log.Info("Выполняется множественное шифрование");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры шифрования")
					  .Append("Contents : ").AppendLine(contents)
					  .Append("certificates : ").AppendLine(certificates)
					  .Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
					  .Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
					  .Append("encryptAlgoritmOid: ").AppendLine(EncryptAlgoritmOid);
					Log.Debug(sb.ToString());
				}

				//Проверки перед шифрованием
				var result = CheckBeforeEncrypt();
				if (result != null) { return result; }

				List<ContentItem> contentItems;
				try {
					var settings = new JsonSerializerSettings {
						ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
					};
					contentItems = JsonConvert.DeserializeObject<List<ContentItem>>(contents, settings);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", ex.Message);
				}

				var encryptModelList = new List<ICryptoControlModel>(contentItems.Count);
				foreach (var contentItem in contentItems) {
					var model = CreateEncryptModel();
					model.SaveOnDisk = saveOnDisk;
					model.SystemId = SystemId;
					model.EnabledIcon = EnabledIcon;
					model.EncryptExt = EncryptExt;
					model.EncryptAlgoritmOid = EncryptAlgoritmOid;

					model.SetContentItem(contentItem);

					encryptModelList.Add(model);

					byte[] bContent = ContentManager.LoadData(model.Content, model.ContentType, out var res, Cookies, false);
					// Only a non-null result that is not Success stops the batch. Because it
					// returns straight away, no item is encrypted when any item fails to load.
					if (res != null && res.ResultType != ResultType.Success) {
						Log.Error("Возникла ошибка при получении контента.");
						return res;
					}

					model.SetContentData(bContent);

					// The same recipient list applies to every item. An empty or blank string
					// gives an empty array, and the handling of that is left to
					// SetEncryptCertificates.
					var b64Certificates = !string.IsNullOrWhiteSpace(certificates) ? certificates.Split(';') : new string[0];
					SetEncryptCertificates(b64Certificates, model);
				}

				//Показ окна выделения сертификатов
				if (showWindowBefore) {
					using (var form = new MultipleCryptoForm(SelreRaOperationEnum.Encrypt, encryptModelList)) {
					  if (form.ShowDialog() != DialogResult.OK) {
						var msg = "Пользователь отказался от выполнения операции \"Множественное шифрование\"";
						Log.Warn(msg);
						return new SelreRaResult(ResultType.Warn, msg, string.Empty);
					  }
					}
				}

				//Выполнение шифрования
				var jsonResult = new JArray();
				var countSuccessfull = 0;
				foreach (var controlModel in encryptModelList) {
					var model = controlModel.Execute();
					if (model.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{model.Message}\r\nИсточник: {controlModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					jsonResult.Add(model.ResultToJson());
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественное шифрование выполнено", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при множественном шифрование", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при множественном шифровании", ex.Message);
			}
		}

		/// <summary>
		/// Метод множественного расшифрования контентов.
		/// </summary>
		/// <param name="contents">Список ссылок на файлы</param>
		/// <param name="showWindowBefore">Отображать ли окно перед расшифрованием</param>
		/// <param name="saveOnDisk">Сохранить файл на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// </param>
		public SelreRaResult MultipleDecrypt(string contents, bool showWindowBefore, bool saveOnDisk) {
			try {
				Log.Info("Выполняется множественное расшифрование");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры шифрования")
						.Append("contents : ").AppendLine(contents)
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString());
					Log.Debug(sb.ToString());
				}

				List<ContentItem> contentItems;
				try {
					var settings = new JsonSerializerSettings {
						ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
					};
					contentItems = JsonConvert.DeserializeObject<List<ContentItem>>(contents, settings);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", ex.Message);
				}

				var cryptoModelList = new List<ICryptoControlModel>(contentItems.Count);
				foreach (var contentItem in contentItems) {
					var model = CreateDecryptModel();
					model.SystemId = SystemId;
					model.EnabledIcon = EnabledIcon;
					model.SaveOnDisk = saveOnDisk;

					model.SetContentItem(contentItem);

					cryptoModelList.Add(model);

					byte[] bContent = ContentManager.LoadData(model.Content, model.ContentType, out var res, Cookies, false);
					// A load failure on any item returns before the dialog and before anything is
					// decrypted.
					if (res != null && res.ResultType != ResultType.Success) {
						Log.Error("Возникла ошибка при получении контента.");
						return res;
					}

					model.SetContentData(bContent);
				}

				//Показ окна выделения сертификатов
				if (showWindowBefore) {
					using (var form = new MultipleCryptoForm(SelreRaOperationEnum.Decrypt, cryptoModelList)) {
					  if (form.ShowDialog() != DialogResult.OK) {
						var msg = "Пользователь отказался от выполнения операции \"Множественное расшифрование\"";
						Log.Warn(msg);
						return new SelreRaResult(ResultType.Warn, msg, string.Empty);
					  }
					}
				}

				//Выполнение расшифрования
				var jsonResult = new JArray();
				int countSuccessfull = 0;
				foreach (var controlModel in cryptoModelList) {
					var model = controlModel.Execute();
					if (model.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{model.Message}\r\nИсточник: {controlModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					jsonResult.Add(model.ResultToJson());
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественное расшифрование выполнено", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при множественном расшифровании", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при множественном расшифровании", ex.Message);
			}
		}

		/// <summary>
		/// Метод множественного создания ЭП в формате XMLDsig.
		/// </summary>
		/// <param name="contents">Список контентов для подписи - Xml документ</param>
		/// <param name="smevSign">СМЭВ подпись</param>
		/// <param name="references">Список ссылок на подписываемые узлы в XML документе, разделенные ';'. <br/> 
		/// Ссылка пустая - подписывается весь XML документ.<br/>
		/// В СМЭВ параметер игнорируется.</param>
		/// <param name="targetNode">Найти родительский узел. <br/> 
		/// Ссылка пустая - родительским элементом будет являться корневой элемент.<br/>
		/// XML подписи будет добавлен к родительскому узлу в указанном элементе. СМЭВ параметер игнорируется.
		/// </param>
		/// <param name="idSignNode">Атрибут Id элемента подписи.<br/><para/>
		/// В СМЭВ параметер игнорируется.</param>
		/// <param name="prefixSignNode">Базовое имя префикса пространства имен подписи XmlDSig.<br/><para/>
		/// В СМЭВ параметер игнорируется.</param>
		///<param name="disabledAddCertInfo">Флаг добавления к Xml-документу информации о сертификате ключа подписи.<br/>
		///false — информация о сертификате включена;<br/>
		///тrue — информация о сертификате отключена.<br/><para/>
		///В СМЭВ параметер игнорируется.</param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="saveOnDisk">Сохранить подписанный файл на диск, вернуть путь файловой системы.</param>
		/// <param name="overwrite">Перезапись существующей подписи.</param>
		public SelreRaResult MultipleSignXml(string contents, bool smevSign, string references, string targetNode, string idSignNode, string prefixSignNode, bool disabledAddCertInfo, bool showWindowBefore, bool saveOnDisk, bool overwrite = false) {
			try {
				Log.Info("Выполняется множественное подписание XML");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры подписания XML")
					  .Append("contents : ").AppendLine(contents)
					  .Append("smevSign : ").AppendLine(smevSign.ToString())
					  .Append("references : ").AppendLine(references)
					  .Append("targetNode : ").AppendLine(targetNode)
					  .Append("idSignNode : ").AppendLine(idSignNode)
					  .Append("prefixSignNode : ").AppendLine(prefixSignNode)
					  .Append("disabledAddCertInfo : ").AppendLine(disabledAddCertInfo.ToString())
					  .Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
					  .Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
					  .Append("overwrite : ").AppendLine(overwrite.ToString());
					Log.Debug(sb.ToString());
				}

				var result = CheckBeforeSign();
				if (result != null) { return result; }

				List<ContentItem> contentItems;
				try {
					contentItems = DeserializeContentItem(contents);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", ex.Message);
				}

				// references and targetNode arrive as base64 of UTF-8 text and are decoded once
				// for all items. Null or blank becomes "". Invalid base64 throws, and the outer
				// handler returns a general Error result.
				references = string.IsNullOrWhiteSpace(references) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(references));
				targetNode = string.IsNullOrWhiteSpace(targetNode) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(targetNode));

				var signModelList = new List<ICryptoControlModel>(contentItems.Count);

				foreach (var contentItem in contentItems) {
					var model = CreateSignXmlModel();
					model.SaveOnDisk = saveOnDisk;
					model.Overwrite = overwrite;
					model.References = references;
					model.TargetNode = targetNode;
					model.IdSignature = idSignNode;
					model.Prefix = prefixSignNode;
					model.DisabledAddCertInfo = disabledAddCertInfo;
					model.SystemId = SystemId;
					model.OnlyGost = VerifyOnlyGost;
					model.SmevSign = smevSign;
					model.EnabledIcon = EnabledIcon;
					model.PowerOfAttorneyId = contentItem.MchdUid;
					model.PowerOfAttorneyDocType = contentItem.MchdDocType;
					model.AttorneyValidator = _attorneyValidator;

					model.SetContentItem(contentItem);

					signModelList.Add(model);

					// The check runs after the model is added but still before any signing. An
					// invalid power of attorney anywhere stops the whole batch.
					var attorneyResult = CheckAttorneyBeforeSign(model.PowerOfAttorneyId, model.PowerOfAttorneyDocType);
					if (attorneyResult != null) {
						return attorneyResult;
					}

					byte[] bContent = ContentManager.LoadData(model.Content, model.ContentType, out var res, Cookies, false);
					if (res != null && res.ResultType != ResultType.Success) {
						Log.Error("Возникла ошибка при получении контента.");
						return res;
					}

					model.SetContentData(bContent);
				}

				//Показ окна выделения сертификатов
				if (showWindowBefore) {
					using (var form = new MultipleCryptoForm(SelreRaOperationEnum.SignXml, signModelList)) {
					  if (form.ShowDialog() != DialogResult.OK) {
						var msg = "Пользователь отказался от выполнения операции \"Множественное создание ЭП в формате XMLDsig\"";
						Log.Warn(msg);
						return new SelreRaResult(ResultType.Warn, msg, string.Empty);
					  }
					}
				}

				//Выполнение подписания
				var jsonResult = new JArray();
				var countSuccessfull = 0;
				foreach (var controlModel in signModelList) {
					var model = controlModel.Execute();
					if (model.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{model.Message}\r\nИсточник: {controlModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					jsonResult.Add(model.ResultToJson());
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественное создание ЭП в формате XMLDsig выполнено", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при множественном создании ЭП в формате XMLDsig", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при множественном создании ЭП в формате XMLDsig", ex.Message);
			}
		}

		/// <summary>
		/// Проверка ЭП в формате XmlDSig.<br/>Выполняется множественная проверка.
		/// </summary>
		/// <param name="contents">Контенты и ЭП для проверки</param>
		/// <param name="resultFormat">
		/// Формат выводимого результата: 1 - полный, 2 - краткий.</param>
		/// <param name="showWindowAfter">Отображать ли результат проверки в окне</param>
		/// <param name="saveProtocol">Сохранить протокол проверки</param>
		public SelreRaResult MultipleVerifyXml(string contents, int resultFormat, bool showWindowAfter, bool saveProtocol) {
			try {
				Log.Info("Выполняется множественная проверка ЭП");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры проверки ЭП")
						.Append("contents : ").AppendLine(contents)
						.Append("resultFormat : ").AppendLine(resultFormat.ToString())
						.Append("showWindowAfter : ").AppendLine(showWindowAfter.ToString())
						.Append("saveProtocol : ").AppendLine(saveProtocol.ToString());
					Log.Debug(sb.ToString());
				}

				List<ContentItem> contentItems;
				try {
					var settings = new JsonSerializerSettings {
						ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
					};
					contentItems = JsonConvert.DeserializeObject<List<ContentItem>>(contents, settings);
				}
				catch (Exception ex) {
					Log.Error("Не удалось декодировать список файлов", ex);
					return new SelreRaResult(ResultType.Error, "Не удалось декодировать список файлов", ex.Message);
				}

				var verifyModelList = new List<VerifyXmlModel>(contentItems.Count);

				foreach (var contentItem in contentItems) {
					var model = CreateVerifyXmlModel();
					model.ResultFormat = resultFormat;
					model.SaveProtocol = saveProtocol;
					model.OnlyGost = VerifyOnlyGost;
					model.EnabledIcon = EnabledIcon;
					model.SystemId = SystemId;
					model.PowerOfAttorneyId = contentItem.MchdUid;
					model.PowerOfAttorneyDocType = contentItem.MchdDocType;
					model.AttorneyValidator = _attorneyValidator;

					model.SetContentItem(contentItem);

					verifyModelList.Add(model);

					byte[] bContent = ContentManager.LoadData(contentItem.Content, contentItem.ContentType, out var loadResult, Cookies, false);
					// A failed load is stored on the item and the loop continues. That item is
					// reported in the results without being verified.
					if (loadResult != null && loadResult.ResultType != ResultType.Success) {
						model.Result = loadResult;
						continue;
					}

					model.SetContentData(bContent);

					model.Verify();
				}

				//Показ формы с результатом проверки
				if (showWindowAfter) {
					// The copy exists for the same reason as in MultipleVerify: the thread entry
					// point casts its argument to List<IVerifyControlModel>, and
					// List<VerifyXmlModel> is not that type.
					var th = new Thread(ShowMultiplyVerifyModalForm) { IsBackground = true };
					th.SetApartmentState(ApartmentState.STA);
					th.Start(verifyModelList.Cast<IVerifyControlModel>().ToList());
				}

				var jsonResult = new JArray();
				var countSuccessfull = 0;
				foreach (var verifyModel in verifyModelList) {
					if (verifyModel.Result.ResultType == ResultType.Success) {
						++countSuccessfull;
					}
					else {
						var tipMessage = $"{verifyModel.Result.Message}\r\nИсточник: {verifyModel.ContentTitle}";
						CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, tipMessage, ToolTipIcon.Error, 0);
					}

					jsonResult.Add(verifyModel.ResultJson);
				}

				var resultData = new JObject {
					["number_successful_operations"] = countSuccessfull,
					["results"] = jsonResult
				};
				return new SelreRaResult(ResultType.Success, "Множественная проверка ЭП формата XMLDSig выполнена", resultData);
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении множественной проверки ЭП формата XMLDSig", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении множественной проверки ЭП формата XMLDSig", ex.Message);
			}
		}

		/// <summary>
		/// Метод получения информации о текущем сертификате
		/// </summary>
		/// <param name="chain">Присылать ли в результат сертификаты цепочки. Если false, то вернется сертификат без цепочки.</param>
		/// <param name="fullInfo">Присылать ли в объект сертификата всю информацию о его объекте. \
		/// Если false, то в итоговом объекте сертификата будет только субъект и издатель. \
		/// Параметр игнорируется, если ключ chain стоит как true.</param>
		/// <param name="showWindow">Отображать ли окно информации о сертификате перед вычислением хэша.</param>
		public SelreRaResult CurrentCertificate(bool chain, bool fullInfo, bool showWindow) {
			try {
				Log.Info("Выполняется получение текущего сертификата");
				var sb = new StringBuilder();
				sb.AppendLine("Параметры получения сертификата")
					.Append("chain : ").AppendLine(chain.ToString())
					.Append("fullInfo : ").AppendLine(fullInfo.ToString())
					.Append("showWindow : ").AppendLine(showWindow.ToString());
				Log.Debug(sb.ToString());

				// The certificate is fetched again for the window and the data below, so each
				// fetch must return the same certificate for the result to be consistent.
				if (GetCurrentCertificate() == null) {
					Log.Error("Текущий сертификат не задан");
					return new SelreRaResult(ResultType.Error, "Ошибка при получении сертификата", "Текущий сертификат не задан");
				}

				var result = new SelreRaResult();

				if (showWindow) {
					SelreRaUiUtil.ShowCert(GetCurrentCertificate());
				}

				result.Message = chain ? "Получена цепочка" : "Получена информация о сертификате";
				result.SetData(GetCurrentCertificateData(chain, fullInfo));
				Log.Info("Выполнено : " + result.Message);
				return result;
			}
			catch (Exception ex) {
				Log.Error("Ошибка при получении текущего сертификата", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при получении текущего сертификата", ex.Message);
			}
		}

		/// <summary>
		/// Вычисление хэша
		/// </summary>
		/// <param name="content">Файл, для которого будет вычисляться хэш.
		/// Строка с присланным контентом. Зависит от типа контента, который прислали в параметре contentType,
		/// он может быть как файлом в кодировке BASE64, так и URL.</param>
		/// <param name="contentType">Способ передачи файла:
		/// 0 - файл передается в кодировке BASE64,
		/// 1 - URL ссылкой,
		/// 2 - Путь на диске
		/// </param> 
		/// <param name="hashAlgorithm">Указывается алгоритм хэширования для вычисления хэша.&lt;br /&gt; OID алгоритм хэширования &lt;p /&gt; ГОСТ Р 34.11-94 1.2.643.2.2.9 &lt;p /&gt; ГОСТ Р 34.11-2012 256 бит 1.2.643.7.1.1.2.2 &lt;p /&gt; ГОСТ Р 34.11-2012 512 бит 1.2.643.7.1.1.2.3</param>
		public SelreRaResult CalcHash(string content, int contentType, string hashAlgorithm) {
			byte[] bContent;

			try {
				bContent = Convert.FromBase64String(content);
			}
			catch (Exception ex) {
				var strError = "Ошибка при декодировании контента.";
				Log.Error(strError, ex);
				return new SelreRaResult(ResultType.Error, strError, ex.Message);
			}

			// content is always base64 text. For type 0 the decoded bytes are hashed directly, and
			// this string is only used for logging. For types 1 and 2 the decoded UTF-8 text is
			// the URL or the file path. For example, base64 of "C:\a.pdf" with contentType 2
			// hashes the bytes of that file.
			string strContent = Encoding.UTF8.GetString(bContent);

			switch (contentType) {
				case (int)ContentType.Content:
					Log.InfoFormat("Вызвана функция хэширования для массива байт: {0}", strContent);
					break;

				case (int)ContentType.Url:
					Log.InfoFormat("Вызвана функция хэширования для URL: {0}", strContent);
					bContent = ContentManager.GetContentByUrl(strContent, Cookies);
					break;

				case (int)ContentType.File:
					Log.InfoFormat("Вызвана функция хэширования для файла {0}", strContent);

					try {
						bContent = File.ReadAllBytes(strContent);
					}
					catch (Exception ex) {
						Log.ErrorFormat("Ошибка при чтении байт из файла {0}.{1} ", strContent, ex);
						return new SelreRaResult(ResultType.Error, string.Format("Не удалось вычислить хэш: {0}", ex.Message), string.Empty);
					}
					break;

				default:
					return new SelreRaResult(ResultType.Error, "Тип контента задан неверно", string.Empty);
			}

			var hash = ScrtUtils.CalcHash(bContent, hashAlgorithm, out string errMsg);

			// A null or blank hash is the only failure signal checked. errMsg is then shown to the
			// caller.
			if (string.IsNullOrWhiteSpace(hash)) {
				return new SelreRaResult(ResultType.Error, string.Format("Не удалось вычислить хэш: {0}", errMsg), string.Empty);
			}

			return new SelreRaResult(ResultType.Success, "Вычисление хэша выполнено успешно.", hash);
		}

		/// <summary>
		/// Метод проверки хэша.<br/>
		/// Для проверки хэша потребуется вычислить его значение, поэтому метод схож с методом 
		/// <see cref="CalcHash"/>.
		/// </summary>
		/// <param name="content">Файл, для которого будет проверятся хэш.
		/// Строка с присланным контентом. Зависит от типа контента, который прислали в параметре contentType,
		/// он может быть как файлом в кодировке BASE64, так и URL.</param>
		/// <param name="contentType">Способ передачи файла:
		/// 0 - файл передается в кодировке BASE64,
		/// 1 - URL ссылкой,
		/// 2 - Путь на диске
		/// </param> 
		/// <param name="hashAlgorithm">Указывается алгоритм хэширования для вычисления хэша.&lt;br /&gt; OID алгоритм хэширования &lt;p /&gt; ГОСТ Р 34.11-94 1.2.643.2.2.9 &lt;p /&gt; ГОСТ Р 34.11-2012 256 бит 1.2.643.7.1.1.2.2 &lt;p /&gt; ГОСТ Р 34.11-2012 512 бит 1.2.643.7.1.1.2.3</param>
		/// <param name="hashValue">Сравниваемое значение хэша</param>
		public SelreRaResult VerifyHash(string content, int contentType, string hashAlgorithm, string hashValue) {
			string originalHash;

			try {
				// The expected hash is passed as base64 of its text form, not as raw hash bytes.
				// It is decoded to a string and upper-cased before comparison.
				originalHash = Encoding.UTF8.GetString(Convert.FromBase64String(hashValue)).ToUpper();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при чтении проверяемого значения хэша.", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при чтении проверяемого значения хэша.", ex.Message);
			}

			var result = CalcHash(content, contentType, hashAlgorithm);

			if (result.ResultType != ResultType.Success) {
				return result;
			}

			// CalcHash returns its hash in "data" as base64 of the hash text. It is decoded the
			// same way as the expected value, so both sides are compared as strings.
			string calculatedHash64 = result.JObject.GetValue("data").ToString();

			string calcHash;
			try {
				calcHash = Encoding.UTF8.GetString(Convert.FromBase64String(calculatedHash64));
			}
			catch (Exception ex) {
				var strError = "Ошибка при декодировании нового значения хэша.";
				Log.Error(strError, ex);
				return new SelreRaResult(ResultType.Error, strError, ex.Message);
			}

			// string.Equals is an ordinal, case-sensitive comparison. A mismatch is still a
			// Success result, and the outcome is carried in the data as "True" or "False".
			if (calcHash.Equals(originalHash)) {
				return new SelreRaResult(ResultType.Success, "Проверка значения хэша выполнена. Хэш-сумма верна", true.ToString());
			}

			return new SelreRaResult(ResultType.Success, "Проверка значения хэша выполнена. Хэш-сумма не верна", false.ToString());
		}

		/// <summary>
		/// Подписание и шифрование данных
		/// </summary>
		/// <param name="content">Контент.</param>
		/// <param name="contentType">Тип контента: <p />
		/// 0 - Base64 строка, <p />
		/// 1 - ссылка, <p />
		/// 2 - имя файла.</param>
		/// <param name="signature">Подпись для проверки. Если подпись не задана, будет использоваться файл с расширением .sig (если задан) поиск расширения производится только для forceSearch = false</param>
		/// <param name="signatureType">Тип ЭП: <p/>
		/// 0 - Base64 строка, <p/>
		/// 1 - ссылка, <p/> 
		/// 2 - имя файла.</param>
		/// <param name="searchFile">Производить ли поиск файла ЭП ".sig" если сама ЭП не передана. Игнорируется при attached = true.</param>
		/// <param name="attached">Признак того что нужно подписать контент, false - подписать хэш</param>
		/// <param name="signFormat">Тип подписи:<p/>
		/// 1 - Электронная подпись в формате CMS/CAdES-BES ГОСТ Р 34.11/34.10.<p/>
		/// 2 - Электронная подпись в формате CMS/CAdES-T ГОСТ Р 34.11/34.10.<p/>
		/// 3 - Электронная подпись в формате CMS/CAdES-X Long ГОСТ Р 34.11/34.10.<p/>
		/// 4 - Электронная подпись в формате CMS/CAdES-A ГОСТ Р 34.11/34.10.<p/>
		/// Любое другое значение - DefaultSignFormat из настроек.
		/// </param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentExtension">Расширение контента. Выводится в группу 'Подписание'</param>
		/// <param name="saveOnDisk">Сохранить файл и ЭП на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// </param>
		/// <param name="certificates">Список сертификатов для шифрования, разделенных ';'.<br/>
		/// Если список пустой, будет отображен диалог выбора сертификатов.</param>
		/// <param name="signComment">Комментарий к подписи. Юникод, Base64</param>
		/// <param name="addResourceId">Добавлять ли информацию о плагине в комментарий к подписи</param>
		/// <param name="signUsage">Строка с указанием назначения подписи</param>
		///<param name="mchdUid">МЧД Uid</param>
		///<param name="mchdDocType">МЧД fns_doc_id</param>
		public SelreRaResult SignEncrypt(string content, int contentType, string signature, int signatureType, bool searchFile, bool attached, int? signFormat, bool showWindowBefore, string contentTitle, string contentDescription, string contentExtension, bool saveOnDisk, string certificates, string signComment, bool addResourceId, string signUsage, string mchdUid, string mchdDocType) {
			try {
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Вызвана комбинированная функция подписания и шифрования с параметрами")
					  .Append("sourceContent : ").AppendLine(content)
					  .Append("contentType : ").AppendLine(contentType.ToString())
					  .Append("b64String : ").AppendLine(signature)
					  .Append("signatureType : ").AppendLine(signatureType.ToString())
					  .Append("searchFile : ").AppendLine(searchFile.ToString())
					  .Append("attached : ").AppendLine(attached.ToString())
					  .Append("signFormat : ").AppendLine(signFormat.ToString())
					  .Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
					  .Append("contentTitle : ").AppendLine(contentTitle)
					  .Append("contentDescription : ").AppendLine(contentDescription)
					  .Append("contentExtension : ").AppendLine(contentExtension)
					  .Append("certificates : ").AppendLine(certificates)
					  .Append("signComment : ").AppendLine(signComment)
					  .Append("addResourceId : ").AppendLine(addResourceId.ToString())
					  .Append("signUsage : ").AppendLine(signUsage)
					  .Append("encryptAlgoritmOid : ").AppendLine(EncryptAlgoritmOid)
					  .Append("mchdUid : ").AppendLine(mchdUid)
					  .Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				//Проверки перед подписанием
				var result = CheckBeforeSign();
				if (result != null) { return result; }

				var attorneyResult = CheckAttorneyBeforeSign(mchdUid, mchdDocType);
				if (attorneyResult != null) {
					return attorneyResult;
				}

				//Проверки перед шифрованием
				result = CheckBeforeEncrypt();
				if (result != null) { return result; }

				// Parsing comes after the checks, so an invalid signFormat only surfaces once they
				// have passed. It reaches the caller through the catch below.
				var format = ParseSignFormat(signFormat);

				var model = CreateSignEncryptModel();
				model.SearchFile = searchFile;
				model.SaveOnDisk = saveOnDisk;
				model.SignFormat = format;
				model.SystemId = SystemId;
				model.SignComment = signComment;
				model.AddResourceId = addResourceId;
				model.SignUsage = SignUsageHelper.GetValueByOid(signUsage);
				model.OnlyGost = VerifyOnlyGost;
				model.EnabledIcon = EnabledIcon;
				model.SignExts = SignExts;
				model.EncryptExt = EncryptExt;
				model.EncryptAlgoritmOid = EncryptAlgoritmOid;
				model.PowerOfAttorneyId = mchdUid;
				model.PowerOfAttorneyDocType = mchdDocType;
				model.AttorneyValidator = _attorneyValidator;

				var contentItem = new ContentItem {
					ContentDescription = contentDescription,
					ContentExtension = contentExtension,
					ContentTitle = contentTitle,
					Content = content,
					ContentType = contentType,
					Signature = signature,
					SignatureType = signatureType
				};

				model.SetContentItem(contentItem);

				result = LoadData(contentItem, searchFile, Cookies, SignExts, out var bContent, out var bSign, out var signFileName);
				if (result.ResultType != ResultType.Success) {
					return result;
				}

				model.SignFileName = signFileName;
				model.SetContentData(bContent, bSign, attached);

				// An empty or blank list gives an empty array. What happens with no recipients is
				// left to SetEncryptCertificates and the dialog.
				var b64Certificates = !string.IsNullOrWhiteSpace(certificates) ? certificates.Split(';') : new string[0];
				SetEncryptCertificates(b64Certificates, model);

				//Отображение окна
				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
					  if (form.ShowDialog() != DialogResult.OK) {
						var msg = "Пользователь отказался от выполнения операции подписания и шифрования";
						Log.Warn(msg);
						return new SelreRaResult(ResultType.Warn, msg, string.Empty);
					  }
					}
				}

				return model.Execute();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении подписания и шифрования", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении подписания и шифрования", ex.Message);
			}
		}

		/// <summary>
		/// Создание ЭП для контента.<br/>Выполняется подписание выбранным сертификатом.
		/// </summary>
		/// <param name="content">Контент - Файл по пути, массив байт в Base64 или ссылка, в зависимости от contentType</param>
		/// <param name="contentType">Тип контента: <p />
		/// 0 - Base64 строка, <p />
		/// 1 - ссылка, <p />
		/// 2 - имя файла.</param>
		/// <param name="signature">Подпись для проверки. Если подпись не задана, будет использоваться файл с расширением
		/// .sig (если задан) поиск расширения производится только для forceSearch = false</param>
		/// <param name="signatureType">Тип объекта в параметре sign, по аналогии с параметром contentType.
		/// 0 - Base64 строка, 1 - ссылка, 2 - имя файла.</param>
		/// <param name="searchFile">Производить ли поиск файла ЭП ".sig" если сама ЭП не передана. Игнорируется при attached = true.</param>
		/// <param name="attached">Признак того что нужно подписать контент, false - подписать хэш</param>
		/// <param name="signFormat">Тип подписи:<p/>
		/// 1 - Электронная подпись в формате CMS/CAdES-BES ГОСТ Р 34.11/34.10.<p/>
		/// 2 - Электронная подпись в формате CMS/CAdES-T ГОСТ Р 34.11/34.10.<p/>
		/// 3 - Электронная подпись в формате CMS/CAdES-X Long ГОСТ Р 34.11/34.10.<p/>
		/// 4 - Электронная подпись в формате CMS/CAdES-A ГОСТ Р 34.11/34.10.<p/>
		/// Любое другое значение - DefaultSignFormat из настроек.</param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentExtension">Расширение контента. Выводится в группу 'Подписание'</param>
		/// <param name="saveOnDisk">Сохранить файл и ЭП на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// Если contenType = 2 (файл) и saveOnDisk = false, то в создаваемый файл будет записана ЭП и ничего не будет создано.
		/// </param>
		/// <param name="signComment">Комментарий к подписи. Юникод, Base64</param>
		/// <param name="addResourceId">Добавлять ли информацию о плагине в комментарий к подписи</param>
		/// <param name="signUsage">Указание назначения подписи</param>
		///<param name="mchdUid">МЧД Uid</param>
		///<param name="mchdDocType">МЧД fns_doc_id</param>
		public SelreRaResult Sign(string content, int contentType, string signature, int signatureType, bool searchFile, bool attached, int? signFormat, bool showWindowBefore, string contentTitle, string contentDescription, string contentExtension, bool saveOnDisk, string signComment, bool addResourceId, string signUsage, string mchdUid, string mchdDocType) {
			try {
				Log.Info("Выполняется подписание");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Вызвана функция подписания с параметрами")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("b64String : ").AppendLine(signature)
						.Append("signatureType : ").AppendLine(signatureType.ToString())
						.Append("searchFile : ").AppendLine(searchFile.ToString())
						.Append("attached : ").AppendLine(attached.ToString())
						.Append("signFormat : ").AppendLine(signFormat.ToString())
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("contentExtension : ").AppendLine(contentExtension)
						.Append("signComment : ").AppendLine(signComment)
						.Append("addResourceId : ").AppendLine(addResourceId.ToString())
						.Append("signUsage : ").AppendLine(signUsage)
						.Append("mchdUid : ").AppendLine(mchdUid)
						.Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				//Проверки перед подписанием
				var result = CheckBeforeSign();
				if (result != null) { return result; }

				var attorneyResult = CheckAttorneyBeforeSign(mchdUid, mchdDocType);
				if (attorneyResult != null) {
					return attorneyResult;
				}

				var format = ParseSignFormat(signFormat);

				Log.Debug("Выполняется подписание");
				var model = CreateSignModel();
				model.SearchFile = searchFile;
				model.SaveOnDisk = saveOnDisk;
				model.SignFormat = format;
				model.SystemId = SystemId;
				model.SignComment = signComment;
				model.AddResourceId = addResourceId;
				model.SignUsage = SignUsageHelper.GetValueByOid(signUsage);
				model.OnlyGost = VerifyOnlyGost;
				model.EnabledIcon = EnabledIcon;
				model.SignExts = SignExts;
				model.PowerOfAttorneyId = mchdUid;
				model.PowerOfAttorneyDocType = mchdDocType;
				model.AttorneyValidator = _attorneyValidator;

				var contentItem = new ContentItem {
					ContentDescription = contentDescription,
					ContentExtension = contentExtension,
					ContentTitle = contentTitle,
					Content = content,
					ContentType = contentType,
					Signature = signature,
					SignatureType = signatureType
				};
				model.SetContentItem(contentItem);

				result = LoadData(contentItem, searchFile, Cookies, SignExts, out var bContent, out var bSign, out var signFileName);
				if (result.ResultType != ResultType.Success) {
					return result;
				}

				model.SignFileName = signFileName;
				model.SetContentData(bContent, bSign, attached);

				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
						if (form.ShowDialog() != DialogResult.OK) {
							var msg = "Пользователь отказался от выполнения операции \"Создание ЭП\"";
							Log.Warn(msg);
							return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				return model.Execute();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении подписания", ex);
				// The exception text is placed in the message as well as in the details.
				return new SelreRaResult(ResultType.Error, $"Ошибка при выполнении подписания: {ex.Message}", ex.Message);
			}
		}

		/// <summary>
		/// Проверка ЭП.<br/>
		/// Проверка сертификата на истечение срока действия, отозванность, а также соответствие требованиям ФСТЭК/ФСБ и АИС «Налоги онлайн».
		/// </summary>
		/// <param name="content">Контент - Файл по пути, массив байт в Base64 или ссылка, в зависимости от <paramref name="contentType"/></param>
		/// <param name="contentType">Тип контента: <p />
		/// 0 - Base64 строка, <p />
		/// 1 - ссылка, <p />
		/// 2 - имя файла.</param>
		/// <param name="signature">Подпись для проверки. Если подпись не задана, будет использоваться файл с расширением
		/// ".sig" (если задан) поиск расширения производится только при <paramref name="searchFile"/> = true</param>
		/// <param name="signatureType">Тип ЭП: <p/>
		/// 0 - Base64 строка, <p/>
		/// 1 - ссылка, <p/> 
		/// 2 - имя файла.</param>
		/// <param name="resultFormat">Формат выводимого результата:<p/> 1 - полный,<p/> 2 - краткий,<p/> 3 - предельно краткий.</param>
		/// <param name="searchFile">Производить поиск файла внешней ЭП ".sig".</param>
		/// <param name="showWindowAfter">Отображать ли результат проверки в окне</param>
		/// <param name="loadContent">Загружать ли содержимое документа в результат проверки</param>
		/// <param name="saveOnDisk">Сохранить подписанный файл и ЭП на диск.</param>
		/// <param name="getCertificates">Получить все сертификаты в цепочке для ЭП в результат проверки</param>
		/// <param name="saveProtocol">Сохранить протокол проверки</param>
		///<param name="mchdUid">МЧД Uid</param>
		///<param name="mchdDocType">МЧД fns_doc_id</param>
		public SelreRaResult Verify(string content, int contentType, string signature, int signatureType, int resultFormat, bool searchFile, bool showWindowAfter, string contentTitle, string contentDescription, string contentExtension, bool loadContent, bool saveOnDisk, bool getCertificates, bool saveProtocol, string mchdUid, string mchdDocType) {
			try {
				Log.Info("Выполняется проверка ЭП");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры проверки ЭП")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("b64String : ").AppendLine(signature)
						.Append("signatureType : ").AppendLine(signatureType.ToString())
						.Append("resultFormat : ").AppendLine(resultFormat.ToString())
						.Append("searchFile : ").AppendLine(searchFile.ToString())
						.Append("showWindowAfter : ").AppendLine(showWindowAfter.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("contentExtension : ").AppendLine(contentExtension)
						.Append("loadContent : ").AppendLine(loadContent.ToString())
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
						.Append("getCertificates : ").AppendLine(getCertificates.ToString())
						.Append("saveProtocol : ").AppendLine(saveProtocol.ToString())
						.Append("mchdUid : ").AppendLine(mchdUid)
						.Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				// Verification has no pre-check hook and no power of attorney check up front. The
				// power of attorney data is only passed to the model.
				var model = CreateVerifyModel();
				model.ResultFormat = resultFormat;
				model.SearchFile = searchFile;
				model.LoadContent = loadContent;
				model.SaveOnDisk = saveOnDisk;
				model.GetCertificates = getCertificates;
				model.SaveProtocol = saveProtocol;
				model.OnlyGost = VerifyOnlyGost;
				model.EnabledIcon = EnabledIcon;
				model.SystemId = SystemId;
				model.SignExts = SignExts;
				model.VisualDelegate = CryptoApiHelper.VisualDelegate;
				model.PowerOfAttorneyId = mchdUid;
				model.PowerOfAttorneyDocType = mchdDocType;
				model.AttorneyValidator = _attorneyValidator;

				var contentItem = new ContentItem {
					Content = content,
					ContentDescription = contentDescription,
					ContentExtension = contentExtension,
					ContentTitle = contentTitle,
					ContentType = contentType,
					Signature = signature,
					SignatureType = signatureType
				};

				model.SetContentItem(contentItem);

				var result = LoadData(contentItem, searchFile, Cookies, SignExts, out byte[] bContent, out byte[] bSign, out var _);
				if (result.ResultType != ResultType.Success) {
					return result;
				}

				model.SetContentData(bContent, bSign);

				model.Verify();

				// The result window is shown only for a successful verification. Errors are
				// returned without a window.
				if (model.Result.ResultType == ResultType.Success && showWindowAfter) {
					// The model is captured by the lambda and read by the window thread after this
					// method has returned it.
					var th = new Thread(() => { CryptoBase.DelegateShowVerify(model, CryptoApiHelper.VisualDelegate); }) { IsBackground = true };
					th.SetApartmentState(ApartmentState.STA);
					th.Start();
				}

				return model.Result;
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении проверки ЭП", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении проверки ЭП", ex.Message);
			}
		}

		/// <summary>
		/// Шифрование и подписание контента.
		/// </summary>
		/// <param name="content">Контент - Файл по пути, массив байт в Base64 или ссылка, в зависимости от contentType</param>
		/// <param name="contentType">Способ передачи файла:<p/>
		/// 0 - массив байт, закодированный в BASE64,<p/>
		/// 1 - путь к файлу,<p/>
		/// 2 - URL ссылка,<p/>
		/// </param>
		/// <param name="signature">Строка с данными ЭП в base64 формате</param>
		/// <param name="signatureType">Способ передачи файла:<p/>
		/// 0 - массив байт, закодированный в BASE64,<p/>
		/// 1 - путь к файлу,<p/>
		/// 2 - URL ссылкой,<p/>
		/// </param>
		/// <param name="resultFormat">Формат выводимого результата:<p/> 1 - полный,<p/> 2 - краткий,<p/> 3 - предельно краткий.</param>
		/// <param name="searchFile">Производить ли поиск внешней ЭП".sig" если сама ЭП не передана. Игнорируется при attached = true.</param>
		/// <param name="showWindowBefore">Отображать ли окно перед расшифрованием</param>
		/// <param name="showWindowAfter">Отображать ли результат проверки в окне</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Расшифровывание и проверка подписи'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Расшифровывание и проверка подписи'</param>
		/// <param name="contentExtension">Расширение контента. Выводится в группу 'Расшифровывание и проверка подписи'</param>
		/// <param name="loadContent">Загрузка контента без проверки ЭП</param>
		/// <param name="saveOnDisk">Сохранить файл на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// Не будет выполнятся при расшифровке.
		/// </param>
		/// <param name="getCertificates">Получить все сертификаты в цепочке для ЭП в результат проверки</param>
		/// <param name="saveProtocol">Сохранить протокол проверки</param>
		///<param name="mchdUid">МЧД Uid</param>
		///<param name="mchdDocType">МЧД fns_doc_id</param>
		public SelreRaResult DecryptVerify(string content, int contentType, string signature, int signatureType, int resultFormat, bool searchFile, bool showWindowBefore, bool showWindowAfter, string contentTitle, string contentDescription, string contentExtension, bool loadContent, bool saveOnDisk, bool getCertificates, bool saveProtocol, string mchdUid, string mchdDocType) {
			try {
				Log.Info("Выполняется расшифрование и проверка ЭП");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры расшифрования и проверки ЭП")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("b64String : ").AppendLine(signature)
						.Append("signatureType : ").AppendLine(signatureType.ToString())
						.Append("resultFormat : ").AppendLine(resultFormat.ToString())
						.Append("searchFile : ").AppendLine(searchFile.ToString())
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("showWindowAfter : ").AppendLine(showWindowAfter.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("contentExtension : ").AppendLine(contentExtension)
						.Append("loadContent : ").AppendLine(loadContent.ToString())
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
						.Append("getCertificates : ").AppendLine(getCertificates.ToString())
						.Append("saveProtocol : ").AppendLine(saveProtocol.ToString())
						.Append("mchdUid : ").AppendLine(mchdUid)
						.Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				// A blank content means the encrypted data is carried in the signature argument.
				// Either way the loaded bytes are the encrypted input to decryption, not the data
				// to be verified. The load result in res is replaced by the decryption result
				// before it is read.
				byte[] bContent = string.IsNullOrWhiteSpace(content)
					? ContentManager.LoadData(signature, signatureType, out var res, Cookies, true)
					: ContentManager.LoadData(content, contentType, out res, Cookies, true);

				var model = CreateDecryptModel();
				model.Content = content;
				model.ContentType = contentType;
				model.ContentTitle = contentTitle;
				model.ContentDescription = contentDescription;
				model.SystemId = SystemId;
				model.EnabledIcon = EnabledIcon;
				model.SaveOnDisk = saveOnDisk;

				model.SetContentData(bContent);

				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
						if (form.ShowDialog() != DialogResult.OK) {
							var msg = "Пользователь отказался от выполнения операции расшифрования перед проверкой ЭП";
							Log.Warn(msg);
							return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				res = model.Execute();
				if (res.ResultType != ResultType.Success) {
					Log.Warn("Произошла ошибка во время выполнения операции расшифрования перед проверкой ЭП");
					return res;
				}

				// From here on the decrypted bytes stand in for the content. Verification runs on
				// them, not on the encrypted input.
				var bRawData = model.DecryptedData;
				byte[] bSign = null;
				if (!string.IsNullOrWhiteSpace(signature)) {
					// A failed signature load is not reported here. Its result is discarded and
					// verification runs with whatever bytes came back.
					bSign = ContentManager.LoadData(signature, signatureType, out var _, Cookies, true);
				}
				else {
					// This search only runs when no signature was passed. bSign is passed by ref
					// and can be filled in by the search. The decrypted bytes are given so the
					// search can work on them rather than on the encrypted file.
					var findedFileName = ContentManager.GetSignFileName(SignExts, content, contentType, signature, signatureType, searchFile, true, ref bSign, bRawData);

					if (!string.IsNullOrWhiteSpace(findedFileName)) {
						if (File.Exists(findedFileName)) Log.InfoFormat("Найден файл ЭП {0}", findedFileName);
						// The content path arrives as base64 of its UTF-8 text, so it is decoded
						// before it is compared with the found file name. When the signature file
						// found is the content file itself, the decrypted bytes are dropped and
						// only the signature bytes are passed to verification.
						if (contentType == (int)ContentType.File && Encoding.UTF8.GetString(Convert.FromBase64String(content)).Equals(findedFileName)) bRawData = null;
					}
				}

				var verifyModel = CreateVerifyModel();
				verifyModel.ResultFormat = resultFormat;
				verifyModel.SearchFile = searchFile;
				verifyModel.LoadContent = loadContent;
				verifyModel.SaveOnDisk = saveOnDisk;
				verifyModel.GetCertificates = getCertificates;
				verifyModel.SaveProtocol = saveProtocol;
				verifyModel.OnlyGost = VerifyOnlyGost;
				verifyModel.EnabledIcon = EnabledIcon;
				verifyModel.SystemId = SystemId;
				verifyModel.SignExts = SignExts;
				verifyModel.VisualDelegate = CryptoApiHelper.VisualDelegate;
				verifyModel.Content = content;
				verifyModel.ContentDescription = contentDescription;
				verifyModel.ContentExtension = contentExtension;
				verifyModel.ContentTitle = contentTitle;
				verifyModel.ContentType = contentType;
				verifyModel.Signature = signature;
				verifyModel.SignatureType = signatureType;
				verifyModel.PowerOfAttorneyId = mchdUid;
				verifyModel.PowerOfAttorneyDocType = mchdDocType;
				verifyModel.AttorneyValidator = _attorneyValidator;

				if ((contentType == (int)ContentType.File) && saveOnDisk) {
					// With file content and saveOnDisk, the decryption result's data holds the
					// saved output location. Verification is then pointed at that location instead
					// of the original encrypted file.
					verifyModel.Content = ((JValue)res.JObject["data"]).Value.ToString();
				}

				verifyModel.SetContentData(bRawData, bSign);

				//Если расшифрованние происходит над байтами - нужно поменять тип и обновить контент в форме, 
				//т.к. в случае включения 'сохранить на диске', из формы будет выслан тип '2 - файл'
				if (contentType == (int)ContentType.Content) {
					// For byte content the verification model gets the decrypted bytes as base64,
					// replacing the encrypted input string.
					verifyModel.Content = Convert.ToBase64String(bRawData);
				}

				//Проверка и демонстрация результата
				var verifyRes = verifyModel.Verify();
				// Unlike Verify, the window here is shown whatever the verification outcome.
				if (showWindowAfter) {
					var th = new Thread(() => { CryptoBase.DelegateShowVerify(verifyModel, CryptoApiHelper.VisualDelegate); }) { IsBackground = true };
					th.SetApartmentState(ApartmentState.STA);
					th.Start();
				}

				// Only a successful result gets the combined message and the verification JSON
				// attached. A failed result is returned as verification produced it.
				if (verifyRes.ResultType == ResultType.Success) {
					Log.Info("Расшифрование и проверка ЭП выполнены");
					verifyRes.Message = "Расшифрование и проверка ЭП выполнены";
					verifyRes.JsonVerify = verifyModel.VerifyJson;
				}

				return verifyRes;
			}
			catch (Exception ex) {
				Log.Error("Ошибка при расшифровании и проверке ЭП", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при расшифровании и проверке ЭП", ex.Message);
			}
		}

		/// <summary>
		/// Шифрование данных.
		/// </summary>
		/// <param name="content">Контент.</param>
		/// <param name="contentType">Тип контента: <p />
		/// 0 - Base64 строка, <p />
		/// 1 - ссылка, <p />
		/// 2 - имя файла.
		/// </param>
		/// <param name="certificates">Список b64 сертификатов получателей разделенных ';'</param>
		/// <param name="showWindowBefore">Отображать ли окно перед шифрованием</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'шифрование'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'шифрование'</param>
		/// <param name="contentExtension">Расширение контента. Выводится в группу 'шифрование'</param>
		/// <param name="saveOnDisk">Сохранить файл на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/>
		/// </param>
		///<remarks>Если сертификатов в массиве certificates нет, то выводится сообщение о выборе сертификата в cтандартной форме для выбора сертификатов</remarks>
		public SelreRaResult Encrypt(string content, int contentType, string certificates, bool showWindowBefore, string contentTitle, string contentDescription, string contentExtension, bool saveOnDisk) {
			try {
				Log.Info("Выполняется шифрование");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры шифрования")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("certificates : ").AppendLine(certificates)
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("contentExtension : ").AppendLine(contentExtension)
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
						.Append("encryptAlgoritmOid: ").AppendLine(EncryptAlgoritmOid);
					Log.Debug(sb.ToString());
				}

				//Проверки перед шифрованием
				var result = CheckBeforeEncrypt();
				if (result != null) { return result; }

				// Content is loaded before the model is created. A load failure returns before any
				// dialog is shown.
				var bContent = ContentManager.LoadData(content, contentType, out result, Cookies, false);
				if (result != null && result.ResultType != ResultType.Success) {
					Log.Error("Возникла ошибка при получении контента.");
					return result;
				}

				var model = CreateEncryptModel();
				model.ContentDescription = contentDescription;
				model.ContentExtension = contentExtension;
				model.ContentTitle = contentTitle;
				model.Content = content;
				model.ContentType = contentType;
				model.SaveOnDisk = saveOnDisk;
				model.SystemId = SystemId;
				model.EnabledIcon = EnabledIcon;
				model.EncryptExt = EncryptExt;
				model.EncryptAlgoritmOid = EncryptAlgoritmOid;

				model.SetContentData(bContent);

				var b64Certificates = !string.IsNullOrWhiteSpace(certificates) ? certificates.Split(';') : new string[0];
				SetEncryptCertificates(b64Certificates, model);

				//Отображение окна
				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
						if (form.ShowDialog() != DialogResult.OK) {
							var msg = "Пользователь отказался от выполнения операции шифрования";
							Log.Warn(msg);
							return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				return model.Execute();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении шифрования", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении шифрования", ex.Message);
			}
		}

		/// <summary>
		/// Расшифрование данных с последующей проверкой ЭП
		/// </summary>
		/// <param name="content">Контент (зашифрованный)</param>
		/// <param name="contentType">Способ передачи файла:
		/// <para>0 - массив байт, закодированный в BASE64,</para>
		/// <para>1 - путь к файлу,</para>
		/// <para>2 - URL ссылкой</para>	
		/// </param>
		/// <param name="showWindowBefore">Отображать ли окно перед расшифрованием</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Расшифровывание'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Расшифровывание'</param>
		/// <param name="saveOnDisk">Сохранить файл на диск, вернуть путь файловой системы.<br/>
		/// Если параметр имеет значение True, во всех последующих операциях необходимо передавать признак contentType = 2 (файл).<br/></param>
		public SelreRaResult Decrypt(string content, int contentType, bool showWindowBefore, string contentTitle, string contentDescription, bool saveOnDisk) {
			try {
				Log.Info("Выполняется расшифрование");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры расшифрования")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString());
					Log.Debug(sb.ToString());
				}

				var model = CreateDecryptModel();
				model.Content = content;
				model.ContentType = contentType;
				model.ContentTitle = contentTitle;
				model.ContentDescription = contentDescription;
				model.SystemId = SystemId;
				model.EnabledIcon = EnabledIcon;
				model.SaveOnDisk = saveOnDisk;

				// The last argument is true here, while Encrypt passes false for the same kind of
				// content.
				byte[] bContent = ContentManager.LoadData(content, contentType, out var res, Cookies, true);
				if (res != null && res.ResultType != ResultType.Success) {
					Log.Error("Возникла ошибка при получении контента.");
					return res;
				}

				model.SetContentData(bContent);

				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
						if (form.ShowDialog() != DialogResult.OK) {
						  var msg = "Пользователь отказался от выполнения операции расшифрования";
						  Log.Warn(msg);
						  return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				return model.Execute();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении расшифрования", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении расшифрования", ex.Message);
			}
		}

		/// <summary>
		/// Метод создания ЭП в формате XMLDsig.
		/// </summary>
		/// <param name="content">Контент для подписи: путь к файлу или массив байт, кодированные с помощью BASE64 в зависимости от contentType.</param>
		/// <param name="contentType">Способ передачи файла:
		/// 0 - массив байт, закодированный в BASE64, 
		/// 1 - путь к файлу, 
		/// 2 - URL ссылкой
		/// </param>
		/// <param name="references">Список ссылок на подписываемые узлы в XML документе, разделенные ';'. <br/> 
		/// Ссылка пустая - подписывается весь XML документ.<br/>
		///В СМЭВ параметер игнорируется.</param>
		/// <param name="idSignature">Атрибут Id элемента подписи.<br/>
		///В СМЭВ параметер игнорируется.</param>
		/// <param name="prefix">Базовое имя префикса пространства имен подписи XmlDSig.<br/>
		///В СМЭВ параметер игнорируется.</param>
		///<param name="disabledAddCertInfo">Флаг добавления к Xml-документу информации о сертификате ключа подписи.<br/>
		///false — информация о сертификате включена;<br/>
		///тrue — информация о сертификате отключена.<br/>
		///В СМЭВ параметер игнорируется.</param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Подписание'</param>
		/// <param name="saveOnDisk">Сохранить подписанный файл на диск, вернуть путь файловой системы.</param>
		/// <param name="mchdUid">Uid машиночитаемой доверенности.</param>
		/// <param name="mchdDocType">DocType находящийся в атрибуте fns_doc_id.</param>
		/// <param name="overwrite">Перезапись существующей подписи.</param>
		public SelreRaResult SignXml(string content, int contentType, string references, string idSignature, string prefix, bool disabledAddCertInfo, bool showWindowBefore, string contentTitle, string contentDescription, bool saveOnDisk, string mchdUid, string mchdDocType, bool overwrite = false) {
			// The non-SMEV form has no target node. null is passed and decoded to "" below.
			return SignXml(content, contentType, false, references, null, idSignature, prefix, disabledAddCertInfo, showWindowBefore, contentTitle, contentDescription, saveOnDisk, mchdUid, mchdDocType, overwrite);
		}

		/// <summary>
		/// Метод создания ЭП в формате XMLDsig XML формата СМЭВ.
		/// </summary>
		/// <param name="content">Контент для подписи: путь к файлу или массив байт, кодированные с помощью BASE64 в зависимости от contentType.</param>
		/// <param name="contentType">Способ передачи файла:
		/// 0 - массив байт, закодированный в BASE64, 
		/// 1 - путь к файлу, 
		/// 2 - URL ссылкой
		/// </param>
		/// <param name="references">Список ссылок на подписываемые узлы в XML документе, разделенные ';'. <br/> 
		/// Ссылка пустая - подписывается весь XML документ.</param>
		/// <param name="targetNode">Найти родительский узел. <br/> 
		/// Ссылка пустая - родительским элементом будет являться корневой элемент.<br/>
		/// XML подписи будет добавлен к родительскому узлу в указанном элементе.
		/// </param>
		/// <param name="idSignature">Атрибут Id элемента подписи.</param>
		/// <param name="prefix">Базовое имя префикса пространства имен подписи XmlDSig.</param>
		///<param name="disabledAddCertInfo">Флаг добавления к Xml-документу информации о сертификате ключа подписи.<br/>
		///false — информация о сертификате включена;<br/>
		///тrue — информация о сертификате отключена.
		///</param>
		/// <param name="showWindowBefore">Отображать ли окно перед созданием ЭП</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Подписание'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Подписание'</param>
		/// <param name="saveOnDisk">Сохранить подписанный файл на диск, вернуть путь файловой системы.</param>
		/// <param name="mchdUid">Uid машиночитаемой доверенности.</param>
		/// <param name="mchdDocType">DocType находящийся в атрибуте fns_doc_id.</param>
		/// <param name="overwrite">Перезапись существующей подписи.</param>
		public SelreRaResult SignXmlSmev(string content, int contentType, string references, string targetNode, string idSignature, string prefix, bool disabledAddCertInfo, bool showWindowBefore, string contentTitle, string contentDescription, bool saveOnDisk, string mchdUid, string mchdDocType, bool overwrite = false) {
			// Identical to SignXml apart from the SMEV flag and the target node it passes on.
			return SignXml(content, contentType, true, references, targetNode, idSignature, prefix, disabledAddCertInfo, showWindowBefore, contentTitle, contentDescription, saveOnDisk, mchdUid, mchdDocType, overwrite);
		}
				
		/// <summary>
		/// Shared body of both XML signing entry points. It runs the signing hook and the power of
		/// attorney check before loading any content.
		/// </summary>
		private SelreRaResult SignXml(string content, int contentType, bool smevSign, string references, string targetNode, string idSignNode, string prefixSignNode, bool disabledAddCertInfo, bool showWindowBefore, string contentTitle, string contentDescription, bool saveOnDisk, string mchdUid, string mchdDocType, bool overwrite = false) {
			try {
				Log.Info("Выполняется подписание XML");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры подписания XML")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("smevSign : ").AppendLine(smevSign.ToString())
						.Append("references : ").AppendLine(references)
						.Append("targetNode : ").AppendLine(targetNode)
						.Append("idSignNode : ").AppendLine(idSignNode)
						.Append("prefixSignNode : ").AppendLine(prefixSignNode)
						.Append("disabledAddCertInfo : ").AppendLine(disabledAddCertInfo.ToString())
						.Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("saveOnDisk : ").AppendLine(saveOnDisk.ToString())
						.Append("overwrite : ").AppendLine(overwrite.ToString())
						.Append("mchdUid : ").AppendLine(mchdUid)
						.Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				//Проверки перед подписанием
				var result = CheckBeforeSign();
				if (result != null) { return result; }

				var attorneyResult = CheckAttorneyBeforeSign(mchdUid, mchdDocType);
				if (attorneyResult != null) {
					return attorneyResult;
				}

				var bContent = ContentManager.LoadData(content, contentType, out result, Cookies, false);
				if (result != null && result.ResultType != ResultType.Success) {
					Log.Error("Возникла ошибка при получении контента.");
					return result;
				}

				// Same base64 of UTF-8 decoding as in MultipleSignXml. This runs after the content
				// load, so a bad content source is reported before a bad reference string.
				references = string.IsNullOrWhiteSpace(references) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(references));
				targetNode = string.IsNullOrWhiteSpace(targetNode) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(targetNode));

				var model = CreateSignXmlModel();
				model.Content = content;
				model.ContentType = contentType;
				model.ContentDescription = contentDescription;
				model.ContentTitle = contentTitle;
				model.SaveOnDisk = saveOnDisk;
				model.Overwrite = overwrite;
				model.References = references;
				model.TargetNode = targetNode;
				model.IdSignature = idSignNode;
				model.Prefix = prefixSignNode;
				model.DisabledAddCertInfo = disabledAddCertInfo;
				model.SystemId = SystemId;
				model.OnlyGost = VerifyOnlyGost;
				model.SmevSign = smevSign;
				model.EnabledIcon = EnabledIcon;
				model.PowerOfAttorneyId = mchdUid;
				model.PowerOfAttorneyDocType = mchdDocType;
				model.AttorneyValidator = _attorneyValidator;

				model.SetContentData(bContent);

				//Отображение окна
				if (showWindowBefore) {
					using (var form = new CryptoFormEx(model)) {
						if (form.ShowDialog() != DialogResult.OK) {
							var msg = "Пользователь отказался от выполнения операции \"Cоздание ЭП в формате XMLDsig\"";
							Log.Warn(msg);
							return new SelreRaResult(ResultType.Warn, msg, string.Empty);
						}
					}
				}

				return model.Execute();
			}
			catch (Exception ex) {
				Log.Error("Ошибка при создании ЭП в формате XMLDsig", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при создании ЭП в формате XMLDsig", ex.Message);
			}
		}

		/// <summary>
		/// Проверка ЭП в формате XmlDSig.
		/// </summary>
		/// <param name="content">Контент для проверки: путь к файлу или массив байт, кодированные с помощью BASE64 в зависимости от contentType</param>
		/// <param name="contentType">Способ передачи файла:
		/// 0 - массив байт, закодированный в BASE64, 
		/// 1 - путь к файлу, 
		/// 2 - URL ссылкой
		/// </param>
		/// <param name="resultFormat">
		/// Формат выводимого результата: 1 - полный, 2 - краткий.</param>
		/// <param name="showWindowAfter">Отображать ли результат проверки в окне</param>
		/// <param name="contentTitle">Заголовок контента. Выводится в группу 'Проверка'</param>
		/// <param name="contentDescription">Описание контента. Выводится в группу 'Проверка'</param>
		/// <param name="saveProtocol">Сохранить протокол проверки</param>
		///<param name="mchdUid">Uid машиночитаемой доверенности.</param>
		///<param name="mchdDocType">DocType находящийся в атрибуте fns_doc_id.</param>
		public SelreRaResult VerifyXml(string content, int contentType, int resultFormat, bool showWindowAfter, string contentTitle, string contentDescription, bool saveProtocol, string mchdUid, string mchdDocType) {
			try {
				Log.Info("Выполняется проверка ЭП формата XMLDSig");
				if (Log.IsDebugEnabled) {
					var sb = new StringBuilder();
					sb.AppendLine("Параметры проверки ЭП формата XMLDSig")
						.Append("sourceContent : ").AppendLine(content)
						.Append("contentType : ").AppendLine(contentType.ToString())
						.Append("resultFormat : ").AppendLine(resultFormat.ToString())
						.Append("contentTitle : ").AppendLine(contentTitle)
						.Append("contentDescription : ").AppendLine(contentDescription)
						.Append("mchdUid : ").AppendLine(mchdUid)
						.Append("mchdDocType : ").AppendLine(mchdDocType);
					Log.Debug(sb.ToString());
				}

				var verifyModel = CreateVerifyXmlModel();
				verifyModel.ResultFormat = resultFormat;
				verifyModel.SaveProtocol = saveProtocol;
				verifyModel.OnlyGost = VerifyOnlyGost;
				verifyModel.EnabledIcon = EnabledIcon;
				verifyModel.SystemId = SystemId;
				verifyModel.Content = content;
				verifyModel.ContentType = contentType;
				verifyModel.ContentTitle = contentTitle;
				verifyModel.ContentDescription = contentDescription;
				verifyModel.PowerOfAttorneyId = mchdUid;
				verifyModel.PowerOfAttorneyDocType = mchdDocType;
				verifyModel.AttorneyValidator = _attorneyValidator;

				byte[] bContent = ContentManager.LoadData(content, contentType, out var res, Cookies, false);
				if (res != null && res.ResultType != ResultType.Success) {
					Log.Error("Возникла ошибка при получении контента.");
					return res;
				}

				verifyModel.SetContentData(bContent);

				//Проверка и демонстрация результата
				res = verifyModel.Verify();
				// Unlike Verify, the window here is shown whatever the verification outcome.
				if (showWindowAfter) {
					var th = new Thread(() => { CryptoBase.DelegateShowVerify(verifyModel, CryptoApiHelper.VisualDelegate); }) { IsBackground = true };
					th.SetApartmentState(ApartmentState.STA);
					th.Start();
				}

				return res;
			}
			catch (Exception ex) {
				Log.Error("Ошибка при выполнении проверки ЭП формата XMLDSig", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при выполнении проверки ЭП формата XMLDSig", ex.Message);
			}
		}

		/// <summary>
		/// Проверка: есть ли открепленная ЭП в файле ЭП
		/// </summary>
		/// <param name="signature">Файл ЭП</param>
		public SelreRaResult IsAttachedSignature(string signature) {
			try {
				// signature is a file path read straight from disk. Base64 text and URLs are not
				// accepted here.
				var sSign = File.ReadAllBytes(signature);

				try {
					// The file may hold base64 text or raw binary. If decoding as text fails, the
					// bytes read from disk are parsed as they are.
					sSign = X509Utils.CryptStringToBinary(Encoding.UTF8.GetString(sSign));
				}
				catch (Exception) {
					Log.Debug("ЭП не закодирована в base64");
				}

				var sig = new CmsSignedData(sSign);
				// A signature is reported as attached when the CMS structure carries encapsulated
				// content. The data is "True" or "False", and a file that does not parse gives an
				// Error result.
				var attached = sig.SignedContent != null;
				return new SelreRaResult(ResultType.Success, "Проверка типа ЭП выполнена", attached.ToString());
			}
			catch (Exception ex) {
				Log.Error("Ошибка декодирования ЭП", ex);
				return new SelreRaResult(ResultType.Error, "Ошибка при определении типа ЭП: " + ex.Message, ex.Message);
			}
		}

		/// <summary>
		/// Hook run before encryption. Returning null lets the operation proceed, and a non-null
		/// result is returned to the caller unchanged before anything is loaded.
		/// </summary>
		protected virtual SelreRaResult CheckBeforeEncrypt() {
			return null;
		}

		/// <summary>
		/// Returns null to allow signing, or an Error result naming the power of attorney and
		/// document type. The current certificate's subject is what the validator matches against.
		/// </summary>
		protected SelreRaResult CheckAttorneyBeforeSign(string mchdId, string mchdDocType) {
			// The power of attorney check only runs when both the id and the document type are
			// given. If either is null or empty, signing proceeds without it.
			if (string.IsNullOrEmpty(mchdId) || string.IsNullOrEmpty(mchdDocType)) {
				return null;
			}
			var x509Certificate = GetCurrentCertificate();
			// Format(true) puts each name component on its own line, so splitting on '\n' gives
			// one entry per component for the validator.
			var certSubjectName = x509Certificate.SubjectName.Format(true).Split('\n');

			// Validity is checked at the current UTC time, not at any time taken from the
			// document.
			var status = _attorneyValidator.ValidateAttorney(mchdId, mchdDocType, certSubjectName, DateTime.UtcNow, out var messages);
			// Only an Invalid status blocks signing. Every other status returned by the validator
			// lets signing continue.
			if (status == AttorneyValidationResult.Invalid)
			{
				string warnings = "";
				if (messages != null && messages.Any())
				{
					// Each validator message becomes one line of "code comment recommendation",
					// joined with the platform newline.
					var messageList = messages.Select(protocol => protocol.ErrorCode + " " + protocol.Comment + " " + protocol.Recommendation);
					warnings = string.Join(Environment.NewLine, messageList);
				}
				return new SelreRaResult(ResultType.Error, $"Машиночитаемая доверенность '{mchdId}' не разрешает подписывать документ с типом '{mchdDocType}'. {warnings}", "");
			}
			return null;

		}

		/// <summary>
		/// Hook run before signing, with the same contract: null lets signing go ahead, and
		/// anything else is returned unchanged.
		/// </summary>
		protected virtual SelreRaResult CheckBeforeSign() {
			return null;
		}

		/// <summary>
		/// Maps the caller's nullable format to SignCadesFormat. A null input gives the format
		/// fixed in the constructor, and a defined value is cast as is.
		/// </summary>
		protected SignCadesFormat ParseSignFormat(int? signFormat) {
			SignCadesFormat format;
			if (signFormat != null) {
				// An undefined value throws instead of falling back. For example, signFormat = 99
				// raises ArgumentException, which each public entry point catches and turns into
				// an Error result. Only null selects the default from settings.
				if (!Enum.IsDefined(typeof(SignCadesFormat), signFormat)) {
					throw new ArgumentException("Не удалось определить формат ЭП", "signFormat");
				}

				format = (SignCadesFormat)signFormat.Value;
			}
			else {
				format = _defaultSignFormat;
			}

			return format;
		}
	}
}
