using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CrClient.Abstract;
using CrClient.Http;
using CrClient.Implementation;
using CrClient.Pipe;
using CrClient.Properties;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using CrPluginAPI.Enums;
using log4net;
using Ninject;
using Ninject.Syntax;
using Newtonsoft.Json.Linq;

namespace CrClient
{
    /// <summary>
    ///     Класс управляет всеми процессами в данном приложении
    /// </summary>
    public class CrManager : ICrManager
    {
        private const string Client = "client";
        private const string PluginsDir = "plugins";
        private static Dictionary<string, CrPlugin> _pluginList;
        private static Dictionary<string, string> _currentPlugins;

        private static readonly ILog Log = LogManager.GetLogger(typeof(CrManager));
        private CrClientForm _clientForm;

        private CrHttpServer _crHttpServer;

        private bool _enableHttps = true;
        private IPluginHelper _pluginHelper;
        private IVisualLayer _visualLayer;

        public int MaxHeight { get; set; }
        public int MaxWidth { get; set; }
        public Dictionary<string, Control> Controls { get; set; }
        public string[] PluginDescriptionsStrings;
        /// <summary>
        /// Обьект помошник для работ с настройками инициализации
        /// </summary>
        private IInitHelper _initHelper;
        /// <summary>
        /// Обьект помошник для работ с настройками плагинов
        /// </summary>
        private ICrpSettingsHelper _crpSettingsHelper;
        /// <summary>
        ///     Метод привязки зависимостей
        /// </summary>
        private void Inject()
        {
            try
            {
                var kernel = new StandardKernel();

                kernel.Bind<IPluginHelper>().To(typeof(PluginHelper));
                kernel.Bind<IInitHelper>().To(typeof(InitHelper));
                kernel.Bind<ICrpSettingsHelper>().To(typeof(CrpSettingsHelper));

                _pluginHelper = kernel.Get<IPluginHelper>();
                _initHelper = kernel.Get<IInitHelper>();
                _crpSettingsHelper = kernel.Get<ICrpSettingsHelper>();
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при привязке зависимостей.", ex);

                // OOps
                _pluginHelper = new PluginHelper();
            }
        }

        /// <summary>
        ///     Метод вызывается при старте клиента
        /// </summary>
        /// <param name="form">Главная форма</param>
        /// <returns>Список элементов меню</returns>
        public List<CrMenuItem> Init(CrClientForm form)
        {
            Inject();

            // Запомниаем
            _clientForm = form;

            Log.Info("Инициализация менеджера плагинов");

            // Загружаем настройки (XML)
            string pathName;
            var document = _initHelper.LoadXmlSettings(out pathName);

            // Ищем путь к корневой папке с плагинами
            var executablePath = Path.GetDirectoryName(Application.ExecutablePath);
            string pluginsPath = null;
            if (executablePath != null)
            {
                pluginsPath = Path.Combine(executablePath, PluginsDir);
            }

            Log.Info("Поиск плагина синхронизации.");
            var syncPlugin = _pluginHelper.LoadSyncPlugin(pluginsPath);
            if (syncPlugin == null)
            {
                Log.Warn("Плагин синхронизации не был загружен!");
            }
            else
            {
                // Внедряем дополнительные обработчики
                syncPlugin.ActionDelegate.CallPluginMethod += OnCallPluginMethod;

                // Добавляем иконки и открываем панель если нужно 
                VisualLayer.SetLayer(_clientForm, syncPlugin);

                // Вызываем методы
                syncPlugin.MandatoryAction();
            }

            // Обновляем плагины
            _currentPlugins = _pluginHelper.ExecuteUpdateOnStart(syncPlugin, executablePath);

            // Строим меню и база плагинов
            var items = BuildMenu(true);

            // Кол-во файлов в каталоге = кол-во плагинов
            if (_pluginList == null)
            {
                const string error = "Не был загружен ни один плагин.";
                Log.Error(error);
                return items;
            }

            // Инициализируем кол-во загруженных плагинов
            PluginDescriptionsStrings = new string[_pluginList.Count];

            // Сколько было загружено адекватных плагинов
            var pluginsLoaded = 0;

            // Инициализируем
            Log.Info("-----Информация о приложении-----");
            Log.InfoFormat("Crypto+ DE (Desktop Edition) ver.{0} .", AboutBox.AssemblyVersion);

            Log.Info("-----Информация о загруженных модулях-----");
            foreach (var entry in _pluginList.Where(entry => entry.Value != null))
            {
                // получаем настройки для определенного плагина из файла с настройками
                var pluginSettings = GetSettingsFromXml(document, entry);
                // запускаем OnStart плагина
                entry.Value.OnStart(pluginSettings);
                // Проверяем включен ли данный плагин, можно при инициализации плагина
                // его отключить из samAccountName, по оргюниту или по домену в true 
                if (entry.Value.IsEnabled())
                {
                    Log.InfoFormat("Плагин {0} загружен и подключен",
                        entry.Value.NameAndVersion);
                }
                else
                {
                    Log.WarnFormat("Плагин {0} загружен, но не подключен",
                        entry.Value.NameAndVersion);
                    // A disabled plugin contributes no menu items and no description, but it stays
                    // in _pluginList. Later loops have to check IsEnabled themselves.
                    continue;
                }
                var toolStripItems = entry.Value.GetToolStripItems();
                if (toolStripItems != null)
                {
                    items.AddRange(toolStripItems);
                    // The empty CrMenuItem added after each plugin's items acts as a separator
                    // between plugin groups.
                    items.Add(new CrMenuItem());
                }

                PluginDescriptionsStrings[pluginsLoaded] = entry.Value.NameAndVersion;

                Log.InfoFormat("");

                pluginsLoaded += 1;
            }

            // Удаляем файл с новыми настройками
            if (File.Exists(pathName))
            {
                try
                {
                    File.Delete(pathName);
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при удалении файла с новыми настройками.", ex);
                }
            }
            _initHelper.CleanOldSettings();
            // Проверяем все ли в порядке
            var errors = new StringBuilder();
            // Errors come from every plugin, including disabled ones. Any non-blank error text
            // ends the process with exit code 0 after a message box, before the HTTP server, pipe
            // and visual layer ever start.
            foreach (var entry in _pluginList.Where(plugin => plugin.Value.GetErrorList().Count > 0)
                .SelectMany(plugin => plugin.Value.GetErrorList()))
            {
                errors.AppendLine(entry);
            }
            if (!string.IsNullOrWhiteSpace(errors.ToString()))
            {
                var mesg = "Ошибка при при запуске приложения."+ Environment.NewLine + $"{errors}";
                MessageBox.Show(mesg, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }

            // _visualLayer is created only at this point. Any balloon tip or icon call made before
            // it has to tolerate null, which is why the certificate code checks it.
            _visualLayer = new VisualLayer(_clientForm, _pluginList);

            RunPlugins();
            _visualLayer.RemoveActiveIcon();
            // Certificates are installed after the plugins are running and before the server is
            // started elsewhere. That order lets _enableHttps already reflect the install result
            // when StartCrHttpServer reads it.
            InstallHttpsCertificate();
            return items;
        }

        /// <summary>
        /// Вызывает установку необходимых сертификатов для работы приложения по защищенному соединению. Устанавливает настройку _enableHttps в false если не удается установить сертификаты
        /// </summary>
        private void InstallHttpsCertificate()
        {
            // This method never throws. Every failure path ends with _enableHttps set to false, or
            // is logged and leaves HTTPS enabled only if a certificate was found or installed.
            X509Certificate2 personalCertificate = null;
            // Установим личный сертификат в хранилище пользователя CurrentUser/AddressBook/
            var store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                RemoveOldHttpsCertificates(store);
                // The search uses validOnly set to true, so an installed certificate whose chain
                // does not validate is not found. In that case the code below imports it again.
                var keyCollection = store.Certificates.Find(X509FindType.FindBySerialNumber,
                        "7E263A5C0001000000CD", true)
                    .Find(X509FindType.FindByIssuerDistinguishedName, "CN=CA SYRIDEX Enterprise Issuing SubCA 1000, DC=1000, DC=SYRIDEX, DC=RU", true);
                if (keyCollection.Count>0)
                {
                    
                    try
                    {
                        Log.Info("Сертификат для https сервера уже установлен.");
                        // Reading PrivateKey can throw when the key container is not accessible.
                        // In that case personalCertificate stays null and the certificate is
                        // reinstalled from the resource.
                        if (keyCollection[0].PrivateKey!=null)
                        {
                            Log.Info("Приватный ключ доступен.");
                            personalCertificate = keyCollection[0];
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Не удалось получить приватный ключ сертификата.", ex);
                    }
                }

                if (personalCertificate == null)
                {
                    // сертификат не найден, установим его
                    Log.InfoFormat("Сертификат для https сервера не найден в хранилище, необходимо произвести установку");
                    var cl = new X509Certificate2Collection();
                    // The embedded PFX is expected to hold at least three certificates in a fixed
                    // order. Index 2 is the server certificate, index 0 is the intermediate CA and
                    // index 1 is the root, as the code below uses them.
                    cl.ImportPfx(Resources.localhost, "<pfx-password>", X509KeyStorageFlags.PersistKeySet);
                    if (cl.Count < 3)
                    {
                        Log.Error("Не удалось импортировать сертификат pfx.");
                        // нет смысла продолжать установку - импортировать сертификат в хранилище не выйдет
                        _enableHttps = false;
                        return;
                    }
                    try
                    {
                        // попытаемся удалить сертификат без приватного ключа, что бы избежать дубликации
                        if (keyCollection.Count > 0)
                            store.Remove(keyCollection[0]);
                    }
                    catch (Exception)
                    {
                        Log.Error("Не удалось удалить сертификат без приватного ключа");
                        // нет смысла продолжать установку
                        _enableHttps = false;
                        return;
                    }


                    var cert = cl[2];

                    try
                    {
                        // установим права доступа на приватный ключ сертификата
                        var privateKey = cert.PrivateKey as RSACryptoServiceProvider;
                        // The key is re-created in the machine key store with an added GenericRead
                        // rule for Authenticated Users. If this fails, for example without rights,
                        // it is only logged and the certificate is still added with its original
                        // key.
                        var cspParams = new CspParameters(privateKey.CspKeyContainerInfo.ProviderType,
                            privateKey.CspKeyContainerInfo.ProviderName, privateKey.CspKeyContainerInfo.KeyContainerName)
                        {
                            Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseArchivableKey,
                            CryptoKeySecurity = privateKey.CspKeyContainerInfo.CryptoKeySecurity
                        };
                        cspParams.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(
                            new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                            CryptoKeyRights.GenericRead, AccessControlType.Allow));
                        var newPrivateKey = new RSACryptoServiceProvider(cspParams);
                        cert.PrivateKey = newPrivateKey;
                    }
                    catch (Exception)
                    {
                        Log.Warn("Нет прав на установку общего доступа к сертификату.");
                    }

                    // сохраним сертификат в хранилище
                    Log.InfoFormat("Установка сертификата {0} в хранилище сертификатов других пользователей", cl[2]);
                    store.Add(cert);


                    personalCertificate = cert;

                    if (_visualLayer != null) _visualLayer.ShowBalloonTip(string.Empty,
                        "Установка сертификата для https завершена", ToolTipIcon.Info,0);
                    Log.Info("Установка сертификата для https завершена");
                }
                // An exception before this line skips Close, leaving the store to be released only
                // by finalization.
                store.Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Revocation is checked online, so building the chain can be slow or report revocation
            // status errors when the machine is offline.
            var ch = new X509Chain {ChainPolicy = {RevocationMode = X509RevocationMode.Online}};
            try
            {

                if (personalCertificate == null)
                {
                    _enableHttps = false;
                    return;
                }
                ch.Build(personalCertificate);


                bool requestToInstallRoot = false;
                // Only PartialChain, meaning the chain cannot reach a root, triggers the offer to
                // install the CA certificates. Any other chain status is logged and HTTPS stays
                // enabled.
                if (ch.ChainStatus.Length > 0)
                {
                    Log.Info("Результат построения цепочки для личного сертификата :");
                    foreach (var chainstatus in ch.ChainStatus)
                    {
                        Log.Info(chainstatus.StatusInformation);
                        if (!requestToInstallRoot)
                            if (chainstatus.Status.Equals(X509ChainStatusFlags.PartialChain))
                            {
                                Log.Info("Необходимо установить корневой сертификат!");
                                // запрашивает подтверждение на установку сертификата
                                requestToInstallRoot = true;
                            }

                    }
                }

                if (!requestToInstallRoot) return;
                Log.Error("Цепочка сертификатов не была построена.");
                // загрузим необходимые сертификаты
                var caCollection = new X509Certificate2Collection();
                // The same PFX is imported a second time just to obtain the two CA certificates.
                // Index 0 goes to the intermediate store and index 1 to the root store.
                caCollection.ImportPfx(Resources.localhost, "<pfx-password>", X509KeyStorageFlags.PersistKeySet);
                if (caCollection.Count < 2)
                {
                    Log.Error("Не удалось импортировать сертификат pfx.");
                    // нет смысла продолжать установку
                    _enableHttps = false;
                    return;
                }

                var message = new StringBuilder();

                message.AppendLine("Для работы приложения по протоколу HTTPS необходимо установить: ");
                message.AppendLine(
                    $"\nактуальный корневой сертификат центра сертификации Active Directory - {caCollection[1].Subject} ({caCollection[1].SerialNumber}),");
                message.AppendLine(
                    $"\nсертификат промежуточных центров сертификации - {caCollection[0].Subject} ({caCollection[0].SerialNumber}).");

                message.AppendLine("\nПри отказе от установки обработка запросов по HTTPS будет невозможна.");
                message.AppendLine("\nУстановить сертификаты?");
                // The dialog is modal and blocks startup until the user answers. Declining turns
                // HTTPS off for this run only, and the question comes back at the next start.
                switch (MessageBox.Show(message.ToString(), String.Empty, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk))
                {
                    case DialogResult.Yes:

                        // установим сертификаты
                        var cstore = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                        cstore.Open(OpenFlags.ReadWrite);
                        Log.InfoFormat(
                            "Установка сертификата {0} в хранилище промежуточных центров сертификации пользователя",
                            caCollection[0]);
                        cstore.Add(caCollection[0]);
                        if (_visualLayer != null)
                            _visualLayer.ShowBalloonTip(string.Empty,
                                "Установка сертификата промежуточных центров сертификации для https завершена",
                                ToolTipIcon.Info,0);
                        cstore.Close();

                        // Установим корневой сертификат
                        var rootStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                        rootStore.Open(OpenFlags.ReadWrite);
                        Log.InfoFormat("Установка сертификата {0} в хранилище корневых сертификатов пользователя",
                            caCollection[1]);
                        // Adding to the CurrentUser Root store makes Windows show its own
                        // confirmation dialog. If the user refuses there, the exception lands in
                        // the catch below and disables HTTPS.
                        rootStore.Add(caCollection[1]);
                        if (_visualLayer != null)
                            _visualLayer.ShowBalloonTip(string.Empty,
                                "Установка корневого сертификата для https завершена", ToolTipIcon.Info,0);
                        rootStore.Close();
                        break;
                    case DialogResult.No:
                        _enableHttps = false;
                        break;
                    default:
                        // A YesNo dialog can only return Yes or No, so this branch is not expected
                        // to run. If it did, the catch below would turn it into _enableHttps set
                        // to false.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                Log.Error(
                    "При установке корневого сертификата и сертификата промежуточных центров сертификации в хранилище произошла ошибка.",
                    ex);
                _enableHttps = false;
            }
        }
        // Пытаемся удалить старые сертификаты сервера Crypto+ HTTPS
        private void RemoveOldHttpsCertificates(X509Store store)
        {
            foreach (var serial in HttpsProcessor.OldCertificatesSerial)
            {
                // Here validOnly is false, so old certificates are found and removed even when
                // they are expired or no longer chain.
                var keyCollection = store.Certificates.Find(X509FindType.FindBySerialNumber, serial,
                        false)
                    .Find(X509FindType.FindByIssuerDistinguishedName, "CN=CA SYRIDEX Enterprise Issuing SubCA 1000, DC=1000, DC=SYRIDEX, DC=RU", false);
                if (keyCollection.Count == 0)
                {
                    continue;
                }

                try
                {
                    Log.InfoFormat("Обнаружен старый сертификат #{0} HTTPS сервера, выполняется удаление",
                            keyCollection[0].SerialNumber);

                    // Only the first match per serial is removed. A failed removal is logged and
                    // does not stop the removal of the remaining serials.
                    store.Remove(keyCollection[0]);
                }
                catch
                {
                    Log.ErrorFormat(
                            "Не удалось удалить старый сертификат #{0} HTTPS сервера",
                            keyCollection[0].SerialNumber);
                }
            }
        }

        /// <summary>
        ///     Запускает все плагины
        /// </summary>
        private void RunPlugins()
        {
            //упорядочиваем плагины в соответсвии порядком запуска
            var sortedPlugin = _pluginList.OrderBy(key => key.Value.OrderNumber);
            //запускает методы AfterStart для каждого плагина
            foreach (var entry in sortedPlugin)
            {
                if (entry.Value.IsEnabled())
                {
                    try
                    {
                        entry.Value.AfterStart();
                        // This handler is attached only if AfterStart returned without throwing.
                        entry.Value.GetHashFiles += OnGetHashFiles;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            // вызывается метод для реализации внутриклиентского взаимодействия
            foreach (var entry in sortedPlugin)
            {
                try
                {
                    if (entry.Value.IsEnabled())
                        entry.Value.ActionDelegate.CallPluginMethod += OnCallPluginMethod;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            // вызывается метод для каждого плагина
            foreach (var entry in sortedPlugin)
            {
                try
                {
                    if (entry.Value.IsEnabled())
                        entry.Value.MandatoryAction();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }


        /// <summary>
        ///     Метод выхова внутреннего метода Клиента или определенного Плагина
        /// </summary>
        /// <param name="pluginName">Название плагина</param>
        /// <param name="method">Вызываемый метод</param>
        /// <param name="parameters">Входные параметры</param>
        /// <returns>Результат выполнения</returns>
        private object OnCallPluginMethod(string pluginName, CrPlugin.OpenMethod method, Dictionary<string, object> parameters)
        {
            Log.InfoFormat("**** Попытка вызывать метод {0} для плагина {1} ****", method, pluginName);

            // Проверка загрузки плагина
            if (_pluginList != null && (!_pluginList.ContainsKey(pluginName) && !Client.Equals(pluginName)))
            {
                Log.ErrorFormat("Плагин {0} не был загружен. Проверьте корректность имени вызываемого плагина", pluginName);
                return null;
            }

            // Если вызывают метод Клиента
            if (Client.Equals(pluginName))
            {
                Log.Info("Обращение плагина к клиенту.");
                // Результат executing'a
                object result = null;

                switch (method)
                {
                    // Получить информацию о Клиенте
                    case CrPlugin.OpenMethod.GetInfoOfThisAssembly:
                        result = GetAssemblyInfo();
                        break;

                    // Получить параметр из клиента
                    case CrPlugin.OpenMethod.ReadSettings:
                        if (parameters == null || parameters.Count == 0)
                        {
                            Log.Error("Использование данного метода без параметров невозможно.");
                            break;
                        }

                        Log.InfoFormat("Для метода определены параметры :");
                        foreach (var par in parameters)
                        {
                            Log.InfoFormat("key : {0}, value {1}", par.Key, par.Value);
                        }
                        if (!parameters.ContainsKey("pluginName") || !parameters.ContainsKey("key"))
                            break;

                        try
                        {
                            // Both "pluginName" and "key" must be present. A missing key silently
                            // ends up as a null result.
                            result = _crpSettingsHelper.ReadSettings(parameters["pluginName"].ToString(), parameters["key"].ToString());
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        break;

                    // Проверить
                    case CrPlugin.OpenMethod.CheckPlugin:
                        if (parameters == null || parameters.Count == 0)
                        {
                            Log.Error("Использование данного метода без параметров невозможно.");
                            break;
                        }
                        Log.InfoFormat("Для метода определены параметры :");
                        foreach (var par in parameters)
                        {
                            Log.InfoFormat("key : {0}, value {1}", par.Key, par.Value);
                        }
                        if (!parameters.ContainsKey("pluginName"))
                            break;
                        try
                        {
                            // This lookup is case-sensitive against keys that are stored in lower
                            // case, whereas GetSettings below lowers the name first.
                            result = _pluginList.ContainsKey(parameters["pluginName"].ToString());
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        break;
                    // Список настроек
                    case CrPlugin.OpenMethod.GetSettings:
                        if (parameters == null || parameters.Count == 0)
                        {
                            Log.Error("Использование данного метода без параметров невозможно.");
                            break;
                        }
                        Log.InfoFormat("Для метода определены параметры :");
                        foreach (var par in parameters)
                        {
                            Log.InfoFormat("key : {0}, value {1}", par.Key, par.Value);
                        }
                        if (!parameters.ContainsKey("pluginName"))
                        {
                            Log.Error("Необходимый параметр 'pluginName' отсутствует.");
                            break;
                        }
                        if (_pluginList == null)
                        {
                            Log.Error("Список плагинов не определен.");
                            break;
                        }
                        try
                        {
                            // An unknown plugin name throws KeyNotFoundException, which is caught
                            // and logged, and the result stays null.
                            result = (Dictionary<string, object>)_pluginList[parameters["pluginName"].ToString().ToLower()].GetSettings();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        break;
                    // Если не определили до этого метод
                    case CrPlugin.OpenMethod.Unknown:
                        // Возвращается null
                        break;

                    // Такой метод не существует, либо его нельзя вызывать для Клиента
                    default:
                        Log.ErrorFormat("Метод {0} невозможно вызывать из клиента.", method);
                        break;
                }

                if (result != null)
                {
                    Log.DebugFormat("Получен результат : {0}", result);
                }
                else
                {
                    Log.ErrorFormat("При вызове метода {0} клиента был получен пустой результат.", method);
                }

                Log.InfoFormat("**** Вызов метода {0} для клиента завершен ****", method);
                return result;

            }
            // Вызывают метод определенного плагина
            if (_pluginList == null)
                return null;
            // This indexer throws on an unknown name, but the check at the top already rejected
            // names that are not loaded.
            var plugin = _pluginList[pluginName];
            // Ищем метод
            object resultFromMethod = null;
            try
            {
                // The overload without parameters is used only when parameters is null. An empty
                // dictionary is still passed through to the plugin.
                if (parameters == null)
                {
                    resultFromMethod = plugin.CallMethodFromThisPlugin(method);
                }
                else
                {
                    resultFromMethod = plugin.CallMethodFromThisPlugin(method, parameters);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            if (resultFromMethod != null)
            {
                Log.InfoFormat("Был получен результат : {0}", resultFromMethod);
            }
            else
            {
                Log.ErrorFormat("При вызове метода {0} плагина {1} был получен пустой результат.", method, pluginName);
            }

            Log.InfoFormat("**** Вызов метода {0} для плагина {1} завершен ****", method, pluginName);
            return resultFromMethod;
        }

        /// <summary>
        ///     Возвращает json с необходимой информацией о данном приложении
        /// </summary>
        private static object GetAssemblyInfo()
        {
            dynamic assemblyAttributes = new JObject();
            assemblyAttributes.asmInfo = new JObject();
            assemblyAttributes.asmInfo.client = AboutBox.AssemblyVersion;
            // Для плагинов
            assemblyAttributes.asmInfo.plugins = new JArray();
            foreach (var entry in _pluginList.Where(entry => entry.Value != null))
            {
                // Информация о плагине
                dynamic thisPlugin = new JObject();
                thisPlugin.plugin = new JObject();
                // The JObject created just before is replaced at once by the name-and-version
                // string, so "plugin" ends up as a plain string value.
                thisPlugin.plugin = entry.Value.NameAndVersion;

                // Список сборок плагина
                assemblyAttributes.asmInfo.plugins.Add(thisPlugin);
            }
            // Для остальных сборок (system, etc.)
            assemblyAttributes.asmInfo.assemblies = new JArray();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < assemblies.Length; i++)
            {
                try
                {
                    dynamic asmInfo = new JObject();
                    asmInfo.asembly = new JObject();
                    asmInfo.asembly = assemblies[i].FullName;
                    assemblyAttributes.asmInfo.assemblies.Add(asmInfo);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            return assemblyAttributes;
        }

        /// <summary>
        ///     Возвращает настройки клиента в формате json
        /// </summary>
        /// <returns></returns>
        public string GetClientSettings()
        {
            dynamic document = new JObject();
            document.Settings = new JArray();
            // Перебираем по ключам
            foreach (SettingsProperty setting in Settings.Default.Properties)
            {
                // Every value is converted to a string. proxyUser and proxyPassword are masked
                // only when non-empty, so an empty value is reported as empty.
                var value = Settings.Default[setting.Name].ToString();
                if (setting.Name == "proxyPassword" || setting.Name == "proxyUser")
                {
                    if (!string.IsNullOrEmpty(value))
                        value = "*******";
                }

                JObject element = new JObject();
                element["key"] = setting.Name;
                element["value"] = value;
                document.Settings.Add(element);
            }

            return document.ToString();
        }

        /// <summary>
        ///     Метод обновляет контроллы по настройкам, которые получены от плагинов
        /// </summary>
        public void UpdateSettingsControls()
        {
            Controls = new Dictionary<string, Control>();
            foreach (var entry in _pluginList)
            {
                // The same Title key can be added twice, once for a panel and once for a tab
                // control, and the second Add would throw on the duplicate key. MaxHeight and
                // MaxWidth only grow and are never reset between calls.
                var control = entry.Value.GettingsPanel();
                if (control != null)
                {
                    Controls.Add(entry.Value.Title, control);
                    if (control.Height > MaxHeight)
                        MaxHeight = control.Height;
                    if (control.Width > MaxWidth)
                        MaxWidth = control.Width;
                }

                var tabControl = entry.Value.GettingsTabControl();
                if (tabControl != null)
                {
                    Controls.Add(entry.Value.Title, tabControl);
                    if (tabControl.Height > MaxHeight)
                        MaxHeight = tabControl.Height;
                    if (tabControl.Width > MaxWidth)
                        MaxWidth = tabControl.Width;
                }
            }
        }

        /// <summary>
        ///     Метод проверяет состояние метода перед выполнением, были ли переданы необходимые параметры
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="methodName">Имя метода в плагине</param>
        /// <param name="parameters">Параметры для метода</param>
        /// <param name="isWeb">Вызываемый метод - Веб метод?</param>
        public CheckStatus CheckMethodStatus(string pluginName, string methodName, Dictionary<string, string> parameters,
            bool isWeb)
        {
            // Проверяем загрузился ли данный плагин
            if (!_pluginList.ContainsKey(pluginName))
            {
                // Указанный плагин не загружен
                return CheckStatus.PluginMissing;
            }
            // Проверяем, указанная функция существует в загруженном плагине?
            List<string> requiredParameters;
            if (isWeb)
            {
                // Если пытаются выполнить некорректный веб метод
                if (!_pluginList[pluginName].GetWebFunctionList().ContainsKey(methodName))
                {
                    return CheckStatus.MethodMissing;
                }
                // Ищем требуемые аргументы
                requiredParameters = _pluginList[pluginName].GetWebFunctionList()[methodName];
            }
            else
            {
                // Если пытаются выполнить некорректный обычный метод
                if (!_pluginList[pluginName].GetFunctionList().ContainsKey(methodName))
                {
                    return CheckStatus.MethodMissing;
                }
                // Ищем требуемые аргументы
                requiredParameters = _pluginList[pluginName].GetFunctionList()[methodName];
            }

            // Проверяем были ли переданы все необходимые параметры?
            return requiredParameters.Any(par => !parameters.ContainsKey(par) || string.IsNullOrWhiteSpace(parameters[par]))
                ? CheckStatus.NotEnoughParameters
                : CheckStatus.Ok;
        }

        /// <summary>
        ///     Запускает обработку команд из http-запроса, веб-запроса и формы
        /// </summary>
        /// <param name="pluginName">Имя плагина-обработчика</param>
        /// <param name="methodName">Имя метода, который будет вызыван в плагине</param>
        /// <param name="parameters">Параметры для метода</param>
        /// <param name="isWeb">Вызова метода плагина пришел извне</param>
        /// <param name="changeIcon">Менять ли иконку приложения</param>
        public CrResult ExecuteMethod(string pluginName, string methodName, Dictionary<string, string> parameters,
            bool isWeb, bool changeIcon)
        {
            var result = new CrResult(-1,string.Format("При выполнении функции {0} плагина {1} возникла ошибка", methodName, pluginName));

            if (!_pluginList.ContainsKey(pluginName))
            {
                var error = string.Format("Плагин {0} не найден.", pluginName);
                Log.Error(error);

                result.Data = error;
                return result;
            }

            // Method names match enum names exactly, case-sensitively. An unmatched name becomes
            // the enum's default value and is still passed on to OnExecute.
            var method = DetectMethod(methodName);

            try
            {
                // выполняем
                result = _pluginList[pluginName].OnExecute(method, parameters, isWeb) as CrResult;
            }
            catch (Exception ex)
            {
                Log.Error(result.Message, ex);
                // The exception message is returned in Data along with the preset error code -1.
                // On success, the plugin's own CrResult replaces this default.
                result.Data = ex.Message;
            }


            // Inform client
            _visualLayer?.RemoveActiveIcon();

            return result;
        }

        /// <summary>
        /// Разбирает pipe-запрос
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="methodName"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public CrResult ExecutePipeRequest(string pluginName, string methodName, Dictionary<string, string> pars)
        {
            var result = new CrResult(-1, string.Format("При выполнении функции {0} плагина {1} возникла ошибка", methodName, pluginName));

            if (!_pluginList.ContainsKey(pluginName)
                || !(_pluginList[pluginName] is IPipeMessageListener))
            {
                var error = string.Format("Плагин {0} не найден.", pluginName);
                Log.Error(error);

                result.Data = error;
                return result;
            }

            // Pipe calls match method names without regard to case. The value Unknown, which is
            // also the result of a failed match, is rejected before the plugin is called.
            var method = DetectMethod(methodName, StringComparison.OrdinalIgnoreCase);
            if (method == CrPlugin.SelreRaOperationEnum.Unknown)
            {
                var error = $"Функция \"{methodName}\" не обнаружена";

                Log.Error(error);

                return new CrResult(-1, error);
            }


            return ((IPipeMessageListener) _pluginList[pluginName]).ReceivePipeMessage(method, pars);
        }

        private static CrPlugin.SelreRaOperationEnum DetectMethod(string methodName, StringComparison stringComparison = StringComparison.Ordinal)
        {
            // FirstOrDefault returns the enum's zero value when nothing matches, so Unknown is
            // presumably zero, since the pipe check relies on that.
            return Enum.GetValues(typeof(CrPlugin.SelreRaOperationEnum))
                .Cast<CrPlugin.SelreRaOperationEnum>()
                .FirstOrDefault(item => item.ToString().Equals(methodName, stringComparison));
        }

        public void StartPipeServer()
        {
            try
            {
                CrNamedPipeServer.Instance().Start(this);
            }
            catch (Exception e)
            {
                var message = "Не удалось запустить Pipe Server. Для помощи обратитесь к администратору";
                Log.Error(message, e);
                _visualLayer?.ShowBalloonTip("Pipe Server", message, ToolTipIcon.Warning);
            }
        }

        public void StopPipeServer()
        {
            CrNamedPipeServer.Instance()?.Stop();
        }

        public void StopServers()
        {
            try
            {
                StopCryptoServer();
            }
            catch (Exception)
            {
                // ignored
            }
            try
            {
                StopPipeServer();
            }
            catch (Exception)
            {
                // ignored
            }
            foreach (var plugin in _pluginList?.Values ?? Enumerable.Empty<CrPlugin>())
            {
                try
                {
                    plugin.OnStop();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        ///     Стартует криптографический сервер
        /// </summary>
        public void StartCrHttpServer()
        {
            Log.Info("Запуск криптографического сервера");

            if (Settings.Default.enableHTTPServer)
            {
                if (_crHttpServer == null)
                {
                    // The server object is built once and reused. A later call only restarts it if
                    // it is not running, with the port and _enableHttps as they are at that
                    // moment.
                    _crHttpServer = new CrHttpServer((int)Settings.Default.port, this);
                    if (_crHttpServer != null)
                    {
                        _crHttpServer.Timeout = Convert.ToInt32(Settings.Default.timeOut);
                        _crHttpServer.DelayListen = Convert.ToInt32(Settings.Default.delayListen);
                        try
                        {
                            _crHttpServer.Start(Convert.ToInt32(Settings.Default.port), _enableHttps);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
                else
                {
                    if (!_crHttpServer.IsStarted())
                    {
                        var port = Convert.ToInt32(Settings.Default.port);
                        try
                        {
                            _crHttpServer.Start(port, _enableHttps);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                    }
                }
            }

            _visualLayer?.RemoveActiveIcon();
        }

        /// <summary>
        ///     Останавливает поток криптографического сервера
        /// </summary>
        public void StopCryptoServer()
        {
            Log.Info("Остановка криптографического сервера");

            // Если сервер запущен
            if (_crHttpServer != null)
            {
                try
                {
                    _crHttpServer.Stop();
                    _crHttpServer.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            // The field is cleared even when Stop or Dispose threw, so the next start builds a
            // fresh server.
            _crHttpServer = null;
            var icon = new ActiveIcon("Crypto+DE", Resources.gray);
            _visualLayer?.AddActiveIcon(icon);
        }

        /// <summary>
        ///     Сохраняет настройки плагинов
        /// </summary>
        public void SavePluginSettings()
        {
            try
            {
                //запускает методы SaveSettingFromForm для каждого плагина
                var sortedPlugin = _pluginList.OrderBy(key => key.Value.OrderNumber);
                foreach (var entry in sortedPlugin)
                {
                    Log.InfoFormat("Сохранение настроек плагина {0}.", entry.Key);
                    entry.Value.SaveSettingsFromForm();
                }
            }
            catch (OperationCanceledException)
            {
                Log.Warn("Пользователь отменил сохранение настроек плагинов");
            }
        }

        /// <summary>
        ///     Метод возвращает значение высоты для окна настроек, равное размерам максимальной панели этого окна
        /// </summary>
        public int GetMaxHeight()
        {
            return MaxHeight;
        }

        /// <summary>
        ///     Метод возвращает значение ширины для окна настроек, равное размерам максимальной панели этого окна
        /// </summary>
        public int GetMaxWidth()
        {
            return MaxWidth;
        }

        /// <summary>
        ///     Метод возвращает контролы для построения панели с настройками плагинов
        /// </summary>
        public Dictionary<string, Control> GetControls()
        {
            return Controls;
        }

        /// <summary>
        ///     Метод возвращает загруженные плагины
        /// </summary>
        public string[] GetPluginDescriptionsStrings()
        {
            return PluginDescriptionsStrings;
        }

        /// <summary>
        ///     Метод сбрасывает настройки плагинов на значения по умолчанию
        /// </summary>
        public void ResetSettings()
        {
            foreach (var plugin in _pluginList)
            {
                plugin.Value.ResetSettings();
            }
        }

        /// <summary>
        /// Установка параметров ручной установки прокси в зависимости от настроек клиента
        /// </summary>
        public void UpdateDefaultProxy()
        {
            if (Settings.Default.useProxy)
            {
                try
                {
                    var proxy = WebRequest.GetSystemWebProxy();
                    // The system proxy is used here, with the lookup only serving to log which
                    // proxy applies. Credentials are set only when a user name is configured, and
                    // any failure falls back to no proxy at all.
                    Log.WarnFormat("Включено использование прокси-сервера: {0}", proxy.GetProxy(new Uri("http://www.google.com")));
                    // задаем авторзованный прокси
                    if (!string.IsNullOrEmpty(Settings.Default.proxyUser))
                    {
                        proxy.Credentials = new NetworkCredential(Settings.Default.proxyUser, Settings.Default.proxyPassword);
                        Log.WarnFormat("Логин: {0}", Settings.Default.proxyUser);
                    }

                    WebRequest.DefaultWebProxy = proxy;

                }
                catch (Exception ex)
                {
                    Log.Error("Во время изменения настроек прокси произошла ошибка", ex);
                    WebRequest.DefaultWebProxy = null;

                }
            }
            else
            {
                WebRequest.DefaultWebProxy = null;
                Log.InfoFormat("Использование прокси-сервера отключено");
            }
        }

        /// <summary>
        /// Получение информации о плагинах в виде json объекта
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, JObject> GetPluginsInfo()
        {
            // {"plugin_name":{"params":{},"filesInfo":{"files":[{"fileInfo":{"hash":"xx","name":"xxx","version":"xxx"}},{"fileInfo":{"hash":"xx","name":"xxx","version":"xxx"}}]}}}}
            var pluginsInfo = new Dictionary<string, JObject>();

            // Получилось создать список загруженных плагинов
            if (_pluginList == null)
                return pluginsInfo;

            // Перебираем список всех установленных плагинов
            foreach (var entry in _pluginList)
            {
                Log.InfoFormat("Построение JSON с данными о плагине {0}", entry.Key);


                // Получаем информацию о файловой структуре с помощью рефлексии
                dynamic filesInfo = new JObject();
                // Нужно перейти к каждому файлу сборки и получить из него данные если это плагин
                JArray fileStructure = null;
                try
                {
                    // Each part of the JSON is gathered in its own try block. A failure leaves
                    // that part null, and the plugin is still reported with its remaining parts.
                    fileStructure = entry.Value.GetFileStructure(entry.Value.GetType());
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Ошибка при получении данных о файловой структуре плагина {0}", entry.Key);
                    Log.Error(ex);
                }

                if (fileStructure != null)
                {
                    Log.InfoFormat("Получены данные о файловой структуре плагина {0}", entry.Key);
                }

                filesInfo.files = fileStructure;


                // Получаем информацию о параметрах плагина
                JToken parameters = null;
                try
                {
                    parameters = JObject.Parse(entry.Value.GetPluginParamsInfo());
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Ошибка при получении данных о настройках плагина {0}", entry.Key);
                    Log.Error(ex);
                }

                if (parameters != null)
                {
                    Log.InfoFormat("Получены данные о настройках плагина {0}", entry.Key);
                }

                // Получаем специальную информацию плагина
                JObject special = null;
                try
                {
                    special = entry.Value.GetSpecialInfo(entry.Value.GetType());
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при получении специальной ифнормации о плагине", ex);
                }

                if (special != null)
                {
                    Log.InfoFormat("Получены специальные данные плагина {0}", entry.Key);
                }

                // Пробуем построить json
                JObject json = null;
                try
                {
                    json = new JObject(
                        new JProperty("name", entry.Key),
                        new JProperty("filesInfo", filesInfo),
                        new JProperty("params", parameters),
                        new JProperty("special", special));
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Ошибка при построении JSON с данными о плагине {0}", entry.Key);
                    Log.Error(ex);
                }
                
                if (json != null)
                {
                    // Добавляем данные о плагине с ключом - название плагина
                    pluginsInfo.Add(entry.Key, json);
                    Log.InfoFormat("Информация о плагине {0} успешно добавлена", entry.Key);
                }
            }
            return pluginsInfo;
        }

        /// <summary>
        /// Сравнение установленных на клиенте плагинов и получ
        /// </summary>
        /// <param name="ldapPlugins"></param>
        public void ComparePlugins(List<LdapPlugin> ldapPlugins)
        {
            StringBuilder messageBuilder = new StringBuilder();
            Log.InfoFormat("Проверка обновлений из LDAP. Всего доступно обновлений: {0}", ldapPlugins.Count);

            foreach (var plugin in ldapPlugins)
            {
                if (!plugin.Enabled)
                {
                    Log.InfoFormat("Плагин {0} отключен. Пропускаем проверку версии", plugin.Cn);
                    continue;
                }
                // Disabled LDAP entries are skipped. A name that is not in _currentPlugins counts
                // as new and also triggers the restart prompt.
                if (_currentPlugins != null && _currentPlugins.ContainsKey(plugin.Cn))
                {
                    // Both version strings go through Version, so a malformed value throws out of
                    // this method and stops the checks for the remaining plugins. For example,
                    // "1.2" compared with "1.10" gives -1, which counts as an update.
                    var versionOld = new Version(_currentPlugins[plugin.Cn]);
                    var versionFromLdap = new Version(plugin.Version);
                    // Сравниваем версии
                    var compareResult = versionOld.CompareTo(versionFromLdap);
                    // Версия на клиенте старше обновлений в LDAP
                    if (compareResult > 0)
                    {
                        Log.InfoFormat("Версия плагина {0} старше версии из LDAP.", plugin.Cn);
                    }
                    else if (compareResult < 0)
                    {
                        // Запрашиваем перезагрузку
                        var message = string.Format("Обнаружена новая версия плагина {0}.", plugin.Cn);
                        Log.Info(message);
                        messageBuilder.AppendLine(message);
                    }
                    else
                    {
                        Log.Info(string.Format("Версия плагина {0} актуальна.", plugin.Cn));
                    }
                }
                else
                {
                    // Запрашиваем перезагрузку
                    var message = string.Format("Обнаружен ранее не загруженный плагин {0}.", plugin.Cn);
                    Log.Info(message);
                    messageBuilder.AppendLine(message);
                }
            }

            // Запрос перезапуска
            if (messageBuilder.Length > 0)
            {
                messageBuilder.AppendLine("Для обновления требуется выполнить перезапуск приложения, при этом все запущенные криптографические сессии будут разорваны.");
                messageBuilder.AppendLine();
                messageBuilder.AppendLine("При нажатии \"OK\" будет выполнено обновление.");
                messageBuilder.AppendLine("При Нажатии \"Отмена\" обновление будет выполнено при следующем запуске приложения.");
                DialogResult dialogResult = MessageBox.Show(messageBuilder.ToString(), "Внимание!", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                switch (dialogResult)
                {
                    case DialogResult.OK:
                        // The new process gets the "restart" argument, and this process exits at
                        // once with code 0, dropping any open sessions.
                        System.Diagnostics.Process.Start(Application.ExecutablePath, "restart");
                        Environment.Exit(0);
                        break;
                    case DialogResult.Cancel:
                        Log.Info("Пользователь отказался от перезапуска приложения для обновления");
                        break;
                }
            }
        }

        /// <summary>
        /// Возвращает словарь из уникальных имен плагинов и их настроек
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> ReadPluginsSettings()
        {
            Log.Info("Чтение текущих настроек.");

            var result = new Dictionary<string, string>();

            // Перебираем по ключам
            if (_pluginList == null)
            {
                return result;
            }

            foreach (var entry in _pluginList)
            {
                if (entry.Value != null)
                {
                    // Чтение настроек плагина
                    var parameters = entry.Value.GetPluginParamsInfo();
                    // Проверка
                    if (!string.IsNullOrWhiteSpace(parameters) && entry.Value.CommonName != null)
                    {
                        // Add throws if two plugins report the same CommonName.
                        result.Add(entry.Value.CommonName, parameters);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Установка настроек плагинов из данных LDAP
        /// </summary>
        /// <param name="document"></param>
        public void SetPluginsSettings(XmlNode document)
        {
            Log.Info("Производится установка значений настроек плагинов из LDAP.");
            // Перебираем по ключам
            foreach (var entry in _pluginList)
            {
                // Получаем настройки для плагина
                var result = GetSettingsFromXml(document, entry);
                // Plugins without a node or without entries are left untouched. Only those that
                // have settings get SetSettings with the value true.
                if (result == null || !(result.Count > 0)) continue;
                // Записываем в плагин
                entry.Value.SetSettings(result, true);
            }
            Log.Info("Установка настроек плагинов из LDAP завершена.");
        }

        /// <summary>
        /// Проверка LDAP файла с реестром и настройками на параметры, отключающие плагин
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public bool NeedDisablePlugin(XmlNode document)
        {
            //Перебираем по ключам
            foreach (var entry in _pluginList)
            {
                //Получаем настройки для плагина
                var result = GetSettingsFromXml(document, entry);

                // Any plugin whose settings contain enabled=false is enough to return true. A
                // value that is not a boolean makes Convert.ToBoolean throw.
                if (result != null && result.Count > 0 && result.ContainsKey("enabled") && !Convert.ToBoolean(result["enabled"])
                )
                {
                    return true;
                }
            }
            return false;
        }

        #region Приватные методы

        /// <summary>
        /// Событие запроса списка файлов хэшей от плагинов
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> OnGetHashFiles()
        {
            Log.Info("Поиск файлов хэшей для приложения и плагинов.");

            var result = new Dictionary<string, string>();

            string clientHashFile = null;
            string executablePath=null;
            try
            {
                executablePath = Path.GetDirectoryName(Application.ExecutablePath);
                if (executablePath != null)
                {
                    // Only the first *.crph file in the top folder is used. If there is none,
                    // First throws, the error is logged and the client entry is null.
                    clientHashFile = Directory.GetFiles(executablePath, "*.crph",
                        SearchOption.TopDirectoryOnly).First();
                    Log.InfoFormat("У приложения обнаружен файл {0}", clientHashFile);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }


            // The client entry is always present under the "client" key, even with a null path.
            // Every plugin also gets an entry, null when no hash file is found.
            result.Add(Client, clientHashFile);

            // Ищем путь к корневой папке с плагинами
            

            string pluginsPath = null;
            if (executablePath != null)
            {
                pluginsPath = Path.Combine(executablePath, PluginsDir);
            }

            foreach (var entry in _pluginList)
            {
                Log.InfoFormat("Поиск файла с хэшами для плагина {0}", entry.Key);

                string pluginHashFile = null;
                if (pluginsPath != null)
                {
                    var fullPluginPath = Path.Combine(pluginsPath, entry.Value.GetPluginDirectory());

                    try
                    {
                        pluginHashFile = Directory.GetFiles(fullPluginPath, "*.crph",
                            SearchOption.TopDirectoryOnly).First();

                        Log.InfoFormat("Найден файл {0}", pluginHashFile);
                        result.Add(entry.Key, pluginHashFile);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                Log.ErrorFormat("Не удалось найти файл для плагина {0}", entry.Key);
                result.Add(entry.Key, null);
            }

            return result;
        }

        /// <summary>
        /// Возвращает настройки для определенного плагина из XML файла
        /// </summary>
        /// <param name="document">XML файл с настройками</param>
        /// <param name="entry">Плагин</param>
        /// <returns>Словарь с настройками</returns>
        private Dictionary<string, object> GetSettingsFromXml(XmlNode document,
            KeyValuePair<string, CrPlugin> entry)
        {
            // Returns null for an empty document or a missing or empty plugin node. Returns an
            // empty dictionary when there is no Settings element.
            if (!document.HasChildNodes)
            {
                return null;
            }

            var parametersDictionary = new Dictionary<string, object>();

            // Ищем настройки
            var settings = document.SelectSingleNode("Settings");
            if (settings != null)
            {
                var plugins = settings.SelectSingleNode(entry.Key.ToLower());
                if (plugins == null)
                {
                    return null;
                }

                var nodeList = plugins.ChildNodes;
                if (nodeList.Count <= 0)
                {
                    return null;
                }

                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes != null)
                    {
                        // Each child node must carry both key and value attributes, or the indexer
                        // yields null and this throws. Comments and text nodes have Attributes set
                        // to null and are skipped.
                        var key = node.Attributes["key"].Value;
                        var value = node.Attributes["value"].Value;
                        // A repeated key inside one plugin's node throws on Add.
                        parametersDictionary.Add(key, value);
                    }
                }
            }

            return parametersDictionary;
        }

        /// <summary>
        ///     Возвращает список путей к файлам, которые обрабатываются методами плагинов
        /// </summary>
        /// <returns></returns>
        public List<string> GetPluginFiles()
        {
            return _pluginList.Select(entry => entry.Value.GetFilesPath()).ToList();
        }

        /// <summary>
        ///     Строит меню для клиента
        /// </summary>
        /// <param name="loadEnabled">Загружать ли отключенные плагины, либо отключить их после загрузки?</param>
        /// <returns></returns>
        private List<CrMenuItem> BuildMenu(bool loadEnabled)
        {
            var listElements = new List<CrMenuItem>();
            // _pluginList is static and rebuilt here from scratch. Every later call in this class
            // that touches _pluginList assumes this ran first, and most of them do not check it
            // for null.
            _pluginList = new Dictionary<string, CrPlugin>();

            // Путь к сборке клиента
            var executablePath = Path.GetDirectoryName(Application.ExecutablePath);

            string pluginDirPath = null;
            if (executablePath != null)
                pluginDirPath = Path.Combine(executablePath, PluginsDir);

            var files = new string[0];
            try
            {
                // Ищем файлы с расширением *.dll
                if (pluginDirPath != null)
                    files = Directory.GetFiles(pluginDirPath, "*.dll", SearchOption.AllDirectories);

                // Чистим каталог от ненужных файлов
                _pluginHelper.CleanDirectory(pluginDirPath, "*.PendingOverwrite");
            }
            catch (Exception ex)
            {
                Log.Error("Директория плагинов не существует", ex);
                // Возвращаем пустой список загруженных плагинов
                return listElements;
            }


            // Перебираем файлы
            foreach (var file in files)
            {
                Type type;
                string name;
                // Ищем в текущей сборке плагины
                if (_initHelper.FindPlugins(file, out name, out type)) continue;

                try
                {
                    // Если был найден тип плагина
                    // И плагин не был загружен ранее
                    if (type == null || _pluginList.ContainsKey(name.ToLower())) continue;
                    // Получаем экземпляр объекта CrPlugin
                    var plugin = (CrPlugin)Activator.CreateInstance(type);
                    if (loadEnabled)
                    {
                        // Получаем полное имя сборки для данного плагина
                        var asm = Assembly.GetAssembly(plugin.GetType()).GetName().ToString().Split(',')[0];
                        if (_currentPlugins.ContainsKey(asm))
                        {
                            plugin.SetEnabledValue(true);
                        }
                        else
                        {
                            Log.WarnFormat("Плагин {0} отключен.", asm);
                            continue;
                        }
                    }
                    // SetOrderNumber must run before the plugin is stored, because RunPlugins and
                    // SavePluginSettings sort by OrderNumber.
                    plugin.SetOrderNumber();
                    _pluginList.Add(name.ToLower(), plugin);

                    Log.InfoFormat("Подгрузка плагина {0}", type);
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при подгрузке плагинов", ex);
                    Log.Error("Список файлов в директории:");
                    if (pluginDirPath == null)
                        continue;
                    // This listing is inside the catch block, so an I/O error here is not caught
                    // and propagates out of BuildMenu.
                    foreach (var newFile in Directory.GetFiles(pluginDirPath, "*.*", SearchOption.AllDirectories))
                    {
                        Log.Error(newFile);
                    }
                }
            }

            // Лист сборок в домене
            var asmList = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var asmEntry in asmList)
            {
                Log.DebugFormat("Загружена сборка {0}", asmEntry.FullName);
            }

            // The returned menu list is always empty here. Init fills it later with each plugin's
            // menu items.
            return listElements;
        }


        #endregion
    }
}
