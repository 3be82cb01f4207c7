using System;
using System.Windows.Forms;

namespace DownloadPlugin
{
    /// <summary>
    /// Element paths for reading the register XML, relative to the document root or to the current
    /// element as each name shows.
    /// </summary>
    public class PathConst
    {
        /// <summary>
        /// Selects every authority element under the register root; the paths below that lack the
        /// root prefix are evaluated relative to one of these nodes.
        /// </summary>
        public const string CaPath      = @"АккредитованныеУдостоверяющиеЦентры/УдостоверяющийЦентр";
        public const string AccreditationStatusPath = @"СтатусАккредитации/Статус";
        /// <summary>
        /// Only authorities whose status text equals this value exactly are treated as active.
        /// </summary>
        public const string Status = @"Действует";
        /// <summary>
        /// Extends AuthorizedPersonsKeysPath by the Key element and its Certificates child, so both
        /// must change together.
        /// </summary>
        public const string CertificatesPath            = @"ПрограммноАппаратныеКомплексы/ПрограммноАппаратныйКомплекс/КлючиУполномоченныхЛиц/Ключ/Сертификаты";
        public const string AuthorizedPersonsKeysPath   = @"ПрограммноАппаратныеКомплексы/ПрограммноАппаратныйКомплекс/КлючиУполномоченныхЛиц";
        public const string IdentiferKeyPath            = @"ИдентификаторКлюча";
        public const string KeyPath                     = @"Ключ";
        public const string SubjectPath                 = @"КомуВыдан";
        public const string SerialNumberPath            = @"СерийныйНомер";
        public const string DataPath                    = @"Данные";
        /// <summary>
        /// Version and date are read once per register document from the root element.
        /// </summary>
        public const string VersionPath                 = @"АккредитованныеУдостоверяющиеЦентры/Версия";
        public const string DatePath                    = @"АккредитованныеУдостоверяющиеЦентры/Дата";
        public const string ShortnamePath               = @"КраткоеНазвание";
        /// <summary>
        /// Plain folder names, not XML paths.
        /// </summary>
        public const string TempFolderName              = "tempCertificates";
        public const string AdditionalCaFolder          = @"Дополнительные УЦ";
        public const string CheckConfigXmlPath          = @"CheckConfig";
        public const string RegistryIndexXmlPath        = @"RegistryIndex";
        public const string SignUrlXmlPath              = @"SignUrl";
        public const string CheckConfigVersionXmlPath   = @"Version";
        public const string CaXmlPath                   = @"УдостоверяющийЦентр";
        public const string CertDataXmlPath             = @"ДанныеСертификата";
        public const string CrlAdressesXmlPath          = @"АдресаСписковОтзыва";
        public const string AccreditedCertifyingCenters = @"АккредитованныеУдостоверяющиеЦентры";
        public const string RegistryNumber              = @"РеестровыйНомер";
    }
}
