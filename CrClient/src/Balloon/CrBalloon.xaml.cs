/*
 * Code-behind for the balloon control, whose hyperlink handler opens a link with the system's
 * default handler only if it is an absolute http, https or mailto address.
 */
using System;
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
            // Relative addresses and any other scheme are silently ignored.
            if (e.Uri.IsAbsoluteUri && (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto))
                Process.Start(e.Uri.AbsoluteUri);
            // Marked handled in every case, including ignored links.
            e.Handled = true;
        }
    }
}
