namespace SyncPlugin.Wizards.Pages.StatementCert
{

    partial class StatementCertificatePage
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox gbParams;
        private System.Windows.Forms.GroupBox gbLineTop;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox tboxCaHeadName;
        private System.Windows.Forms.Label lblCertExtensions;
        private System.Windows.Forms.Label lblCaHeadName;
        private System.Windows.Forms.TextBox tboxAppSkzi;
        private System.Windows.Forms.TextBox tboxNumberDoc;
        private System.Windows.Forms.Label lblAppSkzi;
        private System.Windows.Forms.Label lblNumberDoc;
        private System.Windows.Forms.Label lblUid;
        private System.Windows.Forms.TextBox tboxUid;
        private System.Windows.Forms.Label lblUserCode;
        private System.Windows.Forms.TextBox tboxUserCode;
        private System.Windows.Forms.CheckedListBox clbCertExtensions;

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое данного метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbParams = new System.Windows.Forms.GroupBox();
            this.gbLineTop = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblUid = new System.Windows.Forms.Label();
            this.tboxUid = new System.Windows.Forms.TextBox();
            this.lblUserCode = new System.Windows.Forms.Label();
            this.tboxUserCode = new System.Windows.Forms.TextBox();
            this.lblNumberDoc = new System.Windows.Forms.Label();
            this.tboxNumberDoc = new System.Windows.Forms.TextBox();
            this.lblAppSkzi = new System.Windows.Forms.Label();
            this.tboxAppSkzi = new System.Windows.Forms.TextBox();
            this.lblCaHeadName = new System.Windows.Forms.Label();
            this.tboxCaHeadName = new System.Windows.Forms.TextBox();
            this.lblCertExtensions = new System.Windows.Forms.Label();
            this.clbCertExtensions = new System.Windows.Forms.CheckedListBox();
            this.gbParams.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbParams
            // 
            this.gbParams.Controls.Add(this.gbLineTop);
            this.gbParams.Controls.Add(this.tableLayoutPanel1);
            this.gbParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbParams.Location = new System.Drawing.Point(0, 0);
            this.gbParams.Name = "gbParams";
            this.gbParams.Padding = new System.Windows.Forms.Padding(5);
            this.gbParams.Size = new System.Drawing.Size(590, 458);
            this.gbParams.TabIndex = 3;
            this.gbParams.TabStop = false;
            // 
            // gbLineTop
            // 
            this.gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbLineTop.Location = new System.Drawing.Point(5, 433);
            this.gbLineTop.Name = "gbLineTop";
            this.gbLineTop.Size = new System.Drawing.Size(580, 3);
            this.gbLineTop.TabIndex = 9;
            this.gbLineTop.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblUid, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.tboxUid, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.lblUserCode, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.tboxUserCode, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblNumberDoc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tboxNumberDoc, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblAppSkzi, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tboxAppSkzi, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblCaHeadName, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tboxCaHeadName, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblCertExtensions, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.clbCertExtensions, 1, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(5, 18);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(580, 415);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // lblUid
            // 
            this.lblUid.AutoSize = true;
            this.lblUid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUid.Location = new System.Drawing.Point(3, 335);
            this.lblUid.Name = "lblUid";
            this.lblUid.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblUid.Size = new System.Drawing.Size(154, 35);
            this.lblUid.TabIndex = 15;
            this.lblUid.Text = "ID пользователя";
            this.lblUid.TextChanged += new System.EventHandler(this.tboxUid_TextChanged);
            // 
            // tboxUid
            // 
            this.tboxUid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxUid.Location = new System.Drawing.Point(163, 338);
            this.tboxUid.Name = "tboxUid";
            this.tboxUid.Size = new System.Drawing.Size(414, 20);
            this.tboxUid.TabIndex = 17;
            this.tboxUid.TextChanged += new System.EventHandler(this.tboxUid_TextChanged);
            // 
            // lblUserCode
            // 
            this.lblUserCode.AutoSize = true;
            this.lblUserCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUserCode.Location = new System.Drawing.Point(3, 370);
            this.lblUserCode.Name = "lblUserCode";
            this.lblUserCode.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblUserCode.Size = new System.Drawing.Size(154, 35);
            this.lblUserCode.TabIndex = 16;
            this.lblUserCode.Text = "Код пользователя";
            // 
            // tboxUserCode
            // 
            this.tboxUserCode.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxUserCode.Location = new System.Drawing.Point(163, 373);
            this.tboxUserCode.Name = "tboxUserCode";
            this.tboxUserCode.Size = new System.Drawing.Size(414, 20);
            this.tboxUserCode.TabIndex = 18;
            // 
            // lblNumberDoc
            // 
            this.lblNumberDoc.AutoSize = true;
            this.lblNumberDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNumberDoc.Location = new System.Drawing.Point(3, 10);
            this.lblNumberDoc.Name = "lblNumberDoc";
            this.lblNumberDoc.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblNumberDoc.Size = new System.Drawing.Size(154, 35);
            this.lblNumberDoc.TabIndex = 3;
            this.lblNumberDoc.Text = "Номер документа";
            // 
            // tboxNumberDoc
            // 
            this.tboxNumberDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxNumberDoc.Location = new System.Drawing.Point(163, 13);
            this.tboxNumberDoc.Name = "tboxNumberDoc";
            this.tboxNumberDoc.ReadOnly = true;
            this.tboxNumberDoc.Size = new System.Drawing.Size(414, 20);
            this.tboxNumberDoc.TabIndex = 5;
            // 
            // lblAppSkzi
            // 
            this.lblAppSkzi.AutoSize = true;
            this.lblAppSkzi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAppSkzi.Location = new System.Drawing.Point(3, 55);
            this.lblAppSkzi.Name = "lblAppSkzi";
            this.lblAppSkzi.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblAppSkzi.Size = new System.Drawing.Size(154, 35);
            this.lblAppSkzi.TabIndex = 4;
            this.lblAppSkzi.Text = "ПО СКЗИ";
            // 
            // tboxAppSkzi
            // 
            this.tboxAppSkzi.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxAppSkzi.Location = new System.Drawing.Point(163, 58);
            this.tboxAppSkzi.Name = "tboxAppSkzi";
            this.tboxAppSkzi.Size = new System.Drawing.Size(414, 20);
            this.tboxAppSkzi.TabIndex = 7;
            // 
            // lblCaHeadName
            // 
            this.lblCaHeadName.AutoSize = true;
            this.lblCaHeadName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCaHeadName.Location = new System.Drawing.Point(3, 90);
            this.lblCaHeadName.Name = "lblCaHeadName";
            this.lblCaHeadName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblCaHeadName.Size = new System.Drawing.Size(154, 35);
            this.lblCaHeadName.TabIndex = 11;
            this.lblCaHeadName.Text = "ФИО начальника УЦ";
            // 
            // tboxCaHeadName
            // 
            this.tboxCaHeadName.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxCaHeadName.Location = new System.Drawing.Point(163, 93);
            this.tboxCaHeadName.Name = "tboxCaHeadName";
            this.tboxCaHeadName.Size = new System.Drawing.Size(414, 20);
            this.tboxCaHeadName.TabIndex = 13;
            // 
            // lblCertExtensions
            // 
            this.lblCertExtensions.AutoSize = true;
            this.lblCertExtensions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCertExtensions.Location = new System.Drawing.Point(3, 125);
            this.lblCertExtensions.Name = "lblCertExtensions";
            this.lblCertExtensions.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblCertExtensions.Size = new System.Drawing.Size(154, 200);
            this.lblCertExtensions.TabIndex = 12;
            this.lblCertExtensions.Text = "Назначение сертификата";
            // 
            // clbCertExtensions
            // 
            this.clbCertExtensions.CheckOnClick = true;
            this.clbCertExtensions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clbCertExtensions.FormattingEnabled = true;
            this.clbCertExtensions.Location = new System.Drawing.Point(163, 128);
            this.clbCertExtensions.Name = "clbCertExtensions";
            this.clbCertExtensions.Size = new System.Drawing.Size(414, 194);
            this.clbCertExtensions.TabIndex = 19;
            // 
            // StatementCertificatePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbParams);
            this.Name = "StatementCertificatePage";
            this.Size = new System.Drawing.Size(590, 458);
            this.gbParams.ResumeLayout(false);
            this.gbParams.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
