using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CrPluginAPI.Enums;
using SelreRa.Models;
using SelreRa.utils;

namespace SelreRa.forms
{
    /// <summary>
    /// Окно перед операцией: параметры операции и контента, предпросмотр, подписи контента
    /// (с проверкой и протоколом), получатели. OK - выполнить операцию, Отмена - отказаться.
    /// </summary>
    public class CryptoFormEx : Form
    {
        /// <summary>
        /// Built once from the model. Only the signature tree and the receiver list are rebuilt
        /// later; the parameter list and the preview stay as first shown.
        /// </summary>
        private readonly ICryptoControlModel _model;
        internal readonly TreeView SignTree = new TreeView { Dock = DockStyle.Fill };
        internal readonly ListView ReceiverView = CryptoFormControls.CreateList("Получатель", "Серийный номер");

        public CryptoFormEx(ICryptoControlModel model)
        {
            _model = model;
            Text = EnumHelper.GetEnumDescription(model.Operation);
            Size = new Size(700, 560);
            StartPosition = FormStartPosition.CenterScreen;

            var tabs = new TabControl { Dock = DockStyle.Fill };
            var paramsList = CryptoFormControls.CreateList("Параметр", "Значение");
            // General parameters come first, then content parameters, all in one list.
            CryptoFormControls.Fill(paramsList, model.BeforeWindowParams());
            CryptoFormControls.Fill(paramsList, model.BeforeWindowContentParams());
            var tabParams = new TabPage("Параметры");
            tabParams.Controls.Add(paramsList);
            // The list was added first with Fill, so this bottom-docked preview keeps its 120
            // pixels and the list takes the rest.
            tabParams.Controls.Add(new TextBox
            {
                Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
                Text = model.GetContentPreview(4096)
            });
            tabs.TabPages.Add(tabParams);

            // The signatures tab exists only for a non-empty SignList. FillSigns and VerifySigns
            // walk SignList and are reachable only from here, so they never see null.
            if (model.SignList != null && model.SignList.Count > 0)
            {
                var tabSigns = new TabPage("Подписи контента");
                tabSigns.Controls.Add(SignTree);
                var bar = CryptoFormControls.Bar();
                bar.Controls.Add(CryptoFormControls.Button("Проверить", VerifySigns));
                bar.Controls.Add(CryptoFormControls.Button("Протокол", () => CryptoFormControls.Open(_model.GetProtocol())));
                tabSigns.Controls.Add(bar);
                tabs.TabPages.Add(tabSigns);
                FillSigns();
            }

            // Unlike signatures, an empty receiver list still gets its tab and only null hides it,
            // so an editable empty list can be filled.
            if (model.ReceiverList != null)
            {
                var tabReceivers = new TabPage("Получатели");
                tabReceivers.Controls.Add(ReceiverView);
                // Without CanEditRecivers the receivers are shown with no add or delete buttons.
                if (model.CanEditRecivers)
                {
                    var bar = CryptoFormControls.Bar();
                    bar.Controls.Add(CryptoFormControls.Button("Добавить", AddReceiver));
                    bar.Controls.Add(CryptoFormControls.Button("Удалить", DeleteReceiver));
                    tabReceivers.Controls.Add(bar);
                }
                tabs.TabPages.Add(tabReceivers);
                FillReceivers();
            }

            // The tabs are added before the top label and the bottom bar. WinForms lays out docked
            // controls starting from the last added, so the Fill tabs get only the space those two
            // leave.
            Controls.Add(tabs);
            Controls.Add(new Label
            {
                Dock = DockStyle.Top, Height = 36, Padding = new Padding(4),
                Text = model.ContentTitle + (string.IsNullOrEmpty(model.ContentDescription) ? "" : Environment.NewLine + model.ContentDescription)
            });
            Controls.Add(CryptoFormControls.OkCancel(this));
        }

        /// <summary>
        /// An exception from Verify is caught by the button wrapper and shown, and the tree is then
        /// left as it was.
        /// </summary>
        private void VerifySigns()
        {
            _model.Verify();
            FillSigns();
        }

        private void FillSigns()
        {
            // Rebuilt from scratch so the status symbols follow the latest verification.
            SignTree.Nodes.Clear();
            foreach (var sign in _model.SignList)
                SignTree.Nodes.Add(CryptoFormControls.SignNode(sign));
            SignTree.ExpandAll();
        }

        private void FillReceivers()
        {
            ReceiverView.Items.Clear();
            foreach (var receiver in _model.ReceiverList)
                ReceiverView.Items.Add(new ListViewItem(new[] { receiver.SubjectName ?? receiver.IssuerName, receiver.SerialNumber }) { Tag = receiver });
        }

        private void AddReceiver()
        {
            using (var dialog = new OpenFileDialog { Filter = "Сертификат (*.cer;*.crt)|*.cer;*.crt|Все файлы|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // A file that is not a readable certificate makes the constructor throw. The
                // button wrapper reports it and the list stays unchanged.
                _model.AddReceiver(new X509Certificate2(dialog.FileName));
                FillReceivers();
            }
        }

        private void DeleteReceiver()
        {
            // The selection is copied first and the view is rebuilt once after all deletions. With
            // nothing selected, only the refresh happens.
            foreach (var item in ReceiverView.SelectedItems.Cast<ListViewItem>().ToList())
                _model.DeleteReceiver((ReceiverModel)item.Tag);
            FillReceivers();
        }
    }

    /// <summary>Общие элементы окон операций.</summary>
    internal static class CryptoFormControls
    {
        internal static ListView CreateList(string first, string second)
        {
            // Column widths are 240 + 340 = 580 pixels, which fits the 700-pixel operation form.
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            list.Columns.Add(first, 240);
            list.Columns.Add(second, 340);
            return list;
        }

        internal static void Fill(ListView list, System.Collections.Generic.List<DataGridItem> items)
        {
            if (items == null) return;
            foreach (var item in items)
                list.Items.Add(new ListViewItem(new[] { item.Name, item.Value }));
        }

        internal static FlowLayoutPanel Bar() => new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };

        /// <summary>
        /// Every action runs inside try/catch. The exception is logged and shown with the button
        /// text as caption, so none escapes the Click handler.
        /// </summary>
        internal static Button Button(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    CryptoLogger.Log.Error(ex);
                    MessageBox.Show(button.FindForm(), ex.Message, text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            return button;
        }

        internal static FlowLayoutPanel OkCancel(Form form)
        {
            // With RightToLeft flow the first added control sits rightmost: Cancel at the right
            // edge, OK to its left.
            var bar = Bar();
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Width = 90 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
            bar.Controls.Add(cancel);
            bar.Controls.Add(ok);
            // Enter presses OK and Esc presses Cancel. Their DialogResult values close a modal
            // form with that result.
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return bar;
        }

        /// <summary>
        /// Builds the node recursively through CoSigns. With Num 1 the text reads like "&lt;status
        /// symbol&gt; 1. Subject (date)", and Tag keeps the sign.
        /// </summary>
        internal static TreeNode SignNode(TreeSign sign)
        {
            var node = new TreeNode($"{CertTreeRenderer.getStatusSymbol(sign.SignatureStatus)} {sign.Num}. {sign.Subject} ({sign.SignDate})") { Tag = sign };
            if (sign.CoSigns != null)
                foreach (var coSign in sign.CoSigns)
                    node.Nodes.Add(SignNode(coSign));
            return node;
        }

        /// <summary>Opens a file in its program; where the shell cannot open it (Mono), through xdg-open.</summary>
        internal static void Open(string path)
        {
            // Does nothing for an empty path or a file that does not exist, so a missing protocol
            // opens nothing and shows no error.
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return;
            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Reached when the shell cannot start the file. The path is quoted so that spaces
                // keep it a single argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
            }
        }
    }
}
