// STAND-IN for System.Security.Cryptography.X509Certificates.X509Certificate2UI (the Windows certificate
// dialogs; Mono 6.8 throws NotImplementedException). Only the members SelreRa calls, as WinForms dialogs:
// the certificate view (general data, all fields and extensions, certification path) and the choice of
// certificates from a collection. Declared in namespace SelreRa so that SelreRa's code finds it first.
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace SelreRa
{
    public static class X509Certificate2UI
    {
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            using (var form = new CertificateViewForm(certificate))
                form.ShowDialog();
        }

        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title,
            string message, X509SelectionFlag selectionFlag)
        {
            using (var form = new CertificateSelectForm(certificates, title, message, selectionFlag == X509SelectionFlag.MultiSelection))
                return form.ShowDialog() == DialogResult.OK ? form.Selected : new X509Certificate2Collection();
        }
    }

    internal class CertificateViewForm : Form
    {
        internal readonly ListView Fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        internal readonly TreeView Path = new TreeView { Dock = DockStyle.Fill };

        public CertificateViewForm(X509Certificate2 cert)
        {
            Text = "Сертификат";
            Size = new Size(560, 520);
            StartPosition = FormStartPosition.CenterScreen;
            var general = new TextBox
            {
                Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                Text = "Кому выдан: " + cert.GetNameInfo(X509NameType.SimpleName, false) + Environment.NewLine +
                       "Кем выдан: " + cert.GetNameInfo(X509NameType.SimpleName, true) + Environment.NewLine +
                       "Действителен с " + cert.NotBefore + " по " + cert.NotAfter + Environment.NewLine +
                       (cert.HasPrivateKey ? "Есть закрытый ключ, соответствующий этому сертификату." : "")
            };
            Fields.Columns.Add("Поле", 200);
            Fields.Columns.Add("Значение", 320);
            AddField("Версия", "V" + cert.Version);
            AddField("Серийный номер", cert.SerialNumber);
            AddField("Алгоритм подписи", cert.SignatureAlgorithm.FriendlyName ?? cert.SignatureAlgorithm.Value);
            AddField("Издатель", cert.Issuer);
            AddField("Действителен с", cert.NotBefore.ToString());
            AddField("Действителен по", cert.NotAfter.ToString());
            AddField("Субъект", cert.Subject);
            AddField("Открытый ключ", (cert.PublicKey.Oid.FriendlyName ?? cert.PublicKey.Oid.Value) + " " + cert.PublicKey.EncodedKeyValue.Format(false));
            foreach (var ext in cert.Extensions)
                AddField(ext.Oid.FriendlyName ?? ext.Oid.Value, ext.Format(false));
            AddField("Отпечаток", cert.Thumbprint);

            using (var chain = new X509Chain { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } })
            {
                chain.Build(cert);
                TreeNodeCollection nodes = Path.Nodes;
                foreach (var element in chain.ChainElements.Cast<X509ChainElement>().Reverse())
                {
                    var node = nodes.Add(element.Certificate.GetNameInfo(X509NameType.SimpleName, false));
                    node.ToolTipText = string.Join(Environment.NewLine, element.ChainElementStatus.Select(s => s.StatusInformation));
                    nodes = node.Nodes;
                }
                Path.ExpandAll();
            }

            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Общие", general));
            tabs.TabPages.Add(Page("Состав", Fields));
            tabs.TabPages.Add(Page("Путь сертификации", Path));
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(tabs);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        private void AddField(string name, string value) => Fields.Items.Add(new ListViewItem(new[] { name, value }));

        private static TabPage Page(string text, Control control)
        {
            var page = new TabPage(text);
            page.Controls.Add(control);
            return page;
        }
    }

    internal class CertificateSelectForm : Form
    {
        internal readonly ListView List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public CertificateSelectForm(X509Certificate2Collection certificates, string title, string message, bool multiSelect)
        {
            Text = title;
            Size = new Size(640, 380);
            StartPosition = FormStartPosition.CenterScreen;
            List.MultiSelect = multiSelect;
            List.Columns.Add("Кому выдан", 200);
            List.Columns.Add("Кем выдан", 180);
            List.Columns.Add("Действителен по", 110);
            List.Columns.Add("Серийный номер", 130);
            foreach (var cert in certificates)
                List.Items.Add(new ListViewItem(new[]
                {
                    cert.GetNameInfo(X509NameType.SimpleName, false), cert.GetNameInfo(X509NameType.SimpleName, true),
                    cert.NotAfter.ToShortDateString(), cert.SerialNumber
                }) { Tag = cert });
            if (List.Items.Count > 0) List.Items[0].Selected = true;
            List.DoubleClick += (s, e) => ViewSelected();

            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var view = new Button { Text = "Просмотр сертификата", AutoSize = true };
            view.Click += (s, e) => ViewSelected();
            bar.Controls.AddRange(new Control[] { cancel, ok, view });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(List);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 24, Text = message });
            Controls.Add(bar);
        }

        internal X509Certificate2Collection Selected
            => new X509Certificate2Collection(List.SelectedItems.Cast<ListViewItem>().Select(i => (X509Certificate2)i.Tag).ToArray());

        private void ViewSelected()
        {
            if (List.SelectedItems.Count > 0)
                X509Certificate2UI.DisplayCertificate((X509Certificate2)List.SelectedItems[0].Tag);
        }
    }
}
