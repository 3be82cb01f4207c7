/*
 * Refreshes certificates and their CRL and OCSP data in the current user's My, CA and Root stores
 * by asking the "syncplugin" plugin, through the action delegate, to update each certificate.
 * UpdateFromRegistry sets IsActive to block re-entry and records the attempt time in user
 * settings. It then asks the same plugin whether LDAP is enabled and falls back to the injected
 * registry updater when it is not. With LDAP on, it opens the three stores, resets the plugin
 * cache, and runs UpdateStore over each store on a background thread while pumping the UI message
 * loop. Outcomes are reported through balloon tips, the log, the saved lastUpdateResult setting
 * and a CrResult code of 0 or -1.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using log4net;
using System.Security.Cryptography.X509Certificates;
using UpdatePlugin.Abstract;
using System.Threading;
using System.Windows.Forms;
using System.Net.Security;

namespace UpdatePlugin.Implementation
{
    public class LdapUpdater : IUpdater
    {
        /// <summary>
        /// Логгер
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatePlugin));
        
        /// <summary>
        /// Делегат для интеграции с UI
        /// </summary>
        private readonly VisualDelegate _visualDelegate;
        /// <summary>
        /// Делегат для работы с плагином CrPlugIn
        /// </summary>
        private readonly ICryptoDelegate _cryptoDelegate;
        /// <summary>
        /// Название приложения
        /// </summary>
        private readonly string _title;
        /// <summary>
        /// Делегат для безопасного вызова методов не в текущем потоке
        /// </summary>
        private readonly ActionDelegate _actionDelegate;

        /// <summary>
        /// Expected update status
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Updater used as a fallback for updating from the registry
        /// </summary>
        private readonly Updater _registryUpdater;

        public string RegistryPath { get; set; }

        /// <summary>
        /// registryUpdater is optional; when it is null, an unreachable LDAP directory makes
        /// UpdateFromRegistry fail instead of falling back, and the check-config and TLS refresh is
        /// skipped.
        /// </summary>
        public LdapUpdater(ICryptoDelegate cryptoDelegate, VisualDelegate visualDelegate, string title,
            ActionDelegate actionDelegate, Updater registryUpdater = null)
        {
            _cryptoDelegate = cryptoDelegate;
            _visualDelegate = visualDelegate;
            _title = title;
            _actionDelegate = actionDelegate;
            _registryUpdater = registryUpdater;
        }

        /// <summary>
        /// Обновляет УЦ и CRL и OCSP из каталога
        /// </summary>
        public CrResult UpdateFromRegistry()
        {
            // A second call made while an update is running returns -1 and does no work; each
            // return below resets IsActive to false first.
            if (IsActive)
                return new CrResult(-1, "Обновление уже запущено.", string.Empty);
            
            IsActive = true;

            try
            {
                // The date is stored before availability is checked, so it changes even when the
                // update later fails; a failed save is only logged.
                Properties.Settings.Default.lastUpdateDate = DateTime.Now.ToString("G");
                Properties.Settings.Default.Save();
                Log.Info("Значение параметра lastUpdateDate обновлено.");
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при изменении параметра lastUpdateDate.", ex);
            }

            var available = IsAvailable();

            // Three outcomes follow: with no LDAP and no fallback the result is -1; with no LDAP
            // but a fallback, the registry updater's own result is returned unchanged; otherwise
            // the LDAP update proceeds.
            if (!available && _registryUpdater == null)
            {
                IsActive = false;
                return new CrResult(-1, "Обновление сертификатов и CRL невозможно. Отсутствует подключение к ldap-каталогу. Обратитесь к администратору для проверки работоспособности и доступности ldap-каталога.", string.Empty);
            }
            if (!available)
            {
                Log.Info($"Нет подключения к ldap. Будет произведена попытка обновление из реестра.");
                var result = _registryUpdater.UpdateFromRegistry();
                IsActive = false;
                return result;
            }
            var message = "Производится обновление сертификатов и CRL из ldap-каталога...";
            _visualDelegate.OnShowBaloonTip(_title, message, ToolTipIcon.Info, 0);
            Log.Info(message);
            
            // ldap
            try
            {
                // Even when LDAP is available, the registry updater, if present, still refreshes
                // check configuration and TLS; an exception here is logged and does not stop the
                // update.
                _registryUpdater?.UpdateCheckConfigAndTls();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // The CA and Root stores are passed into every UpdateStore call, so the plugin can
            // place issuer certificates there while updating any store.
            var caStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            var rootStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            var myStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            
            try
            {
                // If any Open throws, the error text is saved as lastUpdateResult, shown to the
                // user, and -1 is returned.
                myStore.Open(OpenFlags.ReadWrite);
                caStore.Open(OpenFlags.ReadWrite);
                rootStore.Open(OpenFlags.ReadWrite);
            }
            catch (Exception ex)
            {
                const string msg = "Обновление сертификатов и CRL невозможно. Не удалось открыть хранилище сертификатов пользователя. Обратитесь к администратору для проверки лога приложения.";
                Log.Error(msg, ex);

                Properties.Settings.Default.lastUpdateResult = msg;
                _visualDelegate.OnShowBaloonTip(_title, msg, ToolTipIcon.Error, 0);

                try
                {
                    Properties.Settings.Default.Save();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                
                IsActive = false;
                return new CrResult(-1, msg, string.Empty);
            }
            
            // Сброс кэша перед обновлением CRL и OCSP
            try
            {
                // The plugin cache is cleared before the per-certificate pass so that CRL and OCSP
                // data are fetched again; a failure is logged and the update continues.
                var parameters = new Dictionary<string, object>
                {
                    {"resetCache", true}
                };
                _actionDelegate.OnCallPluginMethod("syncplugin", CrPlugin.OpenMethod.ExecuteCommand, parameters);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // Запускает обновление в другом потоке, не блокируя UI

            var updateThread = new Thread(() =>
                {
                    // Stores are processed in the order My, CA, Root; only the My store is matched
                    // with updateBySubject set to false.
                    UpdateStore(myStore, caStore, rootStore);

                    UpdateStore(caStore, caStore, rootStore);

                    UpdateStore(rootStore, caStore, rootStore);
                }
            ) {Priority = ThreadPriority.BelowNormal};
            updateThread.Start();

            // The calling thread waits here but keeps processing window messages, so the UI stays
            // responsive; the stores are closed only after the worker thread has ended.
            while (updateThread.IsAlive)
            {
                Application.DoEvents();
            }

            myStore.Close();
            caStore.Close();
            rootStore.Close();

            GC.Collect();
            
            // Success is reported whatever the per-certificate outcomes were, because UpdateStore
            // only logs them.
            const string message2 = "Обновление сертификатов и CRL из ldap-каталога успешно завершено.";
            _visualDelegate.OnShowBaloonTip(_title, message2, ToolTipIcon.Info, 0);

            IsActive = false;

            Properties.Settings.Default.lastUpdateResult = message2;
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            
            return new CrResult((sbyte)0, message2, string.Empty);
        }

        /// <summary>
        /// Метод обновляет УЦ и CRL в хранилищах операционной системы
        /// </summary>
        private void UpdateStore(X509Store store, X509Store caStore, X509Store rootStore)
        {
            // One dictionary serves every certificate, and only "cert" is overwritten on each
            // pass. For example, a store named "my" gives updateBySubject false, while "CA" or
            // "Root" gives true.
            var parameters = new Dictionary<string, object>
            {
                {"caStore", caStore},
                {"rootStore", rootStore},
                {"updateBySubject", !"My".Equals(store.Name, StringComparison.OrdinalIgnoreCase)}
            };

            foreach (var certificate in store.Certificates)
            {
                parameters["cert"] = certificate;

                Log.InfoFormat("Выполняется поиск обновлений для сертификата {0}", certificate);

                try
                {
                    // A result that is not a bool becomes null and is only logged. An exception
                    // for one certificate is logged and the loop moves on to the next.
                    var updateResult = _actionDelegate.OnCallPluginMethod("syncplugin", CrPlugin.OpenMethod.ExecuteCommand, parameters) as bool?;
                    Log.InfoFormat("Результат обновления : {0}", updateResult);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Проверяет доступность ldap-каталога
        /// </summary>
        /// <returns>true, если ldap-каталог включен</returns>
        private bool IsAvailable()
        {
            try
            {
                var ldapInfo = _actionDelegate.OnCallPluginMethod("syncplugin", CrPlugin.OpenMethod.LdapGetInfo, null) as JObject;
                // The result is true only when the plugin returns a JObject whose ldapEnable
                // converts to true; if the cast throws, the exception is caught and LDAP is
                // treated as unavailable.
                if (ldapInfo != null && (bool)ldapInfo["ldapEnable"])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при получение информации о Ldap", ex);
            }

            return false;
        }
    }
}
