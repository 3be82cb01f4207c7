using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SelreRa.VipNetPKI105Model
{
    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 коллекции сертификатов
    /// </summary>
    public class CertificatesResponse
    {
        /// <summary>
        /// Список сертификатов
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public IList<Certificate> Data { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 информации о сертификате.
    /// </summary>
    public class Certificate
    {        
        /// <summary>
        /// Наименование сертификата
        /// </summary>
        [JsonProperty(PropertyName = "commonName")]
        [DisplayName("Наименование сертификата")]
        public string CommonName { get; set; }

        /// <summary>
        /// Серийный номер
        /// </summary>
        [JsonProperty(PropertyName = "ser_num")]
        [DisplayName("Серийный номер")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Действителен с
        /// </summary>
        [JsonProperty(PropertyName = "not_before")]
        [DisplayName("Действует с")]
        public DateTime NotBefore { get; set; }

        /// <summary>
        /// Действителен по
        /// </summary>
        [JsonProperty(PropertyName = "not_after")]
        [DisplayName("Действует по")]
        public DateTime NotAfter { get; set; }

        /// <summary>
        /// Идентификатор сертификата в ПК
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [Browsable(false)]
        public long Id { get; set; }
    }


    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 информации о сертификате.
    /// </summary>
    public class CertificateGenericModel
    {
        /// <summary>
        /// Наименование сертификата
        /// </summary>
        [JsonProperty(PropertyName = "commonName")]
        public string CertificateCommonName { get; set; }

        /// <summary>
        /// Действителен с
        /// </summary>
        [JsonProperty(PropertyName = "not_before")]
        public string CertificateNotBefore { get; set; }

        /// <summary>
        /// Действителен по
        /// </summary>
        [JsonProperty(PropertyName = "not_after")]
        public string CertificateNotAfter { get; set; }

        /// <summary>
        /// Отпечаток сертификата
        /// </summary>
        [JsonProperty(PropertyName = "thumbPrint")]
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Адрес электронной почты (EMAILADDRESS).
        /// </summary>
        [JsonProperty(PropertyName = "E_mail")]
        public string CertificateEmail { get; set; }

        /// <summary>
        /// Расширенное использование ключа (ExtKeyUsage).
        /// </summary>
        [JsonProperty(PropertyName = "ExtKeyUsage")]
        public string CertificateExtKeyUsage { get; set; }

        /// <summary>
        /// ИНН в формате ФНС (OID 1.2.643.3.131.1.1, строка типа UTF8String, не более 12 символов).
        /// </summary>
        [JsonProperty(PropertyName = "INN")]
        public string CertificateInn { get; set; }

        /// <summary>
        /// КПП в формате ФНС (OID 1.2.643.100.3, строка типа BMPString, не более 9 символов).
        /// </summary>
        [JsonProperty(PropertyName = "KPP")]
        public string CertificateKpp { get; set; }

        /// <summary>
        /// ОГРН в формате ФНС (OID 1.2.643.100.1, строка типа BMPString, не более 13 символов).
        /// </summary>
        [JsonProperty(PropertyName = "OGRN")]
        public string CertificateOgrn { get; set; }

        /// <summary>
        /// ОГРНИП в формате ФНС (OID 1.2.643.100.5, строка типа UTF8String, 15 символов).
        /// </summary>
        [JsonProperty(PropertyName = "OGRNIP")]
        public string CertificateOgrnip { get; set; }

        /// <summary>
        /// СНИЛС в формате ПФР (OID 1.2.643.100.5, строка типа UTF8String, 14 символов).
        /// </summary>
        [JsonProperty(PropertyName = "SNILS")]
        public string CertificateSnils { get; set; }

        /// <summary>
        /// UNSTRUCTUREDNAME OID 1.2.840.113549.1.9.2, строка типа UTF8String, не более 128 символов).
        /// Поля subject.C, subject.S, subject.STREET, subject.G, subject.SN, subject.T, субъекта сертификата соответствуют полям country, state, street, given (имя, отчество), surname (фамилия), title (должность) сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "UnstructuredName")]
        public string CertificateUnstructuredName { get; set; }

        /// <summary>
        /// Основные ограничения сертификата (basicConstraints).
        /// </summary>
        [JsonProperty(PropertyName = "basicConstraints")]
        public string CertificateBasicConstraints { get; set; }

        /// <summary>
        /// Политики сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "certificatePolicies")]
        public string CertificatePolicies { get; set; }

        /// <summary>
        /// Страна (COUNTRYNAME), соответствует значению в quot;Стране проживанияquot; (OID 2.5.4.6, строка типа PrintableString, ровно 2 символа длины).
        /// </summary>
        [JsonProperty(PropertyName = "countryName")]
        public string CertificateCountryName { get; set; }

        /// <summary>
        /// Имя владельца сертификата (GIVENNAME) OID 2.5.4.42.
        /// Выводится только для СКЗИ с ViPNet CSP старше 3.2.
        /// </summary>
        [JsonProperty(PropertyName = "givenName")]
        public string CertificateGivenName { get; set; }

        /// <summary>
        /// Назначение ключа - Область использования ключа (OID 2.5.29.15, строка типа BITSTRING).
        /// </summary>
        [JsonProperty(PropertyName = "keyUsage")]
        public string CertificateKeyUsage { get; set; }

        /// <summary>
        /// Поле key_type в ответе вернет: 
        /// 0: строка "РОСС"; 
        /// 1: строка "ГОСТ"; 
        /// любое иное значение: строка из OID алгоритма открытого ключа сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "key_type")]
        public string CertificateKeyType { get; set; }

        /// <summary>
        /// Регион проживания (LOCALITYNAME), соответствует значению в quot;Город (населенный пункт)quot; (OID 2.5.4.7, тип DirectoryString, не более 128 символов).
        /// </summary>
        [JsonProperty(PropertyName = "localityName")]
        public string CertificateLocalityName { get; set; }

        /// <summary>
        /// Название предприятия (ORGNAME), OID 2.5.4.10, строка типа BMPString, не более 64 символов.
        /// </summary>
        [JsonProperty(PropertyName = "organizationName")]
        public string CertificateOrganizationName { get; set; }

        /// <summary>
        /// Подразделение предприятия (ORGUNIT), OID 2.5.4.11, строка типа BMPString, не более 128 символов.
        /// </summary>
        [JsonProperty(PropertyName = "organizationUnitName")]
        public string CertificateOrganizationUnitName { get; set; }

        /// <summary>
        /// Начало срока действия ключа проверки подписи.
        /// Формат поля «дд.мм.гггг чч:мин(MSK)». Например: «26.07.2017 17:56:40(MSK)».
        /// </summary>
        [JsonProperty(PropertyName = "pku_not_before")]
        public string CertificatePkuNotBefore { get; set; }

        /// <summary>
        /// Окончание срока действия ключа проверки подписи (pku_not_after)
        /// Формат поля «дд.мм.гггг чч:мин(MSK)».
        /// </summary>
        [JsonProperty(PropertyName = "pku_not_after")]
        public string CertificatePkuNotAfter { get; set; }

        /// <summary>
        /// SerialNumber записывается в формате числа из порядка следования октетов и из hex-последовательности, разделенных «/». Например: 3389/DE9163C4F05012184F9DAE74DB75C3CB.
        /// </summary>
        [JsonProperty(PropertyName = "ser_num")]
        public string CertificateSerialNumber { get; set; }

        /// <summary>
        /// Область (STATEORPROVINCENAME), OID 2.5.4.8, тип DirectoryString, не более 128 символов.
        /// </summary>
        [JsonProperty(PropertyName = "stateOrProvinceName")]
        public string CertificateStateOrProvinceName { get; set; }

        /// <summary>
        /// Адрес (STREET), OID 2.5.4.9, тип DirectoryString, не более 128 символов.
        /// </summary>
        [JsonProperty(PropertyName = "streetAddress")]
        public string CertificateStreetAddress { get; set; }

        /// <summary>
        /// Выводится только для СКЗИ с ViPNet CSP старше 3.2.
        /// </summary>
        [JsonProperty(PropertyName = "surname")]
        public string CertificateSurname { get; set; }

        /// <summary>
        /// Должность владельца сертификата (OID 2.5.4.12, тип DirectoryString, не более 64 символов).
        /// Выводится только для СКЗИ с ViPNet CSP старше 3.2.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string CertificateTitle { get; set; }

        /// <summary>
        /// Параметры издателя. Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_title")]
        public string CertificateIssuerTitle { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_E_mail")]
        public string CertificateIssuerEmail { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_INN")]
        public string CertificateIssuerInn { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_KPP")]
        public string CertificateIssuerKpp { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_OGRN")]
        public string CertificateIssuerOgrn { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_OGRNIP")]
        public string CertificateIssuerOgrnip { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_SNILS")]
        public string CertificateIssuerSnils { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "iss_UnstructuredName")]
        public string CertificateIssuerUnstructuredName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_certificatePolicies")]
        public string CertificateIssuerPolicies { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_countryName")]
        public string CertificateIssuerCountryName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_givenName")]
        public string CertificateIssuerGivenName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_commonName")]
        public string CertificateIssuerCommonName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_localityName")]
        public string CertificateIssuerLocalityName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_organizationName")]
        public string CertificateIssuerOrganizationName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_organizationUnitName")]
        public string CertificateIssuerOrganizationUnitName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_stateOrProvinceName")]
        public string CertificateIssuerStateOrProvinceName { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_streetAddress")]
        public string CertificateIssuerStreetAddress { get; set; }

        /// <summary>
        /// Совпадают с параметрами сертификата
        /// </summary>
        [JsonProperty(PropertyName = "iss_surname")]
        public string CertificateIssuerSurname { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 Статуса сертификата.
    /// </summary>
    public class CertStatus
    {
        /// <summary>
        /// Статус сертификата:
        ///     VALID: Сертификат активен.
        ///     INVALID: Сертификат не активен.
        ///     CRL_EXPIRED: Уточнение: Истек в АК СОС.
        ///     OSCP_TIMEOUT: UD400001.10.8.2.201: Истек таймаут ожидания ответа на запрос на проверку статуса сертификата.
        ///     OCSP_ERROR: UD400001.10.8.2.102: Ошибка при ответе из АК.
        ///     OCSP_CA_NOT_TRUSTED: UD400001.10.8.2.210: Издатель сертификата не является доверительным для АК.
        ///     OCSP_CERT_REVOKED: UD400001.10.8.2.202: Сертификат отозван.
        ///     OCSP_CERT_NOT_FOUND: UD400001.10.8.2.203: Сертификат не найден.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Текстовое описание статуса.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Краткий код статуса.
        /// </summary>
        [JsonProperty(PropertyName = "summary_code")]
        public int SummaryCode { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 хэш файла.
    /// </summary>
    public class HashFile
    {
        /// <summary>
        /// Hash файла
        /// </summary>
        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 коллекции сертификатов
    /// </summary>
    public class ValidCertsResponse
    {
        /// <summary>
        /// Список сертификатов
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public IList<ValidCert> Data { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 валидного сертификата
    /// </summary>
    public class ValidCert
    {
        /// <summary>
        /// Id сертификата
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }
    }

    /// <summary>
    /// Класс-модель для API VipNet PKI 10.5 информации о проверке подписи файла
    /// </summary>
    public class VerifyInfo : CertificateGenericModel
    {
        /// <summary>
        /// Статус сертификата:
        /// -2: не указано, что проверять
        /// -1: произошла ошибка в ходе проверки
        /// 0: проверка прошла успешно
        /// 1: сертификат не верен
        /// 2: проверки статуса не был завершён из-за истечении времени
        /// </summary>
        [JsonProperty(PropertyName = "cert_status")]
        public int? CertificateStatus { get; set; }

        /// <summary>
        /// Base64 представление сертификата в PEM кодировке
        /// </summary>
        [JsonProperty(PropertyName = "cert")]
        public string CertificateBase64 { get; set; }

        /// <summary>
        /// Статусное сообщение о проверке сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "cert_msg")]
        public string CertificateMessage { get; set; }

        /// <summary>
        /// Код ошибки при проверке сертификата.
        /// </summary>
        [JsonProperty(PropertyName = "cert_err_code")]
        public int CertificateErrorCode { get; set; }

        /// <summary>
        /// Строковое представление алгоритма подписи.
        /// </summary>
        [JsonProperty(PropertyName = "algorithm")]
        public string CertificateAlgorithm { get; set; }

        /// <summary>
        /// Статус проверки подписи:
        /// -2: подпись ещё не проводилась. Описание проверки будет передано в поле sign_msg
        /// -1: произошла ошибка в ходе проверки
        /// 0: проверка прошла успешно
        /// 1: целостность нарушена : документ был подписан корректно, но в ходе проведения проверки подписи выяснилось, что в документ были внесены изменения после того, как он был подписан;
        /// 2: подписано иным сертификатом
        /// 3: подпись некорректна.
        /// </summary>
        [JsonProperty(PropertyName = "sign_status")]
        public int SignStatus { get; set; }

        /// <summary>
        /// Timestamp из подписи (время проверки документа).
        /// </summary>
        [JsonProperty(PropertyName = "signTime")]
        public string SignTime { get; set; }

        /// <summary>
        /// Когда создавалась подпись
        /// </summary>
        [JsonProperty(PropertyName = "timeStamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Статусное сообщение проверки подписи
        /// </summary>
        [JsonProperty(PropertyName = "sign_msg")]
        public string SignMessage { get; set; }

        /// <summary>
        /// Значения статуса:
        /// 0: подпись верна
        /// 1: подпись не верна
        /// 2: подпись не может быть проверена из-за наличия расширенных форматов подписанных данных
        /// 3: подпись не может быть проверена из-за наличия ошибок (по коду ошибки в logID можно отследить больше информации в журнале)
        /// </summary>
        [JsonProperty(PropertyName = "sign_valid")]
        public int? SignIsValid { get; set; }

        /// <summary>
        /// Путь к подписанному узлу
        /// </summary>
        [JsonProperty(PropertyName = "xmldsig_path")]
        public string XmldsigPath { get; set; }

        /// <summary>
        /// Атрибуты элементов с идентификатором (не превышающими 50).
        /// </summary>
        [JsonProperty(PropertyName = "xmldsig_refs")]
        public string XmldsigReferences  { get; set; }

        /// <summary>
        /// Идентификатор подписи, если имеется
        /// </summary>
        [JsonProperty(PropertyName = "xmldsig_id")]
        public string XmldsigId { get; set; }

        /// <summary>
        /// Статус подписи CAdES-BES:
        /// -1: произошла ошибка в ходе проверки.
        ///  0: проверка прошла успешно.
        ///  1: целостность нарушена: документ был подписан корректно, но в ходе проведения проверки подписи выяснилось, что в документ были внесены изменения после того, как он был подписан.
        ///  2: подписано иным сертификатом.
        ///  3: подпись некорректна.
        /// </summary>
        [JsonProperty(PropertyName = "cades_status")]
        public int? CadesStatus { get; set; }

        /// <summary>
        /// Статусное сообщение проверки ЭП CAdES-BES.
        /// </summary>
        [JsonProperty(PropertyName = "cades_msg")]
        public string CadesMessage { get; set; }

        /// <summary>
        /// Статус проверки сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_cert_status")]
        public int? TimestampCertificateStatus { get; set; }

        /// <summary>
        /// Код ошибки проверки сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_cert_err_code")]
        public int? TimestampCertificateErrorCode { get; set; }

        /// <summary>
        /// Статусное сообщение проверки сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_cert_msg")]
        public string TimestampCertificateMessage { get; set; }

        /// <summary>
        /// Сертификат TSP-сервиса в base64 кодировке
        /// </summary>
        [JsonProperty(PropertyName = "ts_cert")]
        public string TimestampCertificateBase64 { get; set; }

        /// <summary>
        /// Издатель сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_issuer")]
        public string TimestampCertificateIssuer { get; set; }

        /// <summary>
        /// Серийный номер TSP-сервиса
        /// </summary>
        [JsonProperty(PropertyName = "ts_ser_num")]
        public string TimestampCertificateSerialNumber { get; set; }

        /// <summary>
        /// Субъект сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_subject")]
        public string TimestampCertificateSubject { get; set; }

        /// <summary>
        /// Начало срока действия сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_not_before")]
        public string TimestampCertificateNotBefore { get; set; }

        /// <summary>
        /// Истечение срока действия сертификата TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_not_after")]
        public string TimestampCertificateNotAfter { get; set; }

        /// <summary>
        /// Статус проверки подписи TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_sign_status")]
        public int? TimestampSignatureStatus { get; set; }

        /// <summary>
        /// Информационное сообщение о статусе проверки подписи TSP-сервиса.
        /// </summary>
        [JsonProperty(PropertyName = "ts_sign_msg")]
        public string TimestampSignatureMessage { get; set; }

        /// <summary>
        /// Код ошибки при работе с CryptoCOM
        /// </summary>
        [JsonProperty(PropertyName = "crypto_err_code")]
        public string CryptoErrorCode { get; set; }
    }
}
