using System.Configuration;

namespace CryptoFile.Properties
{
    /// <summary>
    /// Настройки плагина: признак включения и список сервисов каталогов (JSON-массив FileServiceSetting)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Mono сохраняет ни разу не присвоенные настройки пустыми: перед сохранением каждая присваивается
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string fileServices
        {
            get { return (string)this["fileServices"]; }
            set { this["fileServices"] = value; }
        }
    }
}
