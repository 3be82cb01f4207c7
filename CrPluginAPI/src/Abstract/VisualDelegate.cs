using System.Windows.Forms;

namespace CrPluginAPI.Abstract
{
    /// <summary>
    /// Event hub for tray-icon changes and balloon tips. The OnX methods raise the events and do
    /// nothing when no handler is attached.
    /// </summary>
    public abstract class VisualDelegate
    {
        #region Delegates

        public delegate void IconSetter(ActiveIcon activeIcon);

        public delegate void IconCleaner();

        public delegate void BaloonTip(string title, string message, ToolTipIcon icon, int timeOut);

        #endregion

        #region Events

        public event IconSetter SetIcon;

        public event IconCleaner CleanIcon;

        public event BaloonTip ShowBaloonTip;

        #endregion

        #region EventCalls

        public virtual void OnSetIcon(ActiveIcon activeicon)
        {
            // The event is read twice, so a handler removed between the null check and the call on
            // another thread could cause a NullReferenceException.
            if (SetIcon != null)
                SetIcon(activeicon);
        }

        public virtual void OnCleanIcon()
        {
            if (CleanIcon != null)
                CleanIcon();
        }

        /// <summary>
        /// The timeout is passed through to handlers unchanged, with no range check.
        /// </summary>
        public virtual void OnShowBaloonTip(string title, string message, ToolTipIcon icon, int timeout = 0)
        {
            if (ShowBaloonTip != null)
                ShowBaloonTip(title, message, icon, timeout);
        }

        #endregion

        protected VisualDelegate() { }
    }
}
