using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CrPluginAPI;
using TlsPlugin.Properties;

namespace TlsPlugin
{
    /// <summary>
    /// Панель настроек tls-плагина: запуск туннелей, уровень журнала и список туннелей с сертификатом из хранилища "Личные"
    /// </summary>
    public class ParamsForm : Form, IPluginSettings
    {
        /// <summary>
        /// Items of the level box. A saved level outside this list leaves the box with no
        /// selection.
        /// </summary>
        private static readonly string[] LogLevels = { "ERROR", "WARN", "INFO", "DEBUG" };

        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, Width = 520, Height = 260 };
        private readonly CheckBox _enableTls = new CheckBox { Text = "Запускать tls-туннели", Width = 480, Top = 5 };
        private readonly ComboBox _logLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 250, Top = 31, Width = 120 };
        private readonly DataGridView _tunnels = new DataGridView { Top = 60, Width = 510, Height = 195, AutoGenerateColumns = false };
        private readonly DataGridViewComboBoxColumn _certificate = new DataGridViewComboBoxColumn
        {
            HeaderText = "Сертификат", DataPropertyName = "CertificateThumbprint", ValueMember = "Key", DisplayMember = "Value", Width = 190
        };
        private BindingList<TunnelParam> _tunnelList;

        public ParamsForm()
        {
            _logLevel.Items.AddRange(LogLevels);
            _tunnels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Хост сервера", DataPropertyName = "ConnectHost", Width = 130 });
            _tunnels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Порт сервера", DataPropertyName = "ConnectPort", Width = 70 });
            _tunnels.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Локальный порт", DataPropertyName = "AcceptPort", Width = 70 });
            _tunnels.Columns.Add(_certificate);

            _panel.Controls.Add(_enableTls);
            _panel.Controls.Add(new Label { Text = "Уровень журнала", Top = 31, Width = 245 });
            _panel.Controls.Add(_logLevel);
            _panel.Controls.Add(_tunnels);
            Controls.Add(_panel);
            // Filled here as well, so the form shows current values even if the host never calls
            // GetSettingsPanel.
            SetSettings();
        }

        public Panel GetSettingsPanel()
        {
            // Reloads from the settings and the certificate store on each call, so unsaved edits
            // are dropped and newly installed certificates appear.
            SetSettings();
            return _panel;
        }

        /// <summary>
        /// Все настройки на одной панели: хост берёт либо панель, либо закладки под одним заголовком
        /// </summary>
        public TabControl GetSettingsTabControl()
        {
            return null;
        }

        /// <summary>
        /// Записать значения полей в настройки и сохранить их
        /// </summary>
        public void UpdateAppSettings()
        {
            // Commits the cell still being edited. Without this its value would not reach
            // _tunnelList before it is serialized.
            _tunnels.EndEdit();
            // SetSettings always sets this list, both in the constructor and on each
            // GetSettingsPanel call.
            var certificates = (List<KeyValuePair<string, string>>)_certificate.DataSource;
            // The description is stored with each tunnel so SetSettings can still show it after
            // the certificate leaves the store. A null thumbprint matches the empty first entry
            // and gets an empty description. A thumbprint not in the list gets null.
            foreach (var tunnel in _tunnelList)
                tunnel.CertificateInfo = certificates.FirstOrDefault(c => c.Key == (tunnel.CertificateThumbprint ?? "")).Value;

            Settings.Default.enableTls = _enableTls.Checked;
            // With no level selected, the saved level is kept instead of being set to null.
            Settings.Default.logLevel = (string)_logLevel.SelectedItem ?? Settings.Default.logLevel;
            Settings.Default.tunnelParams = TunnelParam.ToJson(_tunnelList);
            Settings.Default.Save();
        }

        /// <summary>
        /// Заполнить поля значениями настроек
        /// </summary>
        public void SetSettings()
        {
            _enableTls.Checked = Settings.Default.enableTls;
            _logLevel.SelectedItem = Settings.Default.logLevel;
            // A null parse result gives an empty grid instead of an exception.
            _tunnelList = new BindingList<TunnelParam>(TunnelParam.ParseSettings(Settings.Default.tunnelParams) ?? new List<TunnelParam>());

            // The first, empty entry lets a tunnel have no certificate. A combo cell whose value
            // is not in this list raises the grid's DataError.
            var certificates = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", "") };
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (var certificate in store.Certificates)
                certificates.Add(new KeyValuePair<string, string>(certificate.Thumbprint, certificate.GetNameInfo(X509NameType.SimpleName, false) + ", до " + certificate.NotAfter.ToShortDateString()));
            store.Close();
            // Сертификат туннеля, которого нет в хранилище, остаётся в списке под сохранённым описанием
            foreach (var tunnel in _tunnelList.Where(t => !string.IsNullOrEmpty(t.CertificateThumbprint) && certificates.All(c => c.Key != t.CertificateThumbprint)))
                certificates.Add(new KeyValuePair<string, string>(tunnel.CertificateThumbprint, tunnel.CertificateInfo ?? tunnel.CertificateThumbprint));

            // The rows are unbound while the column list is replaced, then bound again. This way
            // no cell is checked against a list that lacks its value.
            _tunnels.DataSource = null;
            _certificate.DataSource = certificates;
            _tunnels.DataSource = _tunnelList;
        }
    }
}
