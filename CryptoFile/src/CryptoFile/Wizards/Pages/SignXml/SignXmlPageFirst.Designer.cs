namespace CryptoFile.Wizards.Pages.SignXml
{
    partial class SignXmlPageFirst
    {
        /// <summary>
        /// Контейнер компонентов.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.gbParams = new System.Windows.Forms.GroupBox();
            this.gbLineTop = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tboxPrefix = new System.Windows.Forms.TextBox();
            this.tboxIdSignature = new System.Windows.Forms.TextBox();
            this.lblPrefix = new System.Windows.Forms.Label();
            this.lblIdSignature = new System.Windows.Forms.Label();
            this.chbOverwrite = new System.Windows.Forms.CheckBox();
            this.chbDisabledAddCertInfo = new System.Windows.Forms.CheckBox();
            this.btnSignedItems = new System.Windows.Forms.Button();
            this.tboxSignedItems = new System.Windows.Forms.TextBox();
            this.btnDataFileName = new System.Windows.Forms.Button();
            this.tboxDataFileName = new System.Windows.Forms.TextBox();
            this.lblSignedItems = new System.Windows.Forms.Label();
            this.lblDataFileName = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.gbParams.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbParams
            // 
            this.gbParams.Controls.Add(this.gbLineTop);
            this.gbParams.Controls.Add(this.tableLayoutPanel1);
            this.gbParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbParams.Location = new System.Drawing.Point(5, 5);
            this.gbParams.Name = "gbParams";
            this.gbParams.Padding = new System.Windows.Forms.Padding(5);
            this.gbParams.Size = new System.Drawing.Size(680, 395);
            this.gbParams.TabIndex = 2;
            this.gbParams.TabStop = false;
            // 
            // gbLineTop
            // 
            this.gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbLineTop.Location = new System.Drawing.Point(5, 233);
            this.gbLineTop.Name = "gbLineTop";
            this.gbLineTop.Size = new System.Drawing.Size(670, 3);
            this.gbLineTop.TabIndex = 9;
            this.gbLineTop.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tboxPrefix, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.tboxIdSignature, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblPrefix, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblIdSignature, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.chbOverwrite, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.chbDisabledAddCertInfo, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.btnSignedItems, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.tboxSignedItems, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnDataFileName, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.tboxDataFileName, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblSignedItems, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblDataFileName, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(5, 18);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(670, 215);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // tboxPrefix
            // 
            this.tboxPrefix.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxPrefix.Location = new System.Drawing.Point(163, 118);
            this.tboxPrefix.Name = "tboxPrefix";
            this.tboxPrefix.Size = new System.Drawing.Size(404, 20);
            this.tboxPrefix.TabIndex = 14;
            // 
            // tboxIdSignature
            // 
            this.tboxIdSignature.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxIdSignature.Location = new System.Drawing.Point(163, 83);
            this.tboxIdSignature.Name = "tboxIdSignature";
            this.tboxIdSignature.Size = new System.Drawing.Size(404, 20);
            this.tboxIdSignature.TabIndex = 13;
            // 
            // lblPrefix
            // 
            this.lblPrefix.AutoSize = true;
            this.lblPrefix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPrefix.Location = new System.Drawing.Point(3, 115);
            this.lblPrefix.Name = "lblPrefix";
            this.lblPrefix.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblPrefix.Size = new System.Drawing.Size(154, 35);
            this.lblPrefix.TabIndex = 12;
            this.lblPrefix.Text = "Префикс блока подписи";
            // 
            // lblIdSignature
            // 
            this.lblIdSignature.AutoSize = true;
            this.lblIdSignature.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIdSignature.Location = new System.Drawing.Point(3, 80);
            this.lblIdSignature.Name = "lblIdSignature";
            this.lblIdSignature.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblIdSignature.Size = new System.Drawing.Size(154, 35);
            this.lblIdSignature.TabIndex = 11;
            this.lblIdSignature.Text = "Идентификатор блока подписи";
            // 
            // chbOverwrite
            // 
            this.chbOverwrite.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chbOverwrite, 2);
            this.chbOverwrite.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chbOverwrite.Location = new System.Drawing.Point(163, 153);
            this.chbOverwrite.MinimumSize = new System.Drawing.Size(0, 25);
            this.chbOverwrite.Name = "chbOverwrite";
            this.chbOverwrite.Size = new System.Drawing.Size(504, 29);
            this.chbOverwrite.TabIndex = 10;
            this.chbOverwrite.Text = "Перезаписать оригинальный файл";
            this.chbOverwrite.UseVisualStyleBackColor = true;
            // 
            // chbDisabledAddCertInfo
            // 
            this.chbDisabledAddCertInfo.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.chbDisabledAddCertInfo, 2);
            this.chbDisabledAddCertInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chbDisabledAddCertInfo.Location = new System.Drawing.Point(163, 188);
            this.chbDisabledAddCertInfo.MinimumSize = new System.Drawing.Size(0, 25);
            this.chbDisabledAddCertInfo.Name = "chbDisabledAddCertInfo";
            this.chbDisabledAddCertInfo.Size = new System.Drawing.Size(504, 25);
            this.chbDisabledAddCertInfo.TabIndex = 15;
            this.chbDisabledAddCertInfo.Text = "Не добавлять информацию о сертификате";
            this.chbDisabledAddCertInfo.UseVisualStyleBackColor = true;
            // 
            // btnSignedItems
            // 
            this.btnSignedItems.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnSignedItems.Location = new System.Drawing.Point(573, 48);
            this.btnSignedItems.Name = "btnSignedItems";
            this.btnSignedItems.Size = new System.Drawing.Size(94, 23);
            this.btnSignedItems.TabIndex = 8;
            this.btnSignedItems.Text = "Выбрать";
            this.btnSignedItems.UseVisualStyleBackColor = true;
            this.btnSignedItems.Visible = false;
            // 
            // tboxSignedItems
            // 
            this.tboxSignedItems.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxSignedItems.Location = new System.Drawing.Point(163, 48);
            this.tboxSignedItems.Name = "tboxSignedItems";
            this.tboxSignedItems.Size = new System.Drawing.Size(404, 20);
            this.tboxSignedItems.TabIndex = 7;
            // 
            // btnDataFileName
            // 
            this.btnDataFileName.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnDataFileName.Location = new System.Drawing.Point(573, 13);
            this.btnDataFileName.Name = "btnDataFileName";
            this.btnDataFileName.Size = new System.Drawing.Size(94, 23);
            this.btnDataFileName.TabIndex = 6;
            this.btnDataFileName.Text = "Выбрать";
            this.btnDataFileName.UseVisualStyleBackColor = true;
            this.btnDataFileName.Click += new System.EventHandler(this.btnDataFileName_Click);
            // 
            // tboxDataFileName
            // 
            this.tboxDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxDataFileName.Location = new System.Drawing.Point(163, 13);
            this.tboxDataFileName.Name = "tboxDataFileName";
            this.tboxDataFileName.Size = new System.Drawing.Size(404, 20);
            this.tboxDataFileName.TabIndex = 5;
            // 
            // lblSignedItems
            // 
            this.lblSignedItems.AutoSize = true;
            this.lblSignedItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSignedItems.Location = new System.Drawing.Point(3, 45);
            this.lblSignedItems.Name = "lblSignedItems";
            this.lblSignedItems.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblSignedItems.Size = new System.Drawing.Size(154, 35);
            this.lblSignedItems.TabIndex = 4;
            this.lblSignedItems.Text = "Подписываемые элементы \r\n(разделенные ';')";
            // 
            // lblDataFileName
            // 
            this.lblDataFileName.AutoSize = true;
            this.lblDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDataFileName.Location = new System.Drawing.Point(3, 10);
            this.lblDataFileName.Name = "lblDataFileName";
            this.lblDataFileName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblDataFileName.Size = new System.Drawing.Size(154, 35);
            this.lblDataFileName.TabIndex = 3;
            this.lblDataFileName.Text = "Подписываемый XML-файл";
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            // 
            // SignXmlPageFirst
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbParams);
            this.Name = "SignXmlPageFirst";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(690, 405);
            this.gbParams.ResumeLayout(false);
            this.gbParams.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbParams;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button btnSignedItems;
        private System.Windows.Forms.TextBox tboxSignedItems;
        private System.Windows.Forms.Button btnDataFileName;
        private System.Windows.Forms.TextBox tboxDataFileName;
        private System.Windows.Forms.Label lblSignedItems;
        private System.Windows.Forms.Label lblDataFileName;
        private System.Windows.Forms.GroupBox gbLineTop;
        private System.Windows.Forms.CheckBox chbOverwrite;
        private System.Windows.Forms.TextBox tboxPrefix;
        private System.Windows.Forms.TextBox tboxIdSignature;
        private System.Windows.Forms.Label lblPrefix;
        private System.Windows.Forms.Label lblIdSignature;
        private System.Windows.Forms.CheckBox chbDisabledAddCertInfo;
    }
}
