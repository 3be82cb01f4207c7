/*
 * Tests the update plugin's registry and LDAP modes. Each test instance publishes the registry,
 * starts a new plugin in the order OnStart, AfterStart, MandatoryAction, and records its balloon
 * messages. The tests check the stores, CRLs and TSL file that the update writes. The LDAP class
 * gets a shared directory fixture and binds the client's own plugin-call handler to the plugin
 * through reflection. UpdateClientHost seeds a client home with a signer certificate, its CA's CRL
 * and a key container before the HTTP test uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CrPluginAPI;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// UpdatePlugin as the client starts it, reading the registry DownloadPlugin published (RegistryServers) from
    /// its update server (python3 -m http.server on 127.0.0.1) into Mono's certificate stores of the current user.
    /// </summary>
    public class UpdatePluginTests
    {
        /// <summary>
        /// The PEM files found here are the ones the published registry delivers, so Find and
        /// Remove can match them by thumbprint.
        /// </summary>
        private static readonly string Pki = Path.Combine(RegistryServers.Root, "src");
        private readonly UpdatePlugin.UpdatePlugin _plugin = new UpdatePlugin.UpdatePlugin();
        /// <summary>
        /// Collects every balloon message; the tests assert on the last one.
        /// </summary>
        private readonly List<string> _balloons = new List<string>();

        public UpdatePluginTests()
        {
            // The registry is published before OnStart so that the update URL already serves it.
            RegistryServers.Publish();
            _plugin.VisualDelegate.ShowBaloonTip += (title, message, icon, timeout) => _balloons.Add(message);
            // the client answers TryGetAppParameter (CheckPlugin "syncplugin"): no sync plugin, registry mode
            _plugin.ActionDelegate.CallPluginMethod += (plugin, method, parameters) => false;
            // Scheduling is switched off, so updates run only when a test triggers them.
            _plugin.OnStart(new Dictionary<string, object> { ["updateUrl"] = RegistryServers.Url + "pub/", ["useSchedule"] = "False" });
            _plugin.AfterStart();
            _plugin.MandatoryAction();
        }

        /// <summary>
        /// Looks the PEM's certificate up by thumbprint in the current user's store and returns
        /// null when it is absent.
        /// </summary>
        private static X509Certificate2 Find(StoreName name, string pem)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            var certificate = new X509Certificate2(Path.Combine(Pki, pem));
            return store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
        }

        /// <summary>
        /// Removing first lets the test show that the menu item installed the certificate again,
        /// rather than it already being there.
        /// </summary>
        private static void Remove(StoreName name, string pem)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(new X509Certificate2(Path.Combine(Pki, pem)));
        }

        [Fact]
        public void MenuItemInstallsTheRegistryCertificatesAndCrls()
        {
            Remove(StoreName.Root, "one.pem");
            Remove(StoreName.CertificateAuthority, "two.pem");
            // Calls the first menu item's click handler directly, with no sender.
            _plugin.GetToolStripItems()[0].OnClick(null, EventArgs.Empty);

            Assert.Contains("Обновление сертификатов и CRL из реестра успешно завершено", _balloons.Last());
            Assert.NotNull(Find(StoreName.Root, "one.pem"));
            Assert.NotNull(Find(StoreName.CertificateAuthority, "two.pem"));
            // CRLs are read through Mono's current-user intermediate CA store, where the update
            // puts them.
            var crls = Mono.Security.X509.X509StoreManager.CurrentUser.IntermediateCA.Crls.Cast<Mono.Security.X509.X509Crl>();
            Assert.Contains(crls, crl => crl.IssuerName.Contains("Test CA One"));
            // The cryptoServer folder sits next to the folder that holds the plugin assembly.
            var cryptoServer = Path.Combine(Path.GetDirectoryName(typeof(UpdatePlugin.UpdatePlugin).Assembly.Location), "..", "cryptoServer");
            Assert.Contains("Test CA Two", File.ReadAllText(Path.Combine(cryptoServer, "TSLExt.1.0.xml")));
        }

        [Fact]
        public void SpecialInfoHasThePingOfTheUpdateServer()
        {
            Assert.Equal("Success", (string)_plugin.GetSpecialInfo(typeof(UpdatePlugin.UpdatePlugin))["updatePlugin"]["status"]);
        }

        [Fact]
        public void WebFunctionWithBrokenSignatureIsRefused()
        {
            // The copy changes TslId but keeps the original signature, so signature checking of
            // the index fails; the same server serves the copy from the broken folder.
            var broken = Directory.CreateDirectory(Path.Combine(RegistryServers.Root, "broken")).FullName;
            File.WriteAllText(Path.Combine(broken, "RegistryIndex.xml"),
                File.ReadAllText(Path.Combine(RegistryServers.Published, "RegistryIndex.xml")).Replace("<TslId>2</TslId>", "<TslId>3</TslId>"));
            // The update URL is passed as base64 of its UTF-8 text.
            var url = Convert.ToBase64String(Encoding.UTF8.GetBytes(RegistryServers.Url + "broken/"));

            var result = (CrResult)_plugin.OnExecute(CrPlugin.SelreRaOperationEnum.SelreRaOperationExecuteTask,
                new Dictionary<string, string> { ["updateUrl"] = url }, true);

            // A Success of -1 marks the refusal.
            Assert.Equal(-1, result.Success);
            Assert.StartsWith("Обновление сертификатов и CRL невозможно. Проверка ЭП не пройдена", result.Message);
        }

        [Fact]
        public void WebFunctionOverTheClientsHttpUpdatesFromTheRegistry()
        {
            // Disposing the host at the end of the block shuts the client down.
            using (var host = new UpdateClientHost())
            {
                // The base64 text is URI-escaped because it may contain +, / or =, which would be
                // misread in a query string.
                var url = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(RegistryServers.Url + "pub/")));
                // Sends a raw HTTP/1.0 request to the client and parses the JSON body of its
                // reply.
                var reply = Newtonsoft.Json.Linq.JObject.Parse(host.Http($"GET /updateplugin/SelreRaOperationExecuteTask?update_url={url} HTTP/1.0\r\n\r\n"));

                Assert.Equal((0, "Обновление сертификатов и списков отзывов завершено"), ((int)reply["Success"], (string)reply["Message"]));
                // Both published certificates are reported as installed.
                Assert.Contains("Установлено сертификатов - 2", (string)reply["Data"]);
                Assert.Contains("Test CA Two", File.ReadAllText(Path.Combine(host.Dir, "plugins", "cryptoServer", "TSLExt.1.0.xml")));
                Assert.Contains("<Version>2</Version>", File.ReadAllText(Path.Combine(host.Dir, "plugins", "cryptoServer", "CheckConfig.xml")));
            }
        }
    }

    /// <summary>
    /// UpdatePlugin in LDAP mode: the client's own OnCallPluginMethod answers it, with SyncPlugin (SyncDirectory, slapd) loaded
    /// </summary>
    public class UpdatePluginLdapTests : IClassFixture<SyncDirectory>
    {
        /// <summary>
        /// xUnit's class fixture gives every test in this class the same directory instance.
        /// </summary>
        private readonly SyncDirectory _dir;

        public UpdatePluginLdapTests(SyncDirectory directory)
        {
            _dir = directory;
        }

        [Fact]
        public void MenuItemInLdapModeInstallsTheIssuerAndCrlOfMyCertificateFromTheDirectory()
        {
            // Putting the user's certificate into My lets the plugin find that certificate's
            // issuer and CRL in the directory.
            var user = new X509Certificate2(Path.Combine(_dir.Work, "user.der"));
            var my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            my.Add(user);
            var balloons = new List<string>();
            var plugin = new UpdatePlugin.UpdatePlugin();
            plugin.VisualDelegate.ShowBaloonTip += (title, message, icon, timeout) => balloons.Add(message);
            // No updateUrl is given here, unlike the registry tests.
            plugin.OnStart(new Dictionary<string, object> { ["useSchedule"] = "False" });
            plugin.AfterStart();
            var manager = System.Reflection.Assembly.LoadFrom(Path.Combine(OutTree.Root, "Crypto+DE.exe")).GetType("CrClient.CrManager");
            // The handler is bound to a manager instance made without running its constructor, so
            // the client's OnCallPluginMethod answers the plugin's calls.
            plugin.ActionDelegate.CallPluginMethod += (ActionDelegate.CallPluginMethodHandler)Delegate.CreateDelegate(typeof(ActionDelegate.CallPluginMethodHandler),
                System.Runtime.Serialization.FormatterServices.GetUninitializedObject(manager), "OnCallPluginMethod");
            // MandatoryAction runs only after the handler is attached, so calls made from it
            // already reach the client's handler.
            plugin.MandatoryAction();
            try
            {
                plugin.GetToolStripItems()[0].OnClick(null, EventArgs.Empty);

                Assert.Equal("Обновление сертификатов и CRL из ldap-каталога успешно завершено.", balloons.Last());
                foreach (var (name, file) in new[] { (StoreName.CertificateAuthority, "sub.der"), (StoreName.Root, "root.der") })
                {
                    var store = new X509Store(name, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    var certificate = new X509Certificate2(Path.Combine(_dir.Work, file));
                    // Single requires the certificate to be installed exactly once; it is then
                    // removed so the stores start clean next time.
                    Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false));
                    store.Remove(certificate);
                }
                var crl = File.ReadAllBytes(Path.Combine(_dir.Work, "sub.crl.der"));
                // Finds the stored CRL file by comparing its bytes and deletes it; Single throws
                // unless exactly one file matches.
                File.Delete(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "CA"), "*.crl")
                    .Single(f => File.ReadAllBytes(f).SequenceEqual(crl)));
            }
            finally
            {
                // Removes the user certificate even when an assertion has failed.
                my.Remove(user);
            }
        }
    }

    /// <summary>
    /// The client with CryptoServer and UpdatePlugin; its user has the signer certificate of make-test-tsl.sh with its
    /// key in My (the crypto session picks it) and its CA's CRL
    /// </summary>
    public sealed class UpdateClientHost : ClientHost
    {
        /// <summary>
        /// The base class is given the cryptoServer and updatePlugin components to start.
        /// </summary>
        public UpdateClientHost() : base(new[] { "cryptoServer", "updatePlugin" })
        {
            var pki = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".crypto-de-tsl");
            // The Mono certificate stores inside the host's own home, so the client does not use
            // the test user's stores.
            var certs = Path.Combine(Dir, "home/.config/.mono/certs");
            // My is created before the copy; the signer certificate placed there is the one whose
            // key the crypto session picks.
            File.Copy(Path.Combine(pki, "ds.cer"), Path.Combine(Directory.CreateDirectory(Path.Combine(certs, "My")).FullName, "ds.cer"));
            File.Copy(Path.Combine(pki, "ds-ca.crl"), Path.Combine(certs, "CA", "ds-ca.crl"));
            // The key container goes into gost-containers under the host's home.
            File.Copy(Path.Combine(pki, "ds.p8"), Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "home/.config/.mono/gost-containers")).FullName, "ds.p8"));
        }
    }
}
