using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using BrightIdeasSoftware;
using SelreRa.Annotations;
using SelreRa.Enums;
using SelreRa.Models;
using SelreRa.qualified;
using SelreRa.utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace SelreRa
{
    public static class SelreRaFormUtils
    {
        public const string AppName = "Crypto+ DE";

        private const string Result = "result";
        private const string Signatures = "signatures";
        private const string SignInfoStatus = "sign_info_status";

        private const int NotDefinedResult = -2;

        #region Константы для десериализации protocol для сборки отдельного протокола

        private const string ResultProperty = "result";
        private const string VerificationDateProperty = "verification_date";
        private const string ContentTypeProperty = "content_type";
        private const string ContentProperty = "content_name";
        private const string ContentSizeProperty = "content_size";
        private const string ContentCreationDateProperty = "content_creation_date";
        private const string ContentChangedDateProperty = "content_changed_date";
        private const string IdSystemProperty = "id_system";
        private const string AttachedProperty = "attached";
        private const string ExtensionProperty = "extension";
        private const string SaveOnDiskProperty = "save_on_disk";
        private const string SearchFileProperty = "search_file";
        private const string SignFormatProperty = "sign_format";
        private const string SignTypeProperty = "sign_type";
        private const string ReferencesProperty = "references";
        private const string IdSignatureProperty = "id_signature";
        private const string PrefixProperty = "prefix";
        private const string EncExtensionProperty = "enc_extension";
        private const string XmlDsigType = "XMLDsig";

        #endregion

        public static string GenerateTempProtocolPath(SelreRaUtils.ProtocolType protocolType, JToken json)
        {
            if (json == null)
            {
                Log.Error("Отсутствуют данные о проверке ЭП.");
                return null;
            }

            // GenerateProtocol returns Base64 text, which is decoded here as UTF-8.
            // GetTempFileName creates an empty file, and the protocol is written to a separate
            // path with ".html" appended.
            return Encoding.UTF8.GetString(Convert.FromBase64String(
                SelreRaUtils.GenerateProtocol(json, Path.GetTempFileName() + ".html", protocolType, false)));
        }

        public static void ViewOrOpenContent(string content, string encodedContent, int contentType, bool isOpen, string userExt, string[] signExts)
        {
            // GetTempFileName already creates an empty file, so when content is null the
            // File.Exists check below passes and that empty file is opened.
            var path = Path.GetTempFileName();
            var extension = userExt;

            if (content != null)
            {
                byte[] contentData;
                try
                {
                    contentData = Convert.FromBase64String(content);
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Ошибка при декодировании данных.", @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // For contentType 2 the decoded bytes hold a file path, not file data. If the file
                // is missing, those path bytes themselves are written to the temporary file.
                if (contentType == 2)
                {
                    var fileName = Encoding.UTF8.GetString(contentData);
                    Log.InfoFormat("Для просмотра в блокноте будет открыта копия файла {0}.", fileName);
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            contentData = File.ReadAllBytes(fileName);
                            extension = string.IsNullOrWhiteSpace(userExt) ? Path.GetExtension(fileName) : userExt;
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorFormat("Ошибка при чтении данных из файла {0}.", fileName);
                            Log.Error(ex);
                            return;
                        }
                    }
                    else
                    {
                        Log.ErrorFormat("Файл {0} не существует.", fileName);
                    }

                    // When no extension is known, it is taken from the source name. A signature
                    // extension such as ".sig" is stripped so the inner extension is used:
                    // "doc.pdf.sig" gives ".pdf".
                    if (string.IsNullOrEmpty(extension))
                    {
                        var sourceFileName = Encoding.UTF8.GetString(Convert.FromBase64String(encodedContent));
                        extension = Path.GetExtension(sourceFileName);

                        if (signExts != null && signExts.Any(signExt => signExt.Equals(extension, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            extension = Path.GetExtension(Path.GetFileNameWithoutExtension(sourceFileName));
                        }
                    }
                }

                try
                {
                    // The temp name plus the extension is a new path. The empty file created by
                    // GetTempFileName is left without the extension.
                    path += extension;
                    File.WriteAllBytes(path, contentData);
                }
                catch (Exception)
                {
                    MessageBox.Show(@"Ошибка при попытке просмотра файла");
                    return;
                }
            }

            if (File.Exists(path))
            {
                if (isOpen)
                {
                    Process.Start(path);
                }
                else
                {
                    Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT ? "notepad.exe" : "xdg-open", path);
                }
            }
            else
            {
                MessageBox.Show($@"Файл {path} не найден.");
            }
        }

        public static void SaveContent(string sourceContent, string encodedContent, int type, string extension,
            bool attached)
        {
            string filter;
            string append = null;
            // A sourceContent that is not valid Base64 throws out of this method, because the
            // decode happens before the try blocks.
            var contentData = Convert.FromBase64String(sourceContent);

            switch (type)
            {
                case 0:
                case 1:
                {
                    // The user's extension is used without its dot, because the filter adds "*."
                    // itself: ".pdf" gives "Файл (*.pdf)|*.pdf".
                    append = string.IsNullOrWhiteSpace(extension) ? string.Empty : extension;
                    if (string.IsNullOrWhiteSpace(append))
                    {
                        filter = @"Все файлы | *.*";
                    }
                    else
                    {
                        if (append.Contains("."))
                        {
                            append = append.Replace(".", string.Empty);
                        }

                        filter = $@"Файл (*.{append})|*.{append}|Все файлы | *.*";
                    }

                    #region Сохранение файла в "мои документы"

                    try
                    {
                        // Only the random name's stem is used, inside the user's Personal folder,
                        // as the suggested file name.
                        string fileName = Path.GetRandomFileName();
                        if (File.Exists(fileName))
                            File.Delete(fileName);

                        fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetFileNameWithoutExtension(fileName));
                        ContentManager.SaveFileOnDisk(filter, @"Сохранение файла", append, contentData, ref fileName, false, false, true);

                    }
                    catch (Exception e)
                    {
                        Log.Error("Ошибка при сохраненнии файла", e);
                    }



                    #endregion

                    break;
                }
                case 2:
                {
                    string fileNameOriginal = Encoding.UTF8.GetString(Convert.FromBase64String(encodedContent));
                    string fileNameTemp = fileNameOriginal;
                    string fileNameWithOutExtension = Path.GetFileNameWithoutExtension(fileNameOriginal);

                    // Strips extensions from the right until the remaining name has none, which
                    // leaves append holding the name with one extension: "a.pdf.sig" ends with
                    // "a.pdf", so the filter uses ".pdf".
                    while (!string.IsNullOrWhiteSpace(fileNameTemp))
                    {
                        append = fileNameTemp;
                        fileNameTemp = Path.GetFileNameWithoutExtension(fileNameTemp);

                        if (string.IsNullOrWhiteSpace(Path.GetExtension(fileNameTemp)))
                        {
                            break;
                        }
                    }

                    append = Path.GetExtension(append);
                    if (!string.IsNullOrWhiteSpace(append))
                    {
                        filter = $@"Файл (*{append})|*{append}";
                        filter += @"|" + @"Все файлы|*.*";
                    }
                    else
                    {
                        filter = @"Все файлы|*.*";
                    }

                    // GetDirectoryName returns null for a root or empty path, and then nothing is
                    // saved.
                    var fileName = Path.GetDirectoryName(fileNameOriginal);
                    if (fileName != null) fileName = Path.Combine(fileName, fileNameWithOutExtension);

                    if (fileName == null)
                    {
                        return;
                    }

                    // For type 2 the content holds a file path. If that file exists its bytes are
                    // saved, otherwise the path bytes themselves are saved.
                    if (!File.Exists(Encoding.UTF8.GetString(contentData)))
                    {
                        ContentManager.SaveFileOnDisk(filter, @"Сохранение файла", append, contentData, ref fileName, false, false, true);
                    }
                    else
                    {
                        var fileBytes = File.ReadAllBytes(Encoding.UTF8.GetString(contentData));
                        ContentManager.SaveFileOnDisk(filter, @"Сохранение файла", append, fileBytes, ref fileName, false, false, true);
                    }

                    break;
                }
            }
        }

        public static string GetResourceInfo(AttributeTable signedAttributes, ILog log = null)
        {
            var builder = new StringBuilder();

            foreach (var item in signedAttributes.ToAsn1EncodableVector())
            {
                var attr = Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance(item);

                // The comment OID string is computed on each pass and compared like the other
                // attribute OIDs below.
                var friendlyDescription = CryptoArmOids.SignatureComment.ToString();
                if (attr.AttrType.Id.Equals(MicrosoftOids.ResourceIdentificator.ToString()))
                {
                    try
                    {
                        // Each attribute value is re-parsed and its string form is wrapped as a
                        // BMP string. A failure is logged only when a logger is passed and never
                        // stops the other attributes.
                        var valueTmp = new DerBmpString(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(attr.AttrValues[0].GetEncoded()).ToString());
                        string value = valueTmp.GetString().Replace("[", "").Replace("]", "").Trim();
                        builder.AppendLine(value);
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log.Error(ex);
                        }
                    }
                }

                if (attr.AttrType.Id.Equals(friendlyDescription))
                {
                    try
                    {
                        var valueTmp = new DerBmpString(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(attr.AttrValues[0].GetEncoded()).ToString());
                        builder.AppendLine(valueTmp.GetString());
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log.Error(ex);
                        }
                    }
                }

                if (attr.AttrType.Id.Equals(CryptoArmOids.SignatureUsing.ToString()))
                {
                    try
                    {
                        var signUsingTemp = new DerBmpString(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(attr.AttrValues[0].GetEncoded()).ToString());
                        // Usage OIDs that map to SignUsage.NoUsage, or that have no friendly name,
                        // add nothing to the output.
                        SignUsage signUsage = SignUsageHelper.GetValueByOid(signUsingTemp.GetString());

                        if (signUsage != SignUsage.NoUsage)
                        {

                            var friendlyName = SignUsageHelper.GetFriendlyName(signUsage);
                            if (friendlyName != null) builder.AppendLine(friendlyName);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log.Error(ex);
                        }
                    }
                }
            }

            var result = builder.ToString();

            // Returns "-" when no known attribute produced text, the same placeholder that
            // ShowVerifyResultColumns treats as empty.
            return string.IsNullOrWhiteSpace(result) ? "-" : result;
        }


        /// <summary>
        /// Возвращает дерево подписей
        /// </summary>
        /// <param name="signedCms"></param>
        /// <param name="verifyOnlyGost"></param>
        /// <param name="verifyResult"></param>
        /// <returns></returns>
        public static List<TreeSign> GetTreeSignList(CmsSignedData signedCms, bool verifyOnlyGost, [CanBeNull] JObject verifyResult)
        {
            SignerInformationStore signers = signedCms.GetSignerInfos();
            int signNum = 1;
            var signList = new List<TreeSign>();
            var signers1 = signers.GetSigners().Cast<SignerInformation>().ToList();

            // The verification JSON holds only the signers that were checked (only GOST ones with
            // verifyOnlyGost), in order, so it is indexed by signNum - 1.
            var signaturesArray = (JArray)verifyResult?[Result]?[Signatures];

            for (var i = 0; i < signers1.Count; i++)
            {
                var signerInformation = signers1[i];
                // Skipped signers do not advance signNum, so the displayed numbers stay
                // consecutive (1, 2, 3…) among the signatures that are actually shown.
                if (verifyOnlyGost && !SelreRaUtils.IsGostSigner(signerInformation))
                    continue;

                try
                {
                    // A signer whose TreeSign cannot be built is logged and left out, yet signNum
                    // still advances, so the numbering then has a gap at that position.
                    var treeSign = new TreeSign(signerInformation, signedCms, signNum.ToString(), verifyOnlyGost, (JObject)signaturesArray?[signNum - 1], false);
                    signList.Add(treeSign);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                // With no verification result, signaturesArray is null and every node is built
                // with a null result object.
                signNum++;
            }

            return signList;
        }

        public static List<TreeSign> GetTreeSignList(X509Certificate2Collection certificates, bool verifyOnlyGost, JObject verifyResult)
        {
            var signNum = 1;
            var signList = new List<TreeSign>();

            if (certificates == null)
            {
                return signList;
            }

            // The result entry is looked up by the certificate's index in the collection, so the
            // collection order must match the order of the "signatures" array.
            var signaturesArray = (JArray)verifyResult?[Result]?[Signatures];

            for (var i = 0; i < certificates.Count; i++)
            {
                var certificate = certificates[i];
                if (verifyOnlyGost && !SelreRaUtils.IsGostCertificate(certificate))
                    continue;

                try
                {
                    var treeSign = new TreeSign(certificate, signNum.ToString(), (JObject)signaturesArray?[i]);
                    signList.Add(treeSign);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                signNum++;
            }

            return signList;
        }

        public static int GetTotalSignCount(List<TreeSign> signList)
        {
            // Only one level of countersignatures is counted: two signatures with 1 and 2
            // countersignatures give 2 + 3 = 5.
            return signList.Count + signList.Where(sign => sign.CoSigns != null).Sum(sign => sign.CoSigns.Count);
        }

        public static void SetResultSignVerify(TreeListView signTable, JObject verifyObject)
        {
            var signNum = 0;
            if (verifyObject == null)
            {
                Log.Info("Отсутствуют данные о результатах проверки ЭП");
                return;
            }

            if (signTable.GetItemCount() == 0)
            {
                Log.Info("В таблице отсутствуют данные о результатах проверки ЭП");
                return;
            }

            try
            {
                var allData = ObjectListView.EnumerableToArray(signTable.Objects, false);

                // Rows are matched to result entries purely by position. A missing "result" or
                // "signatures" key throws here, and the outer catch logs it and leaves the table
                // unchanged.
                foreach (JToken signInfo in verifyObject[Result][Signatures])
                {
                    // Entries without "qualified_status" still advance signNum, so table rows and
                    // result entries stay aligned by index.
                    if (signInfo != null && signInfo[SignInfoStatus]["qualified_status"] != null && signNum < allData.Count)
                    {
                        var treeSign = allData[signNum] as TreeSign;
                        if (treeSign == null)
                        {
                            Log.Error("Ошибка! При обращении к строке с данными о ЭП был получен пустой объект.");
                            Log.ErrorFormat("Индекс для обращения: {0}", signNum);
                            // The continue skips the signNum++ at the end of the loop, so every
                            // following entry is matched against this same row index.
                            continue;
                        }

                        try
                        {
                            Log.InfoFormat("Информация о ЭП в формате json. {0}", signInfo[SignInfoStatus]);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Во время установки статуса ЭП произошла ошибка", ex);

                        }

                        JToken countersignatures = null;
                        try
                        {
                            countersignatures = signInfo.SelectToken("counter_signatures");
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                        
                        // Counts countersignature entries against the node's CoSigns list. Once
                        // the index reaches the list size, the remaining entries are only logged,
                        // because signNumber stops growing.
                        var signNumber = 0;
                    

                        if (countersignatures != null && treeSign.CoSigns != null)
                        {
                            foreach (var counterSignature in countersignatures)
                            {
                                
                                if (treeSign.CoSigns.Count <= signNumber)
                                {
                                    Log.Error("Ошибка! При обращении к строке с данными о заверяющей ЭП индекс вышел за границу списка.");
                                    Log.ErrorFormat("Индекс для обращения: {0}", signNumber);
                                    Log.ErrorFormat("Количество элементов в списке: {0}", treeSign.CoSigns.Count);
                                    continue;
                                }

                                signNumber++;
                            }
                        }
                    }
                    // Stops if the table is emptied while the results are being walked, because
                    // the row array taken earlier would then no longer reflect the table.
                    if (signTable.GetItemCount() == 0) break;

                    signNum++;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                return;
            }
        }

        /// <summary>
        /// Генерирует параметры условий проверки по её результату
        /// </summary>
        /// <param name="verifyResult"></param>
        /// <returns></returns>

        public static List<DataGridItem> GetParamsAfterVerify(JObject verifyResult)
        {
            var parameters = new List<DataGridItem>();
            var sb = new StringBuilder();

            try
            {
                // A missing section makes the indexer return null and the foreach throw. The catch
                // then logs it and the row is still added, with an empty value.
                foreach (var keyUsage in verifyResult[Result]["verification_conditions"]["checked_extended_key_usages"])
                {
                    sb.AppendLine(keyUsage.ToString());
                }
            }
            catch (Exception)
            {
                Log.Info("Элемент checked_extended_key_usages не найден при проверке");
            }

            parameters.Add(new DataGridItem("Проверяемые назначения ключа", sb.ToString()));

            sb = new StringBuilder();
            try
            {
                foreach (var policy in verifyResult[Result]["verification_conditions"]["checked_policies"])
                {
                    sb.AppendLine(policy.ToString());
                }
            }
            catch (Exception)
            {
                Log.Info("Элемент checked_policies не найден при проверке");
            }

            parameters.Add(new DataGridItem("Проверяемые политики сертификата", sb.ToString()));

            try
            {
                // Each setting is read on its own, so a missing or non-integer value drops only
                // its own row.
                var intValue = (int)verifyResult[Result]["verification_conditions"]["verification_flag"];
                parameters.Add(new DataGridItem("Условия проверки сертификатов", SelreRaUtils.GetVerFlagValue(intValue)));
            }
            catch (Exception)
            {
                Log.Info("Элемент verification_flag не найден при проверке");
            }

            try
            {
                var intValue = (int)verifyResult[Result]["verification_conditions"]["revocation_flag"];
                parameters.Add(new DataGridItem("Условия проверки отзыва сертификатов", SelreRaUtils.GetRevFlagValue(intValue)));
            }
            catch (Exception)
            {
                Log.Info("Элемент revocation_flag не найден при проверке");
            }

            try
            {
                var intValue = (int)verifyResult[Result]["verification_conditions"]["revocation_mode"];
                parameters.Add(new DataGridItem("Режим проверки отзыва сертификатов", SelreRaUtils.GetRevModeValue(intValue)));
            }
            catch (Exception)
            {
                Log.Info("Элемент revocation_mode не найден при проверке");
            }

            try
            {
                var intValue = (int)verifyResult[Result]["verification_conditions"]["check_qualified_mode"];
                parameters.Add(new DataGridItem("Режим проверки квалифицированной ЭП", QualifiedChecker.GetCheckQualVerifyValue(intValue)));
            }
            catch (Exception)
            {
                Log.Info("Элемент check_qualified_mode не найден при проверке");
            }

            try
            {
                sb = new StringBuilder();
                var version = (int)verifyResult[Result]["verification_conditions"]["tsl_version"];
                var tslDate = (string)verifyResult[Result]["verification_conditions"]["tsl_date"];
                sb.AppendFormat("# {0} от {1}", version, tslDate);
                parameters.Add(new DataGridItem("Версия перечня аккредитованных УЦ", sb.ToString()));
            }
            catch (Exception)
            {
                Log.Info("Элемент tsl_version/tsl_date не найден при проверке");
            }

            return parameters;
        }

        /// <summary>
        /// Отобразить колонки в дереве результатов проверки ЭП, в зависимости от того находятся ли результаты проверки в дереве
        /// </summary>
        /// <param name="signTable"></param>
        public static void ShowVerifyResultColumns(TreeListView signTable)
        {
            // One filled row, or one filled countersignature row, is enough to show a column. The
            // scan stops as soon as both columns are known to be needed.
            var signInfos = ObjectListView.EnumerableToArray(signTable.Objects, false);
            bool cadesResFilled = false;
            bool certResFilled = false;

            foreach (TreeSign signInfo in signInfos)
            {
                // Заполнена ли колонка Результат проверки ЭП (внутр проверка)
                if (!cadesResFilled && signInfo.Res != "-")
                {
                    cadesResFilled = true;
                }

                // Заполнена ли колонка Результат обращения к КриптоПРО (CAdESCOM.dll, contentUtil.dll)
                if (!certResFilled && signInfo.CadesResult != NotDefinedResult)
                {
                    certResFilled = true;
                }

                // Если обе колонки уже заполнены не смотрим другие записи
                if (cadesResFilled && certResFilled)
                {
                    break;
                }

                if (signInfo.CoSigns != null)
                {
                    // Заполняем колонку Результат проверки ЭП (внутр проверка) если еще не заполнена
                    if (!cadesResFilled)
                    {
                        var findResult = signInfo.CoSigns.Find(treeSign => treeSign.Res != "-");
                        if (findResult != null)
                        {
                            cadesResFilled = true;
                        }
                    }

                    // Заполняем колонку Результат обращения к КриптоПРО (CAdESCOM.dll, contentUtil.dll) если еще не заполнена
                    if (!certResFilled)
                    {
                        var cadesResult = signInfo.CoSigns.Find(treeSign => treeSign.CadesResult != NotDefinedResult);
                        if (cadesResult != null)
                        {
                            certResFilled = true;
                        }
                    }
                }

                // Если обе колонки уже заполнены не смотрим другие записи
                if (cadesResFilled && certResFilled)
                {
                    break;
                }

            }

            foreach (OLVColumn column in signTable.AllColumns)
            {
                switch (column.AspectName)
                {
                    // These result columns are always shown. Only the two columns with optional
                    // data depend on the scan above.
                    case "MathResult":
                    case "QualResult":
                    case "CertResult":
                        column.IsVisible = true;
                        break;

                    case "CadesResult":
                        column.IsVisible = certResFilled;
                        break;

                    case "Res":
                        column.IsVisible = cadesResFilled;
                        break;
                }
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
    }
}
