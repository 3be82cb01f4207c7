namespace SyncPlugin.Wizards.Pages.Common
{
    partial class StartPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartPage));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlImage = new System.Windows.Forms.Panel();
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.tlpnlCenter = new System.Windows.Forms.TableLayoutPanel();
            this.flpblContent = new System.Windows.Forms.FlowLayoutPanel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.flpnlList = new System.Windows.Forms.FlowLayoutPanel();
            this.rdbStatementTraining = new System.Windows.Forms.RadioButton();
            this.rdbStatementCert = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.pnlImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
            this.tlpnlCenter.SuspendLayout();
            this.flpblContent.SuspendLayout();
            this.flpnlList.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.pnlImage, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tlpnlCenter, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(643, 362);
            this.tableLayoutPanel1.TabIndex = 3;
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
            this.pnlImage.Size = new System.Drawing.Size(185, 362);
            this.pnlImage.TabIndex = 0;
            // 
            // pictLogo
            // 
            this.pictLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictLogo.Image")));
            this.pictLogo.Location = new System.Drawing.Point(0, 0);
            this.pictLogo.Name = "pictLogo";
            this.pictLogo.Size = new System.Drawing.Size(182, 380);
            this.pictLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictLogo.TabIndex = 1;
            this.pictLogo.TabStop = false;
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
            this.tlpnlCenter.Location = new System.Drawing.Point(185, 0);
            this.tlpnlCenter.Margin = new System.Windows.Forms.Padding(0);
            this.tlpnlCenter.Name = "tlpnlCenter";
            this.tlpnlCenter.RowCount = 3;
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 273F));
            this.tlpnlCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpnlCenter.Size = new System.Drawing.Size(458, 362);
            this.tlpnlCenter.TabIndex = 1;
            // 
            // flpblContent
            // 
            this.flpblContent.Controls.Add(this.lblCaption);
            this.flpblContent.Controls.Add(this.flpnlList);
            this.flpblContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpblContent.Location = new System.Drawing.Point(77, 44);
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
            this.lblCaption.Size = new System.Drawing.Size(268, 13);
            this.lblCaption.TabIndex = 6;
            this.lblCaption.Text = "Выберите документ, который необходимо создать:";
            // 
            // flpnlList
            // 
            this.flpnlList.AutoSize = true;
            this.flpnlList.Controls.Add(this.rdbStatementTraining);
            this.flpnlList.Controls.Add(this.rdbStatementCert);
            this.flpnlList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlList.Location = new System.Drawing.Point(30, 23);
            this.flpnlList.Margin = new System.Windows.Forms.Padding(30, 10, 0, 0);
            this.flpnlList.MinimumSize = new System.Drawing.Size(250, 0);
            this.flpnlList.Name = "flpnlList";
            this.flpnlList.Size = new System.Drawing.Size(250, 116);
            this.flpnlList.TabIndex = 0;
            // 
            // rdbStatementTraining
            // 
            this.rdbStatementTraining.Dock = System.Windows.Forms.DockStyle.Top;
            this.rdbStatementTraining.Location = new System.Drawing.Point(3, 3);
            this.rdbStatementTraining.MinimumSize = new System.Drawing.Size(240, 0);
            this.rdbStatementTraining.Name = "rdbStatementTraining";
            this.rdbStatementTraining.Size = new System.Drawing.Size(240, 44);
            this.rdbStatementTraining.TabIndex = 1;
            this.rdbStatementTraining.TabStop = true;
            this.rdbStatementTraining.Text = "Заявка на обучение работе и установку средства криптографической защиты информаци" +
    "и";
            this.rdbStatementTraining.UseVisualStyleBackColor = true;
            // 
            // rdbStatementCert
            // 
            this.rdbStatementCert.Dock = System.Windows.Forms.DockStyle.Top;
            this.rdbStatementCert.Location = new System.Drawing.Point(3, 53);
            this.rdbStatementCert.MinimumSize = new System.Drawing.Size(240, 0);
            this.rdbStatementCert.Name = "rdbStatementCert";
            this.rdbStatementCert.Size = new System.Drawing.Size(240, 60);
            this.rdbStatementCert.TabIndex = 2;
            this.rdbStatementCert.TabStop = true;
            this.rdbStatementCert.Text = "Заявление на изготовление сертификата ключа проверки ЭП";
            this.rdbStatementCert.UseVisualStyleBackColor = true;
            // 
            // StartPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "StartPage";
            this.Size = new System.Drawing.Size(643, 362);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.pnlImage.ResumeLayout(false);
            this.pnlImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
            this.tlpnlCenter.ResumeLayout(false);
            this.flpblContent.ResumeLayout(false);
            this.flpblContent.PerformLayout();
            this.flpnlList.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel pnlImage;
        private System.Windows.Forms.PictureBox pictLogo;
        private System.Windows.Forms.TableLayoutPanel tlpnlCenter;
        private System.Windows.Forms.FlowLayoutPanel flpblContent;
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.FlowLayoutPanel flpnlList;
        private System.Windows.Forms.RadioButton rdbStatementTraining;
        private System.Windows.Forms.RadioButton rdbStatementCert;
    }
}
