using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using CrPluginAPI;
using SelreRa.Enums;
using SelreRa.forms;
using SelreRa.Properties;
using SelreRa.qualified;
using SelreRa.Securty;
using static SelreRa.Securty.CAPI;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;

namespace SelreRa.utils
{
    public static class SelreRaUtils
    {
        public static readonly int BufferSize = 0x8000;

        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// Список криптографических провайдеров
        /// </summary>
        private static List<CryptoServiceProvider> _providerList = ScrtUtils.ReadAllProviders();

        #region Utils

        public static byte[] ToByteArray(Stream stream)
        {
            var buffer = new byte[BufferSize];
            using (var output = new MemoryStream())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                }
                return output.ToArray();
            }
        }

        public static string ByteArrayToString(this byte[] arr)
        {
            if (arr == null)
            {
                return "null";
            }
            return arr.Length == 0 ? "empty" : BitConverter.ToString(arr).Replace("-", " ");
        }
        public static object NullString(object obj)
        {
            return obj ?? ("null");
        }

        public static X509RevocationMode RevModeFromInt(int s)
        {
            switch (s)
            {
                case 0:
                    return X509RevocationMode.NoCheck;
                case 1:
                    return X509RevocationMode.Offline;
                case 2:
                    return X509RevocationMode.Online;
                default:
                    return X509RevocationMode.Offline;
            }
        }

        public static X509RevocationMode RevModeFromString(string s)
        {
            int revModeInt;
            if (!int.TryParse(s, out revModeInt))
            {
                return X509RevocationMode.Offline;
            }
            return RevModeFromInt(revModeInt);
        }

        public static int RevModeToInt(X509RevocationMode revMode)
        {
            switch (revMode)
            {
                case X509RevocationMode.NoCheck:
                    return 0;
                case X509RevocationMode.Offline:
                    return 1;
                case X509RevocationMode.Online:
                    return 2;
                default:
                    return 1;
            }
        }

        public static string RevModeToString(X509RevocationMode revMode)
        {
            return RevModeToInt(revMode).ToString();
        }

        public static X509RevocationFlag RevFlagFromInt(int s)
        {
            switch (s)
            {
                case 0:
                    return X509RevocationFlag.EntireChain;
                case 1:
                    return X509RevocationFlag.ExcludeRoot;
                case 2:
                    return X509RevocationFlag.EndCertificateOnly;
                default:
                    return X509RevocationFlag.EntireChain;
            }
        }

        public static X509RevocationFlag RevFlagFromString(string s)
        {
            int revModeInt;
            if (int.TryParse(s, out revModeInt))
            {
                return RevFlagFromInt(revModeInt);
            }
            return X509RevocationFlag.EntireChain;
        }

        public static int RevFlagToInt(X509RevocationFlag revFlag)
        {
            switch (revFlag)
            {
                case X509RevocationFlag.EntireChain:
                    return 0;
                case X509RevocationFlag.ExcludeRoot:
                    return 1;
                case X509RevocationFlag.EndCertificateOnly:
                    return 2;
                default:
                    return 1;
            }
        }

        public static string RevFlagToString(X509RevocationFlag revFlag)
        {
            return RevFlagToInt(revFlag).ToString();
        }

        public static List<byte> AddArrayToList(this List<byte> src, byte[] addition)
        {
            src.AddRange(addition);
            return src;
        }

        public static CmsSignedData CreateSignedCms(byte[] content, byte[] signature, bool attached)
        {
            Log.Info("Выполняется создание контейнера ЭП");
            // Null and zero-length arrays are treated the same: both count as absent.
            bool containsContent = content != null && content.Length > 0;
            bool containsSignature = signature != null && signature.Length > 0;

            // Кейс, когда передали только ЭП
            if (!containsContent && containsSignature)
            {
                Log.Info("Передана только ЭП");
                Log.Info("Тип ЭП: присоединенная");
                return new CmsSignedData(signature);
            }

            // Кейс, когда передали и ЭП и контент
            if (containsContent && containsSignature)
            {
                Log.Info("Получен контент и подпись выполняется определение тип ЭП");
                var sig = new CmsSignedData(signature);

                // A non-null SignedContent means the signature already carries its content, so the
                // passed content must match it byte for byte instead of being attached.
                if (sig.SignedContent != null) // Кейс, когда получили присоединенную ЭП
                {
                    Log.Info("Тип ЭП: присоединенная");
                    if (!content.SequenceEqual(ToByteArray(sig.SignedContent)))
                    {
                        throw new CryptoException("Переданный контент отличается от контента, содержащегося в сопоставленной присоединенной ЭП");
                    }
                    return sig;
                }

                // Кейс, когда получили отсоединенную ЭП, формируем ее вручную

                Log.Info("Тип ЭП: отделенная");
                // For a detached signature the container is rebuilt with the external content so
                // that later verification has data to hash.
                var constructSig = new CmsSignedData(new CmsProcessableByteArray(content), signature);
                return constructSig;
            }

            // This point is reached only without a signature, so missing content here means both
            // inputs were empty.
            if (!containsContent)
            {
                throw new Exception("Нет данных ни о контенте, ни о ЭП");
            }

            // Кейс, когда передали только неподписанные данные

            Log.Info("Получен только контент");
            Log.Info("Тип ЭП: " + (attached ? "присоединенная" : "отделенная"));
            // A generator with no signers is used, so the container holds no signatures; attached
            // decides whether it embeds the content.
            var res = new CmsSignedDataGenerator().Generate(new CmsProcessableByteArray(content), attached);
            return res;
        }

        /// <summary>
        /// Создание своего контейнера подписи для того чтобы корректно работала проверка ЭП dotnet framework
        /// </summary>
        /// <exception cref="CryptoException"></exception>
        /// <exception cref="Exception"></exception>
        public static SignedCms CreateDotnetSignedCms(byte[] content, byte[] signature, bool attached)
        {
            Log.Info("Выполняется создание контейнера ЭП");
            var containsContent = content != null && content.Length > 0;
            var containsSignature = signature != null && signature.Length > 0;

            switch (containsContent)
            {
                // Кейс, когда передали ЭП и контент
                case true when containsSignature:
                    {
                        var outSignedCms = new SignedCms();
                        outSignedCms.Decode(signature);
                        // Определеим тип ЭП отсоединенная или присоединенная                        
                        // Для определения типа подписи, пытаемся пересоздать контейнер с ассоциированным контентом 
                        if (outSignedCms.ContentInfo.Content.Length == 0) // Если контента в контейнере не оказалось -> ЭП отсоединенная - (заполняем).
                        {
                            outSignedCms = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(content), true);
                            outSignedCms.Decode(signature);
                        }
                        else if (!content.SequenceEqual(outSignedCms.ContentInfo.Content))
                        {
                            // Если в контейнере был контент, то сравниваем с полученным (проверка присоединенэной ЭП)
                            throw new CryptoException("Переданный контент отличается от контента, содержащегося в сопоставленной присоединенной ЭП");
                        }

                        return outSignedCms;
                    }

                // Кейс, когда передали только контент
                case true:
                    {
                        // The second constructor argument is the detached flag, so it is the
                        // inverse of attached.
                        var outSigned = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(content), !attached);
                        return outSigned;
                    }

                default:
                    //Кейс, когда передали только ЭП
                    if (containsSignature)
                    {
                        var outSigned = new SignedCms();
                        outSigned.Decode(signature);
                        return outSigned;
                    }

                    throw new Exception("Нет данных ни о контенте, ни о ЭП");
            }
        }

        public static byte[] ToByteArray(this CmsProcessable cmsProcessable)
        {
            if (cmsProcessable == null)
            {
                return Array.Empty<byte>();
            }

            using (var ms = new MemoryStream())
            {
                cmsProcessable.Write(ms);
                return ms.ToArray();
            }
        }

        public static string GenerateProtocol(int contentType, string contentName, JObject verifyJson, bool saveProtocol)
        {
            string protocolPath = null;
            // создаем протокол только для файлов проверки
            if (contentType == (int)ContentType.File)
            {
                string tmpFilePath;
                try
                {
                    CryptoLogger.Log.InfoFormat("Путь к файлу с контентом, для которого формируется протокол: {0}.", contentName);
                    // The protocol file is named after the content file name with .html added and
                    // is placed in the user temp folder; only the file name part of contentName is
                    // kept.
                    tmpFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(contentName) + ".html");
                }
                catch (Exception ex)
                {
                    CryptoLogger.Log.Error("Ошибка при формировании пути файла протокола.", ex);
                    return null;
                }

                // The inner GenerateProtocol returns base64 of the saved path (or of the HTML
                // itself when no path is given), so the result is decoded back to a path string
                // here.
                var protocolBase64 = GenerateProtocol(verifyJson["result"], tmpFilePath, SelreRaUtils.ProtocolType.Full, saveProtocol);
                try
                {
                    // A failed decode is only logged, so the method then returns null for the
                    // path.
                    protocolPath = Encoding.UTF8.GetString(Convert.FromBase64String(protocolBase64));
                }
                catch (Exception ex)
                {
                    CryptoLogger.Log.Error("Ошибка при получении пути к файлу протокола", ex);
                }
            }
            else
            {
                protocolPath = SelreRaFormUtils.GenerateTempProtocolPath(SelreRaUtils.ProtocolType.Full,
                    verifyJson["result"]);
            }
            return protocolPath;
        }

        /// <summary>
        /// Генерирует файл протокола.
        /// </summary>
        /// <param name="jsonVerify">Текст JSON, который содержит данные о результатах проверки ЭП</param>
        /// <param name="savePath">Путь к папке для сохражения файла, если значение = NULL вернет файл в формате b64</param>
        /// <param name="protocolType">Тип протокола</param>
        /// <param name="showSaveDialog">Диалог сохранения</param>
        /// <returns>Json или путь к файлу в формате b64</returns>
        internal static string GenerateProtocol(JToken jsonVerify, string savePath, SelreRaUtils.ProtocolType protocolType, bool showSaveDialog)
        {
            Log.InfoFormat("Генерация протокола. Тип протокола: {0}", protocolType);
            if (jsonVerify == null)
            {
                Log.Info("Отсутствуют данные для формирования протокола");
                return null;
            }
            Log.InfoFormat("Получен JSON для преобразования в протокол: {0}", jsonVerify);
            // CodeBase is a file URI, so it is unescaped to a local path to find the folder of the
            // XSL templates that sit beside the assembly.
            UriBuilder ub = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string directory = Path.GetDirectoryName(Uri.UnescapeDataString(ub.Path));
            string xslpath;
            // Any protocol type without its own template falls back to the full verification
            // template.
            switch (protocolType)
            {
                case SelreRaUtils.ProtocolType.Full:
                    xslpath = Path.Combine(directory, "verifyTable.xsl"); break;
                case SelreRaUtils.ProtocolType.Signature:
                    xslpath = Path.Combine(directory, "signatureTable.xsl"); break;
                case SelreRaUtils.ProtocolType.Multiply:
                    xslpath = Path.Combine(directory, "multiplyVerify.xsl"); break;
                default:
                    xslpath = Path.Combine(directory, "verifyTable.xsl"); break;
            }

            using (MemoryStream protocolbuffer = new MemoryStream())
            {
                try
                {
                    dynamic json = new JObject();
                    json.result = new JObject();

                    
                    switch (protocolType)
                    {
                        case SelreRaUtils.ProtocolType.Full:
                        case SelreRaUtils.ProtocolType.Multiply:
                            // Full and Multiply pass the verification JSON as the whole result and
                            // stamp the time on it; Signature nests it under result.signatures
                            // with no time stamp.
                            json.result = jsonVerify;

                            try
                            {
                                json.result.time = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt zz");
                            }
                            catch(Exception err)
                            {
                                Log.Error(err);
                            }
                            
                            break;
                        case SelreRaUtils.ProtocolType.Signature:
                            json.result.signatures = jsonVerify;
                            break;
                        default:
                            json.result = jsonVerify;

                            try
                            {
                                json.result.time = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt zz");
                            }
                            catch (Exception err)
                            {
                                Log.Error(err);
                            }
                            break;
                    }

                    // The JSON is turned into XML with "result" as the single root element, which
                    // the XSL templates transform; JSON without a single root would make this call
                    // throw.
                    XmlDocument jsonDoc = (XmlDocument)JsonConvert.DeserializeXmlNode(json.ToString());

                    //файл для трасформации -результата проверки-
                    var xslt = new XslCompiledTransform();
                    xslt.Load(xslpath);
                    var webReader = new XmlTextReader(new StringReader(jsonDoc.OuterXml));
                    xslt.Transform(webReader, null, protocolbuffer);
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при формировании протокола", e);
                    Log.Error("Ответ не будет сформирован в html-файл!");
                    // The error is rethrown after logging, so callers get the exception instead of
                    // an empty protocol.
                    throw;
                }

               
                // With no save path the HTML itself is returned in base64; with a path, base64 of
                // the final path is returned instead, so callers must know which form they asked
                // for.
                if (string.IsNullOrWhiteSpace(savePath))
                {
                    return Convert.ToBase64String(protocolbuffer.ToArray());
                }

                // Without a dialog the file is always written to the temp folder under the file
                // name of savePath, whatever folder savePath named. A write failure is only
                // logged, and the original savePath is still returned.
                if (!showSaveDialog)
                {
                    try
                    {
                        string fileName = Path.GetFileName(savePath);
                        string newTempPath =Path.Combine(Path.GetTempPath(), fileName);
                        File.WriteAllBytes(newTempPath, protocolbuffer.ToArray());
                        savePath = newTempPath;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Ошибка при сохранении протокола (без окна сохранения)", ex);
                    }

                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(savePath));
                }

                switch (protocolType)
                {
                    case SelreRaUtils.ProtocolType.Full:
                    case SelreRaUtils.ProtocolType.Multiply:

                        // savePath is passed by reference, so the path chosen in the dialog
                        // replaces it and is what gets returned.
                        bool saveOk = ContentManager.SaveFileOnDisk(protocolbuffer.ToArray(),
                            ref savePath,
                            "HTML-страницы | *.html",
                            "Сохранение файла с протоколом",
                            false,
                            false);

                        if (!saveOk)
                        {
                            Log.ErrorFormat("Ошибка при проверке ЭП : пользователь отказался от формирования выходного файла с протоколом : {0}", savePath);
                            // Declining to save still returns a path in base64, the same as a
                            // successful save.
                            return Convert.ToBase64String(Encoding.UTF8.GetBytes(savePath));
                        }

                        break;

                    case SelreRaUtils.ProtocolType.Signature:
                        // Сразу сохраняем, т.к. этот метод формирует множество протоколов (по одному на ЭП)
                        try
                        {
                            // A Signature protocol is written straight to savePath with no dialog,
                            // since one call is made for each signature; a write error is only
                            // logged.
                            File.WriteAllBytes(savePath, protocolbuffer.ToArray());
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Ошибка при сохранении протокола для ЭП", ex);
                        }
                        break;
                }
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(savePath));
        }

        public static object CheckCertExtendedKeyUsage(X509Certificate2 cert, string extendedKeyUsages, dynamic jVerResult)
        {
            Log.InfoFormat("Выполняется проверка проверка разрешённых использований ключа у сертификата с серийным номером {0}", cert.SerialNumber);
            // An empty setting means no restriction: the result is returned unchanged.
            if (string.IsNullOrWhiteSpace(extendedKeyUsages)) return jVerResult;

            var enhancedKeyUsages = cert.Extensions
                .Cast<System.Security.Cryptography.X509Certificates.X509Extension>().Where(ext =>
                ext.Oid.Value.Equals(X509Extensions.ExtendedKeyUsage.Id));
            bool eExtFind = false;
            // Each extended key usage extension is checked on its own. A certificate with no such
            // extension passes, because the error is added only inside the loop.
            foreach (System.Security.Cryptography.X509Certificates.X509Extension ext in enhancedKeyUsages)
            {
                Log.Info("Обработка расширения Улучшенный ключ");
                ExtendedKeyUsage eku = ExtendedKeyUsage.GetInstance(Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData)));
                List<String> usages = new List<String>();
                usages.AddRange(eku.GetAllUsages().Cast<object>().Select(item => DerObjectIdentifier.GetInstance(item).Id));
                Log.InfoFormat("Всего значений расширения найдено {0}", usages.Count);

                // The configured value is a list of OIDs separated by ';'; one match is enough.
                // Entries are not trimmed, so a space around a separator makes that entry never
                // match.
                List<String> cfgUsages = extendedKeyUsages.Split(';').ToList();

                eExtFind = false;
                foreach (var s in cfgUsages)
                {
                    Log.InfoFormat("Проверяется значение {0}", s);
                    if (usages.Contains(s))
                    {
                        Log.Info("Значение обнаружено");
                        eExtFind = true;
                        break;
                    }
                }
                if (!eExtFind)
                {
                    Log.Info("Значение не обнаружено, сертификат не соответствует заданным условиям");
                    jVerResult.result = -1;
                    // jVerResult is expected to be dynamic JSON with a "result" field and an
                    // "errors" array; -1 marks failure.
                    jVerResult.errors.Add(SelreRaChecker.GetJsonError("Ни одно из расширений ключа не найдено в сертификате"));   
                }
            }
            return jVerResult;
        }

        public static object CheckCertPolicy(X509Certificate2 cert, string policies, dynamic jVerResult)
        {
            Log.InfoFormat("Выполняется проверка политик у сертификата с серийным номером {0}", cert.SerialNumber);
            // Unlike the key usage check, a certificate with no policies extension fails here,
            // because the error is added after the loop.
            if (string.IsNullOrWhiteSpace(policies)) return jVerResult;
            List<String> cfgPolicies = policies.Split(';').ToList();
            bool eExtFind = false;
            foreach (System.Security.Cryptography.X509Certificates.X509Extension ext in cert.Extensions.Cast<System.Security.Cryptography.X509Certificates.X509Extension>().Where(ext => ext.Oid.Value.Equals(X509Extensions.CertificatePolicies.Id)))
            {
                Log.Info("Получение списка политик сертификата");
                var asn1Object = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData));
                List<String> userPolicies = new List<String>();
                foreach (PolicyInformation pInfo in asn1Object.Cast<Asn1Encodable>()
                    .Select(PolicyInformation.GetInstance)
                    .Where(pol => (pol != null && pol.PolicyIdentifier != null)))
                {
                    userPolicies.Add(pInfo.PolicyIdentifier.Id);
                    if (pInfo.PolicyQualifiers != null)
                    {
                        foreach (var item in pInfo.PolicyQualifiers)
                        {
                            // Qualifier sequences are turned into text and added beside the policy
                            // OIDs, so a configured entry can match either a bare OID or this text
                            // form. The text comes from the BouncyCastle ToString output, with
                            // brackets and commas replaced.
                            if (!(item is DerSequence)) continue;
                            string strUserValue = item.ToString().Replace('[', ' ').Replace(',', '(').Replace(']', ')');
                            if (strUserValue.Contains("))"))
                            {
                                strUserValue = strUserValue.Replace("))", ")");
                            }
                            userPolicies.Add(strUserValue);
                        }
                    }
                }

                Log.InfoFormat("Всего политик найдено: {0}", userPolicies.Count);
                // One match among the configured ';' separated entries is enough. The flag is
                // never reset between extensions, so a match in any policies extension passes the
                // certificate.
                foreach (var s in cfgPolicies)
                {
                    Log.InfoFormat("Проверяется значение {0}", s);
                    if (!userPolicies.Contains(s)) continue;
                    eExtFind = true;
                    Log.Info("Значение обнаружено");
                    break;
                }
            }
            if (!eExtFind)
            {
                Log.Info("Значение не обнаружено, сертификат не соответствует заданным условиям");
                 jVerResult.result = -1;
                jVerResult.errors.Add(SelreRaChecker.GetJsonError("У сертификата отсутствуют политики"));                
            }
            return jVerResult;
        }

        #endregion Utils

        #region получение файлов

        /// <summary>
        /// Создание массива частей длинны n
        /// </summary>
        /// <param name="str">входная строка</param>
        /// <param name="blockLength">длина одной части строки</param>
        public static List<string> Divider(string str, int blockLength)
        {
            // The capacity is an estimate only; str.Length / blockLength plus one covers the last
            // partial block. A blockLength of zero throws DivideByZeroException here, and a null
            // str throws.
            List<string> strList = new List<string>(str.Length / blockLength + 1);

            for (int i = 0; i < str.Length; i += blockLength)
            {
                // Every block but the last has exactly blockLength characters; the last is padded
                // with spaces up to blockLength. For example "abcde" with length 2 gives "ab", "cd",
                // "e ". An empty string gives an empty list.
                if ((str.Length - i) > blockLength)
                    strList.Add(str.Substring(i, blockLength));
                else
                    strList.Add(str.Substring(i, str.Length - i) + (new string(' ', blockLength - (str.Length - i))));
            }

            return strList;
        }

        public static string GetVerFlagValue(int codeValue)
        {
            // AllFlags and NoFlag are matched first because they are whole-value cases that the
            // per-bit tests below would otherwise list bit by bit or leave empty.
            if (codeValue == (int)X509VerificationFlags.AllFlags)
                return "AllFlags";
            if (codeValue == (int)X509VerificationFlags.NoFlag)
                return "NoFlag";

            StringBuilder rFlags = new StringBuilder();
            // Dividing by a single-bit flag value and taking the remainder modulo 2 tests that
            // bit; for example code 5 divided by 4 gives 1, which is odd, so the flag with value 4
            // is reported. Each test assumes its flag is exactly one bit.
            if ((codeValue / (int)X509VerificationFlags.IgnoreNotTimeValid) % 2 == 1)
                rFlags.AppendLine("IgnoreNotTimeValid");
            if ((codeValue / (int)X509VerificationFlags.IgnoreCtlNotTimeValid) % 2 == 1)
                rFlags.AppendLine("IgnoreCtlNotTimeValid");
            if ((codeValue / (int)X509VerificationFlags.IgnoreNotTimeNested) % 2 == 1)
                rFlags.AppendLine("IgnoreNotTimeNested");
            if ((codeValue / (int)X509VerificationFlags.IgnoreInvalidBasicConstraints) % 2 == 1)
                rFlags.AppendLine("IgnoreInvalidBasicConstraints");
            if ((codeValue / (int)X509VerificationFlags.AllowUnknownCertificateAuthority) % 2 == 1)
                rFlags.AppendLine("AllowUnknownCertificateAuthority");
            if ((codeValue / (int)X509VerificationFlags.IgnoreWrongUsage) % 2 == 1)
                rFlags.AppendLine("IgnoreWrongUsage");
            if ((codeValue / (int)X509VerificationFlags.IgnoreInvalidName) % 2 == 1)
                rFlags.AppendLine("IgnoreInvalidName");
            if ((codeValue / (int)X509VerificationFlags.IgnoreInvalidPolicy) % 2 == 1)
                rFlags.AppendLine("IgnoreInvalidPolicy");
            if ((codeValue / (int)X509VerificationFlags.IgnoreEndRevocationUnknown) % 2 == 1)
                rFlags.AppendLine("IgnoreEndRevocationUnknown");
            if ((codeValue / (int)X509VerificationFlags.IgnoreCtlSignerRevocationUnknown) % 2 == 1)
                rFlags.AppendLine("IgnoreCtlSignerRevocationUnknown");
            if ((codeValue / (int)X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown) % 2 == 1)
                rFlags.AppendLine("IgnoreCertificateAuthorityRevocationUnknown");
            if ((codeValue / (int)X509VerificationFlags.IgnoreRootRevocationUnknown) % 2 == 1)
                rFlags.AppendLine("IgnoreRootRevocationUnknown");

            // Each flag name is followed by a line break, so the result is a multi-line string
            // ending in a newline.
            return rFlags.ToString();
        }

        public static string GetRevFlagValue(int codeValue)
        {
            switch (codeValue)
            {
                case 0:
                    return "Вся цепочка";
                case 1:
                    return "Вся цепочка, за исключением корневого";
                case 2:
                    return "Только конечный сертификат";
                default:
                    return codeValue.ToString();
            }
        }

        public static string GetRevModeValue(int codeValue)
        {
            switch (codeValue)
            {
                case 0:
                    return "Не проверять";
                case 1:
                    return "С использованием кэшированных списков отзыва";
                case 2:
                    return "С использованием списков отзыва из интернета";
                default:
                    return codeValue.ToString();
            }
        }

        public static Boolean IsBase64(String base64String)
        {
            // Windows line breaks are removed before validation so wrapped base64 passes; any
            // remaining bare CR or LF, space or tab makes the string invalid. A null argument
            // throws here rather than returning false.
            base64String = base64String.Replace("\r\n", string.Empty);
            if (string.IsNullOrEmpty(base64String)
               || base64String.Length % 4 != 0
               || base64String.Contains(" ")
               || base64String.Contains("\t")
               || base64String.Contains("\r")
               || base64String.Contains("\n")
               )
                return false;
            try
            {
                Convert.FromBase64String(base64String);
                return true;
            }
            catch (Exception)
            {
                CryptoLogger.Log.InfoFormat("Строка {0}  не является закодированной в b64", base64String);
            }
            return false;
        }

        public static string FixBase64StringLengthIfNeeded(string base64)
        {
            // Padding is added until the length is a multiple of 4; length 10 gives remainder 2,
            // so two '=' are appended. Any characters already in the string are not validated.
            var n = (base64.Length % 4);
            if (n == 0) return base64;
            var retVal = string.Empty;
            for (int i = 4; i > n; i--)
            {
                retVal += "=";
            }
            return base64 + retVal;
        }

        #endregion

        /// <summary>
        /// Mono throws while building the chain of a GOST certificate whose issuer it can't find: such a certificate is dropped
        /// </summary>
        private static bool BuildsChain(X509Certificate2 cert)
        {
            try { return new X509Chain().Build(cert); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Возвращает фильтр для использования в диалоге выбора файла
        /// </summary>
        /// <param name="ext">желаемое расширение</param>
        /// <returns>фильтр для диалога</returns>
        internal static String BuildFilterStr(String ext)
        {
            // The convention for filter strings is 
            // Description|Extension|Description|Extension...
            if (string.IsNullOrWhiteSpace(ext))
                return "Все файлы|*.*";
            if (!ext.Contains("."))
                ext = "." + ext;
            return string.Format("Файлы {0}|*{0}", ext) + "|Все файлы|*.*";
        }
        public static bool UpdateCert(this X509Certificate2 cert)
        {
            if (CryptoApiHelper.ActionDelegate == null) return false;
            var param = new Dictionary<string, object>(){{"cert", cert}, {"forceUpdateChain", true}};
            var apiRes = CryptoApiHelper.ActionDelegate.OnCallPluginMethod("syncplugin", CrPlugin.OpenMethod.ExportCert, param);
            if(apiRes is bool)
                return (bool) apiRes;
            return false;
        }

        public static X509Certificate2Collection FindCertificate(string defaultCertificate, string serialNumbers,
            string serialNumbersCa, CheckConfig checkConfig, bool isForceInit, bool verifyOnlyGost)
        {
            Log.Info("Выполняется выбор сертификата");
            X509Store store = null;
            X509Certificate2Collection existCertificates;

            var selreRaChecker = new SelreRaChecker(checkConfig);
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                existCertificates = SelreRaUtils.GetExistCertificates(store);

                //Если это форсированная инициализация, то никакой предварительной фильтрации не выполняется
                //В противном случае прим наличии разрешенных использований ввыполняется предварительная фильтрация

                if (!isForceInit && (!string.IsNullOrWhiteSpace(checkConfig.ExtendedKeyUsages) |
                    !string.IsNullOrWhiteSpace(serialNumbers) |
                    !string.IsNullOrWhiteSpace(serialNumbersCa) |
                    !string.IsNullOrWhiteSpace(checkConfig.Policies)))
                {
                    try
                    {
                        existCertificates =
                            SelreRaSigner.PreFilteringCertificates(checkConfig.ExtendedKeyUsages, serialNumbers,
                                serialNumbersCa, existCertificates, checkConfig.Policies);
                    }
                    catch (Exception exc)
                    {
                        SelreRaUtils.Log.Error("Ошибка при обработке параметров поиска сертификата.", exc);
                        // A prefilter failure returns null instead of throwing, so callers must
                        // handle a null collection.
                        return null;
                    }
                }

                // The GOST filter keeps only certificates whose key algorithm OID is in
                // QualifiedChecker.AlgorithmIdentifiers.
                if (!isForceInit && verifyOnlyGost && existCertificates != null)
                {
                    existCertificates = new X509Certificate2Collection(existCertificates.Cast<X509Certificate2>().Where(IsGostCertificate).ToArray());                    
                }

                //Если указан сертификат по умолчанию, то ищем его, если он действительный -> возвращаем 
                //в противном случае пытаеммся обратиться к хранилищу

                if (!string.IsNullOrWhiteSpace(defaultCertificate))
                {
                    Log.InfoFormat("Используется сертификат по умолчанию. Серийный номер, который требуется найти: {0}", defaultCertificate);

                    // The search runs only among the time-valid certificates read earlier, with
                    // validOnly true. The serial number is lowercased before the search.
                    X509Certificate2Collection result = existCertificates.Find(X509FindType.FindBySerialNumber, defaultCertificate.ToLower(), true);

                    // Если не удалось найти действующий сертификат с указанным серийным - ищем там же, но с любой валидностью.
                    // На случай, если он действительный, но у него не обновлены данные об отзыве - пытаемся обновить.
                    if (result.Count == 0)
                    {
                        Log.Error("Действительный сертификат по умолчанию не был найден. Проверка наличия сертификата в хранилище.");
                        // The second search uses the whole store with any validity, so an expired
                        // or otherwise invalid certificate is found here and sent for a chain
                        // update. The found certificate is still used below whether or not the
                        // update succeeds.
                        result = store.Certificates.Find(X509FindType.FindBySerialNumber, defaultCertificate.ToLower(), false);
                        if (result.Count > 0)
                        {
                            Log.Info("Сертификат найден в хранилище, но не является действительный.");
                            if (!isForceInit)
                            {
                                Log.Info("Производится попытка обновления цепочки.");
                                UpdateCert(result[0]);
                            }
                            else
                            {
                                Log.Info("Форсированная сессия. Обновление сертификатов не требуется");
                            }
                        }

                    }

                    if (result.Count == 0)
                    {
                        string tmpMess = "Сертификат по умолчанию не найден";

                        Log.Error(tmpMess);

                        // existCertificates can be null here if prefiltering returned null, and
                        // then Count throws a NullReferenceException.
                        if (existCertificates.Count == 0)
                            throw new Exception("У пользователя отсутствуют сертификаты, удовлетворяющие заданным настройкам.");

                        if (!isForceInit)
                        {
                            Log.Info("Необходимо проверить сертификаты на квалифицированность в соответствии в указанными настройками.");

                            result = SelreRaUtils.QualCheckCertCollection(checkConfig, existCertificates, selreRaChecker);
                        }
                        else
                        {
                            result = existCertificates;
                        }

                        var ch = new UserChoice(tmpMess, checkConfig.ToString(), result);
                        DefaultCertificateChoice? dialogRes = ch.ShowDialog();

                        // A null dialog result falls through to a message box that waits up to
                        // 600000 ms (10 minutes) and then offers the whole valid list without
                        // qualification checks.
                        if (dialogRes != null)
                            switch (dialogRes)
                            {
                                case DefaultCertificateChoice.SetNew:
                                    Log.Info("Пользователь выбрал новый сертификат.");
                                    if (ch.Collection == null || ch.Collection.Count == 0)
                                        throw new Exception(
                                            "Пользователь не выбрал сертификат для инициализации, либо в системе отсутствуют подходящие сертифкаты.");
                                    return ch.Collection;
                                case DefaultCertificateChoice.BlockInit:
                                    tmpMess = "Пользователь решил блокировать инициализацию до перезапуска приложения.";
                                    Log.Info(tmpMess);
                                    // Устанавливаем флаг блокировки объекта
                                    CryptoApiHelper.IsBlocked = true;
                                    throw new Exception(tmpMess);
                                case DefaultCertificateChoice.Ignore:
                                    tmpMess = "Пользователь решил игнорировать ошибки проверки сертификата.";
                                    Log.Info(tmpMess);
                                    // Ignore still ends in an exception, so no certificate is
                                    // returned on this path.
                                    throw new Exception(tmpMess);
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        else if (MessageBoxEx.Show($"Не найден ни один сертификат, удовлетворяющий заданным условиям!{Environment.NewLine}Выберите вручную из предложенных.",
						String.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Hand,
						MessageBoxDefaultButton.Button2, 600000) == DialogResult.OK)
						{
							return existCertificates;
						}
                        else
						{
							throw new Exception($"В течение 10 минут не был выбран сертификат, по скольку указанный в настройках не удовлетворяет требованиям.");
						}
					}

                    //Если это форсированная инициализация, то возвращаем
                    if (isForceInit)
                        return result;

                    //В противном случае проверяем найденный сертификат
                    var qualCheckCert = SelreRaUtils.QualCheckCertCollection(checkConfig, result,
                        selreRaChecker);

                    //Если сертификат не прошел проверку -> объявляем общий список действующих сертификатов в системе
                    //-> если он пустой выбрасываем ошибку
                    //В противном случае предлагаем выбрать для другой сертификат
                    if (qualCheckCert == null || qualCheckCert.Count == 0)
                    {
                        // The whole valid list is replaced by the qualified subset, which can be
                        // null, before it is shown in the dialog.
                        existCertificates = SelreRaUtils.QualCheckCertCollection(checkConfig, existCertificates,
                            selreRaChecker);

                        UserChoice ch = new UserChoice("Сертификат по умолчанию не соответствует требованиям текущего режима КЭП",
                            checkConfig.ToString(), existCertificates);
                        DefaultCertificateChoice? dialogRes = ch.ShowDialog();
                        if (dialogRes != null)
                            switch (dialogRes)
                            {
                                case DefaultCertificateChoice.SetNew:
                                    Log.Info("Пользователь выбрал новый сертификат.");
                                    if (ch.Collection == null || ch.Collection.Count == 0)
                                        throw new Exception(
                                            "Пользователь не выбрал сертификат для инициализации, либо в системе отсутствуют подходящие сертифкаты.");
                                    return ch.Collection;
                                case DefaultCertificateChoice.BlockInit:
                                    string tmpMess = "Пользователь решил блокировать инициализацию до перезапуска приложения.";
                                    Log.Info(tmpMess);
                                    // Устанавливаем флаг блокировки объекта
                                    CryptoApiHelper.IsBlocked = true;
                                    throw new Exception(tmpMess);
                                case DefaultCertificateChoice.Ignore:
                                    string tmpMess1 = "Пользователь решил игнорировать ошибки проверки сертификата.";
                                    Log.Info(tmpMess1);
                                    throw new Exception(tmpMess1);
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                    }
                    else
                    {
                        return qualCheckCert;
                    }
                }
            }
            finally
            {
                // The store is closed whatever happened, including the dialog and throw paths,
                // since all of them run inside this try.
                store?.Close();
            }

            //Если сертификат по умолчанию не указан и объеденное множество сертификатов нулевое
            if (existCertificates == null || existCertificates.Count == 0)
                throw new Exception(string.IsNullOrEmpty(defaultCertificate)
                    ? Resources.CrypoNetUtils_ExecuteInstallCertAndCrt
                    : Resources.CrypoNetUtils_NotExistCert);

            if (isForceInit)
                return existCertificates;

            Log.InfoFormat("Проверка найденных сертификатов в соответствии с настройками КЭП. Режим - {0}.",
                checkConfig.CheckQualifiedMode);
            var collection = SelreRaUtils.QualCheckCertCollection(checkConfig, existCertificates,
                selreRaChecker);
            if (collection != null && collection.Count > 0)
                return collection;

            string message = "Ни один из сертификатов в хранилище не прошел проверку на квалифицированность в соответствии с настройками.";
            Log.Error(message);
            // A blocking message box is shown before throwing, so this method needs a UI thread.
            MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            throw new Exception(message);
        }

        public static bool IsGostCertificate(X509Certificate2 cert)
        {
            try
            {
                // Any failure to read the algorithm counts as not GOST instead of throwing.
                string algOid = cert.GetKeyAlgorithm();
                return QualifiedChecker.AlgorithmIdentifiers.Contains(algOid);

            }
            catch (Exception exception)
            {
                return false;
            }
        }
        public static bool IsGostSigner(Org.BouncyCastle.Asn1.Cms.SignerInfo signer)
        {
            try
            {
                // For signers the test uses the digest algorithm OID, not the key algorithm, and
                // checks it against the same AlgorithmIdentifiers list used for keys.
                string algOid = signer.DigestAlgorithm.Algorithm.Id;
                return QualifiedChecker.AlgorithmIdentifiers.Contains(algOid);

            }
            catch (Exception exception)
            {
                return false;
            }
        }

        public static bool IsGostSigner(System.Security.Cryptography.Pkcs.SignerInfo signer)
        {
            try
            {
                string algOid = signer.DigestAlgorithm.Value;
                return QualifiedChecker.AlgorithmIdentifiers.Contains(algOid);

            }
            catch (Exception exception)
            {
                return false;
            }
        }

        public static bool IsGostSigner(SignerInformation signer)
        {
            try
            {
                string algOid = signer.DigestAlgOid;
                return QualifiedChecker.AlgorithmIdentifiers.Contains(algOid);
            
            }catch (Exception exception)
            {
                return false;
            }
        }

        public static string GetHashAlgorithm(X509Certificate2 cert)
        {
            if (cert == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Не был передан сертификат для получения алгоритма хэширования");
            }

            var publicKeyAlgorithmOid = cert.GetKeyAlgorithm();

            // Выбираем хэширование исходя из алгоритма ключа.
            switch (publicKeyAlgorithmOid)
            {
                //ГОСТ Р 34.10-2001
                case "1.2.643.2.2.19":
                    return "1.2.643.2.2.9";
                //ГОСТ Р 34.10-2012 для ключей длины 256 бит
                case "1.2.643.7.1.1.1.1":
                    return "1.2.643.7.1.1.2.2";
                //ГОСТ Р 34.10-2012 для ключей длины 512 бит
                case "1.2.643.7.1.1.1.2":
                    return "1.2.643.7.1.1.2.3";
                default:
                    //SHA1WithRSA
                    if (publicKeyAlgorithmOid.StartsWith("1.2.840.113549.1.1"))
                    {
                        return "1.3.14.3.2.26";
                    }
                    break;
            }

            throw new System.Security.Cryptography.CryptographicException("Не удалось определить алгоритм хэширования");
        }

        #region Private Support Methods

        private static X509Certificate2Collection QualCheckCertCollection(CheckConfig checkConfig, X509Certificate2Collection resultCollection, SelreRaChecker selreRaChecker)
        {
            X509Certificate2Collection afterCheckCollection = new X509Certificate2Collection();
            SelreRaUtils.Log.InfoFormat("Будет проверено {0} сертификатов.", resultCollection.Count);

            StringBuilder builder = new StringBuilder();

            // Certificates are checked in parallel, so the result collection and the log builder
            // are each locked on add; the order of certificates in the result follows completion,
            // not store order. Each iteration gets its own chain from GetVerifyChain and does not
            // share one across threads.
            Parallel.ForEach(resultCollection.Cast<X509Certificate2>(), cert =>
            {
                var chain = selreRaChecker.GetVerifyChain();
                chain.Build(cert);

                dynamic errors = QualifiedChecker.CheckQualifedCertificate(cert, chain, checkConfig.CheckQualifiedMode);
                if (errors.result != -1)
                {
                    lock (afterCheckCollection)
                    {
                        afterCheckCollection.Add(cert);
                    }
                }
                // Every certificate is appended here, not only failed ones, so the warning block
                // is written whenever the input collection was non-empty, even if all passed.
                lock (builder)
                {
                    builder.AppendFormat("Ошибки при проверке сертификата #{0} ({1}): \n{2}", cert.SerialNumber, cert.Subject,
                        errors.ToString());
                    builder.AppendLine(Environment.NewLine);
                }
            });
            if (builder.Length > 0)
            {
                Log.WarnFormat("**** Вывод ошибок при проверке сертификатов ****");
                Log.WarnFormat("Проверка найденных сертификатов осуществлялась в соответствии с настройками КЭП. Режим - {0}.", checkConfig.CheckQualifiedMode);
                Log.Warn(builder.ToString());
                Log.WarnFormat("**** Конец вывода ошибок при проверке сертификатов ****");
            }

            SelreRaUtils.Log.InfoFormat("Проверку прошло {0} сертификатов.", afterCheckCollection.Count);
            if (afterCheckCollection.Count != 0)
            {
                SelreRaUtils.Log.Info("Сертификаты, которые удовлетворяют требованиям:");
                foreach (X509Certificate2 x509Certificate2 in afterCheckCollection)
                {
                    SelreRaUtils.Log.InfoFormat("{0} ({1})", x509Certificate2.SubjectName.Name, x509Certificate2.SerialNumber);
                }
                return afterCheckCollection;
            }
            // Callers must handle null as well as an empty collection: when no certificate passes,
            // null is returned, not an empty collection.
            return null;
        }

        private static X509Certificate2Collection GetExistCertificates(X509Store store)
        {
            //проверка на наличие сертификатов в хранилище;
            SelreRaUtils.Log.Info("Открывается личное хранилище сертификатов.");
            // OpenExistingOnly fails if the store does not exist instead of creating it. An empty
            // store throws at once, before the search.
            store.Open(OpenFlags.OpenExistingOnly);
            string tmpMess;
            if (store.Certificates.Count == 0)
            {
                tmpMess = "Личное хранилище не содержит сертификатов.";
                SelreRaUtils.Log.Error(tmpMess);
                throw new Exception(tmpMess);
            }

            SelreRaUtils.Log.InfoFormat("Личное хранилище содержит {0} сертификатов.", store.Certificates.Count);
            //чтение всех действительных сертификатов в личном хранилище
            SelreRaUtils.Log.Info("Выполняется поиск действующих сертификатов.");
            try
            {
                // Only certificates valid at the current local time are returned; certificates that
                // fail basic chain validation are dropped (a chain is built: Verify() is always false on Mono).
                return new X509Certificate2Collection(store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Cast<X509Certificate2>().Where(BuildsChain).ToArray());
            }
            catch (Exception e)
            {
                tmpMess = "Ошибка при поиске сертификатов в хранилище.";
                SelreRaUtils.Log.Error(tmpMess, e);
                throw new Exception(tmpMess);
            }
        }

        public static X509Certificate2 ChooseCertificate(X509Certificate2Collection resultCollection, string title)
        {
            SelreRaUtils.Log.InfoFormat("Найдено подходящих сертификатов: {0}", resultCollection.Count);
            // A single candidate is returned without showing the selection dialog.
            if (resultCollection.Count == 1)
            {
                var singleCert = resultCollection[0];
                SelreRaUtils.Log.InfoFormat("**** Под условия проверки сертификатов подошел только один сертификат ({0}), будет установлен по умолчанию. ****", singleCert);
                return singleCert;
            }

            X509Certificate2[] resultCertArray = X509Certificate2UI.SelectFromCollection(
                resultCollection, title,
                "Список сертификатов",
                X509SelectionFlag.SingleSelection).
                Cast<X509Certificate2>().
                ToArray();

            X509Certificate2 tmpCert;

            // A cancelled dialog returns null, not an exception. After this check the array is
            // known to be non-empty, so the else branch that throws is never taken.
            if (resultCertArray.Length == 0 || resultCertArray[0] == null)
            {
                SelreRaUtils.Log.Warn("Текущий сертификат не был выбран");
                return null;
            }
            if (resultCertArray.Length > 0)
            {
                tmpCert = resultCertArray[0];
                SelreRaUtils.Log.InfoFormat("Пользователь выбрал сертификат с серийным номером {0}", resultCertArray[0].SerialNumber);
            }
            else
                throw new Exception("Не выбран сертификат для проведения криптографических операций!");
            return tmpCert;
        }

        /// <summary>
        /// Callback for CryptoAPI message verification: it returns a duplicate of the certificate
        /// context passed in pvGetArg, so the signer certificate supplied by the caller is used
        /// whatever signer ID the message holds. The duplicate is released by the caller of the
        /// callback.
        /// </summary>
        public static IntPtr CryptGetSignerCertificate(IntPtr pvGetArg, int dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore)
        {
            if (pvGetArg == IntPtr.Zero)
            { return IntPtr.Zero; }
            return CAPIUnsafe.CertDuplicateCertificateContext(pvGetArg);
        }

        //Проверка цифровой подписи отделенного сообщения (вариант с внешними данными)
        public static void VerifyDetachedMessageSignature(byte[] messageData, byte[] signatureData, X509Certificate2 signerCert, int signerIndex)
        {
            // The message is copied into unmanaged memory as one block, which the finally below
            // always frees.
            int cbToBeSigned = Marshal.SizeOf(typeof(byte)) * messageData.Length;
            IntPtr pbToBeSigned = Marshal.AllocCoTaskMem(cbToBeSigned);
            try
            {
                Marshal.Copy(messageData, 0, pbToBeSigned, messageData.Length);
                IntPtr[] rgpbToBeSigned = new IntPtr[1] { pbToBeSigned };
                int[] rgcbToBeSigned = new int[1] { messageData.Length };
                CRYPT_VERIFY_MESSAGE_PARA pVerifyPara = new CRYPT_VERIFY_MESSAGE_PARA();
                pVerifyPara.cbSize = Marshal.SizeOf(pVerifyPara);
                pVerifyPara.dwMsgAndCertEncodingType = (uint)Cades.MsgEncodingType.PKCS_7_ASN_ENCODING | (uint)Cades.CertEncodingType.X509_ASN_ENCODING;
                pVerifyPara.hCryptProv = IntPtr.Zero;
                // The callback returns a duplicate of signerCert's context; when signerCert is
                // null, pvGetArg is zero and the callback returns zero.
                pVerifyPara.pfnGetSignerCertificate = CryptGetSignerCertificate;
                pVerifyPara.pvGetArg = signerCert != null ? signerCert.Handle : IntPtr.Zero;
                if (!CAPIUnsafe.CryptVerifyDetachedMessageSignature(ref pVerifyPara, signerIndex,
                    signatureData, signatureData.Length,
                    rgpbToBeSigned.Length, //количество подписанных блоков (всегда один)
                    rgpbToBeSigned, //блоки данных
                    rgcbToBeSigned, //длины блоков данных
                    IntPtr.Zero))
                {
                    throw new Exception("Неверное значение хэша, ЭП не верна.");
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pbToBeSigned);
            }
        }

        public static void VerifyMessage(byte[] signature, X509Certificate2 signerCert, int signerIndex)
        {
            byte[] messageArray = signature;
            int messageSize = signature.Length;

            var vPara = new CRYPT_VERIFY_MESSAGE_PARA
            {
                dwMsgAndCertEncodingType = (uint)Cades.MsgEncodingType.PKCS_7_ASN_ENCODING | (uint)Cades.CertEncodingType.X509_ASN_ENCODING,
                hCryptProv = IntPtr.Zero,
                pfnGetSignerCertificate = CryptGetSignerCertificate,
                pvGetArg = signerCert != null ? signerCert.Handle : IntPtr.Zero
            };
            // cbSize is set after the initializer because the struct size is taken from the whole
            // value.
            vPara.cbSize = Marshal.SizeOf(vPara);
            try
            {
                var verified = CAPIUnsafe.CryptVerifyMessageSignature(
                    ref vPara,
                    signerIndex,
                    messageArray,
                    messageSize,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero);

                if (!verified)
                {
                    throw new Exception("Неверное значение хэша, ЭП не верна.");
                }

            }
            catch
            {
                throw new Exception("Неверное значение хэша, ЭП не верна.");
            }
        }

        /// <summary>
        /// Функция выполняет проверку TSP структуры
        /// </summary>
        public static void VerifyTimeStampSignature(byte[] timeStamp, byte[] hash, MemoryStore additionalStore)
        {
            // On failure the Win32 error code from the native call is thrown. The output info
            // pointers are not used or freed here.
            if (!CAPIUnsafe.CryptVerifyTimeStampSignature(
                    timeStamp,
                    timeStamp.Length,
                    hash,
                    hash.Length,
                    additionalStore.StoreHandle,
                    out var ppInfo,
                    out var ppListInfo,
                    out var ppErrorString))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public static byte[] GetArrayForDataTimeStamp(SignerInformation signerInfo, AttributeTable unsignedAttr)
        {
            var list = new List<byte>();
            // The data for this timestamp is the signature value followed by the timestamp,
            // certificate refs and revocation refs attributes, in that order; changing the order
            // changes the bytes that get hashed.
            list.AddRange(signerInfo.GetSignature());

            if (unsignedAttr == null)
                throw new CadesException("Отсутствуют неподписанные атрибуты");

            var attr = unsignedAttr[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
            // A missing attribute gives null and makes AttributeBytesForHash throw, so all three
            // attributes must be present.
            list.AddRange(AttributeBytesForHash(attr));

            attr = unsignedAttr[PkcsObjectIdentifiers.IdAAEtsCertificateRefs];
            list.AddRange(AttributeBytesForHash(attr));

            attr = unsignedAttr[PkcsObjectIdentifiers.IdAAEtsRevocationRefs];
            list.AddRange(AttributeBytesForHash(attr));

            return list.ToArray();
        }

        public static byte[] AttributeBytesForHash(Org.BouncyCastle.Asn1.Cms.Attribute attr)
        {
            var lst = new List<byte>();
            // Each attribute contributes the DER of its type OID followed by the DER of its value
            // set, with no outer SEQUENCE wrapper.
            SelreRaUtils.AddArrayToList(lst, attr.AttrType.GetEncoded());
            SelreRaUtils.AddArrayToList(lst, attr.AttrValues.GetEncoded());
            return lst.ToArray();
        }

        public static X509ChainStatus[] GetChainStatusInformation(uint dwStatus)
        {
            // Zero means no status bits, so an empty array is returned rather than a NoError
            // entry.
            if (dwStatus == 0)
            {
                return new X509ChainStatus[0];
            }
            int num = 0;
            // First pass counts set bits so the array is sized exactly; for example dwStatus 0x41
            // has two set bits and yields two entries.
            for (uint num2 = dwStatus; num2 != 0; num2 = num2 >> 1)
            {
                if ((num2 & 1) != 0)
                {
                    num++;
                }
            }
            X509ChainStatus[] array = new X509ChainStatus[num];
            int num3 = 0;
            int num4 = 0;
            // Second pass maps each set bit back to its flag by position: bit index 0 gives flag
            // 1, bit index 6 gives flag 64. The shift relies on X509ChainStatusFlags values being
            // single powers of two matching the native status bits.
            for (uint num2 = dwStatus; num2 != 0; num2 = num2 >> 1)
            {
                if ((num2 & 1) != 0)
                {
                    array[num3].Status = (X509ChainStatusFlags)(1 << num4);
                    array[num3].StatusInformation = GetInfoChainStatus(array[num3].Status);
                    num3++;
                }
                num4++;
            }
            return array;
        }

        public static string GetInfoChainStatus(X509ChainStatusFlags flag)
        {
            switch (flag)
            {
                case X509ChainStatusFlags.NoError:
                    return "Цепочка X509 не содержит ошибок.";
                case X509ChainStatusFlags.NotTimeValid:
                    return "Цепочка X509 является недопустимой из-за недопустимого значения времени (например, значения, указывающего сертификат с истекшим сроком действия).";
                case X509ChainStatusFlags.NotTimeNested:
                    return "Сертификат ЦС (центра сертификации) и выданный сертификат имеют сроки действия, которые не являются вложенными.";
                case X509ChainStatusFlags.Revoked:
                    return "Цепочка X509 является недопустимой из-за отозванного сертификата.";
                case X509ChainStatusFlags.NotSignatureValid:
                    return "Цепочка X509 является недопустимой из-за недопустимой ЭП сертификата.";
                case X509ChainStatusFlags.NotValidForUsage:
                    return "Использование ключа недопустимо.";
                case X509ChainStatusFlags.UntrustedRoot:
                    return "Цепочка X509 является недопустимой из-за ненадежного корневого сертификата.";
                case X509ChainStatusFlags.RevocationStatusUnknown:
                    return "Функция отзыва не смогла произвести проверку отзыва для сертификата.";
                case X509ChainStatusFlags.Cyclic:
                    return "Невозможно построить цепочки X509.";
                case X509ChainStatusFlags.InvalidExtension:
                    return "Цепочка X509 является недопустимой из-за недопустимого расширения.";
                case X509ChainStatusFlags.InvalidPolicyConstraints:
                    return "Цепочка X509 является недопустимой из-за недопустимых ограничений политик.";
                case X509ChainStatusFlags.InvalidBasicConstraints:
                    return "Цепочка X509 является недопустимой из-за недопустимых базовых ограничений.";
                case X509ChainStatusFlags.InvalidNameConstraints:
                    return "Цепочка X509 является недопустимой из-за недопустимых ограничений имен.";
                case X509ChainStatusFlags.HasNotSupportedNameConstraint:
                    return "У сертификата отсутствует поддерживаемое ограничение имен или имеется неподдерживаемое ограничение имен.";
                case X509ChainStatusFlags.HasNotDefinedNameConstraint:
                    return "Сертификат имеет неопределенное ограничение имен.";
                case X509ChainStatusFlags.HasNotPermittedNameConstraint:
                    return "Сертификат имеет недопустимое ограничение имен.";
                case X509ChainStatusFlags.HasExcludedNameConstraint:
                    return "Цепочка X509 является недопустимой, так как сертификат исключил ограничение имен.";
                case X509ChainStatusFlags.PartialChain:
                    return "Не удается построить цепочку сертификатов для доверенного корневого центра.";
                case X509ChainStatusFlags.CtlNotTimeValid:
                    return "Список доверия сертификатов (CTL) является недопустимым из-за недопустимого значения времени (например, значения, указывающего, что срок действия списка CTL истек).";
                case X509ChainStatusFlags.CtlNotSignatureValid:
                    return "Список доверия сертификатов (CTL) содержит недопустимую ЭП.";
                case X509ChainStatusFlags.CtlNotValidForUsage:
                    return "Список доверия сертификатов (CTL) недопустим для использования в данном случае.";
                case X509ChainStatusFlags.OfflineRevocation:
                    return "Невозможно проверить функцию отзыва, т.к. сервер отзыва сертификатов недоступен.";
                case X509ChainStatusFlags.NoIssuanceChainPolicy:
                    return "В сертификате отсутствует расширение политики сертификата. Эта ошибка возникает в том случае, если групповая политика указала, что все сертификаты должны иметь политику сертификата.";
                default:
                    return "";
            }
        }

        public static System.Security.Cryptography.X509Certificates.X509Extension Get(this X509ExtensionCollection collection, string oid)
        {
            var enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Security.Cryptography.X509Certificates.X509Extension current = enumerator.Current;
                // Extensions are matched by OID compared without regard to case; the first match
                // is returned, or null if there is none.
                if (string.Compare(current.Oid.Value, oid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return current;
                }
            }
            return null;
        }

        public static uint GetProviderType(string providerName)
        {
            // Providers are matched by name without regard to case; an unknown name throws
            // KeyNotFoundException instead of returning a default type.
            var type = _providerList.FirstOrDefault(provider => string.Equals(provider.Name, providerName, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                throw new KeyNotFoundException($@"Провайдер ""{ providerName }"" не найден");

            return type.Type;
        }

        public static string GetCertEncryptAlg(X509Certificate2 cert)
        {
            if (cert == null)
                return null;

            var certAlg = cert.GetKeyAlgorithm();

            // The first provider that supports the certificate's key algorithm and also has an
            // Encrypt algorithm wins; null is returned if no provider does.
            foreach (var provider in _providerList)
            {
                if (provider.Algorithms.Any(algorithm => certAlg.Equals(algorithm.Oid)))
                {
                    var encAlg = provider.Algorithms.FirstOrDefault(algorithm =>
                        algorithm.Type == AlgorithmClassEnum.Encrypt);
                    if (encAlg != null)
                        return encAlg.Oid;
                }
            }
            return null;
        }

        public static string NormalizationExtension(string extension)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                return $".{extension}";
            return extension;
        }

        public static string ContentTypeToContentTitle(int contentType)
        {
            switch (contentType)
            {
                case (int)ContentType.Msg:
                    return "Массив байт";
                case (int)ContentType.Url:
                    return "Url";
                case (int)ContentType.File:
                    return "Файл";
                default:
                    return "Неизвестный контент";
            }
        }

        public static bool ReadValue_ShowFinalResult(JObject verifyJson)
        {
            var result = false;

            try
            {
                // Any missing key or unparsable value is logged and read as false.
                result = Convert.ToBoolean(verifyJson["result"] ["verification_conditions"] ["final_result"].ToString());
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
        }

        public static int ReadValue_FinalResult(JObject verifyJson)
        {
            int result = 0;

            try
            {
                // Any missing key or non-integer value is logged and read as 0.
                result = int.Parse(verifyJson["result"]["final_result"].ToString());
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return result;
        }

        public static void FillContentInfo(dynamic json, int contentType, string content, int contentSize, string contentName)
        {
            json.content_type = contentType;
            // content_type is always set, but the details below are filled only when content is
            // non-null.
            if (content == null) return;
            switch (contentType)
            {
                case (int)ContentType.Msg:
                    json.content_size = contentSize;
                    break;
                case (int)ContentType.Url:
                    json.content_name = contentName;
                    break;
                case (int)ContentType.File:
                    var fileName = contentName;
                    json.content_name = fileName;
                    // File dates and size are added only if the file exists at this moment;
                    // otherwise only the name is recorded.
                    if (File.Exists(fileName))
                    {
                        FileInfo finfo = new FileInfo(fileName);
                        json.content_creation_date = finfo.CreationTime.ToString(Constants.CrDateTimeF);
                        json.content_changed_date = finfo.LastWriteTime.ToString(Constants.CrDateTimeF);
                        json.content_size = finfo.Length;
                    }

                    break;
            }
        }

        public enum ProtocolType
        {
            Full = 0,
            Signature = 1,
            Multiply = 2
        }

        #endregion
        public static JObject ConvertResultToHtml(JObject verifyJson, bool saveProtocol, int contentType, string contentName, out string protocolPath)
        {
            protocolPath = null;
            dynamic json = new JObject();
            
            if (saveProtocol)
            {
                // For a non-file content the path is null, so the HTML itself is returned in
                // base64, and protocolPath is null. For a file, protocolPath is the path before
                // the save dialog, not the one finally chosen.
                string str = (contentType == (int)ContentType.File) ? contentName + ".html" : null;
                json.result = GenerateProtocol(verifyJson["result"], str, ProtocolType.Full, true);
                protocolPath = str;
            }
            else
            {
                json.result = GenerateProtocol(verifyJson["result"], null, ProtocolType.Full, false);
            }
            
            return json;
        }

        public static JObject ResultToJson(SelreRaResult result)
        {
            if (result == null)
                return null;

            return new JObject
            {
                {"Success", (int) result.ResultType},
                {nameof(SelreRaResult.Message), result.Message},
                {"Data",result.JObject["data"]}
            };
        }
    }
}
