using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.Util;

namespace SyncPlugin.Wizards
{
    internal static class Utils
    {
        private const string AttrMarkerFormat = "#{0}#";
        private const string PatternDateTimeShort ="dd.MM.yyyy HH:mm";

        /// <summary>
        /// Order matters: index i matches bit i of the numeric certExtensions value.
        /// </summary>
        internal static readonly object[] CertExtensions = new object[]
                                                       {
                                                           "Клиентская служба ПФР",
                                                           "ЭАПУ",
                                                           "БПИ",
                                                           "Обмен с УФПС. ОСБ",
                                                           "Обмен с ЗАГС/УФССП",
                                                           "Обмен с органами МСЭ/Госархивами",
                                                           "ОГБД/Регистр",
                                                           "Обмен с УТФОМС",
                                                           "Обмен с РО ФСС",
                                                           "Обмен с ПФР",
                                                           "Иное",
                                                           "Трансферагенты",
                                                           "Элардо",
                                                           "Обмен с Росреестром",
                                                           "БПИ Маркет ПД"
                                                       };
        
        
        internal static TValue GetValueOrDefault<TValue>(this IDictionary<string, TValue> dictionary, string key, TValue defaultValue = default(TValue))
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static Dictionary<string, string> GetReplacements(Dictionary<string, object> customAttributes, string dateTimeFormat)
        {
            var replacements = new Dictionary<string, string>();
            foreach (var attr in customAttributes)
            {
                string val;
                if (attr.Key == "certExtensions")
                {
                    // The cast throws if certExtensions holds anything but a string.
                    val = ParseCertExtensions((string) attr.Value);
                }
                else
                {
                    var value = attr.Value is DateTime time ? time.ToString(dateTimeFormat) : attr.Value?.ToString();
                    val       = value;
                }

                // Add throws on a duplicate key. Values can be null, and callers treat null as an
                // empty replacement.
                replacements.Add(string.Format(AttrMarkerFormat, attr.Key), val);
            }

            // The indexer is used so that a currentDate attribute supplied by the caller is
            // overwritten.
            replacements[string.Format(AttrMarkerFormat, "currentDate")] = new SimpleDateFormat(PatternDateTimeShort).Format(DateTime.Now);

            return replacements;
        }

        private static string ParseCertExtensions(string attributeValue)
        {
            // A value that is not numeric is passed through unchanged.
            if (attributeValue == null || !int.TryParse(attributeValue, out var value))
                return attributeValue;

            var result = new List<string>();
            for (var i = 0; i < CertExtensions.Length; i++)
            {
                // For example 5 (binary 101) gives "Клиентская служба ПФР; БПИ". Bits beyond the
                // list length are ignored.
                if ((value >> i & 1) == 1)
                {
                    result.Add(CertExtensions[i].ToString());
                }
            }

            return string.Join("; ", result);
        }
    }
}
