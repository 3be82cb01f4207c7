using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using CrNamedPipe;
using CryptoContextMenu;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CryptoContextMenu driven as Explorer would (SharpShell stand-in): select files, build the menu, click
    /// </summary>
    public class ContextMenuTests
    {
        private static List<ToolStripMenuItem> Items(params string[] files)
        {
            var extension = new CryptoPlusDeContextMenu();
            extension.Initialize(files);
            // The single top item holds the submenu with the actions.
            var root = (ToolStripMenuItem)extension.QueryContextMenu().Items[0];
            return root.DropDownItems.OfType<ToolStripMenuItem>().ToList();
        }

        /// <summary>
        /// Mono keeps a named mutex until its owning thread ends; the menu's "mutexCrClient" probe must not outlive the click
        /// </summary>
        private static void OnOwnThread(ThreadStart action)
        {
            var thread = new Thread(action);
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void EachItemSendsItsActionAndTheFilesToCryptofile()
        {
            var requests = new List<CrNamedPipeRequest>();
            // Two instances let the probe and the request connect without waiting for each other.
            using (var server = new NamedPipeServerStream("CryptoPlusDe_NamedPipe", PipeDirection.InOut, 2))
            {
                new Thread(() =>
                {
                    // Seven items, seven requests; the thread is a background one so it cannot
                    // keep the run alive if fewer come.
                    while (requests.Count < 7)
                    {
                        server.WaitForConnection();
                        // requests is locked here and in the wait below because the click thread
                        // reads its Count.
                        try { lock (requests) requests.Add((CrNamedPipeRequest)new BinaryFormatter().Deserialize(server)); }
                        catch (Exception) { } // the menu's "is the client running" probe sends nothing
                        // Disconnect frees the instance for the next WaitForConnection.
                        server.Disconnect();
                    }
                }) { IsBackground = true }.Start();

                OnOwnThread(() =>
                {
                    foreach (var item in Items("/tmp/a.xml", "/tmp/b.xml"))
                    {
                        var count = requests.Count;
                        item.PerformClick();
                        // A timeout is not asserted here; a missing request shows up in the final
                        // comparison.
                        SpinWait.SpinUntil(() => { lock (requests) return requests.Count > count; }, 10000);
                    }
                });
            }
            Assert.Equal(new[] { "sign", "verify", "signxml", "verifyxml", "encrypt", "decrypt", "countersign" },
                requests.Select(r => r.Action));
            Assert.All(requests, r => Assert.Equal("cryptofile", r.Plugin));
            // Each file is quoted and the list joined with '|'.
            Assert.All(requests, r => Assert.Equal("\"/tmp/a.xml\"|\"/tmp/b.xml\"", r.Param["file"]));
        }

        [Fact]
        public void XmlItemsOnlyWhenEverySelectedFileIsXml()
        {
            Assert.DoesNotContain(Items("/tmp/a.txt", "/tmp/b.xml"), item => item.Text.Contains("XMLDSIG"));
            // The .xml check ignores case.
            Assert.Equal(2, Items("/tmp/a.XML", "/tmp/b.xml").Count(item => item.Text.Contains("XMLDSIG")));
        }

        [Fact]
        public void WithoutTheClientItTriesToStartIt()
        {
            var check = typeof(CryptoPlusDeContextMenu).GetMethod("CheckRunCryptoDe", BindingFlags.NonPublic | BindingFlags.Static);
            Exception error = null;
            // Invoke wraps the method's exception in TargetInvocationException, so the inner one
            // carries the message.
            OnOwnThread(() => error = Record.Exception(() => check.Invoke(null, null))?.InnerException);
            Assert.Equal("Не удалось запустить Crypto+DE", error?.Message);
        }
    }
}
