/*
 * Exposes each cryptographic operation of a server object, found at runtime among the loaded
 * assemblies, as a method of this class. The constructor finds the type, stores reflected handles
 * to its methods and creates one instance, which every later call uses. Most operations build a
 * three-element argument array (operation enum value, string parameter dictionary, boolean flag)
 * and send it through the single reflected OnExecute method by way of ExecuteMethod. Each
 * operation first makes a default CrResult with code -1 and an operation-specific message, and
 * keeps it only if the reflected call fails. SetActionDelegate and SetVisualDelegate pass callback
 * objects to the same server instance.
 */
using System;
using System.Collections.Generic;
using Crplugin = CrPluginAPI.CrPlugin;
using System.Linq;
using System.Reflection;
using static CrPluginAPI.CrPlugin;
using CrPluginAPI.Abstract;
using log4net;

namespace CrPluginAPI.Implementation
{
    /// <summary>
    /// Forwards every operation through reflection to a CryptoServer type found among already
    /// loaded assemblies. Callers should check Success before use.
    /// </summary>
    public class CryptoDelegate : ICryptoDelegate
    {
        #region Members

        /// <summary>
        /// Logger named after the plugin type given to the constructor. It is assigned before the
        /// try block, so the warning and error paths below can always log.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// The one server instance that every reflected call targets. When construction fails it
        /// stays null, and the invokes fall into their catch blocks, except in GetCertRequestUrl.
        /// </summary>
        private readonly object _instance;
        /// <summary>
        /// Reflected OnExecute handle, the shared entry point for every operation except
        /// GetCertRequestUrl and the two delegate setters.
        /// </summary>
        private readonly MethodInfo _method;
        /// <summary>
        /// Reflected GetCertRequestUrl handle, invoked with no arguments.
        /// </summary>
        private readonly MethodInfo _methodInfo;
        /// <summary>
        /// A readonly field, so only the constructor can set it; callers read it directly.
        /// </summary>
        public readonly bool Success;
        /// <summary>
        /// Handle used by SetActionDelegate to pass an ActionDelegate to the server instance.
        /// </summary>
        private readonly MethodInfo _setActionDelegate;
        /// <summary>
        /// Handle used by SetVisualDelegate to pass a VisualDelegate to the server instance.
        /// </summary>
        private readonly MethodInfo _setVisualDelegate;

        #endregion

        #region Constructor

        /// <summary>
        /// The crypto server assembly must be loaded before this runs; it is never loaded here. On
        /// failure the fields stay null and Success stays false.
        /// </summary>
        public CryptoDelegate(Type plugin)
        {
            // log4net names this logger after the full name of the plugin type, so its output is
            // grouped under the calling plugin.
            _log = LogManager.GetLogger(plugin);

            try
            {
                // A snapshot taken once, when the object is built. A crypto server assembly loaded
                // after construction is never picked up by this instance.
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();

                // Matching is by substring of the assembly full name, so any loaded assembly whose
                // name contains "CryptoServer" qualifies, and the first match wins.
                if (!assemblies.Any(asm => asm.FullName.Contains("CryptoServer")))
                {
                    _log.Warn("Плагин криптосервера еще не был загружен.");
                    // An early return skips the assignment to Success, so the object remains
                    // usable but every operation gives back its -1 default.
                    return;
                }

                // If the matched assembly has no type by that name, GetType returns null and the
                // next line throws a NullReferenceException. The catch below handles it, so
                // Success stays false.
                var critType = assemblies.First(asm => asm.FullName.Contains("CryptoServer")).GetType("CryptoServer.CryptoServer");

                // GetMethod returns null for a missing name rather than throwing, so a missing
                // member only surfaces later as an exception at invoke time.
                _method = critType.GetMethod("OnExecute");
                _methodInfo = critType.GetMethod("GetCertRequestUrl");
                _setActionDelegate = critType.GetMethod("SetActionDelegate");
                _setVisualDelegate = critType.GetMethod("SetVisualDelegate");
                // Activator.CreateInstance needs a public parameterless constructor. If it throws,
                // the method handles above are already set but _instance is not.
                _instance = Activator.CreateInstance(critType);
                // Set last, so it is true only when the type was found and an instance was
                // created.
                Success = true;
            }
            catch (Exception ex)
            {
                // The constructor never rethrows, so a caller only learns of a failure by reading
                // Success.
                _log.Error(ex);
            }
        }

        #endregion

        #region Crypto

        /// <summary>
        /// Unlike the other operations, this one calls Invoke inline rather than through
        /// ExecuteMethod. It behaves the same way, with a fixed empty dictionary and the flag set
        /// to false.
        /// </summary>
        public CrResult GetExtensions()
        {
            // Returned unchanged if invocation throws, so callers always get a result with code -1
            // instead of an exception.
            var res = new CrResult(-1, "Ошибка при получении расширений файлов", string.Empty);

            _log.Info("Вызов функции получения расширения файлов.");

            // The server method takes the operation, its parameter dictionary and a boolean flag,
            // in that order. The flag is true only for CurrentCertificate, SetCertificate and
            // SetLatestCertificate.
            object[] paramsArr =
                {Crplugin.SelreRaOperationEnum.GetExtensions, new Dictionary<string, string>(), false};

            // Any exception, including one from a null _method or _instance when construction
            // failed, is caught here, logged, and replaced by the default result.
            try
            {
                // If the server returns null, the cast yields null and null is returned in place
                // of the default.
                res = (CrResult)_method.Invoke(_instance, paramsArr);

                // Checking IsInfoEnabled first avoids formatting res into the message when info
                // logging is off.
                if (_log.IsInfoEnabled)
                    _log.InfoFormat("Получен результат: {0}", res);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return res;
        }

        /// <summary>
        /// Most operations below follow the same steps: a default result, a log line, an argument
        /// array, then ExecuteMethod. They differ only in the enum value, the message text and the
        /// flag.
        /// </summary>
        public CrResult DecryptVerify(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при расшифровании и проверке ЭП контента.", string.Empty);

            _log.Info("Вызов комбинированной функции расшифрования и проверки ЭП контента.");

            // The caller's dictionary is passed by reference, with no null or content check. The
            // server receives exactly what the caller supplied.
            object[] paramsArr = { Crplugin.SelreRaOperationEnum.DecryptVerify, operationParameters, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult GetCurrentCertificate(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при проверки ЭП в режиме совместимости сессии.", string.Empty);

            _log.Info("Вызвана функция получения текущего сертификата.");

            // The third argument is true here, unlike most operations.
            object[] paramsArr = { Crplugin.SelreRaOperationEnum.CurrentCertificate, operationParameters, true };

            // Flag true here; the enum value selects the current-certificate operation.
            res = ExecuteMethod(res, paramsArr);

            // The result is logged again at debug level, after ExecuteMethod has already logged it
            // at info level.
            if (_log.IsDebugEnabled)
                _log.Debug(res);

            return res;
        }

        public CrResult ChooseCertificate(Dictionary<string, string> chooseParams)
        {
            var res = new CrResult(-1, "Ошибка при выборе сертификата.", string.Empty);

            _log.Info("Вызвана функция выбора сертификата.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.ChooseCertificate, chooseParams, false };

            // The choice parameters go to the server unchanged; this method adds no keys of its
            // own.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult CryptoInit(Dictionary<string, string> initParams)
        {
            var res = new CrResult(-1, "Ошибка при инициализации криптографической сессии.", string.Empty);

            _log.Info("Вызов функции инициализации криптографической сессии.");

            // Uses the Init enum value. Nothing in this class requires CryptoInit to be called
            // before the other operations.
            object[] paramsArr = { Crplugin.SelreRaOperationEnum.Init, initParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult CheckSession(string sessionId)
        {
            var res = new CrResult(-1, "Ошибка при проверке криптографической сессии.", string.Empty);

            _log.Info("Вызов функции проверки криптографической сессии.");

            // The caller's string is wrapped under the "sessionId" key, the same value as
            // CryptoParamsConst.SessionId.
            object[] paramsArr =
                {
                    Crplugin.SelreRaOperationEnum.CheckSession,
                    new Dictionary<string, string>
                        {
                            {"sessionId", sessionId}
                        },
                    false
                };

            // A null sessionId is kept as a null dictionary value, because Dictionary allows null
            // values, and it is forwarded to the server as is.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult Sign(Dictionary<string, string> signParams)
        {
            var res = new CrResult(-1, "Ошибка при подписании контента.", string.Empty);

            _log.Info("Вызов функции подписания контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.Sign, signParams, false };

            // Same flow as the other operations. If the server returns null, the cast gives null
            // and that null is returned instead of the default.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult CounterSign(Dictionary<string, string> counterSignParams)
        {
            var res = new CrResult(-1, "Ошибка при добавлении заверяющей ЭП.", string.Empty);

            _log.Info("Вызов функции добавлении заверяющей ЭП.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.CounterSign, counterSignParams, false };

            // The counter-sign parameters pass through unchanged, just like the plain signing
            // call.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult Verify(Dictionary<string, string> verifyParams)
        {
            var res = new CrResult(-1, "Ошибка при проверке ЭП контента.", string.Empty);

            _log.Info("Вызов функции проверки ЭП контента.");


            object[] paramsArr = { Crplugin.SelreRaOperationEnum.Verify, verifyParams, false };

            // Verification has no special handling here; the server alone decides the result code.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult Encrypt(Dictionary<string, string> encryptParams)
        {
            var res = new CrResult(-1, "Ошибка при шифровании контента.", string.Empty);

            _log.Info("Вызов функции шифрования контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.Encrypt, encryptParams, false };

            // Encrypt and Decrypt differ only in the enum value and the default message.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult Decrypt(Dictionary<string, string> decryptParams)
        {
            var res = new CrResult(-1, "Ошибка при дешифровании контента.", string.Empty);

            _log.Info("Вызов функции дешифрования контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.Decrypt, decryptParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleSign(Dictionary<string, string> signParams)
        {
            var res = new CrResult(-1, "Ошибка при множественном подписании контента.", string.Empty);

            _log.Info("Вызов функции множественного подписания контента.");

            // The Multiple* operations share the same flag, false, and the same single OnExecute
            // entry point. Only the enum value tells the server which batch operation to run.
            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleSign, signParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleVerify(Dictionary<string, string> verifyParams)
        {
            var res = new CrResult(-1, "Ошибка при множественной проверке ЭП контента.", string.Empty);

            _log.Info("Вызов функции множественной проверки ЭП контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleVerify, verifyParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleSignXml(Dictionary<string, string> signParams)
        {
            var res = new CrResult(-1, "Ошибка при множественном подписании в формате XMLDsig.", string.Empty);

            _log.Info("Вызов функции множественного подписания в формате XMLDsig.");

            // The XML variants of batch signing and verification use their own enum values but the
            // same argument layout.
            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleSignXml, signParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleVerifyXml(Dictionary<string, string> verifyParams)
        {
            var res = new CrResult(-1, "Ошибка при множественной проверке ЭП в формате XMLDsig.", string.Empty);

            _log.Info("Вызов функции множественной проверки ЭП в формате XMLDsig.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleVerifyXml, verifyParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleEncrypt(Dictionary<string, string> encryptParams)
        {
            var res = new CrResult(-1, "Ошибка при множественном шифровании контента.", string.Empty);

            _log.Info("Вызов функции множественного шифрования контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleEncrypt, encryptParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleDecrypt(Dictionary<string, string> decryptParams)
        {
            var res = new CrResult(-1, "Ошибка при множественном дешифровании контента.", string.Empty);

            _log.Info("Вызов функции множественного дешифрования контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleDecrypt, decryptParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult MultipleCounterSign(Dictionary<string, string> counterSignParams)
        {
            var res = new CrResult(-1, "Ошибка при множественном добавлении заверяющей ЭП.", string.Empty);

            _log.Info("Вызов функции множественного добавлении заверяющей ЭП.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.MultipleCounterSign, counterSignParams, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult SignEncrypt(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при подписании и шифровании контента.", string.Empty);

            _log.Info("Вызов комбинированной функции подписания и шифрования контента.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.SignEncrypt, operationParameters, false };
            // The combined sign-and-encrypt call takes one dictionary for both steps. Any split of
            // its keys is left to the server.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult KillSession(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при удалении сессии.", string.Empty);

            _log.Info("Вызов функции удаления сессии");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.KillSession, operationParameters, false };

            // KillSession takes a dictionary, unlike CheckSession, so the caller must supply the
            // session key itself.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult GetCrlData(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при получении данных о CRL.", string.Empty);

            // Logged at debug level rather than info, so this call leaves no entry when only info
            // logging is on.
            _log.Debug("Вызов функции получения данных о CRL.");

            object[] paramsArr = { Crplugin.SelreRaOperationEnum.GetCrlData, operationParameters, false };
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult GetX509NameValueList(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при получении значений из X509Name.", string.Empty);

            _log.Debug("Вызов функции получении значений из X509Name.");
            // The using static directive makes CrPlugin's nested enum usable without the Crplugin
            // alias. This is the same enum as Crplugin.SelreRaOperationEnum above.
            object[] paramsArr = { SelreRaOperationEnum.GetX509NameValueList, operationParameters, false };

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult GetCheckQualConfigVersions(Dictionary<string, string> operationParameters)
        {
            // The array is built before the default result, but neither step depends on the other,
            // so their order does not matter.
            object[] paramsArr = { SelreRaOperationEnum.GetCheckQualConfigVersions, operationParameters, false };
            // The default message is reused from session removal, so a failure reports that text.
            var res = new CrResult(-1, "Ошибка при удалении сессии.", string.Empty);

            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        /// <summary>
        /// The server's result is discarded. The debug log shows only the local default, never the
        /// real outcome.
        /// </summary>
        public void LockFile(Dictionary<string, string> operationParameters)
        {
            object[] paramsArr = { SelreRaOperationEnum.LockFile, operationParameters, false };
            var res = new CrResult(-1, "Ошибка при удалении сессии.", string.Empty);

            // ExecuteMethod's return value is not assigned, so res still holds the local -1
            // default after this line.
            ExecuteMethod(res, paramsArr);

            try
            {
                if (_log.IsDebugEnabled)
                    _log.Debug(res);
            }
            catch (Exception)
            {

            }

        }

        public void SetCertificate(string serialNumber)
        {
            // The serial number is written to the info log before the server is called.
            _log.InfoFormat("Выполняется операция установки сертификата по умолчанию с серийным номером {0}", serialNumber);

            // The serial number goes under the "serial" key, which has no constant in
            // CryptoParamsConst.
            object[] paramsArr = { SelreRaOperationEnum.SetCertificate, new Dictionary<string, string>() { { "serial", serialNumber } }, true };
            // This default is only the fallback given to ExecuteMethod. Because the return value
            // is discarded, it has no effect outside this method.
            var res = new CrResult(-1, "Ошибка при установке нового сертификата по умолчанию.", string.Empty);

            // The result is discarded, so failures show up only in the log.
            ExecuteMethod(res, paramsArr);
        }

        /// <summary>
        /// No try/catch: if construction failed, this throws instead of returning a default, unlike
        /// the other operations.
        /// </summary>
        public string GetCertRequestUrl()
        {
            // Invoke is passed a null argument array, which fits a server method that takes no
            // parameters. A null return casts to null, while any other non-string return throws
            // InvalidCastException.
            return (string)_methodInfo.Invoke(_instance, null);
        }

        public CrResult SignXml(Dictionary<string, string> signXmlParams)
        {
            var res = new CrResult(-1, "Ошибка создания ЭП в формате XMLDsig.", string.Empty);

            _log.Info("Вызов функции создания ЭП в формате XMLDsig.");

            object[] paramsArr = { SelreRaOperationEnum.SignXml, signXmlParams, false };

            // The default message matches the one in SignXmlSmev; the two operations differ only
            // in their enum value.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult SignXmlSmev(Dictionary<string, string> signXmlParams)
        {
            var res = new CrResult(-1, "Ошибка создания ЭП в формате XMLDsig.", string.Empty);

            _log.Info("Вызов функции создания ЭП в формате XMLDsig.");

            object[] paramsArr = { SelreRaOperationEnum.SignXmlSmev, signXmlParams, false };

            // Uses the SignXmlSmev enum value, with the same argument layout as SignXml.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult VerifyXml(Dictionary<string, string> verifyXmlParams)
        {
            var res = new CrResult(-1, "Ошибка при проверке ЭП формата XMLDSig.", string.Empty);

            _log.Info("Вызов функции проверки ЭП формата XMLDSig.");

            object[] paramsArr = { SelreRaOperationEnum.VerifyXml, verifyXmlParams, false };

            // XML signature verification goes through the same OnExecute path as plain Verify.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult CalcHash(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при вычислении значения хэша.", string.Empty);

            _log.Info("Вызов функции вычисления значения хэша.");

            object[] paramsArr = { SelreRaOperationEnum.CalcHash, operationParameters, false };

            // Hash calculation uses the shared entry point; any algorithm choice must travel in
            // the parameter dictionary.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public CrResult VerifyHash(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при проверке значения хэша.", string.Empty);

            _log.Info("Вызов функции проверки значения хэша");

            object[] paramsArr = { SelreRaOperationEnum.VerifyHash, operationParameters, false };

            // VerifyHash pairs with CalcHash, and the comparison itself happens in the server.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        public void SetLatestCertificate()
        {
            _log.Info("Выполняется операция установки последнего по изданию сертификата по умолчанию с серийным номером");

            // Sends an empty parameter dictionary with the flag set to true.
            object[] paramsArr = { SelreRaOperationEnum.SetLatestCertificate, new Dictionary<string, string>(), true };
            // The fallback is never returned, because the method is void and discards
            // ExecuteMethod's result.
            var res = new CrResult(-1, "Ошибка при установке нового сертификата по умолчанию.", string.Empty);

            ExecuteMethod(res, paramsArr);
        }

        public CrResult IsAttachedSignature(Dictionary<string, string> operationParameters)
        {
            var res = new CrResult(-1, "Ошибка при определении типа ЭП.", string.Empty);

            _log.Info("Вызов функции определения типа ЭП.");

            object[] paramsArr = { SelreRaOperationEnum.IsAttachedSignature, operationParameters, false };

            // The server's answer about the signature type is carried back in the returned
            // CrResult.
            res = ExecuteMethod(res, paramsArr);

            return res;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Exceptions, including those from an uninitialised instance, are logged and swallowed.
        /// </summary>
        public void SetActionDelegate(ActionDelegate actionDelegate)
        {
            // This info line is written before the invoke, so it appears even when the call then
            // fails.
            _log.Info("Вызов функции установки объекта для выполнения межплагинных операций.");

            // The delegate object is the only argument. A null delegate is forwarded without a
            // check.
            object[] paramsArr = { actionDelegate };

            try
            {
                // When construction failed, _setActionDelegate or _instance is null. The resulting
                // exception is caught below, so a failed registration shows up only in the log.
                _setActionDelegate.Invoke(_instance, paramsArr);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// The res passed in is the fallback. It is replaced only when invoke succeeds, and any
        /// exception, including a null method or instance after failed construction, is logged and
        /// not rethrown.
        /// </summary>
        private CrResult ExecuteMethod(CrResult res, object[] parameters)
        {
            try
            {
                // MethodInfo.Invoke wraps an exception thrown inside the server method in a
                // TargetInvocationException. The logged exception is that wrapper, with the
                // server's error as its inner exception.
                res = (CrResult)_method.Invoke(_instance, parameters);

                if (_log.IsInfoEnabled)
                    _log.InfoFormat("Получен результат: {0}", res);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            // Example: calling Sign with no crypto server loaded leaves _method null, Invoke
            // throws a NullReferenceException, it is logged, and the caller gets the signing
            // default with code -1.
            return res;
        }

        #endregion
        /// <summary>
        /// Like SetActionDelegate, failures are logged and never thrown to the caller.
        /// </summary>
        public void SetVisualDelegate(Abstract.VisualDelegate visualDelegate)
        {
            // Logged before the invoke, like the action-delegate setter.
            _log.Info("Вызов функции установки объекта для взаимодействия с треем.");

            // The VisualDelegate instance passed here is the object whose OnX methods the server
            // can call to raise tray-icon and balloon-tip events.
            object[] paramsArr = { visualDelegate };

            try
            {
                // Like the other reflected calls, this targets the one instance created in the
                // constructor, so every delegate passed here goes to the same server object.
                _setVisualDelegate.Invoke(_instance, paramsArr);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
    }
}
