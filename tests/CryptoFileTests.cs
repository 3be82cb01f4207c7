using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CryptoFile.Wizards;
using CryptoFile.Wizards.Pages.Init;
using CryptoFile.Wizards.Pages.SignEncrypt;
using Xunit;
using static CrPluginAPI.CrPlugin;

// CryptoFile plugin (CryptoFile): the wizard's page chain, the pipe command entry and its rules.
public class CryptoFileTests
{
    /// <summary>
    /// Reads an instance field by name, public or not, starting at the runtime type and walking up
    /// the base types, so controls declared on a base page are found too. It returns default (null
    /// for a control) when no type declares the name, so a misspelled name fails at its first use.
    /// </summary>
    static T Field<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (f != null) return (T)f.GetValue(o);
        }
        return default;
    }

    /// <summary>
    /// UTF-8 bytes, then base64: the form the pages store a file path in. For example, "a" becomes
    /// "YQ==".
    /// </summary>
    static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    [Fact]
    public void StartPageChoiceLeadsThroughSessionPageToOperationPage()
    {
        var builder = new ParametersBuilder(null);
        var start = new StartPage(builder);
        Field<RadioButton>(start, "rdbCounterSign").Checked = true;
        start.SavePage();
        // The start page leads to the session page first. Only the page after that one belongs to
        // the chosen operation.
        var session = start.GetNextPage();
        session.LoadPage();
        session.SavePage();
        var page = session.GetNextPage();
        Assert.Equal("CounterSignPageFirst", page.GetType().Name);
        // This assertion depends on key order. The start page's save adds the operation's entry
        // before the session page adds InitSession.
        Assert.Equal(new[] { SelreRaOperationEnum.CounterSign, SelreRaOperationEnum.InitSession }, builder.Parameters.Keys.ToArray());
        page.LoadPage();
        page.SavePage();
        // The first page is loaded and saved without edits, so this is the value it stores by
        // default.
        Assert.Equal("0", builder.Parameters[SelreRaOperationEnum.CounterSign]["signFormat"]);
    }

    [Fact]
    public void SignEncryptSecondPageKeepsTheFileOfTheSignPage()
    {
        // GetTempFileName creates the file, so the path names a file that exists.
        var file = Path.GetTempFileName();
        var builder = new ParametersBuilder(null);
        // Build creates the SignEncrypt entry. Both pages get the whole map together with this
        // same entry, and they write into it.
        builder.Build(SelreRaOperationEnum.SignEncrypt);
        var pageParams = builder.Parameters[SelreRaOperationEnum.SignEncrypt];
        var first = new SignEncryptPageFirst(builder.Parameters, pageParams);
        first.LoadPage();
        Field<TextBox>(first, "tboxDataFileName").Text = file;
        Assert.True(first.CheckPageIsValid());
        first.SavePage();
        var second = first.GetNextPage();
        second.LoadPage();
        Assert.True(second.CheckPageIsValid());
        second.SavePage();
        // The second page's save keeps the data file chosen on the first page, and with no
        // recipient chosen it leaves certificates empty.
        Assert.Equal(B64(file), pageParams["content"]);
        Assert.Equal("", pageParams["certificates"]);
    }

    [Fact]
    public void PipeCommandRejectsAMissingFile()
    {
        // The plugin is not started here. A relative file is resolved against current_dir, and the
        // message names the combined path.
        var plugin = new CryptoFile.CryptoFile();
        var result = plugin.ReceivePipeMessage(SelreRaOperationEnum.Sign,
            new Dictionary<string, string> { { "file", "missing.txt" }, { "current_dir", Path.GetTempPath() } });
        Assert.Equal(-1, result.Success);
        Assert.Contains(Path.Combine(Path.GetTempPath(), "missing.txt"), result.Message);
    }
}

// CryptoFile's jobs with CryptoServer loaded as in the client and the test PKI (RSA user, serial 1000).
public class CryptoFileJobTests : IClassFixture<Security.Tests.CryptoServerFixture>
{
    /// <summary>
    /// Started once per test process and shared by every test, because xUnit makes a new instance
    /// of the class for each test.
    /// </summary>
    static readonly Lazy<CryptoFile.CryptoFile> Started = new Lazy<CryptoFile.CryptoFile>(() =>
    {
        var plugin = new CryptoFile.CryptoFile();
        plugin.OnStart(null);
        plugin.AfterStart();
        return plugin;
    });
    readonly CryptoFile.CryptoFile _plugin;
    readonly string _dir = Path.Combine(Path.GetTempPath(), "cryptofile-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Taking the fixture makes xUnit build it before this constructor runs, so CryptoServer and
    /// the test PKI exist before the plugin's first start.
    /// </summary>
    public CryptoFileJobTests(Security.Tests.CryptoServerFixture fx)
    {
        _plugin = Started.Value;
        Directory.CreateDirectory(_dir);
    }

    string NewFile(string name, string text)
    {
        var file = Path.Combine(_dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    /// <summary>
    /// Polls 60 times at 500 ms, so it waits 30 s at most, then reports whether the file exists.
    /// </summary>
    static bool WaitFor(string file)
    {
        for (var i = 0; i < 60 && !File.Exists(file); i++)
            System.Threading.Thread.Sleep(500);
        return File.Exists(file);
    }

    [Fact]
    public void PipeCommandsSignThenVerifyAFile()
    {
        NewFile("a.txt", "pipe");
        var param = new Dictionary<string, string> { { "file", "\"a.txt\"" }, { "current_dir", _dir }, { "showwindow", "False" } };
        var signed = _plugin.ReceivePipeMessage(SelreRaOperationEnum.Sign, param);
        Assert.True(signed.Success == 0, signed.Message);
        // Data is the base64 UTF-8 path of the signature, written beside the input with ".sig"
        // appended.
        Assert.Equal(Path.Combine(_dir, "a.txt.sig"), Encoding.UTF8.GetString(Convert.FromBase64String(signed.Data)));
        // Verify gets the same parameters and relies on the a.txt.sig left by the sign step above.
        var verified = _plugin.ReceivePipeMessage(SelreRaOperationEnum.Verify, param);
        Assert.True(verified.Success == 0, verified.Message);
    }

    [Fact]
    public void WizardSignsTheChosenFile()
    {
        var file = NewFile("w.txt", "wizard");
        var builder = new ParametersBuilder(null);
        var start = new StartPage(builder);
        Field(start, "rdbSign").Checked = true;
        start.SavePage();
        var session = start.GetNextPage();
        session.LoadPage();
        session.SavePage();
        var page = session.GetNextPage();
        page.LoadPage();
        ((TextBox)typeof(CryptoFile.Wizards.Pages.Sign.SignPageFirst).GetField("tboxDataFileName",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).Text = file;
        Assert.True(page.CheckPageIsValid());
        page.SavePage();
        // Set after SavePage, so it replaces whatever the page saved for this key.
        builder.Parameters[SelreRaOperationEnum.Sign]["showWindowBefore"] = "False";
        var result = _plugin.Execute(builder.Parameters);
        Assert.True(result.Success == 0, result.Message);
        Assert.True(File.Exists(file + ".sig"));
    }

    /// <summary>
    /// Unlike the generic helper, this reads only non-public fields declared on the object's own
    /// type and does not walk base types.
    /// </summary>
    static RadioButton Field(object o, string name) =>
        (RadioButton)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    [Fact]
    public void FolderServicesMoveResultsToOutputAndBadFilesToErrors()
    {
        // Each operation gets its own in, out and err folders under _dir/<operation>.
        var settings = new[] { "Decrypt", "CounterSign" }.Select(op => new CryptoFile.FileService.FileServiceSetting
        {
            Enabled = true, Operation = (SelreRaOperationEnum)Enum.Parse(typeof(SelreRaOperationEnum), op),
            InputPath = Directory.CreateDirectory(Path.Combine(_dir, op, "in")).FullName,
            OutputPath = Directory.CreateDirectory(Path.Combine(_dir, op, "out")).FullName,
            ErrorPath = Directory.CreateDirectory(Path.Combine(_dir, op, "err")).FullName
        }).ToList();
        // The inputs are made before the watcher starts: secret.txt.enc is encrypted for the test
        // user, and doc.txt.sig is signed beside doc.txt.
        var secret = NewFile("secret.txt", "secret");
        var certificate = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Security.Tests.CryptoServerFixture.Pki, "user.cer")));
        Assert.Equal(0, _plugin.ExecuteFile(SelreRaOperationEnum.Encrypt, secret, false,
            new Dictionary<string, string> { { "certificates", certificate } }).Success);
        File.Delete(secret);
        var doc = NewFile("doc.txt", "document");
        Assert.Equal(0, _plugin.SignFile(doc, false).Success);

        // Files reach the input folders only while the watcher exists, and disposing it ends the
        // watching after the waits.
        using (new CryptoFile.FileService.FileWatcher(new object(), _plugin, settings))
        {
            File.Move(secret + ".enc", Path.Combine(_dir, "Decrypt", "in", "secret.txt.enc"));
            // This is not an encryption result, so the Decrypt service moves it to err.
            File.WriteAllText(Path.Combine(_dir, "Decrypt", "in", "bad.enc"), "not encrypted");
            File.Move(doc, Path.Combine(_dir, "CounterSign", "in", "doc.txt"));
            File.Move(doc + ".sig", Path.Combine(_dir, "CounterSign", "in", "doc.txt.sig"));
            // This is a data file with no signature beside it, so the CounterSign service moves it
            // to err.
            File.WriteAllText(Path.Combine(_dir, "CounterSign", "in", "lonely.txt"), "no signature");

            Assert.True(WaitFor(Path.Combine(_dir, "Decrypt", "out", "secret.txt")));
            Assert.Equal("secret", File.ReadAllText(Path.Combine(_dir, "Decrypt", "out", "secret.txt")));
            Assert.True(WaitFor(Path.Combine(_dir, "Decrypt", "err", "bad.enc")));
            Assert.True(WaitFor(Path.Combine(_dir, "CounterSign", "out", "doc.txt.sig")));
            Assert.True(WaitFor(Path.Combine(_dir, "CounterSign", "err", "lonely.txt")));
        }
    }
}
