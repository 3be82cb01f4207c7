using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CrPluginAPI.Abstract;

namespace DownloadPlugin.Implementation
{
    /// <summary>
    /// Окно хода загрузки: журнал сообщений и индикатор обработанных УЦ. Методы вызываются из потоков загрузки;
    /// до создания окна вызовы копятся и выполняются в его потоке после создания. Закрытие окна прерывает загрузку.
    /// </summary>
    public class LoadWindow : Form
    {
        private readonly VisualDelegate _visualDelegate;
        // Без фокуса у журнала нет каретки: под Mono (X11) она одна на процесс, её прячет и показывает при отрисовке и главный
        // поток клиента, а поток окна освобождает её при закрытии окна (SIGSEGV в XDrawLine)
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Bottom };
        private readonly List<Action> _pending = new List<Action>();

        /// <summary>
        /// Окно закрыто до окончания загрузки
        /// </summary>
        public event Action BreakLoad;

        public LoadWindow(VisualDelegate visualDelegate)
        {
            _visualDelegate = visualDelegate;
            Text = "Загрузка реестра TSL, сертификатов, CRL";
            Size = new Size(600, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_log);
            Controls.Add(_progressBar);
            FormClosing += (sender, args) => BreakLoad?.Invoke();
        }

        public void AddText(string text)
        {
            Run(() => _log.AppendText(DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine));
        }

        public void Increment()
        {
            Run(() => _progressBar.PerformStep());
        }

        public void SetProgressBarValues(int max)
        {
            Run(() =>
            {
                _progressBar.Maximum = max;
                _progressBar.Value = 0;
                _progressBar.Step = 1;
            });
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            lock (_pending)
            {
                _pending.ForEach(action => BeginInvoke(action));
                _pending.Clear();
            }
        }

        private void Run(Action action)
        {
            lock (_pending)
            {
                if (!IsHandleCreated)
                {
                    _pending.Add(action);
                    return;
                }
            }
            try
            {
                BeginInvoke(action);
            }
            catch (Exception)
            {
                // окно уже закрыто
            }
        }
    }
}
