namespace SyncPlugin.Implimentation
{
    /// <summary>
    /// представляет константы справочника LDAP
    /// </summary>
    public class LdapConst
    {
        /// <summary>
        /// Composed from CryptoplusStore, so both change together.
        /// </summary>
        public const string Base = "dc=users and computers," + LdapConst.CryptoplusStore;
        /// <summary>
        /// Префикс плагина
        /// </summary>
        public const string CnPlg = "cn=" + LdapConst.Plg;

        /// <summary>
        /// CnPlg is built from this prefix, so renaming it changes every plugin cn lookup.
        /// </summary>
        public const string Plg = "plg_";

        public const string Cn = "cn";

        public const string Version = "version";

        public const string EntryDn = "entryDN";

        public const string Archive = "archive";

        public const string Memberof = "memberOf";

        public const string Signature = "signature";

        /// <summary>
        /// Full DNs here repeat the dc=cryptoplusstore suffix literally rather than using
        /// CryptoplusStore.
        /// </summary>
        public const string CrypoServerDn = "cn=plg_CryptoServer,dc=plugins,dc=cryptoplusstore";

        public const string UsersAndComputers = "dc=computers,dc=users and computers,dc=cryptoplusstore";

        public const string DisplayName = "displayName";

        public const string GivenName = "givenName";

        public const string Company = "company";

        public const string Department = "department";

        public const string Description = "description";

        public const string Location = "l";

        public const string PostalCode = "postalCode";

        public const string State = "st";

        public const string Title = "title";

        public const string Surname = "sn";

        public const string SyncEnabled = "syncEnabled";

        public const string Member = "member";

        public const string Priority = "priority";

        /// <summary>
        /// Сообщение пользователю
        /// </summary>
        public const string Message = "message";

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public const string MsgType = "msgType";

        /// <summary>
        /// Идентификация задания - дата и время окончания выполнения
        /// </summary>
        public const string NotAfter = "notAfter";

        /// <summary>
        /// Идентификация задания - дата и время начала выполнения
        /// </summary>
        public const string NotBefore = "notBefore";

        public const string ObjectClass = "objectClass";

        /// <summary>
        /// Путь для сохранения данных
        /// </summary>
        public const string Path = "uploadPath";

        /// <summary>
        /// Часть полного DN корневого каталога плагинов
        /// </summary>
        public const string PluginsStore = "dc=plugins,dc=cryptoplusstore";

        /// <summary>
        /// Часть полного DN каталога приложений
        /// </summary>
        public const string AppsStore = "dc=apps,dc=cryptoplusstore";

        /// <summary>
        /// Ссылка для скачивания файла(сертификата, списка отзыва и т.д.)
        /// </summary>
        public const string Url = "url";

        /// <summary>
        /// Логическое хранилище
        /// </summary>
        public const string LogicalStore = "logicalStore";

        /// <summary>
        /// Тип хранилища
        /// </summary>
        public const string StoreType = "storeType";

        public const string RefDn = "refDN";

        public const string SetAsDefault = "setAsDefault";

        public const string CrpSettings = "crpSettings";

        public const string CrpUser = "crpUser";

        public const string CrpPlugin = "crpPlugin";

        public const string Uid = "uid";

        public const string Cid = "cid";

        /// <summary>
        /// Capitalised unlike the other attribute names; kept as is because lookups compare against
        /// this exact string.
        /// </summary>
        public const string Enabled = "Enabled";

        public const string CryptoplusStore = "dc=cryptoplusstore";

        public const string O = "o";

        /// <summary>
        /// StoreManager reads certificate results through the literal keys "certBody" and
        /// "signature", not these constants.
        /// </summary>
        public const string CertBody = "certBody";

    }
}
