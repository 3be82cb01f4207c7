/*
 * Tests the CryptoServer plugin two ways. In process, it is started as the client starts a plugin
 * and called through CryptoDelegate; out of process, a ClientHost copy of the client carries it
 * and is reached over HTTP. CryptoServerFixture builds the test PKI with a shell script into a
 * shared temp folder and the current HOME's Mono stores, starts the server once, and selects
 * certificate serial 1000. Each test instance then opens its own session through Init. Calls
 * return CrResult values whose Success is 0 or -1, with JSON or base64 text in Data, and several
 * tests read or change the server's saved settings through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using CrPluginAPI;
using CrPluginAPI.Implementation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CryptoServer started as the client starts a plugin and reached as the plugins reach it (CryptoDelegate),
    /// with the test PKI of stubs/testpki (RSA user "Test User CryptoDE", serial 1000, and a GOST user certificate)
    /// in the current user's Mono stores.
    /// </summary>
    public class CryptoServerFixture
    {
        /// <summary>
        /// A fixed path, so the in-process fixture and CryptoServerHost both use the same generated
        /// PKI files.
        /// </summary>
        public static readonly string Pki = Path.Combine(Path.GetTempPath(), "cryptoserver-tests-pki");
        public readonly CryptoDelegate Crypto;

        public CryptoServerFixture()
        {
            // The test PKI goes into the real HOME's stores, because the server runs inside the
            // test process.
            MakePki(Environment.GetEnvironmentVariable("HOME"));
            // OnStart is followed by AfterStart, the order in which the client starts a plugin;
            // the delegate is created only after both.
            var server = new CryptoServer.CryptoServer();
            server.OnStart(null);
            server.AfterStart();
            Crypto = new CryptoDelegate(typeof(CryptoServerFixture));
            // Serial 1000 is the RSA test user, and it signs in every later call that does not
            // choose another certificate.
            Crypto.SetCertificate("1000");
        }

        /// <summary>The test PKI in the Mono stores of the given home folder</summary>
        public static void MakePki(string home)
        {
            // The script is found relative to out/ and receives the PKI folder as its only
            // argument.
            var script = Path.Combine(OutTree.Root, "..", "stubs", "testpki", "make-test-pki.sh");
            var info = new ProcessStartInfo("bash", $"\"{script}\" \"{Pki}\"") { UseShellExecute = false };
            // HOME is overridden only for the script, so it fills the Mono stores of the given
            // home rather than those of the test process.
            info.EnvironmentVariables["HOME"] = home;
            Process.Start(info).WaitForExit();
        }

        /// <summary>
        /// With useDefault true, the session uses the default certificate. Any failure stops the
        /// test with the server's message and data, and on success the session id is read from the
        /// Data JSON.
        /// </summary>
        public string Init()
        {
            var res = Crypto.CryptoInit(Args("systemId", "tests", "useDefault", "true", "verifyOnlyGost", "false"));
            Assert.True(res.Success == 0, res.Message + " " + res.Data);
            return (string)JObject.Parse(res.Data)["sessionId"];
        }

        /// <summary>
        /// Turns alternating keys and values into a dictionary: Args("a", "1", "b", "2") gives a =
        /// 1 and b = 2. A repeated key keeps its last value, and an odd count throws on the last
        /// key.
        /// </summary>
        public static Dictionary<string, string> Args(params string[] pairs)
        {
            var args = new Dictionary<string, string>();
            for (var i = 0; i < pairs.Length; i += 2)
                args[pairs[i]] = pairs[i + 1];
            return args;
        }

        /// <summary>
        /// For example, B64("hello") is "aGVsbG8=", the same content the HTTP tests send with its =
        /// escaped as %3D.
        /// </summary>
        public static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets a fresh session from Init on
    /// the one shared server.
    /// </summary>
    public class CryptoServerTests : IClassFixture<CryptoServerFixture>
    {
        private static readonly string Content = CryptoServerFixture.B64("signed text");
        private readonly CryptoServerFixture _fx;
        private readonly CryptoDelegate _crypto;
        private readonly string _session;

        public CryptoServerTests(CryptoServerFixture fx)
        {
            _fx = fx;
            _crypto = fx.Crypto;
            _session = fx.Init();
        }

        /// <summary>
        /// The instance's session id is set last, so it replaces any sessionId passed in the pairs.
        /// </summary>
        private Dictionary<string, string> Args(params string[] pairs)
        {
            var args = CryptoServerFixture.Args(pairs);
            args["sessionId"] = _session;
            return args;
        }

        /// <summary>
        /// Passes the result through only when Success is 0; otherwise the assertion shows Message
        /// and Data.
        /// </summary>
        private static CrResult Ok(CrResult res)
        {
            Assert.True(res.Success == 0, res.Message + " " + res.Data);
            return res;
        }

        [Fact]
        public void InitCheckAndKillASession()
        {
            // Data reports isAlive as 1 and the certificate the session signs with, serial 1000.
            var alive = JObject.Parse(Ok(_crypto.CheckSession(_session)).Data);
            Assert.Equal(1, (int)alive["isAlive"]);
            Assert.Equal("1000", (string)alive["certificateNumber"]);

            // After the kill, the same session id is not an error: CheckSession still succeeds but
            // reports isAlive 0.
            Ok(_crypto.KillSession(Args("systemId", "tests")));
            Assert.Equal(0, (int)JObject.Parse(Ok(_crypto.CheckSession(_session)).Data)["isAlive"]);
        }

        [Fact]
        public void InitParametersAreUndoneWhenNoCloudCertificateIsChosen()
        {
            // A throwaway cloud service listens on a free port. The certificate dialog is answered
            // Cancel beforehand, so the init call does not block on it.
            var port = OnlineHost.FreePort();
            using (var service = CloudHost.StartService(port))
            {
                SelreRaTests.Answer("SelectCloudCertificateForm", System.Windows.Forms.DialogResult.Cancel);
                _crypto.CryptoInit(CryptoServerFixture.Args("systemId", "tests", "useCloudSign", "true",
                    "cloudServer", $"http://127.0.0.1:{port}/", "cloudLogin", "cloud", "cloudPassword", "secret"));
                service.Kill();
            }
            // The settings singleton is read after the init, so this checks that the cancelled
            // choice undid the useCloudSign value the init had set.
            Assert.False((bool)Settings["useCloudSign"]);
        }

        [Fact]
        public void CheckWithoutSessionIdGetsTheCodesError()
        {
            // A null session id gets Success -1 and the server's missing-session message.
            var res = _crypto.CheckSession(null);
            Assert.Equal(-1, res.Success);
            Assert.Contains("не был передан идентификатор сессии", res.Message);
        }

        [Fact]
        public void OperationWithUnknownSessionAsksForInit()
        {
            // An unknown session id also gets -1, with a message asking for initialization.
            var res = _crypto.Sign(CryptoServerFixture.Args("sessionId", "nope", "content", Content, "contentType", "0"));
            Assert.Equal(-1, res.Success);
            Assert.Contains("Выполните инициализацию", res.Message);
        }

        [Fact]
        public void SignThenVerifyGivesTheReportAndTheProtocol()
        {
            // The report holds result.signatures[0].signature_status, 0 for a valid signature.
            // With saveProtocol, it also holds a base64 HTML protocol that names the signer.
            var signature = Ok(_crypto.Sign(Args("content", Content, "contentType", "0", "signFormat", "0"))).Data;
            var report = JObject.Parse(Ok(_crypto.Verify(Args("content", Content, "contentType", "0", "signature", signature,
                "resultFormat", "15", "saveProtocol", "true"))).Data);

            Assert.Equal(0, (int)report["result"]["signatures"][0]["signature_status"]);
            Assert.Contains("Test User CryptoDE", report.ToString());
            var html = Encoding.UTF8.GetString(Convert.FromBase64String((string)report["protocol"]));
            Assert.Contains("Протокол проверки ЭП", html);
            Assert.Contains("Владелец: CN=Test User CryptoDE", html);
        }

        [Fact]
        public void VerifyOfChangedContentFails()
        {
            var signature = Ok(_crypto.Sign(Args("content", Content, "contentType", "0"))).Data;
            var report = JObject.Parse(Ok(_crypto.Verify(Args("content", CryptoServerFixture.B64("other text"),
                "contentType", "0", "signature", signature, "resultFormat", "15"))).Data);
            // The same signature checked against different content gives signature_status -1,
            // while the call itself still succeeds.
            Assert.Equal(-1, (int)report["result"]["signatures"][0]["signature_status"]);
        }

        [Fact]
        public void EncryptThenDecryptGivesTheInputBack()
        {
            // The recipient is the test user's certificate, whose key the server holds, so it can
            // decrypt what it encrypts here.
            var recipient = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(CryptoServerFixture.Pki, "user.cer")));
            var encrypted = Ok(_crypto.Encrypt(Args("content", Content, "contentType", "0", "certificates", recipient))).Data;
            // Decrypt returns the plain data in the same base64 form it was given, so it equals
            // Content exactly.
            Assert.Equal(Content, Ok(_crypto.Decrypt(Args("content", encrypted, "contentType", "0"))).Data);
        }

        [Fact]
        public void FilesAreDecryptedAndVerifiedOnDiskAndAFailedSaveIsAnError()
        {
            // Each run uses a new temp folder, so files left from earlier runs cannot collide.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var recipient = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(CryptoServerFixture.Pki, "user.cer")));
            File.WriteAllText(Path.Combine(dir, "doc.txt.enc"), Ok(_crypto.Encrypt(Args("content", Content, "contentType", "0", "certificates", recipient))).Data);
            var signature = Ok(_crypto.Sign(Args("content", Content, "contentType", "0"))).Data;
            // Here contentType 2 goes with content that is the base64 of a file path. With
            // saveOnDisk, the decrypted data is written beside the file without its .enc ending,
            // as doc.txt.
            var report = JObject.Parse(Ok(_crypto.DecryptVerify(Args("content", CryptoServerFixture.B64(Path.Combine(dir, "doc.txt.enc")), "contentType", "2",
                "signature", signature, "saveOnDisk", "true", "resultFormat", "15"))).Data);
            Assert.Equal(0, (int)report["result"]["signatures"][0]["signature_status"]);
            Assert.Equal("signed text", File.ReadAllText(Path.Combine(dir, "doc.txt")));

            // A directory now occupies doc.txt.enc.enc, the path where encrypting doc.txt.enc with
            // saveOnDisk would write. The save fails, and Encrypt must report -1 rather than
            // success.
            Directory.CreateDirectory(Path.Combine(dir, "doc.txt.enc.enc"));
            var res = _crypto.Encrypt(Args("content", CryptoServerFixture.B64(Path.Combine(dir, "doc.txt.enc")), "contentType", "2",
                "saveOnDisk", "true", "certificates", recipient));
            Assert.Equal(-1, res.Success);
        }

        [Fact]
        public void HashIsCreatedAndChecked()
        {
            // VerifyHash answers in Data with the text "True" or "False"; a mismatch is not an
            // error, so the second check reads Data without requiring Success 0.
            var hash = Ok(_crypto.CalcHash(Args("content", Content, "contentType", "0", "hashAlgorithm", "1.2.643.7.1.1.2.2"))).Data;
            Assert.Equal("True", Ok(_crypto.VerifyHash(Args("content", Content, "contentType", "0",
                "hashAlgorithm", "1.2.643.7.1.1.2.2", "hashValue", hash))).Data);
            Assert.Equal("False", _crypto.VerifyHash(Args("content", CryptoServerFixture.B64("other"), "contentType", "0",
                "hashAlgorithm", "1.2.643.7.1.1.2.2", "hashValue", hash)).Data);
        }

        [Fact]
        public void XmlIsSignedAndVerifiedPlainAndSmev()
        {
            // The SMEV variant needs the reference "#body" and the target node name, each base64
            // like the content.
            var plain = Ok(_crypto.SignXml(Args("content", CryptoServerFixture.B64("<doc><a>1</a></doc>"), "contentType", "0"))).Data;
            var smev = Ok(_crypto.SignXmlSmev(Args("content", CryptoServerFixture.B64("<env><Body><D Id=\"body\">1</D></Body></env>"),
                "contentType", "0", "references", CryptoServerFixture.B64("#body"), "targetNode", CryptoServerFixture.B64("Body")))).Data;

            foreach (var signed in new[] { plain, smev })
            {
                var report = JObject.Parse(Ok(_crypto.VerifyXml(Args("content", signed, "contentType", "0", "resultFormat", "15"))).Data);
                Assert.Equal(0, (int)report["result"]["signatures"][0]["signature_status"]);
            }
            // The signature lands inside Body right after the referenced element, which the
            // decoded XML shows.
            Assert.Contains("<Body><D Id=\"body\">1</D><Signature", Encoding.UTF8.GetString(Convert.FromBase64String(smev)));
        }

        [Fact]
        public void CounterSignatureIsAdded()
        {
            var signature = Ok(_crypto.Sign(Args("content", Content, "contentType", "0"))).Data;
            // signatureNumber 1 picks the first signature in the given CMS to countersign.
            var countersigned = Ok(_crypto.CounterSign(Args("content", Content, "contentType", "0", "signature", signature,
                "signatureNumber", "1", "signFormat", "0"))).Data;
            // The check asks only that the result be more than 200 bytes longer than the original
            // signature, not for an exact size.
            Assert.True(Convert.FromBase64String(countersigned).Length > Convert.FromBase64String(signature).Length + 200);
        }

        [Fact]
        public void CurrentCertificateAndSignatureType()
        {
            Assert.Contains("Test User CryptoDE", Ok(_crypto.GetCurrentCertificate(Args())).Data);

            // IsAttachedSignature takes a file path rather than content, so each signature is
            // written to a temp file before it is checked.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, Ok(_crypto.Sign(Args("content", Content, "contentType", "0", "attached", "false"))).Data);
            Assert.Equal("False", Ok(_crypto.IsAttachedSignature(Args("signature", file))).Data);
            File.WriteAllText(file, Ok(_crypto.Sign(Args("content", Content, "contentType", "0", "attached", "true"))).Data);
            Assert.Equal("True", Ok(_crypto.IsAttachedSignature(Args("signature", file))).Data);
        }

        [Fact]
        public void CertificateIsChosenAndSetAsDefault()
        {
            // The chooser's answer in Data is a base64 DER certificate, which is parsed here to
            // read its subject.
            var gostSerial = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                Path.Combine(CryptoServerFixture.Pki, "gost.cer")).SerialNumber;
            var chosen = Ok(_crypto.ChooseCertificate(CryptoServerFixture.Args("excludedCertificate", gostSerial, "titleDialog", "t",
                "revocationFlag", "2", "revocationMode", "1", "verificationFlag", "0", "checkQualifiedMode", "0", "finalResult", "false"))).Data;
            Assert.Contains("Test GOST User CryptoDE", new System.Security.Cryptography.X509Certificates.X509Certificate2(
                Convert.FromBase64String(chosen)).Subject);

            // SetLatestCertificate saves a new defaultCertificate serial; the store lookup below
            // finds the certificate with that serial in the current user's My store.
            _crypto.SetLatestCertificate();
            using (var my = new System.Security.Cryptography.X509Certificates.X509Store("My"))
            {
                // the newest certificate of the store, not older than the test PKI's GOST user
                my.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                var latest = my.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySerialNumber, ReadDefault(), false)[0];
                Assert.True(latest.NotBefore >= new System.Security.Cryptography.X509Certificates.X509Certificate2(
                    Path.Combine(CryptoServerFixture.Pki, "gost.cer")).NotBefore);
            }
            // The default goes back to serial 1000, so later tests again sign with the RSA user.
            _crypto.SetCertificate("1000");
            Assert.Equal("1000", ReadDefault());
        }

        private static string ReadDefault() => (string)Settings["defaultCertificate"];

        /// <summary>
        /// Reflection reaches the server's generated Settings.Default, the same instance the server
        /// reads and writes in this process.
        /// </summary>
        private static System.Configuration.ApplicationSettingsBase Settings => (System.Configuration.ApplicationSettingsBase)typeof(CryptoServer.CryptoServer)
            .Assembly.GetType("CryptoServer.Properties.Settings").GetProperty("Default").GetValue(null);

        [Fact]
        public void TrayItemInstallsTheTrustedListWhenNoneIsLoaded()
        {
            // the list served at tslUrl is signed with the test PKI's GOST key; an unreadable list leaves none loaded
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tsl-" + Guid.NewGuid().ToString("N"))).FullName;
            // The list carries version 2, which the success balloon must report; the empty file is
            // the unreadable list.
            File.WriteAllText(Path.Combine(dir, "TSLExt.1.0.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><АккредитованныеУдостоверяющиеЦентры>" +
                "<Дата>2026-12-10T00:00:00</Дата><Версия>2</Версия></АккредитованныеУдостоверяющиеЦентры>");
            File.WriteAllText(Path.Combine(dir, "unreadable.xml"), "");
            // openssl makes a detached DER signature with the GOST engine and key, and writes it
            // beside the list with a .sig suffix.
            Process.Start("openssl", $"cms -sign -engine gost -binary -in {dir}/TSLExt.1.0.xml -signer {CryptoServerFixture.Pki}/gost.pem " +
                $"-inkey {CryptoServerFixture.Pki}/gost.key -md md_gost12_256 -outform DER -out {dir}/TSLExt.1.0.xml.sig").WaitForExit();
            var port = OnlineHost.FreePort();
            // The HTTP server serves the folder holding the list and its signature; the wait lasts
            // until the port accepts connections.
            var http = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port}") { WorkingDirectory = dir, UseShellExecute = false });
            RegistryServers.WaitFor(() => SyncDirectory.Listens(port), 10);
            var server = new CryptoServer.CryptoServer();
            var balloons = new List<string>();
            // Every balloon message is collected, so the test can wait for the update's outcome.
            server.VisualDelegate.ShowBaloonTip += (title, message, icon, timeout) => balloons.Add(message);
            // Loading the unreadable list must throw; per the comment above, it leaves the server
            // with no list loaded.
            Assert.ThrowsAny<Exception>(() => server.OnExecute(CrPlugin.SelreRaOperationEnum.loadConfigFiles,
                CryptoServerFixture.Args("tslPath", Path.Combine(dir, "unreadable.xml"), "qualConfigPath", dir, "lock", "true"), false));
            Settings["tslUrl"] = $"http://127.0.0.1:{port}/TSLExt.1.0.xml";
            try
            {
                // Clicking the tray item whose text starts with the update prefix runs the update,
                // which reports its result by balloon.
                server.GetToolStripItems().First(i => i.Text.StartsWith("Обновление реестра")).OnClick(null, EventArgs.Empty);
                // Waits up to 60 × 500 ms for either the success balloon or a failure balloon; the
                // assertion below then requires the success text.
                for (var i = 0; i < 60 && !balloons.Any(b => b.Contains("Обновление реестра аккредитованных УЦ выполнено") || b.Contains("Не удалось")); i++)
                    Thread.Sleep(500);
                Assert.Contains("Обновление реестра аккредитованных УЦ выполнено, текущая версия: 2", string.Join("\n", balloons));
                // installed beside the plugin (in the test run: its shadow copy)
                Assert.Contains("<Версия>2</Версия>", File.ReadAllText(Path.Combine(Path.GetDirectoryName(server.GetType().Assembly.Location), "TSLExt.1.0.xml")));
            }
            finally
            {
                // The HTTP server is killed and the lists are reloaded even when an assertion
                // fails.
                http.Kill();
                // back to the lists the server loads at its start, which UpdatePlugin's tests compare with the registry
                var own = Path.GetDirectoryName(new Uri(server.GetType().Assembly.CodeBase).LocalPath);
                server.OnExecute(CrPlugin.SelreRaOperationEnum.loadConfigFiles, CryptoServerFixture.Args("tslPath", Path.Combine(own, "TSLExt.1.0.xml"),
                    "qualConfigPath", Path.Combine(own, "CheckConfig.xml"), "lock", "true"), false);
            }
        }

        [Fact]
        public void CertificateRequestIsPkcs10()
        {
            // The operation goes straight to a fresh server instance, so the request is made
            // without a session.
            var server = new CryptoServer.CryptoServer();
            var res = Ok((CrResult)server.OnExecute(CrPlugin.SelreRaOperationEnum.requestCertificate, CryptoServerFixture.Args(
                "subject", CryptoServerFixture.B64("CN=Request Test, C=RU"),
                "provider", "Crypto-Pro GOST R 34.10-2012 Cryptographic Service Provider"), false));
            // BouncyCastle parses the base64 request from Data, and a malformed PKCS#10 would
            // throw here.
            var request = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(
                Convert.FromBase64String((string)JObject.Parse(res.Data)["request"]));
            Assert.Contains("CN=Request Test", request.GetCertificationRequestInfo().Subject.ToString());
        }

        [Fact]
        public void InformationQueries()
        {
            // The CRL is passed as base64 bytes; the Issuer in the answer is the test CA's name in
            // the PKI.
            var crl = JObject.Parse(Ok(_crypto.GetCrlData(CryptoServerFixture.Args("key", "test", "saveFolder", Path.GetTempPath(),
                "buf", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(CryptoServerFixture.Pki, "ca.crl"))),
                "targetPath", Path.GetTempPath()))).Data);
            Assert.Equal("C=RU, O=Test PKI, CN=Test CA CryptoDE", (string)crl["Issuer"]);

            Assert.Contains("Test User", Ok(_crypto.GetX509NameValueList(CryptoServerFixture.Args(
                "x509Name", "CN=Test User, O=Test PKI", "oid", "2.5.4.3"))).Data);
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(Ok(_crypto.GetCheckQualConfigVersions(CryptoServerFixture.Args())).Data)["qual"]));
            // The extension map's enc entry is ".enc", the suffix the disk operations above work
            // with.
            Assert.Equal(".enc", (string)JObject.Parse(Ok(_crypto.GetExtensions()).Data)["enc"]);
        }
    }

    /// <summary>The client (ClientHost of CrClientTests: a copy of out/, own HOME and port) with the cryptoServer plugin
    /// and the test PKI in its HOME</summary>
    public class CryptoServerHost : ClientHost
    {
        /// <summary>
        /// Starts a client that carries the cryptoServer plugin, then fills the test PKI into the
        /// Mono stores under that host's HOME.
        /// </summary>
        public CryptoServerHost() : base(new[] { "cryptoServer" }) => CryptoServerFixture.MakePki(Path.Combine(Dir, "home"));
    }

    public class CryptoServerHttpTests : IClassFixture<CryptoServerHost>
    {
        private readonly CryptoServerHost _host;

        public CryptoServerHttpTests(CryptoServerHost host) => _host = host;

        /// <summary>
        /// A failing HTTP status makes DownloadString throw, so every call here requires a success
        /// status; the body is decoded as UTF-8.
        /// </summary>
        private string Raw(string action)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
                return web.DownloadString($"http://127.0.0.1:{_host.Port}/cryptoserver/" + action);
        }

        private JObject Get(string action) => JObject.Parse(Raw(action));

        [Fact]
        public void InitCheckSessionProvidersAndKillOverHttp()
        {
            Assert.Contains("Crypto-Pro", Get("getCryptoProviders").ToString());
            // The default certificate is set before init, because useDefault makes the session
            // take it.
            Raw("setDefaultCertificate?serial=1000");
            var session = (string)Get("init?systemId=web&useDefault=true&verifyOnlyGost=false")["Data"]["sessionId"];
            Assert.Equal(1, (int)Get("checkSession?sessionId=" + session)["Data"]["isAlive"]);
            // content=aGVsbG8%3D is the base64 of "hello", with its = escaped for the query
            // string.
            Assert.Equal(0, (int)Get("signdata?contentType=0&content=aGVsbG8%3D&sessionId=" + session)["Success"]);
            // After the kill, checkSession still answers normally but reports isAlive 0.
            Raw("kill?systemId=web&sessionId=" + session);
            Assert.Equal(0, (int)Get("checkSession?sessionId=" + session)["Data"]["isAlive"]);
        }

        [Fact]
        public void OperationsThatChangeTheTrayIconKeepBeingServed()
        {
            Raw("setDefaultCertificate?serial=1000");
            var session = (string)Get("init?systemId=web&useDefault=true&verifyOnlyGost=false")["Data"]["sessionId"];
            // Twenty rounds of signing and verifying; the server must keep answering each request
            // in turn.
            for (var i = 0; i < 20; i++)
            {
                var signed = Get("signdata?contentType=0&content=aGVsbG8%3D&sessionId=" + session);
                Assert.Equal(0, (int)signed["Success"]);
                // Base64 can contain +, / and =, so the signature is escaped before it goes into
                // the query string.
                var signature = Uri.EscapeDataString((string)signed["Data"]);
                Assert.Equal(0, (int)Get($"verifydata?contentType=0&content=aGVsbG8%3D&signature={signature}&sessionId={session}")["Success"]);
            }
        }
    }
}
