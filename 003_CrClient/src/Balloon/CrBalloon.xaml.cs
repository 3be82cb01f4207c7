using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CrClient.Balloon
{
    /// <summary>
    /// Interaction logic for CrBalloon.xaml
    /// </summary>
    public partial class CrBalloon
    {
        public CrBalloon()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Goes through the shell, so the link opens in its default handler.
            Process.Start(e.Uri.OriginalString);
            // Stops any further navigation handling of this link.
            e.Handled = true;
        }
    }
}
