using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using CrPluginAPI.Implementation;
using SelreRa.Attorney;
using SelreRa.Models.Abstract;
using SelreRa.utils;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using VisualDelegate = CrPluginAPI.Abstract.VisualDelegate;

namespace SelreRa.Models
{
    /// <summary>
    /// Модель проверки ЭП (CMS/CAdES): параметры запроса, контент и подпись, результат проверки,
    /// дерево подписей и протокол для окна после операции.
    /// </summary>
    public class VerifyModel : AbstractControlModel, IVerifyControlModel, IItemActionModel, ISignatureListModel
    {
        public CryptoBase CryptoBase { get; set; }
        public AttorneyValidator AttorneyValidator { get; set; }
        public VisualDelegate VisualDelegate { get; set; }

        public virtual SelreRaOperationEnum Operation => SelreRaOperationEnum.Verify;

        public int ResultFormat { get; set; }
        public bool SearchFile { get; set; }
        public bool LoadContent { get; set; }
        public bool SaveOnDisk { get; set; }
        public bool GetCertificates { get; set; }
        public bool SaveProtocol { get; set; }
        public bool OnlyGost { get; set; }
        public bool EnabledIcon { get; set; }
        public string SystemId { get; set; }
        public string[] SignExts { get; set; }
        public string PowerOfAttorneyId { get; set; }
        public string PowerOfAttorneyDocType { get; set; }

        public string Signature { get; set; }
        public int SignatureType { get; set; }

        public override void SetContentItem(ContentItem contentItem)
        {
            // The null check is repeated here because the lines after base would fail on null.
            if (contentItem == null) return;

            base.SetContentItem(contentItem);
            Signature = contentItem.Signature;
            SignatureType = contentItem.SignatureType;
        }

        public byte[] SignatureData { get; protected set; }

        /// <summary>.NET-контейнер подписи, который проверяется.</summary>
        public SignedCms SignedCms { get; set; }

        /// <summary>
        /// The one-argument base overload still exists and leaves SignatureData as it was.
        /// </summary>
        public virtual void SetContentData(byte[] contentData, byte[] signatureData)
        {
            ContentData = contentData;
            SignatureData = signatureData;
        }

        public SelreRaResult Result { get; set; }
        public JObject ResultJson => SelreRaUtils.ResultToJson(Result);
        public JObject VerifyJson { get; set; }
        public bool ShowFinalResult { get; protected set; }
        public int FinalResult { get; protected set; }
        public string ProtocolPath { get; protected set; }

        private List<TreeSign> _signList;

        public List<TreeSign> SignList
        {
            // The list is built lazily from current data. Verify clears it so the tree is rebuilt
            // from the new VerifyJson.
            get { return _signList ?? (_signList = BuildSignList()); }
            protected set { _signList = value; }
        }

        public int CountValidSign
        {
            get
            {
                var count = 0;
                // Status 0 counts as valid, and a missing status does not count. Example: two
                // signatures, one with a countersignature, with statuses 0, 1 and 0 give 2.
                var signatures = VerifyJson?["result"]?["signatures"] as JArray;
                if (signatures == null) return 0;
                // As GetTotalSignCount: the signatures and their first level of countersignatures.
                foreach (var signature in signatures.Concat(signatures.SelectMany(s => s["counter_signatures"] ?? new JArray())))
                    if (signature["signature_status"]?.ToObject<int>() == 0)
                        count++;
                return count;
            }
        }

        protected virtual List<TreeSign> BuildSignList()
        {
            // No data at all, or any build failure, gives an empty list instead of an exception.
            if (SignatureData == null && ContentData == null) return new List<TreeSign>();
            try
            {
                // This builds its own container from the raw data instead of using SignedCms,
                // which cloud models do not set.
                var cms = SelreRaUtils.CreateSignedCms(ContentData, SignatureData, false);
                return SelreRaFormUtils.GetTreeSignList(cms, OnlyGost, VerifyJson);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось построить дерево подписей", e);
                return new List<TreeSign>();
            }
        }

        /// <summary>Проверка ЭП; результат сохраняется в Result и возвращается.</summary>
        public SelreRaResult Verify()
        {
            try
            {
                Log.Info("Выполняется проверка ЭП");
                VerifyJson = CheckSignature();
                // Attorney checks run before the clone and the protocol, so both carry their
                // results.
                ApplyAttorney();
                // Size falls back to the signature length when there is no content. For example,
                // null ContentData and a 2048-byte signature give 2048.
                SelreRaUtils.FillContentInfo(VerifyJson["result"], ContentType, Content, ContentData?.Length ?? SignatureData?.Length ?? 0, ContentName);
                ShowFinalResult = SelreRaUtils.ReadValue_ShowFinalResult(VerifyJson);
                FinalResult = SelreRaUtils.ReadValue_FinalResult(VerifyJson);
                _signList = null;

                // Protocol and base64 content go only into this copy. VerifyJson itself stays
                // without them and is kept in JsonVerify.
                var data = (JObject)VerifyJson.DeepClone();
                if (SaveProtocol)
                {
                    var protocol = SelreRaUtils.ConvertResultToHtml(VerifyJson, true, ContentType, ContentName, out var protocolPath);
                    ProtocolPath = protocolPath;
                    data["protocol"] = protocol["result"];
                }
                if (LoadContent && ContentData != null)
                    data["content"] = Convert.ToBase64String(ContentData);

                Result = new SelreRaResult(ResultType.Success, "Проверка ЭП выполнена", data) { JsonVerify = VerifyJson };
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при проверке ЭП", ex);
                // Any failure becomes an Error result with empty data, so Verify never throws.
                // VerifyJson may keep output from steps done before the failure.
                Result = new SelreRaResult(ResultType.Error, "Ошибка при проверке ЭП: " + ex.Message, string.Empty);
            }
            return Result;
        }

        /// <summary>Проверка подписи на стороне СКЗИ; облачная модель проверяет через сервис.</summary>
        protected virtual JObject CheckSignature()
        {
            // As a side effect, SignedCms is replaced on every local check.
            SignedCms = SelreRaUtils.CreateDotnetSignedCms(ContentData, SignatureData, false);
            return CryptoBase.NetChecker.FullCheckSignature(SignedCms, ResultFormat, GetCertificates, ContentData, SignatureData, OnlyGost);
        }

        /// <summary>Проверка МЧД для каждой подписи, если передан идентификатор доверенности.</summary>
        private void ApplyAttorney()
        {
            if (AttorneyValidator == null || string.IsNullOrEmpty(PowerOfAttorneyId)) return;
            var signatures = VerifyJson["result"]?["signatures"] as JArray;
            if (signatures == null) return;
            foreach (dynamic signature in signatures)
            {
                DateTime signDate;
                // A missing or unparsable signature_date falls back to the current time.
                if (!DateTime.TryParseExact((string)signature.signature_date, Constants.CrDateTimeF, null, System.Globalization.DateTimeStyles.None, out signDate))
                    signDate = DateTime.Now;
                JArray chain = signature.chain as JArray;
                // Only the first chain entry is passed, or null when the chain is missing or
                // empty.
                var certificateJson = chain != null && chain.Count > 0 ? chain[0] : null;
                AttorneyValidator.AddAttorneyToJson(PowerOfAttorneyId, PowerOfAttorneyDocType, signDate, certificateJson, signature);
            }
        }

        public string GenerateProtocol()
        {
            // This is null until Verify has produced VerifyJson, and each call replaces
            // ProtocolPath.
            if (VerifyJson == null) return null;
            return ProtocolPath = SelreRaUtils.GenerateProtocol(ContentType, ContentName, VerifyJson, false);
        }

        /// <summary>Архив с контентом, подписью и протоколом проверки.</summary>
        public void CreateInfoZip(string path)
        {
            // Create mode needs a new file, so ZipFile.Open throws if the path already exists.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                if (ContentData != null)
                    AddEntry(zip, "content" + (ContentExtension ?? ""), ContentData);
                if (SignatureData != null)
                    AddEntry(zip, "signature.sig", SignatureData);
                // The protocol is regenerated for each archive. Without VerifyJson the archive
                // holds only content and signature.
                var protocol = GenerateProtocol();
                if (!string.IsNullOrEmpty(protocol) && File.Exists(protocol))
                    AddEntry(zip, "protocol.html", File.ReadAllBytes(protocol));
            }
        }

        private static void AddEntry(ZipArchive zip, string name, byte[] data)
        {
            using (var stream = zip.CreateEntry(name).Open())
                stream.Write(data, 0, data.Length);
        }

        public List<DataGridItem> AfterWindowParams()
        {
            var items = new List<DataGridItem>();
            if (!string.IsNullOrEmpty(SystemId))
                items.Add(new DataGridItem("Идентификатор вызывающей системы", SystemId));
            if (VerifyJson != null)
                items.AddRange(SelreRaFormUtils.GetParamsAfterVerify(VerifyJson));
            return items;
        }

        public List<DataGridItem> AfterWindowContentParams()
        {
            var items = new List<DataGridItem>();
            // Types other than 0, 1 and 2 add no type rows.
            switch (ContentType)
            {
                case 0:
                    items.Add(new DataGridItem("Тип контента", "Массив байт"));
                    break;
                case 1:
                    items.Add(new DataGridItem("Тип контента", "URL"));
                    items.Add(new DataGridItem("URL", ContentName));
                    break;
                case 2:
                    items.Add(new DataGridItem("Тип контента", "Файл"));
                    items.Add(new DataGridItem("Путь к файлу", ContentName));
                    break;
            }
            var size = ContentData?.Length ?? 0;
            // The size row appears only for non-empty content.
            if (size != 0)
                items.Add(new DataGridItem("Размер контента в байтах", size.ToString()));
            if (!string.IsNullOrEmpty(ContentDescription))
                items.Add(new DataGridItem("Описание контента", ContentDescription));
            return items;
        }
    }
}
