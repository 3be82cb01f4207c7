/*
 * Reads the current user's task entries from LDAP, turns each into a Task, and runs the ones that
 * are enabled, inside their time window and allowed by priority for the current launch mode. Each
 * task type has its own handler: showing a message, installing a certificate from a URL or an LDAP
 * entry, building a diagnostic package through a plugin type found by reflection, restarting the
 * application, opening a certificate request page, or making the latest certificate the default.
 * After the handler, the loop removes the user from the task's group and appends the task to an
 * XML file of completed tasks, which GetCompletedTasks reads back. Crypto core access and other
 * plugins' options come through SyncPlugin and the ActionDelegate given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using CrPluginAPI;
using CrPluginAPI.Implementation;
using log4net;
using log4net.Appender;
using Novell.Directory.Ldap;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using Application = System.Windows.Forms.Application;
using Task = SyncPlugin.Structs.Task;

namespace SyncPlugin.Implimentation
{
    public class TaskExecutor : ITaskExecutor
    {
        /// <summary>
        /// The logger is obtained for the SyncPlugin type, so entries from this class appear under
        /// that plugin's logger name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        /// <summary>
        /// Only a file name. GetCompliteTaskFile places it two directories above the per-user
        /// configuration file.
        /// </summary>
        private const string completedTaskFile = "Crypto+DE_completed_task.xml";

        // Константы типов задач.
        private const string CrpTaskMessage = "crpTaskMessage";
        /// <summary>
        /// Together with CrpTaskMessage, these objectClass values are matched in GetAllUserTasks to
        /// choose the TaskType. Any other class value is only logged. If an entry carries several
        /// task classes, the last one matched sets the type.
        /// </summary>
        private const string CrpTaskCerIinstall = "crpTaskCertInstall";
        private const string CrpTaskDiagPackage = "crpTaskDiagPackage";
        private const string CrpTaskRestartApp = "crpTaskRestartApp";
        private const string CrpTaskCertRequest = "crpTaskCertRequest";
        private const string CrpTaskCertDefineDefault = "crpTaskCertDefineDefault";
        /// <summary>
        /// Attribute names tried for the certificate body in AddCertificateByRefDn: userCertificate
        /// first, then userCertificate with ";binary", then certBody.
        /// </summary>
        private const string UserCertificate = "userCertificate";
        private const string CertBody = "certBody";
        /// <summary>
        /// Used without a dot. SaveCertificate adds the dot for the dialog's default extension and
        /// its filter.
        /// </summary>
        private const string CertificateExtention = "cer";

        /// <summary>
        /// The DN passed by the caller. It is sent UTF-8, Base64 and URL encoded as the user
        /// parameter of the certificate request URL.
        /// </summary>
        private readonly string _dn;
        /// <summary>
        /// Used to list task entries, fetch certificate entries and the computer value, and remove
        /// the user from a task's group after the task runs.
        /// </summary>
        private readonly ILdapInteraction _ldapInteraction;
        /// <summary>
        /// Passed to the diagnostic package creator's constructor, and used to query another
        /// plugin's options for signature extensions and the request URL.
        /// </summary>
        private readonly ActionDelegate _actionDelegate;
        /// <summary>
        /// Used for signature checks and for KillSession after a certificate install. The signature
        /// checks test it for null before use.
        /// </summary>
        private readonly SyncPlugin _syncPlugin;

        /// <summary>
        /// Stores the arguments as given, with no null checks. Every later use of the LDAP object
        /// and the delegate assumes they are set.
        /// </summary>
        public TaskExecutor(ILdapInteraction ldapInteraction, string dn, ActionDelegate actionDelegate, SyncPlugin syncPlugin)
        {
            _ldapInteraction = ldapInteraction;
            _actionDelegate = actionDelegate;
            _dn = dn;
            _syncPlugin = syncPlugin;
        }

        /// <summary>
        /// Выполняет задачи для пользователя.
        /// </summary>
        /// <returns></returns>
        public TaskResult ExecuteTask(bool launchMethod)
        {
            Log.Info("---- Вызвана функция выполнения заданий. ----");

            // Entries rejected while parsing never reach this list. A task that is skipped below
            // stays in LDAP and is read again on the next call.
            var tasks = GetAllUserTasks();

            // NoTasks is returned only for an empty list. If every task is skipped, the method
            // still returns Success.
            if (tasks.Count == 0)
            {
                Log.WarnFormat("Текущий пользователь не состоит в группе CN=tsk_* и не имеет задач.");
                return TaskResult.NoTasks;
            }

            // Tasks run one after another on this thread, in the order GetAllUserTasks returned
            // them. A task skipped by the checks below is neither removed from its group nor
            // recorded as completed.
            foreach (var task in tasks)
            {
                if (!task.Enabled)
                {
                    Log.InfoFormat("Задача {0} неактивна, будет пропущена.", task.Cn);
                    continue;
                }

                // The bounds are inclusive. A task with only NotAfter set passes until the current
                // UTC time is later than NotAfter. A task with only NotBefore set fails while
                // NotBefore is still in the future.
                if (!CheckTime(task))
                {
                    Log.WarnFormat("Проверка диапазона даты времени для задачи {0} не пройдена.", task.Cn);
                    continue;
                }

                Log.InfoFormat("Проверка сроков начала\\окончания выполнения задачи {0} пройдена.", task.Cn);
                // With launchMethod true, priority 0 tasks are skipped and only priority 1 tasks
                // run. With launchMethod false, both run.
                if (!CheckPriority(task, launchMethod))
                {
                    Log.WarnFormat("Проверка условий приоритета для задачи {0} не пройдена.", task.Cn);
                    continue;
                }

                Log.InfoFormat("Проверка условий приоритета для задачи {0} пройдена.", task.Cn);
                Log.Debug("Определение типа задачи.");
                Log.InfoFormat("Тип задачи - {0}", task.Type.ToString("G"));
                switch (task.Type)
                {
                    case TaskType.Message:
                        Log.Info("Вызов задачи для отображения сообщения из LDAP.");
                        // The message box runs on its own thread, so the loop does not wait for
                        // it. The user is removed from the group and the task recorded right away,
                        // while the box may still be open.
                        new Thread(() => ShowTaskMessage(task)).Start();
                        break;
                    case TaskType.CertInstall:                                          
                        Log.Info("Поступила задача по установке сертификата.");
                        // CertInstall does its own group removal on some paths. The common step
                        // after the switch then asks for the removal once more.
                        CertInstall(task);
                        break;
                    case TaskType.DiagPackage:
                        var diagTask = task;
                        // The package is built on a separate thread. The task counts as done and
                        // is recorded without waiting for the package, or for a failure to build
                        // it.
                        new Thread(() => CreateDiagPackage(diagTask)).Start();
                        break;
                    case TaskType.AppRestart:
                        Log.Warn("Поступила задача для перезапуска приложения.");
                        // The modal box blocks until the user closes it, so the restart happens
                        // only after the user has seen the message.
                        ShowTaskMessage(task, "Перезапуск приложения");
                        // The removal comes before the restart so a fresh instance does not find
                        // the same task again. On failure, the break leaves the switch without
                        // restarting, and the common step after it tries the removal again and
                        // records the task.
                        if (_ldapInteraction.ExcludeUserFromTask(task.Dn))
                        {
                            Log.InfoFormat("Пользователь был успешно удален из группы задания {0}.",
                                task.Cn);
                        }
                        else
                        {
                            Log.ErrorFormat("При удалении пользователя из группы задания {0} произошла ошибка.",
                                task.Cn);
                            break;
                        }

                        // SpecifyKind only relabels the local clock value as UTC kind. The clock
                        // value itself is not converted.
                        task.CompletedDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        SaveComplitedTask(task);
                        // Starts a new instance with the argument "restart", then ends this
                        // process. Tasks later in the list are not run in this call and are found
                        // again by the new instance.
                        Process.Start(Application.ExecutablePath, "restart");
                        Environment.Exit(0);
                        break;
                    case TaskType.CertificateRequest:
                        Log.Info("Задача на создание запроса на сертификат.");
                        if (task.Message != null)
                        {
                            ShowTaskMessage(task);
                        }

                        // url is declared outside the try so the error box in the catch can show
                        // it. It is still null if the failure came before the URL was built.
                        string url = null, taskDn, userDn, user, cmp;

                        try
                        {
                            // Inside the try: before the first sync the user has no computer entry
                            // (null), and that must fail this task only, not the remaining ones.
                            cmp = Convert.ToBase64String(Encoding.UTF8.GetBytes(_ldapInteraction.GetUserCmp()));
                            // Each value is UTF-8 encoded and then Base64 encoded. taskDn, user
                            // and cmp are also URL-encoded, because Base64 may contain '+', '/'
                            // and '=', which carry meaning in a query string.
                            userDn = Convert.ToBase64String(Encoding.UTF8.GetBytes(_dn));
                            taskDn = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(task.Dn)));
                            user = HttpUtility.UrlEncode(userDn);
                            var cmp2 = HttpUtility.UrlEncode(cmp);

                            // Without a URL on the task, the plugin option certRequestURL is used.
                            // If that option is missing the base becomes an empty string, so the
                            // URL check below fails and the error box is shown.
                            if (string.IsNullOrEmpty(task.Url))
                            {
                                Log.Warn("В задаче не указан Url. Будет использован Url из плагина CryptoServer");
                                var url2 = GetCertRequestUrl();
                                url = url2 ?? "";
                            }
                            else
                            {
                                url = task.Url;
                            }

                            // The result has the form base?task=X&user=Y&cmp=Z. The three
                            // parameters are appended to whatever base was chosen.
                            url = url + ("?task=" + taskDn + "&user=" + user + "&cmp=" + cmp2);
                            Uri requestUri;
                            // Only absolute http or https URLs are opened. For example, a relative
                            // base or a file: URL throws here, and the catch logs it and shows the
                            // error box.
                            if (!Uri.TryCreate(url, UriKind.Absolute, out requestUri) ||
                                (requestUri.Scheme != Uri.UriSchemeHttp && requestUri.Scheme != Uri.UriSchemeHttps))
                            {
                                throw new InvalidOperationException($"Адрес страницы запроса сертификата не является адресом http или https: {url}");
                            }

                            Shell.Open(requestUri.AbsoluteUri);
                        }
                        catch (Exception ex)
                        {
                            // An error is limited to this task. After the box, the loop still
                            // removes the user from the group and records the task as completed.
                            Log.Error(ex);
                            MessageBox.Show($@"Не удалось перейти на страницу по адресу {url}", @"Crypto+DE",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        break;
                    case TaskType.CertDefineDefault:
                        try
                        {
                            Log.Info("Задача на установку сертификата по умолчанию.");
                            if (task.Message != null)
                            {
                                ShowTaskMessage(task);
                            }

                            // If the crypto core is unavailable or setting the default fails,
                            // ExecuteTask returns Exception at once. This task is not removed or
                            // recorded, and the remaining tasks are not run in this call.
                            if (!DefineDefaultSertificate())
                            {
                                return TaskResult.Exception;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Only exceptions thrown before or outside DefineDefaultSertificate's
                            // own handler reach this catch. The task is then removed and recorded
                            // as usual.
                            Log.Error("Ошибка при установке сертификата по умолчанию.", exception);
                        }

                        break;
                    default:
                        // A TaskType not handled above throws out of ExecuteTask. That ends the
                        // loop for all remaining tasks, and this task is not removed or recorded.
                        throw new ArgumentOutOfRangeException();
                }

                // This is the common completion step. A failed removal is only logged, and the
                // task is still written to the completed-tasks file.
                if (_ldapInteraction.ExcludeUserFromTask(task.Dn))
                {
                    Log.InfoFormat("Пользователь был успешно удален из группы задания {0}.",
                        task.Cn);
                }
                else
                {
                    Log.ErrorFormat("При удалении пользователя из группы задания {0} произошла ошибка.",
                        task.Cn);
                }

                task.CompletedDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                SaveComplitedTask(task);
            }

            return TaskResult.Success;
        }

        /// <summary>
        /// Выводит окно с сообщением задачи.
        /// </summary>
        /// <param name="task">Выполняемая задача.</param>
        /// <param name="title">Заголовок окна.</param>
        private void ShowTaskMessage(Task task, string title = null)
        {
            // An empty or null title gives the bare base caption. Any other title is appended to
            // the base caption after " - ".
            title = string.IsNullOrEmpty(title) ? "Crypto+DE" : "Crypto+DE - " + title;
            // MessageBox.Show blocks the calling thread until the box is closed. The icon comes
            // from the task's MessageType.
            MessageBox.Show(task.Message, title, MessageBoxButtons.OK, MessageTypeHelper.ToMessageBoxIcon(task.MessageType));
        }

        /// <summary>
        /// Сохранеяет выполненную задачу в файл
        /// </summary>
        /// <param name="task">Задача для сохранения</param>
        /// <returns></returns>
        private bool SaveComplitedTask(Task task)
        {
            try
            {
                // The whole file is loaded, one Task element is appended under the Tasks root, and
                // the file is written back. Entries are only ever added, never replaced.
                var doc = new XDocument();
                var filePath = GetCompliteTaskFile();

                Log.InfoFormat("Сохранение задания в файл: {0}", filePath);
                if (File.Exists(filePath))
                {
                    Log.InfoFormat("Файл существует, загрузка содержимого.");
                    doc = XDocument.Load(filePath);
                }

                // If the file exists but its root is not Tasks, adding a second root element
                // throws. The catch then reports false and the file is left as it was.
                var tasks = doc.Element("Tasks");
                if (tasks == null)
                {
                    tasks = new XElement("Tasks");
                    doc.Add(tasks);
                }
                var taskNode = task.ToXElement();
                tasks.Add(taskNode);
                doc.Save(filePath);
            }
            catch (Exception ex)
            {
                // Any load, parse or write error is logged, and the method returns false instead
                // of throwing.
                Log.Error("Не удалось сохранить выполненное задание в файл", ex);
                return false;
            }

            Log.InfoFormat("Задание сохранено в файл");
            return true;
        }

        /// <summary>
        /// Устаналивает сертификат в систему.
        /// </summary>
        /// <param name="task"></param>
        private void CertInstall(Task task)
        {
            // Possible outcomes: returning early when the crypto core is needed but unavailable,
            // installing from a URL, installing or saving from an LDAP entry, or both in turn.
            Log.Debug($"Выполнение задачи {task}");

            // Если нет необходимости в криптоядре, то пропускаем
            if (task.SetAsDefault)
            {
                // Проверка доступности криптографического ядра.
                Log.Debug("Выполняется проверка доступности криптографичкского ядра.");
                // The crypto core is checked only when the certificate is to become the default.
                // If the core is unavailable, this returns without showing the message or
                // installing anything. ExecuteTask then carries on with its common removal and
                // recording step.
                if (((CryptoDelegate) SyncPlugin.GetCryptoDelegate())?.Success == true)
                {
                    Log.Debug("Криптографическое ядро доступно.");
                }
                else
                {
                    Log.Debug("Криптографическое ядро недоступно, задача будет выполнена после подгрузки плагина криптосервера.");
                    return;
                }
            }

            // The task message is shown modally on the loop's thread before any download starts.
            ShowTaskMessage(task);

            try
            {
                // Случай скачивания сертификата по URL
                if (!string.IsNullOrWhiteSpace(task.Url))
                {
                    // A task can carry both a URL and a RefDn. The URL path runs first and its
                    // outcome does not affect whether the RefDn path runs.
                    AddCertificateByUrl(task);
                }

                // Случай прямого выбора сертификата по RefDN
                if (!string.IsNullOrWhiteSpace(task.RefDn) && AddCertificateByRefDn(task))
                {
                    // A true result from the RefDn path returns before the group removal below.
                    // The finally block still runs, and ExecuteTask still does its own removal
                    // afterwards.
                    return;
                }
            }
            finally
            {
                // Runs on every way out of the try, including the early return and any exception
                // from the two install paths.
                _syncPlugin.KillSession();
            }

            // Reached when there is no RefDn or the RefDn path returned false.
            if (_ldapInteraction.ExcludeUserFromTask(task.Dn))
            {
                Log.InfoFormat("Пользователь был успешно удален из группы задания {0}.",
                    task.Cn);
            }
            else
            {
                Log.ErrorFormat("При удалении пользователя из группы задания {0} произошла ошибка.",
                    task.Cn);
            }
        }

        /// <summary>
        /// Поиск сертификата на сервере LDAP
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <returns>возвращает типа: true - если все хорошо, false - если ошибка</returns>
        private bool AddCertificateByRefDn(Task task)
        {
            // GetCertByDn returning null means there is no entry for the DN, and the method
            // returns false.
            var entry = _ldapInteraction.GetCertByDn(task.RefDn);
            // если не нашли сертификат
            if (entry == null)
            {
                return false;
            }
            Log.InfoFormat("Найден объект сертификата: {0}", entry);
            
            // CheckCertificate runs before the body is read. A true result means the bytes are
            // offered for saving to a file instead of being installed.
            var needToUploadCert = CheckCertificate(task, entry);

            // OpenLDAP names the attribute with its transfer option ("userCertificate;binary").
            var attribute = entry.getAttribute(UserCertificate) ?? entry.getAttribute(UserCertificate + ";binary") ?? entry.getAttribute(CertBody);
            
            // если атрибут не найден
            if(attribute == null)
            {
                return false;
            }

            // The LDAP library returns attribute values as signed bytes.
            sbyte[] rawData = attribute.ByteValue;
            
            if (rawData == null || rawData.Length == 0)
            {
                Log.ErrorFormat("По указанному DN ({0}) не найден сертификат.", task.RefDn);
                return false;
            }

            byte[] bytes;
            try
            {
                // The runtime allows this cast between same-size integer arrays through Array. The
                // same array is viewed as unsigned bytes without copying.
                bytes = (byte[])(Array)rawData;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при преобразовании массива байт в сертификат.", ex);
                return true;
            }

            // An entry created by a certificate request, for logical store 4, is saved through a
            // file dialog. The result of the save becomes this method's result, and nothing is
            // added to a store.
            if (needToUploadCert)
            {
                return SaveCertificate(bytes);
            }

            X509Certificate2 x509Certificate;
            try
            {
                // Throws for data that is not a certificate format the constructor recognizes.
                // That is logged and reported as false.
                x509Certificate = new X509Certificate2(bytes);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при создании сертификата.", ex);
                return false;
            }

            // Если сертификат является доверенным
            if (String.CompareOrdinal(x509Certificate.SubjectName.Name, x509Certificate.IssuerName.Name) == 0 ||
                task.StoreName == StoreName.Root)
            {
                /* объявляем переменную с аттрибутом signature */
                var attributeForSignature = entry.getAttribute("signature");
                // The signature is taken as the entry's string value. If the attribute is missing,
                // the plugin is null, or VerifySign fails, the certificate is rejected.
                var signature = attributeForSignature?.StringValue;

                // проверяем условия для отправки ЭП на сервер
                if (_syncPlugin == null || signature == null ||
                    !_syncPlugin.VerifySign(0, Convert.ToBase64String(bytes), 0, signature,
                        "Crypto+ Download Service"))
                {
                    Log.ErrorFormat("Сертификат {0} не является доверенным и не будет установлен.", x509Certificate);
                    return false;
                }
            }

            // в случае если все хорошо и ошибок нет добавляем сертификат в хранилище.
            return AddCertificateToStore(task, x509Certificate);
        }

        /// <summary>
        /// Установка сертификата по URL.
        /// </summary>
        /// <param name="task"></param>
        private void AddCertificateByUrl(Task task)
        {
            Log.InfoFormat("Для установки будет загружен сертификат, расположенный по адресу {0}", task.Url);
            byte[] rawData;
            X509Certificate2 x509Certificate;
            try
            {
                // DownloadData throws for network errors and unsuccessful responses. The install
                // is then abandoned with only a log entry.
                var webClient = new WebClient();
                rawData = webClient.DownloadData(task.Url);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при скачивании сертификата.", ex);
                return;
            }

            try
            {
                x509Certificate = new X509Certificate2(rawData);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при создании сертификата.", ex);
                return;
            }

            // Если сертификат является доверенным
            if (String.CompareOrdinal(x509Certificate.SubjectName.Name, x509Certificate.IssuerName.Name) == 0 ||
                task.StoreName == StoreName.Root)
            {
                byte[] signRawData = null;
                foreach (var ext in GetSignExt())
                {
                    try
                    {
                        var webClient = new WebClient();
                        signRawData = webClient.DownloadData(task.Url + ext);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Ошибка при скачивании ЭП по адресу: {task.Url + ext}", ex);
                        continue;
                    }

                    break;
                }

                // Проверка подписи
                if (_syncPlugin == null || signRawData == null ||
                    !_syncPlugin.VerifySign(0, Convert.ToBase64String(rawData), 0,
                        Convert.ToBase64String(signRawData), "Crypto+ Download Service"))
                {
                    Log.ErrorFormat("Сертификат {0} не является доверенным и не будет установлен.", x509Certificate);
                    return;
                }
            }

            Log.InfoFormat("Будет установлен сертификат {0}", x509Certificate);
            // Добавление сертификата
            AddCertificate(task, x509Certificate);
            // Проверка необходимости использования скачанного сертификата в качестве сертификата по умолчанию.
            if (!task.SetAsDefault)
            {
                return;
            }
            
            // Установка сертификата по умолчанию.
            Log.Info("Необходимо использовать скачанный сертификат в качестве сертификата по умолчанию.");

            // When GetCryptoDelegate returns null, the null-conditional call skips SetCertificate
            // without logging. Exceptions from SetCertificate are logged and not rethrown.
            var cryptoDelegate = (CryptoDelegate) SyncPlugin.GetCryptoDelegate();
            try
            {
                cryptoDelegate?.SetCertificate(x509Certificate.SerialNumber);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при установке сертификата по умолчанию.", ex);
            }
        }
        
        /// <summary>
        /// Установка сертификата в хранилище.
        /// </summary>
        /// <param name="task"></param> <param name="x509Certificate"></param>
        private bool AddCertificateToStore(Task task, X509Certificate2 x509Certificate)
        {
            // Performs the same install and default steps as the end of AddCertificateByUrl.
            // AddCertificate reports nothing, so the result depends only on SetAsDefault: true
            // when it is off, false after the default step.
            Log.InfoFormat("Будет установлен сертификат {0}", x509Certificate);
            // Добавление сертификата
            AddCertificate(task, x509Certificate);
            if (!task.SetAsDefault)
            {
                return true;
            }

            // Установка сертификата по умолчанию.
            Log.Info("Необходимо использовать скачанный сертификат в качестве сертификата по умолчанию.");

            var cryptoDelegate = (CryptoDelegate) SyncPlugin.GetCryptoDelegate();
            try
            {
                cryptoDelegate?.SetCertificate(x509Certificate.SerialNumber);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при установке сертификата по умолчанию.", ex);
            }

            return false;
        }
        
        /// <summary>
        /// Сохранение сертификата на просторах жесткого диска
        /// </summary>
        /// <param name="rawData">Сырые данные сертификата</param>
        /// <returns></returns>
        [STAThread]
        private static bool SaveCertificate(byte[] rawData)
        {
            // The dialog is shown modally on the calling thread. Cancel returns false with nothing
            // written.
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.DefaultExt = $".{CertificateExtention}";
            saveDialog.AddExtension = true;
            saveDialog.SupportMultiDottedExtensions = true;
            // The filter lists certificate files first and all files second, so the certificate
            // filter is selected when the dialog opens.
            saveDialog.Filter = $@"Файл (*.{CertificateExtention})|*.{CertificateExtention}|Все файлы | *.*";

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                var fileName = saveDialog.FileName;
                try
                {
                    File.WriteAllBytes(fileName, rawData);
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                    // A write error is logged and gives true. A successful write gives false, the
                    // same as cancel.
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Проверка сертификата на предмет того - получен он по запросу сертификата, или это выгрузка сертификата.
        /// </summary>
        /// <param name="task">Задача.</param> <param name="entry"></param>
        /// <returns>Истина или ложь, в зависимости от результата.</returns>
        private bool CheckCertificate(Task task, LdapEntry entry)
        {
            Log.Info("Выполняется проверка - получен ли сертификат после запроса");
            /*  Ищем "crpCertificateRequest" в классах объекта сертификата  */
            var needToUploadCert = false;

            // Every attribute of the entry is scanned. Only objectClass is examined, and any value
            // equal to crpCertificateRequest in an ordinal, case-sensitive comparison sets the
            // flag.
            var enumerator = entry.getAttributeSet().GetEnumerator();
            while (enumerator.MoveNext())
            {
                var attribute = (LdapAttribute)enumerator.Current;
                if (attribute == null || !attribute.Name.Equals("objectClass"))
                {
                    continue;
                }

                Log.InfoFormat("Объект обладает свойством {0} со значением {1}", "objectClass", attribute.StringValueArray);

                if (attribute.StringValueArray.Any(objClass => objClass.Equals("crpCertificateRequest")))
                {
                    needToUploadCert = true;
                    Log.Info("Сертификат получен после запроса.");
                }
            }
            /* Если сертификат получен по запросу и значение атрибута LogicalStore != 4, то выполняем установку по назначению  */
            if (task.LogicalStore != 4 && needToUploadCert)
            {
                needToUploadCert = false;
                Log.Info("Сертификат не предназначен для установки в личное хранилище, будет выполнена установка по назначению.");
            }
            else
                Log.Info("Сертификат предназначен для установки в личное хранилище и был создан по запросу, будет выполнена загрузка сертификата без установки.");

            return needToUploadCert;
        }
        /// <summary>
        /// Установка сертификата.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="certificate2"></param>
        private void AddCertificate(Task task, X509Certificate2 certificate2)
        {
            try
            {
                // Reading the store properties is guarded on its own. A failure here logs only the
                // exception message and installs nothing.
                StoreName storeName;
                StoreLocation storeLocation;
                try
                {
                    storeLocation = task.StoreLocation;
                    storeName = task.StoreName;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    return;
                }

                // Any failure opening the store or adding to it is caught below and logged.
                // Callers cannot tell whether the install succeeded.
                var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate2);
                store.Close();
                
                Log.Info("Установка сертификата успешно завершена.");
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при установке сертификата.", ex);
            }
        }

        /// <summary>
        /// Создает пакет с диагностической информацией.
        /// </summary>
        private void CreateDiagPackage(Task task)
        {
            Log.Info("Вызов задачи по формированию пакета с диагностической информацией из LDAP.");
            Type pckgCreatorType;
            try
            {
                // LoadDiagPlugin only searches assemblies already loaded in the AppDomain. If none
                // matches, First throws, the exception is logged here, and no package is made.
                pckgCreatorType = LoadDiagPlugin();    
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при подгрузке диагностического плагина.", ex);
                return;
            }
            
            if (pckgCreatorType == null)
            {
                Log.Error("Не удалось выполнить задание по сбору диагностического пакета.");
                return;
            }

            // The type needs a constructor taking the action delegate and a public
            // CreateDiagPackage method taking a zip path, a working folder and a bool. A missing
            // method leaves packageMethod null, and the Invoke below then fails inside its try.
            var packageMethod = pckgCreatorType.GetMethod("CreateDiagPackage");
            var dc = Activator.CreateInstance(pckgCreatorType, _actionDelegate);

            // A fixed folder under the user's temp directory is emptied and recreated on every
            // run, so files from a previous package do not carry over.
            var tmpPath = Path.Combine(Path.GetTempPath(), "DiagPackage");
            CrUtils.ClearDirectory(tmpPath);
            Directory.CreateDirectory(tmpPath);

            var userName = Environment.UserName;
            var machineName = Environment.MachineName;
            // The name has the form user-machine-yyyy-MM-ddTHH-mm-ss.zip, using the UTC time with
            // hyphens in place of colons, which Windows file names do not allow.
            var zipFileName = userName + "-" + machineName + "-" + DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH-mm-ss") + ".zip";
            // task.Path comes from the entry's uploadPath attribute, which GetAllUserTasks
            // requires for this task type.
            var zipFileFullName = Path.Combine(task.Path, zipFileName);

            var param = new object[] { zipFileFullName, tmpPath, true };
            try
            {
                // Exceptions thrown by the plugin method arrive wrapped in
                // TargetInvocationException and are only logged. The completion message below is
                // logged either way.
                packageMethod.Invoke(dc, param);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            Log.Info("Задача по сбору диагностического пакета завершена.");
        }

        /// <summary>
        /// Подгружает DLL диагностического плагина в текущий AppDomain.
        /// </summary>
        /// <returns></returns>
        private Type LoadDiagPlugin()
        {
            // Matches the first loaded assembly whose full name contains the text DiagPlugin.
            // GetType returns null if that assembly lacks the type, and the caller handles null.
            var diagAssembly = AppDomain.CurrentDomain.GetAssemblies().First(asm => asm.FullName.Contains("DiagPlugin"));
            return diagAssembly.GetType("DiagPlugin.PackageCreator");
        }

        /// <summary>
        /// Проверка условий приоритета.
        /// Задача с нормальным приоритетом (0) выполняется только при запуске плагина без задачи,
        /// задача с высоким приоритетом (1) выполняется при любом запуске.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <param name="launchMethod">Режим запуска плагина.</param>
        /// <returns></returns>
        private bool CheckPriority(Task task, bool launchMethod)
        {
            // Results: priority 0 runs only when launchMethod is false, priority 1 always runs,
            // and any other priority never runs.
            if (task.Priority == 0)
            {
                switch (launchMethod)
                {
                    /* Плагин запущен без задачи(0) */
                    case false:
                        return true;
                    /* Плагин запущен с задачей(1) */
                    case true:
                        return false;
                }
            }

            if (task.Priority == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Проверяет сроки выполнения задачи.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private bool CheckTime(Task task)
        {
            // The current time is taken once in UTC and compared with NotBefore and NotAfter,
            // which GetAllUserTasks stores in UTC.
            var nowTimeStamp = DateTime.UtcNow;
            // Если ни один из атрибутов не указан - выполняют задачу.
            if (task.NotBefore == null && task.NotAfter == null)
            {
                return true;
            }

            /* Если time < task.NotBefore - возвращаем false = недопустимо */
            if (task.NotBefore != null && task.NotBefore > nowTimeStamp)
            {
                return false;
            }

            /* Если time > task.NotAfter - возвращаем false = недопустимо */
            if (task.NotAfter != null && nowTimeStamp > task.NotAfter)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Получает имя файла с выполненными задачами.
        /// </summary>
        /// <returns></returns>
        private string GetCompliteTaskFile()
        {
            var path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            return Path.Combine(
                Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), @"..\..\")),
                completedTaskFile);
        }

        /// <summary>
        /// Вывод выполненных заданий текущего клиента.
        /// </summary>
        /// <returns></returns>
        public List<Task> GetCompletedTasks()
        {
            // A missing file gives an empty list. A file that cannot be loaded also gives an empty
            // list, because loading fails before any task is added.
            List<Task> tasks = new List<Task>();
            var fileName = GetCompliteTaskFile();
            Log.InfoFormat("Получение выполненых задач из файла: {0}", fileName);
            if (!File.Exists(fileName))
            {
                Log.Info("Файл с выполненым заданиями не найден");
                return tasks;
            }

            try
            {
                var document = XDocument.Load(fileName);
                var taskNode = document.Element("Tasks");
                if (taskNode != null)
                {
                    foreach (var element in taskNode.Elements("Task"))
                    {
                        Log.Info("Найдена задача, начинается чтение");
                        // An element that Task.CreateFromXElement cannot read is logged and
                        // skipped. The other elements are still returned.
                        try
                        {
                            var task = Task.CreateFromXElement(element);
                            Log.InfoFormat("Задача прочитана: {0}", task);
                            tasks.Add(task);
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorFormat("Не удалось получить задачу из ноды {0}", element);
                            Log.Error("Ошибка", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при чтении файла", ex);
            }

            return tasks;
        }
        /// <summary>
        /// Функция получения задач по клиенту.
        /// </summary>
        /// <returns></returns>
        public List<Task> GetAllUserTasks()
        {
            // A null result from FindUserTasks, like an empty one, gives an empty list.
            var tasks = new List<Task>();

            var taskCollection = _ldapInteraction.FindUserTasks();
            if (taskCollection == null)
            {
                return tasks;
            }

            while (taskCollection.hasMore())
            {
                var task = new Task();
                // Each entry is parsed into its own Task. An exception anywhere outside the inner
                // tries drops only this entry, through the catch at the end of the loop body.
                LdapEntry nextEntry = taskCollection.next();
                Log.Debug(nextEntry);
                try
                {
                    // syncEnabled, priority and cn are required. A missing one throws a
                    // NullReferenceException, and a value that does not parse throws a format
                    // error; either drops the entry.
                    task.Enabled = Convert.ToBoolean(nextEntry.getAttribute("syncEnabled").StringValue);
                    task.Priority = Convert.ToInt32(nextEntry.getAttribute("priority").StringValue);
                    task.Description = nextEntry.getAttribute("description")?.StringValue ?? "";
                    
                    var message = nextEntry.getAttribute("message");
                    
                    if (message == null)
                    {
                        Log.Warn(
                            "Не задан обязательный атрибут Message, задача будет проигнорирована.");
                        task.IsPassed = false;
                        // This continue moves the while loop on to the next entry, so an entry
                        // without a message is never added.
                        continue;
                    }

                    task.Message = message.StringValue;
                    var messageType = nextEntry.getAttribute("msgType");
                    // A missing msgType defaults to Information. A value that is not an exact enum
                    // name makes Enum.Parse throw, and the whole entry is dropped.
                    task.MessageType = messageType == null
                        ? MessageType.Information
                        : (MessageType) Enum.Parse(typeof(MessageType),
                            messageType.StringValue);
                    try
                    {
                        // The format is fourteen digits followed by a literal Z, read as UTC. A
                        // missing or malformed value is logged and leaves the bound null, which
                        // CheckTime treats as unbounded.
                        task.NotAfter = DateTime
                            .ParseExact(nextEntry.getAttribute("notAfter").StringValue, "yyyyMMddHHmmssZ",
                                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Ошибка при получении атрибута NotAfter.", ex);
                        task.NotAfter = null;
                    }

                    try
                    {
                        task.NotBefore = DateTime
                            .ParseExact(nextEntry.getAttribute("notBefore").StringValue, "yyyyMMddHHmmssZ",
                                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Ошибка при получении атрибута NotBefore.", ex);
                        task.NotBefore = null;
                    }

                    task.Cn = nextEntry.getAttribute("cn").StringValue;
                    task.Dn = nextEntry.DN;

                    // Every objectClass value is examined in turn. A value that matches no task
                    // class only logs a warning, and a later task class overwrites an earlier
                    // Type.
                    var userClasses = nextEntry.getAttribute("objectClass").StringValueArray;

                    foreach (var userClass in userClasses)
                    {
                        switch (userClass)
                        {
                            case CrpTaskMessage:
                                task.Type = TaskType.Message;
                                break;
                            case CrpTaskCerIinstall:
                                task.Type = TaskType.CertInstall;
                                // Проверяем наличие необходимого атрибута LogicalStore.
                                var logicStore = nextEntry.getAttribute("logicalStore");

                                // Inside the foreach, continue moves on to the next objectClass
                                // value, not to the next entry. The cleared IsPassed flag is what
                                // drops the entry at the end.
                                if (!CheckAtr(logicStore, "logicalStore"))
                                {
                                    task.IsPassed = false;
                                    continue;
                                }

                                // Проверяем наличие необходимого атрибута StoreType.
                                var storeType = nextEntry.getAttribute("storeType");

                                if (!CheckAtr(storeType, "storeType"))
                                {
                                    task.IsPassed = false;
                                    continue;
                                }

                                // Проверяем наличие необходимого атрибута RefDN.
                                // Случай прямого выбора сертификата по его DN.
                                var refDn = nextEntry.getAttribute("refDN");

                                // Проверяем наличие необходимого атрибута Url.
                                // Случай скачивания сертификата по URL.
                                var url = nextEntry.getAttribute("url");

                                // At least one source is required: refDN for a certificate held in
                                // LDAP, or url for a download. A task may carry both.
                                if (refDn == null && url == null)
                                {
                                    Log.Error(
                                        "Не задан ни один атрибут для получения сертфиката! Задача будет проигнорирована.");
                                    task.IsPassed = false;
                                    continue;
                                }

                                // Проверяем наличие атрибута setAsDefault.
                                var setAsDefault = nextEntry.getAttribute("setAsDefault");

                                if (!CheckAtr(setAsDefault, "setAsDefault"))
                                {
                                    task.IsPassed = false;
                                    continue;
                                }

                                try
                                {
                                    // A non-numeric store value or a setAsDefault value that is
                                    // not true or false is logged, and the entry is dropped
                                    // through IsPassed.
                                    task.LogicalStore = int.Parse(logicStore.StringValue);
                                    task.StoreType = int.Parse(storeType.StringValue);
                                    if (refDn != null)
                                    {
                                        task.RefDn = refDn.StringValue;
                                    }

                                    var tmp = bool.Parse(setAsDefault.StringValue);
                                    task.SetAsDefault = tmp;
                                    if (url != null)
                                    {
                                        task.Url = url.StringValue;
                                    }

                                    // Both continue and break here simply move on to the next
                                    // objectClass value.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Ошибка при чтении значении атрибутов.", ex);
                                    task.IsPassed = false;
                                    continue;
                                }
                            case CrpTaskDiagPackage:
                                task.Type = TaskType.DiagPackage;
                                // Проверяем наличие необходимого атрибута path.
                                var dPath = nextEntry.getAttribute("uploadPath");
                                // uploadPath must be present. Its value is used as the folder for
                                // the zip file without further checks.
                                if (dPath == null)
                                {
                                    Log.Error(
                                        "Для задачи по сбору диагностического пакета не определен обязательный атрибут path. Задача будет проигнорирована.");
                                    task.IsPassed = false;
                                    continue;
                                }

                                task.Path = dPath.StringValue;
                                continue;
                            case CrpTaskRestartApp:
                                task.Type = TaskType.AppRestart;
                                continue;
                            case CrpTaskCertRequest:
                                task.Type = TaskType.CertificateRequest;
                                // The url attribute is optional for a certificate request. Without
                                // it, ExecuteTask falls back to the plugin option.
                                var url2 = nextEntry.getAttribute("url");
                                if (url2 != null)
                                    task.Url = url2.StringValue;
                                continue;
                            case CrpTaskCertDefineDefault:
                                task.Type = TaskType.CertDefineDefault;
                                continue;
                            default:
                                Log.WarnFormat("Тип задачи не определен. Значение, которое было получено из LDAP:{0}",
                                    userClass);
                                break;
                        }
                    }

                    // Only tasks with IsPassed set reach the result. Every rejection path above
                    // clears it.
                    if (task.IsPassed)
                    {
                        Log.InfoFormat("Для пользователя определена задача : {0}", task);
                        tasks.Add(task);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the whole exception for an entry that failed to parse. The loop then
                    // continues with the next entry.
                    Log.Error(ex);
                }
            }

            return tasks;
        }

        /// <summary>
        /// Проверяет наличие необходимого атрибута в команде.
        /// </summary>
        /// <param name="attribute">Атрибут, который нужно проверить.</param>
        /// <param name="atrName">Имя атрибута.</param>
        /// <returns></returns>
        private bool CheckAtr(LdapAttribute attribute, string atrName)
        {
            // Only checks that the attribute exists, not its value. The message it logs refers to
            // certificate installation because that task type is its only caller.
            if (attribute != null)
            {
                return true;
            }

            Log.ErrorFormat(
                "Для задачи по установке сертификата отсутствует обязательный параметр {0}. Задача будет проигнорирована.",
                atrName);
            return false;
        }

        /// <summary>
        /// Устаналивает сертификат по умолчанию.
        /// </summary>
        /// <returns></returns>
        private bool DefineDefaultSertificate()
        {
            try
            {
                // Проверка доступности криптографического ядра.
                Log.Debug("Выполняется проверка доступности криптографичкского ядра.");
                // Returns false, without throwing, when the delegate is null or reports no
                // success. ExecuteTask then returns Exception and leaves the task in LDAP for a
                // later run.
                var cryptoDelegate = (CryptoDelegate) SyncPlugin.GetCryptoDelegate();
                if (cryptoDelegate != null && cryptoDelegate.Success)
                {
                    Log.Debug("Криптографическое ядро доступно.");
                }
                else
                {
                    Log.Debug(
                        "Криптографическое ядро недоступно, задача будет выполнена после подгрузки плагина криптосервера.");
                    return false;
                }

                // Установка сертификата по умолчанию.
                cryptoDelegate.SetLatestCertificate();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks the client for the options of the plugin named cryptoServer and splits its
        /// signExtensions value on ';'. For example, ".sig;.p7s" gives [".sig", ".p7s"]. A missing
        /// option or a non-dictionary result gives an empty array.
        /// </summary>
        private string[] GetSignExt()
        {
            var dict = new Dictionary<string, object>
            {
                {"pluginName", "cryptoServer"}
            };
            var pluginOptions =
                _actionDelegate.OnCallPluginMethod("client", CrPlugin.OpenMethod.GetPluginOptions,
                    dict) as Dictionary<string, object>;

            return pluginOptions != null && pluginOptions.ContainsKey("signExtensions")
                ? pluginOptions["signExtensions"].ToString().Split(';')
                : Array.Empty<string>();
        }

        /// <summary>
        /// Uses the same options query as GetSignExt and returns certRequestURL as a string, or
        /// null when the option or the dictionary is missing.
        /// </summary>
        private string GetCertRequestUrl()
        {
            var dict = new Dictionary<string, object>
            {
                {"pluginName", "cryptoServer"}
            };
            var pluginOptions =
                _actionDelegate.OnCallPluginMethod("client", CrPlugin.OpenMethod.GetPluginOptions,
                    dict) as Dictionary<string, object>;

            return pluginOptions != null && pluginOptions.ContainsKey("certRequestURL")
                ? pluginOptions["certRequestURL"].ToString()
                : null;
        }
    }
}
