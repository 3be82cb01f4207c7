using System.Windows.Forms;
using CrPluginAPI;
using SyncPlugin.Properties;

namespace SyncPlugin.Forms
{
    /// <summary>
    /// Панель настроек плагина синхронизации для окна настроек клиента.
    /// </summary>
    public class SyncSettingsForm : Form, IPluginSettings
    {
        private readonly Panel pnlSettings = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly TableLayoutPanel tlpSettings = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
        private readonly TextBox tboxSyncUrl = new TextBox { Width = 250 };
        /// <summary>
        /// Value outside Minimum or Maximum throws when set, so SetSettings requires the stored
        /// port to be within 1..65535.
        /// </summary>
        private readonly NumericUpDown numPort = new NumericUpDown { Minimum = 1, Maximum = 65535 };
        private readonly TextBox tboxSyncSkziUrl = new TextBox { Width = 250 };
        private readonly TextBox tboxUid = new TextBox { Width = 250 };
        private readonly TextBox tboxCheckSum = new TextBox { Width = 250, UseSystemPasswordChar = true };
        private readonly ComboBox cbLogLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox chbEnableSchedule = new CheckBox { Text = "Синхронизировать по расписанию", AutoSize = true };
        /// <summary>
        /// The range is minutes: 10080 = 7 × 24 × 60, one week. The default of 120 is two hours.
        /// </summary>
        private readonly NumericUpDown numTimeOut = new NumericUpDown { Minimum = 1, Maximum = 10080 };
        private readonly CheckBox chbDisableApplyLdapSetting = new CheckBox { Text = "Не применять настройки из каталога", AutoSize = true };
        private readonly Label lblLastSync = new Label { AutoSize = true };

        public SyncSettingsForm()
        {
            // The stored logLevel must match one of these strings exactly. Any other value leaves
            // nothing selected.
            cbLogLevel.Items.AddRange(new object[] { "DEBUG", "INFO", "WARN", "ERROR", "FATAL" });
            AddRow("Адрес LDAP-сервера:", tboxSyncUrl);
            AddRow("Порт LDAP-сервера:", numPort);
            AddRow("Адрес управляющего модуля:", tboxSyncSkziUrl);
            AddRow("Идентификатор пользователя (uid):", tboxUid);
            AddRow("Контрольная сумма:", tboxCheckSum);
            AddRow("Уровень логирования:", cbLogLevel);
            // Each AddRow adds exactly two controls, so an empty caption keeps the two-column
            // table aligned.
            AddRow(string.Empty, chbEnableSchedule);
            AddRow("Интервал синхронизации (мин.):", numTimeOut);
            AddRow(string.Empty, chbDisableApplyLdapSetting);
            AddRow("Последняя синхронизация:", lblLastSync);
            pnlSettings.Controls.Add(tlpSettings);
            Controls.Add(pnlSettings);
            Text = "Синхронизация";
            SetSettings();
        }

        private void AddRow(string caption, Control control)
        {
            tlpSettings.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            tlpSettings.Controls.Add(control);
        }

        public Panel GetSettingsPanel()
        {
            // Reloads on every request, so the panel shows the saved values and drops edits that
            // were never applied.
            SetSettings();
            return pnlSettings;
        }

        public TabControl GetSettingsTabControl()
        {
            return null;
        }

        /// <summary>
        /// Заполняет поля панели текущими значениями настроек.
        /// </summary>
        public void SetSettings()
        {
            tboxSyncUrl.Text = Settings.Default.syncUrl;
            numPort.Value = Settings.Default.port;
            tboxSyncSkziUrl.Text = Settings.Default.syncSkziUrl;
            tboxUid.Text = Settings.Default.uid;
            tboxCheckSum.Text = Settings.Default.checkSum;
            cbLogLevel.SelectedItem = Settings.Default.logLevel;
            chbEnableSchedule.Checked = Settings.Default.enableSchedule;
            numTimeOut.Value = Settings.Default.timeOut;
            chbDisableApplyLdapSetting.Checked = Settings.Default.disableApplyLdapSetting;
            // With both values at their empty defaults this shows a single space.
            lblLastSync.Text = Settings.Default.lastSyncDate + " " + Settings.Default.lastSyncResult;
        }

        /// <summary>
        /// Записывает значения полей панели в настройки и сохраняет их.
        /// </summary>
        public void UpdateAppSettings()
        {
            // Addresses and uid are trimmed, but the checksum is stored exactly as typed.
            Settings.Default.syncUrl = tboxSyncUrl.Text.Trim();
            Settings.Default.port = numPort.Value;
            Settings.Default.syncSkziUrl = tboxSyncSkziUrl.Text.Trim();
            Settings.Default.uid = tboxUid.Text.Trim();
            Settings.Default.checkSum = tboxCheckSum.Text;
            // If nothing is selected, the previous level is kept.
            Settings.Default.logLevel = (string)cbLogLevel.SelectedItem ?? Settings.Default.logLevel;
            Settings.Default.enableSchedule = chbEnableSchedule.Checked;
            Settings.Default.timeOut = numTimeOut.Value;
            Settings.Default.disableApplyLdapSetting = chbDisableApplyLdapSetting.Checked;
            // Persists the user-scoped settings. Without this call the edits last only for the
            // session.
            Settings.Default.Save();
        }
    }
}
