using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CrConsole;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Запуск программ из собранного дерева out/ так, как их запускает пользователь
    /// </summary>
    public static class OutTree
    {
        /// <summary>
        /// Three levels up from the test binaries, then out/.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "out"));

        public static (int Code, string Out, string Err) Run(string exe, string args, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Root, exe)}\" {args}")
            {
                WorkingDirectory = Root, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Mono maps path case and separators, as the user's environment does.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Both streams are read before waiting, so a full pipe cannot block the child
                // while the test waits.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                Assert.True(process.WaitForExit(timeoutMs), exe + " did not exit");
                return (process.ExitCode, output.Result, error.Result);
            }
        }
    }

    public class ConsoleTests
    {
        [Fact]
        public void HelpListsTheCommands()
        {
            var result = OutTree.Run("CrConsole.exe", "--help");
            Assert.Contains("verifyhash", result.Out);
            Assert.Contains("countersign", result.Out);
        }

        [Fact]
        public void CommandWithoutRunningClientEndsWithItsOwnMessage()
        {
            var result = OutTree.Run("CrConsole.exe", "calchash -file none.txt");
            // The exit code stays 0 when the client cannot start; only the message on stderr
            // tells.
            Assert.Equal(0, result.Code);
            Assert.Contains("Не удалось запустить Crypto+DE", result.Err);
        }

        [Fact]
        public void CommandLineBuildsThePipeRequest()
        {
            // Action and plugin are lowercased, keys lose their dashes, a bare flag gets "True",
            // and current_dir is always added.
            var request = CommandLine.ParsePipeRequest(new[] { "SIGN", "-File", "a.txt", "-q", "--plugin", "Other" });
            Assert.Equal("sign", request.Action);
            Assert.Equal("other", request.Plugin);
            Assert.Equal("a.txt", request.Param["file"]);
            Assert.Equal("True", request.Param["q"]);
            Assert.True(request.Param.ContainsKey("current_dir"));
            // Two actions, or none, are rejected.
            Assert.Throws<ArgumentException>(() => CommandLine.ParsePipeRequest(new[] { "sign", "verify" }));
            Assert.Throws<ArgumentException>(() => CommandLine.ParsePipeRequest(new[] { "-file", "a.txt" }));
        }
    }
}
