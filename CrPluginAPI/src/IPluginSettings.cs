using System.Windows.Forms;

namespace CrPluginAPI
{
    /// <summary>
    /// Contract that plugins implement to expose settings UI and to apply settings.
    /// </summary>
    public interface IPluginSettings
    {      
        Panel GetSettingsPanel();

        TabControl GetSettingsTabControl();

        void UpdateAppSettings();

        void SetSettings();
    }
}
