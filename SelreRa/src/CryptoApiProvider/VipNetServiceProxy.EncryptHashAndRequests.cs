using System;
using System.Collections.Generic;
using System.Linq;

using Org.BouncyCastle.Utilities.Encoders;

using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using SelreRa.VipNetPKI105Model;
using SelreRa.forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using log4net;
using System.Xml.XPath;

namespace SelreRa.CryptoApiProvider
{
    public partial class VipNetServiceProxy : ICloudServiceProxy
    {
        /// <summary>
        /// The recipient limit is checked before the own certificate is added, so a list of six
        /// others yields seven certificate parts in the request.
        /// </summary>
        public byte[] Encrypt(byte[] content, IList<X509Certificate2> recipients)
        {
            if (recipients.Count > 6)
            {
                throw new Exception("VipNet PKI Service не поддерживает более 6 получателей.");
            }
            // The body is built by a factory rather than once, because PostWithAuthentication may
            // need a second, fresh content object for the retry after re-authentication.
            Func<HttpContent> contentFunc =
                () =>
                {
                    var file = new MultipartFormDataContent();
                    // The first "file" part is always the payload; the certificate parts follow
                    // it.
                    file.Add(new ByteArrayContent(content), "\"file\"");
                    // Добавляем себя как получателя
                    file.Add(new ByteArrayContent(_currentCertificate.RawData), "\"file\"");
                    foreach (var recipient in recipients)
                    {
                        // Recipients byte-equal to the own certificate are skipped so it is not
                        // listed twice.
                        if (!recipient.RawData.SequenceEqual(_currentCertificate.RawData))
                        {
                            file.Add(new ByteArrayContent(recipient.RawData), "\"file\"");
                        }
                    }

                    // This must run after all parts are added and before the content is sent,
                    // since the boundary header is read when sending.
                    FixBoundaryQuotes(file);
                    return file;
                };
            return Post("encrypt", contentFunc);
        }

        public byte[] Decrypt(byte[] content)
        {
            Func<HttpContent> contentFunc =
                () =>
                {
                    var file = new MultipartFormDataContent();
                    file.Add(new ByteArrayContent(content), "\"file\"");

                    FixBoundaryQuotes(file);

                    return file;
                };
            return Post("decrypt", contentFunc);
        }

        public string CalculateHash(byte[] rawContent, string hashAlgorithmOid)
        {
            Func<HttpContent> contentFunc =
                () =>
                {
                    var file = new MultipartFormDataContent();

                    file.Add(new ByteArrayContent(rawContent), "\"file\"");

                    FixBoundaryQuotes(file);

                    return file;
                };

            string url;
            switch (hashAlgorithmOid)
            {
                case "1.2.643.2.2.9": url = "hash_r34_11_94"; break;
                case "1.2.643.7.1.1.2.2": url = "hash_r34_11_2012_256"; break;
                case "1.2.643.7.1.1.2.3": url = "hash_r34_11_2012_512"; break;
                // Any OID outside the three GOST ones throws before a request is made.
                default: throw new NotImplementedException("Алгоритм " + hashAlgorithmOid + " не поддерживается");
            }

            // The service returns the hash as hex and callers get Base64, e.g. "0A1B" becomes the
            // bytes 0x0A 0x1B and then "Chs=".
            return Convert.ToBase64String(Hex.Decode(Post<HashFile>(url, contentFunc).Hash));
        }

        private JObject GetErrorObject(string code, string description)
        {
            dynamic errorObject = new JObject();
            errorObject.error_code = code;
            errorObject.error_info = description;
            return errorObject;
        }

        /// <summary>
        /// Показ формы ввода пароля
        /// </summary>
        /// <param name="errorMessage"></param>
        private void ChoiceLoginPasswordForms(string errorMessage)
        {
            // The form is pre-filled with the current login and password.
            SelectCloudLoginPasswordForm formPass = new SelectCloudLoginPasswordForm(_userLogin, _userPassword, false, errorMessage);

            if (formPass.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _userLogin = formPass.CloudLogin;
                _userPassword = formPass.CloudPassword;
                if (formPass.IsSavePassword)
                {
                    // Credentials are passed to the store only when the user ticks saving;
                    // otherwise they live only in these fields.
                    _setLoginPassword(_userLogin, _userPassword);
                }
            }
            else
            {
                // Cancelling aborts the whole operation instead of retrying with old credentials.
                throw new Exception("Пользователь отменил ввод логина для облачного подписания");
            }
        }

        private byte[] Post(string endPointName, Func<HttpContent> contentFunc)
        {
            using (var response = PostWithAuthentication(endPointName, contentFunc))
            {
                // This blocks on the async read; the response is disposed once its bytes are
                // copied.
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        private T Post<T>(string endPointName, Func<HttpContent> contentFunc)
        {
            using (var response = PostWithAuthentication(endPointName, contentFunc))
            {
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        private T Get<T>(string endPointName)
        {
            using (var response = GetWithAuthentication(endPointName))
            {
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        private byte[] GetBytes(string endPointName)
        {
            using (var response = GetWithAuthentication(endPointName))
            {
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        private HttpResponseMessage PostWithAuthentication(string endPointName, Func<HttpContent> contentFunc)
        {
            // The first content and request are disposed when this method returns, but the
            // response is handed to the caller, who disposes it.
            using (var bodyContent = contentFunc())
            {
                using (var request = new HttpRequestMessage())
                {
                    var uri = GetEndPointUri(endPointName);
                    request.Method = HttpMethod.Post;
                    request.RequestUri = uri;
                    request.Content = bodyContent;
                    request.Headers.Add(XsrfTokenHeaderName, _xsrfToken);

                    var response = _httpClient.SendAsync(request).Result;
                    // A 403 triggers Authenticate and exactly one retry; a second 403 is not
                    // retried and fails in CheckStatusCode.
                    if (IsForbiddenStatusCode(response, endPointName))
                    {
                        // A new content object is built because the first one was already sent
                        // with the earlier request.
                        using (var bodyContent2 = contentFunc())
                        {
                            using (var request2 = new HttpRequestMessage())
                            {
                                request2.Method = HttpMethod.Post;
                                request2.RequestUri = uri;
                                request2.Content = bodyContent2;
                                // The header is read again here so that any token set by
                                // Authenticate is the one sent.
                                request2.Headers.Add(XsrfTokenHeaderName, _xsrfToken);

                                response = _httpClient.SendAsync(request2).Result;
                            }
                        }
                    }

                    CheckStatusCode(response, endPointName);

                    // The token is refreshed only after a successful status, because
                    // CheckStatusCode throws first on failure.
                    UpdateXsrfTokenIfNeeded(uri, response);

                    return response;
                }
            }
        }

        private bool IsForbiddenStatusCode(HttpResponseMessage response, string endPointName)
        {
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                CryptoLogger.Log.Debug($"Ошибка авторизации при вызове метода \"{endPointName}\", выполняется повторная аутентификация");
                // Authenticate runs as a side effect of this check, so the caller must resend the
                // request when true is returned.
                Authenticate();
                return true;
            }
            return false;
        }

        private void CheckStatusCode(HttpResponseMessage response, string endPointName)
        {
            // For a 500 the body text is put in the exception message; other failures get only the
            // standard status text.
            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                var message = response.Content.ReadAsStringAsync().Result;
                throw new Exception($"Внутренняя ошибка сервера при вызове метода {endPointName}. Ошибка: {message}");
            }

            // Throws an exception if the IsSuccessStatusCode property for the HTTP response is false.
            response.EnsureSuccessStatusCode();
        }

        private HttpResponseMessage GetWithAuthentication(string endPointName)
        {
            using (var request = new HttpRequestMessage())
            {
                var uri = GetEndPointUri(endPointName);
                request.Method = HttpMethod.Get;
                request.RequestUri = uri;
                request.Headers.Add(XsrfTokenHeaderName, _xsrfToken);

                var response = _httpClient.SendAsync(request).Result;
                // The GET retry follows the same single-retry rule as POST, without a body to
                // rebuild.
                if (IsForbiddenStatusCode(response, endPointName))
                {
                    using (var request2 = new HttpRequestMessage())
                    {
                        request2.Method = HttpMethod.Get;
                        request2.RequestUri = uri;
                        request2.Headers.Add(XsrfTokenHeaderName, _xsrfToken);

                        response = _httpClient.SendAsync(request2).Result;
                    }
                }

                CheckStatusCode(response, endPointName);

                UpdateXsrfTokenIfNeeded(uri, response);

                return response;
            }
        }

        private Uri GetEndPointUri(string endPoint)
        {
            var endPointUrl = $"/api/{endPoint}";
            return new Uri(new Uri(_serverAddress), endPointUrl);
        }

        /// <summary>
        /// isRepeat is set to true only for codes 2 and 3; code 6 and unknown codes leave both
        /// message and isRepeat unchanged.
        /// </summary>
        private void GetErrorLoginByType(int errorType, ref string message, ref bool isRepeat)
        {
            switch (errorType)
            {
                case 1:
                    message = "Новый пароль не соответствует требованиям";
                    break;
                case 2:
                    message = "Ошибка при входе пользователя в систему. Причина: неверный пароль";
                    isRepeat = true;
                    break;
                case 3:
                    message = "Введен неверный пароль, осталась одна попытка";
                    isRepeat = true;
                    break;
                case 4:
                    message = "Ошибка при входе пользователя в систему.Причина: учетная запись временно заблокирована";
                    break;
                case 5:
                    message = "Ошибка при входе пользователя в систему.Причина: учетная запись заблокирована вышестоящей ролью";
                    break;
                case 6:
                    break;
                case 9:
                    message = "Учётная запись с данным способом первичной аутентификации не может использовать данный порт";
                    break;
                case 7:
                    message = "Истек срок действия лицензии";
                    break;
                case 8:
                    message = "Учётная запись с данной ролью не может использовать данный порт";
                    break;
            }
        }

        /// <summary>
        /// With isUpdateRequired false, a response without the cookies keeps the current token;
        /// with it true, their absence throws.
        /// </summary>
        private void UpdateXsrfTokenIfNeeded(Uri uri, HttpResponseMessage response, bool isUpdateRequired = false)
        {
            var setCookieHeaders = response.Headers
                .Where(kv => kv.Key.Equals("set-cookie", StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (!setCookieHeaders.Any())
            {
                if (isUpdateRequired)
                {
                    throw new Exception("Не удалось пройти аутентификацию в сервисе облачной подписи");
                }
                return;
            }

            // A temporary container is used only to parse the Set-Cookie headers for this URI; the
            // cookies are not stored here.
            var cookies = new CookieContainer();

            foreach (var set in setCookieHeaders.SelectMany(kv => kv.Value.ToList()))
            {
                cookies.SetCookies(uri, set);
            }

            var tokenCookie = cookies.GetCookies(uri)[TokenCookieName]?.Value;
            var xsrfTokenCookie = cookies.GetCookies(uri)[XsrfTokenCookieName]?.Value;

            // Both the session cookie and the anti-forgery cookie must be present; one alone
            // leaves the token unchanged.
            if (string.IsNullOrEmpty(tokenCookie) || string.IsNullOrEmpty(xsrfTokenCookie))
            {
                if (isUpdateRequired)
                {
                    throw new Exception("Не удалось пройти аутентификацию в сервисе облачной подписи");
                }
                return;
            }

            _xsrfToken = xsrfTokenCookie;
        }

        /// <summary>
        /// The boundary parameter is quoted by HttpClient; the quotes are stripped so the boundary
        /// in the header matches the plain boundary in the body.
        /// </summary>
        private void FixBoundaryQuotes(MultipartFormDataContent content)
        {
            // Workaround to enable \"file\" names in the request body.
            // The HttpClient does not support this
            var boundary = content.Headers.ContentType.Parameters.First(o => o.Name == "boundary");

            // Remove the quotes.
            boundary.Value = boundary.Value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Only status 0 maps to 0; null and every other value map to -1.
        /// </summary>
        private int VipNetStatusToSelreRaStatus(int? status)
        {
            // VipNetServiceProxy: 0 - Действителен, 1 - Недействителен
            if (status == null || status.Value != 0)
            {
                return -1;
            }
            return 0;
        }

        private JArray GetNonEmptyNameParts(IDictionary<string, string> parts)
        {
            var result = new JArray();

            // Null, empty and whitespace values are dropped; kept ones become "key = value", e.g.
            // "CN = Ivanov".
            foreach (var kv in parts.Where(item => !string.IsNullOrWhiteSpace(item.Value)))
            {
                result.Add($"{kv.Key} = {kv.Value.Trim()}");
            }

            return result;
        }

        private void AddCertificateAlgorithm(string vipNetAlgorithmName, dynamic certJson)
        {
            dynamic forsignAlgorithm = new JObject();
            // sign_algorithm is always set to an empty object, even when the algorithm name is
            // empty.
            certJson.sign_algorithm = forsignAlgorithm;

            if (string.IsNullOrEmpty(vipNetAlgorithmName))
            {
                return;
            }

            // public_key_alg is set only for known names; the name map must hold every key the OID
            // map holds.
            if (_vipNetAlgNameToOid.ContainsKey(vipNetAlgorithmName))
            {
                certJson.public_key_alg = $"{_vipNetAlgNameToName[vipNetAlgorithmName]} ({_vipNetAlgNameToOid[vipNetAlgorithmName]})";
            }
        }
        private string ConvertVipNetDateTimeStringToSelreRa(string vipNetDateTime)
        {
            // Null or empty dates become JSON null.
            if (string.IsNullOrEmpty(vipNetDateTime))
            {
                return null;
            }

            DateTime dt;
            // TryParse uses the current culture; a string it cannot parse is passed through
            // unchanged.
            if (!DateTime.TryParse(vipNetDateTime, out dt))
            {
                return vipNetDateTime;
            }

            return dt.ToString(Constants.CrDateTimeF);

        }

        private JArray GetTimestampCertificateDistinguishedNameValue(string distName)
        {
            var result = new JArray();

            // Parts are inserted at the front, so the order is reversed: "CN=A, O=B" gives ["O=B",
            // "CN=A"].
            foreach (var item in distName.Split(',').Where(item => !string.IsNullOrWhiteSpace(item)))
            {
                //add last item first
                result.AddFirst(item.Trim().Replace("\\\"", ""));
            }

            return result;
        }

        private JObject GetCertJson(CertificateGenericModel model)
        {
            dynamic certJson = new JObject();
            certJson.subject = GetNonEmptyNameParts(new Dictionary<string, string>
            {
                {"CN", model.CertificateCommonName },
                {"E", model.CertificateEmail},
                {"ИНН", model.CertificateInn },
                {"СНИЛС", model.CertificateSnils},
                {"L", model.CertificateLocalityName},
                {"S", model.CertificateStateOrProvinceName},
                {"G", model.CertificateGivenName},
                {"SN", model.CertificateSurname },
                {"C", model.CertificateCountryName}
            });
            certJson.issuer = GetNonEmptyNameParts(new Dictionary<string, string>
            {
                {"CN", model.CertificateIssuerCommonName},
                {"E", model.CertificateIssuerEmail},
                {"ИНН", model.CertificateIssuerInn },
                {"СНИЛС", model.CertificateIssuerSnils},
                {"L", model.CertificateIssuerLocalityName},
                {"S", model.CertificateIssuerStateOrProvinceName},
                {"G", model.CertificateIssuerGivenName},
                {"SN", model.CertificateIssuerSurname },
                {"C", model.CertificateIssuerCountryName}
            });
            certJson.serial_number = model.CertificateSerialNumber;
            certJson.thumbprint = model.CertificateThumbprint;
            certJson.not_before = ConvertVipNetDateTimeStringToSelreRa(model.CertificateNotBefore);
            certJson.not_after = ConvertVipNetDateTimeStringToSelreRa(model.CertificateNotAfter);
            // certificate_status starts as an empty object.
            certJson.certificate_status = new JObject();
            return certJson;
        }
    }
}
