using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrightIdeasSoftware;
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
        public readonly TreeListView SignTree = new TreeListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        internal readonly ListView ParamsList = CreateList();
        private readonly ListView _contentList = CreateList();
        private readonly TextBox _preview = new TextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
        private readonly Button _btnOk = new Button { Text = "OK", Width = 90 };
        private IVerifyControlModel _verifyModel;

        public VerifyControl()
        {
            AddColumn("№", "Num", 60, t => t.Num);
            AddColumn("Владелец сертификата", "Subject", 200, t => t.Certificate?.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false));
            AddColumn("Дата подписи", "SignDate", 170, t => t.SignDate?.Replace(Environment.NewLine, " "));
            AddColumn("ЭП", "MathResult", 40, t => CertTreeRenderer.getStatusSymbol(t.MathResult).ToString());
            AddColumn("Сертификат", "CertResult", 80, t => CertTreeRenderer.getStatusSymbol(t.CertResult).ToString());
            AddColumn("КЭП", "QualResult", 50, t => CertTreeRenderer.getStatusSymbol(t.QualResult).ToString());
            AddColumn("CAdES", "CadesResult", 60, t => CertTreeRenderer.getStatusSymbol(t.CadesResult).ToString());
            AddColumn("Ресурс", "Res", 120, t => t.Res);
            // A node expands only when it has co-signatures; null CoSigns counts as none.
            SignTree.CanExpandGetter = model => ((TreeSign)model).CoSigns?.Count > 0;
            SignTree.ChildrenGetter = model => ((TreeSign)model).CoSigns;
            SignTree.TreeColumnRenderer = new CertTreeRenderer();
            SignTree.FormatRow += (s, e) =>
            {
                var status = ((TreeSign)e.Model).SignatureStatus;
                // Status 0 is green, -1 is red, and any other value uses the default colour.
                e.Item.ForeColor = status == 0 ? Color.DarkGreen : status == -1 ? Color.DarkRed : SystemColors.WindowText;
            };
            SignTree.DoubleClick += (s, e) =>
            {
                // Nodes without a certificate ignore double-click.
                if (SignTree.SelectedObject is TreeSign sign && sign.Certificate != null)
                    SelreRaUiUtil.ShowCert(sign.Certificate);
            };
            var tabSigns = new TabPage("Подписи");
            tabSigns.Controls.Add(SignTree);
            var tabParams = new TabPage("Параметры проверки");
            tabParams.Controls.Add(ParamsList);
            var tabContent = new TabPage("Контент");
            tabContent.Controls.Add(_contentList);
            tabContent.Controls.Add(_preview);
            _tabs.TabPages.AddRange(new[] { tabSigns, tabParams, tabContent });

            // Closes the host form with DialogResult.OK. Does nothing if the control is not on a
            // form.
            _btnOk.Click += (s, e) => { var f = FindForm(); if (f != null) { f.DialogResult = DialogResult.OK; f.Close(); } };
            _buttons.Controls.Add(_btnOk);
            AddButton("Протокол", OpenProtocol);
            AddButton("Открыть контент", OpenContent);
            // Does nothing when no model is set.
            AddButton("Сохранить контент", () => _verifyModel?.SaveContentToFile());
            AddButton("Архив", SaveInfoZip);

            // The fill control is added first so it takes only the space left after the bottom
            // buttons and top labels are docked. The title, added last, sits above the result
            // line.
            Controls.Add(_tabs);
            Controls.Add(_buttons);
            Controls.Add(_lblResult);
            Controls.Add(_lblTitle);
            Size = new Size(620, 500);
        }

        private void AddColumn(string text, string aspect, int width, Func<TreeSign, string> getter)
        {
            var column = new OLVColumn { Text = text, AspectName = aspect, Width = width, AspectGetter = model => getter((TreeSign)model) };
            // Added to both AllColumns and Columns so ObjectListView both knows the column and
            // shows it.
            SignTree.AllColumns.Add(column);
            SignTree.Columns.Add(column);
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
                // An exception in any button action is logged and shown in a message box instead
                // of leaving the click handler.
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
                // Any assignment refills the whole view; null clears it.
                Fill();
            }
        }

        private void Fill()
        {
            // Old data is cleared first so a null model leaves nothing from the previous one.
            SignTree.Objects = null;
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

            SignTree.Objects = _verifyModel.SignList;
            SignTree.ExpandAll();
            SelreRaFormUtils.SetResultSignVerify(SignTree, _verifyModel.VerifyJson);
            SelreRaFormUtils.ShowVerifyResultColumns(SignTree);
            CertTreeRenderer.resizeTreeColumn(SignTree, Log);
            FillList(ParamsList, _verifyModel.AfterWindowParams());
            FillList(_contentList, _verifyModel.AfterWindowContentParams());
            // Passes 4096 as the preview limit so large content is not loaded whole into the text
            // box.
            _preview.Text = _verifyModel.GetContentPreview(4096);
        }

        private static void FillList(ListView list, List<DataGridItem> items)
        {
            foreach (var item in items)
                list.Items.Add(new ListViewItem(new[] { item.Name, item.Value }));
        }

        private void OpenProtocol()
        {
            // Overwritten on every protocol request, and null when no model is set.
            ProtocolPath = _verifyModel?.GenerateProtocol();
            SelreRa.forms.CryptoFormControls.Open(ProtocolPath);
        }

        private void OpenContent()
        {
            SelreRa.forms.CryptoFormControls.Open(_verifyModel?.SaveContentToTemp());
        }

        private void SaveInfoZip()
        {
            // The archive is written only when the user confirms the dialog.
            using (var dialog = new SaveFileDialog { Filter = "Архив (*.zip)|*.zip", FileName = "verify.zip" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _verifyModel.CreateInfoZip(dialog.FileName);
        }
    }
}
