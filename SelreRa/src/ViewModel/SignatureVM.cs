using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using SelreRa.Annotations;
using SelreRa.utils;
using SelreRa.View.TreeGrid;
using Newtonsoft.Json.Linq;

namespace SelreRa.ViewModel
{
    /// <summary>
    /// Модель представления для спика подписей
    /// </summary>
    public class SignatureVM : TreeGridElement
    {
        public SignatureVM() {
            ShowSignatureCommand = new CommandHandler(ShowSignature, true);
        }

        /// <summary>
        /// % Номер (порядок) подписи в файле.
        /// </summary>
        public string Num { get; set; }

        /// <summary>
        /// % Дата подписи.
        /// </summary>
        public string SignDate { get; set; }

        /// <summary>
        /// % Издатель сертификата.
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// % Субъект сертификата.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// % Серийный номер сертификата.
        /// </summary>
        public string SerialNumber { get; set; }

        public string ResourceId { get; set; }

        /// <summary>
        /// % Сертификат, на котором выполнена подпись
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// % Статус подписи, может быть undefined(null)
        /// -1 неуспех
        /// 0 успех
        /// 1 неподдерживаемый тип подписи
        /// </summary>
        public bool? SignatureStatus { get; set; }

        /// <summary>
        /// % Статус проверки квалификации
        /// Может быть undefined
        /// -1 неуспех
        /// 0 успех
        /// </summary>
        public bool? QualResult { get; set; }

        /// <summary>
        /// % Статус математической верификации
        /// Может быть undefined
        /// -1 неуспех
        /// 0 успех
        /// </summary>
        public bool? MathResult { get; set; }

        /// <summary>
        /// % Статус полной верификации сертификата
        /// Может быть undefined
        /// -1 неуспех
        /// 0 успех
        /// </summary>
        public bool? CertResult { get; set; }

        /// <summary>
        /// % Статус соответствия стандарту CAdES
        /// Может быть undefined
        /// -1 неуспех
        /// 0 успех
        /// </summary>
        public bool? CadesResult { get; set; }

        /// <summary>
        /// % Тип подписи: Подпись или Соподпись 
        /// </summary>
        public bool IsCoSign { get; set; }

        /// <summary>
        /// Протокол генерируется при запросе информации
        /// </summary>
        private string _protocol;

        [CanBeNull]
        public string Protocol
        {
            set { _protocol = value; }
            get
            {
                //Формируем данные для протокола, если они еще не были сгенерированы
                if (_protocol != null) return _protocol;
                // The file is generated on first read and then cached; if generation returns null,
                // the error message text is cached in its place and is returned on every later
                // read.
                _protocol = SelreRaFormUtils.GenerateTempProtocolPath(SelreRaUtils.ProtocolType.Signature, _verifyJson) ??
                               SelreRaView.MsgErrorCreateProtocol;
                return _protocol;
            }
        }

        private JObject _verifyJson;
        /// <summary>
        /// Информация о проверке
        /// </summary>
        public JObject VerifyJson
        {
            set
            {
                _verifyJson = value;
                // The cast throws if "sign_info_status" is present but is not an object, and a
                // null value throws on ContainsKey.
                if (_verifyJson.ContainsKey("sign_info_status")) //Есть данные о статусе проверки
                {
                    var js = (JObject)_verifyJson["sign_info_status"];
                    // A missing key leaves the previous status in place, so reusing this object
                    // with new data can mix old and new statuses.
                    if (js.ContainsKey("qualified_status"))
                        QualResult = JTokenStatusToBool(js["qualified_status"]);
                    if (js.ContainsKey("verification_status"))
                        MathResult = JTokenStatusToBool(js["verification_status"]);
                    if (js.ContainsKey("certificate_status"))
                        CertResult = JTokenStatusToBool(js["certificate_status"]);
                    if (js.ContainsKey("cades_status"))
                        CadesResult = JTokenStatusToBool(js["cades_status"]);
                }
                if (_verifyJson.ContainsKey("signature_status"))
                    SignatureStatus = JTokenStatusToBool(_verifyJson["signature_status"]);
                // Resetting the cache makes the next read of Protocol rebuild it from the new
                // data; the earlier temporary file is not deleted here.
                _protocol = null;
            }
            get { return _verifyJson; }
        }

        /// <summary>
        /// Maps -1 to false and 0 to true; every other number, such as 1, becomes null, which is
        /// shown as undefined.
        /// </summary>
        private static bool? JTokenStatusToBool(JToken json)
        {
            if (json == null) return null;
            // A non-numeric token throws here and the exception leaves the VerifyJson setter.
            switch ((int)json)
            {
                case -1:
                    return false;
                case 0:
                    return true;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Команда отображения сертификата
        /// </summary>
        public CommandHandler ShowSignatureCommand { get; private set; }

        /// <summary>
        /// Открывает встроенное окно просмотра сертфиката
        /// </summary>
        public void ShowSignature() {
            if (Certificate == null) return;
            try
            {
                // Opens the modal system certificate dialog.
                X509Certificate2UI.DisplayCertificate(Certificate);
            }
            catch (Exception ex)
            {
                CryptoLogger.Log.Error("Ошибка при открытии сертификата", ex);
                // Any failure of the dialog is reported to the user as a missing certificate,
                // whatever the actual cause.
                MessageBox.Show( "В электронной подписи не содержится сертификат", "Ошибка при открытии сертификата", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
