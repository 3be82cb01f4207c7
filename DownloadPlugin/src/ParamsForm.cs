using System.Collections.Generic;
using CrPluginAPI.Implementation;

namespace DownloadPlugin
{
    /// <summary>
    /// Панель настроек плагина загрузки: поля настроек, их чтение и сохранение
    /// </summary>
    public class ParamsForm : SettingsFieldsForm
    {
        /// <summary>
        /// Настройки на панели: имя настройки - подпись поля
        /// </summary>
        public ParamsForm() : base(Properties.Settings.Default, new Dictionary<string, string>
        {
            { "tslUrl", "Адрес TSL" }, { "fileCertUrls", "Файл с адресами доп. сертификатов" },
            { "fileCrlUrls", "Файл с адресами доп. CRL" }, { "CARegistryNumbers", "Реестровые номера УЦ (через ;)" },
            { "downloadMode", "Режим (0-реестр и CRL, 1-только CRL)" }, { "fileCheckConfig", "Файл CheckConfig.xml" },
            { "baseUrl", "Адрес публикации реестра" }, { "targetUploadPath", "Каталог публикации" },
            { "additionalUploadPath", "Доп. каталог сертификатов и CRL" }, { "mailServer", "SMTP-сервер" },
            { "mailPort", "Порт SMTP" }, { "mailFrom", "Отправитель" }, { "mailTo", "Получатели" },
            { "closeWindow", "Закрывать окно загрузки" }, { "logLevel", "Уровень журнала" }
        }, 400)
        {
        }
    }
}
