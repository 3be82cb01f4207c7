/*
 * Holds the title, text, icon and timeout of one balloon notification. Of all the properties, only
 * Frozen raises PropertyChanged, and only when its value actually changes; the others are plain
 * auto-properties that notify no listener.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace CrClient.Balloon
{
    public class BalloonMessage : INotifyPropertyChanged
    {
        private bool _frozen;

        public string Title { get; set; }

        public string Description { get; set; }

        public ToolTipIcon Icon { get; set; }

        public int Timeout { get; set; }

        public bool Frozen
        {
            get { return _frozen; }
            set
            {
                // Returning on an equal value keeps listeners from getting redundant change
                // events.
                if (value == _frozen) return;
                _frozen = value;
                // No name is passed, so propertyName stays null, which listeners read as a change
                // to the whole object.
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BalloonMessage() { }

        public BalloonMessage(string title,
                              string description,
                              ToolTipIcon icon,
                              int timeout)
        {
            Title = title;
            Description = description;
            Icon = icon;
            Timeout = timeout;
            // Every new message starts unfrozen.
            _frozen = false;
        }

        #region Protected methods

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // The null-conditional call makes raising safe when nobody has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public override string ToString()
        {
            // Frozen is left out of this text.
            return $"Title: {Title}, " +
                   $"Description: {Description}, " +
                   $"Icon: {Icon}, Timeout: {Timeout} ";
        }
    }
}
