using System;
using System.IO;
using System.Text;
using CrPluginAPI.Implementation;
using SelreRa.utils;
using log4net;

namespace SelreRa.Models.Abstract
{
    /// <summary>
    /// Общая часть моделей операций над одним контентом (шифрование, расшифрование, подпись XML):
    /// параметры контента, его данные, предпросмотр и сохранение.
    /// </summary>
    public abstract class AbstractControlModel : IContentControlModel
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        public string Content { get; set; }
        public int ContentType { get; set; }

        private string _contentTitle;

        public string ContentTitle
        {
            get
            {
                // Fallback order is the explicit title, then the decoded path or URL, then a title
                // by content type.
                if (!string.IsNullOrEmpty(_contentTitle))
                    return _contentTitle;
                if (!string.IsNullOrEmpty(ContentName))
                    return ContentName;
                return SelreRaUtils.ContentTypeToContentTitle(ContentType);
            }
            set { _contentTitle = value; }
        }

        public string ContentDescription { get; set; }

        private string _contentExtension;

        public virtual string ContentExtension
        {
            get { return _contentExtension; }
            set { _contentExtension = SelreRaUtils.NormalizationExtension(value); }
        }

        /// <summary>Путь к файлу или URL для типов 1 и 2 (Content - это base64 от UTF-8 строки).</summary>
        public string ContentName
        {
            get
            {
                try
                {
                    // Example: type 2 with Content "YS50eHQ=" gives "a.txt". Bad base64 gives ""
                    // rather than an exception.
                    return (ContentType == 1 || ContentType == 2) && !string.IsNullOrEmpty(Content)
                        ? Encoding.UTF8.GetString(Convert.FromBase64String(Content))
                        : "";
                }
                catch (FormatException)
                {
                    return "";
                }
            }
        }

        public byte[] ContentData { get; protected set; }

        public int ContentSize => ContentData?.Length ?? 0;

        public virtual void SetContentItem(ContentItem contentItem)
        {
            if (contentItem == null) return;

            Content = contentItem.Content;
            ContentType = contentItem.ContentType;
            // An empty title from the item makes the getter fall back to ContentName.
            ContentTitle = contentItem.ContentTitle;
            ContentDescription = contentItem.ContentDescription;
            ContentExtension = contentItem.ContentExtension;
        }

        public virtual void SetContentData(byte[] contentData)
        {
            ContentData = contentData;
        }

        private string _contentPreview;
        private string _contentTempFile;

        public string GetContentPreview(int maxLength)
        {
            // The result is cached after the first call, so later calls ignore maxLength and any
            // new ContentData.
            if (_contentPreview != null)
                return _contentPreview;
            if (maxLength == 0 || ContentData == null)
                return _contentPreview = "";
            try
            {
                // The cut is in bytes and may split a multi-byte character. For example, maxLength
                // 3 on "Привет" yields "П" plus a replacement character. A negative maxLength
                // throws here, is logged, and "" is cached.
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
            // The extension pair goes first so it is the first filter offered, e.g. "Файл
            // (*.xml)|*.xml|Все файлы | *.*".
            if (!string.IsNullOrWhiteSpace(ContentExtension))
                filter = $"Файл (*{ContentExtension})|*{ContentExtension}|" + filter;
            return ContentManager.SaveFileOnDisk(filter, "Сохранение файла", ContentExtension,
                ContentData, ref fileName, false, false, true);
        }

        public string SaveContentToTemp()
        {
            try
            {
                // The path is fixed on the first call, so later calls overwrite the same file.
                // With null ContentData the path is returned without writing.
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

        public void ClearTempFile()
        {
            try
            {
                // _contentTempFile is kept, so a later SaveContentToTemp writes to the same path
                // again.
                if (_contentTempFile != null && File.Exists(_contentTempFile))
                    File.Delete(_contentTempFile);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
