using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using CrClient.Abstract;
using CrClient.pluginUtils;
using CrPluginAPI;
using CrPluginAPI.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace CrClient.Http {
    internal class CrHttpServer : LocalHttpServer, IDisposable {
        private readonly ICrManager _crManager;
        private bool _disposed;
        private const string XmlConst = "<?xml version=\"1.0\"?>\r\n<cross-domain-policy>\r\n<allow-access-from domain=\"*\" />\r\n</cross-domain-policy>\r\n";
 
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrHttpServer));
        
        public CrHttpServer(int port, ICrManager crManager) : base(port) {
            // A null manager is only logged. ExecuteMethod later returns an error result in that
            // case.
            _disposed = false;
            if (crManager != null) {
                _crManager = crManager;
                Log.Debug("Объект crManager создан.");
            } else {
                Log.Error("Объект crManager не создан");
            }
        }

        #region Functions

        public int Timeout { get; set; }

        public void Dispose() {
            Log.Debug("Освобождение ресурсов");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public delegate void ChangeSettingsEvent(object sender, ChangeSettingsEventArgs e);

        public event ChangeSettingsEvent SettingsChanged;

        public override void HandleGetRequest(HttpProcessor httpProcessor, bool writeSuccess) {
            // The flag is inverted into useSsl, so false selects the SSL stream; the HTTPS
            // overloads below always pass false.
            HandleRequest(httpProcessor, !writeSuccess);
        }

        public void HandleRequest(HttpProcessor httpProcessor, bool useSsl, StreamReader inputSream = null) {
            if (httpProcessor.HttpUrl == null) {
                Log.Error("Отсутствует адрес запроса");
                return;
            }
            Log.Debug("Обработка запроса " + httpProcessor.HttpUrl);
            string pluginName;
            string action;
            GetActionUrl(httpProcessor.HttpUrl, out pluginName, out action);
            // Decoding happens after splitting, so an encoded '/' inside a name does not create an
            // extra segment.
            pluginName = HttpUtility.UrlDecode(pluginName);
            action = HttpUtility.UrlDecode(action);

            // The Flash policy file and favicon are answered here, without plugin lookup.
            if ("crossdomain.xml".Equals(pluginName, StringComparison.OrdinalIgnoreCase)) {
                WriteResult(httpProcessor, useSsl, GetFlashCrossDommainPolicy());
                return;
            }
            if ("favicon.ico".Equals(pluginName, StringComparison.OrdinalIgnoreCase)) {
                // Browsers request a favicon automatically; an empty success body answers it.
                WriteResult(httpProcessor, useSsl, "");
                return;
            }

            CheckStatus actStatus;
            CrResult execResult;
            try {
                execResult = GenResponse(httpProcessor, inputSream, pluginName, action, out actStatus);
            } catch (Exception ex) {
                Log.Error(ex);
                actStatus = default(CheckStatus);
                execResult = new CrResult(-1, ex.Message, "");
            }

            // A non-default status sends the plugin's raw Data without the JSON wrapper. An
            // exception resets the status to default, so errors are always sent wrapped.
            if (actStatus != default(CheckStatus)) {
                WriteResult(httpProcessor, useSsl, execResult.Data);
            } else {
                WriteResult(httpProcessor, useSsl, execResult);
            }
        }

        internal void WriteResult(HttpProcessor httpProcessor, bool useSsl, string res) {
            var output = GetStreamWriter(httpProcessor, useSsl);
            if (output == null) {
                Log.Error("Не удалось получить поток для ответа");
                return;
            }
            httpProcessor.WriteSuccess(output);

            try {
                output.WriteLine(res);
            } catch (Exception ex) {
                Log.Error(ex);
                output.Write(ex.Message);
            }
        }

        internal void WriteResult(HttpProcessor httpProcessor, bool useSsl, CrResult execResult) {
            //Оборачиваем ответ плагина, чтобы получуть один корректный json
            JObject res;
            try {
                // JToken.Parse throws when Data is not valid JSON. The catch then embeds Data as a
                // plain string, so the response is still one JSON object.
                res = new JObject(new JProperty("Success", execResult.Success),
                    new JProperty("Message", execResult.Message), new JProperty("Data", JToken.Parse(execResult.Data)));
            } catch {
                //Если oтвет прошел в Data без обертки в корректный json
                Log.Warn("Повторная попытка получить корректный ответ");
                res = new JObject(new JProperty("Success", execResult.Success),
                    new JProperty("Message", execResult.Message),
                    new JProperty("Data", execResult.Data));
            }

            var serializer = new JsonSerializer {Formatting = Formatting.Indented};

            var output = GetStreamWriter(httpProcessor, useSsl);
            if (output == null) {
                Log.Error("Не удалось получить поток для ответа");
                return;
            }

            httpProcessor.WriteSuccess(output);
            try {
                serializer.Serialize(output, res);
            } catch (Exception ex) {
                Log.Error(ex);
                output.Write(ex.Message);
            }
        }

        internal StreamWriter GetStreamWriter(HttpProcessor httpProcessor, bool useSsl) {
            if (useSsl) {
                if (httpProcessor.SslStream == null) {
                    Log.Error("Отсуствует SslStream");
                    return null;
                }
                // AutoFlush pushes every write straight into the SSL stream, with no explicit
                // flush.
                return new StreamWriter(httpProcessor.SslStream) {AutoFlush = true};
            } else {
                if (httpProcessor.OutputStream == null) {
                    Log.Error("Отсуствует OutputStream");
                    return null;
                }

                return httpProcessor.OutputStream;
            }
        }

        public void GetActionUrl(string url, out string pluginName, out string action) {
            pluginName = "";
            action = "";
            url = url.TrimStart('/');

            var arrStrs = url.Split('?');
            // Takes the first two path segments, for example "/plugin/act/x?a=1" gives pluginName
            // "plugin" and action "act". An empty URL leaves both as empty strings.
            if (arrStrs.Length == 0) return;
            var reqs = arrStrs[0].Split('/');
            if (reqs.Length > 0) pluginName = reqs[0];
            if (reqs.Length > 1) action = reqs[1];
        }

        public Dictionary<string, string> GetParamsUrl(string data) {
            try {
                var param = HttpUtility.ParseQueryString(data);
                // Repeated query keys come back comma-joined from the NameValueCollection. Two
                // keys that map to the same camelCase name make ToDictionary throw, and the catch
                // then returns an empty dictionary.
                return param.Keys.Cast<string>().ToDictionary(CrPluginUtils.ToCamelCase, v => param[v]);
            } catch (Exception ex) {
                Log.Error("Не удалось получить параметры из url", ex);
                return new Dictionary<string, string>();
            }
        }

        public Dictionary<string, string> GetParamsPost(StreamReader data) {
            using (var jsonReader = new JsonTextReader(data)) {
                try {
                    var reqObj = new JsonSerializer().Deserialize<Dictionary<string, object>>(jsonReader);
                    if (reqObj != null)
                        return reqObj.ToDictionary(k => CrPluginUtils.ToCamelCase(k.Key),
                            k => k.Value == null ? "" : k.Value.ToString());
                } catch (JsonReaderException) {
                    // A body that is not JSON is treated as a urlencoded form. The base stream
                    // must be seekable, or setting Position throws. The reader's buffer is
                    // discarded so reading restarts at byte 0, and only the first line is parsed.
                    data.BaseStream.Position = 0;
                    data.DiscardBufferedData();
                    return GetParamsUrl(data.ReadLine());
                } catch (Exception ex) {
                    Log.Error("Не удалось декодировать json из тела post запроса", ex);
                    throw;
                }
            }

            // Reached when the body is the JSON literal null.
            return new Dictionary<string, string>();
        }

        public override void HandlePostRequest(HttpProcessor httpProcessor, StreamReader inputData,
            bool writeSuccess) {
            HandleRequest(httpProcessor, !writeSuccess, inputData);
        }

        public override void HandleGetRequest(HttpsProcessor httpsProcessor) {
            var httpProcessor = new HttpProcessor(httpsProcessor);
            HandleGetRequest(httpProcessor, false);
        }

        public override void HandlePostRequest(HttpsProcessor httpsProcessor, StreamReader inputData) {
            var httpProcessor = new HttpProcessor(httpsProcessor);
            HandlePostRequest(httpProcessor, inputData, false);
        }

        private static string GetFlashCrossDommainPolicy() {
            var dirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // If the assembly location has no directory, the built-in policy is used.
            if (dirName == null) return XmlConst;
            var fName = Path.Combine(dirName, "crossdomain.xml");
            if (File.Exists(fName)) {
                using (var fs = new FileStream(fName, FileMode.Open, FileAccess.Read)) {
                    try {
                        // The file is read on every request, so edits apply without a restart.
                        return new StreamReader(fs).ReadToEnd();
                    } finally {
                        fs.Close();
                    }
                }
            } else {
                var fInfo = new FileInfo(fName);
                Log.Error("crossdomain.xml не найден по пути " + fInfo.FullName);
                return XmlConst;
            }
        }

        /// <summary>
        /// Вызова нужной функции по ключу запроса
        /// </summary>
        private CrResult GenResponse(HttpProcessor httpProcessor, StreamReader inputStream,
            string pluginName, string action, out CheckStatus actStatus) {
            //Плагин принимает action в стиле C#, хотя и вызывает т.е. PascalCase
            action = CrPluginUtils.ToPascalCase(action);

            //Обработка входных параметров из url
            var urlParams = httpProcessor.HttpUrl.Split(new[] { '?' }, 2);
            // Split only on the first '?', so any later '?' stays part of the query string.
            var pars = urlParams.Length > 1 ? GetParamsUrl(urlParams[1]) : new Dictionary<string, string>();

            //Обработка входных параметров в POST запросе
            if (inputStream != null) {
                var postParams = GetParamsPost(inputStream);
                // POST values overwrite URL values that have the same key.
                foreach (var par in postParams)
                    pars[par.Key] = par.Value;
            }

            if (Log.IsDebugEnabled)
                Log.Debug(pluginName + ". Параметры: "
                          + string.Join(";", pars.Select(x => x.Key + "=" + x.Value)));
            actStatus = _crManager.CheckMethodStatus(pluginName, action, pars, true);

            return ExecuteMethod(pluginName, action, pars);
        }

        private CrResult ExecuteMethod(string pluginName, string action, Dictionary<string, string> pars) {
            Log.Info(String.Format("Плагин {0}. Выполняется функция {1}", pluginName, action));

            //Вывод в debug входных параметров
            if (Log.IsDebugEnabled) {
                var debugParams = new StringBuilder();
                debugParams.AppendFormat("{0}.{1}: ", pluginName, action);
                foreach (var p in pars)
                    debugParams.Append(p.Key).Append("=").Append(p.Value).Append("; ");
                Log.Debug(debugParams);
            }

            CrResult data;

            //Метод плагина, для смены настроек
            if (action == "changeSettings") {
                int port = 0, timeout = 0;
                var isPort = false;
                var useVisibleMessage = true;
                var isVisibleMessage = false;
                var isTimeout = false;

                string method;
                if ((method = pars.ContainsKey("port") ? pars["port"] : null) != null) {
                    isPort = true;
                    // A non-numeric port still sets isPort, but with port 0; timeout below behaves
                    // the same way.
                    int.TryParse(method, out port);
                }
                if ((method = pars.ContainsKey("visibleMessage") ? pars["visibleMessage"] : null) !=
                    null) {
                    isVisibleMessage = true;
                    // A value that fails to parse leaves useVisibleMessage false, not its default
                    // true.
                    bool.TryParse(method, out useVisibleMessage);
                }
                if ((method = pars.ContainsKey("timeout") ? pars["timeout"] : null) != null) {
                    isTimeout = true;
                    int.TryParse(method, out timeout);
                }

                // Settings are only reported through the event. Without a subscriber nothing
                // changes, yet a default success result is still returned.
                if (SettingsChanged != null)
                    SettingsChanged(this,
                        new ChangeSettingsEventArgs(port, useVisibleMessage, timeout, isPort, isVisibleMessage,
                            isTimeout));

                data = new CrResult();
            } else if (_crManager != null)
                data = _crManager.ExecuteMethod(pluginName, action, pars, true, true);
            else {
                data = new CrResult(-1,string.Format("Не удалось выполнить метод {0}. Отсутствует объект _crManager.", action), string.Empty);
                if(Log.IsDebugEnabled) Log.Debug(data);
            }

            if (Log.IsInfoEnabled) {
                Log.Info(String.Format("Плагин {0}. Результат выполнения функции {1}:", pluginName, action));
                // Data is logged only when Success is 0.
                if (data.Success == 0)
                    Log.Info(data.Data);
            }
            return data;
        }

        protected virtual void Dispose(bool disposing) {
            // Repeated calls do nothing; the only state is the disposed flag.
            if (_disposed) {
                return;
            }
            _disposed = true;
        }

        ~CrHttpServer() {
            Dispose(false); 
        }
        #endregion
    }
}
