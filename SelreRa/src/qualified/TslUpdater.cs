using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using CrPluginAPI;
using SelreRa.Annotations;
using Newtonsoft.Json.Linq;
using log4net;

namespace SelreRa.qualified
{
    public class TslUpdater
    {
        private const string Title = "Обновление реестра аккредитованных УЦ";
        [NotNull]
        private readonly CrPlugin _cryptoServer;

        /// <summary>
        /// The updater writes to the log of another type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
        /// <summary>
        /// Process-wide flag, shared by every instance and read or written only under _lock, so
        /// that only one update runs at a time.
        /// </summary>
        private static bool _updateStarted = false;
        private static readonly object _lock = new object();

        public TslUpdater([NotNull] CrPlugin cryptoServer)
        {
            _cryptoServer = cryptoServer ?? throw new ArgumentNullException(nameof(cryptoServer));
        }

        /// <summary>
        /// Downloads the registry, checks its signature and installs it only when its version is
        /// higher than the current one; all errors are logged, and shown if asked.
        /// </summary>
        public void Update(string url, bool showBaloonMessage)
        {
            if (string.IsNullOrEmpty(url))
            {
                const string err1 = "Не задан URL реестра аккредитованных УЦ, проверьте настройки приложения";
                Log.Error(err1);
                if (showBaloonMessage)
                {
                    _cryptoServer.VisualDelegate.OnShowBaloonTip(Title, err1, ToolTipIcon.Error, 0);
                }
                return;
            }

            // Must come after the URL check: every return after this point passes through the
            // finally block, which clears the flag.
            if (!SetUpdateStarted())
            {
                const string err2 = "Обновление реестра аккредитованных УЦ уже выполняется";
                Log.Warn(err2);
                if (showBaloonMessage)
                {
                    _cryptoServer.VisualDelegate.OnShowBaloonTip(Title, err2, ToolTipIcon.Warning, 0);
                }
                return;
            }

            var tslFile = "";
            try
            {
                if (showBaloonMessage)
                {
                    _cryptoServer.VisualDelegate.OnShowBaloonTip(Title, "Выполняется обновление реестра аккредитованных УЦ",
                        ToolTipIcon.Info, 0);
                }

                tslFile = DownloadTsl(url);
                // Signature check comes before loading, so an unsigned or invalid file is never
                // parsed or installed.
                VerifySignature(tslFile);

                var tslList = new TslList();
                tslList.Load(tslFile);

                Log.InfoFormat("Текущая версия реестра аккредитованных УЦ - {0}, загруженная версия - {1}", TslList.GetTslVersion(), tslList.TslVersion);

                // An equal version is treated as already current; a non-numeric version throws and
                // is reported as a failed update.
                if (TslList.GetTslVersion() != null && int.Parse(TslList.GetTslVersion()) >= int.Parse(tslList.TslVersion))
                {
                    string info = $"Используется актуальная версия реестра аккредитованных УЦ, обновление не требуется";
                    Log.Info(info);
                    if (showBaloonMessage)
                    {
                        _cryptoServer.VisualDelegate.OnShowBaloonTip(Title, info, ToolTipIcon.Info, 0);
                    }
                    return;
                }

                Log.Debug("Сохранение TSL в директорию приложения");
                string newTslPath = TslList.GetTslPath() ?? Path.Combine(Path.GetDirectoryName(_cryptoServer.GetType().Assembly.Location), "TSLExt.1.0.xml");
                // File.Move fails if the target exists, so the old file is deleted first.
                if (File.Exists(newTslPath))
                {
                    File.Delete(newTslPath);
                }
                File.Move(tslFile, newTslPath);
                // The loaded list now points at its installed path and not at the temp file.
                tslList.TslPath = newTslPath;

                Log.Debug("Обновление TSL в памяти");
                TslList.CurrentTslList = tslList;
                Log.Info("Обновление TSL завершено");

                if (showBaloonMessage)
                {
                    _cryptoServer.VisualDelegate.OnShowBaloonTip(Title,
                        $"Обновление реестра аккредитованных УЦ выполнено, текущая версия: {TslList.GetTslVersion()}",
                        ToolTipIcon.Info, 0);
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при обновлении TSL", e);
                if (showBaloonMessage)
                {
                    string msg = "Не удалось выполнить обновление реестра аккредитованных УЦ\r\n" + e.Message;
                    _cryptoServer.VisualDelegate.OnShowBaloonTip(Title, msg, ToolTipIcon.Error, 0);
                }
            }
            finally
            {
                // When the move succeeded the temp file no longer exists and nothing is deleted.
                if (File.Exists(tslFile))
                {
                    try
                    {
                        File.Delete(tslFile);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Ошибка при удалении временного файла TSL: " + tslFile, ex);
                    }
                }

                lock (_lock)
                {
                    _updateStarted = false;
                }
            }
        }

        private bool SetUpdateStarted()
        {
            lock (_lock)
            {
                if (_updateStarted)
                {
                    return false;
                }

                _updateStarted = true;
                return true;
            }
        }

        private string DownloadTsl(string url)
        {
            try
            {
                var webClient = new System.Net.WebClient();
                // GetTempFileName creates an empty file that is left behind; the download goes to
                // a separate path ending in ".xml".
                var file = Path.GetTempFileName() + ".xml";
                webClient.DownloadFile(new Uri(url), file);
                webClient.DownloadFile(new Uri(url + ".sig"), file + ".sig");
                return file;
            }
            catch (Exception e)
            {
                throw new Exception($"Ошибка при загрузке TSL по адресу {url}", e);
            }
        }

        private void VerifySignature(string tslFile)
        {
            var sessionId = InitSession();
            try
            {
                var args = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"sessionId", sessionId },
                    {"content", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tslFile)) },
                    {"contentType", 2.ToString() },
                    {"searchFile", bool.TrueString }
                };

                var verifyRes = _cryptoServer.OnExecute(
                    CrPlugin.SelreRaOperationEnum.Verify, args, false) as CrResult;

                Log.InfoFormat("Результат проверки ЭП : {0}", verifyRes);

                var passed = false;
                if (verifyRes != null && verifyRes.Success == 0)
                {
                    passed = ParseVerifyResult(verifyRes);
                }

                if (!passed)
                {
                    throw new Exception("Загруженный файл TSL не прошел проверку ЭП");
                }
            }
            finally
            {
                // The session is closed whether verification passes or throws.
                KillSession(sessionId);
            }
        }

        private string InitSession()
        {
            try
            {
                var input = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "useDefault", bool.TrueString },
                    { "revocationFlag", null },
                    { "revocationMode", null },
                    { "signExtensions", null },
                    { "signFlag", null },
                    { "verificationFlag", null },
                    { "systemId", Title },
                    { "checkQualifiedMode", null },
                    { "forceInit", bool.TrueString }
                };

                var res = _cryptoServer.OnExecute(CrPlugin.SelreRaOperationEnum.Init, input, false) as CrResult;
                if (res.Success != 0)
                {
                    if (!string.IsNullOrEmpty(res.Data))
                    {
                        Log.Error(res.Data);
                    }
                    throw new Exception(res.Message);
                }

                // A missing "sessionId" property throws here and is wrapped as a session failure.
                var sessionId = JObject.Parse(res.Data).Property("sessionId").Value.ToString();
                return sessionId;
            }
            catch (Exception e)
            {
                throw new Exception("Не удалось инициализировать сессию", e);
            }
        }

        private static bool ParseVerifyResult(CrResult res)
        {
            try
            {
                //разбираем результат
                Log.Info("*** Парсинг результата проверки ЭП ***");

                // Exactly one signature, with status 0, is accepted; any parsing error counts as a
                // failed check.
                var signatures = (JArray)(JObject.Parse(res.Data)["result"]["signatures"]);

                if (signatures == null)
                {
                    Log.Error("Не найдены ЭП у файла TSL.");
                    return false;
                }

                Log.DebugFormat("Блок ЭП: {0}", signatures);

                if (signatures.Count != 1)
                {
                    Log.Error("В документе должна быть одна ЭП.");
                    return false;
                }

                if (Convert.ToInt32(signatures[0]["signature_status"].ToString()) != 0)
                {
                    Log.Error("ЭП недействительна!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("При проверке статуса ЭП TSL произошла ошибка", ex);
                return false;
            }
            Log.Info(("*** Проверка ЭП реестра успешно завершена. ***"));
            return true;
        }

        /// <summary>
        /// Errors are only logged, so a failed close never hides the verification result.
        /// </summary>
        private void KillSession(string sessionId)
        {
            try
            {
                var args = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "sessionId", sessionId },
                    { "systemId", Title }
                };

                var res = _cryptoServer.OnExecute(CrPlugin.SelreRaOperationEnum.Complete, args, false) as CrResult;
                if (res != null && res.Success == 0)
                {
                    Log.InfoFormat("Сессия с идентификатором {0} успешно завершена.", sessionId);
                }
                else
                {
                    Log.ErrorFormat("При завершении сессии с идентификатором {0} произошла ошибка.", sessionId);
                }
            }
            catch (Exception e)
            {
                Log.Error($"При завершении сессии с идентификатором {sessionId} произошла ошибка.", e);
            }
        }
    }
}
