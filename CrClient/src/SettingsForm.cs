using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using CrClient.Abstract;
using CrClient.Properties;

namespace CrClient
{
    /// <summary>
    /// Окно настроек: вкладка настроек клиента и вкладки панелей настроек плагинов
    /// </summary>
    public class SettingsForm : Form
    {
        private readonly ICrManager _crManager;
        private readonly Dictionary<string, Control> _clientControls = new Dictionary<string, Control>();
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public SettingsForm(ICrManager crManager)
        {
            _crManager = crManager;
            Text = "Настройки Crypto+ DE";
            StartPosition = FormStartPosition.CenterScreen;

            var clientPage = new TabPage("Crypto+ DE") { AutoScroll = true };
            var top = 10;
            // One row per setting, 30 px apart. Booleans become a checkbox at x=10; other values
            // get a label at x=10 and a text box at x=150.
            foreach (SettingsProperty property in Settings.Default.Properties)
            {
                var value = Settings.Default[property.Name];
                Control control = value is bool
                    ? new CheckBox { Checked = (bool)value, Text = property.Name, AutoSize = true }
                    : (Control)new TextBox { Text = Convert.ToString(value), Width = 200, Left = 150, UseSystemPasswordChar = property.Name == "proxyPassword" };
                if (!(value is bool))
                    clientPage.Controls.Add(new Label { Text = property.Name, Left = 10, Top = top + 3, AutoSize = true });
                control.Top = top;
                control.Left = value is bool ? 10 : 150;
                clientPage.Controls.Add(control);
                // Keyed by property name; Save uses the same name to write the value back.
                _clientControls.Add(property.Name, control);
                top += 30;
            }

            _tabs.TabPages.Add(clientPage);

            // Plugin panels are refreshed before they are placed on tabs.
            _crManager.UpdateSettingsControls();
            foreach (var entry in _crManager.GetControls())
            {
                var page = new TabPage(entry.Key);
                page.Controls.Add(entry.Value);
                _tabs.TabPages.Add(page);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, AutoSize = true };
            var save = new Button { Text = "Сохранить", AutoSize = true };
            var reset = new Button { Text = "По умолчанию", AutoSize = true };
            save.Click += (sender, args) => Save();
            reset.Click += (sender, args) => Reset();
            // With RightToLeft flow, Cancel sits rightmost, then Save, then Reset.
            buttons.Controls.AddRange(new Control[] { cancel, save, reset });

            // The tabs are added before the bottom-docked button panel, so the panel docks first
            // and the tabs fill what remains.
            Controls.Add(_tabs);
            Controls.Add(buttons);
            CancelButton = cancel;
            // At least 420x300. Height also fits the client rows plus 80 px and the tallest plugin
            // panel. For example, 7 settings give top = 10 + 7*30 = 220, so the height is max(300,
            // 300) = 300 unless a plugin panel is taller.
            ClientSize = new Size(Math.Max(420, _crManager.GetMaxWidth() + 20),
                Math.Max(Math.Max(300, top + 80), _crManager.GetMaxHeight() + 80));
        }

        private void Save()
        {
            foreach (var entry in _clientControls)
            {
                var property = Settings.Default.Properties[entry.Key];
                // Text is parsed with the invariant culture. Text that does not convert throws
                // before anything is saved, while settings assigned earlier in the loop stay
                // changed in memory.
                Settings.Default[entry.Key] = entry.Value is CheckBox
                    ? ((CheckBox)entry.Value).Checked
                    : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(entry.Value.Text);
            }

            Settings.Default.Save();
            _crManager.SavePluginSettings();
            _crManager.UpdateDefaultProxy();
            // Setting DialogResult closes the modal form.
            DialogResult = DialogResult.OK;
        }

        private void Reset()
        {
            Settings.Default.Reset();
            _crManager.ResetSettings();
            // The proxy is reapplied because the reset may have changed the proxy settings.
            _crManager.UpdateDefaultProxy();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Панели принадлежат плагинам: их убирают со вкладок, чтобы они не освобождались вместе с окном
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Starts at 1 because page 0 holds this form's own controls, which are disposed along
            // with the form.
            for (var i = 1; i < _tabs.TabPages.Count; i++)
                _tabs.TabPages[i].Controls.Clear();
            base.OnFormClosed(e);
        }
    }
}
