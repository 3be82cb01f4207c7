namespace CrClient.Abstract
{
    /// <summary>
    /// Вспомогательный интерфейс для чтения настроек плагина из общего файла CrPlugin.dll.config
    /// </summary> 
    public interface ICrpSettingsHelper
    {
        /// <summary>
        /// Чтение ключа из secureAppSettings, для определённого плагина, в общем файле CrPlugin.dll.config
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="key">Имя ключа</param>
        /// <returns>Значение ключа, или String.Empty, если ничего не найдено.</returns>
        string ReadSettings(string pluginName, string key);
    }
}
