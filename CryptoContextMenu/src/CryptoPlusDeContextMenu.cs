using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using CrNamedPipe;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace CryptoContextMenu {
    /// <summary>
    /// CryptoPlusDeContextMenu product
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    public class CryptoPlusDeContextMenu : SharpContextMenu {
        /// <summary>
        /// Five minutes, in milliseconds, as passed to NamedPipeClientStream.Connect, leaving a
        /// freshly started app time to open its pipe.
        /// </summary>
        private const int TimeoutConnect = 5 * 60 * 1000;
        private const string XmlExt = ".xml";
        /// <summary>
        /// Relative to the common application data folder, where CheckRunCryptoDe looks for the
        /// app.
        /// </summary>
        private static readonly string CryptoDePath = Path.Combine("Crypto+DE", "Crypto+DE.exe");
        /// <summary>
        /// Sent as the Plugin of every request, together with the action name of the menu item.
        /// </summary>
        private const string PluginName = "cryptofile";

        /// <summary>
        /// Determines whether this instance [can show menu].
        /// </summary>
        /// <returns>True if the menu item can be shown, otherwise false</returns>
        protected override bool CanShowMenu() {
            return true;
        }

        /// <summary>
        /// Creates the context menu. This can be a single menu item or a tree of them.
        /// </summary>
        /// <returns>
        /// The context menu for the shell context menu.
        /// </returns>
        protected override ContextMenuStrip CreateMenu() {
            // 1. Create the menu strip
            var menu = new ContextMenuStrip();

            // 2. Create the main item.
            var cryptoDeItem = new ToolStripMenuItem
            {
                Text = "Crypto+DE",
                Image = Properties.Resources.icon
            };
            // Crypto+DE
            //      sign
            var signItem = new ToolStripMenuItem("Подписать...", null, (sender, args) => ExecuteAction("sign"));
            cryptoDeItem.DropDownItems.Add(signItem);
            //      verify
            var verifyItem = new ToolStripMenuItem("Проверить ЭП...", null, (sender, args) => ExecuteAction("verify"));
            cryptoDeItem.DropDownItems.Add(verifyItem);
            cryptoDeItem.DropDownItems.Add(new ToolStripSeparator());
            // The XMLDSIG items and their separator appear only when every selected path ends in
            // .xml, compared without regard to case.
            if (SelectXmlOnly(SelectedItemPaths)) {
                //      signxml
                var signXmlItem = new ToolStripMenuItem("Подписать XMLDSIG...", null,
                    (sender, args) => ExecuteAction("signxml"));
                cryptoDeItem.DropDownItems.Add(signXmlItem);
                //      verifyxml
                var verifyXmlItem = new ToolStripMenuItem("Проверить XMLDSIG...", null,
                    (sender, args) => ExecuteAction("verifyxml"));
                cryptoDeItem.DropDownItems.Add(verifyXmlItem);
                cryptoDeItem.DropDownItems.Add(new ToolStripSeparator());
            }
            //      encrypt
            var encryptItem = new ToolStripMenuItem("Зашифровать...", null, (sender, args) => ExecuteAction("encrypt"));
            cryptoDeItem.DropDownItems.Add(encryptItem);
            //      decrypt
            var decryptItem = new ToolStripMenuItem("Расшифровать...", null, (sender, args) => ExecuteAction("decrypt"));
            cryptoDeItem.DropDownItems.Add(decryptItem);
            cryptoDeItem.DropDownItems.Add(new ToolStripSeparator());
            //      countersign
            var countersignItem =
                new ToolStripMenuItem("Заверить ЭП...", null, (sender, args) => ExecuteAction("countersign"));
            cryptoDeItem.DropDownItems.Add(countersignItem);

            // Finally add the menu items to the context menu
            menu.Items.Add(cryptoDeItem);
            return menu;
        }

        /// <summary>
        /// All returns true for an empty selection, so no selection counts as XML only.
        /// </summary>
        private static bool SelectXmlOnly(IEnumerable<string> itemPaths) {
            return itemPaths.All(item => item.EndsWith(XmlExt, StringComparison.OrdinalIgnoreCase));
        }

        private void ExecuteAction(string action) {
            try {
                CheckRunCryptoDe();

                // Each path is quoted and the quoted paths are joined with "|", so two files a.txt
                // and b.txt are sent as "a.txt"|"b.txt".
                string filesToString = string.Join("|", SelectedItemPaths.Select(path => "\"" + path + "\""));

                var req = new CrNamedPipeRequest {
                    Plugin = PluginName,
                    Action = action,
                    Param = new Dictionary<string, string> {
                        {"file", filesToString}
                    },
                    RequiresResponse = false
                };

                // The pipe work runs on its own thread so the Explorer menu click returns at once
                // while Connect waits for the app to open its pipe.
                var thread = new Thread(() => SendToCryptoDe(req));
                thread.Start();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Crypto+DE - Ошибка");
            }
        }

        private static void SendToCryptoDe(CrNamedPipeRequest req) {
            try {
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", "CryptoPlusDe_NamedPipe",
                    PipeDirection.InOut)) {
                    // If nothing opens the pipe within the timeout, a TimeoutException is thrown
                    // and a message box is shown.
                    pipeStream.Connect(TimeoutConnect);
                    BinaryFormatter f = new BinaryFormatter();
                    f.Serialize(pipeStream, req);
                    // The request needs no response, so the stream is drained until the server
                    // closes its end before it is disposed.
                    while (pipeStream.ReadByte() != -1) {
                    }
                }
            } catch (TimeoutException ex) {
                MessageBox.Show("Не удалось подключиться к Crypto+DE, истекло время ожидания", "Crypto+DE - Ошибка");
            } catch (Exception ex) {
            }
        }

        private static void CheckRunCryptoDe() {
            // Программа Crypto+DE должна быть запущена, проверим это
            bool isNewInstance;
            // The mutex is only probed and released at once: if this call created it, no other
            // process held "mutexCrClient", so the app is taken as not running and is started.
            using (new Mutex(true, "mutexCrClient", out isNewInstance)) {
            }
            // An existing mutex or an open pipe means the app is already up, so nothing is launched.
            if (!isNewInstance || IsPipeServerRunning()) return;

            // Запустим Crypto+DE
            try {
                Process.Start(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CryptoDePath)
                );
            } catch (Exception ex) {
                // The launch failure is rethrown as a plain exception, which ExecuteAction
                // catches, so no request is sent.
                throw new Exception("Не удалось запустить Crypto+DE");
            }
        }

        /// <summary>
        /// Под Mono именованный мьютекс виден только своему процессу: запущенный клиент узнаём по его каналу
        /// </summary>
        private static bool IsPipeServerRunning() {
            try {
                using (var probe = new NamedPipeClientStream(".", "CryptoPlusDe_NamedPipe", PipeDirection.InOut))
                    probe.Connect(500);
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
