namespace CryptoFile.Wizards.Pages.Init
{
    partial class StartPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictLogo;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel pnlImage;
        private System.Windows.Forms.TableLayoutPanel tlpnlCenter;
        private System.Windows.Forms.FlowLayoutPanel flpnlList;
        private System.Windows.Forms.RadioButton rdbSign;
        private System.Windows.Forms.RadioButton rdbVerify;
        private System.Windows.Forms.RadioButton rdbEncrypt;
        private System.Windows.Forms.RadioButton rdbDecrypt;
        private System.Windows.Forms.RadioButton rdbCounterSign;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartPage));
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlImage = new System.Windows.Forms.Panel();
            this.tlpnlCenter = new System.Windows.Forms.TableLayoutPanel();
            this.flpblContent = new System.Windows.Forms.FlowLayoutPanel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.flpnlList = new System.Windows.Forms.FlowLayoutPanel();
            this.rdbSign = new System.Windows.Forms.RadioButton();
            this.rdbVerify = new System.Windows.Forms.RadioButton();
            this.rdbEncrypt = new System.Windows.Forms.RadioButton();
            this.rdbDecrypt = new System.Windows.Forms.RadioButton();
            this.rdbSignEncrypt = new System.Windows.Forms.RadioButton();
            this.rdbDecryptVerify = new System.Windows.Forms.RadioButton();
            this.rdbCounterSign = new System.Windows.Forms.RadioButton();
            this.rdbSignXml = new System.Windows.Forms.RadioButton();
            this.rdbSignXmlSmev = new System.Windows.Forms.RadioButton();
            this.rdbVerifyXml = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.pnlImage.SuspendLayout();
            this.tlpnlCenter.SuspendLayout();
            this.flpblContent.SuspendLayout();
            this.flpnlList.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictLogo
            // 
            this.pictLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictLogo.Image")));
            this.pictLogo.Location = new System.Drawing.Point(0, 0);
            this.pictLogo.Name = "pictLogo";
            this.pictLogo.Size = new System.Drawing.Size(150, 320);
            this.pictLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictLogo.TabIndex = 1;
            this.pictLogo.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.pnlImage, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tlpnlCenter, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(571, 323);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // pnlImage
            // 
            this.pnlImage.AutoSize = true;
            this.pnlImage.BackColor = System.Drawing.Color.Black;
            this.pnlImage.Controls.Add(this.pictLogo);
            this.pnlImage.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlImage.Location = new System.Drawing.Point(0, 0);
            this.pnlImage.Margin = new System.Windows.Forms.Padding(0);
            this.pnlImage.Name = "pnlImage";
            this.pnlImage.Size = new System.Drawing.Size(153, 323);
            this.pnlImage.TabIndex = 0;
            // 
            // tlpnlCenter
            // 
            this.tlpnlCenter.BackColor = System.Drawing.SystemColors.Window;
            this.tlpnlCenter.ColumnCount = 3;
            this.tlpnlCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 303F));
            this.tlpnlCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.Controls.Add(this.flpblContent, 1, 1);
            this.tlpnlCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpnlCenter.Location = new System.Drawing.Point(153, 0);
            this.tlpnlCenter.Margin = new System.Windows.Forms.Padding(0);
            this.tlpnlCenter.Name = "tlpnlCenter";
            this.tlpnlCenter.RowCount = 3;
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 273F));
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.Size = new System.Drawing.Size(418, 323);
            this.tlpnlCenter.TabIndex = 1;
            // 
            // flpblContent
            // 
            this.flpblContent.Controls.Add(this.lblCaption);
            this.flpblContent.Controls.Add(this.flpnlList);
            this.flpblContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpblContent.Location = new System.Drawing.Point(57, 25);
            this.flpblContent.Margin = new System.Windows.Forms.Padding(0);
            this.flpblContent.Name = "flpblContent";
            this.flpblContent.Size = new System.Drawing.Size(303, 273);
            this.flpblContent.TabIndex = 6;
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(3, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(284, 26);
            this.lblCaption.TabIndex = 6;
            this.lblCaption.Text = "Данный мастер поможет выполнить указанные ниже действия. Выберите одно из них:\r\n";
            // 
            // flpnlList
            // 
            this.flpnlList.AutoSize = true;
            this.flpnlList.Controls.Add(this.rdbSign);
            this.flpnlList.Controls.Add(this.rdbVerify);
            this.flpnlList.Controls.Add(this.rdbEncrypt);
            this.flpnlList.Controls.Add(this.rdbDecrypt);
            this.flpnlList.Controls.Add(this.rdbSignEncrypt);
            this.flpnlList.Controls.Add(this.rdbDecryptVerify);
            this.flpnlList.Controls.Add(this.rdbCounterSign);
            this.flpnlList.Controls.Add(this.rdbSignXml);
            this.flpnlList.Controls.Add(this.rdbSignXmlSmev);
            this.flpnlList.Controls.Add(this.rdbVerifyXml);
            this.flpnlList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlList.Location = new System.Drawing.Point(30, 36);
            this.flpnlList.Margin = new System.Windows.Forms.Padding(30, 10, 0, 0);
            this.flpnlList.Name = "flpnlList";
            this.flpnlList.Size = new System.Drawing.Size(227, 230);
            this.flpnlList.TabIndex = 0;
            // 
            // rdbSign
            // 
            this.rdbSign.AutoSize = true;
            this.rdbSign.Location = new System.Drawing.Point(3, 3);
            this.rdbSign.Name = "rdbSign";
            this.rdbSign.Size = new System.Drawing.Size(109, 17);
            this.rdbSign.TabIndex = 1;
            this.rdbSign.TabStop = true;
            this.rdbSign.Text = "Подписать файл";
            this.rdbSign.UseVisualStyleBackColor = true;
            // 
            // rdbVerify
            // 
            this.rdbVerify.AutoSize = true;
            this.rdbVerify.Location = new System.Drawing.Point(3, 26);
            this.rdbVerify.Name = "rdbVerify";
            this.rdbVerify.Size = new System.Drawing.Size(133, 17);
            this.rdbVerify.TabIndex = 2;
            this.rdbVerify.TabStop = true;
            this.rdbVerify.Text = "Проверить ЭП файла";
            this.rdbVerify.UseVisualStyleBackColor = true;
            // 
            // rdbEncrypt
            // 
            this.rdbEncrypt.AutoSize = true;
            this.rdbEncrypt.Location = new System.Drawing.Point(3, 49);
            this.rdbEncrypt.Name = "rdbEncrypt";
            this.rdbEncrypt.Size = new System.Drawing.Size(124, 17);
            this.rdbEncrypt.TabIndex = 3;
            this.rdbEncrypt.TabStop = true;
            this.rdbEncrypt.Text = "Зашифровать файл";
            this.rdbEncrypt.UseVisualStyleBackColor = true;
            // 
            // rdbDecrypt
            // 
            this.rdbDecrypt.AutoSize = true;
            this.rdbDecrypt.Location = new System.Drawing.Point(3, 72);
            this.rdbDecrypt.Name = "rdbDecrypt";
            this.rdbDecrypt.Size = new System.Drawing.Size(130, 17);
            this.rdbDecrypt.TabIndex = 4;
            this.rdbDecrypt.TabStop = true;
            this.rdbDecrypt.Text = "Расшифровать файл";
            this.rdbDecrypt.UseVisualStyleBackColor = true;
            // 
            // rdbSignEncrypt
            // 
            this.rdbSignEncrypt.AutoSize = true;
            this.rdbSignEncrypt.Location = new System.Drawing.Point(3, 95);
            this.rdbSignEncrypt.Name = "rdbSignEncrypt";
            this.rdbSignEncrypt.Size = new System.Drawing.Size(191, 17);
            this.rdbSignEncrypt.TabIndex = 6;
            this.rdbSignEncrypt.TabStop = true;
            this.rdbSignEncrypt.Text = "Подписать и Зашифровать файл";
            this.rdbSignEncrypt.UseVisualStyleBackColor = true;
            // 
            // rdbDecryptVerify
            // 
            this.rdbDecryptVerify.AutoSize = true;
            this.rdbDecryptVerify.Location = new System.Drawing.Point(3, 118);
            this.rdbDecryptVerify.Name = "rdbDecryptVerify";
            this.rdbDecryptVerify.Size = new System.Drawing.Size(221, 17);
            this.rdbDecryptVerify.TabIndex = 7;
            this.rdbDecryptVerify.TabStop = true;
            this.rdbDecryptVerify.Text = "Расшифровать и Проверить ЭП файла";
            this.rdbDecryptVerify.UseVisualStyleBackColor = true;
            // 
            // rdbCounterSign
            // 
            this.rdbCounterSign.AutoSize = true;
            this.rdbCounterSign.Location = new System.Drawing.Point(3, 141);
            this.rdbCounterSign.Name = "rdbCounterSign";
            this.rdbCounterSign.Size = new System.Drawing.Size(162, 17);
            this.rdbCounterSign.TabIndex = 5;
            this.rdbCounterSign.TabStop = true;
            this.rdbCounterSign.Text = "Добавить заверяющую ЭП";
            this.rdbCounterSign.UseVisualStyleBackColor = true;
            // 
            // rdbSignXml
            // 
            this.rdbSignXml.AutoSize = true;
            this.rdbSignXml.Location = new System.Drawing.Point(3, 164);
            this.rdbSignXml.Name = "rdbSignXml";
            this.rdbSignXml.Size = new System.Drawing.Size(128, 17);
            this.rdbSignXml.TabIndex = 8;
            this.rdbSignXml.TabStop = true;
            this.rdbSignXml.Text = "Подписать XMLDSig";
            this.rdbSignXml.UseVisualStyleBackColor = true;
            // 
            // rdbSignXmlSmev
            // 
            this.rdbSignXmlSmev.AutoSize = true;
            this.rdbSignXmlSmev.Location = new System.Drawing.Point(3, 187);
            this.rdbSignXmlSmev.Name = "rdbSignXmlSmev";
            this.rdbSignXmlSmev.Size = new System.Drawing.Size(161, 17);
            this.rdbSignXmlSmev.TabIndex = 10;
            this.rdbSignXmlSmev.TabStop = true;
            this.rdbSignXmlSmev.Text = "Подписать XMLDSig СМЭВ";
            this.rdbSignXmlSmev.UseVisualStyleBackColor = true;
            // 
            // rdbVerifyXml
            // 
            this.rdbVerifyXml.AutoSize = true;
            this.rdbVerifyXml.Location = new System.Drawing.Point(3, 210);
            this.rdbVerifyXml.Name = "rdbVerifyXml";
            this.rdbVerifyXml.Size = new System.Drawing.Size(128, 17);
            this.rdbVerifyXml.TabIndex = 9;
            this.rdbVerifyXml.TabStop = true;
            this.rdbVerifyXml.Text = "Проверить XMLDSig";
            this.rdbVerifyXml.UseVisualStyleBackColor = true;
            // 
            // StartPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "StartPage";
            this.Size = new System.Drawing.Size(571, 323);
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.pnlImage.ResumeLayout(false);
            this.pnlImage.PerformLayout();
            this.tlpnlCenter.ResumeLayout(false);
            this.flpblContent.ResumeLayout(false);
            this.flpblContent.PerformLayout();
            this.flpnlList.ResumeLayout(false);
            this.flpnlList.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.FlowLayoutPanel flpblContent;
        private System.Windows.Forms.RadioButton rdbSignEncrypt;
        private System.Windows.Forms.RadioButton rdbDecryptVerify;
        private System.Windows.Forms.RadioButton rdbSignXml;
        private System.Windows.Forms.RadioButton rdbVerifyXml;
        private System.Windows.Forms.RadioButton rdbSignXmlSmev;
    }
}
