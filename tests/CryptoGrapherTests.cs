using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// CryptoGrapher (CryptoFile): the console program run as its own process, as `mono CryptoGrapher.exe`.
public class CryptoGrapherTests
{
    /// <summary>
    /// Arguments are joined with spaces and not quoted, so a path with a space becomes two
    /// arguments. Stdout is read to its end before WaitForExit so a full pipe cannot stall the
    /// child.
    /// </summary>
    static (int code, string output) Run(params string[] args)
    {
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CryptoGrapher.exe");
        var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            { UseShellExecute = false, RedirectStandardOutput = true };
        using (var p = Process.Start(psi))
        {
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }
    }

    static string NewDir()
    {
        // The program writes CUSTDISPLAY.TXT beside its input, so each test needs a folder of its
        // own.
        var dir = Path.Combine(Path.GetTempPath(), "cg" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void EncryptThenDecryptGivesTheLinesBack()
    {
        var dir = NewDir();
        var input = Path.Combine(dir, "input.txt");
        var output = Path.Combine(dir, "CUSTDISPLAY.TXT");
        File.WriteAllLines(input, new[] { "Hello world", "line two" });
        Assert.Equal(0, Run("-E", input).code);
        var encrypted = File.ReadAllLines(output);
        // The output has one encrypted line per input line.
        Assert.Equal(2, encrypted.Length);
        Assert.DoesNotContain("Hello world", encrypted);

        // It is moved away because the output name is refused as input, and decrypting writes that
        // same name again.
        var copy = Path.Combine(dir, "enc.txt");
        File.Move(output, copy);
        Assert.Equal(0, Run("-D", copy).code);
        Assert.Equal(new[] { "Hello world", "line two" }, File.ReadAllLines(output));
    }

    [Fact]
    public void WrongArgumentPrintsItsMessage()
    {
        Assert.Contains("Wrong Arguments: -X", Run("-X").output);
    }

    [Fact]
    public void OutputFileIsRefusedAsInput()
    {
        var dir = NewDir();
        var output = Path.Combine(dir, "CUSTDISPLAY.TXT");
        File.WriteAllText(output, "x\n");
        Assert.Contains("Unable to Encrypt/Decrypt...", Run("-E", output).output);
        Assert.Equal("x\n", File.ReadAllText(output));
    }

    [Fact]
    public void BadLineKeepsEarlierLinesAndFails()
    {
        var dir = NewDir();
        var good = Path.Combine(dir, "a.txt");
        File.WriteAllLines(good, new[] { "first" });
        Run("-E", good);
        var mixed = Path.Combine(dir, "b.txt");
        // The first line is a valid encrypted line and the second is not. Decrypting writes
        // "first", then stops with exit code 1.
        File.WriteAllLines(mixed, new[] { File.ReadAllLines(Path.Combine(dir, "CUSTDISPLAY.TXT"))[0], "not base64!" });
        var r = Run("-D", mixed);
        Assert.Equal(1, r.code);
        Assert.Contains("Unable to Encrypt/Decrypt:", r.output);
        Assert.Equal(new[] { "first" }, File.ReadAllLines(Path.Combine(dir, "CUSTDISPLAY.TXT")));
    }
}
