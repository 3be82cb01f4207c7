/*
 * Holds the list of accredited certification authorities read from an XML file and checks CA
 * certificates against it. Load fills two lookups: one maps a certificate serial number to a key
 * identifier, and the other is a list of authority entries, each holding a key identifier with its
 * accreditation status and start date. CheckCaCertificate goes from serial number to key
 * identifier to authority entry, then compares the accreditation start with the certificate's
 * NotBefore. On any failure it appends a JSON error to the caller's list. The static accessors
 * read whichever instance is assigned to CurrentTslList, so Load must succeed on that instance
 * before they report anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using log4net;
using SelreRa.qualified;
using Newtonsoft.Json.Linq;

using System.Xml.Linq;

namespace SelreRa
{
    internal class TslList
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// Version, date and full path of the loaded list, filled by Load; TslDate keeps its
        /// previous value if the file's date text does not parse.
        /// </summary>
        internal string TslVersion;
        internal string TslDate;
        internal string TslPath;
        /// <summary>
        /// Shared instance read by the static accessors; nothing here assigns it, so callers set it
        /// themselves after Load.
        /// </summary>
        internal static TslList CurrentTslList { get; set; }

        /// <summary>
        /// Maps certificate serial number to the identifier of the key it belongs to; when a serial
        /// number appears more than once, the first one read wins.
        /// </summary>
        private Dictionary<string, string> _certificatesFromCaDictionary;

        /// <summary>
        /// One entry per key that has an identifier, each copying the status and start date of its
        /// enclosing authority, so one authority can appear many times.
        /// </summary>
        private List<CertificationAuthority> _certificationAuthorities;

        /// <summary>
        /// Set only after Load parses the whole file; a failed Load leaves it as it was.
        /// </summary>
        private bool _isTslInitialized;

        /// <summary> Проверки УЦ из списка на действительность на дату подписи </summary>
        /// <param name="caCert"> CA-Сертификат </param>
        /// <param name="errorList"> Список ошибок </param>
		/// <exception cref="ArgumentNullException"> Null передан в метод </exception>
        internal void CheckCaCertificate(X509Certificate2 caCert, JArray errorList)
        {
            if (caCert == null)
            {
                throw new ArgumentNullException("caCert");
            }

            Log.InfoFormat("Проверка сертификата УЦ #{0} по списку аккредитованных УЦ", caCert.SerialNumber);

            // Starts as code 01 with empty text. Code 01 covers an unknown serial number and an
            // unparseable start date; code 02 covers an unknown key identifier and an
            // accreditation that does not precede the certificate.
            CheckError error = new CheckError(CheckCategory.Fsb, CheckType.Tsl, ObjectType.Unknown, "01", string.Empty);

            string tslVersionStr = string.Format("версия #{0} от {1}", TslVersion, TslDate);

            Log.DebugFormat("Начаты поиски сертификата {0} по TSL {1}", caCert.SerialNumber, tslVersionStr);

            // The dictionary exists only after Load, so calling this earlier throws. A null serial
            // number skips this test and leaves the key identifier null below.
            if (caCert.SerialNumber != null && _certificatesFromCaDictionary.ContainsKey(caCert.SerialNumber) == false)
            {
                error.Text = $"Сертификат УЦ #{caCert.SerialNumber} не найден в перечне аккредитованных УЦ ({tslVersionStr})";
            }
            else
            {
                string aki = null;
                if (caCert.SerialNumber != null)
                {
                    aki = _certificatesFromCaDictionary[caCert.SerialNumber];
                }

                Log.DebugFormat("Найдено {0} элементов, содержащих информацию о сертификате УЦ #{1}", 1, caCert.SerialNumber);

                // The first entry with a matching identifier decides; with a null identifier
                // nothing matches, and the code 02 branch below reports it.
                CertificationAuthority authority = _certificationAuthorities.FirstOrDefault(ca => ca.Aki.Equals(aki));

                if (authority == null)
                {
                    error.Code = "02";
                    error.Text = $"УЦ с идентификатором ключа {aki} не найден в перечне.";
                    Log.Error(error.Text);
                    errorList.Add(SelreRaChecker.GetJsonError(error));
                    return;
                }

                string status = authority.Status;
                // TryParse uses the current culture's date formats, so the start date text from
                // the file must match them.
                if (DateTime.TryParse(authority.StartState, out DateTime startDate))
                {
                    // Passes only when the status equals this exact literal and accreditation
                    // began strictly before the CA certificate's validity start. For example, a
                    // start of 2019-01-10 against NotBefore 2020-03-01 returns here with no error,
                    // while equal instants fall through to code 02.
                    if (status == "Действует" && startDate < caCert.NotBefore)
                    {
                        Log.InfoFormat(
                            "Сертификат пользователя создан и выдан аккредитованным УЦ #{1}, аккредитация которого действительна на день выдачи сертификата пользователя ({0})",
                            tslVersionStr, caCert.SerialNumber);
                        return;
                    }

                    error.Code = "02";
                    error.Text =
                        $"Сертификат создан и выдан аккредитованным УЦ #{caCert.SerialNumber}, аккредитация которого не действительна на день выдачи сертификата пользователя ({tslVersionStr})";
                }
                else
                {
                    error.Text = $"Невозможно получить дату аккредитации УЦ #{caCert.SerialNumber} ({tslVersionStr})";
                }
            }

            // Reached by every failure except the unknown-identifier case, which logs, reports and
            // returns on its own.
            Log.Error(error.ToString());
            errorList.Add(SelreRaChecker.GetJsonError(error));
        }

        /// <summary> Загрузка списка аккредитованных УЦ из файла </summary>
        /// <param name="filename"> Путь к файлу </param>
		/// <exception cref="ArgumentNullException"> Null передан в метод </exception>
        internal void Load(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            // Both lookups are recreated on each call, so reloading drops everything read before,
            // even if the new file then fails.
            _certificatesFromCaDictionary = new Dictionary<string, string>();
            _certificationAuthorities = new List<CertificationAuthority>();

            Log.InfoFormat("Загрузка списка аккредитованных УЦ из файла '{0}'", filename);

            using (XmlFile xmlFile = new XmlFile())
            {
                // LoadFile returns null for a missing or unreadable file, which selects the error
                // branch below.
                filename = xmlFile.LoadFile(filename);

                if (!string.IsNullOrWhiteSpace(filename) &&
                    xmlFile.XmlDoc != null && xmlFile.XmlDoc.Root != null)
                {
                    Log.DebugFormat("Файл '{0}' со списком аккредитованных УЦ найден", filename);

                    Log.Debug("Попытка получить информацию о версии списка");
                    // First() throws if the root has no Дата or Версия element; the same holds for
                    // ДействуетС and Статус inside each authority.
                    if (DateTime.TryParse(xmlFile.XmlDoc.Root.Elements("Дата").First().Value, out DateTime dateTime))
                    {
                        TslDate = dateTime.ToString(Constants.CrDateTimeF);
                    }
                    TslVersion = xmlFile.XmlDoc.Root.Elements("Версия").First().Value;

                    foreach (var ca in xmlFile.XmlDoc.Root.Elements("УдостоверяющийЦентр"))
                    {
                        foreach (var pak in ca.Elements("ПрограммноАппаратныеКомплексы")
                                              .Elements("ПрограммноАппаратныйКомплекс"))
                        {
                            foreach (var key in pak.Elements("КлючиУполномоченныхЛиц")
                                                   .Elements("Ключ"))
                            {
                                // A key without an identifier adds nothing to either lookup.
                                var aki = key.Element("ИдентификаторКлюча");
                                foreach (var certNumber in key.Elements("Сертификаты").Elements("ДанныеСертификата")
                                                              .Select(certData => certData.Element("СерийныйНомер"))
                                                              .Where(sn => aki != null && sn != null)
                                                              .Where(sn => aki != null))
                                {
                                    if (false == _certificatesFromCaDictionary.ContainsKey(certNumber.Value) && aki != null)
                                        _certificatesFromCaDictionary.Add(certNumber.Value, aki.Value);
                                }

                                if (aki != null)
                                {
                                    // Status and start date are taken from the authority element,
                                    // not from the key, and First() requires both to be present.
                                    var startState = ca.Elements("СтатусАккредитации").Elements("ДействуетС").First().Value;
                                    var certificationAuthority = new CertificationAuthority()
                                    {
                                        Aki = aki.Value,
                                        StartState = startState,
                                        Status = ca.Elements("СтатусАккредитации").Elements("Статус").First().Value
                                    };
                                    _certificationAuthorities.Add(certificationAuthority);
                                }
                            }
                        }
                    }

                    // минимизация занимаемой памяти
                    _certificationAuthorities.TrimExcess();

                    _isTslInitialized = true;
                }
                else
                {
                    string xmlFileInfo = string.IsNullOrWhiteSpace(filename)
                        ? "Не удалось открыть файл"
                        : "Не удалось считать структуру файла XML";

                    string errorMessage = string.Format(
                        "Загрузка списка аккредитованных УЦ из файла '{0}' завершилась с ошибкой: {1}", filename,
                        xmlFileInfo);

                    Log.ErrorFormat(errorMessage);
                    // Failures surface as a plain Exception after logging, so _isTslInitialized
                    // and TslPath keep their previous values.
                    throw new Exception(errorMessage);
                }
            }

            // Runs only on success; FileInfo turns the path returned by LoadFile into an absolute
            // one.
            FileInfo info = new FileInfo(filename);
            TslPath = info.FullName;
        }

        /// <summary> Проверка: был ли инициализирован объект, хранящий информацию из CA-файла </summary>
        /// <returns> true/false </returns>
        internal static bool IsTslInitialized()
        {
            // False when no instance is assigned or when its Load never succeeded.
            return CurrentTslList?._isTslInitialized ?? false;
        }

        /// <summary>
        /// This accessor and the two below return null until CurrentTslList is set.
        /// </summary>
        internal static string GetTslDate()
        {
            return CurrentTslList?.TslDate;
        }

        internal static string GetTslVersion()
        {
            return CurrentTslList?.TslVersion;
        }

        internal static string GetTslPath()
        {
            return CurrentTslList?.TslPath;
        }
    }
}
