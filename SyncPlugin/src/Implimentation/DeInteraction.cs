using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using CrPluginAPI;
using log4net;
using Newtonsoft.Json.Linq;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using SyncPlugin.Forms;
using SyncPlugin.Properties;
using SyncPlugin.Structs;

namespace SyncPlugin.Implimentation
{
    public class DeInteraction : IDeInteraction
    {
        private ILdapInteraction _ldapInteraction;
        private readonly IMeInteraction _meInteraction;

        private readonly ActionDelegate _actionDelegate;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        /// <summary>
        /// Инициализирует класс и передает ссылки на объекты работающие с LDAP и MaxEdit.
        /// </summary>
        public DeInteraction(ILdapInteraction ldapInteraction, IMeInteraction meInteraction,
            ActionDelegate actionDelegate)
        {
            _actionDelegate = actionDelegate;
            _ldapInteraction = ldapInteraction;
            _meInteraction = meInteraction;
        }

        /// <summary>
        /// Список плагинов.
        /// </summary>
        private List<LdapPlugin> PluginList { get; set; }

        /// <summary>
        /// Синхронизация клиента.
        /// </summary>
        /// <param name="launchMethod">Способ синхронизации.</param>
        public bool ClientSync(bool launchMethod)
        {
            if (_ldapInteraction.SyncLdapRequest() == true)
            {
                Log.Info("Синхронизация включена.");

                // Синхронизация списка плагинов из LDAP
                PluginList = _ldapInteraction.PluginSync();

                // Синхронизация настроек из LDAP
                _ldapInteraction.SettingsSync();
            }

            return true;
        }

        /// <summary>
        /// Resolves the workstation user against the directory store and drives registration or
        /// activation. An empty uid falls back to the Windows account name from GetAdInfo. When the
        /// user already exists in the store, or activation fails, the choice dialog decides the
        /// outcome. Unknown is returned when the dialog gives no answer or no domain data could be
        /// read.
        /// </summary>
        public RegActStatus RegisterAndActivate(string uid, string checkSum)
        {
            if (string.IsNullOrWhiteSpace(uid))
            {
                Log.InfoFormat("У пользователя не определен uid, будет использовано имя текущего пользователя  - {0}",
                    Environment.UserName);

                JObject userInfo;

                try
                {
                    userInfo = (JObject) GetAdInfo();

                    if (userInfo == null)
                    {
                        return RegActStatus.NotDomenUser;
                    }

                    // The uid comes from GetAdInfo, which always seeds it with
                    // Environment.UserName. So the uid checked against the store is the login name
                    // even when the principal lookup resolves a different identity.
                    uid = userInfo["uid"].ToString();
                }
                catch (Exception ex)
                {
                    Log.Error("Не удалось получить информацию о пользователе из Active Directory.", ex);
                    // A failure to read domain data turns synchronization off in memory only;
                    // Settings.Default.Save is not called here.
                    Settings.Default.enabled = false;
                    return RegActStatus.SyncOff;
                }

                if (_ldapInteraction.CheckUser(uid))
                {
                    // The uid is stored before the dialog opens because the RegUid branch of
                    // ShowUserChoiceDialog reads Settings.Default.uid to overwrite the uid in the
                    // user data.
                    Settings.Default.uid = uid;
                    Log.WarnFormat(
                        "Пользователь {0} уже существует в LDAP, пользователю необходимо выбрать одно из предложенных действий.",
                        uid);
                    RegActStatus choise;
                    if (ShowUserChoiceDialog(DialogShowReason.RegError, userInfo, out choise))
                    {
                        switch (choise)
                        {
                            case RegActStatus.RegSuccess:
                                Log.Info("Регистрация успешно пройдена, необходимо пройти активацию.");
                                // After a registration chosen in the dialog, activation is forced
                                // by passing an empty checksum, whatever checksum the caller
                                // supplied.
                                return CheckSum(string.Empty);

                            case RegActStatus.CorrectCheckSum:
                                Log.Info("Были введены корректные учетные данные для работы с хранилищем.");
                                return choise;

                            case RegActStatus.ActSuccess:
                            case RegActStatus.RegFail:
                            case RegActStatus.ActFail:
                            case RegActStatus.SyncOff:
                            case RegActStatus.Unknown:
                                return choise;

                            default:
                                // This throws for any RegActStatus value not listed above,
                                // NotDomenUser among them. The dialog returns NotDomenUser when
                                // GetAdInfo yields null during RegUid.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        return RegActStatus.Unknown;
                    }
                }
                else
                {
                    if (!Register(userInfo))
                    {
                        return RegActStatus.RegFail;
                    }

                    Settings.Default.uid = uid;
                    // The uid is persisted before CheckSum runs, because CheckSum activates and
                    // validates using Settings.Default.uid, not the local variable.
                    Settings.Default.Save();
                    return CheckSum(checkSum);
                }
            }

            // Если пользователь есть.
            if (_ldapInteraction.CheckUser(uid))
            {
                // Проверка контрольной суммы.
                var status = CheckSum(checkSum);

                // Если контрольная сумма не верна, покащать диалоговое окно с выбором действий.
                if (status == RegActStatus.ActFail)
                {
                    RegActStatus chois;
                    // The dialog's return value is ignored. If the user closes the dialog without
                    // a choice, the out value is Unknown.
                    ShowUserChoiceDialog(DialogShowReason.ActError, null, out chois);
                    return chois;
                }
                return status;
            }


            // The supplied uid is unknown to the store, so the uid is replaced by the current
            // Windows account name from domain data before registering.
            var domainInfo = (JObject) GetAdInfo();

            if (domainInfo != null)
            {
                uid = domainInfo["uid"].ToString();
                if (_ldapInteraction.CheckUser(uid))
                {
                    Settings.Default.uid = uid;
                    Settings.Default.Save();
                    RegActStatus choois;
                    if (ShowUserChoiceDialog(DialogShowReason.RegError, domainInfo, out choois))
                    {
                        // When the dialog returns false, which only happens for InputUid with a
                        // failed activation, control falls through to Unknown.
                        return choois;
                    }
                }
                else
                {
                    if (!Register(domainInfo))
                    {
                        return RegActStatus.RegFail;
                    }

                    Settings.Default.uid = uid;
                    Settings.Default.Save();
                    return CheckSum(checkSum);
                }
            }

            return RegActStatus.Unknown;
        }

        /// <summary>
        /// An empty or whitespace checksum means activation through _meInteraction, returning
        /// ActSuccess or ActFail. A non-empty checksum is checked against the store for
        /// Settings.Default.uid. If that check fails, the user is prompted and the outcome of
        /// the chosen action is returned. If it passes, the connection is refreshed,
        /// settings and plugins are synced, and CorrectCheckSum is returned.
        /// </summary>
        private RegActStatus CheckSum(string checkSum)
        {
            Log.Info("Выполняется проверка контрольной суммы.");

            // Если поле CheckSum пустое, необходима активация.
            if (string.IsNullOrWhiteSpace(checkSum))
            {
                Log.Info("Контрольная сумма не задана, необходимо выполнить активацию.");
                if (_meInteraction.ActivateUser(Settings.Default.uid, LdapInteraction.Cid))
                {
                    return RegActStatus.ActSuccess;
                }
                return RegActStatus.ActFail;
            }

            // Проверка корректности контрольной суммы

            if (!_ldapInteraction.CheckConnect(Settings.Default.uid, checkSum))
            {
                RegActStatus choise;
                // The dialog may call CheckSum again through Reactivate or InputUid, so this can
                // recurse while the user keeps choosing InputUid with a checksum that still fails.
                ShowUserChoiceDialog(DialogShowReason.ActError, null, out choise);
                return choise;
            }
            else
            {
                // Обновление данных.
                _ldapInteraction.UpdateLdapConnection();
                // Синхронизация настроек и списка плагинов.
                ClientSync(false);
                return RegActStatus.CorrectCheckSum;
            }
        }


        /// <summary>
        /// Returns a JObject whose uid is always Environment.UserName and whose description is
        /// LdapInteraction.Cid. Name, company, department, title and email are added from the
        /// domain principal. It returns null when no domain controller is reachable, the user is
        /// not found, or any lookup throws. A missing attribute becomes an empty string, not an
        /// absent key.
        /// </summary>
        public static object GetAdInfo()
        {
            Log.Info("Получение информации из Active Directory ...");

            var userName = Environment.UserName;
            dynamic userInfo = new JObject();

            userInfo.uid = userName;
            userInfo.description = LdapInteraction.Cid;

            try
            {
                PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);

                if (principalContext.ConnectedServer == null)
                {
                    // ConnectedServer being null is turned into an exception so the outer catch
                    // logs it and returns null.
                    throw new Exception("Не удалось подключиться к домену AD.");
                }

                Log.DebugFormat("Пользователь находится в домене: {0}", principalContext.ConnectedServer);

                UserPrincipal user = UserPrincipal.FindByIdentity(principalContext, userName);

                if (user != null)
                {
                    Log.DebugFormat("Получены данные о пользователе : {0}", user);

                    userInfo.sn = user.Surname;
                    userInfo.cn = user.DisplayName;
                    userInfo.givenName = user.GivenName;

                    // Each optional attribute has its own try block so that one unreadable
                    // attribute does not discard the rest of the user data.
                    try
                    {
                        string company = GetProperty(user, "company");

                        userInfo.company = company;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    try
                    {
                        string department = GetProperty(user, "department");
                        userInfo.department = department;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    try
                    {
                        string title = GetProperty(user, "title");
                        userInfo.title = title;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    try
                    {
                        userInfo.email = user.EmailAddress; //Mail преобразуется в email
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                else

                {
                    Log.Warn("Сведения о пользователе не были получены!");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }

            Log.InfoFormat("Данные о пользователе получены : {0}", userInfo.ToString());

            return userInfo;
        }

        /// <summary>
        /// Returns an empty string when the principal is not backed by a DirectoryEntry or lacks
        /// the attribute. Only the first value of a multi-valued attribute is returned.
        /// </summary>
        private static string GetProperty(Principal principal, string property)
        {
            DirectoryEntry directoryEntry = principal.GetUnderlyingObject() as DirectoryEntry;
            if (directoryEntry != null && directoryEntry.Properties.Contains(property))
                return directoryEntry.Properties[property].Value.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Отображает окно выбора пользовательских действий и выполняет выбранные пользователем действия.
        /// </summary>
        private bool ShowUserChoiceDialog(DialogShowReason reason, JObject user, out RegActStatus registerAndActivate)
        {
            var dialog = new UserDialog(reason);

            var userChoice = dialog.ShowDialog();

            if (userChoice != null)
            {
                switch (userChoice.Value)
                {
                    case UserChoice.RegUid:
                        Log.Info("Пользователь выбрал регистрацию.");
                        // The checksum is cleared so that the CheckSum call after registration
                        // takes the activation path.
                        Settings.Default.checkSum = string.Empty;
                        if (user == null)
                        {
                            user = (JObject) GetAdInfo();
                        }
                        if (user == null)
                        {
                            registerAndActivate = RegActStatus.NotDomenUser;
                            return true;
                        }
                        ((dynamic) user).uid = Settings.Default.uid;
                        if (Register(user) == false)
                        {
                            registerAndActivate = RegActStatus.RegFail;
                            return true;
                        }

                        // The activation result is discarded; RegSuccess is reported even if
                        // activation failed.
                        CheckSum(Settings.Default.checkSum);
                        registerAndActivate = RegActStatus.RegSuccess;
                        return true;

                    case UserChoice.Reactivate:
                        Log.Info("Пользователь выбрал реактивацию.");
                        Settings.Default.checkSum = string.Empty;
                        registerAndActivate = CheckSum(Settings.Default.checkSum);
                        return true;

                    case UserChoice.InputUid:
                        Log.Info("Пользователь ввел новые данные для авторизации.");
                        // This relies on the dialog having written the new credentials into
                        // Settings.Default before it closed; only the saved checksum is read here.
                        registerAndActivate = CheckSum(Settings.Default.checkSum);
                        switch (registerAndActivate)
                        {
                            case RegActStatus.ActSuccess:
                                return true;
                            case RegActStatus.ActFail:
                                return false;
                            case RegActStatus.CorrectCheckSum:
                                return true;
                        }

                        throw new Exception("Ошибка при проверке контрольной суммы.");

                    case UserChoice.SyncOff:
                        Log.Info("Пользователь отключил синхронизацию.");
                        Settings.Default.enabled = false;
                        Settings.Default.Save();
                        registerAndActivate = RegActStatus.SyncOff;
                        return true;
                }
            }

            Log.Info("Действие не определено.");
            registerAndActivate = RegActStatus.Unknown;
            return true;
        }

        /// <summary>
        /// Возвращает список плагинов.
        /// </summary>
        public List<LdapPlugin> GetPluginList()
        {
            return PluginList;
        }

        public bool SendComputerInfo(string computerEntryUuid)
        {
            if (string.IsNullOrWhiteSpace(computerEntryUuid))
            {
                // This repeats the outer condition, so it is always true here.
                if (string.IsNullOrWhiteSpace(computerEntryUuid))
                {
                    Log.Error("Невозможно выполнить запрос в LDAP без параметра computerEntryUuid.");
                }
                return false;
            }

            Log.Info("Формирование пакета данных для синхронизации.");

            var computerData = new ComputerData(computerEntryUuid);

            // FillComputerData never throws for IP address, DNS name or domain name, which fall
            // back to empty strings. The OS fields are not guarded, so their exceptions reach the
            // caller.
            FillComputerData(ref computerData);

            Log.InfoFormat("Сформирован пакет: {0}", computerData);

            return _ldapInteraction.SendComputerInfo(computerData);
        }

        /// <summary>
        ///  Формирует данные об ОС и оборудовании для синхронизации с LDAP.
        /// </summary>
        private static void FillComputerData(ref ComputerData computerData)
        {
            ISystemInfoCollector systemInfoCollector = new SystemInfoCollector();

            // IpAddress
            try
            {
                computerData.IpAddress = systemInfoCollector.GetLocalIpAddress();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                computerData.IpAddress = string.Empty;
            }

            // OperationSystem, ServicePack, OperationSystemVersion
            computerData.Os = systemInfoCollector.GetOperationSystem();
            computerData.ServicePack = systemInfoCollector.GetOperationSystemServicePack();
            computerData.OsVersion = systemInfoCollector.GetOperationSystemVersion();

            // DnsHostName
            try
            {
                computerData.DnsHostName = systemInfoCollector.GetDnsHostName();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                computerData.DnsHostName = string.Empty;
            }

            // DomainName
            try
            {
                computerData.DomainName = systemInfoCollector.GetDomainName();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                computerData.DomainName = string.Empty;
            }
        }


        /// <summary>
        /// Регистрация пользователя в хранилище и присвоение пользователя к подразделению.
        /// </summary>
        private bool Register(object userInfo)
        {
            // Отправка запроса на регистрацию пользователя.
            if (!_meInteraction.RegisterUser(userInfo))
            {
                return false;
            }

            return true;
        }
    }
}
