using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CrClient
{
    /// <summary>
    /// Окно "О программе": версия клиента и загруженные плагины
    /// </summary>
    public class AboutBox : Form
    {
        public static string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public AboutBox(string[] pluginDescriptions)
        {
            Text = "О программе";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(380, 240);

            var plugins = new ListBox { Dock = DockStyle.Fill };
            // A null array is treated as empty and null entries are dropped, because ListBox items
            // cannot be null.
            plugins.Items.AddRange((pluginDescriptions ?? new string[0]).Where(d => d != null).Cast<object>().ToArray());
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // The Fill list is added first, so the label and button added after it are docked
            // first and the list takes the space left between them.
            Controls.Add(plugins);
            Controls.Add(new Label
            {
                Text = $"Crypto+ DE (Desktop Edition)\r\nВерсия {AssemblyVersion}\r\n\r\nЗагруженные модули:",
                Dock = DockStyle.Top,
                Height = 70
            });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
