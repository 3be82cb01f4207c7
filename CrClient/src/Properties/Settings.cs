using System.Configuration;

namespace CrClient.Properties
{
    /// <summary>
    /// Пользовательские настройки клиента (HTTP сервер и прокси)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the shared instance so property access from several threads is
        /// serialized.
        /// </summary>
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => DefaultInstance;

        /// <summary>
        /// Property names are also the keys shown and saved by the settings form, so renaming one
        /// changes the label and its saved value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool enableHTTPServer
        {
            get => (bool)this["enableHTTPServer"];
            set => this["enableHTTPServer"] = value;
        }

        /// <summary>
        /// Default port 28080.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("28080")]
        public int port
        {
            get => (int)this["port"];
            set => this["port"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("60000")]
        public int timeOut
        {
            get => (int)this["timeOut"];
            set => this["timeOut"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int delayListen
        {
            get => (int)this["delayListen"];
            set => this["delayListen"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool useProxy
        {
            get => (bool)this["useProxy"];
            set => this["useProxy"] = value;
        }

        /// <summary>
        /// Both proxy credentials default to empty.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string proxyUser
        {
            get => (string)this["proxyUser"];
            set => this["proxyUser"] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string proxyPassword
        {
            get => (string)this["proxyPassword"];
            set => this["proxyPassword"] = value;
        }
    }
}
