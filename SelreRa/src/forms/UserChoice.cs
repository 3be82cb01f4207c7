using System.Drawing;
using System.Text;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using SelreRa.Enums;

namespace SelreRa.forms
{
    /// <summary>
    /// Выбор пользователя, когда сертификат по умолчанию не подходит: выбрать новый сертификат из
    /// подходящих (в Collection), блокировать инициализацию или игнорировать. Закрытие окна - null.
    /// </summary>
    public class UserChoice : Form
    {
        internal readonly ListView Certificates = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        /// <summary>
        /// Stays null unless a button completes a choice, so closing the window returns null.
        /// </summary>
        private DefaultCertificateChoice? _choice;

        public UserChoice(string message, StringBuilder config, X509Certificate2Collection certificates)
        {
            Text = "Выбор сертификата";
            Size = new Size(680, 460);
            StartPosition = FormStartPosition.CenterScreen;
            Certificates.Columns.Add("Владелец", 260);
            Certificates.Columns.Add("Издатель", 200);
            Certificates.Columns.Add("Действует по", 120);
            // A null collection gives an empty list.
            foreach (var cert in certificates?.Cast<X509Certificate2>() ?? Enumerable.Empty<X509Certificate2>())
                Certificates.Items.Add(new ListViewItem(new[]
                {
                    cert.GetNameInfo(X509NameType.SimpleName, false), cert.GetNameInfo(X509NameType.SimpleName, true),
                    cert.NotAfter.ToShortDateString()
                }) { Tag = cert });

            // RightToLeft flow places Ignore at the right edge, then Block, with Choose leftmost.
            var bar = CryptoFormControls.Bar();
            bar.Controls.Add(ChoiceButton("Игнорировать", DefaultCertificateChoice.Ignore));
            bar.Controls.Add(ChoiceButton("Блокировать", DefaultCertificateChoice.BlockInit));
            bar.Controls.Add(ChoiceButton("Выбрать", DefaultCertificateChoice.SetNew));

            // Added first so the Fill list gets what the two top controls and the bottom bar
            // leave. The label added later sits above the text box.
            Controls.Add(Certificates);
            Controls.Add(new TextBox { Dock = DockStyle.Top, Height = 70, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = config?.ToString() });
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 36, Text = message });
            Controls.Add(bar);
        }

        private Button ChoiceButton(string text, DefaultCertificateChoice choice)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => Choose(choice);
            return button;
        }

        /// <summary>Выбранный сертификат (для SetNew).</summary>
        public X509Certificate2Collection Collection { get; private set; }

        internal void Choose(DefaultCertificateChoice choice)
        {
            if (choice == DefaultCertificateChoice.SetNew)
            {
                // MultiSelect is off, so the collection holds at most one certificate.
                Collection = new X509Certificate2Collection(Certificates.SelectedItems.Cast<ListViewItem>()
                    .Select(item => (X509Certificate2)item.Tag).ToArray());
                if (Collection.Count == 0)
                {
                    // With nothing selected the window stays open and Collection is left empty,
                    // not null.
                    MessageBox.Show(this, "Выберите сертификат из списка.", Text);
                    return;
                }
            }
            _choice = choice;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Hides the base method, so a call through a Form reference gets the plain DialogResult
        /// instead of the choice.
        /// </summary>
        public new DefaultCertificateChoice? ShowDialog()
        {
            base.ShowDialog();
            return _choice;
        }
    }
}
