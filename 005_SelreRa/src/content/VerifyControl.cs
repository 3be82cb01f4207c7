using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelreRa.Models;
using SelreRa.utils;
using log4net;

namespace SelreRa.content
{
    /// <summary>
    /// Результат проверки одного контента: дерево подписей со статусами, параметры проверки,
    /// параметры и предпросмотр контента, кнопки протокола, открытия/сохранения контента и архива.
    /// </summary>
    public class VerifyControl : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        private readonly Label _lblTitle = new Label { Dock = DockStyle.Top, Height = 20, Font = new Font(Control.DefaultFont, FontStyle.Bold) };
        private readonly Label _lblResult = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        internal readonly TreeView SignTree = new TreeView { Dock = DockStyle.Fill };
        internal readonly ListView ParamsList = CreateList();
        private readonly ListView _contentList = CreateList();
        private readonly TextBox _preview = new TextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
        private readonly Button _btnOk = new Button { Text = "OK", Width = 90 };
        private IVerifyControlModel _verifyModel;

        public VerifyControl()
        {
            var tabSigns = new TabPage("Подписи");
            tabSigns.Controls.Add(SignTree);
            var tabParams = new TabPage("Параметры проверки");
            tabParams.Controls.Add(ParamsList);
            var tabContent = new TabPage("Контент");
            tabContent.Controls.Add(_contentList);
            tabContent.Controls.Add(_preview);
            _tabs.TabPages.AddRange(new[] { tabSigns, tabParams, tabContent });

            _btnOk.Click += (s, e) => { var f = FindForm(); if (f != null) { f.DialogResult = DialogResult.OK; f.Close(); } };
            _buttons.Controls.Add(_btnOk);
            AddButton("Протокол", OpenProtocol);
            AddButton("Открыть контент", OpenContent);
            AddButton("Сохранить контент", () => _verifyModel?.SaveContentToFile());
            AddButton("Архив", SaveInfoZip);

            Controls.Add(_tabs);
            Controls.Add(_buttons);
            Controls.Add(_lblResult);
            Controls.Add(_lblTitle);
            Size = new Size(620, 500);
        }

        private static ListView CreateList()
        {
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            list.Columns.Add("Параметр", 220);
            list.Columns.Add("Значение", 360);
            return list;
        }

        private void AddButton(string text, Action action)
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
                    Log.Error(ex);
                    MessageBox.Show(this, ex.Message, text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            _buttons.Controls.Add(button);
        }

        public bool ShowOkButton
        {
            get { return _btnOk.Visible; }
            set { _btnOk.Visible = value; }
        }

        /// <summary>Путь последнего сформированного протокола.</summary>
        public string ProtocolPath { get; private set; }

        public IVerifyControlModel VerifyModel
        {
            get { return _verifyModel; }
            set
            {
                _verifyModel = value;
                Fill();
            }
        }

        private void Fill()
        {
            SignTree.Nodes.Clear();
            ParamsList.Items.Clear();
            _contentList.Items.Clear();
            _preview.Text = "";
            if (_verifyModel == null)
            {
                _lblTitle.Text = _lblResult.Text = "";
                return;
            }

            _lblTitle.Text = _verifyModel.ContentTitle;
            if (_verifyModel.ShowFinalResult)
            {
                _lblResult.Text = _verifyModel.FinalResult == 1 ? "Подлинность данных подтверждена" : "Подлинность данных не подтверждена";
                _lblResult.ForeColor = _verifyModel.FinalResult == 1 ? Color.DarkGreen : Color.DarkRed;
            }
            else
                _lblResult.Text = $"Подписей: {SelreRaFormUtils.GetTotalSignCount(_verifyModel.SignList)}, действительных: {_verifyModel.CountValidSign}";

            foreach (var sign in _verifyModel.SignList)
                SignTree.Nodes.Add(SignNode(sign));
            SignTree.ExpandAll();
            FillList(ParamsList, _verifyModel.AfterWindowParams());
            FillList(_contentList, _verifyModel.AfterWindowContentParams());
            _preview.Text = _verifyModel.GetContentPreview(4096);
        }

        private static TreeNode SignNode(TreeSign sign)
        {
            var node = new TreeNode($"{CertTreeRenderer.getStatusSymbol(sign.SignatureStatus)} {sign.Num}. {sign.Subject} ({sign.SignDate}) {sign.Res}")
            {
                Tag = sign,
                ForeColor = sign.SignatureStatus == 0 ? Color.DarkGreen : sign.SignatureStatus == -1 ? Color.DarkRed : SystemColors.WindowText
            };
            if (sign.CoSigns != null)
                foreach (var coSign in sign.CoSigns)
                    node.Nodes.Add(SignNode(coSign));
            return node;
        }

        private static void FillList(ListView list, List<DataGridItem> items)
        {
            foreach (var item in items)
                list.Items.Add(new ListViewItem(new[] { item.Name, item.Value }));
        }

        private void OpenProtocol()
        {
            ProtocolPath = _verifyModel?.GenerateProtocol();
            if (!string.IsNullOrEmpty(ProtocolPath) && File.Exists(ProtocolPath))
                Process.Start(ProtocolPath);
        }

        private void OpenContent()
        {
            var path = _verifyModel?.SaveContentToTemp();
            if (!string.IsNullOrEmpty(path))
                Process.Start(path);
        }

        private void SaveInfoZip()
        {
            using (var dialog = new SaveFileDialog { Filter = "Архив (*.zip)|*.zip", FileName = "verify.zip" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _verifyModel.CreateInfoZip(dialog.FileName);
        }
    }
}
