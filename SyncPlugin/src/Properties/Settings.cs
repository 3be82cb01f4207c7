using System.Configuration;

namespace SyncPlugin.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono's LocalFileSettingsProvider writes a setting that was never assigned as an empty value
        /// (a default "127.0.0.1" comes back as ""), so each value is assigned before saving.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }

            base.Save();
        }
    }
}
