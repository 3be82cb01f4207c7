using System;
using System.IO;
using System.IO.Pipes;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using log4net;
using log4net.Config;
using MessageBox = System.Windows.Forms.MessageBox;

namespace CrClient
{
    static class Program
    {
        static ILog _log = LogManager.GetLogger(typeof(Program)); //log4net

        static bool _isNew;

        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;
            // Set before anything reads relative paths, such as the log4net configuration, so they
            // resolve beside the executable.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
            AssemblyResolver.Hook();

            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;

            // The mutex is requested as initially owned; _isNew is false when another process
            // already holds this name, and disposal at the end of the using block releases it only
            // after the main window closes.
            using (Mutex mutex = new Mutex(true, "mutexCrClient", out _isNew))
            {
                // Under Mono a named mutex is seen by its own process only, so a running copy is
                // told by its pipe server answering.
                if (_isNew && Type.GetType("Mono.Runtime") != null)
                {
                    _isNew = !IsPipeServed();
                }

                // A "restart" first argument overrides the single-instance check, so a new copy
                // runs even while the old one still holds the mutex.
                if (args != null && args.Length > 0 && args[0].Equals("restart"))
                {
                    _isNew = true;
                }
                
                if (_isNew)
                {
                    XmlConfigurator.Configure();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new CrClientForm());
                }
                else
                {
                    MessageBox.Show("Приложение уже запущено", "Crypto+ DE",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.ServiceNotification);
                    Environment.Exit(0);
                }
            }
        }

        private static bool IsPipeServed()
        {
            using (var pipe = new NamedPipeClientStream(".", "CryptoPlusDe_NamedPipe", PipeDirection.InOut))
            {
                try
                {
                    pipe.Connect(500);
                    return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }
        }

        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error, including a name mismatch or an untrusted chain, rejects the
            // connection; there is no exception list.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            string certInfo = certificate != null ? certificate.ToString() : "";
            _log.ErrorFormat("Недействительный сертификат (Причина {1}) \r\n {0} ", certInfo, sslPolicyErrors);
            return false;
        }

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error(e.ExceptionObject.ToString());
            // Exit code 1 separates a crash from the normal "already running" exit with code 0.
            Environment.Exit(1);
        }
    }
}
