using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CrClient.Properties;
using log4net;

namespace CrClient
{
    /// <summary>
    /// Невидимая главная форма: значок в трее, его меню, запуск и остановка серверов и плагинов
    /// </summary>
    public class CrClientForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrClientForm));

        private readonly CrManager _crManager = new CrManager();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly NotifyIcon _notifyIcon;

        public CrClientForm()
        {
            Text = "Crypto+ DE";
            ShowInTaskbar = false;
            // Окно не прячется, а стоит за краем экрана размером 1x1: под Mono закрытие подсказки
            // при скрытой главной форме зацикливает обработку сообщений
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-200, -200);
            Size = new Size(1, 1);
            _notifyIcon = new NotifyIcon { Icon = Resources.green, Text = "Crypto+ DE", ContextMenuStrip = _menu, Visible = true };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Started from OnLoad rather than the constructor, so the form's window handle already
            // exists when the manager is initialized with this form.
            Start();
        }

        private void Start()
        {
            var items = new List<ToolStripItem>();
            // Plugin menu items come first, followed by the client's fixed items.
            _crManager.Init(this).ConvertToItemCollection(items);
            _menu.Items.AddRange(items.ToArray());
            _menu.Items.Add("Настройки", null, (sender, args) => OpenDialog(new SettingsForm(_crManager)));
            _menu.Items.Add("Перезапустить HTTP сервер", null, (sender, args) =>
            {
                // A restart is a stop followed by a start on the same manager.
                _crManager.StopCryptoServer();
                _crManager.StartCrHttpServer();
            });
            _menu.Items.Add("О программе", null,
                (sender, args) => OpenDialog(new AboutBox(_crManager.GetPluginDescriptionsStrings())));
            _menu.Items.Add(new ToolStripSeparator());
            _menu.Items.Add("Выход", null, (sender, args) => Close());

            // Servers start only after the whole menu is built.
            _crManager.StartCrHttpServer();
            _crManager.StartPipeServer();
            _crManager.UpdateDefaultProxy();
            Log.Info("Клиент запущен");
        }

        /// <summary>
        /// The dialog is disposed after it closes. Any exception is logged instead of reaching the
        /// message loop, so a failing dialog does not end the client.
        /// </summary>
        private static void OpenDialog(Form form)
        {
            try
            {
                using (form)
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Servers are stopped before the tray icon goes away.
            _crManager.StopServers();
            // Hidden before disposal so the icon does not stay in the tray after exit.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Log.Info("Клиент остановлен");
            base.OnFormClosed(e);
        }

        public NotifyIcon GetNotifyIcon()
        {
            return _notifyIcon;
        }

        /// <summary>
        /// Вызывается в потоке формы (VisualLayer переносит туда вызовы плагинов);
        /// при timeOut 0 сообщение показывается 5 секунд
        /// </summary>
        public void ShowBalloonTip(string title, string message, ToolTipIcon icon, int timeOut)
        {
            // A negative timeOut also falls back to 5000 ms.
            _notifyIcon.ShowBalloonTip(timeOut > 0 ? timeOut : 5000, title, message, icon);
        }
    }
}
