using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CrPluginAPI;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The servers of DownloadPlugin and UpdatePlugin: the test TSL, CA certificates and CRLs of
    /// stubs/tsl/make-test-tsl.sh and the publication folder, served by `python3 -m http.server` on 127.0.0.1; mail to
    /// Debian's aiosmtpd on 127.0.0.1; crypto through the real CryptoServer plugin with the "Crypto+ Download Service"
    /// test certificate as its default. The DownloadPlugin run publishes the registry the UpdatePlugin tests read.
    /// </summary>
    public static class RegistryServers
    {
        /// <summary>
        /// Unique per test process. The DownloadPlugin run publishes into Published, and the
        /// UpdatePlugin tests read it from there.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "crypto-de-registry-" + Guid.NewGuid().ToString("N"));
        public static readonly string Published = Path.Combine(Root, "pub");
        public static readonly int Port = OnlineHost.FreePort(), SmtpPort = OnlineHost.FreePort();
        public static string Url => $"http://127.0.0.1:{Port}/";
        public static readonly StringBuilder Mail = new StringBuilder();
        public static string Serial;
        /// <summary>
        /// Lazy, so the servers, the PKI and the plugin start once, on first use.
        /// </summary>
        public static readonly Lazy<DownloadPlugin.DownloadPlugin> Plugin = new Lazy<DownloadPlugin.DownloadPlugin>(Start);
        /// <summary>
        /// Publication runs the menu item once per process, and every test then reads the same
        /// files and mails.
        /// </summary>
        private static readonly Lazy<bool> Publication = new Lazy<bool>(() =>
        {
            Plugin.Value.GetToolStripItems()[0].OnClick(null, EventArgs.Empty);
            // Waits up to 300 s for aiosmtpd's end-of-message line.
            return WaitFor(() => Mail.ToString().Contains("END MESSAGE"), 300);
        });

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            // seconds × 4 polls of 250 ms. The condition is checked once more after the last poll.
            for (var i = 0; i < seconds * 4 && !condition(); i++)
                Thread.Sleep(250);
            return condition();
        }

        private static Process Server(string file, string args, bool readOutput = false)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = readOutput });
            // Killed at process exit; the timeout of 900 s also ends each server on its own.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
            if (readOutput)
            {
                // OutputDataReceived runs on another thread, so every access to Mail takes its
                // lock.
                process.OutputDataReceived += (sender, e) => { lock (Mail) Mail.AppendLine(e.Data); };
                process.BeginOutputReadLine();
            }
            return process;
        }

        /// <summary>
        /// Servers, test PKI and the crypto server as the client starts it; the TSL is signed by the crypto server
        /// </summary>
        private static DownloadPlugin.DownloadPlugin Start()
        {
            var make = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(OutTree.Root, "..", "stubs", "tsl", "make-test-tsl.sh")}\" \"{Root}/src\" {Url}src/")
                { UseShellExecute = false, RedirectStandardOutput = true });
            Serial = make.StandardOutput.ReadToEnd().Trim();
            make.WaitForExit();
            // Serves Root, so src/ holds the sources and pub/ the publication.
            Server("timeout", $"900 python3 -m http.server --bind 127.0.0.1 {Port} --directory \"{Root}\"");
            Server("timeout", $"900 /usr/bin/aiosmtpd -n -l 127.0.0.1:{SmtpPort}", true);
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(UpdatePlugin.UpdatePlugin).Assembly.Location), "..", "cryptoServer"));

            var cryptoServer = new CryptoServer.CryptoServer();
            cryptoServer.OnStart(null);
            cryptoServer.AfterStart();
            var crypto = new CrPluginAPI.Implementation.CryptoDelegate(typeof(RegistryServers));
            crypto.SetCertificate(Serial);
            var session = Newtonsoft.Json.Linq.JObject.Parse(crypto.CryptoInit(new Dictionary<string, string> { ["useDefault"] = "True" }).Data)["sessionId"].ToString();
            // contentType "2" gives a path, and saveOnDisk with overwrite signs the TSL file in
            // place.
            crypto.SignXml(new Dictionary<string, string> { ["sessionId"] = session, ["contentType"] = "2", ["saveOnDisk"] = "True", ["overwrite"] = "True",
                ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Path.Combine(Root, "src", "TSLExt.1.0.xml"))) });

            var plugin = new DownloadPlugin.DownloadPlugin();
            plugin.OnStart(new Dictionary<string, object>
            {
                ["tslUrl"] = Url + "src/TSLExt.1.0.xml", ["baseUrl"] = Url + "pub/", ["targetUploadPath"] = Published,
                ["fileCheckConfig"] = Path.Combine(Root, "src", "CheckConfig.xml"), ["mailServer"] = "127.0.0.1",
                ["mailPort"] = SmtpPort.ToString(), ["mailFrom"] = "download@localhost", ["mailTo"] = "admin@localhost",
                ["downloadMode"] = "0", ["closeWindow"] = "True"
            });
            plugin.AfterStart();
            return plugin;
        }

        /// <summary>
        /// Bodies of the mails aiosmtpd printed (base64 text of SmtpClient)
        /// </summary>
        public static string MailText()
        {
            // Splits on "MESSAGE FOLLOWS" and drops the text before the first mail. Each body
            // starts after the first blank line and ends at "------------ END"; its whitespace is
            // removed, then it is base64-decoded as UTF-8.
            lock (Mail)
                return string.Join("\n", Mail.ToString().Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).Skip(1)
                    .Select(message => Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(message
                        .Substring(message.IndexOf("\n\n", StringComparison.Ordinal)).Split(new[] { "------------ END" }, StringSplitOptions.None)[0]
                        .Where(c => !char.IsWhiteSpace(c)))))));
        }

        /// <summary>
        /// The registry built and published once by the menu item
        /// </summary>
        public static void Publish() => Assert.True(Publication.Value, "no report mail");
    }

    public class DownloadPluginTests
    {
        [Fact]
        public void MenuItemBuildsSignsPublishesAndMailsTheRegistry()
        {
            RegistryServers.Publish();
            foreach (var file in new[] { "RegistryIndex.xml", "Registry.2.0.xml", "CheckConfig.xml" })
                Assert.Contains("SignatureValue", File.ReadAllText(Path.Combine(RegistryServers.Published, file)));
            var registry = File.ReadAllText(Path.Combine(RegistryServers.Published, "Registry.2.0.xml"));
            Assert.Contains("<CAShortName>Test CA Two</CAShortName>", registry);
            Assert.Contains(RegistryServers.Url + "pub/Test_CA_One/", registry);
            Assert.Single(Directory.GetFiles(Path.Combine(RegistryServers.Published, "Test_CA_One"), "*.crl"));
            // Only one of the two CRLs loads; Test_CA_Two's address does not answer.
            Assert.Contains("Загружено CRL: 1 из 2", RegistryServers.MailText());
        }

        [Fact]
        public void DeadCrlAddressIsReportedAndTheRunGoesOn()
        {
            RegistryServers.Publish();
            var mail = RegistryServers.MailText();
            Assert.Contains("Не удалось загрузить CRL УЦ Test_CA_Two", mail);
            Assert.DoesNotContain("Не удалось загрузить CRL УЦ Test_CA_One", mail);
            // The CA with the dead CRL address is still published.
            Assert.Contains("Test CA Two", File.ReadAllText(Path.Combine(RegistryServers.Published, "RegistryIndex.xml"))
                + File.ReadAllText(Path.Combine(RegistryServers.Published, "Registry.2.0.xml")));
        }

        [Fact]
        public void SignerWithoutTheDownloadServiceNameIsRefused()
        {
            var plugin = RegistryServers.Plugin.Value;
            // Puts the Test User certificate into the current user's store.
            CryptoServerFixture.MakePki(Environment.GetEnvironmentVariable("HOME"));
            var crypto = new CrPluginAPI.Implementation.CryptoDelegate(typeof(DownloadPluginTests));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // A signer without the download service's name, so the run must stop before it can
            // start a session.
            crypto.SetCertificate(store.Certificates.Find(X509FindType.FindBySubjectName, "Test User CryptoDE", true)[0].SerialNumber);
            try
            {
                var result = (CrResult)plugin.OnExecute(CrPlugin.SelreRaOperationEnum.SelreRaOperationExecuteTask, new Dictionary<string, string>(), true);
                Assert.Equal("Не удалось инициализировать сессию перед обновлением.", result.Message);
            }
            finally
            {
                // The download-service certificate is restored, because Publication may still run
                // after this test and needs it.
                crypto.SetCertificate(RegistryServers.Serial);
            }
        }
    }
}
