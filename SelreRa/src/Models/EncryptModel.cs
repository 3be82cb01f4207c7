using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;
using SelreRa.Models.Abstract;

namespace SelreRa.Models
{

    /// <summary>
    /// Encrypts content into a CMS enveloped message for recipients the user chooses from
    /// certificates.
    /// </summary>
    public class EncryptModel : AbstractControlModel, ICryptoControlModel, IContentControlModel
    {

        /// <summary>
        /// Параметр OPERATION_TYPE (код операции криптографического преобразования данных)
        /// Зашифровать
        /// </summary>
        public SelreRaOperationEnum Operation => SelreRaOperationEnum.Encrypt;

        /// <summary>
        /// Сохранить зашифрованный контент в файловой системе
        /// </summary>
        public bool SaveOnDisk { set; get; }

        public string SystemId { get; set; }

        // METADATA-6441:  Алгоритм шифрования контента
        public string EncryptAlgoritmOid { get; set; }

        // METADATA-6286:  Расширение зашифрованного файла
        private string _encryptExt;

        /// <summary>
        /// Falls back to ".enc" when no extension is set or it is blank. Set values are normalized
        /// first.
        /// </summary>
        public string EncryptExt
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_encryptExt))
                    return _encryptExt;
                return ".enc";
            }
            set { _encryptExt = SelreRaUtils.NormalizationExtension(value); }
        }

        /// <summary>
        /// Позиция иконки криптопровайдера расшифрование выполнено успешно
        /// True - в строке "Выполнить"
        /// False - в колонке "Пунктов меню"
        /// </summary>
        public bool EnabledIcon { set; get; }

        /// <summary>
        /// Отключена возможно отображать результаты проверки подписей
        /// </summary>
        public bool ShowFinalResult => false;

        public int FinalResult => 0; // не применимо к шифрованию

        public bool Verified => false; // не применимо к шифрованию

        public List<TreeSign> SignList => null; // не применимо к шифрованию

        public string GetProtocol()
        {
            throw new NotSupportedException();
        }

        public void Verify()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Включена возможность выбора получателей для шифрования
        /// </summary>
        public bool CanEditRecivers => true;

        /// <summary>
        /// Список получателей
        /// </summary>
        public List<ReceiverModel> ReceiverList { get; } = new List<ReceiverModel>();


        /// <summary>
        /// Передаются все известные параметры, какие есть
        /// </summary>
        public List<DataGridItem> BeforeWindowParams()
        {
            List<DataGridItem> items = new List<DataGridItem>();

            if (!String.IsNullOrEmpty(SystemId))
                items.Add(new DataGridItem("Идентификатор вызывающей системы", SystemId));

            items.Add(new DataGridItem("Cохранить файл в файловой системе", SaveOnDisk ? "Да" : "Нет"));
            items.Add(new DataGridItem("Расширение зашифрованного файла", EncryptExt));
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

        // Поддержка редактирования списка получателей данных
        public void AddReceiver(X509Certificate2 certificate)
        {
            ReceiverList.Add(new ReceiverModel(certificate));
        }
        public void DeleteReceiver(ReceiverModel receiverModel)
        {
            ReceiverList.Remove(receiverModel);
        }

        /// <summary>
        /// Выполнение. На выходе
        /// Base64
        /// </summary>
        public SelreRaResult Execute()
        {
            try
            {
                // Throws if no recipients were added. The outer catch turns that into an error
                // result.
                byte[] encryptData = EncryptData(ContentData, ReceiverList);

                if ((ContentType != ContentLoadType.FileOnDiskF) || !SaveOnDisk)
                    return new SelreRaResult(ResultType.Success, "Шифрование успешно завершено",
                        Convert.ToBase64String(encryptData));

                string normalizedContent;
                try
                {
                    // For file content, Content holds Base64 of the source path. The output name
                    // is that path with EncryptExt added, for example "a.txt" becomes "a.txt.enc".
                    normalizedContent = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Content));
                }
                catch (Exception exp)
                {
                    Log.Error("Ошибка при получении файла, который был передан на шифрование.", exp);
                    // If the path cannot be decoded, a new temp file name is used as the base
                    // instead.
                    normalizedContent = Path.GetTempFileName();
                }

                normalizedContent += EncryptExt;

                string filter = $"Файлы {EncryptExt}|*{EncryptExt}" + "|" + "Все файлы|*.*";

                // The name is passed by ref and may come back changed from the save dialog. A
                // false return is treated as the user declining to save.
                if (ContentManager.SaveFileOnDisk(encryptData, ref normalizedContent, filter,
                    "Сохранение зашифрованного файла", false, false))
                {
                    Log.InfoFormat("Шифрование успешно завершено, выходной файл: {0}", normalizedContent);
                    // On success the Base64 of the UTF-8 output path is returned, not the
                    // encrypted bytes.
                    return new SelreRaResult(ResultType.Success, "Шифрование выполнено успешно", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(normalizedContent)));
                }

                Log.ErrorFormat("Шифрование завершено с ошибкой : пользователь отказался от формирования выходного файла: {0}", normalizedContent);
                return new SelreRaResult(ResultType.Error, "Ошибка при выполнении шифрования", "Пользователь отказался от формирования выходного файла");
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при выполнении расшифрования", e);
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при выполнении расшифрования: " + e.Message, string.Empty);
            }
        }

        /// <summary>
        /// Шифрование данных с использованием сертификатов получателей
        /// </summary>
        protected virtual byte[] EncryptData(byte[] contentData, List<ReceiverModel> receiverList)
        {
            // An empty recipient list is rejected before any CMS object is built.
            if (receiverList.Count == 0)
            {
                const string msg = "Отсутствуют сертификаты получателей";

                Log.Error(msg);
                throw new Exception(msg);
            }

            // Construct a ContentInfo object around the message.
            var contentInfo = new ContentInfo(contentData);

            // Construct a new, blank EnvelopedCms message.
            var cms = new EnvelopedCms(contentInfo,
                new AlgorithmIdentifier(new Oid(EncryptAlgoritmOid)));

            // Создание коллекции сертификатов получателей
            X509Certificate2[] x509Cert2Collection = receiverList.Select(receiver => (X509Certificate2)receiver.Source
            ).ToArray();

            // Construct a CmsRecipientCollection collection.
            var cms2 = new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber,
                new X509Certificate2Collection(x509Cert2Collection));

            // Encrypt the message.
            cms.Encrypt(cms2);

            return cms.Encode();
        }
    }
}
