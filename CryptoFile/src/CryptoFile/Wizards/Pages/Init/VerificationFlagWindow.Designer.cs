namespace CryptoFile.Wizards.Pages.Init
{
    partial class VerificationFlagWindow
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
            this.btnClose = new System.Windows.Forms.Button();
            this.chbIgnoreNotTimeValid = new System.Windows.Forms.CheckBox();
            this.lblIgnoreNotTimeValid = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flpnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreNotTimeNested = new System.Windows.Forms.CheckBox();
            this.lblIgnoreNotTimeNested = new System.Windows.Forms.Label();
            this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbAllowUnknownCertificateAuthority = new System.Windows.Forms.CheckBox();
            this.lblAllowUnknownCertificateAuthority = new System.Windows.Forms.Label();
            this.flowLayoutPanel6 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreInvalidName = new System.Windows.Forms.CheckBox();
            this.lblIgnoreInvalidName = new System.Windows.Forms.Label();
            this.flowLayoutPanel7 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreEndRevocationUnknown = new System.Windows.Forms.CheckBox();
            this.lblIgnoreEndRevocationUnknown = new System.Windows.Forms.Label();
            this.flowLayoutPanel8 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreCertificateAuthorityRevocationUnknown = new System.Windows.Forms.CheckBox();
            this.lblIgnoreCertificateAuthorityRevocationUnknown = new System.Windows.Forms.Label();
            this.flowLayoutPanel9 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreCtlNotTimeValid = new System.Windows.Forms.CheckBox();
            this.lblIgnoreCtlNotTimeValid = new System.Windows.Forms.Label();
            this.flowLayoutPanel10 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreInvalidBasicConstraints = new System.Windows.Forms.CheckBox();
            this.lblIgnoreInvalidBasicConstraints = new System.Windows.Forms.Label();
            this.flowLayoutPanel11 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreWrongUsage = new System.Windows.Forms.CheckBox();
            this.lblIgnoreWrongUsage = new System.Windows.Forms.Label();
            this.flowLayoutPanel12 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreInvalidPolicy = new System.Windows.Forms.CheckBox();
            this.lblIgnoreInvalidPolicy = new System.Windows.Forms.Label();
            this.flowLayoutPanel13 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreCtlSignerRevocationUnknown = new System.Windows.Forms.CheckBox();
            this.lblIgnoreCtlSignerRevocationUnknown = new System.Windows.Forms.Label();
            this.flowLayoutPanel14 = new System.Windows.Forms.FlowLayoutPanel();
            this.chbIgnoreRootRevocationUnknown = new System.Windows.Forms.CheckBox();
            this.lblIgnoreRootRevocationUnknown = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.flpnlButtons.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            this.flowLayoutPanel6.SuspendLayout();
            this.flowLayoutPanel7.SuspendLayout();
            this.flowLayoutPanel8.SuspendLayout();
            this.flowLayoutPanel9.SuspendLayout();
            this.flowLayoutPanel10.SuspendLayout();
            this.flowLayoutPanel11.SuspendLayout();
            this.flowLayoutPanel12.SuspendLayout();
            this.flowLayoutPanel13.SuspendLayout();
            this.flowLayoutPanel14.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(498, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Закрыть";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // chbIgnoreNotTimeValid
            // 
            this.chbIgnoreNotTimeValid.AutoSize = true;
            this.chbIgnoreNotTimeValid.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreNotTimeValid.Enabled = false;
            this.chbIgnoreNotTimeValid.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreNotTimeValid.Name = "chbIgnoreNotTimeValid";
            this.chbIgnoreNotTimeValid.Size = new System.Drawing.Size(273, 17);
            this.chbIgnoreNotTimeValid.TabIndex = 0;
            this.chbIgnoreNotTimeValid.Text = "IgnoreNotTimeValid";
            this.chbIgnoreNotTimeValid.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreNotTimeValid
            // 
            this.lblIgnoreNotTimeValid.AutoSize = true;
            this.lblIgnoreNotTimeValid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreNotTimeValid.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreNotTimeValid.Name = "lblIgnoreNotTimeValid";
            this.lblIgnoreNotTimeValid.Size = new System.Drawing.Size(273, 39);
            this.lblIgnoreNotTimeValid.TabIndex = 1;
            this.lblIgnoreNotTimeValid.Text = "При проверке сертификата не учитывать сертификаты в цепочке, которые недействител" +
    "ьны, так как срок их действия истек или не наступил.";
            this.lblIgnoreNotTimeValid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.chbIgnoreNotTimeValid);
            this.flowLayoutPanel1.Controls.Add(this.lblIgnoreNotTimeValid);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(280, 72);
            this.flowLayoutPanel1.TabIndex = 2;
            this.flowLayoutPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flpnlButtons
            // 
            this.flpnlButtons.AutoSize = true;
            this.flpnlButtons.Controls.Add(this.btnClose);
            this.flpnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flpnlButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flpnlButtons.Location = new System.Drawing.Point(0, 467);
            this.flpnlButtons.Name = "flpnlButtons";
            this.flpnlButtons.Size = new System.Drawing.Size(576, 29);
            this.flpnlButtons.TabIndex = 3;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel1);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel4);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel5);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel6);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel7);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel8);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel9);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel10);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel11);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel12);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel13);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel14);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(576, 467);
            this.flowLayoutPanel3.TabIndex = 4;
            this.flowLayoutPanel3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Controls.Add(this.chbIgnoreNotTimeNested);
            this.flowLayoutPanel4.Controls.Add(this.lblIgnoreNotTimeNested);
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(3, 81);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(280, 84);
            this.flowLayoutPanel4.TabIndex = 3;
            this.flowLayoutPanel4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreNotTimeNested
            // 
            this.chbIgnoreNotTimeNested.AutoSize = true;
            this.chbIgnoreNotTimeNested.Checked = true;
            this.chbIgnoreNotTimeNested.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIgnoreNotTimeNested.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreNotTimeNested.Enabled = false;
            this.chbIgnoreNotTimeNested.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreNotTimeNested.Name = "chbIgnoreNotTimeNested";
            this.chbIgnoreNotTimeNested.Size = new System.Drawing.Size(272, 17);
            this.chbIgnoreNotTimeNested.TabIndex = 0;
            this.chbIgnoreNotTimeNested.Text = "IgnoreNotTimeNested";
            this.chbIgnoreNotTimeNested.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreNotTimeNested
            // 
            this.lblIgnoreNotTimeNested.AutoSize = true;
            this.lblIgnoreNotTimeNested.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreNotTimeNested.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreNotTimeNested.Name = "lblIgnoreNotTimeNested";
            this.lblIgnoreNotTimeNested.Size = new System.Drawing.Size(272, 52);
            this.lblIgnoreNotTimeNested.TabIndex = 1;
            this.lblIgnoreNotTimeNested.Text = "При проверке сертификата не учитывать, что сертификат центра сертификации (ЦС) и" +
    " выданный сертификат имеют сроки действия, которые не являются вложенными. ";
            this.lblIgnoreNotTimeNested.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel5
            // 
            this.flowLayoutPanel5.Controls.Add(this.chbAllowUnknownCertificateAuthority);
            this.flowLayoutPanel5.Controls.Add(this.lblAllowUnknownCertificateAuthority);
            this.flowLayoutPanel5.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel5.Location = new System.Drawing.Point(3, 171);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new System.Drawing.Size(280, 58);
            this.flowLayoutPanel5.TabIndex = 4;
            this.flowLayoutPanel5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbAllowUnknownCertificateAuthority
            // 
            this.chbAllowUnknownCertificateAuthority.AutoSize = true;
            this.chbAllowUnknownCertificateAuthority.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbAllowUnknownCertificateAuthority.Enabled = false;
            this.chbAllowUnknownCertificateAuthority.Location = new System.Drawing.Point(3, 3);
            this.chbAllowUnknownCertificateAuthority.Name = "chbAllowUnknownCertificateAuthority";
            this.chbAllowUnknownCertificateAuthority.Size = new System.Drawing.Size(252, 17);
            this.chbAllowUnknownCertificateAuthority.TabIndex = 0;
            this.chbAllowUnknownCertificateAuthority.Text = "AllowUnknownCertificateAuthority";
            this.chbAllowUnknownCertificateAuthority.UseVisualStyleBackColor = true;
            // 
            // lblAllowUnknownCertificateAuthority
            // 
            this.lblAllowUnknownCertificateAuthority.AutoSize = true;
            this.lblAllowUnknownCertificateAuthority.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAllowUnknownCertificateAuthority.Location = new System.Drawing.Point(3, 23);
            this.lblAllowUnknownCertificateAuthority.Name = "lblAllowUnknownCertificateAuthority";
            this.lblAllowUnknownCertificateAuthority.Size = new System.Drawing.Size(252, 26);
            this.lblAllowUnknownCertificateAuthority.TabIndex = 1;
            this.lblAllowUnknownCertificateAuthority.Text = "Игнорировать что цепочка не может построена из-за неизвестного СА.";
            this.lblAllowUnknownCertificateAuthority.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel6
            // 
            this.flowLayoutPanel6.Controls.Add(this.chbIgnoreInvalidName);
            this.flowLayoutPanel6.Controls.Add(this.lblIgnoreInvalidName);
            this.flowLayoutPanel6.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel6.Location = new System.Drawing.Point(3, 235);
            this.flowLayoutPanel6.Name = "flowLayoutPanel6";
            this.flowLayoutPanel6.Size = new System.Drawing.Size(280, 59);
            this.flowLayoutPanel6.TabIndex = 5;
            this.flowLayoutPanel6.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreInvalidName
            // 
            this.chbIgnoreInvalidName.AutoSize = true;
            this.chbIgnoreInvalidName.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreInvalidName.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreInvalidName.Name = "chbIgnoreInvalidName";
            this.chbIgnoreInvalidName.Size = new System.Drawing.Size(242, 17);
            this.chbIgnoreInvalidName.TabIndex = 0;
            this.chbIgnoreInvalidName.Text = "IgnoreInvalidName";
            this.chbIgnoreInvalidName.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreInvalidName
            // 
            this.lblIgnoreInvalidName.AutoSize = true;
            this.lblIgnoreInvalidName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreInvalidName.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreInvalidName.Name = "lblIgnoreInvalidName";
            this.lblIgnoreInvalidName.Size = new System.Drawing.Size(242, 26);
            this.lblIgnoreInvalidName.TabIndex = 1;
            this.lblIgnoreInvalidName.Text = "При проверке сертификата не учитывать, что сертификат имеет недопустимое имя.";
            this.lblIgnoreInvalidName.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel7
            // 
            this.flowLayoutPanel7.Controls.Add(this.chbIgnoreEndRevocationUnknown);
            this.flowLayoutPanel7.Controls.Add(this.lblIgnoreEndRevocationUnknown);
            this.flowLayoutPanel7.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel7.Location = new System.Drawing.Point(3, 300);
            this.flowLayoutPanel7.Name = "flowLayoutPanel7";
            this.flowLayoutPanel7.Size = new System.Drawing.Size(280, 72);
            this.flowLayoutPanel7.TabIndex = 6;
            this.flowLayoutPanel7.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreEndRevocationUnknown
            // 
            this.chbIgnoreEndRevocationUnknown.AutoSize = true;
            this.chbIgnoreEndRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreEndRevocationUnknown.Enabled = false;
            this.chbIgnoreEndRevocationUnknown.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreEndRevocationUnknown.Name = "chbIgnoreEndRevocationUnknown";
            this.chbIgnoreEndRevocationUnknown.Size = new System.Drawing.Size(273, 17);
            this.chbIgnoreEndRevocationUnknown.TabIndex = 0;
            this.chbIgnoreEndRevocationUnknown.Text = "IgnoreEndRevocationUnknown";
            this.chbIgnoreEndRevocationUnknown.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreEndRevocationUnknown
            // 
            this.lblIgnoreEndRevocationUnknown.AutoSize = true;
            this.lblIgnoreEndRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreEndRevocationUnknown.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreEndRevocationUnknown.Name = "lblIgnoreEndRevocationUnknown";
            this.lblIgnoreEndRevocationUnknown.Size = new System.Drawing.Size(273, 39);
            this.lblIgnoreEndRevocationUnknown.TabIndex = 1;
            this.lblIgnoreEndRevocationUnknown.Text = "При проверке сертификата не учитывать, что отзыв конечного сертификата (сертификата" +
    " пользователя) неизвестен.";
            this.lblIgnoreEndRevocationUnknown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel8
            // 
            this.flowLayoutPanel8.Controls.Add(this.chbIgnoreCertificateAuthorityRevocationUnknown);
            this.flowLayoutPanel8.Controls.Add(this.lblIgnoreCertificateAuthorityRevocationUnknown);
            this.flowLayoutPanel8.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel8.Location = new System.Drawing.Point(3, 378);
            this.flowLayoutPanel8.Name = "flowLayoutPanel8";
            this.flowLayoutPanel8.Size = new System.Drawing.Size(280, 62);
            this.flowLayoutPanel8.TabIndex = 7;
            this.flowLayoutPanel8.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreCertificateAuthorityRevocationUnknown
            // 
            this.chbIgnoreCertificateAuthorityRevocationUnknown.AutoSize = true;
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Enabled = false;
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Name = "chbIgnoreCertificateAuthorityRevocationUnknown";
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Size = new System.Drawing.Size(273, 17);
            this.chbIgnoreCertificateAuthorityRevocationUnknown.TabIndex = 0;
            this.chbIgnoreCertificateAuthorityRevocationUnknown.Text = "IgnoreCertificateAuthorityRevocationUnknown";
            this.chbIgnoreCertificateAuthorityRevocationUnknown.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreCertificateAuthorityRevocationUnknown
            // 
            this.lblIgnoreCertificateAuthorityRevocationUnknown.AutoSize = true;
            this.lblIgnoreCertificateAuthorityRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreCertificateAuthorityRevocationUnknown.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreCertificateAuthorityRevocationUnknown.Name = "lblIgnoreCertificateAuthorityRevocationUnknown";
            this.lblIgnoreCertificateAuthorityRevocationUnknown.Size = new System.Drawing.Size(273, 26);
            this.lblIgnoreCertificateAuthorityRevocationUnknown.TabIndex = 1;
            this.lblIgnoreCertificateAuthorityRevocationUnknown.Text = "При проверке сертификата не учитывать, что отзыв центра сертификации неизвестен." +
    "";
            this.lblIgnoreCertificateAuthorityRevocationUnknown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel9
            // 
            this.flowLayoutPanel9.Controls.Add(this.chbIgnoreCtlNotTimeValid);
            this.flowLayoutPanel9.Controls.Add(this.lblIgnoreCtlNotTimeValid);
            this.flowLayoutPanel9.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel9.Location = new System.Drawing.Point(289, 3);
            this.flowLayoutPanel9.Name = "flowLayoutPanel9";
            this.flowLayoutPanel9.Size = new System.Drawing.Size(280, 85);
            this.flowLayoutPanel9.TabIndex = 8;
            this.flowLayoutPanel9.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreCtlNotTimeValid
            // 
            this.chbIgnoreCtlNotTimeValid.AutoSize = true;
            this.chbIgnoreCtlNotTimeValid.Checked = true;
            this.chbIgnoreCtlNotTimeValid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIgnoreCtlNotTimeValid.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreCtlNotTimeValid.Enabled = false;
            this.chbIgnoreCtlNotTimeValid.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreCtlNotTimeValid.Name = "chbIgnoreCtlNotTimeValid";
            this.chbIgnoreCtlNotTimeValid.Size = new System.Drawing.Size(269, 17);
            this.chbIgnoreCtlNotTimeValid.TabIndex = 0;
            this.chbIgnoreCtlNotTimeValid.Text = "IgnoreCtlNotTimeValid";
            this.chbIgnoreCtlNotTimeValid.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreCtlNotTimeValid
            // 
            this.lblIgnoreCtlNotTimeValid.AutoSize = true;
            this.lblIgnoreCtlNotTimeValid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreCtlNotTimeValid.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreCtlNotTimeValid.Name = "lblIgnoreCtlNotTimeValid";
            this.lblIgnoreCtlNotTimeValid.Size = new System.Drawing.Size(269, 52);
            this.lblIgnoreCtlNotTimeValid.TabIndex = 1;
            this.lblIgnoreCtlNotTimeValid.Text = "При проверке сертификата не учитывать, что список доверия сертификатов (CTL) неде" +
    "йствителен, например, из-за истечения срока действия списка доверия сертификато" +
    "в.";
            this.lblIgnoreCtlNotTimeValid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel10
            // 
            this.flowLayoutPanel10.Controls.Add(this.chbIgnoreInvalidBasicConstraints);
            this.flowLayoutPanel10.Controls.Add(this.lblIgnoreInvalidBasicConstraints);
            this.flowLayoutPanel10.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel10.Location = new System.Drawing.Point(289, 94);
            this.flowLayoutPanel10.Name = "flowLayoutPanel10";
            this.flowLayoutPanel10.Size = new System.Drawing.Size(280, 83);
            this.flowLayoutPanel10.TabIndex = 9;
            this.flowLayoutPanel10.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreInvalidBasicConstraints
            // 
            this.chbIgnoreInvalidBasicConstraints.AutoSize = true;
            this.chbIgnoreInvalidBasicConstraints.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreInvalidBasicConstraints.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreInvalidBasicConstraints.Name = "chbIgnoreInvalidBasicConstraints";
            this.chbIgnoreInvalidBasicConstraints.Size = new System.Drawing.Size(272, 17);
            this.chbIgnoreInvalidBasicConstraints.TabIndex = 0;
            this.chbIgnoreInvalidBasicConstraints.Text = "IgnoreInvalidBasicConstraints";
            this.chbIgnoreInvalidBasicConstraints.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreInvalidBasicConstraints
            // 
            this.lblIgnoreInvalidBasicConstraints.AutoSize = true;
            this.lblIgnoreInvalidBasicConstraints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreInvalidBasicConstraints.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreInvalidBasicConstraints.Name = "lblIgnoreInvalidBasicConstraints";
            this.lblIgnoreInvalidBasicConstraints.Size = new System.Drawing.Size(272, 52);
            this.lblIgnoreInvalidBasicConstraints.TabIndex = 1;
            this.lblIgnoreInvalidBasicConstraints.Text = "При проверке сертификата не учитывать, что сертификат центра сертификации (ЦС) и" +
    " выданный сертификат имеют сроки действия, которые не являются вложенными. ";
            this.lblIgnoreInvalidBasicConstraints.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel11
            // 
            this.flowLayoutPanel11.Controls.Add(this.chbIgnoreWrongUsage);
            this.flowLayoutPanel11.Controls.Add(this.lblIgnoreWrongUsage);
            this.flowLayoutPanel11.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel11.Location = new System.Drawing.Point(289, 183);
            this.flowLayoutPanel11.Name = "flowLayoutPanel11";
            this.flowLayoutPanel11.Size = new System.Drawing.Size(280, 72);
            this.flowLayoutPanel11.TabIndex = 10;
            this.flowLayoutPanel11.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreWrongUsage
            // 
            this.chbIgnoreWrongUsage.AutoSize = true;
            this.chbIgnoreWrongUsage.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreWrongUsage.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreWrongUsage.Name = "chbIgnoreWrongUsage";
            this.chbIgnoreWrongUsage.Size = new System.Drawing.Size(242, 17);
            this.chbIgnoreWrongUsage.TabIndex = 0;
            this.chbIgnoreWrongUsage.Text = "IgnoreWrongUsage";
            this.chbIgnoreWrongUsage.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreWrongUsage
            // 
            this.lblIgnoreWrongUsage.AutoSize = true;
            this.lblIgnoreWrongUsage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreWrongUsage.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreWrongUsage.Name = "lblIgnoreWrongUsage";
            this.lblIgnoreWrongUsage.Size = new System.Drawing.Size(242, 39);
            this.lblIgnoreWrongUsage.TabIndex = 1;
            this.lblIgnoreWrongUsage.Text = "При проверке сертификата не учитывать, что сертификат не был выдан для текущего " +
    "использования.";
            this.lblIgnoreWrongUsage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel12
            // 
            this.flowLayoutPanel12.Controls.Add(this.chbIgnoreInvalidPolicy);
            this.flowLayoutPanel12.Controls.Add(this.lblIgnoreInvalidPolicy);
            this.flowLayoutPanel12.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel12.Location = new System.Drawing.Point(289, 261);
            this.flowLayoutPanel12.Name = "flowLayoutPanel12";
            this.flowLayoutPanel12.Size = new System.Drawing.Size(280, 62);
            this.flowLayoutPanel12.TabIndex = 11;
            this.flowLayoutPanel12.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreInvalidPolicy
            // 
            this.chbIgnoreInvalidPolicy.AutoSize = true;
            this.chbIgnoreInvalidPolicy.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreInvalidPolicy.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreInvalidPolicy.Name = "chbIgnoreInvalidPolicy";
            this.chbIgnoreInvalidPolicy.Size = new System.Drawing.Size(242, 17);
            this.chbIgnoreInvalidPolicy.TabIndex = 0;
            this.chbIgnoreInvalidPolicy.Text = "IgnoreInvalidPolicy";
            this.chbIgnoreInvalidPolicy.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreInvalidPolicy
            // 
            this.lblIgnoreInvalidPolicy.AutoSize = true;
            this.lblIgnoreInvalidPolicy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreInvalidPolicy.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreInvalidPolicy.Name = "lblIgnoreInvalidPolicy";
            this.lblIgnoreInvalidPolicy.Size = new System.Drawing.Size(242, 26);
            this.lblIgnoreInvalidPolicy.TabIndex = 1;
            this.lblIgnoreInvalidPolicy.Text = "При проверке сертификата не учитывать, что сертификат имеет недопустимую политику" +
    ".";
            this.lblIgnoreInvalidPolicy.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel13
            // 
            this.flowLayoutPanel13.Controls.Add(this.chbIgnoreCtlSignerRevocationUnknown);
            this.flowLayoutPanel13.Controls.Add(this.lblIgnoreCtlSignerRevocationUnknown);
            this.flowLayoutPanel13.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel13.Location = new System.Drawing.Point(289, 329);
            this.flowLayoutPanel13.Name = "flowLayoutPanel13";
            this.flowLayoutPanel13.Size = new System.Drawing.Size(280, 67);
            this.flowLayoutPanel13.TabIndex = 12;
            this.flowLayoutPanel13.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreCtlSignerRevocationUnknown
            // 
            this.chbIgnoreCtlSignerRevocationUnknown.AutoSize = true;
            this.chbIgnoreCtlSignerRevocationUnknown.Checked = true;
            this.chbIgnoreCtlSignerRevocationUnknown.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIgnoreCtlSignerRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreCtlSignerRevocationUnknown.Enabled = false;
            this.chbIgnoreCtlSignerRevocationUnknown.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreCtlSignerRevocationUnknown.Name = "chbIgnoreCtlSignerRevocationUnknown";
            this.chbIgnoreCtlSignerRevocationUnknown.Size = new System.Drawing.Size(273, 17);
            this.chbIgnoreCtlSignerRevocationUnknown.TabIndex = 0;
            this.chbIgnoreCtlSignerRevocationUnknown.Text = "IgnoreCtlSignerRevocationUnknown";
            this.chbIgnoreCtlSignerRevocationUnknown.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreCtlSignerRevocationUnknown
            // 
            this.lblIgnoreCtlSignerRevocationUnknown.AutoSize = true;
            this.lblIgnoreCtlSignerRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreCtlSignerRevocationUnknown.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreCtlSignerRevocationUnknown.Name = "lblIgnoreCtlSignerRevocationUnknown";
            this.lblIgnoreCtlSignerRevocationUnknown.Size = new System.Drawing.Size(273, 39);
            this.lblIgnoreCtlSignerRevocationUnknown.TabIndex = 1;
            this.lblIgnoreCtlSignerRevocationUnknown.Text = "При проверке сертификата не учитывать, что отзыв подписавшего список доверия серт" +
    "ификатов (CTL) неизвестен.";
            this.lblIgnoreCtlSignerRevocationUnknown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // flowLayoutPanel14
            // 
            this.flowLayoutPanel14.Controls.Add(this.chbIgnoreRootRevocationUnknown);
            this.flowLayoutPanel14.Controls.Add(this.lblIgnoreRootRevocationUnknown);
            this.flowLayoutPanel14.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel14.Location = new System.Drawing.Point(289, 402);
            this.flowLayoutPanel14.Name = "flowLayoutPanel14";
            this.flowLayoutPanel14.Size = new System.Drawing.Size(280, 57);
            this.flowLayoutPanel14.TabIndex = 13;
            this.flowLayoutPanel14.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // chbIgnoreRootRevocationUnknown
            // 
            this.chbIgnoreRootRevocationUnknown.AutoSize = true;
            this.chbIgnoreRootRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Top;
            this.chbIgnoreRootRevocationUnknown.Enabled = false;
            this.chbIgnoreRootRevocationUnknown.Location = new System.Drawing.Point(3, 3);
            this.chbIgnoreRootRevocationUnknown.Name = "chbIgnoreRootRevocationUnknown";
            this.chbIgnoreRootRevocationUnknown.Size = new System.Drawing.Size(242, 17);
            this.chbIgnoreRootRevocationUnknown.TabIndex = 0;
            this.chbIgnoreRootRevocationUnknown.Text = "IgnoreRootRevocationUnknown";
            this.chbIgnoreRootRevocationUnknown.UseVisualStyleBackColor = true;
            // 
            // lblIgnoreRootRevocationUnknown
            // 
            this.lblIgnoreRootRevocationUnknown.AutoSize = true;
            this.lblIgnoreRootRevocationUnknown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblIgnoreRootRevocationUnknown.Location = new System.Drawing.Point(3, 23);
            this.lblIgnoreRootRevocationUnknown.Name = "lblIgnoreRootRevocationUnknown";
            this.lblIgnoreRootRevocationUnknown.Size = new System.Drawing.Size(242, 26);
            this.lblIgnoreRootRevocationUnknown.TabIndex = 1;
            this.lblIgnoreRootRevocationUnknown.Text = "При проверке сертификата не учитывать, что корневой отзыв неизвестен.";
            this.lblIgnoreRootRevocationUnknown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            // 
            // VerificationFlagWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(576, 496);
            this.Controls.Add(this.flowLayoutPanel3);
            this.Controls.Add(this.flpnlButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VerificationFlagWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Условия проверки сертификатов";
            this.Activated += new System.EventHandler(this.VerificationFlagWindow_Activated);
            this.Deactivate += new System.EventHandler(this.VerificationFlagWindow_Deactivate);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VerificationFlagWindow_MouseDown);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flpnlButtons.ResumeLayout(false);
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.flowLayoutPanel5.ResumeLayout(false);
            this.flowLayoutPanel5.PerformLayout();
            this.flowLayoutPanel6.ResumeLayout(false);
            this.flowLayoutPanel6.PerformLayout();
            this.flowLayoutPanel7.ResumeLayout(false);
            this.flowLayoutPanel7.PerformLayout();
            this.flowLayoutPanel8.ResumeLayout(false);
            this.flowLayoutPanel8.PerformLayout();
            this.flowLayoutPanel9.ResumeLayout(false);
            this.flowLayoutPanel9.PerformLayout();
            this.flowLayoutPanel10.ResumeLayout(false);
            this.flowLayoutPanel10.PerformLayout();
            this.flowLayoutPanel11.ResumeLayout(false);
            this.flowLayoutPanel11.PerformLayout();
            this.flowLayoutPanel12.ResumeLayout(false);
            this.flowLayoutPanel12.PerformLayout();
            this.flowLayoutPanel13.ResumeLayout(false);
            this.flowLayoutPanel13.PerformLayout();
            this.flowLayoutPanel14.ResumeLayout(false);
            this.flowLayoutPanel14.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.CheckBox chbIgnoreNotTimeValid;
        private System.Windows.Forms.Label lblIgnoreNotTimeValid;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flpnlButtons;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.CheckBox chbIgnoreNotTimeNested;
        private System.Windows.Forms.Label lblIgnoreNotTimeNested;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
        private System.Windows.Forms.CheckBox chbAllowUnknownCertificateAuthority;
        private System.Windows.Forms.Label lblAllowUnknownCertificateAuthority;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel6;
        private System.Windows.Forms.CheckBox chbIgnoreInvalidName;
        private System.Windows.Forms.Label lblIgnoreInvalidName;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel7;
        private System.Windows.Forms.CheckBox chbIgnoreEndRevocationUnknown;
        private System.Windows.Forms.Label lblIgnoreEndRevocationUnknown;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel8;
        private System.Windows.Forms.CheckBox chbIgnoreCertificateAuthorityRevocationUnknown;
        private System.Windows.Forms.Label lblIgnoreCertificateAuthorityRevocationUnknown;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel9;
        private System.Windows.Forms.CheckBox chbIgnoreCtlNotTimeValid;
        private System.Windows.Forms.Label lblIgnoreCtlNotTimeValid;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel10;
        private System.Windows.Forms.CheckBox chbIgnoreInvalidBasicConstraints;
        private System.Windows.Forms.Label lblIgnoreInvalidBasicConstraints;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel11;
        private System.Windows.Forms.CheckBox chbIgnoreWrongUsage;
        private System.Windows.Forms.Label lblIgnoreWrongUsage;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel12;
        private System.Windows.Forms.CheckBox chbIgnoreInvalidPolicy;
        private System.Windows.Forms.Label lblIgnoreInvalidPolicy;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel13;
        private System.Windows.Forms.CheckBox chbIgnoreCtlSignerRevocationUnknown;
        private System.Windows.Forms.Label lblIgnoreCtlSignerRevocationUnknown;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel14;
        private System.Windows.Forms.CheckBox chbIgnoreRootRevocationUnknown;
        private System.Windows.Forms.Label lblIgnoreRootRevocationUnknown;
    }
}
