namespace CryptoFile.Wizards.Pages.VerifyXml
{
	public partial class VerifyXmlPageFirst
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
			if (disposing && (components != null)) {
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
			gbParams = new System.Windows.Forms.GroupBox();
			tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			gbResultParams = new System.Windows.Forms.GroupBox();
			flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			chbSaveProtocol = new System.Windows.Forms.CheckBox();
			chbResultFullSignInfo = new System.Windows.Forms.CheckBox();
			chbResultFullCertificate = new System.Windows.Forms.CheckBox();
			chbResultGetCrlInfo = new System.Windows.Forms.CheckBox();
			btnDataFileName = new System.Windows.Forms.Button();
			tboxDataFileName = new System.Windows.Forms.TextBox();
			lblDataFileName = new System.Windows.Forms.Label();
			openFileDialog = new System.Windows.Forms.OpenFileDialog();
			gbParams.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			gbResultParams.SuspendLayout();
			flowLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// gbParams
			// 
			gbParams.AutoSize = true;
			gbParams.Controls.Add(tableLayoutPanel1);
			gbParams.Dock = System.Windows.Forms.DockStyle.Fill;
			gbParams.Location = new System.Drawing.Point(5, 5);
			gbParams.Name = "gbParams";
			gbParams.Padding = new System.Windows.Forms.Padding(5);
			gbParams.Size = new System.Drawing.Size(680, 404);
			gbParams.TabIndex = 2;
			gbParams.TabStop = false;
			// 
			// tableLayoutPanel1
			// 
			tableLayoutPanel1.AutoSize = true;
			tableLayoutPanel1.ColumnCount = 3;
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			tableLayoutPanel1.Controls.Add(gbResultParams, 0, 3);
			tableLayoutPanel1.Controls.Add(btnDataFileName, 2, 0);
			tableLayoutPanel1.Controls.Add(tboxDataFileName, 1, 0);
			tableLayoutPanel1.Controls.Add(lblDataFileName, 0, 0);
			tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			tableLayoutPanel1.Location = new System.Drawing.Point(5, 18);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
			tableLayoutPanel1.RowCount = 4;
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tableLayoutPanel1.Size = new System.Drawing.Size(670, 168);
			tableLayoutPanel1.TabIndex = 4;
			// 
			// gbResultParams
			// 
			gbResultParams.AutoSize = true;
			tableLayoutPanel1.SetColumnSpan(gbResultParams, 3);
			gbResultParams.Controls.Add(flowLayoutPanel1);
			gbResultParams.Dock = System.Windows.Forms.DockStyle.Fill;
			gbResultParams.Location = new System.Drawing.Point(3, 50);
			gbResultParams.Name = "gbResultParams";
			gbResultParams.Padding = new System.Windows.Forms.Padding(3, 5, 3, 5);
			gbResultParams.Size = new System.Drawing.Size(664, 115);
			gbResultParams.TabIndex = 10;
			gbResultParams.TabStop = false;
			gbResultParams.Text = "Параметры результата";
			// 
			// flowLayoutPanel1
			// 
			flowLayoutPanel1.AutoSize = true;
			flowLayoutPanel1.Controls.Add(chbSaveProtocol);
			flowLayoutPanel1.Controls.Add(chbResultFullSignInfo);
			flowLayoutPanel1.Controls.Add(chbResultFullCertificate);
			flowLayoutPanel1.Controls.Add(chbResultGetCrlInfo);
			flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			flowLayoutPanel1.Location = new System.Drawing.Point(3, 18);
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			flowLayoutPanel1.Size = new System.Drawing.Size(658, 92);
			flowLayoutPanel1.TabIndex = 8;
			// 
			// chbSaveProtocol
			// 
			chbSaveProtocol.AutoSize = true;
			chbSaveProtocol.Location = new System.Drawing.Point(3, 3);
			chbSaveProtocol.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
			chbSaveProtocol.Name = "chbSaveProtocol";
			chbSaveProtocol.Size = new System.Drawing.Size(180, 17);
			chbSaveProtocol.TabIndex = 2;
			chbSaveProtocol.Text = "Сохранить протокол проверки";
			chbSaveProtocol.UseVisualStyleBackColor = true;
			// 
			// chbResultFullSignInfo
			// 
			chbResultFullSignInfo.AutoSize = true;
			chbResultFullSignInfo.Location = new System.Drawing.Point(3, 26);
			chbResultFullSignInfo.Name = "chbResultFullSignInfo";
			chbResultFullSignInfo.Size = new System.Drawing.Size(208, 17);
			chbResultFullSignInfo.TabIndex = 3;
			chbResultFullSignInfo.Text = "Полный формат информации об ЭП";
			chbResultFullSignInfo.UseVisualStyleBackColor = true;
			// 
			// chbResultFullCertificate
			// 
			chbResultFullCertificate.AutoSize = true;
			chbResultFullCertificate.Location = new System.Drawing.Point(3, 49);
			chbResultFullCertificate.Name = "chbResultFullCertificate";
			chbResultFullCertificate.Size = new System.Drawing.Size(244, 17);
			chbResultFullCertificate.TabIndex = 4;
			chbResultFullCertificate.Text = "Полный формат информации сертификате";
			chbResultFullCertificate.UseVisualStyleBackColor = true;
			// 
			// chbResultGetCrlInfo
			// 
			chbResultGetCrlInfo.AutoSize = true;
			chbResultGetCrlInfo.Location = new System.Drawing.Point(3, 72);
			chbResultGetCrlInfo.Name = "chbResultGetCrlInfo";
			chbResultGetCrlInfo.Size = new System.Drawing.Size(178, 17);
			chbResultGetCrlInfo.TabIndex = 5;
			chbResultGetCrlInfo.Text = "Добавить информацию о CRL";
			chbResultGetCrlInfo.UseVisualStyleBackColor = true;
			// 
			// btnDataFileName
			// 
			btnDataFileName.Dock = System.Windows.Forms.DockStyle.Top;
			btnDataFileName.Location = new System.Drawing.Point(573, 13);
			btnDataFileName.Name = "btnDataFileName";
			btnDataFileName.Size = new System.Drawing.Size(94, 23);
			btnDataFileName.TabIndex = 6;
			btnDataFileName.Text = "Выбрать";
			btnDataFileName.UseVisualStyleBackColor = true;
			btnDataFileName.Click += btnDataFileName_Click;
			// 
			// tboxDataFileName
			// 
			tboxDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
			tboxDataFileName.Location = new System.Drawing.Point(143, 13);
			tboxDataFileName.Name = "tboxDataFileName";
			tboxDataFileName.Size = new System.Drawing.Size(424, 20);
			tboxDataFileName.TabIndex = 5;
			// 
			// lblDataFileName
			// 
			lblDataFileName.AutoSize = true;
			lblDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
			lblDataFileName.Location = new System.Drawing.Point(3, 10);
			lblDataFileName.Name = "lblDataFileName";
			lblDataFileName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			lblDataFileName.Size = new System.Drawing.Size(134, 29);
			lblDataFileName.TabIndex = 3;
			lblDataFileName.Text = "Подписанный XML-файл";
			// 
			// openFileDialog
			// 
			openFileDialog.FileName = "openFileDialog";
			// 
			// VerifyXmlPageFirst
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(gbParams);
			Name = "VerifyXmlPageFirst";
			Padding = new System.Windows.Forms.Padding(5);
			Size = new System.Drawing.Size(690, 414);
			gbParams.ResumeLayout(false);
			gbParams.PerformLayout();
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			gbResultParams.ResumeLayout(false);
			gbResultParams.PerformLayout();
			flowLayoutPanel1.ResumeLayout(false);
			flowLayoutPanel1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();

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
	}
}
