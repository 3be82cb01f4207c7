using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CrPluginAPI.Abstract;
using log4net;

namespace TlsPlugin
{
    /// <summary>
    /// Пишет конфигурацию stunnel по настройкам туннелей, запускает stunnel и останавливает его
    /// </summary>
    public class TlsTunnelHandler : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TlsTunnelHandler));

        private const string Title = @"TLS-плагин";

        private readonly VisualDelegate _visualDelegate;

        private readonly string _directory = Path.GetDirectoryName(typeof(TlsTunnelHandler).Assembly.Location);

        private Process _stunnel;

        public TlsTunnelHandler(VisualDelegate visualDelegate)
        {
            _visualDelegate = visualDelegate;
        }

        /// <summary>
        /// Журнал stunnel (параметр output конфигурации)
        /// </summary>
        public string StunnelLogFile => Path.Combine(_directory, "stunnel.log");

        private string StunnelConfigFile => Path.Combine(_directory, "stunnel.conf");

        private static bool IsUnix => Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// Запускает stunnel с туннелями из настроек; ошибки в параметрах туннелей выбрасываются вызывающему
        /// </summary>
        public void Start(string tunnelParams, string logLevel)
        {
            // Only one stunnel runs. The previous one is stopped first, even when the new list
            // turns out to be empty.
            Stop();

            var tunnels = TunnelParam.ParseSettings(tunnelParams);
            var config = new StunnelConfigGenerator(tunnels) { Output = StunnelLogFile, LogLevel = logLevel }.GenerateConfig();
            // When no tunnels are given, nothing is started and the config file is not rewritten.
            if (tunnels == null || tunnels.Count == 0)
            {
                Log.Info("Tls-туннели не заданы");
                return;
            }

            // Под Unix stunnel уходит в фон, если не оставить его на переднем плане: тогда процесс нельзя остановить
            File.WriteAllText(StunnelConfigFile, (IsUnix ? "foreground = yes" + Environment.NewLine : "") + config);

            // Unix runs stunnel4 found on the PATH; Windows runs the tstunnel.exe beside this
            // assembly. The config path is quoted because it may contain spaces.
            // EnableRaisingEvents is needed for Exited to be raised.
            var stunnel = new Process
            {
                StartInfo = new ProcessStartInfo(IsUnix ? "stunnel4" : Path.Combine(_directory, "tstunnel.exe"), "\"" + StunnelConfigFile + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = _directory
                },
                EnableRaisingEvents = true
            };
            stunnel.Exited += Stunnel_Exited;
            // Set before Start, so an exit right after start still matches _stunnel in
            // Stunnel_Exited and is reported.
            _stunnel = stunnel;
            stunnel.Start();
            Log.InfoFormat("Запущен stunnel (pid {0}), туннелей: {1}", stunnel.Id, tunnels.Count);
        }

        /// <summary>
        /// Останавливает запущенные туннели
        /// </summary>
        public void Stop()
        {
            // Cleared before Kill, so the Exited event of the killed process fails the sender
            // check and shows no error balloon.
            var stunnel = _stunnel;
            _stunnel = null;
            if (stunnel == null)
                return;

            try
            {
                if (!stunnel.HasExited)
                {
                    stunnel.Kill();
                    // Waits at most five seconds. Errors are logged, not thrown, so Dispose and a
                    // restart from Start carry on.
                    stunnel.WaitForExit(5000);
                }
                Log.Info("Tls-туннели остановлены");
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при остановке stunnel", e);
            }
            stunnel.Dispose();
        }

        private void Stunnel_Exited(object sender, EventArgs e)
        {
            if (sender != _stunnel)
                return;

            // ExitCode can be read here because the process has exited.
            var message = "stunnel завершил работу с кодом " + ((Process)sender).ExitCode + ", см. журнал tls-туннелей";
            Log.Error(message);
            _visualDelegate.OnShowBaloonTip(Title, message, ToolTipIcon.Error);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
