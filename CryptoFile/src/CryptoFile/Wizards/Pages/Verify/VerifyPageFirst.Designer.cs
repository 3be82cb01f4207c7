namespace CryptoFile.Wizards.Pages.Verify
{
    partial class VerifyPageFirst
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbParams = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.gbResultParams = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbSaveProtocol = new System.Windows.Forms.CheckBox();
            this.chbResultFullSignInfo = new System.Windows.Forms.CheckBox();
            this.chbResultFullCertificate = new System.Windows.Forms.CheckBox();
            this.chbResultGetCrlInfo = new System.Windows.Forms.CheckBox();
            this.btnSignFileName = new System.Windows.Forms.Button();
            this.tboxSignFileName = new System.Windows.Forms.TextBox();
            this.btnDataFileName = new System.Windows.Forms.Button();
            this.tboxDataFileName = new System.Windows.Forms.TextBox();
            this.lblSignFileName = new System.Windows.Forms.Label();
            this.lblDataFileName = new System.Windows.Forms.Label();
            this.gbLineTop = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbSearchFile = new System.Windows.Forms.CheckBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.gbParams.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.gbResultParams.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbParams
            // 
            this.gbParams.AutoSize = true;
            this.gbParams.Controls.Add(this.tableLayoutPanel1);
            this.gbParams.Controls.Add(this.gbLineTop);
            this.gbParams.Controls.Add(this.flowLayoutPanel3);
            this.gbParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbParams.Location = new System.Drawing.Point(5, 5);
            this.gbParams.Name = "gbParams";
            this.gbParams.Padding = new System.Windows.Forms.Padding(5);
            this.gbParams.Size = new System.Drawing.Size(680, 404);
            this.gbParams.TabIndex = 2;
            this.gbParams.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.Controls.Add(this.gbResultParams, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnSignFileName, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.tboxSignFileName, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnDataFileName, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.tboxDataFileName, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblSignFileName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblDataFileName, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(5, 54);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(670, 197);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // gbResultParams
            // 
            this.gbResultParams.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.gbResultParams, 3);
            this.gbResultParams.Controls.Add(this.flowLayoutPanel1);
            this.gbResultParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbResultParams.Location = new System.Drawing.Point(3, 79);
            this.gbResultParams.Name = "gbResultParams";
            this.gbResultParams.Padding = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.gbResultParams.Size = new System.Drawing.Size(664, 115);
            this.gbResultParams.TabIndex = 10;
            this.gbResultParams.TabStop = false;
            this.gbResultParams.Text = "Параметры результата";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.chbSaveProtocol);
            this.flowLayoutPanel1.Controls.Add(this.chbResultFullSignInfo);
            this.flowLayoutPanel1.Controls.Add(this.chbResultFullCertificate);
            this.flowLayoutPanel1.Controls.Add(this.chbResultGetCrlInfo);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 18);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(658, 92);
            this.flowLayoutPanel1.TabIndex = 8;
            // 
            // chbSaveProtocol
            // 
            this.chbSaveProtocol.AutoSize = true;
            this.chbSaveProtocol.Location = new System.Drawing.Point(3, 3);
            this.chbSaveProtocol.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.chbSaveProtocol.Name = "chbSaveProtocol";
            this.chbSaveProtocol.Size = new System.Drawing.Size(180, 17);
            this.chbSaveProtocol.TabIndex = 2;
            this.chbSaveProtocol.Text = "Сохранить протокол проверки";
            this.chbSaveProtocol.UseVisualStyleBackColor = true;
            // 
            // chbResultFullSignInfo
            // 
            this.chbResultFullSignInfo.AutoSize = true;
            this.chbResultFullSignInfo.Location = new System.Drawing.Point(3, 26);
            this.chbResultFullSignInfo.Name = "chbResultFullSignInfo";
            this.chbResultFullSignInfo.Size = new System.Drawing.Size(208, 17);
            this.chbResultFullSignInfo.TabIndex = 3;
            this.chbResultFullSignInfo.Text = "Полный формат информации об ЭП";
            this.chbResultFullSignInfo.UseVisualStyleBackColor = true;
            // 
            // chbResultFullCertificate
            // 
            this.chbResultFullCertificate.AutoSize = true;
            this.chbResultFullCertificate.Location = new System.Drawing.Point(3, 49);
            this.chbResultFullCertificate.Name = "chbResultFullCertificate";
            this.chbResultFullCertificate.Size = new System.Drawing.Size(244, 17);
            this.chbResultFullCertificate.TabIndex = 4;
            this.chbResultFullCertificate.Text = "Полный формат информации сертификате";
            this.chbResultFullCertificate.UseVisualStyleBackColor = true;
            // 
            // chbResultGetCrlInfo
            // 
            this.chbResultGetCrlInfo.AutoSize = true;
            this.chbResultGetCrlInfo.Location = new System.Drawing.Point(3, 72);
            this.chbResultGetCrlInfo.Name = "chbResultGetCrlInfo";
            this.chbResultGetCrlInfo.Size = new System.Drawing.Size(178, 17);
            this.chbResultGetCrlInfo.TabIndex = 5;
            this.chbResultGetCrlInfo.Text = "Добавить информацию о CRL";
            this.chbResultGetCrlInfo.UseVisualStyleBackColor = true;
            // 
            // btnSignFileName
            // 
            this.btnSignFileName.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnSignFileName.Location = new System.Drawing.Point(573, 42);
            this.btnSignFileName.Name = "btnSignFileName";
            this.btnSignFileName.Size = new System.Drawing.Size(94, 23);
            this.btnSignFileName.TabIndex = 8;
            this.btnSignFileName.Text = "Выбрать";
            this.btnSignFileName.UseVisualStyleBackColor = true;
            this.btnSignFileName.Click += new System.EventHandler(this.btnSignFileName_Click);
            // 
            // tboxSignFileName
            // 
            this.tboxSignFileName.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxSignFileName.Location = new System.Drawing.Point(143, 42);
            this.tboxSignFileName.Name = "tboxSignFileName";
            this.tboxSignFileName.Size = new System.Drawing.Size(424, 20);
            this.tboxSignFileName.TabIndex = 7;
            this.tboxSignFileName.EnabledChanged += new System.EventHandler(this.tboxSignFileName_EnabledChanged);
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
            this.tboxDataFileName.Location = new System.Drawing.Point(143, 13);
            this.tboxDataFileName.Name = "tboxDataFileName";
            this.tboxDataFileName.Size = new System.Drawing.Size(424, 20);
            this.tboxDataFileName.TabIndex = 5;
            // 
            // lblSignFileName
            // 
            this.lblSignFileName.AutoSize = true;
            this.lblSignFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSignFileName.Location = new System.Drawing.Point(3, 39);
            this.lblSignFileName.Name = "lblSignFileName";
            this.lblSignFileName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblSignFileName.Size = new System.Drawing.Size(134, 29);
            this.lblSignFileName.TabIndex = 4;
            this.lblSignFileName.Text = "Файл ЭП";
            // 
            // lblDataFileName
            // 
            this.lblDataFileName.AutoSize = true;
            this.lblDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDataFileName.Location = new System.Drawing.Point(3, 10);
            this.lblDataFileName.Name = "lblDataFileName";
            this.lblDataFileName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblDataFileName.Size = new System.Drawing.Size(134, 29);
            this.lblDataFileName.TabIndex = 3;
            this.lblDataFileName.Text = "Подписанный файл";
            // 
            // gbLineTop
            // 
            this.gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbLineTop.Location = new System.Drawing.Point(5, 51);
            this.gbLineTop.Name = "gbLineTop";
            this.gbLineTop.Size = new System.Drawing.Size(670, 3);
            this.gbLineTop.TabIndex = 9;
            this.gbLineTop.TabStop = false;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.Controls.Add(this.chbSearchFile);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(5, 18);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.flowLayoutPanel3.Size = new System.Drawing.Size(670, 33);
            this.flowLayoutPanel3.TabIndex = 0;
            // 
            // chbSearchFile
            // 
            this.chbSearchFile.AutoSize = true;
            this.chbSearchFile.Location = new System.Drawing.Point(3, 3);
            this.chbSearchFile.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.chbSearchFile.Name = "chbSearchFile";
            this.chbSearchFile.Size = new System.Drawing.Size(185, 17);
            this.chbSearchFile.TabIndex = 1;
            this.chbSearchFile.Text = "Найти файл ЭП";
            this.chbSearchFile.UseVisualStyleBackColor = true;
            this.chbSearchFile.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            // 
            // VerifyPageFirst
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbParams);
            this.Name = "VerifyPageFirst";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(690, 414);
            this.gbParams.ResumeLayout(false);
            this.gbParams.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.gbResultParams.ResumeLayout(false);
            this.gbResultParams.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbParams;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button btnDataFileName;
        public System.Windows.Forms.TextBox tboxDataFileName;
        private System.Windows.Forms.Label lblDataFileName;
        private System.Windows.Forms.GroupBox gbResultParams;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.CheckBox chbSaveProtocol;
        private System.Windows.Forms.CheckBox chbResultFullSignInfo;
        private System.Windows.Forms.CheckBox chbResultFullCertificate;
        private System.Windows.Forms.CheckBox chbResultGetCrlInfo;
        private System.Windows.Forms.Button btnSignFileName;
        public System.Windows.Forms.TextBox tboxSignFileName;
        private System.Windows.Forms.Label lblSignFileName;
        private System.Windows.Forms.GroupBox gbLineTop;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        public System.Windows.Forms.CheckBox chbSearchFile;
    }
}
