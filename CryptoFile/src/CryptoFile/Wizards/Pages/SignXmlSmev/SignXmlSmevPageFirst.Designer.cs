namespace CryptoFile.Wizards.Pages.SignXmlSmev
{
	public partial class SignXmlSmevPageFirst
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
			gbLineTop = new System.Windows.Forms.GroupBox();
			tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			chbDisabledAddCertInfo = new System.Windows.Forms.CheckBox();
			tboxPrefix = new System.Windows.Forms.TextBox();
			tboxIdSignature = new System.Windows.Forms.TextBox();
			lblPrefix = new System.Windows.Forms.Label();
			lblIdSignature = new System.Windows.Forms.Label();
			tboxTargetNode = new System.Windows.Forms.TextBox();
			label1 = new System.Windows.Forms.Label();
			tboxSignedItems = new System.Windows.Forms.TextBox();
			btnDataFileName = new System.Windows.Forms.Button();
			tboxDataFileName = new System.Windows.Forms.TextBox();
			lblSignedItems = new System.Windows.Forms.Label();
			lblDataFileName = new System.Windows.Forms.Label();
			openFileDialog = new System.Windows.Forms.OpenFileDialog();
			gbParams.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// gbParams
			// 
			gbParams.Controls.Add(gbLineTop);
			gbParams.Controls.Add(tableLayoutPanel1);
			gbParams.Dock = System.Windows.Forms.DockStyle.Fill;
			gbParams.Location = new System.Drawing.Point(0, 0);
			gbParams.Name = "gbParams";
			gbParams.Padding = new System.Windows.Forms.Padding(5);
			gbParams.Size = new System.Drawing.Size(690, 405);
			gbParams.TabIndex = 3;
			gbParams.TabStop = false;
			// 
			// gbLineTop
			// 
			gbLineTop.Dock = System.Windows.Forms.DockStyle.Top;
			gbLineTop.Location = new System.Drawing.Point(5, 233);
			gbLineTop.Name = "gbLineTop";
			gbLineTop.Size = new System.Drawing.Size(680, 3);
			gbLineTop.TabIndex = 9;
			gbLineTop.TabStop = false;
			// 
			// tableLayoutPanel1
			// 
			tableLayoutPanel1.AutoSize = true;
			tableLayoutPanel1.ColumnCount = 3;
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 160F));
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			tableLayoutPanel1.Controls.Add(chbDisabledAddCertInfo, 1, 5);
			tableLayoutPanel1.Controls.Add(tboxPrefix, 1, 4);
			tableLayoutPanel1.Controls.Add(tboxIdSignature, 1, 3);
			tableLayoutPanel1.Controls.Add(lblPrefix, 0, 4);
			tableLayoutPanel1.Controls.Add(lblIdSignature, 0, 3);
			tableLayoutPanel1.Controls.Add(tboxTargetNode, 1, 2);
			tableLayoutPanel1.Controls.Add(label1, 0, 2);
			tableLayoutPanel1.Controls.Add(tboxSignedItems, 1, 1);
			tableLayoutPanel1.Controls.Add(btnDataFileName, 2, 0);
			tableLayoutPanel1.Controls.Add(tboxDataFileName, 1, 0);
			tableLayoutPanel1.Controls.Add(lblSignedItems, 0, 1);
			tableLayoutPanel1.Controls.Add(lblDataFileName, 0, 0);
			tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			tableLayoutPanel1.Location = new System.Drawing.Point(5, 18);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
			tableLayoutPanel1.RowCount = 6;
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			tableLayoutPanel1.Size = new System.Drawing.Size(680, 215);
			tableLayoutPanel1.TabIndex = 4;
			// 
			// chbDisabledAddCertInfo
			// 
			chbDisabledAddCertInfo.AutoSize = true;
			tableLayoutPanel1.SetColumnSpan(chbDisabledAddCertInfo, 2);
			chbDisabledAddCertInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			chbDisabledAddCertInfo.Location = new System.Drawing.Point(163, 188);
			chbDisabledAddCertInfo.MinimumSize = new System.Drawing.Size(0, 25);
			chbDisabledAddCertInfo.Name = "chbDisabledAddCertInfo";
			chbDisabledAddCertInfo.Size = new System.Drawing.Size(514, 25);
			chbDisabledAddCertInfo.TabIndex = 16;
			chbDisabledAddCertInfo.Text = "Не добавлять информацию о сертификате";
			chbDisabledAddCertInfo.UseVisualStyleBackColor = true;
			// 
			// tboxPrefix
			// 
			tboxPrefix.Dock = System.Windows.Forms.DockStyle.Top;
			tboxPrefix.Location = new System.Drawing.Point(163, 153);
			tboxPrefix.Name = "tboxPrefix";
			tboxPrefix.Size = new System.Drawing.Size(414, 20);
			tboxPrefix.TabIndex = 13;
			// 
			// tboxIdSignature
			// 
			tboxIdSignature.Dock = System.Windows.Forms.DockStyle.Top;
			tboxIdSignature.Location = new System.Drawing.Point(163, 118);
			tboxIdSignature.Name = "tboxIdSignature";
			tboxIdSignature.Size = new System.Drawing.Size(414, 20);
			tboxIdSignature.TabIndex = 12;
			// 
			// lblPrefix
			// 
			lblPrefix.AutoSize = true;
			lblPrefix.Dock = System.Windows.Forms.DockStyle.Fill;
			lblPrefix.Location = new System.Drawing.Point(3, 150);
			lblPrefix.Name = "lblPrefix";
			lblPrefix.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			lblPrefix.Size = new System.Drawing.Size(154, 35);
			lblPrefix.TabIndex = 11;
			lblPrefix.Text = "Префикс блока подписи";
			// 
			// lblIdSignature
			// 
			lblIdSignature.AutoSize = true;
			lblIdSignature.Dock = System.Windows.Forms.DockStyle.Fill;
			lblIdSignature.Location = new System.Drawing.Point(3, 115);
			lblIdSignature.Name = "lblIdSignature";
			lblIdSignature.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			lblIdSignature.Size = new System.Drawing.Size(154, 35);
			lblIdSignature.TabIndex = 10;
			lblIdSignature.Text = "Идентификатор блока подписи";
			// 
			// tboxTargetNode
			// 
			tboxTargetNode.Dock = System.Windows.Forms.DockStyle.Top;
			tboxTargetNode.Location = new System.Drawing.Point(163, 83);
			tboxTargetNode.Name = "tboxTargetNode";
			tboxTargetNode.Size = new System.Drawing.Size(414, 20);
			tboxTargetNode.TabIndex = 9;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Dock = System.Windows.Forms.DockStyle.Fill;
			label1.Location = new System.Drawing.Point(3, 80);
			label1.Name = "label1";
			label1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			label1.Size = new System.Drawing.Size(154, 35);
			label1.TabIndex = 8;
			label1.Text = "Ссылка на элемент для размещения блока подписи";
			// 
			// tboxSignedItems
			// 
			tboxSignedItems.Dock = System.Windows.Forms.DockStyle.Top;
			tboxSignedItems.Location = new System.Drawing.Point(163, 48);
			tboxSignedItems.Name = "tboxSignedItems";
			tboxSignedItems.Size = new System.Drawing.Size(414, 20);
			tboxSignedItems.TabIndex = 7;
			// 
			// btnDataFileName
			// 
			btnDataFileName.Dock = System.Windows.Forms.DockStyle.Top;
			btnDataFileName.Location = new System.Drawing.Point(583, 13);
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
			tboxDataFileName.Location = new System.Drawing.Point(163, 13);
			tboxDataFileName.Name = "tboxDataFileName";
			tboxDataFileName.Size = new System.Drawing.Size(414, 20);
			tboxDataFileName.TabIndex = 5;
			// 
			// lblSignedItems
			// 
			lblSignedItems.AutoSize = true;
			lblSignedItems.Dock = System.Windows.Forms.DockStyle.Fill;
			lblSignedItems.Location = new System.Drawing.Point(3, 45);
			lblSignedItems.Name = "lblSignedItems";
			lblSignedItems.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			lblSignedItems.Size = new System.Drawing.Size(154, 35);
			lblSignedItems.TabIndex = 4;
			lblSignedItems.Text = "Подписываемые элементы \r\n(разделенные ';')";
			// 
			// lblDataFileName
			// 
			lblDataFileName.AutoSize = true;
			lblDataFileName.Dock = System.Windows.Forms.DockStyle.Fill;
			lblDataFileName.Location = new System.Drawing.Point(3, 10);
			lblDataFileName.Name = "lblDataFileName";
			lblDataFileName.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			lblDataFileName.Size = new System.Drawing.Size(154, 35);
			lblDataFileName.TabIndex = 3;
			lblDataFileName.Text = "Подписываемый XML-файл";
			// 
			// openFileDialog
			// 
			openFileDialog.FileName = "openFileDialog";
			// 
			// SignXmlSmevPageFirst
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(gbParams);
			Name = "SignXmlSmevPageFirst";
			Size = new System.Drawing.Size(690, 405);
			gbParams.ResumeLayout(false);
			gbParams.PerformLayout();
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox gbParams;
		private System.Windows.Forms.GroupBox gbLineTop;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox tboxSignedItems;
		private System.Windows.Forms.Button btnDataFileName;
		private System.Windows.Forms.TextBox tboxDataFileName;
		private System.Windows.Forms.Label lblSignedItems;
		private System.Windows.Forms.Label lblDataFileName;
		private System.Windows.Forms.TextBox tboxTargetNode;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.TextBox tboxPrefix;
		private System.Windows.Forms.TextBox tboxIdSignature;
		private System.Windows.Forms.Label lblPrefix;
		private System.Windows.Forms.Label lblIdSignature;
		private System.Windows.Forms.CheckBox chbDisabledAddCertInfo;
	}
}
