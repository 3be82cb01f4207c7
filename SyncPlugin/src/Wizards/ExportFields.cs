using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using SyncPlugin.FieldValidations;

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Builds the field file for the certificate registration centre from a template of name=value
    /// pairs.
    /// </summary>
    public class ExportFields
    {
        private const    string DateTimeFormat = "dd.MM.yyyy";
        private const    string TemplatePath   = "crStatementCertTemplate";
        private static readonly   ILog Log                           = LogManager.GetLogger(typeof(LdifCreator));
        /// <summary>
        /// A value containing any of these characters is wrapped in double quotes when written.
        /// </summary>
        private static readonly   char[] SpecialSymbols              = "#;,«»\\=\"\n\r".ToCharArray();
        private readonly          Dictionary<string, object> _customAttributes;

        protected readonly Dictionary<string, IFieldValidation> FieldLengths    = new Dictionary<string, IFieldValidation>
        {
            {
                "SNILS", new SnilsFieldValidation()
            }
        };
        /// <summary>
        /// Matches name=value or name="value". Each pair must end with a comma or newline, so a
        /// final pair with neither is not read.
        /// </summary>
        protected readonly Regex FieldPattern    = new Regex(@"(\w+)=(?:(?:""(.+?)"")|([^,]+?))[,\n]");
		private const    string FieldFormat      = "{0}={1}";


        public ExportFields(Dictionary<string, object> customAttributes)
        {
            _customAttributes = customAttributes;
        }

        protected bool HasSpecialSymbols(string text)
        {
            return SpecialSymbols.Any(ch => text.IndexOf(ch) >= 0);
        }

        /// <summary>
        /// Collects every failure message first and throws once, so the user sees all problems
        /// together.
        /// </summary>
        protected void FieldsValidation(Dictionary<string, string> fieldsSet)
        {
            var buffer = new List<string>();
            foreach (var fieldLength in fieldsSet)
            {
                if (FieldLengths.ContainsKey(fieldLength.Key))
                {
                    FieldLengths[fieldLength.Key]?.Check(fieldLength.Key, fieldLength.Value, buffer);
                }
            }

            if (buffer.Count > 0) throw new ValidationException(string.Join("\r\n", buffer));
        }

        /// <summary>
        /// Iterates over a copy so entries can be removed from or rewritten in fieldsMap during the
        /// loop.
        /// </summary>
        protected void SearchAndReplace(Dictionary<string, string> fieldsMap, Dictionary<string, string> replacements)
        {
            foreach (var item in new Dictionary<string, string>(fieldsMap))
            {
                var value = item.Value;
                var originalValue = value;
                foreach (var repl in replacements)
                {
                    value = value.Replace(repl.Key, repl.Value);
                }

                // A template value left unchanged (no marker matched) or one that became empty is
                // dropped from the output entirely.
                if (originalValue.Equals(value) || string.IsNullOrEmpty(value))
                {
                    fieldsMap.Remove(item.Key);
                }
                else
                {
                    fieldsMap[item.Key] = HasSpecialSymbols(value)
                                              ? "\"" + value + "\""
                                              : value;
                }
            }
        }

        public byte[] Generate()
        {
            Log.Info("Добавление файла для загрузки в ЦР в архив");

            var replacements = Utils.GetReplacements(_customAttributes, DateTimeFormat);

            var fieldsMap    = ReadFieldsMap();
            SearchAndReplace(fieldsMap, replacements);
            // Validation runs after substitution, so it checks the final values, and only fields
            // that survived.
            FieldsValidation(fieldsMap);
            return WriteFieldsMap(fieldsMap);
        }

        public Dictionary<string, string> ReadFieldsMap()
        {
            Log.Info("Выполняется чтение файла с шаблоном данных для загрузки в ЦР");

            string templateText;
            try
            {
                templateText = File.ReadAllText(GetTemplatePath());
            }
            catch (Exception e)
            {
                throw new Exception("Не найден файл с шаблоном данных для загрузки в ЦР", e);
            }

            Log.Info("Выполняется разбор шаблона");
            var resultMap = new Dictionary<string, string>();
            for (var match = FieldPattern.Match(templateText); match.Success; match = match.NextMatch())
            {
                // Group 2 holds a quoted value and group 3 an unquoted one. A repeated field name
                // makes Add throw.
                resultMap.Add(match.Groups[1].Value.Trim(),
                              !string.IsNullOrEmpty(match.Groups[2].Value)
                                  ? match.Groups[2].Value.Trim()
                                  : match.Groups[3].Value.Trim());
            }

            return resultMap;
        }

        public byte[] WriteFieldsMap(Dictionary<string, string> fieldsMap)
        {
            var lines = new List<string>();
            foreach (var kv in fieldsMap)
            {
                lines.Add(string.Format(FieldFormat, kv.Key, kv.Value));
            }

            // Everything goes on a single comma-separated line, e.g. "A=1,B=\"x,y\"\r\n".
            var resultText = string.Join(",", lines) + "\r\n";

            return Encoding.UTF8.GetBytes(resultText);
        }

        private string GetTemplatePath()
        {
            // CodeBase is a URI, so it is unescaped to get a file-system path; the template is
            // read from the Resources folder next to it.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            return Path.Combine(Path.Combine(path, "Resources"), TemplatePath);
        }

    }
}
