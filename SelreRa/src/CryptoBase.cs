using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelreRa.Models;
using SelreRa.forms;
using CrPluginAPI.Enums;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    /// <summary>
    /// Основной класс для управления
    /// </summary>
    public sealed class CryptoBase : IDisposable
    {
        #region Поля
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// Отвечает за проверку сертификатов
        /// </summary>
        internal SelreRaChecker NetChecker = null;

        /// <summary>
        /// Отвечает за операции с подписями
        /// </summary>
        internal SelreRaSigner NetSigner = null;
        #endregion

        #region Конструкторы и деструкторы

        /// <summary>
        /// Основной класс для управления
        /// </summary>
        /// <param name="checkConfig">Конфигурация для проверки сертификата</param>
        /// <param name="defaultCertificate">Сертификат для подписи</param>
        /// <param name="serialNumbers">Серийные номера сертификатов подписи</param>
        /// <param name="serialNumbersCa">Серийные номера сертификатов CA</param>
        /// <param name="forceInit">Не проверять сертификат перед инициализацией</param>
        /// <param name="verifyOnlyGost">фильтровать сертификаты по ГОСТ</param>
        /// <param name="tspUrl">Адрес для настройки доступа к серверу TSP</param>
        /// <param name="tspHashAlgoritmOid">Алгоритм вычисления хеша для TSP-запроса</param>
        public CryptoBase(CheckConfig checkConfig, string defaultCertificate, string serialNumbers, string serialNumbersCa, bool forceInit, bool verifyOnlyGost, string tspUrl, string tspHashAlgoritmOid)
        {
            // The checker is built before the signer, and both receive the same checkConfig.
            NetChecker = new SelreRaChecker(checkConfig);
            NetSigner = new SelreRaSigner(defaultCertificate, serialNumbers, serialNumbersCa, checkConfig, forceInit, verifyOnlyGost, tspUrl, tspHashAlgoritmOid);

            // The signer must have selected a certificate; every later step, including the status
            // check, works on SigningCert.
            if (NetSigner.SigningCert == null)
                throw new Exception("Не выбран сертификат для проведения криптографических операций.");

            // При форсированной инициализации не проверяем сертификат
            if (forceInit)
            {
                Log.Info("Проверка сертификата не будет выполнена, поскольку используется форсированная инициализация");
                // With forceInit the revocation status is never checked, so a revoked or invalid
                // signing certificate is accepted.
                return;
            }

            // Контролирующая проверка
            Log.Info("Проверка сертификата перед инициализацией");

            // A result of -1 is the only value treated as failure; any other value lets
            // construction finish. The errors array is read only in that case.
            dynamic cStatus = NetChecker.JsonCertStatus(NetSigner.SigningCert);

            // Ошибки нет - продолжаем работу
            if (cStatus.result != -1)
                return;

            Log.Error("Ошибка при проверке сертификата перед инициализацией");

            StringBuilder stringBuilder = new StringBuilder();
            // Messages are joined with no separator, so two errors "A" and "B" become "AB" in both
            // the log and the exception text.
            foreach (var error in cStatus.errors)
                stringBuilder.Append(error["error_info"].ToString());

            Log.Error(stringBuilder.ToString());

            // Throwing here leaves the caller without an instance even though the checker and
            // signer were already created.
            throw new Exception(stringBuilder.ToString());
        }

        #endregion

        #region Методы
        /// <summary>
        /// Очистка переменных класса
        /// </summary>
        public void Dispose()
        {
            // Only the references are dropped; nothing is disposed, and any later call through
            // this instance fails on a null member.
            NetChecker = null;
            NetSigner = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Получить версию библиотеки
        /// </summary>
        /// <returns></returns>
        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Функция отображает форму проверки подписанного документа.
        /// </summary>
        /// <param name="verifyModel">Параметры отображаемой модели</param>
        /// <param name="visualDelegate">Делегат с функциями отображения и заполнения в форме проверки подписанного документа</param>
        public static void DelegateShowVerify(IVerifyControlModel verifyModel, CrPluginAPI.Abstract.VisualDelegate visualDelegate)
        {
            try
            {
                // ShowDialog blocks until the user closes the window; the using block disposes the
                // form afterwards.
                using (VerifyFormEx verifyForm = new VerifyFormEx(verifyModel))
                    verifyForm.ShowDialog();
            }
            catch (Exception e)
            {
                string msgError = "Произошла ошибка во время отображения окна после выполнения операции";
                Log.Error(msgError, e);
                // Errors are reported as a balloon tip instead of being rethrown, so the caller
                // never sees a failure from this method.
                visualDelegate.OnShowBaloonTip(EnumHelper.GetEnumDescription(verifyModel.Operation), msgError, System.Windows.Forms.ToolTipIcon.Error, 0);
            }
        }

        #endregion

        #region reg

        #region Поля класса на которые ссылаются 
        
        /// <summary>
        /// Возвращаем выбранный сертификат для подписи.
        /// </summary>
        internal X509Certificate2 GetCertificate()
        {
            return NetSigner.SigningCert;
        }

        #endregion Поля класса на которые ссылаются 

        #region Методы для получения проверки сертификата

        /// <summary>
        /// Возвращаем описание текущего сертификата со всем, что было добавлено в описаниии, getCertJson
        /// </summary>
        /// <param name="chain">Проверить или нет то, был ли сертификат в списке доверенных?</param>
        /// <param name="isFull">Выводить или полную информацию или нет?</param>
        internal JObject GetCurrCertJson(bool chain, bool isFull)
        {
            dynamic result = new JObject();
            if (chain)
                result.chain = NetChecker.GetChainJson(NetSigner.SigningCert, isFull, false);
            else
            {
                // Without chain, the result still uses a "chain" array holding just the signing
                // certificate, so consumers read one shape in both cases.
                result.chain = new JArray();
                result.chain.Add(NetChecker.GetCertJson(NetSigner.SigningCert, isFull, null));
            }

            return result;
        }

        /// <summary>
        /// Ищем доверенная ли цепочка для данного сертификата?
        /// </summary>
        internal X509Chain GetChain()
        {
            X509Chain x509Chain = NetChecker.GetVerifyChain();
            // Если создание произошло с ошибкой, то не надо проверять данные
            if (!x509Chain.Build(NetSigner.SigningCert))
                return null;
            return x509Chain;
        }


        #endregion Методы для получения проверки сертификата
        
        #endregion reg
    }
}
