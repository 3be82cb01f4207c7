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

// CryptoFile plugin (004): the wizard's page chain, the pipe command entry and its rules.
public class CryptoFileTests
{
    static T Field<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (f != null) return (T)f.GetValue(o);
        }
        return default;
    }

    static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    [Fact]
    public void StartPageChoiceLeadsThroughSessionPageToOperationPage()
    {
        var builder = new ParametersBuilder(null);
        var start = new StartPage(builder);
        Field<RadioButton>(start, "rdbСounterSign").Checked = true;
        start.SavePage();
        var session = start.GetNextPage();
        session.LoadPage();
        session.SavePage();
        var page = session.GetNextPage();
        Assert.Equal("СounterSignPageFirst", page.GetType().Name);
        Assert.Equal(new[] { SelreRaOperationEnum.CounterSign, SelreRaOperationEnum.InitSession }, builder.Parameters.Keys.ToArray());
        page.LoadPage();
        page.SavePage();
        Assert.Equal("0", builder.Parameters[SelreRaOperationEnum.CounterSign]["signFormat"]);
    }

    [Fact]
    public void SignEncryptSecondPageKeepsTheFileOfTheSignPage()
    {
        var file = Path.GetTempFileName();
        var builder = new ParametersBuilder(null);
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
        Assert.Equal(B64(file), pageParams["content"]);
        Assert.Equal("", pageParams["certificates"]);
    }

    [Fact]
    public void PipeCommandRejectsAMissingFile()
    {
        var plugin = new CryptoFile.CryptoFile();
        var result = plugin.ReceivePipeMessage(SelreRaOperationEnum.Sign,
            new Dictionary<string, string> { { "file", "missing.txt" }, { "current_dir", Path.GetTempPath() } });
        Assert.Equal(-1, result.Success);
        Assert.Contains(Path.Combine(Path.GetTempPath(), "missing.txt"), result.Message);
    }
}
