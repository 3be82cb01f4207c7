using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using SelreRa.utils;
using SelreRa.Models.Abstract;

namespace SelreRa.Models
{
    /// <summary>
    /// Decrypts a CMS enveloped message with a private key from the current user's personal store.
    /// The recipient list is read from the message and cannot be edited.
    /// </summary>
    public class DecryptModel : AbstractControlModel, ICryptoControlModel, IContentControlModel
    {
        /// <summary>
        /// Параметр OPERATION_TYPE (код операции криптографического преобразования данных)
        /// Дешифровать
        /// </summary>
        public SelreRaOperationEnum Operation => SelreRaOperationEnum.Decrypt;

        /// <summary>
        /// Сохранить расшифрованный контент в файловой системе
        /// </summary>
        public bool SaveOnDisk { set; get; }

        public string SystemId { get; set; }

        /// <summary>
        /// Позиция иконки криптопровайдера расшифрование выполнено успешно
        /// True - в строке "Выполнить"
        /// False - в колонке "Пунктов меню"
        /// </summary>
        public bool EnabledIcon { set; get; }

        /// <summary>
        /// Created again by every DecodeContent call. DecryptData depends on it, so content must be
        /// set before Execute.
        /// </summary>
        private EnvelopedCms _envelopedCms;

        // Поддержка редактирования списка получателей данных
        public void AddReceiver(X509Certificate2 certificate)
        {
            throw new NotSupportedException();
        }

        public void DeleteReceiver(ReceiverModel receiverModel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Отключена возможность выбора получателей для шифрования
        /// </summary>
        public bool CanEditRecivers => false;

        /// <summary>
        /// Отключена возможно отображать результаты проверки подписей
        /// </summary>
        public bool ShowFinalResult => false;

        public int FinalResult => 0; // не применимо к дешифрации

        public bool Verified => false; // не применимо к дешифрации

        public List<TreeSign> SignList => null; // не применимо к дешифрации

        public string GetProtocol()
        {
            throw new NotSupportedException();
        }

        public void Verify()
        {
            throw new NotSupportedException();
        }

        public List<ReceiverModel> ReceiverList { get; private set; }

        /// <summary>
        /// Расшифрованные данные
        /// </summary>
        public byte[] DecryptedData { get; protected set; }

        /// <summary>
        /// Передаются все известные параметры, какие есть
        /// </summary>
        public List<DataGridItem> BeforeWindowParams()
        {
            List<DataGridItem> items = new List<DataGridItem>();

            if (!String.IsNullOrEmpty(SystemId))
                items.Add(new DataGridItem("Идентификатор вызывающей системы", SystemId));

            items.Add(new DataGridItem("Cохранить файл в файловой системе", SaveOnDisk ? "Да" : "Нет"));

            return items;
        }

        /// <summary>
        /// Передаются все известные параметры контента, какие есть, в виде ключ=значение
        /// </summary>
        public List<DataGridItem> BeforeWindowContentParams()
        {
            List<DataGridItem> items = new List<DataGridItem>();
            switch (ContentType)
            {
                case ContentLoadType.LocalA:
                    items.Add(new DataGridItem("Тип контента", "Массив байт"));
                    break;
                case ContentLoadType.UrlGetWebRequest:
                    items.Add(new DataGridItem("Тип контента", "URL"));
                    items.Add(new DataGridItem("URL", ContentName));
                    break;
                case ContentLoadType.FileOnDiskF:
                    items.Add(new DataGridItem("Тип контента", "Файл"));
                    items.Add(new DataGridItem("Путь к файлу", ContentName));
                    if (File.Exists(ContentName))
                    {
                        var fi = new FileInfo(ContentName);
                        items.Add(new DataGridItem("Дата создания файла", fi.CreationTime.ToString(Constants.CrDateTimeF)));
                        items.Add(new DataGridItem("Дата изменения файла", fi.LastWriteTime.ToString(Constants.CrDateTimeF)));
                    }

                    break;
            }

            if (ContentSize != 0)
                items.Add(new DataGridItem("Размер контента в байтах", ((int)ContentSize).ToString()));

            return items;
        }

        //передается в СКЗИ контент, который был получен из внешней системы для обработки
        public override void SetContentData(byte[] contentData)
        {
            if (contentData != null)
            {
                // The input may be raw DER or Base64 text of it. Bytes are decoded from Base64
                // only when their UTF-8 form passes the Base64 check; otherwise they pass through
                // unchanged.
                string base64 = System.Text.Encoding.UTF8.GetString(contentData);
                if (SelreRaUtils.IsBase64(base64))
                {
                    contentData = Convert.FromBase64String(base64);
                }
            }

            // The base class gets the decoded bytes, so ContentData and the envelope share the
            // same binary form.
            base.SetContentData(contentData);
            DecodeContent(contentData);
        }

        protected virtual void DecodeContent(byte[] contentData)
        {
            // A null input leaves an empty, undecoded envelope, so the recipient list comes out
            // empty rather than failing here.
            _envelopedCms = new EnvelopedCms();
            if (contentData != null)
            {
                _envelopedCms.Decode(contentData);
            }

            // Assigned first so ReceiverList is an empty list, never null, when reading the
            // recipients fails below.
            ReceiverList = new List<ReceiverModel>();
            try
            {
                // Each recipient is cast to an issuer and serial pair. A recipient identified any
                // other way makes the cast throw, and the list stays empty with only a warning
                // logged.
                ReceiverList = _envelopedCms.RecipientInfos.Cast<RecipientInfo>()
                    .Select(rec => (X509IssuerSerial) Convert.ChangeType(rec.RecipientIdentifier.Value,
                        typeof(X509IssuerSerial)))
                    .Select(issuerSerial => new ReceiverModel(issuerSerial)).ToList();
            }
            catch (Exception e)
            {
                Log.Warn("Ошибка при чтении списка получателей", e);
            }
        }

        public override string ContentExtension
        {
            get
            {
                // Only a file on disk has a name to take an extension from. Other sources give an
                // empty string.
                if (ContentType != ContentLoadType.FileOnDiskF)
                    return ""; // для дешифровки используется только для создания имени выходного файла в случае сохранения результатов дешифрации

                string fileName = ContentName;
                return string.IsNullOrEmpty(fileName) ? "" : Path.GetExtension(fileName);
            }
            // Setting is ignored, because the extension is always taken from ContentName.
            set { }
        }

        /// <summary>
        /// Выполнение. На выходе
        /// Base64
        /// </summary>
        public SelreRaResult Execute()
        {
            try
            {
                DecryptedData = DecryptData();

                // The decrypted bytes go back as Base64 unless the source is a file and SaveOnDisk
                // is set. In that case the saved path is returned instead.
                if ((ContentType != ContentLoadType.FileOnDiskF) || !SaveOnDisk)
                    return new SelreRaResult(ResultType.Success, "Расшифрование успешно завершено",
                        Convert.ToBase64String(DecryptedData));

                string fileName;
                try
                {
                    fileName = ContentName;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return new SelreRaResult(ResultType.Error,
                        "Ошибка при получении имени расшифрованного файла", string.Empty);
                }

                // A null path means the file was not written, and that becomes an error result.
                string filePath = ContentManager.SaveDecryptedFile(fileName, DecryptedData, out _);
                return filePath == null
                    ? new SelreRaResult(ResultType.Error,
                        "Расшифрованный контент не был сохранен в файловой системе", string.Empty)
                    : new SelreRaResult(ResultType.Success, "Расшифрование успешно завершено", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(filePath)));
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при выполнении расшифрования", e);
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при выполнении расшифрования: " + e.Message, string.Empty);
            }
        }

        /// <summary>
        /// Дешифрование данных с использованием доступных в личном хранилище сертификатов с закрытой частью ключа.
        /// </summary>
        protected virtual byte[] DecryptData()
        {
            // список сертификатов личного хранилища
            List<X509Certificate2> certs;
            // The store is opened read-only and closed right after its certificates are copied
            // into a list.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                certs = store.Certificates.Cast<X509Certificate2>().ToList();
            }

            // Перебор всех получателей в уже открытом CMS, пытаемся найти наш сертификат среди них
            for (int i = 0; i < _envelopedCms.RecipientInfos.Count; i++)
            {
                try
                {
                    RecipientInfo recInfo = _envelopedCms.RecipientInfos[i];
                    // This direct cast throws for recipients not identified by issuer and serial.
                    // The catch below skips them.
                    X509IssuerSerial serial = (X509IssuerSerial) recInfo.RecipientIdentifier.Value;

                    // Если нашли
                    if (certs.Exists(cert => cert.HasPrivateKey && cert.SerialNumber == serial.SerialNumber))
                    {
                        // Дешифруем с одним "окошком" ввода пин-кода для закрытого ключа сертификата
                        _envelopedCms.Decrypt(recInfo, new X509Certificate2Collection(certs.Where(cert => cert.HasPrivateKey).ToArray()));
                        return _envelopedCms.ContentInfo.Content;
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Ошибка при расшифровании. Использовался получатель: {0}", i);
                    Log.Error(e);
                }
            }

            // Если ни одного подходящего сертификата не нашлось - выбрасываем исключение
            throw new Exception(
                "Расшифрование с текущим сертификатом невозможно. Текущий сертификат не найден в списке получателей контента");
        }
    }
}
