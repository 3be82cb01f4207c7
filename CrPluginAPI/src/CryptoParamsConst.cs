namespace CrPluginAPI
{
    /// <summary>
    /// Константы, ключи параметров для криптографических операции
    /// </summary>
    public static class CryptoParamsConst
    {
        /// <summary>
        /// идентификатор сессии
        /// </summary>
        public const string SessionId = "sessionId";

        /// <summary>
        /// идентификатор системы
        /// </summary>
        public const string Systemid = "systemId";

        /// <summary>
        /// параметр использовать ли сертификат по умолчанию
        /// </summary>
        public const string UseDefault = "useDefault";

        /// <summary>
        /// параметр проверять ли сертификат на отзыв
        /// </summary>
        public const string RevocationFlag = "revocationFlag";

        /// <summary>
        /// параметр режима проверки CRL сертификата
        /// </summary>
        public const string RevocationMode = "revocationMode";

        /// <summary>
        /// параметр проверять ли сертификат на срок действия
        /// </summary>
        public const string VerificationFlag = "verificationFlag";

        /// <summary>
        /// параметр режим проверки квалифицированных сертификатов (0 - нет проверки, 1 - полностью, 2 - частично)
        /// </summary>
        public const string CheckQualifiedMode = "checkQualifiedMode";

        /// <summary>
        /// параметр нужно ли создавать новую сессию даже в том случае, если сессия существует
        /// </summary>
        public const string ForceInit = "forceInit";

        /// <summary>
        /// параметр создавать ли вечную сессию (true/false)
        /// </summary>
        public const string Immortal = "immortal";

        /// <summary>
        /// параметр сертификат пользователя по умолчанию
        /// </summary>
        public const string DefaultCertificate = "defaultCertificate";

        /// <summary>
        /// параметр контент
        /// </summary>
        public const string Content = "content";

        /// <summary>
        /// параметр тип контента (0 - file; 1 - base64)
        /// </summary>
        public const string ContentType = "contentType";

        /// <summary>
        /// параметр файл со строкой
        /// </summary>
        public const string Signature = "signature";

        /// <summary>
        /// параметр тип ЭП контента (0 - file; 1 - base64)
        /// </summary> 
        public const string SignatureType = "signatureType";

        /// <summary>
        /// параметр сохранять на диск (1 - true; 0 - false)
        /// </summary>
        public const string SaveOnDisk = "saveOnDisk";

        /// <summary>
        /// параметр искать файл подписи (1 - true; 0 - false)
        /// </summary>
        public const string SearchFile = "searchFile";

        /// <summary>
        /// параметр сумманая ли (true/false)
        /// </summary>
        public const string Attached = "attached";

        /// <summary>
        /// параметр показывать панель ввода пароля до передачи данных на подписание (true/false)
        /// </summary>
        public const string ShowWindowBefore = "showWindowBefore";

        /// <summary>
        /// параметр показывать панель ввода пароля после передачи данных на подписание (true/false)
        /// </summary>
        public const string ShowWindowAfter = "showWindowAfter";

        /// <summary>
        /// параметр отображаемое имя контента
        /// </summary>
        public const string ContentTitle = "contentTitle";

        /// <summary>
        /// параметр описание контента
        /// </summary>
        public const string ContentDescrption = "contentDescrption";

        /// <summary>
        /// параметр расширение файла подписи
        /// </summary>
        public const string ContentExtension = "contentExtension";

        /// <summary>
        /// параметр показывать подсказку (true/false)
        /// </summary>
        public const string ShowTip = "showTip";

        /// <summary>
        /// параметр JSON строка-массив объектов передаваемых для подписи (в случае множественного подписания)
        /// </summary>
        public const string Contents = "contents";

        /// <summary>
        /// параметр расширения файлов для подписания
        /// </summary>
        public const string SignExtensions = "signExtensions";

        /// <summary>
        /// параметр флаг подписания (подписать и далее, подписать и завершить и т.п.)
        /// </summary>
        public const string SignFlag = "signFlag";

        /// <summary>
        /// параметр тип возвращаемого результата (0 - JSON, 1 - XML)
        /// </summary>
        public const string ResultFormat = "resultFormat";

        /// <summary>
        /// параметр необходимость сохранения ЭП (1 - сохранить, 0 - не сохранять)
        /// </summary>
        public const string SaveProtocol = "saveProtocol";

        /// <summary>
        /// параметр необходимость загрузки контента (1 - загружать, 0 - не загружать)
        /// </summary>
        public const string LoadContent = "loadContent";

        /// <summary>
        /// параметр сертфикаты
        /// </summary>
        public const string Certificates = "certificates";

        /// <summary>
        /// параметр проверять сертификаты с построением цепочки
        /// </summary>
        public const string Chain = "chain";

        /// <summary>
        /// параметр выводить полную информацию о владельце и издателе сертификата
        /// </summary>
        public const string FullInfo = "fullInfo";

        /// <summary>
        /// параметр показывать окно для инициализации CryptoWebClient 
        /// </summary>
        public const string ShowWindow = "showWindow";
        
        /// <summary>
        /// параметр перезаписывать ли выходной файл во время подписи если такой существует
        /// </summary>
        public const string Overwrite = "overwrite";
        
        /// <summary>
        /// параметр алгоритм вычисления хэша
        /// </summary>
        public const string HashAlgorithm = "hashAlgorithm";
        
        /// <summary>
        /// параметр значение хэша
        /// </summary>
        public const string HashValue = "hashValue";
    }
}
