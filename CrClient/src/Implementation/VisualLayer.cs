using System;
using System.Windows.Forms;
using CrClient.Abstract;
using CrClient.Properties;
using CrPluginAPI;
using CrPluginAPI.Abstract;

namespace CrClient.Implementation
{
    /// <summary>
    /// Реализация взаимодействия с визуальным интерфейсом.
    /// </summary>
    public class VisualLayer : IVisualLayer
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VisualLayer));

        /// <summary>
        /// Static, so every plugin handler writes to whichever form was passed most recently,
        /// including forms passed through SetLayer.
        /// </summary>
        private static CrClientForm _clientForm;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="clientForm">Главня форма приложения.</param>
        /// <param name="plugins">Список плагинов.</param>
        public VisualLayer(CrClientForm clientForm, System.Collections.Generic.Dictionary<string, CrPlugin> plugins)
        {

            Log.Info("Создание объекта для взаимодествия с трееем.");
            _clientForm = clientForm;

            try
            {
                // A failing plugin stops the subscription of every plugin after it, because the
                // catch is outside the loop.
                foreach (var plugin in plugins)
                {
                    plugin.Value.VisualDelegate.SetIcon += HandleOnSetIcon;
                    plugin.Value.VisualDelegate.CleanIcon += HandleOnCleanIcon;
                    plugin.Value.VisualDelegate.ShowBaloonTip += HandleOnShowBaloonTip;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Subscribes a plugin that is loaded later and remembers the form for its handlers.
        /// </summary>
        public static void SetLayer(CrClientForm clientForm, CrPlugin plugin)
        {
            try
            {
                _clientForm = clientForm;

                plugin.VisualDelegate.SetIcon += HandleOnSetIcon;
                plugin.VisualDelegate.CleanIcon += HandleOnCleanIcon;
                plugin.VisualDelegate.ShowBaloonTip += HandleOnShowBaloonTip;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Добавляет активную иконку в системный трей.
        /// </summary>
        /// <param name="activeIcon">Активная иконка.</param>
        public void AddActiveIcon(ActiveIcon activeIcon)
        {
            HandleOnSetIcon(activeIcon);
        }

        /// <summary>
        /// Удаляет активную иконку в системном трее.
        /// </summary>
        public void RemoveActiveIcon()
        {
            HandleOnCleanIcon();
        }

        public void ShowBalloonTip(string title, string message, ToolTipIcon icon, int timeOut)
        {
            HandleOnShowBaloonTip(title, message, icon, timeOut);
        }

        private static void HandleOnShowBaloonTip(string title, string message, ToolTipIcon icon, int timeOut)
        {
            OnFormThread(() => _clientForm.ShowBalloonTip(title, message, icon, timeOut));
        }

        /// <summary>
        /// Plugins call from their worker threads: the tray icon is changed on the form's thread (where it is
        /// drawn), and a failure there is logged, not passed to the operation that asked for it.
        /// </summary>
        private static void OnFormThread(Action action)
        {
            try
            {
                if (_clientForm.InvokeRequired)
                    _clientForm.BeginInvoke(new Action(() => OnFormThread(action)));
                else
                    action();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Clearing means going back to the default green icon and the product name as tooltip
        /// text.
        /// </summary>
        private static void HandleOnCleanIcon()
        {
            OnFormThread(() =>
            {
                _clientForm.GetNotifyIcon().Icon = Resources.green;
                _clientForm.GetNotifyIcon().Text = "Crypto+ DE";
            });
        }

        private static void HandleOnSetIcon(ActiveIcon activeIcon)
        {
            if (activeIcon == null)
            {
                Log.Error("Невозможно установить пустой объект в иконку трея.");
                return;
            }

            OnFormThread(() =>
            {
                _clientForm.GetNotifyIcon().Icon = activeIcon.Icon;
                // NotifyIcon text longer than the platform limit of 63 characters throws
                // ArgumentException.
                _clientForm.GetNotifyIcon().Text = activeIcon.Text;
            });
        }
    }
}
