using System.Configuration;

namespace CryptoServer.Properties {
    internal sealed partial class Settings {
        /// <summary>
        /// Mono's ApplicationSettingsBase.Save writes a setting that was only read (never assigned) as an empty
        /// value; assigning each one to itself first keeps the defaults.
        /// </summary>
        public override void Save() {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }
    }
}
