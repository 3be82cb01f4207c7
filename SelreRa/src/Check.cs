namespace SelreRa
{
	/// <summary>
	///     Условие проверки (содержит одно условие проверки, указанное в конфигурационном файле)
	/// </summary>
	internal class Check
	{
		#region Приватные поля

		/// <summary>
		///     Категория проверки
		/// </summary>
		private readonly CheckCategory _category;

		/// <summary>
		///     Описание проверки
		/// </summary>
		private readonly string _description;

		/// <summary>
		///     Тип ошибки проверки, в случае завершения проверки с ошибкой
		/// </summary>
		private readonly ErrorType _errorType;

		/// <summary>
		///     Если параметр проверки - целочисленное значение, то оно будет храниться в данной переменной
		/// </summary>
		private readonly int _intValue;

		/// <summary>
		///     Вид проверки
		/// </summary>
		private readonly CheckKind _kind;

		/// <summary>
		///     Юридический статус владельца сертификата, для которого выполняется проверка
		/// </summary>
		private readonly LegalStatus _legalStatus;

		/// <summary>
		///     Что содержит проверяемый сертификат: информацию об издателе (issuer), либо информацию о его владельце (subject),
		///     или то и другое одновременно (any)
		/// </summary>
		private readonly ObjectType _objectType;

		/// <summary>
		///     Если параметр проверки - строковая переменная (например, регулярное выражение), то оно будет храниться в данной
		///     переменной
		/// </summary>
		private readonly string _stringValue;

		#endregion Приватные поля

		#region Конструкторы

		/// <summary>
		///     Конструктор условия проверки
		/// </summary>
		/// <param name="category">Категория проверки</param>
		/// <param name="errorType">Тип ошибки</param>
		/// <param name="kind">Вид проверки</param>
		/// <param name="legalStatus">Юридический статус владельца сертификата</param>
		/// <param name="objectType">Определяет, какого объекта должен касаться данный тест</param>
		/// <param name="stringValue">Параметр проверки - строковый</param>
		/// <param name="description">Описание проверки</param>
		internal Check(CheckCategory category, ErrorType errorType, CheckKind kind, LegalStatus legalStatus,
			ObjectType objectType, string stringValue, string description)
		{
			// All fields are set once here; the object does not change after construction.
			_category = category;
			_errorType = errorType;
			_kind = kind;
			_legalStatus = legalStatus;
			_objectType = objectType;
			_stringValue = stringValue;

			// A length rule must carry a whole number in Value, e.g. "64" gives 64. An empty or
			// non-numeric Value makes int.Parse throw, and the whole configuration load fails. For
			// other kinds the number stays 0.
			if (kind == CheckKind.FieldLength) _intValue = int.Parse(stringValue);

			_description = description;
		}

		#endregion Конструкторы

		/// <summary>
		///     Функция получения категории проверки
		/// </summary>
		/// <returns>Возвращает категорию проверки</returns>
		internal CheckCategory GetCategory()
		{
			return _category;
		}

		/// <summary>
		///     Получение типа ошибки, в случае завершения проверки с ошибкой
		/// </summary>
		/// <returns>Возвращает тип ошибки</returns>
		internal ErrorType GetErrorType()
		{
			return _errorType;
		}

		/// <summary>
		///     Возвращает параметр проверки - целочисленное значение
		/// </summary>
		/// <returns>Целочисленное значение</returns>
		internal int GetIntValue()
		{
			// Meaningful only for length rules; every other kind returns 0.
			return _intValue;
		}

		/// <summary>
		///     Получение типа проверки
		/// </summary>
		/// <returns>Возвращает тип проверки</returns>
		internal CheckKind GetKind()
		{
			return _kind;
		}

		/// <summary>
		///     Получение юридического статуса владельца, для сертификатов которого, выполняется проверка
		/// </summary>
		/// <returns>Возвращает юридический статус владельца сертификата</returns>
		internal LegalStatus GetLegalStatus()
		{
			return _legalStatus;
		}

		/// <summary>
		///     Получение типа объекта в сертификате в котором должно быть найдено поле
		/// </summary>
		/// <returns>Возвращает тип объекта</returns>
		internal ObjectType GetObjectType()
		{
			return _objectType;
		}

		/// <summary>
		///     Возвращает параметр проверки - строковое значение
		/// </summary>
		/// <returns>Строковое значение</returns>
		internal string GetStringValue()
		{
			return _stringValue;
		}

		/// <summary>
		///     Получение описания проверки
		/// </summary>
		/// <returns>Возвращает описание проверки</returns>
		internal string GetDescription()
		{
			return _description;
		}

		/// <summary>
		/// Used when the loaded rules are logged; prints the Russian labels rather than enum names,
		/// and 0 as the number for non-length rules.
		/// </summary>
		public override string ToString()
		{
			return
				$"Условие : категория проверки - {CheckCategoryToString(_category)}; тип ошибки - {ErrorTypeToString(_errorType)}; вид проверки - {CheckKindToString(_kind)}; форма юр.лица - {LegalStatusToString(_legalStatus)}; тип объекта - {ObjectTypeToString(_objectType)}; строковое значение - {_stringValue}; числовое значение - {_intValue}; описание - {_description}";
		}

		/// <summary>
		/// Unlike ToString, prints the raw enum member names.
		/// </summary>
		public string ToShortString()
		{
			return
				$"Проверка : {_category}, {_errorType}, {_kind}, {_legalStatus}, {_objectType}, {_stringValue}, {_intValue}, {_description}";
		}

		#region Функции (статические) перевода строк в коды проверки

		/// <summary>
		///     Перевод строкового параметра в значение типа проверки (статическая функция)
		/// </summary>
		/// <param name="sKind">Строка вида проверки</param>
		/// <returns>Возвращает значение вида проверки в виде перечисления CheckKind</returns>
		internal static CheckKind CheckKindFromString(string sKind)
		{
			// Matching ignores case but not surrounding spaces, so " Length " maps to
			// UnknownCheckKind. The loader passes an empty string for a missing Kind, which also
			// gives UnknownCheckKind.
			if (sKind.ToLower().Equals("required"))
				return CheckKind.FieldRequired;

			if (sKind.ToLower().Equals("length"))
				return CheckKind.FieldLength;

			if (sKind.ToLower().Equals("format"))
				return CheckKind.FieldFormat;

			return CheckKind.UnknownCheckKind;
		}

		/// <summary>
		///     Перевод строкового представления категории проверки в значение перечисления CheckCategory
		/// </summary>
		/// <param name="sCategory">Строечное представление категории проверки</param>
		/// <returns>Возвращает категорию проверки</returns>
		internal static CheckCategory CheckCategoryFromString(string sCategory)
		{
			// Codes are single letters compared without regard to case; any other text, including
			// an empty one, gives UnknownCheckCategory.
			if (sCategory.ToLower().Equals("f"))
				return CheckCategory.Fsb;

			if (sCategory.ToLower().Equals("m"))
				return CheckCategory.Mincom;

			return CheckCategory.UnknownCheckCategory;
		}

		/// <summary>
		///     Перевод строкового представления юридического статуса в значение перечисления LegalStatus
		/// </summary>
		/// <param name="sLegalStatus">Строковое представление юридического статуса</param>
		/// <returns>Возвращает юридический статус владельца сертификата</returns>
		internal static LegalStatus LegalStatusFromString(string sLegalStatus)
		{
			// Anything other than legal or individual, including a missing value, makes the rule
			// apply to both, not to an unknown status.
			if (sLegalStatus.ToLower().Equals("legal"))
				return LegalStatus.Legal;

			if (sLegalStatus.ToLower().Equals("individual"))
				return LegalStatus.Individual;

			return LegalStatus.AnyLegalStatus;
		}

		/// <summary>
		///     Перевод строкового представления типа ошибки в значение перечисления ErrorType
		/// </summary>
		/// <param name="sErrorType">Строковое представление типа ошибки</param>
		/// <returns>Возвращает тип ошибки в случае завершения проверки с ошибкой</returns>
		internal static ErrorType ErrorTypeFromString(string sErrorType)
		{
			// Only warning lowers the severity; a missing or misspelled value makes the rule an
			// Error.
			if (sErrorType.ToLower().Equals("warning"))
				return ErrorType.Warning;

			return ErrorType.Error;
		}

		/// <summary>
		///     Перевод строкового представления типа объекта в значение перечисления ObjectType
		/// </summary>
		/// <param name="sObjectType">Строковое представление типа объекта</param>
		/// <returns>Возвращает объект в котором должно быть найдено поле</returns>
		internal static ObjectType ObjectTypeFromString(string sObjectType)
		{
			// The default is AnyObjectType, so a rule without ObjectType applies to issuer and
			// subject alike.
			if (sObjectType.ToLower().Equals("issuer"))
				return ObjectType.Issuer;

			if (sObjectType.ToLower().Equals("subject"))
				return ObjectType.Subject;

			return ObjectType.AnyObjectType;
		}

		#endregion Функции (статические) перевода строк в коды проверки

		#region Функции (статические) перевода кодов проверки в строки

		/// <summary>
		///     Перевод типа проверки в строковое представление (статическая функция)
		/// </summary>
		/// <param name="kind">Значение типа проверки</param>
		/// <returns>Возвращает строковое представление типа проверки</returns>
		internal static string CheckKindToString(CheckKind kind)
		{
			// The default branch covers integers cast to CheckKind outside its named members.
			switch (kind)
			{
				case CheckKind.UnknownCheckKind:
					return "неизвестно";

				case CheckKind.FieldRequired:
					return "наличие поля";

				case CheckKind.FieldLength:
					return "длина поля";

				case CheckKind.FieldFormat:
					return "формат поля";

				default:
					return "неизвестно";
			}
		}

		/// <summary>
		///     Перевод категории проверки в строковое представление (статическая функция)
		/// </summary>
		/// <param name="category">Категория проверки</param>
		/// <returns>Возвращает строковое представление категории проверки</returns>
		internal static string CheckCategoryToString(CheckCategory category)
		{
			// The m label repeats the f label and adds one more item.
			switch (category)
			{
				case CheckCategory.UnknownCheckCategory:
					return "неизвестно";

				case CheckCategory.Fsb:
					return "ФЗ + ФСБ";

				case CheckCategory.Mincom:
					return "ФЗ + ФСБ + Минкомсвязь";

				default:
					return "неизвестно";
			}
		}

		/// <summary>
		///     Перевод юридического статуса владельца сертификата в строковое представление (статическая функция)
		/// </summary>
		/// <param name="legalStatus">Статус юридического лица</param>
		/// <returns>Возвращает строковое представление статуса юридического лица владельца сертификата, для которого выполняется проверка</returns>
		internal static string LegalStatusToString(LegalStatus legalStatus)
		{
			// There is no unknown member here; the loader's default AnyLegalStatus prints as both
			// kinds of holder.
			switch (legalStatus)
			{
				case LegalStatus.Legal:
					return "для юридических лиц";

				case LegalStatus.Individual:
					return "для физических лиц";

				case LegalStatus.AnyLegalStatus:
					return "для юридических и физических лиц";

				default:
					return "неизвестно";
			}
		}

		/// <summary>
		///     Перевод типа ошибки в случае завершения проверки с ошибкой, в строковое представление (статическая функция)
		/// </summary>
		/// <param name="errorType">Тип ошибки</param>
		/// <returns>Возвращает строковое представление типа ошибки при завершении проверки с ошибкой</returns>
		internal static string ErrorTypeToString(ErrorType errorType)
		{
			switch (errorType)
			{
				case ErrorType.Warning:
					// Severity labels are returned in upper case, unlike the other labels.
					return "предупреждение".ToUpper();

				case ErrorType.Error:
					return "ошибка".ToUpper();

				default:
					return "неизвестно";
			}
		}

		/// <summary>
		///     Перевод типа объекта, в котором должно быть найдено поле, в строковое представление (статическая функция)
		/// </summary>
		/// <param name="objectType">Тип объекта</param>
		/// <returns>Возвращает строковое представление типа объекта в котором должно быть найдено поле</returns>
		internal static string ObjectTypeToString(ObjectType objectType)
		{
			switch (objectType)
			{
				case ObjectType.Issuer:
					return "издатель";

				case ObjectType.Subject:
					return "владелец";

				case ObjectType.AnyObjectType:
					return "издатель и владелец";

				default:
					return "неизвестно";
			}
		}

		#endregion Функции (статические) перевода кодов проверки в строки
	}
}
