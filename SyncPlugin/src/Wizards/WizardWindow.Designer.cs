namespace SyncPlugin.Wizards
{
    partial class WizardWindow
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardWindow));
            this.pnlPage = new System.Windows.Forms.Panel();
            this.flwPnlBottom = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnReady = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.flwPnlTopClient = new System.Windows.Forms.FlowLayoutPanel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblSubTitle = new System.Windows.Forms.Label();
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.gbLineBottom = new System.Windows.Forms.GroupBox();
            this.gbLineTop = new System.Windows.Forms.GroupBox();
            this.flwPnlBottom.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.flwPnlTopClient.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlPage
            // 
            this.pnlPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPage.Location = new System.Drawing.Point(0, 63);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = new System.Drawing.Size(742, 414);
            this.pnlPage.TabIndex = 6;
            // 
            // flwPnlBottom
            // 
            this.flwPnlBottom.Controls.Add(this.btnCancel);
            this.flwPnlBottom.Controls.Add(this.btnReady);
            this.flwPnlBottom.Controls.Add(this.btnNext);
            this.flwPnlBottom.Controls.Add(this.btnPrevious);
            this.flwPnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flwPnlBottom.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flwPnlBottom.Location = new System.Drawing.Point(0, 480);
            this.flwPnlBottom.Name = "flwPnlBottom";
            this.flwPnlBottom.Size = new System.Drawing.Size(742, 43);
            this.flwPnlBottom.TabIndex = 8;
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(656, 10);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btnCancel.Size = new System.Drawing.Size(76, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnReady
            // 
            this.btnReady.AutoSize = true;
            this.btnReady.Location = new System.Drawing.Point(551, 10);
            this.btnReady.Margin = new System.Windows.Forms.Padding(0, 10, 5, 10);
            this.btnReady.Name = "btnReady";
            this.btnReady.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btnReady.Size = new System.Drawing.Size(90, 23);
            this.btnReady.TabIndex = 3;
            this.btnReady.Text = "Готово";
            this.btnReady.UseVisualStyleBackColor = true;
            this.btnReady.Visible = false;
            this.btnReady.Click += new System.EventHandler(this.btnReady_Click);
            // 
            // btnNext
            // 
            this.btnNext.AutoSize = true;
            this.btnNext.Location = new System.Drawing.Point(456, 10);
            this.btnNext.Margin = new System.Windows.Forms.Padding(0, 10, 5, 10);
            this.btnNext.Name = "btnNext";
            this.btnNext.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btnNext.Size = new System.Drawing.Size(90, 23);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "Далее >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnPrevious
            // 
            this.btnPrevious.AutoSize = true;
            this.btnPrevious.Location = new System.Drawing.Point(361, 10);
            this.btnPrevious.Margin = new System.Windows.Forms.Padding(0, 10, 5, 10);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btnPrevious.Size = new System.Drawing.Size(90, 23);
            this.btnPrevious.TabIndex = 2;
            this.btnPrevious.Text = "< Назад";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.SystemColors.Info;
            this.pnlTop.Controls.Add(this.flwPnlTopClient);
            this.pnlTop.Controls.Add(this.pictLogo);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Padding = new System.Windows.Forms.Padding(5);
            this.pnlTop.Size = new System.Drawing.Size(742, 60);
            this.pnlTop.TabIndex = 7;
            // 
            // flwPnlTopClient
            // 
            this.flwPnlTopClient.Controls.Add(this.lblTitle);
            this.flwPnlTopClient.Controls.Add(this.lblSubTitle);
            this.flwPnlTopClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flwPnlTopClient.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flwPnlTopClient.Location = new System.Drawing.Point(5, 5);
            this.flwPnlTopClient.Name = "flwPnlTopClient";
            this.flwPnlTopClient.Size = new System.Drawing.Size(658, 50);
            this.flwPnlTopClient.TabIndex = 1;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblTitle.Location = new System.Drawing.Point(15, 5);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(15, 5, 5, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(131, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Заголовок страницы";
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.AutoSize = true;
            this.lblSubTitle.Location = new System.Drawing.Point(40, 18);
            this.lblSubTitle.Margin = new System.Windows.Forms.Padding(40, 0, 5, 5);
            this.lblSubTitle.Name = "lblSubTitle";
            this.lblSubTitle.Size = new System.Drawing.Size(542, 13);
            this.lblSubTitle.TabIndex = 1;
            this.lblSubTitle.Text = "Очень очень при очень огромное описание страницы в котором кратко описано что мы" +
    " тут настраиваем";
            // 
            // pictLogo
            // 
            this.pictLogo.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictLogo.Image = global::SyncPlugin.Properties.Resources.greenIcon;
            this.pictLogo.Location = new System.Drawing.Point(663, 5);
            this.pictLogo.Name = "pictLogo";
            this.pictLogo.Size = new System.Drawing.Size(74, 50);
            this.pictLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictLogo.TabIndex = 0;
            this.pictLogo.TabStop = false;
            // 
            // gbLineBottom
            // 
            this.gbLineBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gbLineBottom.Location = new System.Drawing.Point(0, 477);
            this.gbLineBottom.Name = "gbLineBottom";
            this.gbLineBottom.Size = new System.Drawing.Size(742, 3);
            this.gbLineBottom.TabIndex = 6;
            this.gbLineBottom.TabStop = false;
            // 
            // gbLineTop
            // 
            this.gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbLineTop.Location = new System.Drawing.Point(0, 60);
            this.gbLineTop.Name = "gbLineTop";
            this.gbLineTop.Size = new System.Drawing.Size(742, 3);
            this.gbLineTop.TabIndex = 5;
            this.gbLineTop.TabStop = false;
            // 
            // WizardWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 523);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.gbLineTop);
            this.Controls.Add(this.gbLineBottom);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.flwPnlBottom);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "WizardWindow";
            this.Text = "Мастер по работе с документами по учету СКЗИ";
            this.flwPnlBottom.ResumeLayout(false);
            this.flwPnlBottom.PerformLayout();
            this.pnlTop.ResumeLayout(false);
            this.flwPnlTopClient.ResumeLayout(false);
            this.flwPnlTopClient.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlPage;
        private System.Windows.Forms.GroupBox gbLineTop;
        private System.Windows.Forms.GroupBox gbLineBottom;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.FlowLayoutPanel flwPnlTopClient;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblSubTitle;
        private System.Windows.Forms.PictureBox pictLogo;
        private System.Windows.Forms.FlowLayoutPanel flwPnlBottom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnReady;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnPrevious;
    }
}
