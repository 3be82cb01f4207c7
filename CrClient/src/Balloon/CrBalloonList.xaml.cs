using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using log4net;
using UserControl = System.Windows.Controls.UserControl;

namespace CrClient.Balloon
{
    /// <summary>
    /// Логика взаимодействия для CrBalloonList.xaml
    /// </summary>
    public partial class CrBalloonList
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrBalloonList));

        public ObservableCollection<BalloonMessage> BalloonList { get; set; }

        private readonly Timer _dispatcherTimer;
        private readonly object _lockTimer = new object();

        /// <summary>
        /// The collection is created before InitializeComponent so that bindings made there see it.
        /// </summary>
        public CrBalloonList()
        {
            BalloonList = new ObservableCollection<BalloonMessage>();
            InitializeComponent();
            _dispatcherTimer = new Timer();
            _dispatcherTimer.Tick += TimerOnTick;
            // Every tick takes 500 ms off each unfrozen message. A 3000 ms message reaches 0 after
            // 6 ticks and is removed on the 7th, because only values below zero are removed.
            _dispatcherTimer.Interval = 500;
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Следим за таймаутом кажлого из текстовых сообщений, не замороженых пользователем
        /// </summary>

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            // While the pointer is over the list no message counts down, so nothing vanishes while
            // it is being read.
            if (IsMouseOver)
            {
                return;
            }

            lock (_lockTimer)
            {
                foreach (var balloon in BalloonList.Where(balloon => !balloon.Frozen))
                {
                    balloon.Timeout -= _dispatcherTimer.Interval;
                }

                // ToList takes a copy first, because removing from BalloonList while enumerating
                // it would throw.
                foreach (var balloon in BalloonList.Where(balloon => balloon.Timeout < 0).ToList())
                {
                    RemoveBalloon(balloon);
                }
            }
        }
        
        /// <summary>
        /// Метод для закрытия сообщения
        /// </summary>

        private void RemoveBalloon(BalloonMessage balloon)
        {
            try
            {
                // Invoke blocks until the removal has run on the UI thread; callers may hold
                // _lockTimer during that wait.
                Dispatcher.Invoke(() =>
                {
                    BalloonList.Remove(balloon);
                });
            }
            catch (Exception e)
            {
                Log.Error("Не удалось скрыть сообщение: " + balloon, e);
            }
        }

        /// <summary>
        /// Метод для создания объекта BalloonMessage на основе присланных данных
        /// </summary>
        public void AddBalloonData(string title, string message, ToolTipIcon icon, int timeout)
        {
            var balloon = new BalloonMessage(title, message, icon, timeout);
            try
            {
                // BeginInvoke only queues the add, so the catch sees scheduling failures, not
                // failures of the add itself.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    BalloonList.Add(balloon);
                }));
            }
            catch (Exception e)
            {
                Log.Error("Не удалось отобразить сообщение: " + balloon, e);
            }
        }

        /// <summary>
        /// очистка списка сообщений при закрытии всех уведов кнопкой x
        /// </summary>
        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            BalloonList.Clear();
        }

        /// <summary>
        /// открытие окна с историей сообщений
        /// </summary>
        private void ButtonMessages_OnClick(object sender, MouseButtonEventArgs e)
        {
            var messageLog = new MessagesLog();
            messageLog.Show();
            // Null arguments are fine because ButtonClose_OnClick ignores them.
            ButtonClose_OnClick(null, null); // очищаем список сообщений
        }

        /// <summary>
        /// Пользователь может заморозить сообщение.
        /// </summary>
        private void Balloon_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A second click unfreezes the message, and it then resumes counting down from where
            // it stopped.
            if (((UserControl)sender).DataContext is BalloonMessage balloon)
            {
                balloon.Frozen = !balloon.Frozen;
            }
        }

        /// <summary>
        /// A right click closes the message at once, even a frozen one.
        /// </summary>
        private void Balloon_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((UserControl)sender).DataContext is BalloonMessage balloon)
            {
                RemoveBalloon(balloon);
            }
        }
    }
}
