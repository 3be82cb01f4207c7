/*
 * Runs end-to-end tests of the client's cloud signing through its HTTP interface, against the
 * cloud signing service from stubs/cloud started as a separate mono process. CloudHost is shared
 * by all CloudTests as a class fixture. It starts the service with the single user cloud:secret
 * and waits for its ready line. While an init request is pending, it answers the client's login
 * and certificate windows with xdotool. Session runs one init and caches its session id, so the
 * operation tests reuse one login and certificate. The service keeps its sessions and failure
 * counts for its whole life, so tests affect each other whatever order they run in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The client with CryptoServer (ClientHost) and the cloud signing stand-in (stubs/cloud, user "cloud" with two
    /// certificates); every init turns the cloud setting on and points it at the stand-in. The client's windows are
    /// answered with xdotool as a user would: the password typed into the login form, a certificate picked.
    /// </summary>
    public sealed class CloudHost : ClientHost, IDisposable
    {
        private readonly Process _service;
        private readonly string _url;
        private string _session;

        public CloudHost() : base(new[] { "cryptoServer" })
        {
            // The port is fixed before the service starts and reaches both the service command
            // line and, through _url, every init as cloudServer.
            _url = "http://127.0.0.1:" + OnlineHost.FreePort() + "/";
            _service = StartService(new Uri(_url).Port);
        }

        /// <summary>The cloud signing stand-in on the port, once it listens</summary>
        public static Process StartService(int port)
        {
            // Runs the service under mono with the port and one user, login cloud, password
            // secret; the service's Main gives that user two certificates.
            var service = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(OutTree.Root, "stubs", "cloud", "CloudSignService.exe")}\" " +
                port + " cloud:secret") { UseShellExecute = false, RedirectStandardOutput = true });
            var ready = new ManualResetEventSlim();
            // Output is read asynchronously; the service prints its ready line only after its
            // listener has started, so requests sent after the wait can connect.
            service.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("ready") == true) ready.Set(); };
            service.BeginOutputReadLine();
            // Fails the fixture if no ready line arrives within 60 seconds, for example when the
            // process exits before listening.
            Assert.True(ready.Wait(60000), "The cloud signing stand-in did not start");
            return service;
        }

        /// <summary>A session for the operations, opened once</summary>
        public string Session => _session ?? (_session = (string)Init("secret", true, 0, new List<string>())["Data"]["sessionId"]);

        /// <summary>
        /// Sends a raw HTTP/1.0 request through the inherited Http and parses the answer as JSON;
        /// the call blocks until the client answers.
        /// </summary>
        public JObject Get(string action) => JObject.Parse(Http($"GET /cryptoserver/{action} HTTP/1.0\r\n\r\n"));

        /// <summary>init with the cloud settings; the login form gets the password (cancelled when it shows a second
        /// time), the certificate choice the given row. The names of the login form's windows go to labels.</summary>
        public JObject Init(string password, bool useDefault, int row, List<string> labels)
        {
            var done = new HashSet<string>(Windows().Keys); // windows of others, open before
            // Runs on a pool thread because init does not return while its windows are open, and
            // this thread has to answer them.
            var reply = Task.Run(() => Get($"init?systemId=cloud&useDefault={useDefault}&useCloudSign=true&cloudLogin=cloud&cloudServer={_url}"));
            var logins = 0;
            var seen = new HashSet<string>(); // a window is answered at the poll after it shows, once it is drawn
            // Polls every 300 ms; Wait returns true as soon as the reply is in, so the loop ends
            // without another poll.
            while (!reply.Wait(300))
            {
                var windows = Windows();
                // seen.Add is true on the first poll that lists a window, so !seen.Add picks a
                // window only from its second poll on, about 300 ms after it showed; windows in
                // done are never picked again.
                var login = windows.FirstOrDefault(w => w.Value == "Вход в сервис облачной подписи" && !done.Contains(w.Key) && !seen.Add(w.Key)).Key;
                var choice = windows.FirstOrDefault(w => w.Value == "Выбор сертификата" && !done.Contains(w.Key) && !seen.Add(w.Key)).Key;
                if (login != null)
                {
                    // Takes every window title present at this poll, so a message shown alongside
                    // a repeated login form ends up in labels for the caller to check.
                    labels.AddRange(windows.Values);
                    // The first login form gets Tab, the password and Return; a later one in the
                    // same init gets Escape, so a refused password ends init instead of looping.
                    if (logins++ > 0)
                        Xdo($"key --window {login} Escape");
                    else
                        Xdo($"key --window {login} Tab", $"type --window {login} {password}", $"key --window {login} Return");
                    done.Add(login);
                }
                if (choice != null)
                {
                    // Presses Down row times and then Return: row 0 presses only Return, row 1
                    // moves down once first.
                    Xdo(Enumerable.Repeat($"key --window {choice} Down", row).Concat(new[] { $"key --window {choice} Return" }).ToArray());
                    done.Add(choice);
                }
            }
            return reply.Result;
        }

        private static Dictionary<string, string> Windows()
        {
            // Prints each window as its id, a space and its title; a window with an empty title
            // prints only its id, which the space filter drops.
            var info = new ProcessStartInfo("bash", "-c \"for w in $(xdotool search --name . 2>/dev/null); do echo $w $(xdotool getwindowname $w 2>/dev/null); done\"")
                { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
                return process.StandardOutput.ReadToEnd().Split('\n').Where(l => l.Contains(' '))
                    .ToDictionary(l => l.Substring(0, l.IndexOf(' ')), l => l.Substring(l.IndexOf(' ') + 1).Trim());
        }

        private static void Xdo(params string[] commands)
        {
            // Each command is waited for before the next, so the keystrokes reach the window in
            // order.
            foreach (var command in commands)
                using (var process = Process.Start(new ProcessStartInfo("xdotool", command) { UseShellExecute = false, RedirectStandardError = true }))
                    process.WaitForExit();
        }

        /// <summary>
        /// Because CloudHost lists IDisposable itself, disposal through that interface, as xUnit
        /// does for fixtures, reaches this method; it kills the service before the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            _service.Kill();
            base.Dispose();
        }
    }

    public class CloudTests : IClassFixture<CloudHost>
    {
        private static readonly string Content = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("cloud text"));
        private readonly CloudHost _host;

        public CloudTests(CloudHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Every operation uses the shared Session, so the first test to call Op also runs the
        /// cached init with row 0.
        /// </summary>
        private JObject Op(string action, string query = "") => _host.Get($"{action}?sessionId={_host.Session}&contentType=0&{query}");

        private static JObject Ok(JObject reply)
        {
            Assert.True((int)reply["Success"] == 0, reply.ToString());
            return reply;
        }

        /// <summary>
        /// Escapes base64 values, whose +, / and = would otherwise change meaning in a query
        /// string.
        /// </summary>
        private static string Q(string value) => Uri.EscapeDataString(value);

        [Fact]
        public void InitWithTheLoginFormOpensACloudSession()
        {
            // The service names certificates Cloud User <login> <i>, so either of the user's two
            // certificates passes.
            var data = Ok(_host.Init("secret", true, 0, new List<string>()))["Data"];
            Assert.StartsWith("Cloud User cloud", (string)data["cn"]);
            Assert.Equal(1, (int)_host.Get("checkSession?sessionId=" + data["sessionId"])["Data"]["isAlive"]);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheCodesMessage()
        {
            var labels = new List<string>();
            // The service answers the wrong password with error_type 2 and Init cancels the
            // repeated form, hence the cancel message. The user's failure count stays at 1 until a
            // later successful login resets it; a second wrong login before then would get
            // error_type 3.
            var reply = _host.Init("wrong", true, 0, labels);
            Assert.Contains("Ошибка при входе пользователя в систему. Причина: неверный пароль", labels);
            Assert.Equal(-1, (int)reply["Success"]);
            Assert.Equal("Пользователь отменил ввод логина для облачного подписания", (string)reply["Data"]);
        }

        [Fact]
        public void TheSecondOfTwoCertificatesIsChosen()
        {
            // Row 1 picks the second certificate. The service gives ids 1 and 2 and serials
            // 0x5A000000 + id, printed as uppercase hex, so this one is 5A000002.
            var data = Ok(_host.Init("secret", false, 1, new List<string>()))["Data"];
            Assert.Equal("Cloud User cloud 2", (string)data["cn"]);
            Assert.Equal("5A000002", (string)data["certificateNumber"]);
        }

        [Fact]
        public void SignThenVerify()
        {
            var signature = (string)Ok(Op("signdata", "signFormat=0&content=" + Q(Content)))["Data"];
            var report = Ok(Op("verifydata", $"resultFormat=15&content={Q(Content)}&signature={Q(signature)}"))["Data"];
            Assert.Equal(0, (int)report["result"]["signatures"][0]["signature_status"]);
            // A different content checked against the same signature must give status -1.
            var changed = Ok(Op("verifydata", $"resultFormat=15&content=b3RoZXI%3D&signature={Q(signature)}"))["Data"];
            Assert.Equal(-1, (int)changed["result"]["signatures"][0]["signature_status"]);
        }

        [Fact]
        public void EncryptThenDecrypt()
        {
            var encrypted = (string)Ok(Op("encryptdata", "content=" + Q(Content)))["Data"];
            // The round trip must give back exactly the same base64 content.
            Assert.Equal(Content, (string)Ok(Op("decryptdata", "content=" + Q(encrypted)))["Data"]);
        }

        [Fact]
        public void XmlIsSignedAndVerified()
        {
            // SignXml and VerifyXml are no web functions of CryptoServer: the host answers their Data alone
            var xml = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<doc><a>1</a></doc>"));
            var signed = _host.Http($"GET /cryptoserver/SignXml?sessionId={_host.Session}&contentType=0&content={Q(xml)} HTTP/1.0\r\n\r\n");
            // When no sign_location is sent, the service appends the Signature element as the last
            // child of the root, directly after <a>1</a>.
            Assert.Contains("<a>1</a><Signature", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(signed)));
            var report = JObject.Parse(_host.Http($"GET /cryptoserver/VerifyXml?sessionId={_host.Session}&contentType=0&content={Q(signed)} HTTP/1.0\r\n\r\n"));
            Assert.Equal(0, (int)report["result"]["signatures"][0]["signature_status"]);
        }

        [Fact]
        public void CurrentCertificateIsTheSessionsOne()
        {
            // The serial from checkSession must match the first chain entry; result 0 is expected
            // because the service validates its certificates against its own CA and their validity
            // period.
            var number = (string)_host.Get("checkSession?sessionId=" + _host.Session)["Data"]["certificateNumber"];
            var chain = JObject.Parse(_host.Http($"GET /cryptoserver/CurrentCertificate?sessionId={_host.Session} HTTP/1.0\r\n\r\n"))["chain"][0];
            Assert.Equal(number, (string)chain["serial_number"]);
            Assert.Equal(0, (int)chain["certificate_status"]["result"]);
        }

        [Fact]
        public void CounterSignIsNotSupportedInTheCloud()
        {
            var signature = (string)Ok(Op("signdata", "content=" + Q(Content)))["Data"];
            var reply = Op("countersigndata", $"signatureNumber=1&content={Q(Content)}&signature={Q(signature)}");
            Assert.Equal(-1, (int)reply["Success"]);
            // FileShare.ReadWrite lets the log be opened while another process still holds it open
            // for writing.
            using (var log = new StreamReader(new FileStream(Path.Combine(_host.Dir, "logs", "Crypto+DE.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Облачный криптопровайдер не поддерживает добавление заверяющей ЭП", log.ReadToEnd());
        }
    }
}
