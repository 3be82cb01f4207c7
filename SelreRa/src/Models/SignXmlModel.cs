using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CrPluginAPI.Enums;
using SelreRa.Attorney;
using SelreRa.Models.Abstract;
using SelreRa.utils;
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    /// <summary>
    /// Model for the XMLDsig signing dialog. SmevSign selects detached SMEV-style signing,
    /// otherwise an enveloped signature is made. Content is always treated as XML.
    /// </summary>
    public class SignXmlModel : AbstractControlModel, ICryptoControlModel, IContentControlModel
    {
        public CryptoBase CryptoBase { get; set; }
        public AttorneyValidator AttorneyValidator { get; set; }

        public SelreRaOperationEnum Operation
        {
            get { return SmevSign ? SelreRaOperationEnum.SignXmlSmev : SelreRaOperationEnum.SignXml; }
        }

        public string References { get; set; }
        public bool SmevSign { get; set; }
        public bool SaveOnDisk { get; set; }
        public bool Overwrite { get; set; }
        public string TargetNode { get; set; }
        public string Prefix { get; set; }
        public bool DisabledAddCertInfo { get; set; }
        public string IdSignature { get; set; }
        public bool OnlyGost { get; set; }
        public string SystemId { get; set; }
        public bool EnabledIcon { get; set; }
        public string PowerOfAttorneyId { get; set; }
        public string PowerOfAttorneyDocType { get; set; }

        public List<DataGridItem> BeforeWindowParams()
        {
            var res = new List<DataGridItem>();

            if (!string.IsNullOrEmpty(SystemId))
                res.Add(new DataGridItem("Идентификатор вызывающей системы", SystemId));

            res.Add(new DataGridItem("Тип ЭП", SmevSign ? "XMLDsig detached" : "XMLDsig enveloped"));
            res.Add(new DataGridItem("Cохранить файл в файловой системе", SaveOnDisk ? "Да" : "Нет"));

            // The overwrite row is shown only when saving to disk, the only case where Overwrite
            // is used.
            if (SaveOnDisk)
                res.Add(new DataGridItem("Перезаписать оригинальный файл", Overwrite ? "Да" : "Нет"));
            if (!string.IsNullOrEmpty(References))
                res.Add(new DataGridItem("Ссылки на подписываемые элементы", References));
            if (!string.IsNullOrEmpty(TargetNode))
                res.Add(new DataGridItem("Путь до элемента для размещения блока подписи", TargetNode));
            if (!string.IsNullOrEmpty(Prefix))
                res.Add(new DataGridItem("Указание префикса тэгов пространства xmldsig", Prefix));
            if (!string.IsNullOrEmpty(IdSignature))
                res.Add(new DataGridItem("Идентификатор для блока подписи", IdSignature));

            res.Add(new DataGridItem("Отключить добавление дополнительной информации о сертификате",
                DisabledAddCertInfo ? "Да" : "Нет"));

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

            if (ContentSize != 0)
                res.Add(new DataGridItem("Размер контента в байтах", ContentSize.ToString()));

            return res;
        }

        public override string ContentExtension => ".xml";

        public bool Verified { get; private set; }
        private List<TreeSign> _signList;
        private VerifyXmlModel _verifyXmlModel;
        /// <summary>
        /// Building the list runs a full verification of the XML but does not set Verified.
        /// </summary>
        public List<TreeSign> SignList => _signList ?? (_signList = CreateSignList());

        public bool ShowFinalResult => false;
        public int FinalResult => 0;

        private List<TreeSign> CreateSignList()
        {
            ExecuteVerify();
            // Certificates are taken from the verify model's XmlCertificate2, not from a CMS
            // structure.
            return SelreRaFormUtils.GetTreeSignList(_verifyXmlModel.XmlCertificate2, OnlyGost, (JObject)null);
        }

        public string GetProtocol()
        {
            if (!Verified)
                Verify();
            return _verifyXmlModel.GenerateProtocol();
        }

        public void Verify()
        {
            if (Verified)
                return;

            ExecuteVerify();

            Verified = true;
            _signList = _verifyXmlModel.SignList;
        }

        private void ExecuteVerify()
        {
            // Skips verification once a result exists. This lets CreateSignList and Verify share a
            // single run.
            if (_verifyXmlModel?.VerifyJson != null)
                return;

            _verifyXmlModel = CreateVerifyXmlModel();
            _verifyXmlModel.ResultFormat = 3;
            _verifyXmlModel.SaveProtocol = false;
            _verifyXmlModel.OnlyGost = OnlyGost;
            _verifyXmlModel.EnabledIcon = EnabledIcon;
            _verifyXmlModel.SystemId = SystemId;
            _verifyXmlModel.Content = Content;
            _verifyXmlModel.ContentType = ContentType;
            _verifyXmlModel.ContentTitle = ContentTitle;
            _verifyXmlModel.ContentDescription = ContentDescription;
            _verifyXmlModel.PowerOfAttorneyId = PowerOfAttorneyId;
            _verifyXmlModel.PowerOfAttorneyDocType = PowerOfAttorneyDocType;
            _verifyXmlModel.AttorneyValidator = AttorneyValidator;

            _verifyXmlModel.SetContentData(ContentData);
            _verifyXmlModel.Verify();
        }

        protected virtual VerifyXmlModel CreateVerifyXmlModel()
        {
            return new VerifyXmlModel() { CryptoBase = CryptoBase };
        }

        public List<ReceiverModel> ReceiverList => null;

        public bool CanEditRecivers => false;

        public void AddReceiver(X509Certificate2 certificate)
        {
            throw new NotSupportedException();
        }

        public void DeleteReceiver(ReceiverModel receiverModel)
        {
            throw new NotSupportedException();
        }

        public SelreRaResult Execute()
        {
            try
            {
                byte[] signedBytes = InternalSignXml();

                // An empty result is treated the same as a failed signing.
                if (signedBytes == null || signedBytes.Length == 0)
                {
                    Log.Error("Результат подписания не был получен");
                    return new SelreRaResult(ResultType.Error, "Ошибка при выполнении операции: \"Создание ЭП в формате XMLDsig\"", "");
                }
                if (ContentType == 2 && SaveOnDisk)
                {
                    // Overwriting replaces the source file with the signed XML. It applies only to
                    // enveloped signing, since a detached SMEV signature does not include the
                    // whole document.
                    if (Overwrite && !SmevSign)
                    {
                        try
                        {
                            // Writes without any dialog or confirmation.
                            File.WriteAllBytes(ContentName, signedBytes);
                        }
                        catch (Exception ex)
                        {
                            var msg = "Ошибка при сохранении файла " + ContentName + ".";
                            Log.Error(msg, ex);
                            return new SelreRaResult(ResultType.Error, "Ошибка при выполнении операции: \"Создание ЭП в формате XMLDsig\"", msg);
                        }

                        return new SelreRaResult(ResultType.Success, "Создание ЭП в формате XMLDsig выполнено успешно", Convert.ToBase64String(Encoding.UTF8.GetBytes(ContentName)));
                    }

                    var filename = ContentName;
                    // A detached SMEV signature with no explicit references gets a ".signature"
                    // name, so the save dialog does not default to the original file.
                    if (SmevSign && string.IsNullOrWhiteSpace(References))
                        filename = GetFilenameForSignature();

                    // Returns false when the user cancels the save dialog, and that is reported as
                    // an error.
                    if (!ContentManager.SaveFileOnDisk(signedBytes, ref filename, "XML|*.xml|Все файлы|*.*", "Сохранение файла ЭП", false, false))
                    {
                        Log.ErrorFormat("Ошибка при выполнении операции: \"Создание ЭП в формате XMLDsig\": пользователь отказался от сохранения выходного файла {0}", filename);
                        return new SelreRaResult(ResultType.Error, "Ошибка при выполнении подписания XML", "Пользователь отказался от сохранения выходного файла");
                    }

                    return new SelreRaResult(ResultType.Success, "Создание ЭП в формате XMLDsig выполнено успешно", Convert.ToBase64String(Encoding.UTF8.GetBytes(filename)));
                }

                // The log message says verification, but this branch returns the signed XML bytes
                // as Base64.
                Log.Info("Проверка ЭП формата XMLDSig завершена");
                return new SelreRaResult(ResultType.Success, "Создание ЭП в формате XMLDsig выполнено успешно", Convert.ToBase64String(signedBytes));
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при создании ЭП в формате XMLDsig", ex);
                return new SelreRaResult(ResultType.Error, "Ошибка при создании ЭП в формате XMLDsig", ex.Message);
            }
        }

        protected virtual byte[] InternalSignXml()
        {
            var xmlWriter = new CryptoXml(CryptoBase.GetCertificate().RawData);
            var signedBytes = new byte[0];

            // Null references and target node become empty strings. IdSignature and Prefix are
            // passed as they are, even when null.
            if (!xmlWriter.SignXml(ContentData, References ?? "", SmevSign, TargetNode ?? "", IdSignature, Prefix, CryptoBase.NetSigner.SigningCert, DisabledAddCertInfo, ref signedBytes))
                return null;
            
            return signedBytes;
        }

        private string GetFilenameForSignature()
        {
            // A name that is empty or points to a missing file is returned unchanged.
            if (string.IsNullOrWhiteSpace(ContentName) || !File.Exists(ContentName))
                return ContentName;

            // Only the file name is kept and the directory is dropped. Example: "C:\\in\\doc.xml"
            // becomes "doc.signature.xml".
            return Path.GetFileNameWithoutExtension(ContentName) + ".signature" + Path.GetExtension(ContentName);
        }
    }
}
