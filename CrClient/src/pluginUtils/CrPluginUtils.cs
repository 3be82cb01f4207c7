using System.Text;

namespace CrClient.pluginUtils
{
    /// <summary>
    /// Приведение имён действий и параметров веб-запросов к именам, которые ждут плагины
    /// </summary>
    public static class CrPluginUtils
    {
        /// <summary>
        /// Ключ параметра: session_id, session-id и SessionId дают sessionId
        /// </summary>
        public static string ToCamelCase(string value)
        {
            var result = ToPascalCase(value);
            return string.IsNullOrEmpty(result) ? result : char.ToLowerInvariant(result[0]) + result.Substring(1);
        }

        /// <summary>
        /// Убирает '_' и '-' и поднимает следующую букву; первая буква не меняется, так как
        /// веб-функции и операции плагинов (checkSession, signdata) сверяются с учётом регистра
        /// </summary>
        public static string ToPascalCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var result = new StringBuilder();
            var upper = false;
            foreach (var c in value)
            {
                if (c == '_' || c == '-')
                {
                    upper = result.Length > 0;
                    continue;
                }

                result.Append(upper ? char.ToUpperInvariant(c) : c);
                upper = false;
            }

            return result.ToString();
        }
    }
}
