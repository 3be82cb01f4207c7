using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace SelreRa
{
	/// <summary>
	///     Класс работы с конфигурационным файлом проверки КЭП
	/// </summary>
	internal class QualifiedConfig
	{
		/// <summary>
		///     Загрузка конфигурации проверки КЭП из файла
		/// </summary>
		/// <param name="path">Путь к файлу конфигурации</param>
		/// <returns>Возвращает true при успешной загрузке, иначе - false</returns>
		internal bool Load(string path)
		{
			Log.WarnFormat("Загрузка конфигурации проверки КЭП из файла '{0}'", path);

			var xmlFile = new XmlFile();

			// _path is static and is set before the checks below, so it keeps the value returned
			// for this path even when the load then throws.
			_path = xmlFile.LoadFile(path); // Загрузка файла конфигурации

			// An empty path or a file without an XML root ends the load with an exception, so Load
			// either returns true or throws and never returns false.
			if (string.IsNullOrWhiteSpace(path) ||
				(xmlFile.XmlDoc == null) ||
				(xmlFile.XmlDoc.Root == null))
			{
				var error = string.IsNullOrWhiteSpace(path) ? "Не удалось открыть файл" : "Не удалось считать структуру файла XML";

				throw new Exception($"Загрузка конфигурации проверки КЭП из файла '{path}' завершилась с ошибкой: {error}");
			}

			// Разбор (парсинг) XML - файла
			if ((xmlFile.XmlDoc != null) && (xmlFile.XmlDoc.Root != null)) // Если XML - документ успешно открыт/загружен
			{
				// The root must have a direct Version child; otherwise XPathSelectElement returns
				// null and reading Value throws.
				_version = xmlFile.XmlDoc.Root.XPathSelectElement("Version").Value;

				// A fresh dictionary replaces the rules from any earlier Load, so repeated loads
				// do not merge.
				_checks = new Dictionary<string, List<Check>>();

				// The double slash finds CheckField elements at any depth under the root.
				var checkFields = xmlFile.XmlDoc.Root.XPathSelectElements("//CheckField").ToList(); // Получаем список полей, в котором необходимо проверять сертификат

				Log.InfoFormat("Выполняется загрузка условий проверки имени. Найдено - {0} полей.", checkFields.Count);

				foreach (var xElement in checkFields) // Проходим по всем полям, при их наличии
				{
					// Every CheckField needs a Field child, or reading Value throws.
					var fieldName = xElement.XPathSelectElement("Field").Value; // Получаем значение поля (например, "legalCN");

					var checks = xElement.XPathSelectElements("CheckCollection/Check").ToList();

					// A field with no Check elements gets no dictionary key, so lookups for it
					// find nothing rather than an empty list.
					if (checks.Count == 0)
					{
						Log.InfoFormat("Массив проверок поля {0} пуст", fieldName);
						continue;
					}

					// If the same field name occurs twice, only the first non-empty set of checks
					// is kept.
					var checkCollection = new List<Check>(); // Набор условий для данного поля

					foreach (var xCheck in checks) // Проходим по всем найденным проверкам
					{
						var xCategory = xCheck.XPathSelectElement("Category");
						// A missing child element is passed on as an empty string, which each
						// converter maps to its default.
						var category = Check.CheckCategoryFromString(xCategory != null ? xCategory.Value : "");

						var xErrorType = xCheck.XPathSelectElement("ErrorType");
						ErrorType errorType = Check.ErrorTypeFromString(xErrorType != null ? xErrorType.Value : "");

						var xKind = xCheck.XPathSelectElement("Kind");
						CheckKind checkKind = Check.CheckKindFromString(xKind != null ? xKind.Value : "");

						var xLegalStatus = xCheck.XPathSelectElement("LegalStatus");
						LegalStatus legalStatus = Check.LegalStatusFromString(xLegalStatus != null ? xLegalStatus.Value : "");

						var xObjectType = xCheck.XPathSelectElement("ObjectType");
						ObjectType objectType = Check.ObjectTypeFromString(xObjectType != null ? xObjectType.Value : "");

						var xValue = xCheck.XPathSelectElement("Value");
						string value = xValue != null ? xValue.Value : "";

						var xDescription = xCheck.XPathSelectElement("Description");
						string description = xDescription != null ? xDescription.Value : string.Empty;

						var check = new Check(category, errorType, checkKind, legalStatus, objectType, value, description); // Инициализируем условие проверки (проверка на вхождение или длина строки)

						checkCollection.Add(check); // Добавляем очередное условие в массив проверок
					}

					// Добавляем условия проверки для данного типа поля
					if (!_checks.ContainsKey(fieldName))
						_checks.Add(fieldName, checkCollection);
				}

				// Загружаем список серийных номеров сертификатов, выданных тестовым аккаунтам, которые проверку проходить не должны
				var ignoredCertificates = xmlFile.XmlDoc.Root.XPathSelectElements("//IgnoredCertificates/Serial").ToList();

				Log.InfoFormat("Выполняется загрузка игнорируемых сертификатов. Найдено - {0} номеров", ignoredCertificates.Count);

				_ignoredCertificates = new List<string>();

				// Serials are stored lower-cased so IsIgnoredCertificate can match them regardless
				// of case; surrounding spaces are not trimmed.
				foreach (var xIgnoredCert in ignoredCertificates.Where(xIgnoredCert => xIgnoredCert != null))
					_ignoredCertificates.Add(xIgnoredCert.Value.ToLower());
			}

			Log.Info("------- Список загруженных проверок имени -------");

			foreach (var item in _checks)
			{
				if (!_checks.ContainsKey(item.Key))
				{
					Log.WarnFormat("Ключ {0} не найден!", item.Key);
					continue;
				}

				var conditions = _checks[item.Key]; // Массив условий проверки для данного типа поля

				Log.InfoFormat("\tПроверки поля {0} (количество проверок - {1})", item.Key, conditions.Count);

				foreach (var check in conditions)
				{
					Log.InfoFormat("\t\t{0}", check);
				}
			}

			Log.Info("------- Конец списка загруженных проверок имени -------");

			Log.Info("------- Список серийных номеров игнорируемых сертификатов -------");

			foreach (var serialNumber in _ignoredCertificates)
				Log.InfoFormat("\t\t{0}", serialNumber);

			Log.Info("------- Конец списка серийных номеров игнорируемых сертификатов -------");

			Log.WarnFormat("Загрузка конфигурации проверки КЭП из файла '{0}' успешно завершена", path);

			Log.WarnFormat("Версия конфигурации проверки КЭП #{0}", _version);

			return true;
		}

		/// <summary>
		///     Проверка на наличие сертификата в списке игнорируемых сертификатов - сертификаты, выпущенные для тестовых и других
		///     аккаунтов
		///     проверку которые не должны проходить
		/// </summary>
		/// <param name="serial">Серийный номер сертификата</param>
		/// <returns>Возвращает true - если сертификат игнорируемый, иначе false</returns>
		public bool IsIgnoredCertificate(string serial)
		{
			// Null, empty or whitespace serials are never treated as ignored.
			return !string.IsNullOrWhiteSpace(serial) && _ignoredCertificates.Contains(serial.ToLower());
		}

		/// <summary>
		///     Утгрузка конфигурации проверки КЭП
		/// </summary>
		/// <returns>Возвращает true</returns>
		internal bool Unload()
		{
			// Only the checks are cleared; the ignored serials, version and path stay as loaded.
			_checks.Clear();
			return true;
		}

		/// <summary>
		///     Получает набор условий всех проверок
		/// </summary>
		/// <returns>Возвращает набор проверок в виде словаря</returns>
		internal Dictionary<string, List<Check>> GetChecks()
		{
			return _checks;
		}

		/// <summary>
		///     Получаем версию конфигурации
		/// </summary>
		internal static string GetVersion()
		{
			// Version and path are static, so they reflect the last Load done by any instance.
			return _version;
		}

		internal static string GetPath()
		{
			return _path;
		}

		#region Стат. поля

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CryptoLogger));

		/// <summary>
		///     Версия конфигурационного файла
		/// </summary>
		private static string _version;

		/// <summary>
		///     Путь к конфигурационному файлу
		/// </summary>
		private static string _path;

		#endregion Стат. поля

		#region Приватные поля

		// ключ - имя поля, значением - список условий проверки этого поля - например, есть ли в имении ИП, есть ли ОГРНИП и т.п.
		private Dictionary<string, List<Check>> _checks = new Dictionary<string, List<Check>>();

		/// <summary>
		///     Список сертификатов, выданных тестовым аккаунтам, прохождение проверки для которых должно игнорироваться
		/// </summary>
		private List<string> _ignoredCertificates = new List<string>();

		#endregion Приватные поля
	}
}
