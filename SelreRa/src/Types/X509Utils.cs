using System;
using System.Text.RegularExpressions;

namespace SelreRa
{
    public static class X509Utils
    {
        private static readonly Regex Armour = new Regex(@"^-----BEGIN [^-]+-----(?<body>[\s\S]*?)-----END [^-]+-----\s*$");

        /// <summary>
        /// Base64 с заголовками PEM или без них (как CRYPT_STRING_BASE64_ANY); для другого текста бросает исключение.
        /// </summary>
        public static byte[] CryptStringToBinary(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new FormatException("Строка не содержит данных в base64.");
            var text = value.Trim();
            var m = Armour.Match(text);
            if (m.Success)
                text = m.Groups["body"].Value;
            text = Regex.Replace(text, @"\s+", "");
            return Convert.FromBase64String(text);
        }
    }
}
