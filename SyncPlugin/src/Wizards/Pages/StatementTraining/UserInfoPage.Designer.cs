namespace SyncPlugin.Wizards.Pages.StatementTraining
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    using Enums;

    using Implimentation;

    public class UserInfoPage : WizardPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox gbParams;
        private System.Windows.Forms.GroupBox gbLineTop;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblUid;
        private System.Windows.Forms.TextBox tboxUid;
        private System.Windows.Forms.Label lblUserCode;
        private System.Windows.Forms.TextBox tboxUserCode;
        private System.Windows.Forms.Label lblDisplayName;
        private System.Windows.Forms.TextBox tboxDisplayName;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.TextBox tboxCompany;
        private System.Windows.Forms.Label lblDepartment;
        private System.Windows.Forms.TextBox tboxDepartment;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox tboxTitle;
        private System.Windows.Forms.Label lblNumberDoc;
        private System.Windows.Forms.TextBox tboxNumberDoc;
        private System.Windows.Forms.Label lblDateDoc;
        private System.Windows.Forms.DateTimePicker tboxDateDoc;

        public UserInfoPage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters) : base(parameters)
        {
            this.InitializeComponent();
        }

        private SkziDocumentType DocumentType => System.Linq.Enumerable.First(this.Parameters.Keys);

        public override string Title => "Данные о пользователе";

        public override string SubTitle => "Заполните информацию о пользователе";

        public override void LoadPage()
        {
            DateTime dateDoc;
            string numberDoc, uid, userCode, displayName, company, department, title;

            object dt = Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "dateDoc");
            dateDoc = dt is DateTime ? (DateTime)dt : DateTime.UtcNow.Date;
            numberDoc = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "numberDoc");

            uid = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "uid");
            userCode = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "userCode");
            displayName = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "displayName");
            company = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "company");
            department = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "department");
            title = (string)Utils.GetValueOrDefault<object>(this.Parameters[this.DocumentType], "title");

            if (uid == null)
            {
                dynamic adData = DeInteraction.GetAdInfo();
                if (adData != null)
                {
                    uid = adData.uid;
                    userCode = adData.description;
                    displayName = adData.cn;
                    company = adData.company;
                    department = adData.department;
                    title = adData.title;
                }
                else
                {
                    uid = Environment.UserName;
                }
            }

            if (string.IsNullOrEmpty(numberDoc))
            {
                numberDoc = uid + "-" + this.GenerateNumDoc();
            }

            this.tboxNumberDoc.Text = numberDoc;
            this.tboxDateDoc.Value = dateDoc;
            this.tboxUid.Text = uid;
            this.tboxUserCode.Text = userCode;
            this.tboxDisplayName.Text = displayName;
            this.tboxCompany.Text = company;
            this.tboxDepartment.Text = department;
            this.tboxTitle.Text = title;
        }

        public override void SavePage()
        {
            this.Parameters[this.DocumentType]["numberDoc"] = this.tboxNumberDoc.Text;
            this.Parameters[this.DocumentType]["dateDoc"] = this.tboxDateDoc.Value;

            this.Parameters[this.DocumentType]["uid"] = this.tboxUid.Text;
            this.Parameters[this.DocumentType]["userCode"] = this.tboxUserCode.Text;
            this.Parameters[this.DocumentType]["displayName"] = this.tboxDisplayName.Text;
            this.Parameters[this.DocumentType]["company"] = this.tboxCompany.Text;
            this.Parameters[this.DocumentType]["department"] = this.tboxDepartment.Text;
            this.Parameters[this.DocumentType]["title"] = this.tboxTitle.Text;
        }

        public override bool CheckPageIsValid()
        {
            this.ValidationMessage.Clear();

            if (string.IsNullOrWhiteSpace(this.tboxNumberDoc.Text))
            {
                this.ValidationMessage.AppendLine("Не указан номер документа");
            }

            if (string.IsNullOrWhiteSpace(this.tboxDateDoc.Text))
            {
                this.ValidationMessage.AppendLine("Не указана дата создания заявки");
            }

            if (string.IsNullOrWhiteSpace(this.tboxUid.Text))
            {
                this.ValidationMessage.AppendLine("Не указан ID пользователя");
            }

            return this.ValidationMessage.Length == 0;
        }

        public override bool CanMoveNext => true;

        public override IWizardPage GetNextPage() => new ComputerInfoPage(this.Parameters);

        private string GenerateNumDoc()
        {
            long unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1524800000;
            return unixTime.ToString();
        }

        private void tboxUid_TextChanged(object sender, EventArgs e)
        {
            var splitIndex = this.tboxNumberDoc.Text.LastIndexOf('-');
            this.tboxNumberDoc.Text = splitIndex >= 0 ? this.tboxUid.Text + this.tboxNumberDoc.Text.Substring(splitIndex) : this.tboxUid.Text + "-" + this.GenerateNumDoc();
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbParams = new System.Windows.Forms.GroupBox();
            this.gbLineTop = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblNumberDoc = new System.Windows.Forms.Label();
            this.tboxNumberDoc = new System.Windows.Forms.TextBox();
            this.lblDateDoc = new System.Windows.Forms.Label();
            this.tboxDateDoc = new System.Windows.Forms.DateTimePicker();
            this.lblUid = new System.Windows.Forms.Label();
            this.tboxUid = new System.Windows.Forms.TextBox();
            this.lblUserCode = new System.Windows.Forms.Label();
            this.tboxUserCode = new System.Windows.Forms.TextBox();
            this.lblDisplayName = new System.Windows.Forms.Label();
            this.tboxDisplayName = new System.Windows.Forms.TextBox();
            this.lblCompany = new System.Windows.Forms.Label();
            this.tboxCompany = new System.Windows.Forms.TextBox();
            this.lblDepartment = new System.Windows.Forms.Label();
            this.tboxDepartment = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.tboxTitle = new System.Windows.Forms.TextBox();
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
            this.gbParams.Size = new System.Drawing.Size(672, 449);
            this.gbParams.TabIndex = 5;
            this.gbParams.TabStop = false;
            // 
            // gbLineTop
            // 
            this.gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbLineTop.Location = new System.Drawing.Point(5, 293);
            this.gbLineTop.Name = "gbLineTop";
            this.gbLineTop.Size = new System.Drawing.Size(662, 3);
            this.gbLineTop.TabIndex = 9;
            this.gbLineTop.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lblNumberDoc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tboxNumberDoc, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblDateDoc, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.tboxDateDoc, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblUid, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tboxUid, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblUserCode, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tboxUserCode, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblDisplayName, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.tboxDisplayName, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblCompany, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.tboxCompany, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblDepartment, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.tboxDepartment, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.lblTitle, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.tboxTitle, 1, 7);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(5, 18);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(662, 275);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // lblNumberDoc
            // 
            this.lblNumberDoc.AutoSize = true;
            this.lblNumberDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNumberDoc.Location = new System.Drawing.Point(3, 10);
            this.lblNumberDoc.Name = "lblNumberDoc";
            this.lblNumberDoc.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblNumberDoc.Size = new System.Drawing.Size(154, 35);
            this.lblNumberDoc.TabIndex = 33;
            this.lblNumberDoc.Text = "Номер документа";
            // 
            // tboxNumberDoc
            // 
            this.tboxNumberDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxNumberDoc.Location = new System.Drawing.Point(163, 13);
            this.tboxNumberDoc.Name = "tboxNumberDoc";
            this.tboxNumberDoc.ReadOnly = true;
            this.tboxNumberDoc.Size = new System.Drawing.Size(225, 20);
            this.tboxNumberDoc.TabIndex = 34;
            // 
            // lblDateDoc
            // 
            this.lblDateDoc.AutoSize = true;
            this.lblDateDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDateDoc.Location = new System.Drawing.Point(394, 10);
            this.lblDateDoc.Name = "lblDateDoc";
            this.lblDateDoc.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblDateDoc.Size = new System.Drawing.Size(34, 35);
            this.lblDateDoc.TabIndex = 36;
            this.lblDateDoc.Text = "от";
            this.lblDateDoc.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tboxDateDoc
            // 
            this.tboxDateDoc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxDateDoc.Location = new System.Drawing.Point(434, 13);
            this.tboxDateDoc.Name = "tboxDateDoc";
            this.tboxDateDoc.Size = new System.Drawing.Size(225, 20);
            this.tboxDateDoc.TabIndex = 35;
            // 
            // lblUid
            // 
            this.lblUid.AutoSize = true;
            this.lblUid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUid.Location = new System.Drawing.Point(3, 55);
            this.lblUid.Name = "lblUid";
            this.lblUid.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblUid.Size = new System.Drawing.Size(154, 35);
            this.lblUid.TabIndex = 3;
            this.lblUid.Text = "ID пользователя";
            // 
            // tboxUid
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxUid, 3);
            this.tboxUid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tboxUid.Location = new System.Drawing.Point(163, 58);
            this.tboxUid.Name = "tboxUid";
            this.tboxUid.Size = new System.Drawing.Size(496, 20);
            this.tboxUid.TabIndex = 5;
            this.tboxUid.TextChanged += new System.EventHandler(this.tboxUid_TextChanged);
            // 
            // lblUserCode
            // 
            this.lblUserCode.AutoSize = true;
            this.lblUserCode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUserCode.Location = new System.Drawing.Point(3, 90);
            this.lblUserCode.Name = "lblUserCode";
            this.lblUserCode.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblUserCode.Size = new System.Drawing.Size(154, 35);
            this.lblUserCode.TabIndex = 4;
            this.lblUserCode.Text = "Код пользователя";
            // 
            // tboxUserCode
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxUserCode, 3);
            this.tboxUserCode.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxUserCode.Location = new System.Drawing.Point(163, 93);
            this.tboxUserCode.Name = "tboxUserCode";
            this.tboxUserCode.Size = new System.Drawing.Size(496, 20);
            this.tboxUserCode.TabIndex = 7;
            // 
            // lblDisplayName
            // 
            this.lblDisplayName.AutoSize = true;
            this.lblDisplayName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDisplayName.Location = new System.Drawing.Point(3, 125);
            this.lblDisplayName.Name = "lblDisplayName";
            this.lblDisplayName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblDisplayName.Size = new System.Drawing.Size(154, 35);
            this.lblDisplayName.TabIndex = 11;
            this.lblDisplayName.Text = "ФИО пользователя";
            // 
            // tboxDisplayName
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxDisplayName, 3);
            this.tboxDisplayName.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxDisplayName.Location = new System.Drawing.Point(163, 128);
            this.tboxDisplayName.Name = "tboxDisplayName";
            this.tboxDisplayName.Size = new System.Drawing.Size(496, 20);
            this.tboxDisplayName.TabIndex = 13;
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCompany.Location = new System.Drawing.Point(3, 160);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblCompany.Size = new System.Drawing.Size(154, 35);
            this.lblCompany.TabIndex = 16;
            this.lblCompany.Text = "Организация";
            // 
            // tboxCompany
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxCompany, 3);
            this.tboxCompany.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxCompany.Location = new System.Drawing.Point(163, 163);
            this.tboxCompany.Name = "tboxCompany";
            this.tboxCompany.Size = new System.Drawing.Size(496, 20);
            this.tboxCompany.TabIndex = 30;
            // 
            // lblDepartment
            // 
            this.lblDepartment.AutoSize = true;
            this.lblDepartment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDepartment.Location = new System.Drawing.Point(3, 195);
            this.lblDepartment.Name = "lblDepartment";
            this.lblDepartment.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblDepartment.Size = new System.Drawing.Size(154, 35);
            this.lblDepartment.TabIndex = 17;
            this.lblDepartment.Text = "Подразделение";
            // 
            // tboxDepartment
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxDepartment, 3);
            this.tboxDepartment.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxDepartment.Location = new System.Drawing.Point(163, 198);
            this.tboxDepartment.Name = "tboxDepartment";
            this.tboxDepartment.Size = new System.Drawing.Size(496, 20);
            this.tboxDepartment.TabIndex = 31;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Location = new System.Drawing.Point(3, 230);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblTitle.Size = new System.Drawing.Size(154, 35);
            this.lblTitle.TabIndex = 20;
            this.lblTitle.Text = "Должность";
            // 
            // tboxTitle
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tboxTitle, 3);
            this.tboxTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.tboxTitle.Location = new System.Drawing.Point(163, 233);
            this.tboxTitle.Name = "tboxTitle";
            this.tboxTitle.Size = new System.Drawing.Size(496, 20);
            this.tboxTitle.TabIndex = 32;
            // 
            // UserInfoPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbParams);
            this.Name = "UserInfoPage";
            this.Size = new System.Drawing.Size(672, 449);
            this.gbParams.ResumeLayout(false);
            this.gbParams.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
