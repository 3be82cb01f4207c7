using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Signing with online services from the client's start (a copy of out/ with cryptoServer, its own HOME, TMPDIR and
    /// port): the test PKI with OCSP-enabled users (stubs/online/make-online-pki.sh), the time-stamp/OCSP/attorney
    /// stand-in (out/stubs/online/OnlineServices.exe) and a GOST-signed TSL served by python3 -m http.server.
    /// </summary>
    public sealed class OnlineHost : IDisposable
    {
        /// <summary>
        /// The attorneys.json record below carries this id, and
        /// PowerOfAttorneyIsCheckedBeforeSigning passes it back as mchdUid.
        /// </summary>
        public const string PoaId = "0f5e9b1c-1d2e-4c3b-9a8f-000000000001";
        /// <summary>
        /// A new GUID per fixture, so HOME, the PKI and every client copy are separate from other
        /// runs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each port comes from FreePort, so it is free only at the moment it is picked.
        /// </summary>
        public readonly int Port = FreePort(), ServicesPort = FreePort(), TslPort = FreePort();
        public readonly string OcspSerial, RevokedSerial, QualifiedSerial;
        private readonly Process[] _servers;
        private Process _client;

        public OnlineHost()
        {
            var home = Directory.CreateDirectory(Path.Combine(Dir, "home")).FullName;
            var pki = Directory.CreateDirectory(Path.Combine(Dir, "pki")).FullName;
            var tsl = Directory.CreateDirectory(Path.Combine(Dir, "tsl")).FullName;
            X509CertificateEntry[] chain;
            using (var stream = File.OpenRead(Path.Combine(OutTree.Root, "..", "CrClient", "Resources", "localhost.pfx")))
                chain = new Pkcs12Store(stream, "<pfx-password>".ToCharArray()).GetCertificateChain("localhost");
            // chain[1] goes to Mono's CA store and chain[2] to its Trust store under this HOME, so
            // only processes started with this HOME see them.
            File.WriteAllBytes(Directory.CreateDirectory(Path.Combine(home, ".config/.mono/certs/CA")).FullName + "/lh.cer", chain[1].Certificate.GetEncoded());
            File.WriteAllBytes(Directory.CreateDirectory(Path.Combine(home, ".config/.mono/certs/Trust")).FullName + "/lh.cer", chain[2].Certificate.GetEncoded());
            // The online script runs second, over the same pki directory.
            Run("bash", $"../stubs/testpki/make-test-pki.sh \"{pki}\"", home);
            // The script prints lines such as "ocsp=<serial>"; the serials are read from its
            // standard output.
            var serials = Run("bash", $"../stubs/online/make-online-pki.sh \"{pki}\" {ServicesPort}", home).Split('\n');
            // First throws if a prefix is missing, which fails the fixture; Substring(5) skips the
            // 5 characters of "ocsp=" (8 for "revoked=", 10 for "qualified=").
            OcspSerial = serials.First(l => l.StartsWith("ocsp=")).Substring(5);
            RevokedSerial = serials.First(l => l.StartsWith("revoked=")).Substring(8);
            QualifiedSerial = serials.First(l => l.StartsWith("qualified=")).Substring(10);
            // The record grants only ON_NSCHFDOPPR to the OCSP user's CN; the attorney test relies
            // on any other doc type being refused.
            File.WriteAllText(Path.Combine(pki, "attorneys.json"), "[{\"poaId\":\"" + PoaId + "\",\"holder\":{\"cn\":\"Test OCSP User CryptoDE\"}," +
                "\"docTypes\":[\"ON_NSCHFDOPPR\"],\"validFrom\":\"2020-01-01T00:00:00Z\",\"validTo\":\"2099-01-01T00:00:00Z\"}]");
            // The list names qca.crt by serial number, so the qualified test depends on this exact
            // certificate.
            var ca = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(pki, "qca.crt"));
            // Version 2 is the value that the TSL tests wait for and assert.
            File.WriteAllText(Path.Combine(tsl, "TSLExt.1.0.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><АккредитованныеУдостоверяющиеЦентры>" +
                "<Дата>2026-12-10T00:00:00</Дата><Версия>2</Версия><УдостоверяющийЦентр><СтатусАккредитации><Статус>Действует</Статус>" +
                "<ДействуетС>2020-01-01T00:00:00</ДействуетС></СтатусАккредитации><ПрограммноАппаратныеКомплексы><ПрограммноАппаратныйКомплекс>" +
                "<КлючиУполномоченныхЛиц><Ключ><ИдентификаторКлюча>1</ИдентификаторКлюча><Сертификаты><ДанныеСертификата><СерийныйНомер>" +
                ca.SerialNumber + "</СерийныйНомер></ДанныеСертификата></Сертификаты></Ключ></КлючиУполномоченныхЛиц></ПрограммноАппаратныйКомплекс>" +
                "</ПрограммноАппаратныеКомплексы></УдостоверяющийЦентр></АккредитованныеУдостоверяющиеЦентры>");
            // The detached signature is written next to the list, so http.server serves both from
            // the tsl directory.
            Run("openssl", $"cms -sign -engine gost -binary -in {tsl}/TSLExt.1.0.xml -signer {pki}/gost.pem -inkey {pki}/gost.key " +
                $"-md md_gost12_256 -outform DER -out {tsl}/TSLExt.1.0.xml.sig", home);
            // The servers start only after the PKI, attorneys.json and the list exist, since they
            // read those directories.
            _servers = new[] {
                Process.Start(new ProcessStartInfo("mono", $"\"{OutTree.Root}/stubs/online/OnlineServices.exe\" \"{pki}\" {ServicesPort}") { UseShellExecute = false }),
                Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {TslPort}") { WorkingDirectory = tsl, UseShellExecute = false })
            };
            // The fixture client starts last with tslUpdateOnStartup=1, so it fetches the list
            // from TslPort at start.
            _client = Start(Port, Setting("tslUpdateOnStartup", "1") + Setting("defaultCertificate", OcspSerial)).Client;
        }

        /// <summary>
        /// One entry in the userSettings format; the value is inserted as is, so it must be valid
        /// XML text.
        /// </summary>
        public static string Setting(string name, string value) => $"<setting name=\"{name}\" serializeAs=\"String\"><value>{value}</value></setting>";

        /// <summary>Starts the client in Dir/client&lt;port&gt; (after prepare) with these CryptoServer settings</summary>
        public (string Dir, Process Client) Start(int port, string settings, Action<string> prepare = null)
        {
            var dir = Path.Combine(Dir, "client" + port);
            // Forces the lazy value before any client is started.
            _ = ClientHost.Tray.Value;
            // File.Copy does not overwrite, so each port needs its own new client directory.
            foreach (var sub in new[] { "", "lib", "plugins/cryptoServer" })
                foreach (var file in Directory.GetFiles(Path.Combine(OutTree.Root, sub)))
                    File.Copy(file, Path.Combine(Directory.CreateDirectory(Path.Combine(dir, sub)).FullName, Path.GetFileName(file)));
            // prepare runs after the copy and before the config is written, so it can replace
            // copied files.
            prepare?.Invoke(dir);
            string hash;
            using (var sha1 = SHA1.Create())
                hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes("file://" + Path.Combine(dir, "Crypto+DE.exe"))).Select(b => b.ToString("x2")));
            var section = "System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            File.WriteAllText(Directory.CreateDirectory(Path.Combine(Dir, "home/.local/share/Crypto+DE/Crypto+DE.exe_Url_" + hash)).FullName + "/user.config",
                "<configuration><configSections><sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, " +
                $"Culture=neutral, PublicKeyToken=b77a5c561934e089\"><section name=\"CryptoServer.Properties.Settings\" type=\"{section}\" " +
                "allowExeDefinition=\"MachineToLocalUser\" requirePermission=\"false\" /></sectionGroup></configSections><userSettings>" +
                $"<CrClient.Properties.Settings>{Setting("port", port.ToString())}</CrClient.Properties.Settings><CryptoServer.Properties.Settings>" +
                Setting("tspUrl", $"http://127.0.0.1:{ServicesPort}/tsp") + Setting("attorneyServiceAddress", $"http://127.0.0.1:{ServicesPort}") +
                Setting("tslUrl", $"http://127.0.0.1:{TslPort}/TSLExt.1.0.xml") + settings + "</CryptoServer.Properties.Settings></userSettings></configuration>");
            var info = new ProcessStartInfo("mono", "Crypto+DE.exe") { WorkingDirectory = dir, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HOME is shared so every client finds the Mono certificates placed in the
            // constructor.
            info.EnvironmentVariables["HOME"] = Path.Combine(Dir, "home");
            // TMPDIR is per client, so temporary files of two clients do not mix.
            info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(dir, "tmp")).FullName;
            var client = Process.Start(info);
            // Waits up to 120 × 500 ms = 60 s for the port to accept; on timeout it returns
            // anyway, and later calls fail.
            for (var i = 0; i < 120; i++, Thread.Sleep(500))
                try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { }
            return (dir, client);
        }

        /// <summary>
        /// port 0 means the fixture client; without a body it sends a GET, otherwise a POST.
        /// </summary>
        public JObject Call(string action, JObject body = null, int port = 0)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                var url = $"http://127.0.0.1:{(port == 0 ? Port : port)}/cryptoserver/{action}";
                return JObject.Parse(body == null ? web.DownloadString(url) : web.UploadString(url, body.ToString()));
            }
        }

        /// <summary>
        /// systemId carries the serial, so each certificate gets its own system.
        /// </summary>
        public string Init(string serial) => (string)Call($"init?systemId=t{serial}&useDefault=true&verifyOnlyGost=false&defaultCertificate={serial}")["Data"]["sessionId"];

        /// <summary>
        /// Scripts are given paths relative to OutTree.Root, which is the working directory here.
        /// </summary>
        private static string Run(string exe, string args, string home)
        {
            var info = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = OutTree.Root };
            info.EnvironmentVariables["HOME"] = home;
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system choose; the listener is stopped before the port is
        /// returned.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Clients started by tests are not in this list; those tests kill them themselves.
            foreach (var process in _servers.Append(_client).Where(p => !p.HasExited))
                process.Kill();
            // Gives killed processes time to release files before the directory is deleted.
            Thread.Sleep(500);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class OnlineServicesTests : IClassFixture<OnlineHost>
    {
        private const string Content = "aGVsbG8=";
        private readonly OnlineHost _host;

        public OnlineServicesTests(OnlineHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Escaped because base64 may hold '+', '/' and '='.
        /// </summary>
        private JObject Sign(string session, string format, string more = "") =>
            _host.Call($"signdata?contentType=0&content={Uri.EscapeDataString(Content)}&signFormat={format}&sessionId={session}{more}");

        [Fact]
        public void CadesTCAndXLongAreSignedAndVerifiedWithTimeStampAndOcsp()
        {
            var session = _host.Init(_host.OcspSerial);
            // All three formats must carry a time stamp from the test TSA; only format 23 is
            // checked for an OCSP response.
            foreach (var format in new[] { 1, 3, 23 })
            {
                var signature = Sign(session, format.ToString());
                Assert.True((int)signature["Success"] == 0, signature.ToString());
                var report = _host.Call("verifydata", new JObject { ["sessionId"] = session, ["content"] = Content, ["contentType"] = "0",
                    ["signature"] = signature["Data"], ["resultFormat"] = "15" });
                var result = report["Data"]["result"]["signatures"][0];
                Assert.Equal(format, (int)result["sign_format"]);
                Assert.Equal(0, (int)result["signature_status"]);
                Assert.Equal("CN=Test TSA CryptoDE", (string)result["cades"]["signature_timestamp"]["certificate"]["subject"][0]);
                if (format == 23)
                {
                    Assert.Equal(0, (int)result["cades"]["ocsp"][0]["response_status"]);
                    Assert.Equal("CN=Test OCSP Responder CryptoDE", (string)result["cades"]["ocsp"][0]["service_id"]);
                }
            }
        }

        [Fact]
        public void CertificateRevokedByOcspIsRefused()
        {
            // Init succeeds for the revoked certificate; the refusal comes at signing, from the
            // OCSP answer.
            var res = Sign(_host.Init(_host.RevokedSerial), "3");
            Assert.Equal(-1, (int)res["Success"]);
            Assert.Contains("Ответ OCSP - сертификат отозван", (string)res["Message"]);
        }

        [Fact]
        public void PowerOfAttorneyIsCheckedBeforeSigning()
        {
            var session = _host.Init(_host.OcspSerial);
            // The same session is refused when only the doc type differs from the attorney record.
            Assert.Equal(0, (int)Sign(session, "0", $"&mchdUid={OnlineHost.PoaId}&mchdDocType=ON_NSCHFDOPPR")["Success"]);
            var refused = Sign(session, "0", $"&mchdUid={OnlineHost.PoaId}&mchdDocType=ON_OTHER");
            Assert.Equal(-1, (int)refused["Success"]);
            Assert.Contains("AUTHORITY_NOT_GRANTED", (string)refused["Message"]);
        }

        [Fact]
        public void TrustedListIsUpdatedAtStartAlsoWhenNoneWasLoaded()
        {
            // the first client had list version 1; this one an unreadable list (first install)
            var port = OnlineHost.FreePort();
            // The prepare step empties the list file before the second client starts.
            var (_, client) = _host.Start(port, OnlineHost.Setting("tslUpdateOnStartup", "1") + OnlineHost.Setting("defaultCertificate", _host.OcspSerial),
                d => File.WriteAllText(Path.Combine(d, "plugins/cryptoServer/TSLExt.1.0.xml"), ""));
            try
            {
                // Each client gets up to 60 × 500 ms = 30 s to reach version 2.
                foreach (var at in new[] { _host.Port, port })
                {
                    string version = null;
                    for (var i = 0; i < 60 && version != "2"; i++, Thread.Sleep(500))
                        version = (string)_host.Call("getQualifiedVersions", null, at)["tsl"];
                    Assert.Equal("2", version);
                }
            }
            finally
            {
                // Dispose does not know this client, so it is killed here.
                client.Kill();
            }
        }

        [Fact]
        public void QualifiedCertificateIsCheckedAgainstTheLoadedList()
        {
            // the list loaded at start (version 2) names the qualified CA
            for (var i = 0; i < 60 && (string)_host.Call("getQualifiedVersions")["tsl"] != "2"; i++)
                Thread.Sleep(500);
            var session = (string)_host.Call($"init?systemId=q&useDefault=true&verifyOnlyGost=false&checkQualifiedMode=1&defaultCertificate={_host.QualifiedSerial}")["Data"]["sessionId"];
            Assert.Equal(0, (int)_host.Call($"CurrentCertificate?sessionId={session}")["chain"][0]["qualified_status"]["result"]);
            // an RSA user's certificate from a CA not in the list, verified in that session
            var report = _host.Call("verifydata", new JObject { ["sessionId"] = session, ["content"] = Content, ["contentType"] = "0",
                ["signature"] = Sign(_host.Init(_host.OcspSerial), "0")["Data"], ["resultFormat"] = "15" });
            var refused = report["Data"]["result"]["signatures"][0]["chain"][0]["qualified_status"];
            Assert.Equal(-1, (int)refused["result"]);
            Assert.Contains("Алгоритм (1.2.840.113549.1.1.11) не соответствует требованиям", refused.ToString());
            Assert.Contains("не найден в перечне аккредитованных УЦ (версия #2", refused.ToString());
        }

        [Fact]
        public void IntegrityCheckReportsAChangedFile()
        {
            // tslUpdateOnStartup=0 keeps the list download out of this client's start.
            var (dir, client) = _host.Start(OnlineHost.FreePort(), OnlineHost.Setting("checkIntegrity", "True") + OnlineHost.Setting("tslUpdateOnStartup", "0"), d =>
            {
                foreach (var folder in new[] { d, Path.Combine(d, "plugins/cryptoServer") })
                    File.WriteAllLines(Path.Combine(folder, "files.crph"), Directory.GetFiles(folder).Where(f => !f.EndsWith(".crph"))
                        .Select(f => Path.GetFileName(f) + "|" + Encoding.UTF8.GetString(Convert.FromBase64String(
                            SelreRa.Securty.ScrtUtils.CalcHash(File.ReadAllBytes(f), "1.2.643.7.1.1.2.2", out _)))));
                File.AppendAllText(Path.Combine(d, "plugins/cryptoServer/verify.xsl"), "<!-- changed -->");
            });
            var log = Path.Combine(dir, "logs", "Crypto+DE.log");
            var text = "";
            // The log is polled for up to 30 s; it may not exist yet.
            for (var i = 0; i < 60 && !text.Contains("не является корректным"); i++, Thread.Sleep(500))
                text = File.Exists(log) ? File.ReadAllText(log) : "";
            client.Kill();
            Assert.Contains("verify.xsl плагина cryptoserver не является корректным", text);
            Assert.DoesNotContain("CryptoServer.dll плагина cryptoserver не является", text);
        }
    }
}
