using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using System.Xml;
using CrPluginAPI;
using log4net;
using Newtonsoft.Json.Linq;
using Novell.Directory.Ldap;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using SyncPlugin.Properties;
using SyncPlugin.Structs;

namespace SyncPlugin.Implimentation
{
    public class LdapInteraction : ILdapInteraction, IDisposable
    {
        // Mono's Novell.Directory.Ldap races with its reader thread after a time-limited Bind (the next Disconnect
        // throws or kills that thread): there a bind waits without a limit
        private static readonly int LdapBindTimeLimit = Type.GetType("Mono.Runtime") == null ? 5000 : 0;

        private const string CrpContainer = "crpContainer";
        private const string CrpName = "crpName";
        private const string CrpComputer = "crpComputer";
        private const string GroupOfNames = "groupOfNames";
        private const string Description = "description";
        private const string CrlBody = "crlBody";
        private const string CertBody = "certBody";
        private const string UserCertificate = "userCertificate";

        /// <summary>
        /// These attributes describe a settings entry itself and are never exported as settings
        /// properties.
        /// </summary>
        private static readonly string[] NotSettings = { "cn", "syncEnabled", "objectClass" };
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        /// <summary>
        /// Static, so all instances share the last non-blank cid given to a constructor. A blank
        /// cid keeps the earlier value.
        /// </summary>
        public static string Cid;

        private readonly string[] _attrs;
        private readonly ActionDelegate _actionDelegate;
        private readonly SyncPlugin _syncPlugin;
        private string _dn;

        private LdapConnection _ldapConnection;
        private object _ldapLock = new object();
        /// <summary>
        /// Static and set only after a successful user lookup. Settings upload reads cn and uid
        /// from it.
        /// </summary>
        private static LdapEntry _userEntry;

        public LdapInteraction(string cid, ActionDelegate actionDelegate, SyncPlugin syncPlugin)
        {
            _actionDelegate = actionDelegate;
            _syncPlugin = syncPlugin;
            _attrs = new[] { "entryDN", "memberOf", "cn", "member", };

            if (!string.IsNullOrWhiteSpace(cid))
            {
                Cid = cid;
            }
            UpdateLdapConnection();
        }

        /// <summary>
        /// Обновление соединения с LDAP
        /// </summary>
        public void UpdateLdapConnection()
        {
            // A new connection is built and bound on its own, and only then swapped into
            // _ldapConnection under the lock. Other threads keep using the old connection until
            // the swap.
            var localLdapConnection = new LdapConnection();
            try
            {
                Log.Debug("**** Устанавливается соединение с LDAP ****");
                Log.Debug($"**** Параметры соединения ****");
                Log.Debug($"URL : {Settings.Default.syncUrl}, port: {Settings.Default.port}");
                Log.Debug("Connect...");
                try
                {
                    localLdapConnection.Connect(Settings.Default.syncUrl, (int)Settings.Default.port);
                    Log.Debug("Connected! Binding...");
                    // The anonymous bind is limited to LdapBindTimeLimit (5000 ms), so an
                    // unreachable server fails quickly here rather than hanging.
                    localLdapConnection.Bind(null, null, new LdapConstraints { TimeLimit = LdapBindTimeLimit });
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при установке соединения с LDAP", e);
                    // If the connect or the anonymous bind fails, the shared connection is also
                    // dropped and set to null. Every other method then sees null and reports "no
                    // connection" instead of using a stale session.
                    if (localLdapConnection.Connected) localLdapConnection.Disconnect();
                    lock (_ldapLock)
                    {
                        if (_ldapConnection != null && _ldapConnection.Connected) _ldapConnection.Disconnect();
                        _ldapConnection = null;
                    }
                    return;
                }
                // The configured uid is escaped so that characters such as * or ( are matched
                // literally and not read as filter syntax.
                var filter = $"uid={LdapInteraction.EscapeFilterValue(Settings.Default.uid)}";
                var searchResults = localLdapConnection.Search("dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);

                LdapEntry foundUser = null;
                while (searchResults.hasMore())
                {
                    var entry = searchResults.next();
                    var attr = entry.getAttribute("objectClass");
                    if (attr == null)
                        continue;

                    // Only an entry whose objectClass includes crpUser counts as the user. Other
                    // entries with the same uid are skipped, and the first match wins.
                    if (attr.StringValueArray.Any(s => s == "crpUser"))
                    {
                        foundUser = entry;
                        break;
                    }
                }

                if (foundUser == null)
                {
                    throw new Exception("Пользователь не найден");
                }

                _dn = foundUser.DN;
                _userEntry = foundUser;
                // The second bind is with the user's DN and stored password, and replaces the
                // anonymous identity on the same connection. If it fails, the catch below logs a
                // warning, and the connection is still installed.
                localLdapConnection.Bind(_dn, Settings.Default.checkSum);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Пользователь не был найден в централизованном хранилище, будет предоставлен анонимный доступ.", ex);
            }
            // This block is reached both after a successful user bind and after any failure in the
            // lookup. In the failure case the connection stays anonymous, and _dn keeps its
            // previous value.
            lock (_ldapLock)
            {
                if (_ldapConnection != null && _ldapConnection.Connected) _ldapConnection.Disconnect();
                _ldapConnection = localLdapConnection;
            }
            Log.Debug($"**** Установка соединения с LDAP завершена ****");
        }

        /// <summary>
        /// Отправка сообщения о синхронизации
        /// </summary>
        /// <returns></returns>
        public bool? SyncLdapRequest()
        {
            string syncEnableValue = null;
            try
            {
                var filter = $"uid={LdapInteraction.EscapeFilterValue(Settings.Default.uid)}";
                LdapSearchResults searchResults;
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        Log.Error("Соединение с LDAP отсутствует, отправка запроса невозможна.");
                        return null;
                    }
                    searchResults = _ldapConnection.Search("dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);
                }

                if (searchResults.hasMore())
                {
                    syncEnableValue = GetAttrValue(searchResults.next(), "syncEnabled");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Only an explicit syncEnabled that parses as true returns true. A missing attribute,
            // an empty result, or a search error all return false, and only a missing connection
            // returns null. Values other than "true"/"false" (case-insensitive) make bool.Parse
            // throw, and that exception is not caught here.
            if (syncEnableValue != null && bool.Parse(syncEnableValue))
            {
                return true;
            }

            Log.Warn("Синхронизация клиента отключена в LDAP!");
            return false;
        }

        /// <summary>
        ///     Получение списка записей директории dc=apps,dc=branedex
        /// </summary>
        public string GetLastAppVersion()
        {
            try
            {
                LdapSearchResults searchResults;
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        return null;
                    }
                    searchResults = _ldapConnection.Search("dc=apps,dc=branedex", LdapConnection.SCOPE_SUB, "objectClass=crpPlugin", new[] { "cn" }, false);
                }
                Log.DebugFormat("Количество записей найденных в директории {0}: {1}", "dc=apps,dc=branedex", searchResults.Count);
                List<string> versions = new List<string>();
                while (searchResults.hasMore())
                {
                    try
                    {
                        var nextEntry = searchResults.next();
                        var attr = nextEntry.getAttribute("cn");
                        if (attr != null)
                        {
                            versions.Add(attr.StringValue);
                        }
                    }
                    catch (LdapException e)
                    {
                        Log.Error("Ошибка при чтении версии приложения", e);
                    }
                }
                if (versions.Count == 0)
                {
                    Log.Info("На сервере нет версий программы");
                    return null;
                }

                Log.InfoFormat("Найденные на сервере версии программы: {0}", string.Join(", ", versions));

                string lastVersion = null;
                Version lastVer = null;
                // Entries are compared as System.Version, not as text, so "1.10.0" ranks above
                // "1.9.0". A cn that is not a valid version throws, and the outer catch then
                // returns null for the whole call.
                foreach (var ver in versions)
                {
                    var tempVersion = new Version(ver);

                    if (lastVer == null || lastVer < tempVersion)
                    {
                        lastVer = tempVersion;
                        lastVersion = ver;
                    }
                }
                return lastVersion;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получении списка версии с сервера", e);
                return null;
            }
        }

        public void LoadInstaller(string installerVersion, out sbyte[] installer, out sbyte[] signature)
        {
            installer = null;
            signature = null;
            Log.Info("Загрузка приложения версии " + installerVersion);
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, зарузка приложения невозможна.");
                    return;
                }
                var filter = $"(&(objectClass=crpPlugin)(cn={EscapeFilterValue(installerVersion)}))";
                searchResults = _ldapConnection.Search("dc=apps,dc=branedex", LdapConnection.SCOPE_SUB, filter, new[] { "archive", "signature" }, false);
            }
            // If several entries match, the last one read supplies archive and signature. Either
            // output stays null when its attribute is absent.
            while (searchResults.hasMore())
            {
                LdapEntry nextEntry;
                try
                {
                    nextEntry = searchResults.next();
                }
                catch (LdapException e)
                {
                    Log.Error(e);
                    continue;
                }
                foreach (LdapAttribute attr in nextEntry.getAttributeSet())
                {
                    if (attr.Name.Equals("archive"))
                    {
                        installer = attr.ByteValue;
                    }
                    if (attr.Name.Equals("signature"))
                    {
                        signature = attr.ByteValue;
                    }
                }
            }
        }

        /// <summary>
        ///     Получение списка плагинов, привязанных к компьютеру, и их настроек из LDAP
        /// </summary>
        public List<LdapPlugin> PluginSync()
        {
            var plgNames = GetAllPluginNames();
            if (plgNames == null || plgNames.Count <= 0)
            {
                Log.WarnFormat("Для пользователя {0} не найдены плагины!", _dn);
                return null;
            }

            List<LdapPlugin> result = new List<LdapPlugin>();
            foreach (var plgName in plgNames)
            {
                // Each plugin name is used as the search base DN under dc=plugins with a null
                // filter. This returns the plugin entry and everything below it.
                var filter = "cn=" + plgName + ",dc=plugins,dc=branedex";
                LdapSearchResults plgIteration;
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        return null;
                    }
                    plgIteration = _ldapConnection.Search(filter, LdapConnection.SCOPE_SUB, null,
                    new[] { "cn", "version", "entryDN" }, false);
                }
                while (plgIteration.hasMore())
                {
                    LdapEntry nextEntry;
                    try
                    {
                        nextEntry = plgIteration.next();
                    }
                    catch (LdapException e)
                    {
                        Log.Error(e);
                        continue;
                    }

                    var attributeSet = nextEntry.getAttributeSet();
                    var attrEnum = attributeSet.GetEnumerator();

                    LdapPlugin plg = new LdapPlugin();
                   
                    while (attrEnum.MoveNext())
                    {
                        var atribute = (LdapAttribute)attrEnum.Current;
                        switch (atribute.Name)
                        {
                            case "cn":
                                // The "plg_" prefix is removed so that Cn matches the settings
                                // entry name under the user, which is looked up as cn=<Cn>,<user
                                // DN>.
                                plg.Cn = atribute.StringValue.Replace("plg_", string.Empty);
                                break;

                            case "version":
                                plg.Version = atribute.StringValue;
                                break;

                            case "entryDN":
                                plg.EntryDn = atribute.StringValue;
                                break;
                        }
                    }

                    var searchFilter = "cn=" + plg.Cn + "," + _dn;
                    Log.DebugFormat("Поиск элемента {0}", searchFilter);
                    lock (_ldapLock)
                    {
                        if (_ldapConnection == null)
                        {
                            return null;
                        }
                        // This reuses plgIteration for the per-user lookup. The outer while loop
                        // then continues on this new result set, so it ends after the first plugin
                        // entry.
                        plgIteration = _ldapConnection.Search(searchFilter, LdapConnection.SCOPE_SUB, null, new[] { "Enabled" }, false);
                    }
                    while (plgIteration.hasMore())
                    {
                        try
                        {
                            var ldapEntry = plgIteration.next();
                            Log.DebugFormat("Результат: {0}", ldapEntry);

                            // Enabled stays at its default when the user has no entry for this
                            // plugin or the entry has no "Enabled" attribute.
                            var enabledAttr = ldapEntry.getAttribute("Enabled");
                            if (enabledAttr != null)
                            {
                                plg.Enabled = Convert.ToBoolean(enabledAttr.StringValue);
                            }
                        }
                        catch (LdapException e)
                        {
                            Log.Error(e);
                        }
                    }
                    Log.InfoFormat("Найден плагин {0}", plg);
                    result.Add(plg);
                }
            }
            Log.Info("*** Поиск плагинов завершен. ***");
            return result;
        }

        public object SettingsSync()
        {
            return null;
        }

        public bool SendSettings(Dictionary<string, string> allSettingsDictionary)
        {
            Log.Info("Отправка настроек плагинов в LDAP.");
            try
            {
                if (allSettingsDictionary == null)
                    return false;

                if (_userEntry == null)
                {
                    Log.Error("Пользователь не найден в LDAP, отправка настроек невозможна.");
                    return false;
                }

                var computerFilter = $"cid={EscapeFilterValue(Cid)}";

                LdapSearchResults searchResults;
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        throw new LdapLocalException("Соединение с LDAP отсутствует.", LdapException.CONNECT_ERROR);
                    }
                    searchResults = _ldapConnection.Search("dc=computers,dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, computerFilter, null, false);
                }
                if (!searchResults.hasMore())
                {
                    Log.ErrorFormat("Нет записей по фильтру {0}", computerFilter);
                    return false;
                }
                var cmp = searchResults.next();

                Log.DebugFormat("Найден компьютер {0}", cmp.DN);
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        throw new LdapLocalException("Соединение с LDAP отсутствует.", LdapException.CONNECT_ERROR);
                    }
                    // _userEntry is static and set only by a successful lookup in
                    // UpdateLdapConnection. Before that it is null, and the method returns false
                    // above.
                    searchResults = _ldapConnection.Search(cmp.DN, LdapConnection.SCOPE_ONE, "(cn=" + EscapeFilterValue(_userEntry.getAttribute("cn").StringValue) + ")", null, false);
                }
                // Short-circuit: CreatePluginContainer runs only when no container with the user's
                // cn exists directly under the computer. The method stops only if creating it
                // fails.
                if (!searchResults.hasMore() && !CreatePluginContainer(cmp))
                {
                    return false;
                }
                lock (_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        throw new LdapLocalException("Соединение с LDAP отсутствует.", LdapException.CONNECT_ERROR);
                    }
                    // The search is repeated with subtree scope so the container is found whether
                    // it already existed or was just created. Settings are then written into every
                    // entry that matches the user's cn.
                    searchResults = _ldapConnection.Search(cmp.DN, LdapConnection.SCOPE_SUB, "(cn=" + EscapeFilterValue(_userEntry.getAttribute("cn").StringValue) + ")", null, false);
                }
                while (searchResults.hasMore())
                {
                    LdapEntry entry = searchResults.next();
                    Log.DebugFormat("Найден контейнер {0}", entry);
                    foreach (var settingsSet in allSettingsDictionary)
                    {
                        ModifySettings(settingsSet, entry);
                    }
                }

                return true;
            }
            catch (LdapException e)
            {
                Log.Error("Ошибка в соединение с LDAP, отправка настроек невозможна.", e);
                return false;
            }
        }

        /// <summary>
        ///     Выполнение заданий
        /// </summary>
        /// <param name="launchMethod">
        ///     true, если метод openLDAP
        ///     false, если через sync_server.exe
        /// </param>
        public TaskResult TaskExecute(bool launchMethod)
        {
            // Checked without the lock. The executor is given this instance and the current _dn.
            if (_ldapConnection == null)
            {
                return TaskResult.NoConnection;
            }

            var executer = new TaskExecutor(this, _dn, _actionDelegate, _syncPlugin);
            var result = TaskResult.Exception;
            try
            {
                result = executer.ExecuteTask(launchMethod);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
        }

        public ITaskExecutor GetTaskExecuter()
        {
            if (_ldapConnection == null)
            {
                Log.Error("Отсутвует подключение к Ldap");
                return null;
            }
            return new TaskExecutor(this, _dn, _actionDelegate, _syncPlugin);
        }

        /// <summary>
        ///     Получение плагина в виде байт-массива
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        public sbyte[] GetPluginBinary(string pluginName)
        {
            Log.InfoFormat("Получение архива с плагином {0}", pluginName);
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, загрузка плагина невозможна.");
                    return null;
                }
                searchResults = _ldapConnection.Search(pluginName, LdapConnection.SCOPE_SUB, null,
                    new[] { "archive" }, false);
            }
            sbyte[] plgFileData = new sbyte[0];
            while (searchResults.hasMore())
            {
                LdapEntry nextEntry;
                try
                {
                    nextEntry = searchResults.next();
                }
                catch (LdapException e)
                {
                    Log.Error(e);
                    continue;
                }
                foreach (LdapAttribute attr in nextEntry.getAttributeSet())
                {
                    if (attr.Name.Equals("archive"))
                    {
                        plgFileData = attr.ByteValue;
                    }
                }
            }

            return plgFileData;
        }

        /// <summary>
        ///     Получение подписи для плагина из LDAP
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        public sbyte[] GetSignature(string pluginName)
        {
            Log.Info("Получение ЭП для плагина" + pluginName);
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, зарузка ЭП невозможна.");
                    return null;
                }
                searchResults = _ldapConnection.Search(pluginName, LdapConnection.SCOPE_SUB, null,
                    new[] { "signature" }, false);
            }
            sbyte[] plgData = null;
            while (searchResults.hasMore())
            {
                LdapEntry nextEntry;
                try
                {
                    nextEntry = searchResults.next();
                }
                catch (LdapException e)
                {
                    Log.Error(e);
                    continue;
                }
                foreach (LdapAttribute attr in nextEntry.getAttributeSet())
                {
                    if (attr.Name.Equals("signature"))
                    {
                        plgData = attr.ByteValue;
                    }
                }
            }

            return plgData;
        }

        /// <summary>
        ///     Отправляет информацию о компьютере в LDAP
        /// </summary>
        /// <param name="computerData"></param>
        /// <returns></returns>
        public bool SendComputerInfo(ComputerData computerData)
        {
            try
            {
                // The "cmp_" prefix is part of the computer's cn convention. Lookup by cn below
                // and the rename step both depend on it.
                var computerName = "cmp_" + Environment.MachineName;
                // Проверка на наличие данных о конкретном компьтере.
                var computerLdap = SearchComputerByField("cid", computerData.ComputerEntryUuid);
                if (computerLdap == null)
                {
                    Log.WarnFormat("В LDAP отсутствуют данные о компьютере с {0} = {1}. Будет произведен поиск по имени компьютера: {2}",
                        "cid", computerData.ComputerEntryUuid, computerName);

                    computerLdap = SearchComputerByField("cn", computerName);
                    if (computerLdap != null)
                    {
                        Log.ErrorFormat("Найдена информация о компьютере, но не совпадает cid.\r\nТекущее значение - {0}.\r\nЗначение в ldap - {1}.\r\nCid в ldap будет обновлен",
                            computerData.ComputerEntryUuid, computerLdap.getAttribute("cid").StringValue);

                        // The entry was found by name but carries a different cid, so the entry is
                        // taken over and its cid is overwritten with the local one.
                        if (!ModifyComputerAtr("cid", computerData.ComputerEntryUuid, computerLdap.DN))
                        {
                            throw new Exception(string.Format("Не удалось заменить Cid компьютера {0} ", computerLdap.DN));
                        }
                    }
                    else
                    {
                        Log.Warn("Информация о компьютере не найдена. Будет добавлена новая запись.");
                        computerLdap = CreateNewComputer(computerName, computerData);
                    }
                }

                //Проверка на привязанность пользователя к компьютеру.
                if (!UserExistOnComputer(computerLdap))
                {
                    Log.Info("Необходимо выполнить привязку текущего пользователя к компьютеру.");
                    AddUserToComputer(computerLdap.DN);
                }

                // Обновление аттрибутов компьютера в зависимости от полученных он пользователя данных.
                var dnModifyComputer = computerLdap.DN;
                Log.InfoFormat("Изменение атрибутов объекта {0}", dnModifyComputer);
                // REPLACE semantics: each attribute here overwrites all existing values. The
                // result of this call is ignored, so a failed update still ends in success.
                var attributes = new[]
                {
                    new LdapAttribute("ip", computerData.IpAddress),
                    new LdapAttribute("dNSHostName",
                        $"{computerData.DnsHostName}.{computerData.DomainName}"),
                    new LdapAttribute("operatingSystem", computerData.Os),
                    new LdapAttribute("operatingSystemVersion", computerData.OsVersion),
                    new LdapAttribute("operatingSystemServicePack", computerData.ServicePack),
                    new LdapAttribute(Description, "Описание компьютера.")
                };

                ModifyComputerAtr(attributes, dnModifyComputer);

                // The rename runs after the attribute update because it changes the DN that
                // dnModifyComputer refers to. The `true` argument removes the old cn value.
                if (computerLdap.getAttribute("cn").StringValue != computerName)
                {
                    RenameComputer(computerName, dnModifyComputer);
                }

                Log.InfoFormat("Все атрибуты объекта {0} обновлены.", dnModifyComputer);
                return true;
            }
            catch (LdapLocalException e)
            {
                Log.Error("Ошибка в соединение с LDAP, отправка сведений о компьютере невозможна.", e);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        #region Private Methods About Sending Computer Data

        // --------------------------- Private Methods About Sending Computer Data --------------------------- //

        /// <summary>
        ///     Поиск компьютера по конкретному аттрибуту и его значению
        /// </summary>
        /// <param name="field">Атрибут</param>
        /// <param name="fieldValue">Значение</param>
        /// <returns></returns>
        private LdapEntry SearchComputerByField(string field, string fieldValue)
        {
            // Returns only the first match, or null when nothing matches. Throws
            // LdapLocalException when there is no connection, and SendComputerInfo catches it and
            // returns false.
            LdapEntry computerLdap = null;
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    throw new LdapLocalException("Соединение с LDAP отсутствует.", LdapException.CONNECT_ERROR);
                }
                var filter = $"{field}={EscapeFilterValue(fieldValue)}";
                searchResults = _ldapConnection.Search("dc=computers,dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);
            }
            if (searchResults.hasMore())
            {
                computerLdap = searchResults.next();
            }
            return computerLdap;
        }

        /// <summary>
        ///     Создание записи о компьютере
        /// </summary>
        /// <param name="computerName">Имя компьютера</param>
        /// <param name="computerData">Сведения о компьютере</param>
        /// <returns></returns>
        private LdapEntry CreateNewComputer(string computerName, ComputerData computerData)
        {
            // The entry lists the current user as its only member from the start. Its cid ties it
            // to this machine on later runs.
            var ldapAttributeSet = new LdapAttributeSet
            {
                new LdapAttribute("objectClass", new[] { CrpComputer, GroupOfNames, CrpName }),
                new LdapAttribute("cn", computerName),
                new LdapAttribute(Description, "Описание компьютера."),
                new LdapAttribute("member", _dn),
                new LdapAttribute("cid", computerData.ComputerEntryUuid)
            };

            var entry = new LdapEntry(
                $"cn = {computerName}, dc=computers,dc=users and computers,dc=branedex", ldapAttributeSet);
            Log.DebugFormat("Будет добавлена запись {0}", entry);
            try
            {
                lock (_ldapLock)
                {
                    // There is no null check under this lock. If the connection was dropped, Add
                    // throws, and the exception is rethrown to SendComputerInfo.
                    _ldapConnection.Add(entry);
                }
                Log.Info("Запись о компьютере успешно добавлена.");
            }
            catch (Exception)
            {
                Log.Error("Ошибка при добавлении записи о компьютере.");
                throw;
            }
            return entry;
        }

        /// <summary>
        ///     Проверка существования записи пользователя на компьютере
        /// </summary>
        /// <param name="cmpEntry"></param>
        /// <returns></returns>
        private bool UserExistOnComputer(LdapEntry cmpEntry)
        {
            // Assumes the computer entry has a "member" attribute. Entries created here always do,
            // because groupOfNames entries carry it.
            foreach (var user in cmpEntry.getAttribute("member").StringValueArray)
            {
                Log.InfoFormat("Найден пользователь {0}", user);
                if (user.Equals(_dn))
                {
                    Log.Info("Текущий пользователь привязан к компьютеру.");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Добавление записи пользователя на компьютере
        /// </summary>
        /// <param name="computerDn"></param>
        private void AddUserToComputer(string computerDn)
        {
            var modificationSet = new ArrayList();
            var newValue = new LdapAttribute("member", _dn);
            // ADD appends _dn to the existing members rather than replacing them, so other users
            // bound to the same computer are kept.
            modificationSet.Add(new LdapModification(LdapModification.ADD, newValue));

            var ldapMod = (LdapModification[])modificationSet.ToArray(typeof(LdapModification));
            try
            {
                lock (_ldapLock)
                {
                    _ldapConnection.Modify(computerDn, ldapMod);
                }
            }
            catch (Exception)
            {
                Log.Error($"Ошибка при привязке пользователя - {_dn} к комьютеру - {computerDn}. ");
                throw;
            }
            Log.Info("Привязка текущего пользователя к компьютеру успешно завершена.");
        }

        /// <summary>
        ///     Переименование конкретного объекта
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="dn"></param>
        /// <returns></returns>
        private bool RenameComputer(string newName, string dn)
        {
            var newRdn = $"cn = {newName}";
            try
            {
                lock (_ldapLock)
                {
                    _ldapConnection.Rename(dn, newRdn, true);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Ошибка при изменении имени компьютера {dn} на {newRdn}", e);
                return false;
            }
            Log.InfoFormat("Компьютер {0} переименован. Новое имя - {1}", dn, newRdn);

            return true;
        }

        /// <summary>
        ///     Модифицирование одного аттрибута объекта
        /// </summary>
        /// <param name="atrName">Имя аттрибута</param>
        /// <param name="value">Новое значение атррибута</param>
        /// <param name="dn">DN объекта</param>
        /// <returns></returns>
        private bool ModifyComputerAtr(string atrName, string value, string dn)
        {
            return ModifyComputerAtr(new[] { new LdapAttribute(atrName, value) }, dn);
        }

        /// <summary>
        ///     Модифицирование аттрибутов объекта
        /// </summary>
        /// <param name="attributes">Аттрибуты объекта</param>
        /// <param name="dn">DN объекта</param>
        /// <returns></returns>
        private bool ModifyComputerAtr(LdapAttribute[] attributes, string dn)
        {
            // Each attribute is sent as a REPLACE in one Modify request, which the server applies
            // as a single operation.
            var modifications = attributes.Select(attribute => new LdapModification(LdapModification.REPLACE, attribute));
            var attributesList = string.Join(", ", attributes as object[]);
            try
            {
                lock (_ldapLock)
                {
                    _ldapConnection.Modify(dn, modifications.ToArray());
                }
            }
            catch (Exception e)
            {
                Log.Error($"Ошибка при изменении значений атрибутов {attributesList}.", e);
                return false;
            }

            Log.DebugFormat("Атрибуты {0} обновлены.", attributesList);

            return true;
        }

        // --------------------------- Private Methods About Sending Computer Data --------------------------- //
        // -----------------------------------------  END  ------------------------------------------------- //

        #endregion

        #region Private Methods About User Data

        // ----------------------------------- Private Methods About User Data ---------------------------- //
        
        /// <summary>
        /// Отправка данных о пользователе AD
        /// </summary>
        /// <returns></returns>
        public bool SendUserInfo()
        {
            Log.Info($"Начинается отправка данных о пользователе.");

            PrincipalSearcher principal;
            try
            {
                // Looks up the logged-on Windows account in the current domain by SAM account
                // name. A machine not in a domain fails here and returns false.
                principal = new PrincipalSearcher(new UserPrincipal(new PrincipalContext(ContextType.Domain))
                { SamAccountName = Environment.UserName });
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при подключении к Active Directory.", e);
                return false;
            }

            try
            {
                var user = (UserPrincipal)principal.FindOne();

                // A user not found in the domain counts as success, because there is nothing to
                // send.
                if (user == null)
                {
                    return true;
                }

                var adUser = (DirectoryEntry)user.GetUnderlyingObject();
                var filter = $"uid={EscapeFilterValue(Settings.Default.uid)}";

                Log.DebugFormat("Осуществляется поиск пользователя по фильтру : {0}", filter);

                LdapSearchResults searchResults;

                try
                {
                    lock (_ldapLock)
                    {
                        if (_ldapConnection == null)
                        {
                            Log.Error("Соединение с LDAP отсутствует, отправка сведений о пользователе невозможна.");
                            return false;
                        }
                        searchResults = _ldapConnection.Search("dc=users and computers,dc=branedex",
                            LdapConnection.SCOPE_SUB, filter, _attrs, false);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при поиске.", e);
                    return false;
                }

                // Assumes the uid search returned at least one entry. If not, next() throws, and
                // the outer catch returns false.
                var dnModifyUser = searchResults.next().DN;

                Log.InfoFormat("Изменение атрибутов объекта {0}", dnModifyUser);

                var modificationSet = new ArrayList();

                var ldapAttrDisplayName = GetLdapAttribute("displayName", adUser);
                var ldapAttrGivenName = GetLdapAttribute("givenName", adUser);
                var ldapAttrCompany = GetLdapAttribute("company", adUser);
                var ldapAttrDepartment = GetLdapAttribute("department", adUser);
                var ldapAttrDescription = GetLdapAttribute(Description, adUser);
                var ldapAttrLocation = GetLdapAttribute("l", adUser);
                var ldapAttrPostalCode = GetLdapAttribute("postalCode", adUser);
                // The "st" attribute is copied under its own name. Only attributes present on the
                // domain account are replaced, and absent ones are left untouched in LDAP.
                var ldapAttrStreetAddress = GetLdapAttribute("st", adUser);
                var ldapAttrTitle = GetLdapAttribute("title", adUser);
                var ldapAttrSurname = GetLdapAttribute("sn", adUser);

                if (ldapAttrDisplayName != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrDisplayName));

                if (ldapAttrGivenName != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrGivenName));

                if (ldapAttrCompany != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrCompany));

                if (ldapAttrDepartment != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrDepartment));

                if (ldapAttrDescription != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrDescription));

                if (ldapAttrLocation != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrLocation));

                if (ldapAttrPostalCode != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrPostalCode));

                if (ldapAttrStreetAddress != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrStreetAddress));

                if (ldapAttrTitle != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrTitle));

                if (ldapAttrSurname != null)
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttrSurname));

                Log.InfoFormat("Количество атрибутов, которые будут изменены : {0}", modificationSet.Count);

                var ldapMod = (LdapModification[])modificationSet.ToArray(typeof(LdapModification));
                
                try
                {
                    lock (_ldapLock)
                    {
                        if (_ldapConnection == null || dnModifyUser == null)
                            return false;
                        _ldapConnection.Modify(dnModifyUser, ldapMod);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при изменении значений атрибутов. ", e);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время отправки данных о пользователе ", e);
                return false;
            }
            finally
            {
                try
                {
                    // Disposal is wrapped separately so that a failure while disposing cannot
                    // replace the method's return value.
                    principal.Dispose();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            return true;
        }

        /// <summary>
        /// Получение аттрибута по его имени.
        /// </summary>
        /// <param name="name">Имя аттрибута</param>
        /// <param name="lowerLdap">Нижестоящий объект из LDAP</param>
        /// <returns></returns>
        private static LdapAttribute GetLdapAttribute(string name, DirectoryEntry lowerLdap)
        {
            LdapAttribute ldapAttr = null;
            try
            {
                // Returns null when the attribute is missing. A multi-valued property yields only
                // its first value, as a string.
                if (!lowerLdap.Properties.Contains(name) || lowerLdap.Properties[name] == null)
                {
                    return ldapAttr;
                }
                var value = lowerLdap.Properties[name].Value.ToString();
                ldapAttr = new LdapAttribute(name, value);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return ldapAttr;
        }

        #endregion

        #region Private Methods About User Settings

        /// <summary>
        ///     Поиск настроек для текущего пользователя в LDAP
        /// </summary>
        public XmlDocument GetSettings()
        {
            Log.Info("Выполняется поиск настроек в LDAP для текущего пользователя.");
            string filter = "objectClass=crpSettings";
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, получение настроек невозможно.");
                    return null;
                }
                // Searches the whole subtree under the user's DN for settings objects, so it
                // depends on UpdateLdapConnection having set _dn.
                searchResults = _ldapConnection.Search(_dn, LdapConnection.SCOPE_SUB, filter, null, false);
            }
            var settingsDocument = new XmlDocument();

            var root = (XmlElement)settingsDocument.AppendChild(settingsDocument.CreateElement("Settings"));
            while (searchResults.hasMore())
            {
                try
                {
                    var nextEntry = searchResults.next();
                    var s = nextEntry.getAttribute("syncEnabled").StringValue;
                    bool trueValue = true;
                    // Compared with "TRUE" exactly, since bool.ToString() gives "True". Any other
                    // spelling disables the block, and a missing syncEnabled throws
                    // NullReferenceException, which the LdapException handler does not catch.
                    if (!s.Equals(trueValue.ToString().ToUpper()))
                    {
                        Log.WarnFormat("Синхронизация для {0} отключена.", nextEntry.DN);
                        continue;
                    }
                    // The lower-cased cn becomes the XML element name. It must be a valid XML
                    // name, or CreateElement throws.
                    var cn = nextEntry.getAttribute("cn").StringValue.ToLower();

                    Log.InfoFormat("Формирование блока настроек для плагина {0}.", cn);

                    XmlElement settingNode = settingsDocument.CreateElement(cn);

                    // cn, syncEnabled and objectClass describe the entry and are not emitted as
                    // properties. Only the first value of a multi-valued attribute is written.
                    foreach (var attribute in from LdapAttribute attr in nextEntry.getAttributeSet()
                                              where !NotSettings.Contains(attr.Name)
                                              select attr)
                    {
                        if (string.IsNullOrWhiteSpace(attribute.StringValue))
                        {
                            Log.WarnFormat("Значение атрибута {0} пустое, будет проигнорировано.", attribute.Name);
                            continue;
                        }

                        if (CrCommon.ExcludedKeys.Contains(attribute.Name))
                        {
                            continue;
                        }

                        var value = settingsDocument.CreateElement("property");
                        value.SetAttribute("key", attribute.Name);
                        value.SetAttribute("value", attribute.StringValue);

                        Log.DebugFormat("Сформирован блок {0}.", value.OuterXml);

                        settingNode.AppendChild(value);
                    }
                    root.AppendChild(settingNode);
                }
                catch (LdapException e)
                {
                    Log.Error(e);
                }
            }

            Log.Info("XML с настройками сформирован.");

            return settingsDocument;
        }

        #endregion

        #region Private Methods

        // --------------------------------- Private Methods ---------------------------------------------- //

        private static string GetAttrValue(LdapEntry ldapEntry, string attrName)
        {
            string retValue = null;
            var attrEnum = ldapEntry.getAttributeSet().GetEnumerator();
            while (attrEnum.MoveNext())
            {
                var atribute = (LdapAttribute)attrEnum.Current;
                var name = atribute.Name;
                var value = atribute.StringValue;
                if (name.Equals(attrName))
                {
                    retValue = value;
                }
            }
            return retValue;
        }

        private List<string> GetAllPluginNames()
        {
            // Plugins are groups that list the user's DN as a member. Only entries whose cn starts
            // with "plg_" are returned.
            var filter = $"member={EscapeFilterValue(_dn)}";
            Log.InfoFormat("*** Поиск плагинов пользователя ***");
            Log.DebugFormat("filter : {0}", filter);
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    return null;
                }
                searchResults = _ldapConnection.Search("dc=plugins,dc=branedex", LdapConnection.SCOPE_SUB, filter,
                    new[] { "cn" }, false);
            }
            var res = new List<string>();
            while (searchResults.hasMore())
            {
                LdapEntry nextEntry;
                try
                {
                    nextEntry = searchResults.next();
                }
                catch (LdapException e)
                {
                    Log.Error(e);
                    continue;
                }
                var cn = nextEntry.getAttribute("cn")?.StringValue;
                if (cn != null && cn.StartsWith("plg_"))
                {
                    res.Add(cn);
                }
            }

            return res;
        }

        private void ModifySettings(KeyValuePair<string, string> settingsSet, LdapEntry container)
        {

            // The settings key is used as an objectClass name. The search is one level deep, so it
            // only finds a settings object sitting directly under the user's container on this
            // computer.
            string filter = $"objectClass={EscapeFilterValue(settingsSet.Key)}";
            Log.InfoFormat("Выполняется поиск настроек для {0}", settingsSet.Key);
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, изменение настроек невозможно.");
                    return;
                }
                searchResults = _ldapConnection.Search(container.DN, LdapConnection.SCOPE_ONE,
                    filter, _attrs, false);
            }
            // If the settings object is missing, it is created with default attributes and then
            // searched for again below. The first search only asks for _attrs, so its entry cannot
            // be used to compare setting values.
            if (!searchResults.hasMore())
            {
                Log.WarnFormat("Настройки для {0} не найдены. Будет создан объект.", settingsSet.Key);

                if (!CreateSettingsStore(settingsSet, container))
                {
                    return;
                }
            }

            var modificationSet = new ArrayList();

            // The value must be JSON with a "Settings" array of {key, value} items. Parse errors
            // are not caught here; they propagate to SendSettings, which only catches
            // LdapException.
            var prop = JObject.Parse(settingsSet.Value);
            Log.DebugFormat("Будут проанализированы настройки: {0}", prop);

            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, изменение настроек невозможно.");
                    return;
                }
                searchResults = _ldapConnection.Search(container.DN, LdapConnection.SCOPE_ONE,
                    filter, null, false);
            }
            if (!searchResults.hasMore())
            {
                return;
            }
            string pluginDn;
            LdapEntry pluginEntry;
            try
            {
                pluginEntry = searchResults.next();
                pluginDn = pluginEntry.DN;
                var attributeSet = pluginEntry.getAttributeSet();
                Log.Debug(attributeSet);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при поиске плагина, для которого необходимо было отправить настройки.", e);
                return;
            }
            if (pluginDn == null)
            {
                return;
            }
            Log.InfoFormat("Изменение атрибутов объекта {0}", pluginDn);

            // Обновление аттрибутов плагина
            foreach (var jToken in prop["Settings"])
            {
                // Underscores are removed from the key to form the attribute name. For example,
                // "log_Level" becomes "logLevel". "pluginVersion" is still sent even when it is
                // listed in ExcludedKeys.
                var ldapAttrName = jToken["key"].ToString().Replace("_", string.Empty);
                if (CrCommon.ExcludedKeys.Contains(ldapAttrName) && !ldapAttrName.Equals("pluginVersion"))
                {
                    Log.InfoFormat("Настройка {0} не будет передана в LDAP.", ldapAttrName);
                    continue;
                }
                var atributeSet = pluginEntry.getAttribute(ldapAttrName);

                var ldapAttrValue = jToken["value"].ToString();
                var ldapAttr = new LdapAttribute(ldapAttrName, ldapAttrValue);

                // If the attribute does not exist in LDAP yet, it is added only when the new value
                // is non-blank. A blank value for an absent attribute needs no change.
                if (atributeSet == null)
                {
                    if (!string.IsNullOrWhiteSpace(ldapAttrValue))
                    {
                        Log.WarnFormat("Атрибуту {0} не задано значение.", ldapAttrName);
                        Log.InfoFormat("Будет модифицирован атрибут : {0}", ldapAttr);
                        modificationSet.Add(new LdapModification(LdapModification.ADD, ldapAttr));
                    }
                    continue;
                }

                var ldapValue = atributeSet.StringValue;

                Log.InfoFormat("Значение настройки {0} в ldap : {1}", ldapAttrName, ldapValue);

                if (ldapValue.Equals(ldapAttrValue))
                {
                    Log.InfoFormat("Значение настройки {0} из ldap аналогично текущей.", ldapAttrName);
                    continue;
                }

                // A blank local value deletes the attribute. The delete names the current LDAP
                // value, so it removes exactly that value.
                if (string.IsNullOrWhiteSpace(ldapAttrValue))
                {
                    Log.InfoFormat("Необходимо удалить текущее значение настройки в LDAP.");
                    ldapAttr = new LdapAttribute(ldapAttrName, ldapValue);
                    modificationSet.Add(new LdapModification(LdapModification.DELETE, ldapAttr));
                }
                else
                {
                    modificationSet.Add(new LdapModification(LdapModification.REPLACE, ldapAttr));
                }
            }

            // An empty modification set skips the server call, so a plugin whose settings already
            // match causes no write.
            if (modificationSet.Count == 0)
            {
                return;
            }

            try
            {
                var ldapMod = (LdapModification[])modificationSet.ToArray(typeof(LdapModification));
                lock (_ldapLock)
                {
                    _ldapConnection.Modify(pluginDn, ldapMod);
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при изменении значений атрибутов. ", e);
            }
            finally
            {
                // The list is cleared whether or not Modify succeeded. A failed write is only
                // logged, and the completion message below is still written.
                modificationSet.Clear();
            }

            Log.InfoFormat("Изменение атрибутов объекта {0} завершено.", pluginDn);
        }

        private bool CreateSettingsStore(KeyValuePair<string, string> settingsSet, LdapEntry container)
        {
            try
            {
                // The cn is the objectClass key with the text "crpSettings" removed. For example,
                // "fooCrpSettings" keeps its case, but "crpSettingsFoo" becomes "Foo".
                var cn = settingsSet.Key.Replace("crpSettings", string.Empty).Trim();

                Log.DebugFormat("Значение cn для создаваемого объекта - {0}", cn);

                // The new entry carries both the plugin-specific class and the generic crpSettings
                // class, so GetSettings (which filters on objectClass=crpSettings) finds it.
                // syncEnabled "TRUE" makes it take part in sync from the start.
                var settingsAttrSet = new LdapAttributeSet
                {
                    new LdapAttribute("objectClass", new[] { settingsSet.Key, "crpSettings" }),
                    new LdapAttribute("cn", cn),
                    new LdapAttribute("syncEnabled", "TRUE"),
                    new LdapAttribute("logLevel", "INFO"),
                    new LdapAttribute("pluginVersion", "0.0.0.0"),
                    new LdapAttribute("enabled", "TRUE")
                };
                var entry = new LdapEntry($"cn={cn},{container.DN}", settingsAttrSet);

                Log.DebugFormat("Будет создан объект {0}", entry);
                lock (_ldapLock)
                {
                    _ldapConnection.Add(entry);
                } 
            }
            catch (Exception e)
            {
                Log.Error("Не удалось создать объект для хранения настроек пользователя.", e);
                // Both branches return true, so ModifySettings continues to its second search even
                // after a failed add. That search then finds nothing and the method returns.
                return true;
            }
            return true;
        }

        /// <summary>
        /// The container's RDN is dc=&lt;uid&gt; under the computer entry, and its cn is the user's
        /// cn. SendSettings looks it up by that cn, one level below the computer.
        /// </summary>
        private bool CreatePluginContainer(LdapEntry cmp)
        {
            Log.Info("Контейнер не найден, будет создан.");
            try
            {
                var attrSet = new LdapAttributeSet
                {
                    new LdapAttribute("objectClass", new[] { CrpContainer, CrpName }),
                    new LdapAttribute("cn", _userEntry.getAttribute("cn").StringValue),
                    new LdapAttribute("dc", _userEntry.getAttribute("uid").StringValue)
                };
                var entry = new LdapEntry($"dc={_userEntry.getAttribute("uid").StringValue}, {cmp.DN}", attrSet);
                lock (_ldapLock)
                {
                    _ldapConnection.Add(entry);
                }
                Log.InfoFormat("Контейнер успешно создан. {0}", entry);
            }
            catch (Exception e)
            {
                Log.Error($"Не удалось добавить контейнер для пользователя.", e);
                return false;
            }
            return true;
        }
        #endregion

        public string GetUserDn()
        {
            return _dn;
        }

        public string GetUserCmp()
        {
            string result = null;
            // Returns the DN of the first computer directly under dc=computers that lists the user
            // as a member, or null.
            var filter = "(&(member=" + EscapeFilterValue(_dn) + "))";
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, отправка запроса невозможна.");
                    return null;
                }
                searchResults = _ldapConnection.Search("dc=computers,dc=users and computers,dc=branedex", LdapConnection.SCOPE_ONE, filter, null, false);
            }
            if (searchResults.hasMore())
            {
                result = searchResults.next().DN;
            }
            return result;
        }

        /// <summary>
        ///     Проверка указанного пользователя
        /// </summary>
        /// <param name="uid">uid проверяемого пользователя</param>
        /// <returns></returns>
        public bool CheckUser(string uid)
        {
            Log.InfoFormat("*** Выполняется проверка существования пользователя {0} в LDAP ***", uid);
            // A separate connection is used, so checking another uid never changes the shared
            // session.
            var localLdapConnection = new LdapConnection();
            try
            {
                Log.Debug("**** Устанавливается соединение с LDAP ****");
                Log.Debug($"**** Параметры соединения ****");
                Log.Debug($"URL : {Settings.Default.syncUrl}, port: {Settings.Default.port}");
                Log.Debug("Connect...");
                try
                {
                    localLdapConnection.Connect(Settings.Default.syncUrl, (int)Settings.Default.port);
                    Log.Debug("Connected! Binding...");
                    localLdapConnection.Bind(null, null, new LdapConstraints { TimeLimit = LdapBindTimeLimit });
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при установке соединения с LDAP", e);
                    if (localLdapConnection.Connected) localLdapConnection.Disconnect();
                    return false;
                }
                var filter = $"uid={LdapInteraction.EscapeFilterValue(uid)}";
                var searchResults = localLdapConnection.Search("dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);
                if (searchResults == null)
                {
                    Log.Warn("Поиск не дал результатов.");
                    return false;
                }
                LdapEntry foundUser = null;
                while (searchResults.hasMore())
                {
                    var entry = searchResults.next();
                    var attr = entry.getAttribute("objectClass");
                    if (attr == null)
                        continue;

                    if (attr.StringValueArray.Any(s => s == "crpUser"))
                    {
                        foundUser = entry;
                        break;
                    }
                }
                if (foundUser == null)
                {
                    Log.Warn("Поиск не дал результатов.");
                    return false;
                }
                Log.DebugFormat("Поиск завершен. Количество найденных объектов : {0}", searchResults.Count);
                Log.DebugFormat("Результат : {0}", foundUser);
                var dn = foundUser.DN;
                Log.DebugFormat("*** Найден пользователь: {0} ***", dn);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Log.InfoFormat("*** Пользователь {0} не найден! ***", uid);
                return false;
            }
            finally
            {
                try
                {
                    localLdapConnection.Disconnect();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        public bool HasConnection()
        {
            // This reads the field without the lock, so the result can be stale by the time the
            // caller acts on it.
            return _ldapConnection != null && _ldapConnection.Connected;
        }

        /// <summary>
        ///     Проверка соединения с LDAP
        /// </summary>
        /// <returns></returns>
        public bool CheckConnect()
        {
            Log.Debug("**** Устанавливается соединение с LDAP ****");
            Log.Debug($"**** Параметры соединения ****");
            Log.Debug($"URL : {Settings.Default.syncUrl}, port: {Settings.Default.port}");
            Log.Debug("Connect...");
            var localLdapConnection = new LdapConnection();
            try
            {
                localLdapConnection.Connect(Settings.Default.syncUrl, (int)Settings.Default.port);
                Log.Debug("Connected! Binding...");
                // Connects and binds anonymously on a temporary connection. The shared connection
                // is not touched.
                localLdapConnection.Bind(null, null, new LdapConstraints { TimeLimit = LdapBindTimeLimit });
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при установке соединения с LDAP", e);
                return false;
            }
            finally
            {
                try
                {
                    if (localLdapConnection.Connected)
                    {
                        localLdapConnection.Disconnect();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        ///     Проверка соединение с указанными учетными данными
        /// </summary>
        /// <param name="uid">uid</param>
        /// <param name="checkSum">Пароль</param>
        /// <returns></returns>
        public bool CheckConnect(string uid, string checkSum)
        {
            Log.InfoFormat("*** Выполняется проверка корректности учетных данных пользователя {0} в LDAP ***", uid);
            var localLdapConnection = new LdapConnection();
            try
            {
                Log.Debug("**** Устанавливается соединение с LDAP ****");
                Log.Debug($"**** Параметры соединения ****");
                Log.Debug($"URL : {Settings.Default.syncUrl}, port: {Settings.Default.port}");
                Log.Debug("Connect...");
                try
                {
                    localLdapConnection.Connect(Settings.Default.syncUrl, (int)Settings.Default.port);
                    Log.Debug("Connected! Binding...");
                    localLdapConnection.Bind(null, null, new LdapConstraints { TimeLimit = LdapBindTimeLimit });
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при установке соединения с LDAP", e);
                    if (localLdapConnection.Connected) localLdapConnection.Disconnect();
                    return false;
                }
                var filter = $"uid={LdapInteraction.EscapeFilterValue(uid)}";
                var searchResults = localLdapConnection.Search("dc=users and computers,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);

                LdapEntry foundUser = null;
                while (searchResults.hasMore())
                {
                    var entry = searchResults.next();
                    var attr = entry.getAttribute("objectClass");
                    if (attr == null)
                        continue;

                    if (attr.StringValueArray.Any(s => s == "crpUser"))
                    {
                        foundUser = entry;
                        break;
                    }
                }

                if (foundUser == null)
                {
                    throw new Exception("Пользователь не найден");
                }
                var dn = foundUser.DN;
                Log.DebugFormat("*** Найден пользователь: {0} ***", dn);
                // The bind throws on wrong credentials, and the catch turns that into false. The
                // connection is then closed in finally.
                localLdapConnection.Bind(dn, checkSum);
                localLdapConnection.Disconnect();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Log.InfoFormat("*** Пользователь {0} не может быть авторизован! ***", uid);
                return false;
            }
            finally
            {
                try
                {
                    localLdapConnection.Disconnect();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        #region Распространение  

        #region Сертификаты

        public void Dispose()
        {
            Log.Error("");
        }

        /// <summary>
        ///     Поиск списка отзыва сертификата
        /// </summary>
        /// <param name="baseStr">Строка для поиска</param>
        /// <param name="searchParam">Параметр поиска</param>
        /// <returns></returns>
        public List<byte[]> FindCrl(string baseStr, string searchParam)
        {
            var body = new List<byte[]>();

            LdapSearchResults searchResults;

            // This is a two-step lookup. First the aki identifier finds an entry and its
            // organisation (o). Then every entry in that o that has any aki is collected.
            var filter = $"aki={EscapeFilterValue(searchParam)}";
            Log.DebugFormat("Поиск конечных объектов по идентификатору. Фильтр: {0}", filter);
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, поиск невозможен.");
                    return body;
                }
                searchResults = _ldapConnection.Search(baseStr, LdapConnection.SCOPE_SUB, filter,
                    new[] { "o" }, false);
            }
            string oArg = null;
            while (searchResults.hasMore())
            {
                try
                {
                    var ldapEntry = searchResults.next();
                    Log.DebugFormat("Найден объект: {0}", ldapEntry);
                    oArg = ldapEntry.getAttribute("o").StringValue;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    continue;
                }
                // Stops at the first entry whose o could be read. Entries that fail are skipped.
                break;
            }
            if (oArg == null)
            {
                Log.Info("Не удалось определить аргумент O.");
                return new List<byte[]>();
            }
            Log.InfoFormat("Будет выполнен поиск объектов внутри o={0}", oArg);
            filter = $"(&(o={EscapeFilterValue(oArg)})(aki=*))";
            Log.DebugFormat("Фильтр:  {0}", filter);
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, поиск невозможен.");
                    return body;
                }
                searchResults = _ldapConnection.Search(baseStr, LdapConnection.SCOPE_SUB,
                    filter, new[] { CrlBody }, false);
            }
            while (searchResults.hasMore())
            {
                // crlBody is stored as Base64 text and decoded to raw bytes. An entry without
                // crlBody is skipped, because getAttribute returns null.
                var crlBody = searchResults.next().getAttribute(CrlBody)?.StringValue;
                if (crlBody != null)
                {
                    body.Add(Convert.FromBase64String(crlBody));
                }
            }

            if (!body.Any())
            {
                Log.Warn("Списки отзыва сертификатов не были найдены в хранилище!");
            }
            return body;
        }

        /// <summary>
        ///     Поиск сертификата
        /// </summary>
        /// <param name="baseStr">Строка для поиска</param>
        /// <param name="searchParam">Параметр поиска</param>
        /// <returns></returns>
        public List<Dictionary<string, string>> FindCert(string baseStr, string searchParam)
        {
            var body = new List<Dictionary<string, string>>();
            LdapSearchResults searchResults;

            // Same two steps as FindCrl, but by ski. Each result holds the Base64 certificate body
            // and an optional signature, which is null when absent.
            string filter = $"ski={EscapeFilterValue(searchParam)}";
            Log.DebugFormat("Поиск сертификата по идентификатору. Фильтр: {0}", filter);
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, поиск невозможен.");
                    return body;
                }
                searchResults = _ldapConnection.Search(baseStr, LdapConnection.SCOPE_SUB, filter,
                    new[] { "o" }, false);
            }
            string oArg = null;
            while (searchResults.hasMore())
            {
                try
                {
                    var ldapEntry = searchResults.next();
                    Log.DebugFormat("Найден объект: {0}", ldapEntry);
                    oArg = ldapEntry.getAttribute("o").StringValue;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    continue;
                }
                break;
            }
            if (oArg == null)
            {
                Log.Info("Не удалось определить аргумент O.");
                return body;
            }
            Log.InfoFormat("Будет выполнен поиск объектов внутри o={0}", oArg);
            filter = $"(&(o={EscapeFilterValue(oArg)})(ski=*))";
            Log.DebugFormat("Фильтр: {0}", filter);
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, поиск невозможен.");
                    return body;
                }
                searchResults = _ldapConnection.Search(baseStr, LdapConnection.SCOPE_SUB,
                    filter, new[] { CertBody, "signature" }, false);
            }
            while (searchResults.hasMore())
            {
                var ldapEntry = searchResults.next();
                var certBody = ldapEntry.getAttribute(CertBody).StringValue;
                if (certBody != null)
                {
                    string signature = null;
                    try
                    {
                        var atr = ldapEntry.getAttribute("signature");
                        if (atr != null)
                        {
                            signature = atr.StringValue;
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error("Ошибка при получении сертификата", ex);
                    }
                    body.Add(new Dictionary<string, string> { { CertBody, certBody }, { "signature", signature } });
                }
            }

            if (!body.Any())
            {
                Log.Warn("Сертификаты не были найдены в хранилище!");
            }
            return body;
        }

        #endregion

        #region Задачи
        /// <summary>
        ///     Исключение пользователя 
        /// </summary>
        /// <param name="taskDn"></param>
        /// <returns></returns>
        public bool ExcludeUserFromTask(string taskDn)
        {
            try
            {
                lock(_ldapLock)
                {
                    if (_ldapConnection == null)
                    {
                        Log.Error("Соединение с LDAP отсутствует, исключение пользователя невозможно.");
                        return false;
                    }
                    // Reads the task's member list, removes the DN this connection is bound as,
                    // and writes the remaining list back. Everything runs under one lock, so no
                    // other call can use the connection between read and write.
                    var attribute = _ldapConnection.Read(taskDn).getAttribute("member");

                    attribute.removeValue(_ldapConnection.AuthenticationDN);

                    var mod = new LdapModification(LdapModification.REPLACE, attribute);

                    _ldapConnection.Modify(taskDn, mod);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при изменении значений атрибутов. ", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Поиск записей задач конкретного пользователя
        /// </summary>
        /// <returns></returns>
        public LdapSearchResults FindUserTasks()
        {
            try
            {
                // Matches only tasks named tsk_*, that list the user as a member, and that have
                // syncEnabled set to TRUE. Returns null when there is no connection or the search
                // fails.
                var filter =
                        $"(&(cn=tsk_*)(member={EscapeFilterValue(_dn)})(syncEnabled=TRUE))";
                lock (_ldapLock)
                {
                    if (_ldapConnection != null) 
                        return _ldapConnection.Search("dc=tasks,dc=branedex", LdapConnection.SCOPE_SUB, filter, null, false);
                }
            }
            catch (Exception e)
            {
                Log.Error("Во время получения задач пользователя произошла ошибка: ", e);
            }

            return null;
        }
        #endregion
        public LdapEntry GetCertByDn(string certDn)
        {
            LdapSearchResults searchResults;
            lock (_ldapLock)
            {
                if (_ldapConnection == null)
                {
                    Log.Error("Соединение с LDAP отсутствует, поиск сертификата невозможен.");
                    return null;
                }
                // Base scope reads only the entry at certDn itself, limited to the
                // certificate-related attributes.
                searchResults = _ldapConnection.Search(certDn, LdapConnection.SCOPE_BASE,
                    null,
                    new[] { UserCertificate, CertBody, "signature", "objectClass" },
                    false);
            }
            if(!searchResults.hasMore()) {
                Log.InfoFormat("При поиске сертификата по DN {0} не было получено результатов.", certDn);
                return null;
            }

            return searchResults.next();
        }

        #endregion
        /// <summary>
        /// Экранирование ')', '(', '\', '/', '*' and '\0' специальных символов в ldap-фильтрах
        /// </summary>
        public static string EscapeFilterValue(string value)
        {
            // Null or empty input is returned unchanged, so a null value yields a filter such as
            // "uid=" rather than an exception. Each listed character becomes a backslash and two
            // hex digits, as LDAP filter syntax requires. For example, "a*(b)" becomes
            // "a\2a\28b\29", which matches the literal text instead of acting as a wildcard or a
            // group.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var escaped = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    // The backslash case must stay in this per-character switch. Escaping it in a
                    // separate pass after the others would double-escape the backslashes those
                    // cases add.
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    case '/':
                        escaped.Append("\\2f");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Экранирование ',', '#', '+', '<', '>', ';', '"', '=', '\' специальных символов в значениях DN
        /// </summary>
        public static string EscapeDnValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var escaped = new StringBuilder(value.Length);
            // Leading and trailing spaces are dropped before escaping. For example, " a,b "
            // becomes "a\2cb". Null or empty input is returned unchanged.
            foreach (var c in value.Trim())
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case ',':
                        escaped.Append("\\2c");
                        break;
                    case '#':
                        escaped.Append("\\23");
                        break;
                    case '+':
                        escaped.Append("\\2b");
                        break;
                    case '<':
                        escaped.Append("\\3c");
                        break;
                    case '>':
                        escaped.Append("\\3e");
                        break;
                    case ';':
                        escaped.Append("\\3b");
                        break;
                    case '"':
                        escaped.Append("\\22");
                        break;
                    case '=':
                        escaped.Append("\\3d");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
