using SelreRa.forms;
using SelreRa.Models;
using SelreRa.Properties;
using SelreRa.VipNetPKI105Model;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace SelreRa.CryptoApiProvider
{
    /// <summary>
    /// Класс провайдера облачного ВипНет подписания
    /// </summary>
    public partial class VipNetServiceProxy : ICloudServiceProxy
    {
        private const string ApiVersion = "api";
        private const string TokenCookieName = "token";
        private const string XsrfTokenCookieName = "XSRF-TOKEN";
        private const string XsrfTokenHeaderName = "X-XSRF-TOKEN";

        /// <summary>
        /// HTTP-клиент для обращения к серверу
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();

        /// <summary>
        /// Адрес сервера облачного подписания
        /// </summary>
        private readonly string _serverAddress;

        /// <summary>
        /// Логин пользователя
        /// </summary>
        private string _userLogin;

        /// <summary>
        /// Пароль пользователя
        /// </summary>
        private string _userPassword;

        /// <summary>
        /// Адрес службы штампов времени
        /// </summary>
        private string _tspAddress;

        /// <summary>
        /// OID алгоритма хэширования для штампа времени
        /// </summary>
        private string _tspHashAlgoritmOid;

        /// <summary>
        /// XSRF токен
        /// </summary>
        private string _xsrfToken;

        /// <summary>
        /// Идентификатор выбранного сертификата
        /// </summary>
        private long _certId;

        /// <summary>
        /// Действие сохранения логина и пароля
        /// </summary>
        private Action<string, string> _setLoginPassword;

        /// <summary>
        /// Текущий сертификат
        /// </summary>
        private X509Certificate2 _currentCertificate;
        
        /// <summary>
        /// Конструктор провайдера
        /// </summary>
        public VipNetServiceProxy(string serverAddress, string userLogin, string userPassword, Action<string, string> setLoginPassword, string tspAddress, string tspHashAlgoritmOid)
        {
            if (string.IsNullOrEmpty(serverAddress))
            {
                throw new Exception("Адрес сервера облачного подписания пустой");
            }

            _serverAddress = serverAddress;
            _userLogin = userLogin;
            _userPassword = userPassword;
            _setLoginPassword = setLoginPassword;
            _tspAddress = tspAddress;
            _tspHashAlgoritmOid = tspHashAlgoritmOid;

            // Missing credentials are asked for from the user during construction, before any
            // request is made.
            if (string.IsNullOrEmpty(_userLogin) || string.IsNullOrEmpty(_userPassword))
            {
                ChoiceLoginPasswordForms(string.Empty);
            }
        }

        /// <summary>
        /// Метод провайдера
        /// </summary>
        public void Authenticate()
        {
            // Подготавливаем логин-пароль пользователя к отправке
            var authContent = new JObject();
            authContent.Add("login", _userLogin);
            authContent.Add("password", _userPassword);

            // Подготавливаем uri для аутентификации
            var uri = GetEndPointUri("login");

            // Равертываем запрос
            var responseMessage = _httpClient.PostAsync(uri, new StringContent(authContent.ToString(), Encoding.UTF8, "application/json")).Result;

            // Если запрос вернул ошибку, кидаем исключение
            responseMessage.EnsureSuccessStatusCode();

            // Разбираем ответ сервера
            var responseJson = JObject.Parse(responseMessage.Content.ReadAsStringAsync().Result);

            if (responseJson["error_type"] != null)
            {
                var textError = "";
                var resultTryAuth = false;
                // error_type must be an integer; a non-numeric value makes int.Parse throw a
                // FormatException instead of the login error text.
                GetErrorLoginByType(int.Parse(responseJson["error_type"].ToString()), ref textError, ref resultTryAuth);

                if (resultTryAuth)
                {
                    ChoiceLoginPasswordForms(textError);
                    // On a retryable error the user re-enters credentials and the whole login is
                    // repeated recursively; there is no retry limit, so this loops for as long as
                    // the server keeps reporting a retryable error and the user keeps answering
                    // the form.
                    Authenticate();
                }
                else
                {
                    throw new Exception(textError);
                }
            }

            // Обновляем XSRF токен
            UpdateXsrfTokenIfNeeded(uri, responseMessage, true);
        }
        
        /// <summary>
        /// Метод провайдера
        /// </summary>
        public X509Certificate2 GetCertificate(string certificateSerialNumber)
        {
            var certificatesResponse = Get<CertificatesResponse>("cert");

            if (certificatesResponse.Data == null || !certificatesResponse.Data.Any())
            {
                Log.Info("Нет сертификатов для выбора");
                return null;
            }

            // A serial number is matched case-insensitively; an empty or null serial skips
            // matching and falls through to the single-certificate or selection-form path.
            var _certificate = string.IsNullOrEmpty(certificateSerialNumber)
                ? null :
                certificatesResponse.Data.FirstOrDefault(c => c.SerialNumber.Equals(certificateSerialNumber, StringComparison.OrdinalIgnoreCase));

            Certificate certificateModel;
            if (_certificate != null)
            {
                certificateModel = _certificate;
            }
            else if (certificatesResponse.Data.Count == 1)
            {
                certificateModel = certificatesResponse.Data.First();
                CryptoLogger.Log.Debug("Пользователю доступен только один сертификат " + certificateModel.SerialNumber + ". Он выбран для использования");
            }
            else
            {
                var form = new SelectCloudCertificateForm(certificatesResponse);
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return null;
                }

                certificateModel = certificatesResponse.Data[form.SelectedCertificateIndex];
            }

            var validCertsResponse = Get<ValidCertsResponse>("valid_certs");

            // True when the chosen certificate is absent from the valid list, meaning it is not
            // currently valid.
            var allCerts = validCertsResponse.Data
                .All(x => x.Id != certificateModel.Id);

            if (allCerts)
            {
                throw new Exception("Выбранный сертификат не является действующим");
            }

            var tempFileArray = GetBytes($"cert_file/{certificateModel.Id}");

            if (tempFileArray == null)
            {
                return null;
            }

            // The id and certificate are stored only after the file has been downloaded, so a null
            // download leaves the previous selection in place.
            _certId = certificateModel.Id;
            _currentCertificate = new X509Certificate2(tempFileArray);

            return _currentCertificate;
        }

        /// <summary>
        /// Возвращает сведения о текущем сертификате и его статусе в виде JSON с цепочкой сертификатов
        /// </summary>
        public Newtonsoft.Json.Linq.JObject GetCurrentCertificateStatus()
        {
            dynamic result = new JObject();
            result.chain = new JArray();

            // Uses the id saved by GetCertificate; before a certificate has been chosen this is 0.
            var cloudCertificate = Get<CertificateGenericModel>($"cert/{_certId}");
            var statusCloudCertificate = Get<CertStatus>($"cert/{_certId}/status");

            dynamic parseCert = GetCertJson(cloudCertificate);

            // The service summary code is translated into this library's status value and written
            // into the parsed certificate JSON.
            parseCert.certificate_status.result = VipNetStatusToSelreRaStatus(statusCloudCertificate.SummaryCode);

            result.chain.Add(parseCert);

            return result;
        }

        /// <summary>
        /// Метод провайдера
        /// </summary>
        public byte[] Sign(SignModel selreRaSignModel)
        {
            // The body is built by a factory rather than once, so Post can create fresh content
            // each time it needs to send the request; HttpContent is disposed after sending and
            // cannot be reused.
            Func<System.Net.Http.HttpContent> getContent = () =>
            {
                var formContent = new System.Net.Http.MultipartFormDataContent();

                // Данные для подписания
                var dataJson = new JObject();
                dataJson.Add("id_cert", _certId);
                // 0 requests an attached signature, 1 a detached one.
                dataJson.Add("sign_type", selreRaSignModel.Attached ? 0 : 1);
                dataJson.Add("out_format", 0);
                dataJson.Add("cades", 1);
                // The timestamp address and hash type are sent only for the CAdES-T format; other
                // formats carry no timestamp fields.
                if (selreRaSignModel.SignFormat == SignCadesFormat.T)
                {
                    dataJson.Add("ts_uri", _tspAddress);
                    int hashAlgType = 0;
                    // Maps the timestamp hash OID to the service's numeric code; any OID not
                    // listed, including null, is sent as 0.
                    switch (_tspHashAlgoritmOid)
                    {
                        case "1.2.643.7.1.1.2.2":
                            hashAlgType = 1;
                            break;
                        case "1.2.643.2.2.9":
                            hashAlgType = 2;
                            break;
                        case "1.2.643.7.1.1.2.3":
                            hashAlgType = 3;
                            break;
                        default:
                            hashAlgType = 0;
                            break;
                    }
                    dataJson.Add("ts_hash_type", hashAlgType);
                }

                formContent.Add(new System.Net.Http.ByteArrayContent(selreRaSignModel.ContentData), "\"file\"");
                formContent.Add(new System.Net.Http.ByteArrayContent(Encoding.UTF8.GetBytes(dataJson.ToString())), "\"data\"");

                // The part names are passed already wrapped in quotes, and FixBoundaryQuotes runs
                // after both parts are added so the whole form is finished before the boundary is
                // adjusted.
                FixBoundaryQuotes(formContent);

                return formContent;
            };

            return Post("sign", getContent);
        }

        /// <summary>
        /// Метод провайдера
        /// </summary>
        public byte[] SignXml(SignXmlModel selreRaSignXmlModel)
        {
            Func<System.Net.Http.HttpContent> getContent = () =>
            {
                var formContent = new System.Net.Http.MultipartFormDataContent();

                // Данные для подписания
                var dataJson = new JObject();
                dataJson.Add("id_cert", _certId);
                // SMEV signing uses sign_type 2 and adds the SMEV transform after exclusive
                // canonicalization; the order of the transforms list is the order they are sent.
                dataJson.Add("sign_type", selreRaSignXmlModel.SmevSign ? 2 : 0);
                dataJson.Add("canonicalization", "http://www.w3.org/2001/10/xml-exc-c14n#");
                var transformsList = new List<string>() { "http://www.w3.org/2001/10/xml-exc-c14n#" };
                if (selreRaSignXmlModel.SmevSign)
                {
                    transformsList.Add("urn://smev-gov-ru/xmldsig/transform");
                }
                dataJson.Add("transforms", string.Join(",", transformsList));

                // Optional fields are added only when non-empty, so the service defaults apply
                // otherwise.
                if (!string.IsNullOrEmpty(selreRaSignXmlModel.IdSignature))
                {
                    dataJson.Add("sign_id", selreRaSignXmlModel.IdSignature);
                }

                if (!string.IsNullOrEmpty(selreRaSignXmlModel.TargetNode))
                {
                    dataJson.Add("sign_location", selreRaSignXmlModel.TargetNode);
                }

                if (!string.IsNullOrEmpty(selreRaSignXmlModel.References))
                {
                    dataJson.Add("ref_uri", selreRaSignXmlModel.References);
                }

                formContent.Add(new System.Net.Http.ByteArrayContent(selreRaSignXmlModel.ContentData), "\"file\"");
                formContent.Add(new System.Net.Http.ByteArrayContent(Encoding.UTF8.GetBytes(dataJson.ToString())), "\"data\"");

                FixBoundaryQuotes(formContent);

                return formContent;
            };

            return Post("xml_sign", getContent);
        }
    }
}
