using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using SelreRa.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreRa.Attorney
{
    public class AttorneyValidator
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// One shared client for all instances, so connections are reused across checks.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly string _serviceUrl;

        public AttorneyValidator(string validationServiceAddress)
        {
            // A null address leaves _serviceUrl null, which turns every check into Unknown instead
            // of failing here.
            if (validationServiceAddress != null)
            {
                // The trailing slash is stripped because the check path is appended with its own
                // leading slash.
                _serviceUrl = validationServiceAddress.TrimEnd('/');
            }
        }

        /// <summary>
        /// Проверка машиночитаемой доверенности.
        /// </summary>
        public AttorneyValidationResult ValidateAttorney(string attorneyId, string attorneyDocType, string[] certificateSubject, DateTime checkDatetime, out List<AttorneyCheckProtocol> errors)
        {
            // Stays null for Valid and Unknown; only the Invalid paths set it, and on a service
            // rejection it can still be null if the response carries no protocol.
            errors = null;

            if (!string.IsNullOrEmpty(_serviceUrl) && !string.IsNullOrEmpty(attorneyId) && !string.IsNullOrEmpty(attorneyDocType) && certificateSubject != null)
            {
                string responseBody = null;
                try
                {
                    Log.Debug("Подготовка запроса к сервису проверки МЧД.");
                    JObject content = GetRequestData(attorneyId, attorneyDocType, certificateSubject, checkDatetime);
                    using (var stringContent = new StringContent(content.ToString(), Encoding.UTF8, "application/json"))
                    {
                        var checkServiceUrl = new Uri(_serviceUrl + "/api/v1/power-attorney/check");
                        Log.Debug("Отправка запроса к сервису проверки МЧД на адрес " + checkServiceUrl + " с содержимым " + content);

                        // Blocks on the async call; this method is synchronous for its callers.
                        var response = HttpClient.PostAsync(checkServiceUrl, stringContent).Result;

                        Log.Debug("Получен ответ от сервиса проверки МЧД");
                        // Read before the status check so the catch block can log and report the
                        // body of a non-success response, not just the exception.
                        responseBody = response.Content.ReadAsStringAsync().Result;

                        // смотрим на статус ответа
                        response.EnsureSuccessStatusCode();

                        AttorneyCheckResponse deserializedResponse = JsonConvert.DeserializeObject<AttorneyCheckResponse>(responseBody);

                        if (deserializedResponse.IsSuccess)
                        {
                            Log.Debug("МЧД " + attorneyId + " действительна");
                            return AttorneyValidationResult.Valid;
                        }

                        Log.Debug("МЧД " + attorneyId + " не действительна");
                        errors = deserializedResponse.Protocol;
                        return AttorneyValidationResult.Invalid;
                    }
                }
                catch (Exception ex)
                {
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        Log.Warn("При проверке МЧД возникла ошибка", ex);
                    }
                    else
                    {
                        Log.Warn("При проверке МЧД возникла ошибка. Тело ответа от сервиса: " + responseBody, ex);
                    }

                    // Any failure, network or status or parsing, is reported as a single protocol
                    // entry named after the exception type; responseBody is null when the failure
                    // came before the body was read.
                    errors = new List<AttorneyCheckProtocol>
                    {
                        new AttorneyCheckProtocol
                        {
                            ErrorCode = ex.GetType().Name,
                            Comment = ex.Message + " " + responseBody
                        }
                    };

                    // ошибка при обработке запроса ~ неверная МЧД
                    return AttorneyValidationResult.Invalid;
                }
            }

            // Reached with Unknown either when the service address is missing or when the attorney
            // id, doc type or subject is missing; only the first case is worth a warning.
            if (string.IsNullOrEmpty(_serviceUrl) && !string.IsNullOrEmpty(attorneyId) && !string.IsNullOrEmpty(attorneyDocType) && certificateSubject != null)
            {
                Log.Warn("Адрес сервиса проверки машиночитаемых доверенностей не задан, проверка не выполнена.");
            }
            else
            {
                Log.Debug("Данные для проверки машиночитаемой доверенности не переданы.");
            }

            // недостаточно данных для проверки
            return AttorneyValidationResult.Unknown;
        }

        public void AddAttorneyToJson(string attorneyId, string attorneyDocType, DateTime checkDatetime, dynamic certificateJson, dynamic json)
        {
            string[] certificateSubject = null;
            if (certificateJson != null)
            {
                var subjectParts = new List<string>();
                // Each subject entry is read through its Value member; a null certificateJson
                // leaves the subject null, which later yields Unknown.
                foreach (dynamic subjectPart in certificateJson.subject)
                {
                    subjectParts.Add(subjectPart.Value);
                }
                certificateSubject = subjectParts.ToArray();
            }

            AttorneyValidationResult checkResult = ValidateAttorney(attorneyId, attorneyDocType, certificateSubject, checkDatetime, out var errors);

            int status;
            switch (checkResult)
            {
                case AttorneyValidationResult.Valid:
                    // Status codes in the report: 0 valid, -1 invalid, -2 not checked.
                    status = 0;
                    break;
                case AttorneyValidationResult.Invalid:
                    status = -1;
                    break;
                default:
                    status = -2;
                    break;
            }

            // устанавливаем блок МЧД в результат проверки цепочки
            json.sign_info_status.mchd_status = status;
            // Only an Invalid attorney marks the whole signature as failed; Unknown (-2) leaves
            // signature_status untouched.
            if (status == -1)
            {
                json.signature_status = -1;
            }

            if (!string.IsNullOrEmpty(attorneyId) && !string.IsNullOrEmpty(attorneyDocType))
            {
                // указываем параметры проверки, только если это действительно МЧД
                json.mchd = new JObject();
                json.mchd.id = attorneyId;
                json.mchd.doctype = attorneyDocType;
                json.mchd.status = status;
                json.mchd.errors = new JArray();
                // Errors are copied only for Invalid, so a Valid or Unknown result still gets an
                // empty errors array.
                if (checkResult == AttorneyValidationResult.Invalid && errors != null)
                {
                    foreach (AttorneyCheckProtocol error in errors)
                    {
                        // Comment and Recommendation are joined with a newline; a missing
                        // Recommendation leaves a trailing newline.
                        JObject jsonError = SelreRaChecker.GetJsonError(error.ErrorCode, error.Comment + Environment.NewLine + error.Recommendation);
                        json.mchd.errors.Add(jsonError);
                    }
                }
            }
        }

        private JObject GetRequestData(string attorneyId, string attorneyDocType, string[] certificateSubject, DateTime checkDatetime)
        {
            dynamic content = new JObject();

            // установить данные сертификата пользователя
            content.certificate = GetCertificateModel(certificateSubject);

            // установить список блоков полномочий
            content.authorities = new JArray();

            // установить проверяемую дату
            content.inboundDate = checkDatetime;

            // создать блок authorities
            dynamic authoritiesBlock = new JObject();
            authoritiesBlock.authoritiesBlock = GetAuthoritiesBlockValue(attorneyId);

            // создать блок signedBlocks
            authoritiesBlock.signedBlocks = new JArray();
            // The doc type is sent as the only signed block.
            authoritiesBlock.signedBlocks.Add(attorneyDocType);

            // добавить блок authorities в список
            content.authorities.Add(authoritiesBlock);

            return content;
        }

        private JObject GetCertificateModel(string[] certificateSubject)
        {
            Log.Debug("Try get certificate model for subject " + string.Join(" ", certificateSubject));
            dynamic json = new JObject();

            var parts = new Dictionary<string, string>();
            foreach (string part in certificateSubject)
            {
                string[] pair = part.Split(new []{'='});
                if (pair.Length == 2)
                {
                    // A subject holding the same attribute twice (case-insensitively, after
                    // ToUpper and Trim) keeps the first value of that attribute. Parts with
                    // no '=' or with more than one '=' are skipped.
                    string key = pair[0].ToUpper().Trim();
                    if (!parts.ContainsKey(key))
                    {
                        parts.Add(key, pair[1].Trim());
                    }
                }
            }

            json.cn = GetSubjectPartValue(parts, "CN");
            json.surename = GetSubjectPartValue(parts, "SN");
            json.givenname = GetSubjectPartValue(parts, "G");
            // Each field is matched by Latin name, Cyrillic name, then OID, first hit wins; keys
            // were upper-cased, so these names must stay upper-case.
            json.snils = GetSubjectPartValue(parts, "SNILS", "СНИЛС", "1.2.643.100.3");
            json.innPe = GetSubjectPartValue(parts, "INN", "ИНН", "1.2.643.3.131.1.1");
            json.innLe = GetSubjectPartValue(parts, "INNLE", "ИННЛЕ", "1.2.643.100.4");
            json.ogrn = GetSubjectPartValue(parts, "OGRN", "ОГРН", "1.2.643.100.1");
            json.ogrnip = GetSubjectPartValue(parts, "OGRNIP", "ОГРНИП", "1.2.643.100.5");
            json.kpp = GetSubjectPartValue(parts, "KPP", "КПП");

            Log.Debug(string.Format("Got certificate model {0}", json.ToString()));

            return json;
        }

        private string GetSubjectPartValue(Dictionary<string, string> parts, params string[] possibleNames)
        {
            foreach (var name in possibleNames)
            {
                if (parts.ContainsKey(name))
                {
                    return parts[name];
                }
            }

            return null;
        }

        private string GetAuthoritiesBlockValue(string attorneyId)
        {
            // The attorney id is placed into a resource template and the result is sent
            // Base64-encoded in UTF-8.
            string j = String.Format(Resources.AuthoritiesBlockTemplate, attorneyId);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(j));
        }
    }
}
