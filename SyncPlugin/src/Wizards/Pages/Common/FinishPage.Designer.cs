namespace SyncPlugin.Wizards.Pages.Common
{
    partial class FinishPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinishPage));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlImage = new System.Windows.Forms.Panel();
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.tlpnlCenter = new System.Windows.Forms.TableLayoutPanel();
            this.flpblContent = new System.Windows.Forms.FlowLayoutPanel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.flpnlList = new System.Windows.Forms.FlowLayoutPanel();
            this.btnShowPrintForm = new System.Windows.Forms.Button();
            this.btnExportArray = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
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
            this.tableLayoutPanel1.Size = new System.Drawing.Size(642, 362);
            this.tableLayoutPanel1.TabIndex = 4;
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
            this.tlpnlCenter.Size = new System.Drawing.Size(457, 362);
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
            this.lblCaption.Size = new System.Drawing.Size(186, 13);
            this.lblCaption.TabIndex = 6;
            this.lblCaption.Text = "Выполните необходимые операции";
            // 
            // flpnlList
            // 
            this.flpnlList.AutoSize = true;
            this.flpnlList.Controls.Add(this.btnShowPrintForm);
            this.flpnlList.Controls.Add(this.btnExportArray);
            this.flpnlList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpnlList.Location = new System.Drawing.Point(30, 23);
            this.flpnlList.Margin = new System.Windows.Forms.Padding(30, 10, 0, 0);
            this.flpnlList.MinimumSize = new System.Drawing.Size(250, 0);
            this.flpnlList.Name = "flpnlList";
            this.flpnlList.Size = new System.Drawing.Size(256, 68);
            this.flpnlList.TabIndex = 0;
            // 
            // btnShowPrintForm
            // 
            this.btnShowPrintForm.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnShowPrintForm.Location = new System.Drawing.Point(3, 3);
            this.btnShowPrintForm.MinimumSize = new System.Drawing.Size(250, 0);
            this.btnShowPrintForm.Name = "btnShowPrintForm";
            this.btnShowPrintForm.Size = new System.Drawing.Size(250, 28);
            this.btnShowPrintForm.TabIndex = 7;
            this.btnShowPrintForm.Text = "Открыть печатную форму";
            this.btnShowPrintForm.UseVisualStyleBackColor = true;
            this.btnShowPrintForm.Click += new System.EventHandler(this.btnShowPrintForm_Click);
            // 
            // btnExportArray
            // 
            this.btnExportArray.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnExportArray.Location = new System.Drawing.Point(3, 37);
            this.btnExportArray.MinimumSize = new System.Drawing.Size(250, 0);
            this.btnExportArray.Name = "btnExportArray";
            this.btnExportArray.Size = new System.Drawing.Size(250, 28);
            this.btnExportArray.TabIndex = 8;
            this.btnExportArray.Text = "Сохранить файлы (в формате .doc, .ldif и .txt)";
            this.btnExportArray.UseVisualStyleBackColor = true;
            this.btnExportArray.Click += new System.EventHandler(this.btnExportArray_Click);
            // 
            // FinishPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FinishPage";
            this.Size = new System.Drawing.Size(642, 362);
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
        private System.Windows.Forms.Button btnShowPrintForm;
        private System.Windows.Forms.Button btnExportArray;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
