using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using log4net;

namespace CrPluginAPI.Implementation
{
    /// <summary>
    /// Панель настроек плагина: по полю на настройку (флажок для bool, иначе текст), их чтение и сохранение
    /// </summary>
    public class SettingsFieldsForm : Form, IPluginSettings
    {
        private readonly ILog _log;
        private readonly ApplicationSettingsBase _settings;
        private readonly Panel _panel;
        /// <summary>
        /// Maps a setting name to its field. A duplicate name is impossible because fields is a
        /// dictionary keyed by the same names.
        /// </summary>
        private readonly Dictionary<string, Control> _controls = new Dictionary<string, Control>();

        /// <param name="settings">настройки плагина</param>
        /// <param name="fields">настройки на панели: имя настройки - подпись поля</param>
        /// <param name="height">высота панели</param>
        public SettingsFieldsForm(ApplicationSettingsBase settings, Dictionary<string, string> fields, int height)
        {
            _log = LogManager.GetLogger(GetType());
            _settings = settings;
            _panel = new Panel { Dock = DockStyle.Fill, Width = 520, Height = height, AutoScroll = true };
            var top = 5;
            foreach (var field in fields)
            {
                // Every key in fields must name an existing setting, because the property lookup
                // is dereferenced without a check.
                var isBool = _settings.Properties[field.Key].PropertyType == typeof(bool);
                // Bool settings get a full-width checkbox carrying the caption. Every other type
                // gets a text box at the right, with a separate label added below.
                Control control = isBool ? new CheckBox { Text = field.Value, Width = 480 } : (Control)new TextBox { Left = 250, Width = 240 };
                if (!isBool)
                    _panel.Controls.Add(new Label { Text = field.Value, Top = top, Width = 245 });
                control.Top = top;
                // Rows are 26 pixels apart starting at 5, so the third field sits at top 57.
                top += 26;
                _panel.Controls.Add(control);
                _controls.Add(field.Key, control);
            }
            Controls.Add(_panel);
            // The fields are filled once here, and GetSettingsPanel refills them. Unsaved edits
            // are overwritten with the stored values each time the panel is requested.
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
                    var type = _settings.Properties[control.Key].PropertyType;
                    // Text is converted with the property type's converter under the invariant
                    // culture. A value that fails is logged and skipped, while the other fields
                    // are still written and Save still runs.
                    _settings[control.Key] = control.Value is CheckBox box
                        ? box.Checked
                        : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(control.Value.Text);
                }
                catch (Exception ex)
                {
                    _log.Error($"Некорректное значение настройки {control.Key}", ex);
                }
            }
            _settings.Save();
        }

        /// <summary>
        /// Заполнить поля текущими значениями настроек
        /// </summary>
        public void SetSettings()
        {
            foreach (var control in _controls)
            {
                var value = _settings[control.Key];
                if (control.Value is CheckBox box)
                    box.Checked = (bool)value;
                else
                    control.Value.Text = Convert.ToString(value);
            }
        }
    }
}
