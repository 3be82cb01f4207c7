using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CrPluginAPI;
using Newtonsoft.Json.Linq;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using SyncPlugin.FieldValidations;
using SyncPlugin.Forms;
using SyncPlugin.Implimentation;
using SyncPlugin.Properties;
using SyncPlugin.Wizards;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Debian's slapd with SyncPlugin's schema (directory + the domain of the logged-on user), the management service stand-in
    /// (stubs/skzi) on 127.0.0.1:8080, and CryptoServer (GOST signer of stubs/tsl as its certificate) and a SyncPlugin started the way the client starts them
    /// </summary>
    public class SyncDirectory : IDisposable
    {
        public const int Port = 3391;
        public static readonly string Repo = Path.GetFullPath(Path.Combine(OutTree.Root, ".."));
        public static readonly string UserDn = $"uid={Environment.UserName},dc=users and computers,dc=branedex";
        /// <summary>
        /// Each fixture gets its own temp directory, so slapd data, the test TSL files and sync.log
        /// from separate runs never share a path.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "sync012-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly Dictionary<string, CrPlugin> Plugins = new Dictionary<string, CrPlugin>();
        public readonly SyncPlugin.SyncPlugin Plugin;
        private readonly Process _skzi;

        public SyncDirectory()
        {
            // slapd has to be listening on Port before sample-data.sh loads entries into it.
            Run("bash", $"SyncPlugin/ldap/start-slapd.sh {Work}/ldap {Port}");
            // The trimmed standard output of the script is the signer certificate, handed to
            // CryptoDelegate.SetCertificate below.
            var signer = Run("bash", $"stubs/tsl/make-test-tsl.sh {Work}/tsl http://127.0.0.1/").Trim();
            Run("bash", $"SyncPlugin/ldap/sample-data.sh domain {Port} {Work}");
            _skzi = Process.Start(new ProcessStartInfo("python3", $"stubs/skzi/skzi_server.py --ldap ldap://127.0.0.1:{Port}")
                { WorkingDirectory = Repo, UseShellExecute = false });
            // Waits at most 50 × 200 ms = 10 s for the stub on 8080. If it never listens, startup
            // continues and the failure shows later in the tests that use it.
            for (var i = 0; i < 50 && !Listens(8080); i++) Thread.Sleep(200);
            Environment.SetEnvironmentVariable("USERDNSDOMAIN", "CORP.LOCAL");
            // LOGONSERVER names this slapd as host:port, and settings.port below holds the same
            // Port.
            Environment.SetEnvironmentVariable("LOGONSERVER", @"\\127.0.0.1:" + Port);
            var manager = Assembly.LoadFrom(Path.Combine(OutTree.Root, "Crypto+DE.exe")).GetType("CrClient.CrManager");
            // The client's static plugin list is replaced with Plugins. The plugin is put into it
            // only after its startup calls have finished.
            manager.GetField("_pluginList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Plugins);

            // Logging is configured before the plugin starts, so its startup output also goes to
            // sync.log in Work.
            var appender = new log4net.Appender.FileAppender { File = Work + "/sync.log", Layout = new log4net.Layout.PatternLayout("%date [%thread] %-5level %message%newline") };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);
            var settings = Settings.Default;
            settings.enabled = true;
            // Cleared so that uid, checkSum and the sync result checked by the tests come from
            // this start, not from saved settings of an earlier run.
            settings.uid = settings.checkSum = settings.lastSyncResult = string.Empty;
            settings.syncUrl = settings.syncSkziUrl = "127.0.0.1";
            settings.port = Port;
            settings.logLevel = "INFO";
            // With the schedule off, syncs happen only when a test triggers them (menu item,
            // MandatoryAction).
            settings.enableSchedule = settings.disableApplyLdapSetting = false;
            settings.Save();

            var cryptoServer = new CryptoServer.CryptoServer();
            cryptoServer.OnStart(null);
            cryptoServer.AfterStart();
            new CrPluginAPI.Implementation.CryptoDelegate(typeof(SyncDirectory)).SetCertificate(signer);
            // As the client: create, MandatoryAction, OnStart (registration), AfterStart, MandatoryAction (tasks)
            Plugin = new SyncPlugin.SyncPlugin();
            // ReadSettings is answered with the fixed client id that the tests search for as cid
            // in the directory. Every other call gets null.
            Plugin.ActionDelegate.CallPluginMethod += (name, method, parameters) => method == CrPlugin.OpenMethod.ReadSettings ? "cid-test-012" : null;
            Plugin.MandatoryAction();
            Plugin.OnStart(null);
            Plugin.AfterStart();
            Plugin.MandatoryAction();
            // UpdatePluginLdapTests reaches this plugin through the client's OnCallPluginMethod,
            // which reads the static list this dictionary was set into.
            Plugins["syncplugin"] = Plugin;
        }

        public void Dispose()
        {
            _skzi.Kill();
            // Only the two processes are stopped; Work stays on disk.
            Run("bash", $"-c \"kill $(cat {Work}/ldap/slapd.pid)\"");
        }

        internal static bool Listens(int port)
        {
            // Only SocketException counts as not listening; any other exception propagates.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public static string Run(string file, string args, string input = null)
        {
            var info = new ProcessStartInfo(file, args)
                { WorkingDirectory = Repo, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                // Standard input is always written and closed, empty when no input is given, so a
                // tool that reads it, such as ldapadd, sees end of input instead of waiting.
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child. Standard error is not captured and the exit code is ignored.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Adds LDIF entries as the directory administrator
        /// </summary>
        public void Add(string root, string ldif) =>
            Run("ldapadd", $"-x -c -H ldap://127.0.0.1:{Port} -D cn=admin,{root} -w secret", ldif);

        /// <summary>
        /// The decoded values of an attribute in the entries a search finds
        /// </summary>
        public List<string> Values(string searchBase, string filter, string attribute, string bind = "")
        {
            // The parse below depends on -LLL and ldif-wrap=no, which give one unwrapped "attr:
            // value" line per value. An empty bind means an anonymous search. A failed bind or
            // search prints nothing and so yields an empty list.
            var output = Run("ldapsearch", $"-x -LLL -o ldif-wrap=no {bind} -H ldap://127.0.0.1:{Port} -b \"{searchBase}\" \"{filter}\" {attribute}");
            // ldapsearch prints values that are not plain ASCII as "attr:: <base64>", so after
            // cutting "attr:" such a value starts with ":" and is decoded as UTF-8. For example,
            // "cn:: <base64>" becomes ": <base64>" and then the decoded text. The prefix match
            // ignores case, like LDAP attribute names.
            return output.Split('\n').Where(l => l.StartsWith(attribute + ":", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(attribute.Length + 1))
                .Select(v => v.StartsWith(":") ? Encoding.UTF8.GetString(Convert.FromBase64String(v.Substring(1).Trim())) : v.Trim())
                .ToList();
        }

        /// <summary>
        /// Reads a private instance field of SyncPlugin by name. The cast fails if the field holds
        /// another type.
        /// </summary>
        public T Field<T>(string name) => (T)typeof(SyncPlugin.SyncPlugin).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plugin);
    }

    public class SyncPluginTests : IClassFixture<SyncDirectory>
    {
        private readonly SyncDirectory _dir;

        public SyncPluginTests(SyncDirectory directory)
        {
            _dir = directory;
        }

        [Fact]
        public void StartRegistersAndActivatesTheDomainUser()
        {
            Assert.Equal(Environment.UserName, Settings.Default.uid);
            // cid is read bound as the user with checkSum as the password, and cn on the next line
            // anonymously. If the bind fails, the list is empty and the assertion fails.
            var bind = $"-D \"{SyncDirectory.UserDn}\" -w {Settings.Default.checkSum}";
            Assert.Equal(new[] { "cid-test-012" }, _dir.Values(SyncDirectory.UserDn, "(objectClass=crpUser)", "cid", bind));
            Assert.Equal(new[] { "Иванов И.И." }, _dir.Values(SyncDirectory.UserDn, "(objectClass=crpUser)", "cn"));
        }

        [Fact]
        public void SyncMenuItemAppliesDirectorySettingsAndWritesComputerUserAndSettingsBack()
        {
            // logLevel WARN in this entry is expected to replace the INFO written by the fixture.
            _dir.Add("dc=branedex", $"dn: cn=SyncPlugin,{SyncDirectory.UserDn}\nobjectClass: crpSettings\nobjectClass: crpSettingsSyncPlugin\n" +
                                    "cn: SyncPlugin\nsyncEnabled: TRUE\nlogLevel: WARN\n");
            // The wait below ends as soon as lastSyncResult is non-empty, so a result left by an
            // earlier sync would end it at once.
            Settings.Default.lastSyncResult = string.Empty;
            _dir.Plugin.GetToolStripItems().First(i => i.Text == "Синхронизация с каталогом").OnClick(null, EventArgs.Empty);
            // The sync finishes asynchronously; this polls for at most 150 × 200 ms = 30 s.
            for (var i = 0; i < 150 && Settings.Default.lastSyncResult == string.Empty; i++) Thread.Sleep(200);

            Assert.Equal("Синхронизация с каталогом успешно завершена", Settings.Default.lastSyncResult);
            Assert.Equal("WARN", Settings.Default.logLevel);
            const string computers = "dc=computers,dc=users and computers,dc=branedex";
            Assert.Equal(new[] { Environment.OSVersion.VersionString }, _dir.Values(computers, "(cid=cid-test-012)", "operatingSystem"));
            Assert.Equal(new[] { Environment.OSVersion.Version.ToString() }, _dir.Values(computers, "(cid=cid-test-012)", "operatingSystemVersion"));
            Assert.Equal(new[] { SyncDirectory.UserDn }, _dir.Values(computers, "(cid=cid-test-012)", "member"));
            Assert.Equal(new[] { "Отдел защиты информации" }, _dir.Values(SyncDirectory.UserDn, "(objectClass=crpUser)", "department"));
            Assert.Equal(new[] { SyncDirectory.Port.ToString() }, _dir.Values(computers, "(objectClass=crpSettingsSyncPlugin)", "port"));
        }

        [Fact]
        public void HostGetsPluginListBinaryAndLdapStatus()
        {
            // The double colon in "archive::" marks a base64 LDIF value. The Enabled flag comes
            // from the settings entry under the user, not from the plugin entry.
            _dir.Add("dc=branedex", $"dn: cn=plg_UpdatePlugin,dc=plugins,dc=branedex\nobjectClass: crpPlugin\ncn: plg_UpdatePlugin\nversion: 1.2.3.4\nmember: {SyncDirectory.UserDn}\n" +
                                    "archive:: UEsFBg==\n\n" +
                                    $"dn: cn=UpdatePlugin,{SyncDirectory.UserDn}\nobjectClass: crpSettings\nobjectClass: crpSettingsUpdatePlugin\ncn: UpdatePlugin\nEnabled: TRUE\n");
            // OnStart is called again after the entries are added, and the plugin list below is
            // expected to contain them.
            _dir.Plugin.OnStart(null);

            var plugin = Assert.Single((List<LdapPlugin>)_dir.Plugin.OnExecute(CrPlugin.SelreRaOperationEnum.GetPluginList, null, false));
            // The directory cn is plg_UpdatePlugin, but the list reports the name without that
            // prefix.
            Assert.Equal(("UpdatePlugin", "1.2.3.4", true), (plugin.Cn, plugin.Version, plugin.Enabled));
            // Binary data comes back as sbyte[], so each element is cast to byte before comparing
            // with the archive bytes.
            var binary = (sbyte[])_dir.Plugin.OnExecute(CrPlugin.SelreRaOperationEnum.GetBinaryData,
                new Dictionary<string, string> { ["binaryDataType"] = "Plugin", ["pluginName"] = plugin.EntryDn }, false);
            Assert.Equal(Convert.FromBase64String("UEsFBg=="), binary.Select(b => (byte)b));
            var status = (JObject)_dir.Plugin.CallMethodFromThisPlugin(CrPlugin.OpenMethod.LdapGetInfo);
            Assert.Equal((1, SyncDirectory.UserDn), ((int)status["ldapEnable"], (string)status["user"]));
        }

        [Fact]
        public void TaskRunsOnceAndTaskBeforeItsWindowWaits()
        {
            // An LDAP generalized time one hour ahead in UTC: 14 digits followed by Z.
            var later = DateTime.UtcNow.AddHours(1).ToString("yyyyMMddHHmmss") + "Z";
            // {0} is the cn, {1} the task object class and {2} one extra attribute line. The blank
            // line at the end separates LDIF entries.
            var task = "dn: cn={0},dc=tasks,dc=branedex\nobjectClass: crpTask\nobjectClass: {1}\ncn: {0}\nmember: " + SyncDirectory.UserDn +
                       "\nsyncEnabled: TRUE\npriority: 1\nmessage: test\n{2}\n\n";
            _dir.Add("dc=branedex", string.Format(task, "tsk_diag", "crpTaskDiagPackage", "uploadPath: " + _dir.Work) +
                                    string.Format(task, "tsk_later", "crpTaskMessage", "notBefore: " + later));
            _dir.Plugin.MandatoryAction();

            // After running, tsk_diag no longer lists the user as member. tsk_later keeps it
            // because its notBefore is still an hour away.
            Assert.Empty(_dir.Values("dc=tasks,dc=branedex", "(cn=tsk_diag)", "member"));
            Assert.Equal(new[] { SyncDirectory.UserDn }, _dir.Values("dc=tasks,dc=branedex", "(cn=tsk_later)", "member"));
            var executor = _dir.Field<ILdapInteraction>("_ldapInteraction").GetTaskExecuter();
            Assert.Contains(executor.GetCompletedTasks(), t => t.Cn == "tsk_diag" && t.Type == TaskType.DiagPackage);

            // The task list window: scheduled tasks from the directory, completed ones from the local file
            using (var form = new TaskListForm(executor))
            {
                // Takes the ListViews in control order: the first holds scheduled tasks, the
                // second completed ones.
                var grids = form.Controls[0].Controls.Cast<Control>().SelectMany(p => p.Controls.OfType<ListView>()).ToList();
                Assert.Contains("tsk_later", grids[0].Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Contains("tsk_diag", grids[1].Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void StoreRequestInstallsIssuerCertificateAndCrlFromTheRegistry()
        {
            var issuer = new X509Certificate2(Path.Combine(_dir.Work, "sub.der"));
            var root = new X509Certificate2(Path.Combine(_dir.Work, "root.der"));
            var installed = _dir.Plugin.CallMethodFromThisPlugin(CrPlugin.OpenMethod.ExportCert,
                new Dictionary<string, object> { ["cert"] = new X509Certificate2(Path.Combine(_dir.Work, "user.der")) });

            Assert.Equal(true, installed);
            // the self-signed root only after VerifySign through CryptoServer found the "Crypto+ Download Service" signature
            var trust = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trust.Open(OpenFlags.ReadWrite);
            // The certificates are removed after the check because UpdatePluginLdapTests also
            // expects exactly one of each in the same stores.
            Assert.Single(trust.Certificates.Find(X509FindType.FindByThumbprint, root.Thumbprint, false));
            trust.Remove(root);
            trust.Close();
            var store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, issuer.Thumbprint, false));
            store.Remove(issuer);
            store.Close();
            var crl = File.ReadAllBytes(Path.Combine(_dir.Work, "sub.crl.der"));
            var caDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "CA");
            // Installed CRLs are files in this directory, so the file is found by exact contents
            // and deleted.
            var installedCrl = Directory.GetFiles(caDir, "*.crl").Single(f => File.ReadAllBytes(f).SequenceEqual(crl));
            File.Delete(installedCrl);
        }

        [Fact]
        public void VerifySignAcceptsOnlyTheNamedSigner()
        {
            var root = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(_dir.Work, "root.der")));
            var signature = _dir.Values("dc=cryptoplusstore", "(cn=Test Root CA)", "signature").Single();
            Assert.True(_dir.Plugin.VerifySign(0, root, 0, signature, "Crypto+ Download Service"));
            // Same data and same signature; only the required signer name differs, and that must
            // be refused.
            Assert.False(_dir.Plugin.VerifySign(0, root, 0, signature, "Crypto+ Update Service"));
        }

        [Fact]
        public void PrintFormComesFromTheManagementService()
        {
            var service = new MeInteraction();
            service.SetUrl("127.0.0.1");
            var docx = service.LoadPrintForm("actInput", "cid-test-012", Environment.UserName);

            // A docx is a zip archive, and its body text is in word/document.xml.
            using (var zip = new ZipArchive(new MemoryStream(docx)))
            using (var reader = new StreamReader(zip.GetEntry("word/document.xml").Open()))
                Assert.Contains("Иванов И.И.", reader.ReadToEnd());
        }

        [Fact]
        public void WizardDocumentsFillTemplateAndLdifLoadsIntoDirectory()
        {
            // The company value contains a comma and must come through the document, the export
            // and the LDIF load unchanged. The empty email is expected to drop the E-mail line.
            var parameters = new Dictionary<string, object>
            {
                ["numberDoc"] = "ivanov-1", ["company"] = "ООО Рога, и копыта", ["sn"] = "Иванов", ["givenName"] = "Иван Иванович",
                ["snils"] = "112-233-445 95", ["email"] = "", ["certExtensions"] = "5", ["uid"] = "ivanov", ["c"] = "RU"
            };
            var template = Path.Combine(OutTree.Root, "plugins", "syncPlugin", "Resources", "statementCert");
            string document;
            using (var zip = new ZipArchive(new MemoryStream(new PrintForm(parameters, template).Generate())))
            using (var reader = new StreamReader(zip.GetEntry("word/document.xml").Open()))
                document = reader.ReadToEnd();
            Assert.Contains("ООО Рога, и копыта", document);
            Assert.Contains("Клиентская служба ПФР; БПИ", document);
            Assert.DoesNotContain("E-mail", document);
            Assert.DoesNotContain("#", document);

            Assert.Contains("SNILS=112-233-445 95,", Encoding.UTF8.GetString(new ExportFields(parameters).Generate()));

            // The search base below has a Cyrillic RDN, which the generated LDIF must create.
            _dir.Add("dc=cryptoplusstore", Encoding.UTF8.GetString(LdifCreator.Create(SkziDocumentType.StatementCert, parameters)));
            Assert.Equal(new[] { "ООО Рога, и копыта" },
                _dir.Values("o=Новые_документы,dc=SKZI,dc=cryptoplusstore", "(numberDoc=ivanov-1)", "company"));
        }

        [Fact]
        public void SnilsWithSpaceIsAcceptedAndWrongChecksumIsNot()
        {
            var errors = new List<string>();
            // The same error list is passed to both checks; only the return values are asserted.
            Assert.True(new SnilsFieldValidation().Check("SNILS", "112-233-445 95", errors));
            Assert.False(new SnilsFieldValidation().Check("SNILS", "112-233-445 96", errors));
        }
    }
}
