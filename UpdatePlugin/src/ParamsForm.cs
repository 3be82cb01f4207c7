using System.Collections.Generic;
using CrPluginAPI.Implementation;

namespace UpdatePlugin
{
    /// <summary>
    /// Панель настроек плагина обновления: поля настроек, их чтение и сохранение
    /// </summary>
    public class ParamsForm : SettingsFieldsForm
    {
        /// <summary>
        /// Настройки на панели: имя настройки - подпись поля
        /// </summary>
        public ParamsForm() : base(Properties.Settings.Default, new Dictionary<string, string>
        {
            { "updateUrl", "URL сервера обновления" }, { "showMessage", "Показывать сообщения" },
            { "useSchedule", "Обновлять по расписанию" }, { "updateInterval", "Интервал обновления, мин." },
            { "logLevel", "Уровень журнала" }
        }, 200)
        {
        }
    }
}
