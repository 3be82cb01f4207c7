using System.Collections.Generic;
using CrPluginAPI.Abstract;
using CrPluginAPI.Enums;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards
{
    /// <summary>
    /// Собирает параметры операций мастера: для каждой операции словарь с начальными значениями всех ключей,
    /// которые читают страницы и которые принимает криптосервер.
    /// </summary>
    public class ParametersBuilder
    {
        public ParametersBuilder(ICryptoDelegate cryptoDelegate)
        {
            CryptoDelegate = cryptoDelegate;
            Parameters = new Dictionary<SelreRaOperationEnum, Dictionary<string, string>>();
        }

        public Dictionary<SelreRaOperationEnum, Dictionary<string, string>> Parameters { get; }

        public ICryptoDelegate CryptoDelegate { get; }

        /// <summary>
        /// Добавляет параметры операции, если их ещё нет (уже введённые значения сохраняются)
        /// </summary>
        public void Build(SelreRaOperationEnum operation)
        {
            // Existing entries are kept, so revisiting a page does not reset values already
            // entered.
            if (!Parameters.ContainsKey(operation))
                Parameters[operation] = Defaults(operation);
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers may change it freely.
        /// </summary>
        public static Dictionary<string, string> Defaults(SelreRaOperationEnum operation)
        {
            // InitSession has its own key set. An empty serialNumbers makes Execute select the
            // default certificate.
            if (operation == SelreRaOperationEnum.InitSession)
                return new Dictionary<string, string>
                {
                    { "verificationFlag", "0" }, { "serialNumbers", "" }, { "finalResult", "False" },
                    { "revocationFlag", "0" }, { "revocationMode", "0" }, { "checkQualifiedMode", "0" }
                };

            // файл ЭП ищется рядом с файлом при проверке и заверении
            var searchFile = operation == SelreRaOperationEnum.Verify || operation == SelreRaOperationEnum.DecryptVerify
                             || operation == SelreRaOperationEnum.CounterSign;
            // All values are strings. Flags use bool.ToString form ("True" or "False"), the same
            // form searchFile.ToString gives.
            return new Dictionary<string, string>
            {
                // файл: путь в Base64 (UTF-8), тип контента 2 - файл
                { "content", "" }, { "contentType", "2" }, { "signature", "" }, { "signatureType", "2" },
                { "contentTitle", (operation == SelreRaOperationEnum.XmlSmevSign ? SelreRaOperationEnum.SignXmlSmev : operation).GetEnumDescription() }, { "contentDescription", "" }, { "contentExtension", "" },
                { "saveOnDisk", "True" }, { "showWindowBefore", "True" }, { "showWindowAfter", "True" },
                { "searchFile", searchFile.ToString() }, { "attached", "False" }, { "addResourceId", "False" },
                { "signFormat", "0" }, { "signUsage", "" }, { "signComment", "" }, { "signatureNumber", "" },
                { "saveProtocol", "False" }, { "resultFormat", "4" }, { "loadContent", "False" }, { "getCertificates", "False" },
                { "references", "" }, { "targetNode", "" }, { "idSignature", "" }, { "prefix", "" },
                { "overwrite", "False" }, { "disabledAddCertInfo", "False" }, { "certificates", "" },
                { "hashAlgorithm", "" }, { "hashValue", "" }, { "mchdUid", "" }, { "mchdDocType", "" }
            };
        }
    }
}
