using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CrPluginAPI.Abstract;
using CrPluginAPI.Enums;
using CrPluginAPI.Implementation;
using SelreRa.Attorney;
using SelreRa.Enums;
using SelreRa.utils;
using log4net;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;

using VisualDelegate = CrPluginAPI.Abstract.VisualDelegate;

namespace SelreRa.Models
{
    /// <summary>
    /// Model behind the CMS/CAdES signing dialog. It holds the request parameters and the content
    /// or signature bytes, shows them before signing, verifies any existing signatures on demand
    /// and produces the signature result.
    /// </summary>
    public class SignModel : ICryptoControlModel, IContentControlModel
    {
        public CryptoBase CryptoBase { get; set; }
        public AttorneyValidator AttorneyValidator { get; set; }
        public VisualDelegate VisualDelegate { get; set; }

        public virtual SelreRaOperationEnum Operation
        {
            get { return SelreRaOperationEnum.Sign; }
        }

        public string Content { get; set; }
        public int ContentType { get; set; }
        public string Signature { get; set; }
        public int SignatureType { get; set; }

        public bool SearchFile { get; set; }
        public SignCadesFormat SignFormat { get; set; }
        public bool SaveOnDisk { get; set; }
        public string SignComment { get; set; }
        public bool AddResourceId { get; set; }
        public SignUsage SignUsage { get; set; }
        private string _contentTitle;

        public string ContentTitle
        {
            get
            {
                // An explicit title wins, then the decoded URL or file path, then a title derived
                // from ContentType. Reading this can decode Content through ContentName.
                if (!string.IsNullOrEmpty(_contentTitle))
                    return _contentTitle;
                if (!string.IsNullOrEmpty(_contentName))
                    return _contentName;
                return SelreRaUtils.ContentTypeToContentTitle(ContentType);
            }
            set { _contentTitle = value; }
        }

        public string ContentDescription { get; set; }
        private string _contentExtension;

        public string ContentExtension
        {
            get { return _contentExtension; }
            // The value is stored normalized, so reads may differ from what was assigned.
            set { _contentExtension = SelreRaUtils.NormalizationExtension(value); }
        }

        public bool OnlyGost { get; set; }
        public string SystemId { get; set; }
        public string[] SignExts { get; set; }

        public virtual void SetContentItem(ContentItem contentItem)
        {
            if (contentItem == null) return;

            Content = contentItem.Content;
            ContentType = contentItem.ContentType;
            Signature = contentItem.Signature;
            SignatureType = contentItem.SignatureType;
            ContentTitle = contentItem.ContentTitle;
            ContentDescription = contentItem.ContentDescription;
            ContentExtension = contentItem.ContentExtension;
        }


        public string SignFileName { get; set; }

        public byte[] ContentData { get; protected set; }
        public byte[] SignatureData { get; protected set; }
        public bool Attached { get; protected set; }

        public string PowerOfAttorneyId { get; set; }
        public string PowerOfAttorneyDocType { get; set; }

        /// <summary>
        /// For bytes (type 0) the title serves as the resource id. For URL or file (types 1 and 2)
        /// the decoded name is used. Any other type gives an empty string, never null.
        /// </summary>
        public string ResourceId
        {
            get
            {
                if (ContentType == 0 && !string.IsNullOrWhiteSpace(ContentTitle))
                    return ContentTitle;
                if (ContentType == 1 || ContentType == 2)
                    return ContentName;
                return "";
            }
        }

        /// <summary>
        /// Must run before Execute, SignList or verification, because they read SignedCms,
        /// ContentData and SignatureData set here.
        /// </summary>
        public void SetContentData(byte[] contentData, byte[] signatureData, bool attached)
        {
            ContentData = contentData;
            SignatureData = signatureData;

            SignedCms = SelreRaUtils.CreateSignedCms(ContentData, SignatureData, attached);

            var signedData = SignedData.GetInstance(SignedCms.ContentInfo.Content);

            // Attached is taken from the parsed CMS rather than the attached argument, so it
            // reflects whether content is really encapsulated.
            Attached = signedData.EncapContentInfo.Content != null;

            // With an attached signature and no separate content, the signature itself is the
            // content source, so Content and ContentType are copied from it.
            if (Attached && signatureData != null && string.IsNullOrEmpty(Content))
            {
                Content = Signature;
                ContentType = SignatureType;
            }
        }

        public virtual List<DataGridItem> BeforeWindowParams()
        {
            var res = new List<DataGridItem>();

            if (!string.IsNullOrEmpty(SystemId))
                res.Add(new DataGridItem("Идентификатор вызывающей системы", SystemId));

            res.Add(new DataGridItem("Тип ЭП", Attached ? "Присоединенная" : "Отделённая"));
            res.Add(new DataGridItem("Cохранить файл в файловой системе", SaveOnDisk ? "Да" : "Нет"));
            res.Add(new DataGridItem("Найти файл ЭП", SearchFile ? "Да" : "Нет"));
            res.Add(new DataGridItem("Формат ЭП", SignFormat.GetEnumDescription()));
            if (SignUsage != SignUsage.NoUsage)
                res.Add(new DataGridItem("Использование ЭП", SignUsage.GetEnumDescription()));
            if (!string.IsNullOrWhiteSpace(SignComment))
                res.Add(new DataGridItem("Комментарий к ЭП", SignComment));
            if (AddResourceId)
                res.Add(new DataGridItem("Идентификатор ресурса", ResourceId));

            return res;
        }

        public List<DataGridItem> BeforeWindowContentParams()
        {
            var res = new List<DataGridItem>();

            switch (ContentType)
            {
                case 0:
                    res.Add(new DataGridItem("Тип контента", "Массив байт"));
                    break;
                case 1:
                    res.Add(new DataGridItem("Тип контента", "URL"));
                    res.Add(new DataGridItem("URL", ContentName));
                    break;
                case 2:
                    res.Add(new DataGridItem("Тип контента", "Файл"));
                    res.Add(new DataGridItem("Путь к файлу", ContentName));
                    if (File.Exists(ContentName))
                    {
                        var fileInfo = new FileInfo(ContentName);

                        res.Add(new DataGridItem("Дата создания файла", fileInfo.CreationTime.ToString(Constants.CrDateTimeF)));
                        res.Add(new DataGridItem("Дата изменения файла", fileInfo.LastWriteTime.ToString(Constants.CrDateTimeF)));
                    }
                    break;
            }

            // ContentSize falls back to the signature length when there is no content, so with an
            // attached signature this row shows the signature size.
            if (ContentSize != 0)
                res.Add(new DataGridItem("Размер контента в байтах", ContentSize.ToString()));
            if (!string.IsNullOrEmpty(ContentExtension))
                res.Add(new DataGridItem("Расширение контента", ContentExtension));

            return res;
        }

        public CmsSignedData SignedCms { get; protected set; }

        private string _contentName;

        public string ContentName
        {
            get
            {
                // Computed lazily once and cached. An explicitly assigned value, even an empty
                // string, is never recomputed.
                if (_contentName == null)
                    SetContentName();

                return _contentName;
            }
            set { _contentName = value; }
        }

        private void SetContentName()
        {
            switch (ContentType)
            {
                case 1:
                case 2:
                    // For URL and file types, Content is expected to be Base64 of UTF-8 text.
                    // Invalid Base64 throws FormatException from this getter.
                    _contentName = Content != null ? Encoding.UTF8.GetString(Convert.FromBase64String(Content)) : "";
                    break;
                default:
                    _contentName = "";
                    break;
            }
        }

        private List<TreeSign> _signList;

        public List<TreeSign> SignList
        {
            get
            {
                // Built from SignedCms without verification. Verify later replaces it with the
                // verified list.
                if (_signList == null)
                    _signList = SelreRaFormUtils.GetTreeSignList(SignedCms, OnlyGost, (JObject) null);

                return _signList;
            }
        }

        public bool EnabledIcon { get; set; }

        public int ContentSize
        {
            get
            {
                var content = ContentData;
                // Example: ContentData null and SignatureData 512 bytes gives 512. Both null gives
                // 0.
                return content == null ? SignatureData?.Length ?? 0 : content.Length;
            }
        }

        public bool Verified { get; protected set; }

        private string _contentPreview;
        private string _contentTempFile;
        private VerifyModel _verifyModel;

        public bool ShowFinalResult
        {
            get
            {
                // The verify model is only read once Verified is true, which guarantees it was
                // created.
                return Verified
                    ? _verifyModel.ShowFinalResult
                    : false;
            }
        }

        public int FinalResult
        {
            get
            {
                return Verified
                    ? _verifyModel.FinalResult
                    : 0;
            }
        }

        public string GetProtocol()
        {
            if (!Verified)
                Verify();
            return _verifyModel.GenerateProtocol();
        }

        /// <summary>
        /// Runs at most once. Verified is set only after ExecuteVerify returns, so a thrown
        /// exception leaves it false and a later call retries.
        /// </summary>
        public void Verify()
        {
            if (Verified)
                return;

            ExecuteVerify();
            Verified = true;
            _signList = _verifyModel.SignList;
        }

        private void ExecuteVerify()
        {
            // Reuses a model that already has a result, so repeated calls do not verify twice.
            if (_verifyModel?.VerifyJson != null)
                return;

            _verifyModel = CreateVerifyModel();
            // Result format 3 with no protocol saving. The protocol is produced on demand by
            // GetProtocol instead.
            _verifyModel.ResultFormat = 3;
            _verifyModel.SaveProtocol = false;
            _verifyModel.OnlyGost = OnlyGost;
            _verifyModel.EnabledIcon = EnabledIcon;
            _verifyModel.SystemId = SystemId;
            _verifyModel.Content = Content;
            _verifyModel.ContentType = ContentType;
            _verifyModel.ContentTitle = ContentTitle;
            _verifyModel.ContentDescription = ContentDescription;
            _verifyModel.SignExts = SignExts;
            _verifyModel.VisualDelegate = VisualDelegate;
            _verifyModel.PowerOfAttorneyId = PowerOfAttorneyId;
            _verifyModel.PowerOfAttorneyDocType = PowerOfAttorneyDocType;
            _verifyModel.AttorneyValidator = AttorneyValidator;

            _verifyModel.SetContentData(ContentData, SignatureData);

            _verifyModel.Verify();
        }

        /// <summary>
        /// Override point so derived models can supply their own verify model.
        /// </summary>
        protected virtual VerifyModel CreateVerifyModel()
        {
            return new VerifyModel() {CryptoBase = CryptoBase};
        }

        public virtual List<ReceiverModel> ReceiverList
        {
            get { return null; }
        }

        public virtual bool CanEditRecivers
        {
            get { return false; }
        }

        public virtual void AddReceiver(X509Certificate2 certificate)
        {
            throw new NotSupportedException();
        }

        public virtual void DeleteReceiver(ReceiverModel receiverModel)
        {
            throw new NotSupportedException();
        }

        public string GetContentPreview(int maxLength)
        {
            if (_contentPreview != null)
                return _contentPreview;
            // The first result is cached whatever maxLength later calls pass. A maxLength of 0
            // caches an empty preview.
            if (maxLength == 0 || ContentData == null)
                return _contentPreview = "";

            try
            {
                // Cutting at maxLength bytes can split a multi-byte UTF-8 character. The decoder
                // substitutes it rather than throwing.
                return _contentPreview = Encoding.UTF8.GetString(ContentData, 0, Math.Min(ContentData.Length, maxLength));
            }
            catch (Exception e)
            {
                Log.Error("Не удалось получить контент для предпросмотра", e);
            }
            return _contentPreview = "";
        }

        public bool SaveContentToFile()
        {
            string fileName = null;
            var filter = "Все файлы | *.*";
            if (!string.IsNullOrWhiteSpace(ContentExtension))
                filter = $"Файл (*{ContentExtension})|*{ContentExtension}|" + filter;
            return ContentManager.SaveFileOnDisk(filter, "Сохранение файла", ContentExtension,
                ContentData, ref fileName, false, false, true);
        }

        public string SaveContentToTemp()
        {
            try
            {
                // The temp name is fixed on first use, and later calls overwrite the same file.
                // GetTempFileName creates an empty file without the extension that is left
                // alongside.
                if (_contentTempFile == null)
                    _contentTempFile = Path.GetTempFileName() + ContentExtension;
                if (ContentData != null)
                    File.WriteAllBytes(_contentTempFile, ContentData);
                return _contentTempFile;
            }
            catch (Exception e)
            {
                Log.Error("Не удалось сохранить контент во временный файл", e);
                return null;
            }
        }

        public virtual SelreRaResult Execute()
        {
            try
            {
                byte[] signedBytes = InternalCreateSignature();
                if (signedBytes == null)
                {
                    return new SelreRaResult(ResultType.Error,
                        "Ошибка при создании ЭП: данные не были подписаны.", string.Empty);
                }

                Log.Info("Создание ЭП выполнено успешно");

                // Only file content (type 2) with SaveOnDisk writes to disk. Every other case
                // returns the signature itself as Base64.
                if (ContentType != 2 || !SaveOnDisk)
                {
                    return new SelreRaResult(ResultType.Success, "Создание ЭП выполнено успешно",
                        Convert.ToBase64String(signedBytes));
                }

                //Сохранение Подписи в файл
                SaveToFile(signedBytes);
                // In the file case the result carries the UTF-8 path, Base64 encoded, not the
                // signature.
                return new SelreRaResult(ResultType.Success, "Создание ЭП выполнено успешно",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(SignFileName)));
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при создании ЭП", ex);
                return new SelreRaResult(ResultType.Error, "Ошибка при создании ЭП: " + ex.Message, string.Empty);
            }
        }

        protected virtual byte[] InternalCreateSignature()
        {
            // The dotnet SignedCms is rebuilt from the raw data here, separate from the
            // BouncyCastle SignedCms used for display.
            var signedCms = SelreRaUtils.CreateDotnetSignedCms(ContentData, SignatureData, Attached);
            return CryptoBase.NetSigner.CreateSignature(signedCms, SignatureData, SignFormat,
                CryptoBase.NetChecker, ResourceId, SignComment,
                AddResourceId, (int)SignUsage, false, null);
        }

        protected void SaveToFile(byte[] signedBytes)
        {
            if (string.IsNullOrWhiteSpace(SignFileName))
            {
                Log.Error("Имя файла ЭП для сохранения не задано, будет сохранён временный файл.");
                SignFileName = Path.GetTempFileName();
            }
            // The file holds Base64 text of the signature, not raw DER.
            File.WriteAllBytes(SignFileName, Encoding.UTF8.GetBytes(Convert.ToBase64String(signedBytes)));
            Log.InfoFormat("Файл ЭП '{0}' сохранён", SignFileName);
        }

        internal static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
    }
}
