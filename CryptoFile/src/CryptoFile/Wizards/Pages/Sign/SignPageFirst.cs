/*
 * Collects the inputs for signing a file: a data file path, a signature file path, two signing
 * flags, a CAdES format key, a usage choice and a comment. LoadPage copies these from the shared
 * PageParams string dictionary into the controls, and SavePage writes them back in the same
 * encoding. CheckPageIsValid rebuilds ValidationMessage and passes only when it stays empty. The
 * two checkbox handlers and the text box EnabledChanged handler cooperate so that the signature
 * path box is disabled and blanked while the search option is on, and its typed text comes back
 * when it is re-enabled.
 */
using CrPluginAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CryptoFile.Wizards.Pages.Sign
{
    public class SignPageFirst : Wizard.WizardPage
    {
        private const string TitleText = "Подписание файла";
        private const string SubTitleText = "Укажите файл и необходимые параметры для его подписания";

        private IContainer components;
        private GroupBox gbParams;
        private OpenFileDialog openFileDialog;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnSignFileName;
        protected TextBox tboxSignFileName;
        protected Button btnDataFileName;
        protected TextBox tboxDataFileName;
        private Label lblSignFileName;
        private Label lblDataFileName;
        /// <summary>
        /// Besides the checkbox itself, its Tag serves as a busy flag for CheckBox_CheckedChanged.
        /// </summary>
        protected CheckBox chbSearchFile;
        protected CheckBox chbAttached;
        private CheckBox chbAddResourceId;
        private TableLayoutPanel tableLayoutPanel3;
        private GroupBox gbSignFormat;
        private GroupBox gbSignUsage;
        private FlowLayoutPanel flpnlRevocationMode;
        private RadioButton rbtnSignUsage;
        private RadioButton rbtnSignUsage0;
        private RadioButton rbtnSignUsage1;
        private RadioButton rbtnSignUsage2;
        private RadioButton rbtnSignUsage3;
        private RadioButton rbtnSignUsage4;
        private RadioButton rbtnSignUsage5;
        private TextBox tboxSignComment;
        private Label lblSignComment;
        private GroupBox groupBox2;
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel2;
        private GroupBox groupBox1;
        private FlowLayoutPanel flowLayoutPanel3;
        private ComboBox cbSignFormat;

        public SignPageFirst(Dictionary<CrPluginAPI.CrPlugin.SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams) : base(parameters, pageParams)
        {
            // Must run first, because the combo box and its Key/Value binding members are created
            // there.
            InitializeComponent();
            
            // Keys are what gets saved and reloaded as signFormat and values are what the list
            // shows, so a stored "1" displays CAdES-T; there is no item for "2".
            var dataSourceUsageType = new Dictionary<string, string>
            {
                { "0", "CAdES-BES" },
                { "1", "CAdES-T" },
                { "3", "CAdES-C" }
            };
            cbSignFormat.DataSource = new BindingSource(dataSourceUsageType, null);
        }

        public override string Title { get => TitleText; }
        public override string SubTitle { get => SubTitleText; }

        public override void LoadPage()
        {
            // Every key read here must exist in PageParams or the indexer throws; both paths are
            // stored as Base64 of UTF-8 text, so a non-Base64 value throws FormatException.
            tboxDataFileName.Text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["content"]));
            tboxSignFileName.Text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["signature"]));
            chbSearchFile.Checked = Convert.ToBoolean(PageParams["searchFile"]);
            chbAttached.Checked = Convert.ToBoolean(PageParams["attached"]);
            chbAddResourceId.Checked = Convert.ToBoolean(PageParams["addResourceId"]);
            cbSignFormat.SelectedValue = PageParams["signFormat"];
            string signUsage = PageParams["signUsage"];
            // A blank value selects the unset choice, which mirrors SavePage writing an empty
            // string for it. A non-blank value checks at most the one radio whose Tag matches and
            // unchecks the rest; if none match, none of the six is checked.
            if (!string.IsNullOrWhiteSpace(signUsage))
            {
                rbtnSignUsage0.Checked = signUsage.Equals(rbtnSignUsage0.Tag);
                rbtnSignUsage1.Checked = signUsage.Equals(rbtnSignUsage1.Tag);
                rbtnSignUsage2.Checked = signUsage.Equals(rbtnSignUsage2.Tag);
                rbtnSignUsage3.Checked = signUsage.Equals(rbtnSignUsage3.Tag);
                rbtnSignUsage4.Checked = signUsage.Equals(rbtnSignUsage4.Tag);
                rbtnSignUsage5.Checked = signUsage.Equals(rbtnSignUsage5.Tag);
            }
            else
            {
                rbtnSignUsage.Checked = true;
            }
            tboxSignComment.Text = PageParams["signComment"];
        }

        public override void SavePage()
        {
            PageParams["content"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tboxDataFileName.Text));
            PageParams["signature"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tboxSignFileName.Text));
            PageParams["searchFile"] = chbSearchFile.Checked.ToString();
            PageParams["attached"] = chbAttached.Checked.ToString();
            PageParams["addResourceId"] = chbAddResourceId.Checked.ToString();
            // Throws if the combo box has no selection.
            PageParams["signFormat"] = cbSignFormat.SelectedValue.ToString();
            string signUsage = string.Empty;
            if (rbtnSignUsage0.Checked)
            {
                signUsage = rbtnSignUsage0.Tag.ToString();
            }
            else if (rbtnSignUsage1.Checked)
            {
                signUsage = rbtnSignUsage1.Tag.ToString();
            }
            else if (rbtnSignUsage2.Checked)
            {
                signUsage = rbtnSignUsage2.Tag.ToString();
            }
            else if (rbtnSignUsage3.Checked)
            {
                signUsage = rbtnSignUsage3.Tag.ToString();
            }
            else if (rbtnSignUsage4.Checked)
            {
                signUsage = rbtnSignUsage4.Tag.ToString();
            }
            else if (rbtnSignUsage5.Checked)
            {
                signUsage = rbtnSignUsage5.Tag.ToString();
            }
            PageParams["signUsage"] = signUsage;
            PageParams["signComment"] = tboxSignComment.Text;
        }

        public override bool CheckPageIsValid()
        {
            // Cleared first so that only messages from this run decide the result.
            ValidationMessage.Clear();
            SignUtils.CheckValidFilesNames(tboxDataFileName.Text, "подписываемый", tboxSignFileName.Text, Parameters, ValidationMessage);
            // With an attached signature, either path is enough; otherwise the data file path is
            // mandatory.
            if (chbAttached.Checked)
            {
                if (string.IsNullOrWhiteSpace(tboxDataFileName.Text) && string.IsNullOrWhiteSpace(tboxSignFileName.Text))
                {
                    ValidationMessage.AppendLine($"Необходимо указать подписываемый файл \nили файл ЭП (присоединенной).");
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(tboxDataFileName.Text))
                {
                    ValidationMessage.AppendLine($"Необходимо указать подписываемый файл \nили поставить галочку \"{chbAttached.Text}\".");
                }
            }
            return ValidationMessage.Length == 0;
        }

        private void btnDataFileName_Click(object sender, EventArgs e)
        {
            // Cancelling leaves the text box unchanged; both buttons share this dialog, so it
            // reopens with the previous pick.
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            tboxDataFileName.Text = openFileDialog.FileName;
        }

        private void btnSignFileName_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            tboxSignFileName.Text = openFileDialog.FileName;
        }

        /// <summary>
        /// Both checkboxes raise this handler, and unchecking chbSearchFile below re-raises it. The
        /// non-null Tag makes that nested call return at once. For example, checking attached while
        /// search is on turns search off and disables it, which re-enables the signature path box
        /// and its button.
        /// </summary>
        protected virtual void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (chbSearchFile.Tag != null)
            {
                return;
            }
            chbSearchFile.Tag = chbSearchFile;
            if (chbAttached.Checked)
            {
                chbSearchFile.Checked = false;
            }
            chbSearchFile.Enabled = !chbAttached.Checked;
            tboxSignFileName.Enabled = !chbSearchFile.Checked;
            btnSignFileName.Enabled = tboxSignFileName.Enabled;
            chbSearchFile.Tag = null;
        }

        private void tboxSignFileName_EnabledChanged(object sender, EventArgs e)
        {
            // On enable, the text saved in Tag is restored; the first time, Tag is null and the
            // box ends up empty. On disable, the text is saved and cleared, so SavePage stores an
            // empty signature path while search is on.
            if (tboxSignFileName.Enabled)
            {
                tboxSignFileName.Text = tboxSignFileName.Tag as string;
                tboxSignFileName.Tag = string.Empty;
            }
            else
            {
                tboxSignFileName.Tag = tboxSignFileName.Text;
                tboxSignFileName.Text = string.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The seven usage radios share one FlowLayoutPanel, so checking one clears the others. The
        /// unset radio starts checked and has no Tag. Both checkboxes are wired to
        /// CheckBox_CheckedChanged, and the combo box binds Key as its value and Value as its
        /// display text.
        /// </summary>
        private void InitializeComponent()
        {
            gbParams = new GroupBox();
            tableLayoutPanel3 = new TableLayoutPanel();
            gbSignUsage = new GroupBox();
            flpnlRevocationMode = new FlowLayoutPanel();
            rbtnSignUsage = new RadioButton();
            rbtnSignUsage0 = new RadioButton();
            rbtnSignUsage1 = new RadioButton();
            rbtnSignUsage2 = new RadioButton();
            rbtnSignUsage3 = new RadioButton();
            rbtnSignUsage4 = new RadioButton();
            rbtnSignUsage5 = new RadioButton();
            groupBox2 = new GroupBox();
            panel1 = new Panel();
            tboxSignComment = new TextBox();
            lblSignComment = new Label();
            chbAddResourceId = new CheckBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            btnSignFileName = new Button();
            tboxSignFileName = new TextBox();
            btnDataFileName = new Button();
            tboxDataFileName = new TextBox();
            lblSignFileName = new Label();
            lblDataFileName = new Label();
            tableLayoutPanel2 = new TableLayoutPanel();
            groupBox1 = new GroupBox();
            flowLayoutPanel3 = new FlowLayoutPanel();
            chbAttached = new CheckBox();
            chbSearchFile = new CheckBox();
            gbSignFormat = new GroupBox();
            openFileDialog = new OpenFileDialog();
            cbSignFormat = new ComboBox();
            gbParams.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            gbSignUsage.SuspendLayout();
            flpnlRevocationMode.SuspendLayout();
            groupBox2.SuspendLayout();
            panel1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            groupBox1.SuspendLayout();
            flowLayoutPanel3.SuspendLayout();
            gbSignFormat.SuspendLayout();
            SuspendLayout();
            // 
            // gbParams
            // 
            gbParams.Controls.Add(tableLayoutPanel3);
            gbParams.Controls.Add(tableLayoutPanel1);
            gbParams.Controls.Add(tableLayoutPanel2);
            gbParams.Dock = DockStyle.Fill;
            gbParams.Location = new Point(5, 5);
            gbParams.Name = "gbParams";
            gbParams.Padding = new Padding(5);
            gbParams.Size = new Size(680, 395);
            gbParams.TabIndex = 2;
            gbParams.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 2;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42.83582F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 57.16418F));
            tableLayoutPanel3.Controls.Add(gbSignUsage, 0, 0);
            tableLayoutPanel3.Controls.Add(groupBox2, 1, 0);
            tableLayoutPanel3.Dock = DockStyle.Top;
            tableLayoutPanel3.Location = new Point(5, 173);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel3.Size = new Size(670, 128);
            tableLayoutPanel3.TabIndex = 9;
            // 
            // gbSignUsage
            // 
            gbSignUsage.Controls.Add(flpnlRevocationMode);
            gbSignUsage.Dock = DockStyle.Fill;
            gbSignUsage.Location = new Point(3, 3);
            gbSignUsage.Name = "gbSignUsage";
            gbSignUsage.Size = new Size(280, 122);
            gbSignUsage.TabIndex = 7;
            gbSignUsage.TabStop = false;
            gbSignUsage.Text = "Использование ЭП";
            // 
            // flpnlRevocationMode
            // 
            flpnlRevocationMode.Controls.Add(rbtnSignUsage);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage0);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage1);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage2);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage3);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage4);
            flpnlRevocationMode.Controls.Add(rbtnSignUsage5);
            flpnlRevocationMode.Dock = DockStyle.Fill;
            flpnlRevocationMode.FlowDirection = FlowDirection.TopDown;
            flpnlRevocationMode.Location = new Point(3, 16);
            flpnlRevocationMode.Margin = new Padding(0);
            flpnlRevocationMode.Name = "flpnlRevocationMode";
            flpnlRevocationMode.Size = new Size(274, 103);
            flpnlRevocationMode.TabIndex = 4;
            // 
            // rbtnSignUsage
            // 
            rbtnSignUsage.AutoSize = true;
            rbtnSignUsage.Checked = true;
            rbtnSignUsage.Dock = DockStyle.Top;
            rbtnSignUsage.Location = new Point(3, 3);
            rbtnSignUsage.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage.Name = "rbtnSignUsage";
            rbtnSignUsage.Size = new Size(89, 17);
            rbtnSignUsage.TabIndex = 2;
            rbtnSignUsage.TabStop = true;
            rbtnSignUsage.Text = "Не задано";
            rbtnSignUsage.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage0
            // 
            rbtnSignUsage0.AutoSize = true;
            rbtnSignUsage0.Dock = DockStyle.Top;
            rbtnSignUsage0.Location = new Point(3, 26);
            rbtnSignUsage0.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage0.Name = "rbtnSignUsage0";
            rbtnSignUsage0.Size = new Size(89, 17);
            rbtnSignUsage0.TabIndex = 1;
            rbtnSignUsage0.Tag = "1.2.643.6.3.1.0";
            rbtnSignUsage0.Text = "Создание";
            rbtnSignUsage0.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage1
            // 
            rbtnSignUsage1.AutoSize = true;
            rbtnSignUsage1.Dock = DockStyle.Top;
            rbtnSignUsage1.Location = new Point(3, 49);
            rbtnSignUsage1.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage1.Name = "rbtnSignUsage1";
            rbtnSignUsage1.Size = new Size(89, 17);
            rbtnSignUsage1.TabIndex = 0;
            rbtnSignUsage1.Tag = "1.2.643.6.3.1.1";
            rbtnSignUsage1.Text = "Исправлено";
            rbtnSignUsage1.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage2
            // 
            rbtnSignUsage2.AutoSize = true;
            rbtnSignUsage2.Dock = DockStyle.Top;
            rbtnSignUsage2.Location = new Point(3, 72);
            rbtnSignUsage2.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage2.Name = "rbtnSignUsage2";
            rbtnSignUsage2.Size = new Size(89, 17);
            rbtnSignUsage2.TabIndex = 5;
            rbtnSignUsage2.Tag = "1.2.643.6.3.1.2";
            rbtnSignUsage2.Text = "Ознакомлен";
            rbtnSignUsage2.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage3
            // 
            rbtnSignUsage3.AutoSize = true;
            rbtnSignUsage3.Dock = DockStyle.Top;
            rbtnSignUsage3.Location = new Point(145, 3);
            rbtnSignUsage3.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage3.Name = "rbtnSignUsage3";
            rbtnSignUsage3.Size = new Size(91, 17);
            rbtnSignUsage3.TabIndex = 4;
            rbtnSignUsage3.Tag = "1.2.643.6.3.1.3";
            rbtnSignUsage3.Text = "Согласовано";
            rbtnSignUsage3.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage4
            // 
            rbtnSignUsage4.AutoSize = true;
            rbtnSignUsage4.Dock = DockStyle.Top;
            rbtnSignUsage4.Location = new Point(145, 26);
            rbtnSignUsage4.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage4.Name = "rbtnSignUsage4";
            rbtnSignUsage4.Size = new Size(91, 17);
            rbtnSignUsage4.TabIndex = 3;
            rbtnSignUsage4.Tag = "1.2.643.6.3.1.4";
            rbtnSignUsage4.Text = "Подписано";
            rbtnSignUsage4.UseVisualStyleBackColor = true;
            // 
            // rbtnSignUsage5
            // 
            rbtnSignUsage5.AutoSize = true;
            rbtnSignUsage5.Dock = DockStyle.Top;
            rbtnSignUsage5.Location = new Point(145, 49);
            rbtnSignUsage5.Margin = new Padding(3, 3, 50, 3);
            rbtnSignUsage5.Name = "rbtnSignUsage5";
            rbtnSignUsage5.Size = new Size(91, 17);
            rbtnSignUsage5.TabIndex = 6;
            rbtnSignUsage5.Tag = "1.2.643.6.3.1.5";
            rbtnSignUsage5.Text = "Утверждено";
            rbtnSignUsage5.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(panel1);
            groupBox2.Controls.Add(chbAddResourceId);
            groupBox2.Dock = DockStyle.Fill;
            groupBox2.Location = new Point(289, 3);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(378, 122);
            groupBox2.TabIndex = 8;
            groupBox2.TabStop = false;
            groupBox2.Text = "Дополнительные параметры";
            // 
            // panel1
            // 
            panel1.AutoSize = true;
            panel1.Controls.Add(tboxSignComment);
            panel1.Controls.Add(lblSignComment);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(3, 16);
            panel1.Name = "panel1";
            panel1.Padding = new Padding(5);
            panel1.Size = new Size(372, 76);
            panel1.TabIndex = 5;
            // 
            // tboxSignComment
            // 
            tboxSignComment.Dock = DockStyle.Fill;
            tboxSignComment.Location = new Point(5, 24);
            tboxSignComment.Margin = new Padding(0);
            tboxSignComment.Multiline = true;
            tboxSignComment.Name = "tboxSignComment";
            tboxSignComment.Size = new Size(362, 47);
            tboxSignComment.TabIndex = 4;
            // 
            // lblSignComment
            // 
            lblSignComment.AutoSize = true;
            lblSignComment.Dock = DockStyle.Top;
            lblSignComment.Location = new Point(5, 5);
            lblSignComment.Name = "lblSignComment";
            lblSignComment.Padding = new Padding(0, 3, 0, 3);
            lblSignComment.Size = new Size(104, 19);
            lblSignComment.TabIndex = 3;
            lblSignComment.Text = "Комментарий к ЭП";
            lblSignComment.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // chbAddResourceId
            // 
            chbAddResourceId.AutoSize = true;
            chbAddResourceId.Dock = DockStyle.Bottom;
            chbAddResourceId.Location = new Point(3, 92);
            chbAddResourceId.Margin = new Padding(3, 3, 20, 3);
            chbAddResourceId.Name = "chbAddResourceId";
            chbAddResourceId.Padding = new Padding(5);
            chbAddResourceId.Size = new Size(372, 27);
            chbAddResourceId.TabIndex = 3;
            chbAddResourceId.Text = "Добавить идентификатор ресурса";
            chbAddResourceId.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            tableLayoutPanel1.Controls.Add(btnSignFileName, 2, 1);
            tableLayoutPanel1.Controls.Add(tboxSignFileName, 1, 1);
            tableLayoutPanel1.Controls.Add(btnDataFileName, 2, 0);
            tableLayoutPanel1.Controls.Add(tboxDataFileName, 1, 0);
            tableLayoutPanel1.Controls.Add(lblSignFileName, 0, 1);
            tableLayoutPanel1.Controls.Add(lblDataFileName, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Top;
            tableLayoutPanel1.Location = new Point(5, 95);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(0, 10, 0, 10);
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Size = new Size(670, 78);
            tableLayoutPanel1.TabIndex = 4;
            // 
            // btnSignFileName
            // 
            btnSignFileName.Dock = DockStyle.Top;
            btnSignFileName.Location = new Point(573, 42);
            btnSignFileName.Name = "btnSignFileName";
            btnSignFileName.Size = new Size(94, 23);
            btnSignFileName.TabIndex = 8;
            btnSignFileName.Text = "Выбрать";
            btnSignFileName.UseVisualStyleBackColor = true;
            btnSignFileName.Click += new EventHandler(btnSignFileName_Click);
            // 
            // tboxSignFileName
            // 
            tboxSignFileName.Dock = DockStyle.Top;
            tboxSignFileName.Location = new Point(143, 42);
            tboxSignFileName.Name = "tboxSignFileName";
            tboxSignFileName.Size = new Size(424, 20);
            tboxSignFileName.TabIndex = 7;
            tboxSignFileName.EnabledChanged += new EventHandler(tboxSignFileName_EnabledChanged);
            // 
            // btnDataFileName
            // 
            btnDataFileName.Dock = DockStyle.Top;
            btnDataFileName.Location = new Point(573, 13);
            btnDataFileName.Name = "btnDataFileName";
            btnDataFileName.Size = new Size(94, 23);
            btnDataFileName.TabIndex = 6;
            btnDataFileName.Text = "Выбрать";
            btnDataFileName.UseVisualStyleBackColor = true;
            btnDataFileName.Click += new EventHandler(btnDataFileName_Click);
            // 
            // tboxDataFileName
            // 
            tboxDataFileName.Dock = DockStyle.Fill;
            tboxDataFileName.Location = new Point(143, 13);
            tboxDataFileName.Name = "tboxDataFileName";
            tboxDataFileName.Size = new Size(424, 20);
            tboxDataFileName.TabIndex = 5;
            // 
            // lblSignFileName
            // 
            lblSignFileName.AutoSize = true;
            lblSignFileName.Dock = DockStyle.Fill;
            lblSignFileName.Location = new Point(3, 39);
            lblSignFileName.Name = "lblSignFileName";
            lblSignFileName.Padding = new Padding(0, 5, 0, 0);
            lblSignFileName.Size = new Size(134, 29);
            lblSignFileName.TabIndex = 4;
            lblSignFileName.Text = "Файл ЭП";
            // 
            // lblDataFileName
            // 
            lblDataFileName.AutoSize = true;
            lblDataFileName.Dock = DockStyle.Fill;
            lblDataFileName.Location = new Point(3, 10);
            lblDataFileName.Name = "lblDataFileName";
            lblDataFileName.Padding = new Padding(0, 5, 0, 0);
            lblDataFileName.Size = new Size(134, 29);
            lblDataFileName.TabIndex = 3;
            lblDataFileName.Text = "Подписываемый файл";
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.Controls.Add(groupBox1, 0, 0);
            tableLayoutPanel2.Controls.Add(gbSignFormat, 1, 0);
            tableLayoutPanel2.Dock = DockStyle.Top;
            tableLayoutPanel2.Location = new Point(5, 18);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(670, 77);
            tableLayoutPanel2.TabIndex = 11;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(flowLayoutPanel3);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(329, 71);
            groupBox1.TabIndex = 3;
            groupBox1.TabStop = false;
            groupBox1.Text = "Параметры ЭП";
            // 
            // flowLayoutPanel3
            // 
            flowLayoutPanel3.Controls.Add(chbAttached);
            flowLayoutPanel3.Controls.Add(chbSearchFile);
            flowLayoutPanel3.Dock = DockStyle.Fill;
            flowLayoutPanel3.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel3.Location = new Point(3, 16);
            flowLayoutPanel3.Name = "flowLayoutPanel3";
            flowLayoutPanel3.Size = new Size(323, 52);
            flowLayoutPanel3.TabIndex = 0;
            // 
            // chbAttached
            // 
            chbAttached.AutoSize = true;
            chbAttached.Location = new Point(3, 3);
            chbAttached.Margin = new Padding(3, 3, 20, 3);
            chbAttached.Name = "chbAttached";
            chbAttached.Size = new Size(231, 17);
            chbAttached.TabIndex = 2;
            chbAttached.Text = "Создаваемая ЭП будет присоединенной";
            chbAttached.UseVisualStyleBackColor = true;
            chbAttached.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
            // 
            // chbSearchFile
            // 
            chbSearchFile.AutoSize = true;
            chbSearchFile.Location = new Point(3, 26);
            chbSearchFile.Margin = new Padding(3, 3, 20, 3);
            chbSearchFile.Name = "chbSearchFile";
            chbSearchFile.Size = new Size(104, 17);
            chbSearchFile.TabIndex = 1;
            chbSearchFile.Text = "Найти файл ЭП";
            chbSearchFile.UseVisualStyleBackColor = true;
            chbSearchFile.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
            // 
            // gbSignFormat
            // 
            gbSignFormat.Controls.Add(cbSignFormat);
            gbSignFormat.Dock = DockStyle.Fill;
            gbSignFormat.Location = new Point(338, 3);
            gbSignFormat.Name = "gbSignFormat";
            gbSignFormat.Size = new Size(329, 71);
            gbSignFormat.TabIndex = 8;
            gbSignFormat.TabStop = false;
            gbSignFormat.Text = "Формат ЭП";
            // 
            // openFileDialog
            // 
            openFileDialog.FileName = "openFileDialog";
            // 
            // cbSignFormat
            // 
            cbSignFormat.DisplayMember = "Value";
            cbSignFormat.Dock = DockStyle.Fill;
            cbSignFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSignFormat.Location = new Point(3, 16);
            cbSignFormat.Name = "cbSignFormat";
            cbSignFormat.Size = new Size(323, 21);
            cbSignFormat.TabIndex = 8;
            cbSignFormat.ValueMember = "Key";
            // 
            // SignPageFirst
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(gbParams);
            Name = "SignPageFirst";
            Padding = new Padding(5);
            Size = new Size(690, 405);
            gbParams.ResumeLayout(false);
            gbParams.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            gbSignUsage.ResumeLayout(false);
            flpnlRevocationMode.ResumeLayout(false);
            flpnlRevocationMode.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            flowLayoutPanel3.ResumeLayout(false);
            flowLayoutPanel3.PerformLayout();
            gbSignFormat.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
