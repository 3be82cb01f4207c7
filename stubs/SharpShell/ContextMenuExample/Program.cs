// Stand-in for Explorer's part of the Crypto+DE context menu (Explorer is not here): selects the files given
// on the command line, asks the extension for its menu, shows it as text and clicks the named item.
// Usage: ContextMenuExample.exe [-click "<item text>"] <file> [<file> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CryptoContextMenu;

namespace ContextMenuExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var click = args.Length > 1 && args[0] == "-click" ? args[1] : null;
            var extension = new CryptoPlusDeContextMenu();
            extension.Initialize(args.Skip(click == null ? 0 : 2).Select(Path.GetFullPath));

            var menu = extension.QueryContextMenu();
            if (menu == null)
            {
                Console.WriteLine("Расширение не показывает меню для этих файлов");
                return 1;
            }
            var items = Show(menu.Items, "");
            if (click == null)
                return 0;

            var item = items.FirstOrDefault(i => i.Text == click);
            if (item == null)
            {
                Console.Error.WriteLine("В меню нет пункта \"" + click + "\"");
                return 1;
            }
            Console.WriteLine("Выбран пункт \"" + click + "\"");
            item.PerformClick();
            return 0;
        }

        private static List<ToolStripMenuItem> Show(ToolStripItemCollection items, string indent)
        {
            var menuItems = new List<ToolStripMenuItem>();
            foreach (ToolStripItem item in items)
            {
                Console.WriteLine(indent + (item is ToolStripSeparator ? "--------" : item.Text));
                if (!(item is ToolStripMenuItem menuItem))
                    continue;
                menuItems.Add(menuItem);
                menuItems.AddRange(Show(menuItem.DropDownItems, indent + "    "));
            }
            return menuItems;
        }
    }
}
