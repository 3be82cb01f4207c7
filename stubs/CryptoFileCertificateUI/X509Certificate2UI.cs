// Stand-in for System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate
// (Windows certificate dialog; Mono throws NotImplementedException). Only the member CryptoFile calls:
// shows the certificate's text (X509Certificate2.ToString(true)) in a message box owned by the window.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CryptoFile.Utils
{
    public static class X509Certificate2UI
    {
        public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
        {
            MessageBox.Show(Control.FromHandle(hwndParent), certificate.ToString(true), "Сертификат");
        }
    }
}
