using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CrPluginAPI;
using log4net;

namespace DownloadPlugin
{
    /// <summary>
    /// Панель настроек плагина загрузки: поля настроек, их чтение и сохранение
    /// </summary>
    public class ParamsForm : Form, IPluginSettings
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadPlugin));

        /// <summary>
        /// Настройки на панели: имя настройки - подпись поля
        /// </summary>
        private static readonly Dictionary<string, string> Fields = new Dictionary<string, string>
        {
            { "tslUrl", "Адрес TSL" }, { "fileCertUrls", "Файл с адресами доп. сертификатов" },
            { "fileCrlUrls", "Файл с адресами доп. CRL" }, { "CARegistryNumbers", "Реестровые номера УЦ (через ;)" },
            { "downloadMode", "Режим (0-реестр и CRL, 1-только CRL)" }, { "fileCheckConfig", "Файл CheckConfig.xml" },
            { "baseUrl", "Адрес публикации реестра" }, { "targetUploadPath", "Каталог публикации" },
            { "additionalUploadPath", "Доп. каталог сертификатов и CRL" }, { "mailServer", "SMTP-сервер" },
            { "mailPort", "Порт SMTP" }, { "mailFrom", "Отправитель" }, { "mailTo", "Получатели" },
            { "closeWindow", "Закрывать окно загрузки" }, { "logLevel", "Уровень журнала" }
        };

        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, Width = 520, Height = 400, AutoScroll = true };
        private readonly Dictionary<string, Control> _controls = new Dictionary<string, Control>();

        public ParamsForm()
        {
            var top = 5;
            foreach (var field in Fields)
            {
                var isBool = Properties.Settings.Default.Properties[field.Key].PropertyType == typeof(bool);
                Control control = isBool ? new CheckBox { Text = field.Value, Width = 480 } : (Control)new TextBox { Left = 250, Width = 240 };
                if (!isBool)
                    _panel.Controls.Add(new Label { Text = field.Value, Top = top, Width = 245 });
                control.Top = top;
                top += 26;
                _panel.Controls.Add(control);
                _controls.Add(field.Key, control);
            }
            Controls.Add(_panel);
            SetSettings();
        }

        public Panel GetSettingsPanel()
        {
            SetSettings();
            return _panel;
        }

        public TabControl GetSettingsTabControl()
        {
            return null;
        }

        /// <summary>
        /// Записать значения полей в настройки и сохранить их
        /// </summary>
        public void UpdateAppSettings()
        {
            foreach (var control in _controls)
            {
                try
                {
                    var type = Properties.Settings.Default.Properties[control.Key].PropertyType;
                    Properties.Settings.Default[control.Key] = control.Value is CheckBox box
                        ? box.Checked
                        : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(control.Value.Text);
                }
                catch (Exception ex)
                {
                    Log.Error($"Некорректное значение настройки {control.Key}", ex);
                }
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Заполнить поля текущими значениями настроек
        /// </summary>
        public void SetSettings()
        {
            foreach (var control in _controls)
            {
                var value = Properties.Settings.Default[control.Key];
                if (control.Value is CheckBox box)
                    box.Checked = (bool)value;
                else
                    control.Value.Text = Convert.ToString(value);
            }
        }
    }
}
