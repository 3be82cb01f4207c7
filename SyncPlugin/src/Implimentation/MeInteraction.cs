using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows.Forms;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using SyncPlugin.Properties;

namespace SyncPlugin.Implimentation
{
    /// <summary>
    /// Talks to the control module over HTTP on port 8080 under /skzi. SetUrl must run first,
    /// because every request address is built from the host it stores.
    /// </summary>
    public class MeInteraction : IMeInteraction
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        // регистрация пользователя
        private const string UserRegister = "user.register";

        // активация пользователя
        private const string UserActivate = "user.activate";

        // тэг кода ошибки
        private const string ErrorCode = "error_code";

        // тэг контрольной суммы
        private const string CheckSum = "checkSum";

        // URL для отправки данных
        private string _url;

        /// <summary>
        /// Установить URL
        /// </summary>
        /// <param name="url"> URL </param>
        public void SetUrl(string url)
        {
            var ping = new Ping();
            PingReply pingReply;
            try
            {
                Log.InfoFormat("Проверка доступности адреса : {0}", url);
                pingReply = ping.Send(url);
            }
            catch (Exception exception)
            {
                // If the ping throws, the method returns early and keeps the previously stored
                // host, not an empty one.
                Log.Error(exception);
                return;
            }   
         
            Log.Info("Проверка доступности успешно завершена");

            // Only a successful ping stores the host. Any other reply clears it, which
            // OpenStatementForm checks for.
            if (pingReply != null && pingReply.Status == IPStatus.Success)
            {
                _url = url;
                Log.InfoFormat("Для взаимодействия с управляющим модулем будет использован адрес - {0}", _url);
                return;
            }
            Log.ErrorFormat("Сервер {0} не отвечает!", url);
            _url = string.Empty;
        }

        /// <summary>
        /// Регистрация ПК
        /// </summary>
        /// <returns>Данные о регистрации ПК</returns>
        public object RegisterPc()
        {
            return null;
        }

        /// <summary>
        /// Регистрация пользователя
        /// </summary>
        /// <param name="userInfo">Данные регистрации пользователя</param>
        /// <returns>Результат регистрации, true - успешно, иначе - false</returns>
        public bool RegisterUser(object userInfo)
        {
            var registerCommandUrl = "http://" + _url + ":8080" + "/" +
                                     "skzi" + "/" + UserRegister;
            Log.InfoFormat("Будет зарегистрирован объект : {0}", userInfo);
            Log.InfoFormat("URL для регистрации : {0}", registerCommandUrl);
            var result = SendRequest(userInfo, registerCommandUrl);

            if (string.IsNullOrEmpty(result))
            {
                Log.Error(
                    "В результате обращения к управляющему модулю возникла ошибка, регистрация не была завершена.");
                return false;
            }

            var success = 0;
            try
            {
                // A missing "success" tag or unparsable JSON throws here. The value then stays 0,
                // so the method returns false, and only exactly 1 counts as success.
                success = Convert.ToInt32(JObject.Parse(result)["success"].ToString());
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return success == 1;
        }



        /// <summary>
        /// Выполнить запрос
        /// </summary>
        /// <param name="userInfo">Данные для отправки</param>
        /// <param name="registerCommandUrl">URL</param>
        /// <returns>Ответ от управляющего модуля</returns>
        private static string SendRequest(object userInfo, string registerCommandUrl)
        {
            string result = null;
            try
            {
                var httpWebRequest = WebRequest.Create(registerCommandUrl) as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.Method = "POST";
                    // Sends the body at once instead of waiting for a 100-Continue reply first.
                    httpWebRequest.ServicePoint.Expect100Continue = false;
                    // The timeout is in milliseconds, so 20 seconds.
                    httpWebRequest.Timeout = 20000;
                    httpWebRequest.ContentType = "application/json";

                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        streamWriter.Write(userInfo.ToString());
                }

                // Disposed, or the connection stays taken and after two requests the next one times out.
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    result = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                Log.InfoFormat("Получен результат : {0}", result);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // Returns null on any failure, and callers treat null or empty as an error.
            return result;
        }

        /// <summary>
        /// Активировать пользователя
        /// </summary>
        /// <param name="uid">UID регистрируемого пользователя</param>
        /// <param name="cid">CADES регистрируемого пользователя</param>
        /// <returns>Результат активации, true - успешно, иначе - false</returns>
        public bool ActivateUser(string uid, string cid)
        {
            Log.Info("Будет произведена активация с параметрами:");
            Log.InfoFormat("uid : {0}", uid);
            Log.InfoFormat("cid : {0}", cid);

            dynamic userInfo = new JObject();
            userInfo.uid = uid;
            userInfo.cid = cid;

            var activateCommandUrl = "http://" + _url + ":8080" + "/" +
                                     "skzi" + "/" + UserActivate;
            Log.InfoFormat("Будет активирован объект : {0}", userInfo);
            Log.InfoFormat("URL для активации : {0}", activateCommandUrl);
            var result = SendRequest(userInfo, activateCommandUrl);

            if (string.IsNullOrEmpty(result))
            {
                Log.Error(
                    "В результате обращения к управляющему модулю возникла ошибка, активация не была завершена.");
                return false;
            }

            try
            {
                JObject jObject = JObject.Parse(result);
                // A missing error_code tag throws and ends at the final return false. Numbers
                // outside the enum fall to the default case.
                var error = (ActivationErrorCode)Convert.ToInt32(jObject[ErrorCode].ToString());
                switch (error)
                {
                    case ActivationErrorCode.SystemError:
                        return false;
                    case ActivationErrorCode.UserNotExist:
                        return false;
                    case ActivationErrorCode.AdminNotRegYet:
                        return false;
                    case ActivationErrorCode.AdminReject:
                        // Rejection turns the plugin off persistently. The break then leads to the
                        // final return false.
                        Log.WarnFormat("Администратор отклонил активацию, плагин синхронизации будет отключен.");
                        Settings.Default.enabled = false;
                        Settings.Default.Save();
                        break;
                    case ActivationErrorCode.CheckSumEarned:
                        // If the checkSum tag is missing, this throws before anything is saved,
                        // and the method returns false.
                        var checkSum = jObject[CheckSum].ToString();
                        Settings.Default.checkSum = checkSum;
                        Settings.Default.Save();
                        return true;
                    case ActivationErrorCode.ReActivate:
                        return true;
                    case ActivationErrorCode.AlreadyActivate:
                        Log.Error("Пользователь был активирован ранее. Требуется повторная регистрация.");
                        return false;
                    case ActivationErrorCode.AllowReActivate:
                        Log.Info("Пользователю разрешена повторная активация.");
                        // A renewed activation replaces the stored checksum, just as a first one
                        // does.
                        var newCheckSum = jObject[CheckSum].ToString();
                        Settings.Default.checkSum = newCheckSum;
                        Settings.Default.Save();
                        return true;
                    default:
                        Log.Error("Код ответа не определен.");
                        return false;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return false;
        }

        public byte[] LoadPrintForm(string formname, string cid, string uid)
        {
            dynamic request = new JObject();
            request.formname = formname;
            request.cid = cid; 
            request.uid = uid; 

            // Unlike SendRequest, this method does not catch anything, so network and HTTP errors
            // reach the caller.
            HttpWebRequest req = WebRequest.Create("http://" + _url + ":8080/skzi/user.getprintform") as HttpWebRequest;
            if (req == null) throw new Exception("Не удалось создать запрос");
            req.Method = "POST";
            req.ServicePoint.Expect100Continue = false;
            req.Timeout = 20000;
            req.ContentType = "application/json";
            using (var streamWriter = new StreamWriter(req.GetRequestStream())) streamWriter.Write(request.ToString());
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // GetResponse already throws on error statuses, so this also rejects the remaining
                // non-200 replies, such as 204.
                if (resp.StatusCode != HttpStatusCode.OK) throw new Exception("Сервер вернул статус " + resp.StatusCode.ToString());
                var respStream = resp.GetResponseStream();
                var ms = new MemoryStream();
                respStream.CopyTo(ms);
                // The whole form is buffered in memory before it is returned.
                return ms.ToArray();
            }
        }

        public void OpenStatementForm(string formname, string cid, string uid)
        {
            // An empty host means SetUrl failed or never ran.
            if (string.IsNullOrEmpty(_url))
            {
                throw new NullReferenceException("Недоступен url сервера указанный в настройках");
            }

            Shell.Open(string.Format(
                "http://{0}:8080/skzi/skzidoc.xhtml?doc_cid={1}&doc_uid={2}&doc_objectClass={3}",
                _url, HttpUtility.UrlEncode(cid), HttpUtility.UrlEncode(uid), formname));
        }
    }
}
