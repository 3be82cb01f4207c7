using System.Collections.Concurrent;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using SelreRa.qualified;
using log4net;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    /// <summary>
    ///  Предданный в библиотеку обработчик событий
    /// </summary>
    public static class CryptoApiHelper
    {
        public static ActionDelegate ActionDelegate { get; set; }
        public static VisualDelegate VisualDelegate { get; set; }

        /// <summary>
        /// Shared flag readable and writable by any caller; this class never reads it itself.
        /// </summary>
        public static bool IsBlocked { get; set; }

        public static void LoadQualifiedConfig(string tslPath, string qualConfigPath)
        {
            QualifiedChecker.Load(tslPath, qualConfigPath);
        }

        public static void UnloadQualifiedConfig()
        {
            QualifiedChecker.Unload();
        }

        /// <summary>
        /// Result code is zero with an empty message; data carries the trusted-list version under
        /// "tsl" and the qualified configuration version under "qual".
        /// </summary>
        public static SelreRaResult GetCheckQualConfigVersions()
        {
            dynamic data = new JObject();
            data.tsl = TslList.GetTslVersion();
            data.qual = QualifiedConfig.GetVersion();
            return new SelreRaResult(0, string.Empty, data);
        }
    }
}
