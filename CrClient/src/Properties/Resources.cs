using System.Drawing;
using System.IO;
using System.Reflection;

namespace CrClient.Properties
{
    /// <summary>
    /// Встроенные ресурсы клиента: иконки трея и сертификат localhost (PFX) для HTTPS сервера
    /// </summary>
    internal static class Resources
    {
        private static Icon _green;
        private static Icon _gray;

        /// <summary>
        /// Each icon is created once and then cached.
        /// </summary>
        internal static Icon green => _green ?? (_green = new Icon(GetStream("green.ico")));

        internal static Icon gray => _gray ?? (_gray = new Icon(GetStream("gray.ico")));

        /// <summary>
        /// Not cached: every access reads the embedded PFX again into a new array.
        /// </summary>
        internal static byte[] localhost
        {
            get
            {
                using (var stream = GetStream("localhost.pfx"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        private static Stream GetStream(string name)
        {
            // Names get the "CrClient.Resources." prefix. GetManifestResourceStream returns null
            // for an unknown name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("CrClient.Resources." + name);
        }
    }
}
