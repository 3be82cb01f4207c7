/*
 * Runs the desktop client as its own Mono process inside a throwaway copy of the out/ tree, then
 * checks it from outside through raw HTTP, HTTPS, the console tool and its plugin folders.
 * ClientHost builds that folder: it copies the binaries, compiles an echo plugin, trusts the CA
 * and root from the bundled PFX, and writes a user.config holding a free port. Start then launches
 * the process and polls that port until it answers. Tests share one started host through an xUnit
 * class fixture. ClientFolder gives an unstarted host, so a test can add plugins or files before
 * calling Start, and Dispose kills the process and deletes the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CrClient.pluginUtils;
using Microsoft.CSharp;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The client (out/Crypto+DE.exe) running in a copy of out/ with one echo plugin, its own HOME (settings and
    /// certificate stores, the PFX's CA and root trusted), TMPDIR (pipe), a free port and a system tray
    /// </summary>
    public class ClientHost : IDisposable
    {
        /// <summary>A plugin named NAME with the MEMBERS; CrPlugin's other members do nothing</summary>
        private const string PluginSource = @"using System; using System.Collections.Generic; using System.Configuration; using System.Linq;
using System.Windows.Forms; using CrPluginAPI; using CrPluginAPI.Abstract; using Newtonsoft.Json.Linq;
[assembly: System.Reflection.AssemblyProduct(""NAME"")]
public class NAME : CrPlugin MEMBERS
  protected override void InitFuncLists() { WebFuncList.Add(""checkSession"", new List<string> { ""sessionId"" }); }
  public override string GetPluginDirectory() => ""echo""; public override void SettingsPanel(Panel v) { } public override Panel GettingsPanel() => null;
  public override void SettingsTabControl(TabControl v) { } public override TabControl GettingsTabControl() => null; protected override void Initialize() { }
  public override void AfterStart() { } protected override void InitActiveIcon() { } public override void OnStop() { }
  public override List<CrMenuItem> GetToolStripItems() => null; public override JObject GetSpecialInfo(Type t) => null; public override string GetFilesPath() => null;
  public override SettingsPropertyCollection GetSettingsPropertyCollection() => new SettingsPropertyCollection(); public override void SaveSettingsFromForm() { }
  public override void MandatoryAction() { } protected override void SetCommonName() { } protected override ApplicationSettingsBase GetPluginSettings() => null;
  protected override string[] GetFilesForCheck() => null; public override void SetOrderNumber() { } public override void ResetSettings() { } }";

        /// <summary>
        /// Each host gets its own folder, so settings, pipes and plugin folders are never shared
        /// between fixtures; the "N" format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "crclient-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null until Start runs, and Stop checks for null, so disposing an unstarted
        /// ClientFolder touches no process.
        /// </summary>
        private Process _process;
        /// <summary>HTTP port; HTTPS is on the next one</summary>
        public readonly int Port;

        /// <summary>The client's folder (its logs/ are there)</summary>
        public string Dir => _dir;

        /// <summary>
        /// xUnit needs this public parameterless form to build the class fixture; it copies no
        /// plugins from out/plugins and starts the client at once.
        /// </summary>
        public ClientHost() : this(new string[0])
        {
        }

        /// <summary>A desktop's system tray (Debian's trayer) on the test display, where the client draws its icon</summary>
        public static readonly Lazy<Process> Tray = new Lazy<Process>(() =>
        {
            // Because of the Lazy, the tray starts once for the whole test run, however many hosts
            // are made. Its ProcessExit handler kills it only when the test process ends, and the
            // one-second pause gives it time to appear before Start launches a client that draws
            // its icon there.
            var tray = Process.Start(new ProcessStartInfo("trayer", "--edge top --align right --widthtype pixel --width 200 --height 32") { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => tray.Kill();
            Thread.Sleep(1000);
            return tray;
        });

        /// <summary>Also with copies of these plugins of out/plugins/; started here unless start is false</summary>
        protected ClientHost(string[] plugins, bool start = true)
        {
            // Mono keeps per-user certificate stores under HOME/.config/.mono/certs, so these
            // Trust and CA folders make the PFX's root and CA trusted only for this host's HOME.
            foreach (var sub in new[] { "lib", "tmp", "home/.config/.mono/certs/Trust", "home/.config/.mono/certs/CA" })
                Directory.CreateDirectory(Path.Combine(_dir, sub));
            // A plugin name with no folder under out/plugins makes GetFiles throw and fails the
            // constructor; only the top-level files of each plugin folder are copied, and
            // CreateDirectory just returns the folder once it exists.
            foreach (var plugin in plugins)
                foreach (var file in Directory.GetFiles(Path.Combine(OutTree.Root, "plugins", plugin)))
                    File.Copy(file, Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "plugins", plugin)).FullName, Path.GetFileName(file)));
            // Only the top-level files of out/ and out/lib are copied, not out/plugins wholesale,
            // so the client sees just the plugins named here plus those compiled into this folder.
            foreach (var file in Directory.GetFiles(OutTree.Root))
                File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
            foreach (var file in Directory.GetFiles(Path.Combine(OutTree.Root, "lib")))
                File.Copy(file, Path.Combine(_dir, "lib", Path.GetFileName(file)));

            // The echo plugin answers each web call with Success 0, the operation's name as
            // Message and its parameters as JSON in Data. It answers each pipe message with the
            // operation and the file parameter joined by a space, so signing a.txt through the
            // console comes back as "Sign a.txt", which the tests below expect.
            CompilePlugin("echo", "EchoPlugin", @", IPipeMessageListener { bool _enabled;
  public override object OnExecute(SelreRaOperationEnum m, Dictionary<string, string> p, bool web) => new CrResult(0, m.ToString(), JObject.FromObject(p).ToString());
  public CrResult ReceivePipeMessage(SelreRaOperationEnum m, Dictionary<string, string> p) => new CrResult(0, m + "" "" + p[""file""], """");
  public override bool IsEnabled() => _enabled; public override void SetEnabledValue(bool v) { _enabled = v; }");

            // GetCertificateChain lists the chain from the localhost certificate upward, so index
            // 1 is its issuing CA and index 2 the root; a PFX with a shorter chain would throw at
            // chain[2].
            var pfx = Path.Combine(OutTree.Root, "..", "CrClient", "Resources", "localhost.pfx");
            X509CertificateEntry[] chain;
            using (var stream = File.OpenRead(pfx))
                chain = new Pkcs12Store(stream, "<pfx-password>".ToCharArray()).GetCertificateChain("localhost");
            // GetEncoded gives DER bytes, which the CA and Trust stores under the host's HOME read
            // as the intermediate and the trusted root.
            File.WriteAllBytes(Path.Combine(_dir, "home/.config/.mono/certs/CA/ca.cer"), chain[1].Certificate.GetEncoded());
            File.WriteAllBytes(Path.Combine(_dir, "home/.config/.mono/certs/Trust/root.cer"), chain[2].Certificate.GetEncoded());

            // HTTPS takes the next port: both must be free (an earlier test's connection may hold it)
            for (TcpListener listener = null, next = null; next == null; listener.Stop(), next?.Stop())
            {
                // Binding port 0 lets the OS pick a free port. The loop repeats until Port + 1 can
                // be bound too, and the step clause stops both listeners before the next round or
                // the exit, so the client can bind them itself.
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // If Port + 1 is taken, next stays null and the loop tries a new random port; for
                // example, getting 40000 while 40001 is busy leads to another round.
                try { (next = new TcpListener(IPAddress.Loopback, Port + 1)).Start(); } catch (SocketException) { next = null; }
            }
            // Mono reads user settings only from user.config, kept under a hash of the exe's URL
            string hash;
            using (var sha1 = SHA1.Create())
                hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes("file://" + Path.Combine(_dir, "Crypto+DE.exe"))).Select(b => b.ToString("x2")));
            var settings = Path.Combine(_dir, "home/.local/share/Crypto+DE/Crypto+DE.exe_Url_" + hash);
            Directory.CreateDirectory(settings);
            // Only the port setting is written, so the client's other settings keep their
            // defaults; the section name must match the client's settings class for the value to
            // be applied.
            File.WriteAllText(Path.Combine(settings, "user.config"), "<configuration><userSettings><CrClient.Properties.Settings>" +
                "<setting name=\"port\" serializeAs=\"String\"><value>" + Port + "</value></setting></CrClient.Properties.Settings></userSettings></configuration>");
            // ClientFolder passes false here, so a test can change the folder before calling Start
            // itself.
            if (start)
                Start();
        }

        /// <summary>Compiles a plugin (PluginSource) into plugins/folder/name.dll</summary>
        public void CompilePlugin(string folder, string name, string members)
        {
            // The references point at this host's own lib/ copy, so CompilePlugin works only after
            // the constructor has copied out/lib. The DLL goes to plugins/<folder>/<name>.dll, and
            // the folder is created when missing.
            var lib = Path.Combine(_dir, "lib");
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] {
                "System.dll", "System.Core.dll", "System.Configuration.dll", "System.Windows.Forms.dll",
                Path.Combine(lib, "CrPluginAPI.dll"), Path.Combine(lib, "Newtonsoft.Json.dll") },
                Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "plugins", folder)).FullName, name + ".dll")),
                PluginSource.Replace("NAME", name).Replace("MEMBERS", members));
            // Compiler errors fail the test right here, with the compiler's full output as the
            // message.
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Output.Cast<string>()));
        }

        public void Start()
        {
            // Reading Tray.Value starts the shared tray the first time any host starts.
            _ = Tray.Value;
            // Output is not redirected, so nothing has to drain the long-running client's streams.
            _process = Process.Start(Info("Crypto+DE.exe", false));
            // Polls up to 120 times, 500 ms apart, about a minute in all, for a TCP connect on the
            // HTTP port. The first success returns, and a client that exits early ends the wait at
            // once.
            for (var i = 0; i < 120 && !_process.HasExited; i++, Thread.Sleep(500))
                try { using (new TcpClient("127.0.0.1", Port)) return; } catch (SocketException) { }
            // On a timeout or an early exit the process is killed before the exception is thrown,
            // so it does not outlive the failed fixture.
            Stop();
            throw new Exception("The client did not serve HTTP on port " + Port + "; see " + _dir + "/logs");
        }

        public ProcessStartInfo Info(string exeAndArgs, bool redirect = true)
        {
            // Every process of this host runs under mono in the host folder. HOME and TMPDIR point
            // inside that folder, so settings, certificate stores and the pipe stay private to
            // this host.
            var info = new ProcessStartInfo("mono", exeAndArgs) { WorkingDirectory = _dir, UseShellExecute = false,
                RedirectStandardOutput = redirect, RedirectStandardError = redirect };
            // MONO_IOMAP=all has Mono map Windows-style paths, with backslashes and any letter
            // case, onto the file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["HOME"] = Path.Combine(_dir, "home");
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(_dir, "tmp");
            return info;
        }

        public (string Out, string Err) Console(string args)
        {
            // Both streams are read asynchronously before the wait, so neither pipe can fill up
            // and stall the console tool; a run longer than 60 s fails the test.
            using (var process = Process.Start(Info("CrConsole.exe " + args)))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                Assert.True(process.WaitForExit(60000), "CrConsole did not exit");
                return (output.Result, error.Result);
            }
        }

        /// <summary>Sends a raw request and returns the reply body (after the blank line)</summary>
        public static string Send(Stream stream, string request)
        {
            // The reply is read to the end of the stream, so this relies on the server closing the
            // connection after its HTTP/1.0 answer, and any status other than 200 OK fails the
            // test. For example, the reply "HTTP/1.0 200 OK\r\nX: y\r\n\r\n{}\n" yields "{}".
            var bytes = Encoding.UTF8.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            var reply = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            Assert.StartsWith("HTTP/1.0 200 OK\r\n", reply);
            return reply.Substring(reply.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4).Trim();
        }

        /// <summary>
        /// Each request opens a new connection, because Send reads until the server closes it.
        /// </summary>
        public string Http(string request)
        {
            using (var client = new TcpClient("127.0.0.1", Port))
                return Send(client.GetStream(), request);
        }

        private void Stop()
        {
            if (_process == null)
                return;
            if (!_process.HasExited)
                _process.Kill();
            // Waiting after Kill makes sure the process is gone before Dispose deletes its folder.
            _process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            // If files are still held open, the IOException leaves the folder behind instead of
            // failing the run.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// All facts here share the one started client of the class fixture.
    /// </summary>
    public class CrClientTests : IClassFixture<ClientHost>
    {
        private readonly ClientHost _host;

        public CrClientTests(ClientHost host)
        {
            _host = host;
        }

        [Fact]
        public void HttpRoutesReachThePluginAndAnswerAsTheServerSays()
        {
            Assert.Contains("<cross-domain-policy>", _host.Http("GET /crossdomain.xml HTTP/1.0\r\n\r\n"));
            // An unknown plugin name gets the server's plain-text not-found message rather than a
            // JSON result.
            Assert.Equal("Плагин nosuch не найден.", _host.Http("GET /nosuch/checkSession HTTP/1.0\r\n\r\n"));

            // The snake_case action and parameter reach the plugin as checkSession and sessionId
            // (see CrPluginUtilsTests), so the echoed Data holds sessionId with the value 7.
            var reply = JObject.Parse(_host.Http("GET /echoplugin/check_session?session_id=7 HTTP/1.0\r\n\r\n"));
            Assert.Equal(0, (int)reply["Success"]);
            Assert.Equal("checkSession", (string)reply["Message"]);
            Assert.Equal("7", (string)reply["Data"]["sessionId"]);

            var body = "{\"SessionId\":\"8\"}";
            // The JSON keys of a POST body are normalized as well, so SessionId arrives as
            // sessionId. Content-Length uses the string's length, which matches the byte count
            // because the body is ASCII.
            reply = JObject.Parse(_host.Http("POST /echoplugin/checkSession HTTP/1.0\r\nContent-Length: " + body.Length + "\r\n\r\n" + body));
            Assert.Equal("8", (string)reply["Data"]["sessionId"]);

            // A missing required parameter gives the plugin's Data as it is, not wrapped in Success/Message
            Assert.Equal("{}", _host.Http("GET /echoplugin/checkSession HTTP/1.0\r\n\r\n"));
        }

        [Fact]
        public void HttpsOnTheNextPortAnswersWithTheLocalhostCertificate()
        {
            // The validation callback records the server certificate's subject and returns true
            // for any certificate with a subject, so the test checks the name itself afterwards
            // rather than relying on the machine's trust stores.
            string subject = null;
            using (var client = new TcpClient("127.0.0.1", _host.Port + 1))
            using (var ssl = new SslStream(client.GetStream(), false, (s, certificate, c, e) => (subject = certificate.Subject) != null))
            {
                // The target name must be localhost to match the certificate taken from the PFX.
                ssl.AuthenticateAsClient("localhost");
                Assert.Contains("<cross-domain-policy>", ClientHost.Send(ssl, "GET /crossdomain.xml HTTP/1.0\r\n\r\n"));
            }
            Assert.Equal("CN=localhost", subject);
        }

        [Fact]
        public void ConsoleCommandGoesThroughThePipeToThePluginAndBack()
        {
            // The console tool reaches the running client through the pipe in the host's TMPDIR.
            // With --plugin echoplugin, the echo plugin's pipe answer comes back on standard
            // output; without it, the request goes to cryptofile, which is not installed here, and
            // the client's error appears on standard error.
            Assert.Contains("Sign a.txt", _host.Console("sign -file a.txt --plugin echoplugin").Out);
            // No cryptofile plugin here: the host's own error answer comes back
            Assert.Contains("плагина cryptofile возникла ошибка", _host.Console("sign -file a.txt").Err);
        }

    }

    /// <summary>A client folder as ClientHost makes it, not started</summary>
    public sealed class ClientFolder : ClientHost
    {
        /// <summary>
        /// Passes start false, so nothing runs until the test calls Start.
        /// </summary>
        public ClientFolder(params string[] plugins) : base(plugins, false)
        {
        }
    }

    public class InstalledClientTests
    {
        [Fact]
        public void ConsoleStartsTheClientFromCommonApplicationDataAndIsAnswered()
        {
            // Where CrConsole and the context menu start the client: /usr/share/Crypto+DE under Mono
            var installed = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Crypto+DE");
            // The host is left unstarted: the console tool has to start the client itself from the
            // installed path.
            using (var host = new ClientFolder())
            {
                // The installed path becomes a symbolic link to the host folder, and -sfn replaces
                // any link already there. This needs write access to the common application data
                // folder.
                Process.Start("ln", $"-sfn \"{host.Dir}\" \"{installed}\"").WaitForExit();
                try
                {
                    // The started client keeps the console's output open: it goes to a file
                    var console = host.Info("", false);
                    (console.FileName, console.Arguments) = ("sh", "-c \"mono CrConsole.exe sign -file a.txt --plugin echoplugin > console.txt\"");
                    // The wait covers only the shell and the console tool; the client they started
                    // keeps running until the pkill below.
                    using (var process = Process.Start(console))
                        Assert.True(process.WaitForExit(60000), "CrConsole did not exit");
                    Assert.Contains("Sign a.txt", File.ReadAllText(Path.Combine(host.Dir, "console.txt")));
                }
                finally
                {
                    // pkill -f matches the whole command line as a regular expression, so each +
                    // is bracketed to be taken literally. This ends the client that the console
                    // tool started, before the link is removed.
                    Process.Start("pkill", $"-f \"{installed.Replace("+", "[+]")}/Crypto[+]DE.exe\"").WaitForExit();
                    Process.Start("rm", $"\"{installed}\"").WaitForExit();
                }
            }
        }
    }

    /// <summary>
    /// The theory runs once with the update signer's certificate valid and once with it listed in
    /// its CA's CRL; only the valid run should unpack the update.
    /// </summary>
    public class PluginUpdateTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewerPluginOfTheSyncPluginIsCheckedAndUnpackedIntoThePluginsOwnFolder(bool revoked)
        {
            // updatePlugin is copied from out/plugins, and the host stays unstarted so the sync
            // plugin, the archive and the test PKI can be set up first.
            using (var host = new ClientFolder("updatePlugin"))
            {
                // The sync plugin's answers: UpdatePlugin 99.0 with its archive and the detached signature of
                // "Crypto+ Update Service" (issued by a CA trusted in the client's HOME, whose CRL lists it when revoked)
                host.CompilePlugin("sync", "SyncPlugin", @"{ public override bool IsEnabled() => true; public override void SetEnabledValue(bool v) { }
  public override object OnExecute(SelreRaOperationEnum m, Dictionary<string, string> p, bool web) => m == SelreRaOperationEnum.GetPluginList
    ? (object)new List<LdapPlugin> { new LdapPlugin { Cn = ""UpdatePlugin"", Version = ""99.0"", EntryDn = ""cn=plg_UpdatePlugin"", Enabled = true } }
    : (sbyte[])(Array)System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), p[""binaryDataType""]));");
                // The compiled sync plugin answers every operation other than GetPluginList with
                // the bytes of the file in its own folder named by the binaryDataType parameter.
                // So the files written here, Plugin and Signature, are what the client gets when
                // it fetches version 99.0.
                var sync = Path.Combine(host.Dir, "plugins", "sync");
                // The archive holds a single update.txt containing "99.0", so after unpacking, the
                // test can find where it landed and what it says.
                using (var zip = new System.IO.Compression.ZipArchive(File.Create(Path.Combine(sync, "Plugin")), System.IO.Compression.ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("update.txt").Open()))
                    writer.Write("99.0");
                // The CA is self-signed. The leaf gets serial 5, which is the 05 entry that
                // index.txt lists when the revoked case runs.
                SelreRaTests.OpenSsl(sync, "req -x509 -newkey rsa:2048 -nodes -subj /CN=UpdateCA -keyout ca.key -out ca.pem -days 2");
                SelreRaTests.OpenSsl(sync, "req -newkey rsa:2048 -nodes -subj \"/CN=Crypto\\+ Update Service\" -keyout key.pem -out req.pem");
                SelreRaTests.OpenSsl(sync, "x509 -req -in req.pem -CA ca.pem -CAkey ca.key -set_serial 5 -days 2 -out cert.pem");
                // This minimal CA config is only what openssl ca -gencrl needs: the index
                // database, the digest, the CRL lifetime and an authority key identifier.
                File.WriteAllText(Path.Combine(sync, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ndefault_md=sha256\ndefault_crl_days=2\ncrl_extensions=e\n[e]\nauthorityKeyIdentifier=keyid:always\n");
                // An empty index yields a CRL with no entries; the revoked line puts serial 05,
                // the signer, on the list.
                File.WriteAllText(Path.Combine(sync, "index.txt"), revoked ? "R\t301231000000Z\t261201000000Z\t05\tunknown\t/CN=Crypto+ Update Service\n" : "");
                SelreRaTests.OpenSsl(sync, "ca -config ca.cnf -gencrl -keyfile ca.key -cert ca.pem -out crl.pem");
                // The paths are relative to plugins/sync, so ../../home is the host's HOME: the CA
                // becomes a trusted root and its CRL goes into the CA store.
                SelreRaTests.OpenSsl(sync, "x509 -in ca.pem -outform DER -out ../../home/.config/.mono/certs/Trust/update.cer");
                SelreRaTests.OpenSsl(sync, "crl -in crl.pem -outform DER -out ../../home/.config/.mono/certs/CA/update.crl");
                // Without -nodetach, openssl cms -sign makes a detached signature, and -binary
                // signs the archive's bytes unchanged.
                SelreRaTests.OpenSsl(sync, "cms -sign -binary -in Plugin -signer cert.pem -inkey key.pem -outform DER -out signature.der");
                // The signature is stored as base64 text under the name the sync plugin is asked
                // for.
                File.WriteAllText(Path.Combine(sync, "Signature"), Convert.ToBase64String(File.ReadAllBytes(Path.Combine(sync, "signature.der"))));

                // Start returns once HTTP answers, and the assertions below read the plugin
                // folders right after that.
                host.Start();
                // echo is always there because the constructor compiles it; ordinal ordering makes
                // the comparison independent of the file system's listing order.
                var folders = Directory.GetDirectories(Path.Combine(host.Dir, "plugins")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal);
                // No new folder appears, so the update can only have gone into updatePlugin's own
                // folder.
                Assert.Equal(new[] { "echo", "sync", "updatePlugin" }, folders);
                var update = Path.Combine(host.Dir, "plugins", "updatePlugin", "update.txt");
                // With the signer revoked, update.txt must not exist at all, and File.Exists turns
                // that case into the expected null.
                Assert.Equal(revoked ? null : "99.0", File.Exists(update) ? File.ReadAllText(update) : null);
            }
        }
    }

    public class CrPluginUtilsTests
    {
        [Fact]
        public void WebNamesKeepTheirFirstLetterAndJoinWords()
        {
            // check_session becomes checkSession: the first letter keeps its case, and each later
            // word starts with a capital. SessionId and session-id both become sessionId, while a
            // single word such as signdata stays as it is.
            Assert.Equal("checkSession", CrPluginUtils.ToPascalCase("check_session"));
            Assert.Equal("signdata", CrPluginUtils.ToPascalCase("signdata"));
            Assert.Equal("sessionId", CrPluginUtils.ToCamelCase("SessionId"));
            Assert.Equal("sessionId", CrPluginUtils.ToCamelCase("session-id"));
        }
    }
}
