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
    /// UpdatePlugin (010) as the client starts it, reading the registry DownloadPlugin published (RegistryServers) from
    /// its update server (python3 -m http.server on 127.0.0.1) into Mono's certificate stores of the current user.
    /// </summary>
    public class UpdatePluginTests
    {
        private static readonly string Pki = Path.Combine(RegistryServers.Root, "src");
        private readonly UpdatePlugin.UpdatePlugin _plugin = new UpdatePlugin.UpdatePlugin();
        private readonly List<string> _balloons = new List<string>();

        public UpdatePluginTests()
        {
            RegistryServers.Publish();
            _plugin.VisualDelegate.ShowBaloonTip += (title, message, icon, timeout) => _balloons.Add(message);
            // the client answers TryGetAppParameter (CheckPlugin "syncplugin"): no sync plugin, registry mode
            _plugin.ActionDelegate.CallPluginMethod += (plugin, method, parameters) => false;
            _plugin.OnStart(new Dictionary<string, object> { ["updateUrl"] = RegistryServers.Url + "pub/", ["useSchedule"] = "False" });
            _plugin.AfterStart();
            _plugin.MandatoryAction();
        }

        private static X509Certificate2 Find(StoreName name, string pem)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            var certificate = new X509Certificate2(Path.Combine(Pki, pem));
            return store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
        }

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
            _plugin.GetToolStripItems()[0].OnClick(null, EventArgs.Empty);

            Assert.Contains("Обновление сертификатов и CRL из реестра успешно завершено", _balloons.Last());
            Assert.NotNull(Find(StoreName.Root, "one.pem"));
            Assert.NotNull(Find(StoreName.CertificateAuthority, "two.pem"));
            var crls = Mono.Security.X509.X509StoreManager.CurrentUser.IntermediateCA.Crls.Cast<Mono.Security.X509.X509Crl>();
            Assert.Contains(crls, crl => crl.IssuerName.Contains("Test CA One"));
            var cryptoServer = Path.Combine(Path.GetDirectoryName(typeof(UpdatePlugin.UpdatePlugin).Assembly.Location), "..", "cryptoServer");
            Assert.Contains("Test CA Two", File.ReadAllText(Path.Combine(cryptoServer, "TSLExt.1.0.xml")));
        }

        [Fact]
        public void WebFunctionWithBrokenSignatureIsRefused()
        {
            var broken = Directory.CreateDirectory(Path.Combine(RegistryServers.Root, "broken")).FullName;
            File.WriteAllText(Path.Combine(broken, "RegistryIndex.xml"),
                File.ReadAllText(Path.Combine(RegistryServers.Published, "RegistryIndex.xml")).Replace("<TslId>2</TslId>", "<TslId>3</TslId>"));
            var url = Convert.ToBase64String(Encoding.UTF8.GetBytes(RegistryServers.Url + "broken/"));

            var result = (CrResult)_plugin.OnExecute(CrPlugin.SelreRaOperationEnum.SelreRaOperationExecuteTask,
                new Dictionary<string, string> { ["updateUrl"] = url }, true);

            Assert.Equal(-1, result.Success);
            Assert.StartsWith("Обновление сертификатов и CRL невозможно. Проверка ЭП не пройдена", result.Message);
        }
    }
}
