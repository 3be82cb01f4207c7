using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using SyncPlugin.Enums;

namespace SyncPlugin.Structs
{
    /// <summary>
    ///     Задача
    /// </summary>
    public class Task
    {
        public Task()
        {
            // IsPassed starts true, so a task counts as passed until something sets it false;
            // deserialized tasks keep true when the element is absent.
            IsPassed = true;
        }

        /// <summary>
        ///     Название задачи
        /// </summary>
        public string Cn { get; set; }

        public TaskType Type { get; set; }

        /// <summary>
        ///     Задача включена
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        ///     Приоритет
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        ///     Начало периода выполнения
        /// </summary>
        public DateTime? NotBefore { get; set; }

        /// <summary>
        ///     Конец периода выполнения
        /// </summary>
        public DateTime? NotAfter { get; set; }

        /// <summary>
        ///     Сообщение пользователю
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     Тип сообщения
        /// </summary>
        public MessageType MessageType { get; set; }

        /// <summary>
        ///     Описание задачи
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     DN задания
        /// </summary>
        public string Dn { get; set; }

        /// <summary>
        ///     Путь для загрузки обработанных данных
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        ///     Имя объекта из хранилища сертификатов
        /// </summary>
        public string RefDn { get; set; }

        /// <summary>
        ///     Ссылка для загрузки объекта
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        ///     Тип хранилища
        /// </summary>
        public int StoreType { get; set; }

        /// <summary>
        ///     Логическое хранилище
        /// </summary>
        public int LogicalStore { get; set; }

        /// <summary>
        ///     Признак установки в качестве текущего
        /// </summary>
        public bool SetAsDefault { get; set; }
        
        public DateTime? CompletedDate { get; set; }
        
        public bool IsPassed { get; set; }

        /// <summary>
        /// Only Priority 1 is high; every other value, including 0 and negatives, reads as normal.
        /// </summary>
        public string PriorityName
        {
            get
            {
                if (Priority != 1)
                    return "Обычный";
                return "Высокий";
            }
        }

        public string TypeName
        {
            get { return TaskTypeHelper.GetFriendlyName(Type); }
        }

        /// <summary>
        /// Maps LogicalStore 0..7 onto StoreName in that fixed order; any other number throws, so
        /// callers that only display the value must catch.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.StoreName StoreName
        {
            get
            {
                switch (LogicalStore)
                {
                    case 0:
                        return System.Security.Cryptography.X509Certificates.StoreName.AddressBook;
                    case 1:
                        return System.Security.Cryptography.X509Certificates.StoreName.AuthRoot;
                    case 2:
                        return System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority;
                    case 3:
                        return System.Security.Cryptography.X509Certificates.StoreName.Disallowed;
                    case 4:
                        return System.Security.Cryptography.X509Certificates.StoreName.My;
                    case 5:
                        return System.Security.Cryptography.X509Certificates.StoreName.Root;
                    case 6:
                        return System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople;
                    case 7:
                        return System.Security.Cryptography.X509Certificates.StoreName.TrustedPublisher;
                    default:
                        throw new System.Exception("Некорректное значение параметра storeName.");
                }
            }
        }

        /// <summary>
        /// StoreType 0 is LocalMachine and 1 is CurrentUser; anything else throws.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation
        {
            get
            {
                switch (StoreType)
                {
                    case 0:
                        return System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
                    case 1:
                        return System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
                    default:
                        throw new Exception("Некорректное значение параметра StoreType.");
                }
            }
        }

        /// <summary>
        /// Builds a multi-line description for the user; the store fields are only shown for
        /// certificate installs.
        /// </summary>
        public string ToRichString()
        {
            var retVal = new StringBuilder();
            retVal.AppendLine(string.Format("Название задачи: {0}", Cn));
            retVal.AppendLine(string.Format("Тип задачи: {0}", TypeName));
            retVal.AppendLine(string.Format("Приоритет: {0}", PriorityName));
            retVal.AppendLine(string.Format("Не ранее: {0}", NotBefore.HasValue ? NotBefore.Value.ToString("G") : "-"));
            retVal.AppendLine(string.Format("Не позднее: {0}", NotAfter.HasValue ? NotAfter.Value.ToString("G") : "-"));
            if (CompletedDate.HasValue)
            {
                retVal.AppendLine(string.Format("Выполнено: {0}", CompletedDate.Value.ToString("G")));
            }
            retVal.AppendLine(string.Format("Текстовое сообщение: {0}", Message));
            retVal.AppendLine(string.Format("Описание: {0}", Description));
            retVal.AppendLine(string.Format("DN задания: {0}", Dn));
            switch (Type)
            {
                case TaskType.CertInstall:
                    retVal.AppendLine(string.Format("URL: {0}", Url));
                    string strStoreLocation;
                    // An out-of-range StoreType would otherwise abort the whole description, so
                    // the exception text is printed in place of the store.
                    try
                    {
                        strStoreLocation = StoreLocation.ToString();
                    }
                    catch (Exception ex)
                    {
                        strStoreLocation = ex.Message;
                    }
                    retVal.AppendLine(string.Format("Тип хранилища: {0}", strStoreLocation));
                    string strStoreName;
                    // Same guard for LogicalStore: a bad value shows its error message instead of
                    // throwing.
                    try
                    {
                        strStoreName = StoreName.ToString();
                    }
                    catch(Exception ex)
                    {
                        strStoreName = ex.Message;
                    }
                    retVal.AppendLine(string.Format("Хранилищие для установки сертификата: {0}", strStoreName));
                    retVal.AppendLine(string.Format("Установить в качестве текущего: {0}", SetAsDefault ? "Да" : "Нет"));
                    retVal.AppendLine(string.Format("RefDN: {0}", RefDn));
                    break;
                case TaskType.DiagPackage:
                    retVal.AppendLine(string.Format("Путь для загрузки диагностического пакета: {0}", Path));
                    break;
                case TaskType.CertificateRequest:
                    retVal.AppendLine(string.Format("URL: {0}", Url));
                    break;
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Single-line form for logs; leaves out Description, CompletedDate and IsPassed.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Cn: {0}, Type: {1}, Enabled: {2}, Priority: {3}, NotBefore: {4}, NotAfter: {5}, Message: {6}, Dn: {7}, Path: {8}, RefDn: {9}, Url: {10}, StoreType: {11}, LogicalStore: {12}, SetAsDefault: {13}",
                Cn, Type, Enabled, Priority, NotBefore, NotAfter, Message, Dn, Path, RefDn, Url, StoreType, LogicalStore,
                SetAsDefault);
        }

        /// <summary>
        /// Round-trips through XmlSerializer so the element has the same shape CreateFromXElement
        /// reads back.
        /// </summary>
        public XElement ToXElement()
        {
            using (var stream = new MemoryStream())
            {
                using (TextWriter tw = new StreamWriter(stream))
                {
                    // StreamWriter writes UTF-8 by default, which is why the bytes are decoded as
                    // UTF-8 below.
                    var xsTask = new XmlSerializer(typeof (Task));
                    xsTask.Serialize(tw, this);

                    // stream.ToArray is read inside the writer's using block; the XML is complete
                    // because Serialize flushes the writer it is given.
                    var xml =
                        XElement.Parse(Encoding.UTF8.GetString(stream.ToArray()));

                    //удалить атрибуты
                    xml.RemoveAttributes();

                    return xml;
                }
            }
        }

        /// <summary>
        /// Inverse of ToXElement; the element name must match what XmlSerializer expects for Task
        /// or Deserialize throws.
        /// </summary>
        public static Task CreateFromXElement(XElement node)
        {
            var serializer = new XmlSerializer(typeof (Task));
            return (Task) serializer.Deserialize(node.CreateReader());
        }
    }
}
