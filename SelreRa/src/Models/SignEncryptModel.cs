using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    /// <summary>
    /// Signs the content first, then encrypts it for the chosen recipients.
    /// </summary>
    public class SignEncryptModel : SignModel
    {
        public override SelreRaOperationEnum Operation => SelreRaOperationEnum.SignEncrypt;

        // METADATA-6700:  Расширение зашифрованного файла
        private string _encryptExt;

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
        /// Алгоритм шифрования контента
        /// </summary>
        public string EncryptAlgoritmOid { get; set; }

        /// <summary>
        /// Включена возможность выбора получателей для шифрования
        /// </summary>
        public override bool CanEditRecivers => true;

        /// <summary>
        /// Список получателей
        /// </summary>
        public override List<ReceiverModel> ReceiverList { get; } = new List<ReceiverModel>();

        /// <summary>
        /// Поддержка редактирования списка получателей данных
        /// </summary>
        public override void AddReceiver(X509Certificate2 certificate)
        {
            ReceiverList.Add(new ReceiverModel(certificate));
        }

        public override void DeleteReceiver(ReceiverModel receiverModel)
        {
            ReceiverList.Remove(receiverModel);
        }

        public override List<DataGridItem> BeforeWindowParams()
        {
            var items = base.BeforeWindowParams();
            items.Add(new DataGridItem("Расширение зашифрованного файла", EncryptExt));
            return items;
        }

        public override SelreRaResult Execute()
        {
            try
            {
                byte[] signature = InternalCreateSignature();
                if (signature == null)
                {
                    return new SelreRaResult(ResultType.Error,
                        "Ошибка при создании ЭП: данные не были подписаны.", string.Empty);
                }

                Log.Info("Создание ЭП выполнено успешно");

                // For an attached signature, the signature itself, which holds the content, is
                // encrypted. For a detached one, the raw content is encrypted and the signature is
                // returned beside it.
                byte[] encryptedData = EncryptData(Attached ? signature : ContentData, ReceiverList);

                if ((ContentType == ContentLoadType.FileOnDiskF) && SaveOnDisk)
                {
                    // сохранение подписи в файл
                    string signFileNAme = string.IsNullOrEmpty(SignFileName)
                        ? Path.GetTempFileName() + SignExts[0]
                        : SignFileName;

                    // Only a detached signature is saved on its own. An attached one exists only
                    // inside the encrypted file.
                    if (!Attached)
                    {
                        string filter = SelreRaUtils.BuildFilterStr(Path.GetExtension(signFileNAme));
                        ContentManager.SaveFileOnDisk(signature, ref signFileNAme, filter,
                            "Сохранение файла ЭП", false, false);
                        Log.InfoFormat("Файл '{0}' с ЭП сохранён", signFileNAme);
                        // From here on, signature holds the UTF-8 path of the saved file rather
                        // than the signature bytes.
                        signature = System.Text.Encoding.UTF8.GetBytes(signFileNAme);
                        SignFileName = signFileNAme;
                    }
                    // сохранение контента в файл
                    string defaultContentFileName = string.IsNullOrEmpty(ContentName)
                        ? Path.GetTempFileName()
                        : ContentName;

                    // The encrypted file is named after the signature file when attached, and
                    // after the content file when detached, with EncryptExt added.
                    string encryptFileName = (Attached ? signFileNAme : defaultContentFileName) + EncryptExt;
                    string filter2 = SelreRaUtils.BuildFilterStr(EncryptExt);
                    if (!ContentManager.SaveFileOnDisk(encryptedData, ref encryptFileName, filter2,
                        "Сохранение файла с зашифрованным контентом", false, false))
                    {
                        Log.ErrorFormat("Ошибка при выполнении подписания и шифрования : пользователь отказался от сохранения выходного файла с контентом {0}", encryptFileName);
                        return new SelreRaResult(ResultType.Error, "Ошибка при выполнении подписания и шифрования", "Пользователь отказался от сохранения выходного файла с контентом");
                    }
                    // After saving, encrypted_content carries the UTF-8 path rather than the
                    // ciphertext.
                    encryptedData = System.Text.Encoding.UTF8.GetBytes(encryptFileName);
                    
                    Log.InfoFormat("Файл '{0}' с зашифрованным контентом сохранён", encryptFileName);
                }

                // передача в Base64
                dynamic cryptoRes = new JObject();
                cryptoRes.encrypted_content = Convert.ToBase64String(encryptedData);
                if (!Attached)
                {
                    cryptoRes.signature = Convert.ToBase64String(signature);
                }

                Log.InfoFormat("Подписание и шифрование успешно завершено", new object[0]);
                SelreRaResult signRes = new SelreRaResult(ResultType.Success, "Создание ЭП и шифрование выполнено успешно", "");
                signRes.SetData(cryptoRes);
                return signRes;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при создании ЭП", e);
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при создании ЭП: " + e.Message, string.Empty);
            }
        }
        /// <summary>
        /// Шифрование данных с использованием сертификатов получателей
        /// </summary>
        protected virtual byte[] EncryptData(byte[] contentData, List<ReceiverModel> receiverList)
        {
            // An empty recipient list is rejected before any CMS object is built. Each receiver's
            // Source must be an X509Certificate2.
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
            X509Certificate2[] x509Cert2Collection = receiverList.Select(receiver => (X509Certificate2)receiver.Source).ToArray();

            // Construct a CmsRecipientCollection collection.
            var cms2 = new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber,
                new X509Certificate2Collection(x509Cert2Collection));

            // Encrypt the message.
            cms.Encrypt(cms2);

            return cms.Encode();
        }
    }
}
