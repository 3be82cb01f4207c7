namespace CryptoFile.Wizards.Pages.Init
{
    partial class InitSessionPageFirst
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblOwner = new System.Windows.Forms.Label();
            this.lblSerNum = new System.Windows.Forms.Label();
            this.lblValidPerion = new System.Windows.Forms.Label();
            this.lblPublisher = new System.Windows.Forms.Label();
            this.tboxOwner = new System.Windows.Forms.TextBox();
            this.tboxPublisher = new System.Windows.Forms.TextBox();
            this.tboxSerNum = new System.Windows.Forms.TextBox();
            this.tboxValidPerion = new System.Windows.Forms.TextBox();
            this.btnChoose = new System.Windows.Forms.Button();
            this.btnView = new System.Windows.Forms.Button();
            this.gbCertificate = new System.Windows.Forms.GroupBox();
            this.tlpnlCertificate = new System.Windows.Forms.TableLayoutPanel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.pnlSeparator = new System.Windows.Forms.Panel();
            this.gbSessionParams = new System.Windows.Forms.GroupBox();
            this.pnlContainer0 = new System.Windows.Forms.Panel();
            this.pnlContainer1 = new System.Windows.Forms.Panel();
            this.btnVerificationFlag = new System.Windows.Forms.Button();
            this.chbFinalResult = new System.Windows.Forms.CheckBox();
            this.tlpnlSessionParams = new System.Windows.Forms.TableLayoutPanel();
            this.gbCheckQualifiedMode = new System.Windows.Forms.GroupBox();
            this.flpnlCheckQualifiedMode = new System.Windows.Forms.FlowLayoutPanel();
            this.rbtnCheckQualifiedMode0 = new System.Windows.Forms.RadioButton();
            this.rbtnCheckQualifiedMode1 = new System.Windows.Forms.RadioButton();
            this.rbtnCheckQualifiedMode2 = new System.Windows.Forms.RadioButton();
            this.gbRevocationMode = new System.Windows.Forms.GroupBox();
            this.flpnlRevocationMode = new System.Windows.Forms.FlowLayoutPanel();
            this.rbtnRevocationMode0 = new System.Windows.Forms.RadioButton();
            this.rbtnRevocationMode1 = new System.Windows.Forms.RadioButton();
            this.rbtnRevocationMode2 = new System.Windows.Forms.RadioButton();
            this.gbRevocationFlag = new System.Windows.Forms.GroupBox();
            this.flpnlRevocationFlag = new System.Windows.Forms.FlowLayoutPanel();
            this.rbtnRevocationFlag0 = new System.Windows.Forms.RadioButton();
            this.rbtnRevocationFlag1 = new System.Windows.Forms.RadioButton();
            this.rbtnRevocationFlag2 = new System.Windows.Forms.RadioButton();
            this.gbCertificate.SuspendLayout();
            this.tlpnlCertificate.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.gbSessionParams.SuspendLayout();
            this.pnlContainer0.SuspendLayout();
            this.pnlContainer1.SuspendLayout();
            this.tlpnlSessionParams.SuspendLayout();
            this.gbCheckQualifiedMode.SuspendLayout();
            this.flpnlCheckQualifiedMode.SuspendLayout();
            this.gbRevocationMode.SuspendLayout();
            this.flpnlRevocationMode.SuspendLayout();
            this.gbRevocationFlag.SuspendLayout();
            this.flpnlRevocationFlag.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblOwner
            // 
            this.lblOwner.AutoSize = true;
            this.lblOwner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblOwner.Location = new System.Drawing.Point(3, 0);
            this.lblOwner.Name = "lblOwner";
            this.lblOwner.Size = new System.Drawing.Size(94, 54);
            this.lblOwner.TabIndex = 0;
            this.lblOwner.Text = "Владелец";
            this.lblOwner.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSerNum
            // 
            this.lblSerNum.AutoSize = true;
            this.lblSerNum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSerNum.Location = new System.Drawing.Point(3, 108);
            this.lblSerNum.Name = "lblSerNum";
            this.lblSerNum.Size = new System.Drawing.Size(94, 27);
            this.lblSerNum.TabIndex = 1;
            this.lblSerNum.Text = "Серийный номер";
            this.lblSerNum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblValidPerion
            // 
            this.lblValidPerion.AutoSize = true;
            this.lblValidPerion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblValidPerion.Location = new System.Drawing.Point(3, 135);
            this.lblValidPerion.Name = "lblValidPerion";
            this.lblValidPerion.Size = new System.Drawing.Size(94, 30);
            this.lblValidPerion.TabIndex = 2;
            this.lblValidPerion.Text = "Срок действия";
            this.lblValidPerion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPublisher
            // 
            this.lblPublisher.AutoSize = true;
            this.lblPublisher.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPublisher.Location = new System.Drawing.Point(3, 54);
            this.lblPublisher.Name = "lblPublisher";
            this.lblPublisher.Size = new System.Drawing.Size(94, 54);
            this.lblPublisher.TabIndex = 6;
            this.lblPublisher.Text = "Издатель";
            this.lblPublisher.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tboxOwner
            // 
            this.tlpnlCertificate.SetColumnSpan(this.tboxOwner, 2);
            this.tboxOwner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxOwner.Location = new System.Drawing.Point(103, 3);
            this.tboxOwner.Multiline = true;
            this.tboxOwner.Name = "tboxOwner";
            this.tboxOwner.ReadOnly = true;
            this.tboxOwner.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tboxOwner.Size = new System.Drawing.Size(614, 48);
            this.tboxOwner.TabIndex = 3;
            // 
            // tboxPublisher
            // 
            this.tlpnlCertificate.SetColumnSpan(this.tboxPublisher, 2);
            this.tboxPublisher.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxPublisher.Location = new System.Drawing.Point(103, 57);
            this.tboxPublisher.Multiline = true;
            this.tboxPublisher.Name = "tboxPublisher";
            this.tboxPublisher.ReadOnly = true;
            this.tboxPublisher.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tboxPublisher.Size = new System.Drawing.Size(614, 48);
            this.tboxPublisher.TabIndex = 4;
            // 
            // tboxSerNum
            // 
            this.tboxSerNum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxSerNum.Location = new System.Drawing.Point(103, 111);
            this.tboxSerNum.Multiline = true;
            this.tboxSerNum.Name = "tboxSerNum";
            this.tboxSerNum.ReadOnly = true;
            this.tboxSerNum.Size = new System.Drawing.Size(514, 21);
            this.tboxSerNum.TabIndex = 5;
            // 
            // tboxValidPerion
            // 
            this.tboxValidPerion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxValidPerion.Location = new System.Drawing.Point(103, 138);
            this.tboxValidPerion.Multiline = true;
            this.tboxValidPerion.Name = "tboxValidPerion";
            this.tboxValidPerion.ReadOnly = true;
            this.tboxValidPerion.Size = new System.Drawing.Size(514, 24);
            this.tboxValidPerion.TabIndex = 7;
            // 
            // btnChoose
            // 
            this.btnChoose.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnChoose.Location = new System.Drawing.Point(0, 27);
            this.btnChoose.Name = "btnChoose";
            this.btnChoose.Size = new System.Drawing.Size(81, 24);
            this.btnChoose.TabIndex = 1;
            this.btnChoose.Text = "Выбрать";
            this.btnChoose.UseVisualStyleBackColor = true;
            this.btnChoose.Click += new System.EventHandler(this.btnChoose_Click);
            // 
            // btnView
            // 
            this.btnView.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnView.Location = new System.Drawing.Point(0, 0);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(81, 24);
            this.btnView.TabIndex = 0;
            this.btnView.Text = "Просмотр";
            this.btnView.UseVisualStyleBackColor = true;
            this.btnView.Click += new System.EventHandler(this.btnView_Click);
            // 
            // gbCertificate
            // 
            this.gbCertificate.Controls.Add(this.tlpnlCertificate);
            this.gbCertificate.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbCertificate.Location = new System.Drawing.Point(5, 5);
            this.gbCertificate.Name = "gbCertificate";
            this.gbCertificate.Padding = new System.Windows.Forms.Padding(5);
            this.gbCertificate.Size = new System.Drawing.Size(730, 188);
            this.gbCertificate.TabIndex = 1;
            this.gbCertificate.TabStop = false;
            this.gbCertificate.Text = "Используемый сертификат";
            // 
            // tlpnlCertificate
            // 
            this.tlpnlCertificate.ColumnCount = 3;
            this.tlpnlCertificate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tlpnlCertificate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpnlCertificate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tlpnlCertificate.Controls.Add(this.pnlButtons, 2, 2);
            this.tlpnlCertificate.Controls.Add(this.lblOwner, 0, 0);
            this.tlpnlCertificate.Controls.Add(this.lblPublisher, 0, 1);
            this.tlpnlCertificate.Controls.Add(this.lblSerNum, 0, 2);
            this.tlpnlCertificate.Controls.Add(this.lblValidPerion, 0, 3);
            this.tlpnlCertificate.Controls.Add(this.tboxOwner, 1, 0);
            this.tlpnlCertificate.Controls.Add(this.tboxPublisher, 1, 1);
            this.tlpnlCertificate.Controls.Add(this.tboxSerNum, 1, 2);
            this.tlpnlCertificate.Controls.Add(this.tboxValidPerion, 1, 3);
            this.tlpnlCertificate.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpnlCertificate.Location = new System.Drawing.Point(5, 18);
            this.tlpnlCertificate.Name = "tlpnlCertificate";
            this.tlpnlCertificate.RowCount = 4;
            this.tlpnlCertificate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tlpnlCertificate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tlpnlCertificate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tlpnlCertificate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tlpnlCertificate.Size = new System.Drawing.Size(720, 165);
            this.tlpnlCertificate.TabIndex = 1;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnChoose);
            this.pnlButtons.Controls.Add(this.btnView);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlButtons.Location = new System.Drawing.Point(636, 111);
            this.pnlButtons.Name = "pnlButtons";
            this.tlpnlCertificate.SetRowSpan(this.pnlButtons, 2);
            this.pnlButtons.Size = new System.Drawing.Size(81, 51);
            this.pnlButtons.TabIndex = 2;
            // 
            // pnlSeparator
            // 
            this.pnlSeparator.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSeparator.Location = new System.Drawing.Point(5, 193);
            this.pnlSeparator.Name = "pnlSeparator";
            this.pnlSeparator.Size = new System.Drawing.Size(730, 10);
            this.pnlSeparator.TabIndex = 0;
            // 
            // gbSessionParams
            // 
            this.gbSessionParams.Controls.Add(this.pnlContainer0);
            this.gbSessionParams.Controls.Add(this.tlpnlSessionParams);
            this.gbSessionParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbSessionParams.Location = new System.Drawing.Point(5, 203);
            this.gbSessionParams.Name = "gbSessionParams";
            this.gbSessionParams.Padding = new System.Windows.Forms.Padding(5);
            this.gbSessionParams.Size = new System.Drawing.Size(730, 230);
            this.gbSessionParams.TabIndex = 2;
            this.gbSessionParams.TabStop = false;
            // 
            // pnlContainer0
            // 
            this.pnlContainer0.Controls.Add(this.pnlContainer1);
            this.pnlContainer0.Controls.Add(this.chbFinalResult);
            this.pnlContainer0.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlContainer0.Location = new System.Drawing.Point(5, 159);
            this.pnlContainer0.Name = "pnlContainer0";
            this.pnlContainer0.Size = new System.Drawing.Size(720, 30);
            this.pnlContainer0.TabIndex = 2;
            // 
            // pnlContainer1
            // 
            this.pnlContainer1.Controls.Add(this.btnVerificationFlag);
            this.pnlContainer1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlContainer1.Location = new System.Drawing.Point(497, 0);
            this.pnlContainer1.Name = "pnlContainer1";
            this.pnlContainer1.Padding = new System.Windows.Forms.Padding(3);
            this.pnlContainer1.Size = new System.Drawing.Size(223, 30);
            this.pnlContainer1.TabIndex = 1;
            // 
            // btnVerificationFlag
            // 
            this.btnVerificationFlag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnVerificationFlag.Location = new System.Drawing.Point(3, 3);
            this.btnVerificationFlag.Name = "btnVerificationFlag";
            this.btnVerificationFlag.Size = new System.Drawing.Size(217, 24);
            this.btnVerificationFlag.TabIndex = 0;
            this.btnVerificationFlag.Text = "Условия проверки сертификатов";
            this.btnVerificationFlag.UseVisualStyleBackColor = true;
            this.btnVerificationFlag.Click += new System.EventHandler(this.btnVerificationFlag_Click);
            // 
            // chbFinalResult
            // 
            this.chbFinalResult.AutoSize = true;
            this.chbFinalResult.Dock = System.Windows.Forms.DockStyle.Left;
            this.chbFinalResult.Location = new System.Drawing.Point(0, 0);
            this.chbFinalResult.Name = "chbFinalResult";
            this.chbFinalResult.Padding = new System.Windows.Forms.Padding(5);
            this.chbFinalResult.Size = new System.Drawing.Size(289, 30);
            this.chbFinalResult.TabIndex = 0;
            this.chbFinalResult.Text = "Формировать итоговый результат проверки КЭП";
            this.chbFinalResult.UseVisualStyleBackColor = true;
            // 
            // tlpnlSessionParams
            // 
            this.tlpnlSessionParams.ColumnCount = 3;
            this.tlpnlSessionParams.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tlpnlSessionParams.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tlpnlSessionParams.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tlpnlSessionParams.Controls.Add(this.gbCheckQualifiedMode, 2, 0);
            this.tlpnlSessionParams.Controls.Add(this.gbRevocationMode, 1, 0);
            this.tlpnlSessionParams.Controls.Add(this.gbRevocationFlag, 0, 0);
            this.tlpnlSessionParams.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpnlSessionParams.Location = new System.Drawing.Point(5, 18);
            this.tlpnlSessionParams.Name = "tlpnlSessionParams";
            this.tlpnlSessionParams.RowCount = 1;
            this.tlpnlSessionParams.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpnlSessionParams.Size = new System.Drawing.Size(720, 141);
            this.tlpnlSessionParams.TabIndex = 8;
            // 
            // gbCheckQualifiedMode
            // 
            this.gbCheckQualifiedMode.Controls.Add(this.flpnlCheckQualifiedMode);
            this.gbCheckQualifiedMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbCheckQualifiedMode.Location = new System.Drawing.Point(483, 3);
            this.gbCheckQualifiedMode.Name = "gbCheckQualifiedMode";
            this.gbCheckQualifiedMode.Size = new System.Drawing.Size(234, 135);
            this.gbCheckQualifiedMode.TabIndex = 7;
            this.gbCheckQualifiedMode.TabStop = false;
            this.gbCheckQualifiedMode.Text = "Проверка квалифицированной ЭП";
            // 
            // flpnlCheckQualifiedMode
            // 
            this.flpnlCheckQualifiedMode.Controls.Add(this.rbtnCheckQualifiedMode0);
            this.flpnlCheckQualifiedMode.Controls.Add(this.rbtnCheckQualifiedMode1);
            this.flpnlCheckQualifiedMode.Controls.Add(this.rbtnCheckQualifiedMode2);
            this.flpnlCheckQualifiedMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpnlCheckQualifiedMode.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlCheckQualifiedMode.Location = new System.Drawing.Point(3, 16);
            this.flpnlCheckQualifiedMode.Margin = new System.Windows.Forms.Padding(0);
            this.flpnlCheckQualifiedMode.Name = "flpnlCheckQualifiedMode";
            this.flpnlCheckQualifiedMode.Size = new System.Drawing.Size(228, 116);
            this.flpnlCheckQualifiedMode.TabIndex = 4;
            // 
            // rbtnCheckQualifiedMode0
            // 
            this.rbtnCheckQualifiedMode0.AutoSize = true;
            this.rbtnCheckQualifiedMode0.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnCheckQualifiedMode0.Location = new System.Drawing.Point(3, 3);
            this.rbtnCheckQualifiedMode0.Name = "rbtnCheckQualifiedMode0";
            this.rbtnCheckQualifiedMode0.Size = new System.Drawing.Size(163, 17);
            this.rbtnCheckQualifiedMode0.TabIndex = 2;
            this.rbtnCheckQualifiedMode0.Tag = "0";
            this.rbtnCheckQualifiedMode0.Text = "Не проверять";
            this.rbtnCheckQualifiedMode0.UseVisualStyleBackColor = true;
            // 
            // rbtnCheckQualifiedMode1
            // 
            this.rbtnCheckQualifiedMode1.AutoSize = true;
            this.rbtnCheckQualifiedMode1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnCheckQualifiedMode1.Location = new System.Drawing.Point(3, 26);
            this.rbtnCheckQualifiedMode1.Name = "rbtnCheckQualifiedMode1";
            this.rbtnCheckQualifiedMode1.Size = new System.Drawing.Size(163, 30);
            this.rbtnCheckQualifiedMode1.TabIndex = 1;
            this.rbtnCheckQualifiedMode1.Tag = "1";
            this.rbtnCheckQualifiedMode1.Text = "Требования 63-ФЗ\r\nс учетом требований ФСБ";
            this.rbtnCheckQualifiedMode1.UseVisualStyleBackColor = true;
            // 
            // rbtnCheckQualifiedMode2
            // 
            this.rbtnCheckQualifiedMode2.AutoSize = true;
            this.rbtnCheckQualifiedMode2.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnCheckQualifiedMode2.Location = new System.Drawing.Point(3, 62);
            this.rbtnCheckQualifiedMode2.Name = "rbtnCheckQualifiedMode2";
            this.rbtnCheckQualifiedMode2.Size = new System.Drawing.Size(163, 43);
            this.rbtnCheckQualifiedMode2.TabIndex = 0;
            this.rbtnCheckQualifiedMode2.Tag = "2";
            this.rbtnCheckQualifiedMode2.Text = "требования 63-ФЗ\r\nс учетом требований ФСБ\r\nи рекомендаций МинСвязи";
            this.rbtnCheckQualifiedMode2.UseVisualStyleBackColor = true;
            // 
            // gbRevocationMode
            // 
            this.gbRevocationMode.Controls.Add(this.flpnlRevocationMode);
            this.gbRevocationMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbRevocationMode.Location = new System.Drawing.Point(243, 3);
            this.gbRevocationMode.Name = "gbRevocationMode";
            this.gbRevocationMode.Size = new System.Drawing.Size(234, 135);
            this.gbRevocationMode.TabIndex = 6;
            this.gbRevocationMode.TabStop = false;
            this.gbRevocationMode.Text = "Режим проверки отзыва сертификатов";
            // 
            // flpnlRevocationMode
            // 
            this.flpnlRevocationMode.Controls.Add(this.rbtnRevocationMode0);
            this.flpnlRevocationMode.Controls.Add(this.rbtnRevocationMode1);
            this.flpnlRevocationMode.Controls.Add(this.rbtnRevocationMode2);
            this.flpnlRevocationMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpnlRevocationMode.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlRevocationMode.Location = new System.Drawing.Point(3, 16);
            this.flpnlRevocationMode.Margin = new System.Windows.Forms.Padding(0);
            this.flpnlRevocationMode.Name = "flpnlRevocationMode";
            this.flpnlRevocationMode.Size = new System.Drawing.Size(228, 116);
            this.flpnlRevocationMode.TabIndex = 4;
            // 
            // rbtnRevocationMode0
            // 
            this.rbtnRevocationMode0.AutoSize = true;
            this.rbtnRevocationMode0.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationMode0.Location = new System.Drawing.Point(3, 3);
            this.rbtnRevocationMode0.Name = "rbtnRevocationMode0";
            this.rbtnRevocationMode0.Size = new System.Drawing.Size(205, 17);
            this.rbtnRevocationMode0.TabIndex = 2;
            this.rbtnRevocationMode0.Tag = "0";
            this.rbtnRevocationMode0.Text = "Не выполняется";
            this.rbtnRevocationMode0.UseVisualStyleBackColor = true;
            // 
            // rbtnRevocationMode1
            // 
            this.rbtnRevocationMode1.AutoSize = true;
            this.rbtnRevocationMode1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationMode1.Location = new System.Drawing.Point(3, 26);
            this.rbtnRevocationMode1.Name = "rbtnRevocationMode1";
            this.rbtnRevocationMode1.Size = new System.Drawing.Size(205, 30);
            this.rbtnRevocationMode1.TabIndex = 1;
            this.rbtnRevocationMode1.Tag = "1";
            this.rbtnRevocationMode1.Text = "С помощью кэшированного списка\r\nотзыва сертификатов (CRL)";
            this.rbtnRevocationMode1.UseVisualStyleBackColor = true;
            // 
            // rbtnRevocationMode2
            // 
            this.rbtnRevocationMode2.AutoSize = true;
            this.rbtnRevocationMode2.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationMode2.Location = new System.Drawing.Point(3, 62);
            this.rbtnRevocationMode2.Name = "rbtnRevocationMode2";
            this.rbtnRevocationMode2.Size = new System.Drawing.Size(205, 43);
            this.rbtnRevocationMode2.TabIndex = 0;
            this.rbtnRevocationMode2.Tag = "2";
            this.rbtnRevocationMode2.Text = "С помощью списка отзыва \r\nсертификатов с подключением \r\nк сети";
            this.rbtnRevocationMode2.UseVisualStyleBackColor = true;
            // 
            // gbRevocationFlag
            // 
            this.gbRevocationFlag.Controls.Add(this.flpnlRevocationFlag);
            this.gbRevocationFlag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbRevocationFlag.Location = new System.Drawing.Point(3, 3);
            this.gbRevocationFlag.Name = "gbRevocationFlag";
            this.gbRevocationFlag.Size = new System.Drawing.Size(234, 135);
            this.gbRevocationFlag.TabIndex = 5;
            this.gbRevocationFlag.TabStop = false;
            this.gbRevocationFlag.Text = "Условия проверки отзыва сертификатов";
            // 
            // flpnlRevocationFlag
            // 
            this.flpnlRevocationFlag.Controls.Add(this.rbtnRevocationFlag0);
            this.flpnlRevocationFlag.Controls.Add(this.rbtnRevocationFlag1);
            this.flpnlRevocationFlag.Controls.Add(this.rbtnRevocationFlag2);
            this.flpnlRevocationFlag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpnlRevocationFlag.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlRevocationFlag.Location = new System.Drawing.Point(3, 16);
            this.flpnlRevocationFlag.Margin = new System.Windows.Forms.Padding(0);
            this.flpnlRevocationFlag.Name = "flpnlRevocationFlag";
            this.flpnlRevocationFlag.Size = new System.Drawing.Size(228, 116);
            this.flpnlRevocationFlag.TabIndex = 3;
            // 
            // rbtnRevocationFlag0
            // 
            this.rbtnRevocationFlag0.AutoSize = true;
            this.rbtnRevocationFlag0.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationFlag0.Location = new System.Drawing.Point(3, 3);
            this.rbtnRevocationFlag0.Name = "rbtnRevocationFlag0";
            this.rbtnRevocationFlag0.Size = new System.Drawing.Size(182, 17);
            this.rbtnRevocationFlag0.TabIndex = 2;
            this.rbtnRevocationFlag0.Tag = "0";
            this.rbtnRevocationFlag0.Text = "Всю цепочку сертификатов";
            this.rbtnRevocationFlag0.UseVisualStyleBackColor = true;
            // 
            // rbtnRevocationFlag1
            // 
            this.rbtnRevocationFlag1.AutoSize = true;
            this.rbtnRevocationFlag1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationFlag1.Location = new System.Drawing.Point(3, 26);
            this.rbtnRevocationFlag1.Name = "rbtnRevocationFlag1";
            this.rbtnRevocationFlag1.Size = new System.Drawing.Size(182, 30);
            this.rbtnRevocationFlag1.TabIndex = 1;
            this.rbtnRevocationFlag1.Tag = "1";
            this.rbtnRevocationFlag1.Text = "Всю цепочку, за исключением \r\nкорневого сертификата";
            this.rbtnRevocationFlag1.UseVisualStyleBackColor = true;
            // 
            // rbtnRevocationFlag2
            // 
            this.rbtnRevocationFlag2.AutoSize = true;
            this.rbtnRevocationFlag2.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbtnRevocationFlag2.Location = new System.Drawing.Point(3, 62);
            this.rbtnRevocationFlag2.Name = "rbtnRevocationFlag2";
            this.rbtnRevocationFlag2.Size = new System.Drawing.Size(182, 17);
            this.rbtnRevocationFlag2.TabIndex = 0;
            this.rbtnRevocationFlag2.Tag = "2";
            this.rbtnRevocationFlag2.Text = "Только конечный сертификат";
            this.rbtnRevocationFlag2.UseVisualStyleBackColor = true;
            // 
            // InitSessionPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbSessionParams);
            this.Controls.Add(this.pnlSeparator);
            this.Controls.Add(this.gbCertificate);
            this.Name = "InitSessionPage";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(740, 438);
            this.gbCertificate.ResumeLayout(false);
            this.tlpnlCertificate.ResumeLayout(false);
            this.tlpnlCertificate.PerformLayout();
            this.pnlButtons.ResumeLayout(false);
            this.gbSessionParams.ResumeLayout(false);
            this.pnlContainer0.ResumeLayout(false);
            this.pnlContainer0.PerformLayout();
            this.pnlContainer1.ResumeLayout(false);
            this.tlpnlSessionParams.ResumeLayout(false);
            this.gbCheckQualifiedMode.ResumeLayout(false);
            this.flpnlCheckQualifiedMode.ResumeLayout(false);
            this.flpnlCheckQualifiedMode.PerformLayout();
            this.gbRevocationMode.ResumeLayout(false);
            this.flpnlRevocationMode.ResumeLayout(false);
            this.flpnlRevocationMode.PerformLayout();
            this.gbRevocationFlag.ResumeLayout(false);
            this.flpnlRevocationFlag.ResumeLayout(false);
            this.flpnlRevocationFlag.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblOwner;
        private System.Windows.Forms.Label lblSerNum;
        private System.Windows.Forms.Label lblValidPerion;
        private System.Windows.Forms.TextBox tboxOwner;
        private System.Windows.Forms.TextBox tboxPublisher;
        private System.Windows.Forms.TextBox tboxSerNum;
        private System.Windows.Forms.Label lblPublisher;
        private System.Windows.Forms.TextBox tboxValidPerion;
        private System.Windows.Forms.GroupBox gbCertificate;
        private System.Windows.Forms.Button btnChoose;
        private System.Windows.Forms.Button btnView;
        private System.Windows.Forms.Panel pnlSeparator;
        private System.Windows.Forms.GroupBox gbSessionParams;
        private System.Windows.Forms.Panel pnlContainer0;
        private System.Windows.Forms.CheckBox chbFinalResult;
        private System.Windows.Forms.TableLayoutPanel tlpnlCertificate;
        private System.Windows.Forms.TableLayoutPanel tlpnlSessionParams;
        private System.Windows.Forms.GroupBox gbCheckQualifiedMode;
        private System.Windows.Forms.GroupBox gbRevocationMode;
        private System.Windows.Forms.GroupBox gbRevocationFlag;
        private System.Windows.Forms.RadioButton rbtnRevocationFlag2;
        private System.Windows.Forms.RadioButton rbtnRevocationFlag1;
        private System.Windows.Forms.RadioButton rbtnRevocationFlag0;
        private System.Windows.Forms.Panel pnlContainer1;
        private System.Windows.Forms.Button btnVerificationFlag;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.FlowLayoutPanel flpnlCheckQualifiedMode;
        private System.Windows.Forms.RadioButton rbtnCheckQualifiedMode0;
        private System.Windows.Forms.RadioButton rbtnCheckQualifiedMode1;
        private System.Windows.Forms.RadioButton rbtnCheckQualifiedMode2;
        private System.Windows.Forms.FlowLayoutPanel flpnlRevocationMode;
        private System.Windows.Forms.RadioButton rbtnRevocationMode0;
        private System.Windows.Forms.RadioButton rbtnRevocationMode1;
        private System.Windows.Forms.RadioButton rbtnRevocationMode2;
        private System.Windows.Forms.FlowLayoutPanel flpnlRevocationFlag;
    }
}
