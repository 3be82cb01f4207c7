using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CrPluginAPI;
using TlsPlugin;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// TlsPlugin in the test process, with the client's CrManager (out/Crypto+DE.exe, no cryptoserver loaded)
    /// where the plugin looks for it; tunnels run through Debian's stunnel4 to a local `openssl s_server`.
    /// </summary>
    public class TlsPluginTests : IDisposable
    {
        /// <summary>
        /// The test certificate and stunnel.log live next to the TlsPlugin assembly.
        /// </summary>
        private static readonly string Dir = Path.GetDirectoryName(typeof(TunnelParam).Assembly.Location);
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own server port and
        /// s_server process.
        /// </summary>
        private readonly int _serverPort = OnlineHost.FreePort();
        private readonly Process _server;
        private readonly TlsPlugin.Plugin.TlsPlugin _plugin = new TlsPlugin.Plugin.TlsPlugin();
        private readonly List<string> _balloons = new List<string>();

        public TlsPluginTests()
        {
            Assembly.LoadFrom(Path.Combine(OutTree.Root, "Crypto+DE.exe"));
            // Every loaded client assembly gets an empty plugin list, since more than one copy may
            // be loaded.
            foreach (var client in AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm.FullName.Contains("Crypto+DE")))
                client.GetType("CrClient.CrManager").GetField("_pluginList", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, new Dictionary<string, CrPlugin>());
            _plugin.VisualDelegate.ShowBaloonTip += (title, message, icon, timeout) => _balloons.Add(message);

            var cert = Path.Combine(Dir, "tls-test.pem");
            // Generated once and reused by later runs; key and certificate share one PEM file.
            if (!File.Exists(cert))
                Process.Start("openssl", $"req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -days 3650 -keyout \"{cert}\" -out \"{cert}\"").WaitForExit();
            // Standard input stays open for s_server. With -www it answers a GET with a status
            // page that the tests search for its own command line.
            _server = Process.Start(new ProcessStartInfo("openssl", $"s_server -accept 127.0.0.1:{_serverPort} -cert \"{cert}\" -www -quiet")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        }

        public void Dispose()
        {
            _plugin.OnStop();
            _server.Kill();
        }

        private string Tunnel(int acceptPort, string host = "127.0.0.1") => TunnelParam.ToJson(new[]
            { new TunnelParam { ConnectHost = host, ConnectPort = _serverPort.ToString(), AcceptPort = acceptPort.ToString() } });

        private void Start(string tunnelParams)
        {
            _plugin.OnStart(new Dictionary<string, object> { ["enableTls"] = true, ["logLevel"] = "INFO", ["tunnelParams"] = tunnelParams });
            _plugin.MandatoryAction();
        }

        /// <summary>
        /// Plain HTTP to the tunnel's local port; the answer comes from the TLS server behind it (null if nothing listens)
        /// </summary>
        private static string Get(int port, int attempts = 40)
        {
            // Tries at most attempts × 250 ms, which is 10 s by default. With attempts = 1 there
            // is a single try, used to check that a port is no longer served.
            for (var i = 0; i < attempts; i++, Thread.Sleep(250))
                try
                {
                    using (var client = new TcpClient("localhost", port))
                    using (var stream = client.GetStream())
                    {
                        var request = Encoding.ASCII.GetBytes("GET / HTTP/1.0\r\n\r\n");
                        stream.Write(request, 0, request.Length);
                        var answer = new StreamReader(stream).ReadToEnd();
                        // An empty answer is treated like a failure and retried.
                        if (answer.Length > 0) return answer;
                    }
                }
                catch (SocketException) { }
                catch (IOException) { } // stunnel accepted, the server behind it wasn't listening yet
            return null;
        }

        [Fact]
        public void TunnelFromTheSettingsReachesTheServer()
        {
            var port = OnlineHost.FreePort();
            Start(Tunnel(port));
            Assert.Contains("s_server -accept 127.0.0.1:" + _serverPort, Get(port));
        }

        [Fact]
        public void SavingChangedSettingsRestartsTheTunnels()
        {
            int first = OnlineHost.FreePort(), second = OnlineHost.FreePort();
            Start(Tunnel(first));
            Assert.NotNull(Get(first));
            _plugin.AfterStart();
            var grid = _plugin.GettingsPanel().Controls.OfType<DataGridView>().Single();
            ((BindingList<TunnelParam>)grid.DataSource)[0].AcceptPort = second.ToString();
            _plugin.SaveSettingsFromForm();
            Assert.Contains("s_server", Get(second));
            // One attempt only: the old port must already be closed when the save returns.
            Assert.Null(Get(first, 1));
        }

        [Fact]
        public void StopEndsTheTunnels()
        {
            var port = OnlineHost.FreePort();
            Start(Tunnel(port));
            Assert.NotNull(Get(port));
            _plugin.OnStop();
            Assert.Null(Get(port, 1));
        }

        [Fact]
        public void LogWindowShowsTheStunnelLog()
        {
            // Deleted first so that the shown text can only come from this run's tunnels.
            File.Delete(Path.Combine(Dir, "stunnel.log"));
            var port = OnlineHost.FreePort();
            Start(Tunnel(port));
            Assert.NotNull(Get(port));

            string shown = null;
            // A Forms timer ticks on this thread's message loop while OnClick is showing the
            // window. The tick copies the text and closes the window so that OnClick returns.
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (sender, args) =>
            {
                var form = Application.OpenForms.OfType<TlsTunnelLogForm>().SingleOrDefault();
                if (form == null) return;
                timer.Stop();
                shown = form.Controls.OfType<TextBox>().Single().Text;
                form.Close();
            };
            timer.Start();
            _plugin.GetToolStripItems()[0].Items[0].OnClick(null, EventArgs.Empty);
            Assert.Contains("bound to 127.0.0.1:" + port, shown);
        }

        [Fact]
        public void TunnelWithoutHostGivesTheMessage()
        {
            Start(Tunnel(OnlineHost.FreePort(), ""));
            Assert.Contains("Не удалось запустить Tls-туннели: Не указан хост сервера для создания туннеля", _balloons.Single());
        }
    }
}
