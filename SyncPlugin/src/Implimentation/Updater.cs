using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using NPOI.POIFS.Crypt;
using SyncPlugin.Abstract;
using CrPluginAPI.Abstract;
using System.Linq;
using System.Collections.Generic;
using SyncPlugin.Enums;
using CrPluginAPI;
using log4net;

using Timer = System.Timers.Timer;
using System.IO;
using System.Threading;

namespace SyncPlugin.Implimentation
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class Updater: IUpdater
    {

        #region Поля

        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        private readonly IDeInteraction _deInteraction;
        private readonly ILdapInteraction _ldapInteraction;
        private VisualDelegate _visualDelegate;
        private bool _alreadyRun;
        private Timer _timer;

        #endregion

        #region НажеПриведённые константы

        private const string CryptoUpdateService = "Crypto+ Update Service";
        private const string InstallerArguments = "/S /runAfterInstall -config=overwrite -installmode=pfr";

        #endregion

        private readonly SyncPlugin _syncPlugin;

        public Updater(IDeInteraction deInteraction, ILdapInteraction ldapInteraction, SyncPlugin syncPlugin)
        {
            _deInteraction = deInteraction;
            _ldapInteraction = ldapInteraction;
            _syncPlugin = syncPlugin;
        }

        /// <summary>
        /// Этот метод является точкой входа, именно он начинает работу
        /// </summary>
        public void ExecuteUpdate()
        {
            Log.Info("Начинается синхронизация с LDAP.");
            // This flag is the only guard against overlapping syncs. It is set here on the
            // caller's thread and cleared in the finally block of Syncronize, so a second call
            // made before the running sync finishes is refused.
            if (_alreadyRun)
            {
                Log.Error("Синхронизация уже запущена!");
                // This method and the others called from the timer use _visualDelegate without a
                // null check, so SetVisualDelegate must be called before the first timer tick or
                // manual call.
                _visualDelegate.OnShowBaloonTip("Ошибка",
                    "Синхронизация уже запущена!", ToolTipIcon.Error);
                return;
            }
            _alreadyRun = true;

            try
            {
                var thread = new Thread(Syncronize)
                {
                    IsBackground = true,
                };

                // If the thread fails to start, the flag set above is never cleared, and every
                // later call is refused as already running.
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при запуске потока синхронизации с LDAP для отправки данных о компьютере.", ex);
                _visualDelegate.OnShowBaloonTip("Ошибка", "Ошибка при запуске синхронизации", ToolTipIcon.Error);
            }
   }

        /// <summary>
        /// Метод синхронизации
        /// </summary>
        private void Syncronize()
        {
            try
            {
                // The sync start time is stored before any checks, so it changes even when the
                // sync fails. It is written to disk only by SaveLastSyncResult.
                Properties.Settings.Default.lastSyncDate = DateTime.Now.ToString("G");
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при сохранении настроек", ex);
            }

            try
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.syncUrl))
                {
                    throw new Exception("Не указан адрес LDAP-сервера, проверьте настройки плагина синхронизации");
                }

                if (!_ldapInteraction.CheckConnect())
                {
                    throw new Exception("Не удалось подключиться к LDAP-серверу. Обратитесь к администратору для проверки лога приложения");
                }

                if (_deInteraction == null)
                {
                    throw new Exception("Отсутствует объект для синхронизации. Обратитесь к администратору для проверки лога приложения");
                }

                // The update check runs before registration. If the user agrees to update and the
                // installer starts, the process exits here and the rest of the sync does not run.
                CheckAppUpdate();

                RegActStatus regActivateResult = _deInteraction.RegisterAndActivate(Properties.Settings.Default.uid, Properties.Settings.Default.checkSum);
                Log.DebugFormat("Получен результат : {0}", regActivateResult);
                // Only successful activation or a correct checksum lets the sync continue; any
                // other status ends it with an error.
                switch (regActivateResult)
                {
                    case RegActStatus.ActSuccess:
                    case RegActStatus.CorrectCheckSum:
                        // If the client sync fails, none of the steps after it run. Failures
                        // inside the later steps are logged inside those steps and do not stop the
                        // sync.
                        if (!_deInteraction.ClientSync(true))
                        {
                            throw new Exception("Не удалось синхронизироваться с LDAP");
                        }

                        _ldapInteraction.TaskExecute(true);

                        SetLdapSettings();

                        SendComputerInfo();

                        SendUserInfo();

                        SendSettings();

                        Log.Info("Все операции по синхронизации завершены.");
                        var message = "Синхронизация с каталогом успешно завершена";
                        _visualDelegate?.OnShowBaloonTip("Синхронизация", message, ToolTipIcon.Info);
                        SaveLastSyncResult(message);
                        break;

                    default:
                        throw new Exception("Пользователь не может синхронизиоваться с хранилищем, пока активация не завершится корректно.");
                }
            }
            catch (Exception ex)
            {
                var message = "Не удалось выполнить синхронизацию. " + ex.Message;
                Log.Error(message, ex);
                _visualDelegate?.OnShowBaloonTip("Синхронизация", message, ToolTipIcon.Error);
                SaveLastSyncResult(message);
            }
            finally
            {
                // Clearing the flag in finally lets the next sync start even after an exception.
                _alreadyRun = false;
            }
        }

        private static void SaveLastSyncResult(string result)
        {
            try
            {
                Properties.Settings.Default.lastSyncResult = result;
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при сохранении настроек", e);
            }
        }

        /// <summary>
        /// Создает объект типа XmlDocument в котором лежат настройки агента. Загружает полученные из LDAP настройки
        /// и перезаписывает текущие на полученные. Обновляет текущие настройки агента
        /// </summary>
        private void SetLdapSettings()
        {
            if (Properties.Settings.Default.disableApplyLdapSetting)
            {
                Log.Warn("Применение настроек из LDAP отключено. Настройки не будут применены");
                return;
            }

            Log.Info("Начинает получение настроек из LDAP.");
            XmlDocument ldapSettings = _ldapInteraction.GetSettings();
            if (ldapSettings == null)
            {
                Log.Error("Настройки из LDAP не были загружены.");
                return;
            }

            Log.DebugFormat("Настройки из LDAP (xml): {0}", ldapSettings.InnerXml);

            try
            {
                Type clientType = GetClientAssembly();
                object objClientType = Activator.CreateInstance(clientType);
                object[] methodArgs = { ldapSettings };
                // The client type is reached by reflection, by member name. NeedDisablePlugin is
                // asked before the settings are applied, so its answer reflects the state before
                // SetPluginsSettings changes it.
                bool needDisablePlugin = (bool)clientType.GetMethod("NeedDisablePlugin").Invoke(objClientType, methodArgs);
                clientType.GetMethod("SetPluginsSettings").Invoke(objClientType, methodArgs);

                if (needDisablePlugin)
                {
                    _visualDelegate.OnShowBaloonTip("Синхронизация с каталогом", "Для применения настроек необходимо перезапустить приложение.", ToolTipIcon.Info);
                }

            }
            catch (Exception e)
            {
                Log.Error("Ошибка при обращении к клиенту.", e);
            }
        } 

        private void SendSettings()
        {
            Dictionary<string, string> values;
            try
            {
                Type clientType = GetClientAssembly();
                MethodInfo methodInfo = clientType.GetMethod("ReadPluginsSettings");
                object objClientType = Activator.CreateInstance(clientType);
                values = (Dictionary<string, string>)methodInfo.Invoke(objClientType, null);
            }
            catch (Exception e)
            {
                Log.Error($"Ошибка при обращении к библиотеке клиента.", e);
                return;
            }
            // If the client library cannot be reached, no settings are sent at all, not even an
            // empty set.
            _ldapInteraction.SendSettings(values);
        }

        private void SendUserInfo()
        {
            _ldapInteraction.SendUserInfo();
        }

        /// <summary>
        /// Проверка наличия обновленной версии агента
        /// </summary>
        private void CheckAppUpdate()
        {
            Log.Info("Выполняется проверка наличия новых версий приложения");

            var lastVersion = _ldapInteraction.GetLastAppVersion();

            // A null version from the server means no update is offered.
            if (lastVersion == null) return;
            Log.InfoFormat("Последняя версия программы на сервере: {0}", lastVersion);

            // определим текущую версию
            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version 
                                 ?? Assembly.GetCallingAssembly().GetName().Version;
            Log.InfoFormat("Текущая версия: {0}", currentVersion);

            // если версия последняя -- то обновление отменяется
            if (currentVersion >= new Version(lastVersion))
            {
                Log.Info("Обновление программы не требуется");
                return;
            }

            // иначе - предлагаем обновиться пользователю
            Log.Info("Обнаружена новая версия программы, ожидается подтвеждение обновления пользователем");

            if (MessageBox.Show(String.Format("Обнаружена новая версия программы: {0}.\r\nВыполнить обновление программы?", lastVersion),
                    @"Crypto+ DE",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
            {
                Log.Info("Пользователь отказался от выполнения обновления");
                return;
            }
            
            UpdateApplication(lastVersion); //установка новой версии
        }

        private void UpdateApplication(string installerVersion)
        {
            string tmpInstallerFilename = null;

            #region Обновление

            try
            {
                byte[] installer = null;
                byte[] sign = null;
                string strSign = null;

                // ------------- А ТЕПЕРЬ БУДЕМ ОБНОВЛЯТЬСЯ -------------------

                // загружаем файл обновления из LDAP
                try
                {
                    sbyte[] installerSigned;
                    sbyte[] signature;

                    // загрузим устанооочный пакет и его ЭП
                    _ldapInteraction.LoadInstaller(installerVersion, out installerSigned, out signature);

                    // всё ли хорошо с файлами установочного пакета?
                    if (installerSigned == null || installerSigned.Length == 0)
                        throw new Exception("Не удалось загрузить дистрибутив");

                    if (signature == null ||signature.Length == 0)
                        throw new Exception("Не удалось загрузить ЭП дистрибутива");

                    // сохраним полученные данные в массив
                    installer = (byte[])(object)installerSigned;

                    // и во временный файл для проверки ЭП
                    tmpInstallerFilename = Path.ChangeExtension(Path.GetTempFileName(), null) + "_CryptoPlusDESetup_" + installerVersion + ".exe";
                    File.WriteAllBytes(tmpInstallerFilename, installer);

                    // дополнительно сохраним ЭП
                    sign = (byte[])(object)signature;

                    strSign = System.Text.Encoding.UTF8.GetString(sign);
                }
                catch (Exception ex)
                {
                    throw new Exception("Ошибка при загрузке новой версии приложения: " + ex.Message, ex);
                }

                // проверим наличие ЭП у пакета
                if (!_syncPlugin.VerifySign(2, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tmpInstallerFilename)), 0, strSign, CryptoUpdateService))
                    throw new Exception(
                        @"Обновление приложения невозможно. Проверка ЭП не пройдена или значение имени сертификата, с помощью которого сформирована ЭП, отличается от CN/UnstructuredName = ""Crypto+ Update Service""");

                Log.Info("Запуск приложения");
                Process.Start(tmpInstallerFilename, InstallerArguments);
                // The process exits right after starting the installer, so the installer can
                // overwrite this program's files. The temp file is not deleted on this path.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                //удаляем за собой исполнняемый файл
                if (File.Exists(tmpInstallerFilename))
                {
                    try
                    {
                        File.Delete(tmpInstallerFilename);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Ошибка при удалении временного файла: " + tmpInstallerFilename, e);
                    }
                }
                Log.Error("Ошибка при обновлении приложения", ex);
                _visualDelegate.OnShowBaloonTip("Обновление приложения", ex.Message, ToolTipIcon.Error);
            }
            #endregion ------------- А ТЕПЕРЬ БУДЕМ ОБНОВЛЯТЬСЯ -------------------------
        }

        /// <summary>
        /// Проверяет список плагинов на LDAP-сервере. Если есть плагины для установки/обновления - передает информацию в клиентскую библиотеку.
        /// </summary>
        private void CheckPluginsUpdates()
        {
            Log.Info("Выполняется проверка наличия новых версий плагинов в LDAP.");

            List<LdapPlugin> serverPlugins = _deInteraction.GetPluginList();

            // A null or empty plugin list skips the client call but still logs that the check is
            // complete.
            if (serverPlugins != null && serverPlugins.Count > 0)
            {
                foreach (LdapPlugin plugin in serverPlugins)
                {
                    Log.InfoFormat("Получена информация о плагине {0}.", plugin.Cn);
                }
                try
                {
                    //запускаем сравнение информации о плагинах на сервере и локально потом установку по результатам.
                    Type clientType = GetClientAssembly();
                    MethodInfo method = clientType.GetMethod("ComparePlugins");
                    object objClientType = Activator.CreateInstance(clientType);
                    object[] methodArgs = { serverPlugins };
                    Log.Info("Информация о плагинах передана в клиент.");
                    method.Invoke(objClientType, methodArgs);
                }
                catch (Exception e)
                {
                    Log.Error($"Ошибка при обращении к библиотеке клиента.", e);
                    return;
                }
            }
            Log.Info("Проверка наличия новых версий плагинов в LDAP завершена.");
        }

        private static Type GetClientAssembly()
        {
            // First throws if no loaded assembly's name contains the text, and GetType returns
            // null if the type is missing. Every caller wraps this call in try/catch.
            return AppDomain.CurrentDomain.GetAssemblies().First(asm => asm.FullName.Contains("Crypto+DE")).GetType("CrClient.CrManager");
        }


        /// <summary>
        /// Передача информации о компьютере в LDAP
        /// </summary>
        private void SendComputerInfo()
        {
            Log.Info("Выполняется отправка данных о компьютере в LDAP.");
            // A false result is only logged; the sync goes on to the next step.
            if (_deInteraction.SendComputerInfo(LdapInteraction.Cid))
            {
                Log.Info("Отправка данных о компьютере в LDAP успешно завершена.");
            }
            else
            {
                Log.Error("При отправке данных о компьютере в LDAP произошла ошибка.");
            }
        }

        /// <summary>
        /// Событие при завершении отсчета таймера запускает обновление
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="elapsedEventArgs"></param>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // The timer keeps running even when scheduling is turned off; each tick checks the
            // setting, so enabling it again takes effect without restarting the timer.
            if (!Properties.Settings.Default.enableSchedule)
            {
                return;
            }
            ExecuteUpdate();
        }

        public void StartTimer()
        {
            int timerInterval;
            if (Properties.Settings.Default.timeOut > 0)
            {
                timerInterval = (int) Properties.Settings.Default.timeOut;
            }
            else
            {
                timerInterval = 120;
            }

            // The Elapsed handler is attached only when the timer is first created, so calling
            // StartTimer again only restarts it with the new interval instead of adding a second
            // handler.
            if (_timer == null)
            {
                _timer = new Timer();
                _timer.Elapsed += TimerOnElapsed;
                _timer.AutoReset = true;
            }
            else
            {
                _timer.Stop();
            }
            // timeOut is in minutes; the interval is in milliseconds, so the default of 120 gives
            // 120*1000*60 = 7,200,000 ms (two hours). AutoReset makes the timer fire repeatedly
            // until stopped.
            _timer.Interval = timerInterval*1000*60;
            _timer.Start();
        }

        public bool IsAlreadyRun()
        {
            return _alreadyRun;
        }

        public void SetVisualDelegate(VisualDelegate visualDelegate)
        {
            _visualDelegate = visualDelegate;
        }
    }
}
