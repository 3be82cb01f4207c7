using System.IO;
using System.Windows.Forms;

namespace TlsPlugin
{
    /// <summary>
    /// Окно с журналом stunnel
    /// </summary>
    public class TlsTunnelLogForm : Form
    {
        private readonly string _logFilePath;

        private readonly TextBox _log = new TextBox
        {
            Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill
        };

        public TlsTunnelLogForm(string logFilePath)
        {
            _logFilePath = logFilePath;
            Text = @"Сведения о tls-туннелях";
            Width = 700;
            Height = 450;
            StartPosition = FormStartPosition.CenterScreen;

            var refreshButton = new Button { Text = @"Обновить", Dock = DockStyle.Bottom };
            refreshButton.Click += (sender, args) => ReadLog();
            // The Fill box is added before the bottom button. WinForms docks the later-added
            // control first, so the box gets only the space the button leaves.
            Controls.Add(_log);
            Controls.Add(refreshButton);
            ReadLog();
        }

        private void ReadLog()
        {
            if (!File.Exists(_logFilePath))
            {
                _log.Text = @"Журнал tls-туннелей пуст: туннели не запускались";
                return;
            }

            // stunnel держит журнал открытым на запись
            using (var stream = new FileStream(_logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                _log.Text = reader.ReadToEnd();
            // Moves the caret to the end so the newest lines are in view after each load or
            // refresh.
            _log.SelectionStart = _log.TextLength;
            _log.ScrollToCaret();
        }
    }
}
