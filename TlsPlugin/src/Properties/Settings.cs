using System.Configuration;

namespace TlsPlugin.Properties
{
    /// <summary>
    /// Настройки плагина: признак включения, запуск туннелей, уровень журнала и список туннелей (JSON-массив TunnelParam)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The synchronized wrapper lets the one shared instance be read and saved from different
        /// threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool enableTls
        {
            get { return (bool)this["enableTls"]; }
            set { this["enableTls"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("INFO")]
        public string logLevel
        {
            get { return (string)this["logLevel"]; }
            set { this["logLevel"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string tunnelParams
        {
            get { return (string)this["tunnelParams"]; }
            set { this["tunnelParams"] = value; }
        }
    }
}
