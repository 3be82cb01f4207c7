using System.Collections.Generic;
using CrPluginAPI;
using SyncPlugin.Enums;
using SyncPlugin.Structs;
using System.Xml;
using Novell.Directory.Ldap;

namespace SyncPlugin.Abstract
{
    /// <summary>
    /// содержит основные функции по работе с LDAP сервером
    /// </summary>
    public interface ILdapInteraction
    {
        /// <summary>
        /// обновить подключение к LDAP серверу если оно было разорвано
        /// </summary>
        void UpdateLdapConnection();

        /// <summary>
        /// синхронизация для LDAP и для коллектора по изменению статуса
        /// </summary>
        bool? SyncLdapRequest();

        /// <summary>
        /// проверить можно проверить есть ли обновления клиента
        /// </summary>
        string GetLastAppVersion();

        /// <summary>
        /// синхронизация плагинов
        /// </summary>
        List<LdapPlugin> PluginSync();

        /// <summary>
        /// синхронизация настроек
        /// </summary>
        object SettingsSync();
        
        /// <summary>
        /// отправить на сервера информацию с аллиасами
        /// </summary>
        bool SendSettings(Dictionary<string ,string> allSettingsDictionary);
        /// <summary>
        /// launchMethod is passed straight through to ITaskExecutor.ExecuteTask with the same
        /// signature.
        /// </summary>
        TaskResult TaskExecute(bool launchMethod);

        ITaskExecutor GetTaskExecuter();
        /// <summary>
        /// Plugin binaries and signatures come back as sbyte[], the byte type the Novell LDAP
        /// library uses. They must be converted before use with byte-based APIs.
        /// </summary>
        sbyte[] GetPluginBinary(string pluginName);
        sbyte[] GetSignature(string pluginName);
        bool SendComputerInfo(ComputerData computerData);
        bool SendUserInfo();
        XmlDocument GetSettings();
        string GetUserDn();
        string GetUserCmp();

        bool CheckUser(string uid);
        bool HasConnection();
        bool CheckConnect();
        /// <summary>
        /// This overload also checks a user's uid and checksum, matching RegisterAndActivate.
        /// </summary>
        bool CheckConnect(string uid, string checkSum);

        /// <summary>
        /// CRLs come back as raw byte arrays, while certificates come back as attribute
        /// dictionaries.
        /// </summary>
        List<byte[]> FindCrl(string baseStr, string searchParam);
        List<Dictionary<string, string>> FindCert(string baseStr, string searchParam);
        bool ExcludeUserFromTask(string taskDn);
        /// <summary>
        /// Returns the raw LDAP search results, so enumerating them may still read from the server.
        /// </summary>
        LdapSearchResults FindUserTasks();

        LdapEntry GetCertByDn(string certDn);

        /// <summary>
        /// The installer and its signature are returned together through out parameters so that the
        /// signature can be checked before the installer is used.
        /// </summary>
        void LoadInstaller(string installerVersion, out sbyte[] installer, out sbyte[] signature);
    }
}
