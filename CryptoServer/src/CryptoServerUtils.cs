using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using SelreRa;
using SelreRa.utils;
using System;
using log4net;
using CrPluginAPI;
using Newtonsoft.Json.Linq;
using SelreRa.CryptoApiProvider;
using SelreRa.Enums;
using SelreRa.forms;

namespace CryptoServer
{
    /// <summary>
    /// Helpers the plugin uses to read request parameters, convert results for the host and choose
    /// a signing certificate.
    /// </summary>
    static class CryptoServerUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoServerUtils));

        /// <summary>
        /// Returns an empty string when the key is absent, so callers never get a
        /// KeyNotFoundException for a missing parameter.
        /// </summary>
        internal static string SetValueFromParameters(this Dictionary<string, string> parameters, string param)
        {
            if (!parameters.ContainsKey(param)) return "";
            return parameters[param];
        }

        /// <summary>
        /// Sends the "data" token as JSON text together with the result type, narrowed to sbyte,
        /// and the message.
        /// </summary>
        internal static CrResult Convert(this SelreRaResult res)
        {
            var token = res.JObject["data"];
            return new CrResult((sbyte)res.ResultType, res.Message, token.ToString());
        }

        /// <summary>
        /// Never throws; every failure is logged and reported through result, and the returned
        /// certificate is then null.
        /// </summary>
        public static X509Certificate2 ChooseCertificate(string defaultCertificate, string titleDialog,
            SelreRa.Params.CheckConfigParams checkConfigParams, out SelreRaResult result,
            Action<string, string> setLoginPassword)
        {
            X509Certificate2 x509Certificate2 = null;
            try
            {
                if (checkConfigParams.UseCloudSign)
                {
                    // In cloud mode the certificate comes from the remote service, which must be
                    // authenticated before it is asked for one.
                    var vipNetServiceProxy = new VipNetServiceProxy(checkConfigParams.CloudSignServerUrl,
                        checkConfigParams.CloudSignServerLogin, checkConfigParams.CloudSignServerPassword,
                        setLoginPassword, null, null);

                    vipNetServiceProxy.Authenticate();
                    x509Certificate2 = vipNetServiceProxy.GetCertificate(defaultCertificate);
                    // The dialog is shown only when the default certificate is not found in the
                    // cloud.
                    if (x509Certificate2 == null)
                    {
                        var userChoiceCloud = new UserChoiceCloud(vipNetServiceProxy);
                        x509Certificate2 =
                            UserChoiceCloudSelection(userChoiceCloud.ShowDialog(), userChoiceCloud);
                    }
                }
                else
                {
                    var checkConfig = new CheckConfig(checkConfigParams);

                    var certCollection = SelreRaUtils.FindCertificate(defaultCertificate,
                        Properties.Settings.Default.serialNumbers,
                        Properties.Settings.Default.serialNumbersCA, checkConfig, false, true);

                    try
                    {
                        Log.DebugFormat("Сертификатов найдено: {0}", certCollection.Count);
                        x509Certificate2 = SelreRaUtils.ChooseCertificate(certCollection, titleDialog);
                    }
                    finally
                    {
                        // The collection is cleared even if the selection dialog throws.
                        certCollection.Clear();
                    }
                }

                // A missing certificate is turned into an error here so that both branches report
                // it the same way.
                if (x509Certificate2 == null)
                    throw new Exception("Не выбран сертификат для проведения криптографических операций");

                // A default result means success.
                result = new SelreRaResult();
            }
            catch (Exception e)
            {
                Log.Error(e);
                result = new SelreRaResult(ResultType.Error, e.Message, "");
            }

            return x509Certificate2;
        }

        /// <summary>
        /// Returns null only when the dialog gives no choice; every choice except SetNew with a
        /// selected certificate throws.
        /// </summary>
        private static X509Certificate2 UserChoiceCloudSelection(DefaultCertificateChoice? choice,
            UserChoiceCloud userChoiceCloud)
        {
            if (choice != null)
            {
                switch (choice)
                {
                    case DefaultCertificateChoice.SetNew:
                        Log.Info("Пользователь выбрал новый сертификат.");
                        if (userChoiceCloud.ChooseCertificate == null)
                            throw new Exception(
                                "Пользователь не выбрал сертификат для инициализации, либо в системе отсутствуют подходящие сертифкаты.");
                        return userChoiceCloud.ChooseCertificate;
                    case DefaultCertificateChoice.BlockInit:
                        var message = "Пользователь решил блокировать инициализацию до перезапуска приложения.";
                        Log.Info(message);
                        // Keeps initialization blocked until the application restarts.
                        CryptoApiHelper.IsBlocked = true;
                        throw new Exception(message);
                    case DefaultCertificateChoice.Ignore:
                        var message2 = "Пользователь решил игнорировать ошибки проверки сертификата.";
                        Log.Info(message2);
                        throw new Exception(message2);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return null;
        }
    }
}
