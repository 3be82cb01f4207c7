using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CryptoFile.Wizards.Wizard;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.Decrypt
{
    /// <summary>
    /// This page has a single file row. EncryptPageFirst reuses the row and changes DataKind and
    /// the label.
    /// </summary>
    public class DecryptPageFirst : WizardPage
    {
        private const string TitleText = "Расшифрование файла";
        private const string SubTitleText = "Укажите зашифрованный файл";

        protected readonly Label lblDataFileName = new Label { Text = "Зашифрованный файл", AutoSize = true, Anchor = AnchorStyles.Left };
        protected readonly TextBox tboxDataFileName = new TextBox { Dock = DockStyle.Fill };
        protected readonly Button btnDataFileName = new Button { Text = "Выбрать", AutoSize = true };
        protected readonly TableLayoutPanel tableLayoutPanel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, Padding = new Padding(10) };
        private readonly OpenFileDialog openFileDialog = new OpenFileDialog();
        /// <summary>
        /// This word is inserted into the validation messages, and subclasses replace it.
        /// </summary>
        protected string DataKind = "зашифрованный";

        public DecryptPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
            : base(parameters, pageParams)
        {
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel.Controls.Add(lblDataFileName, 0, 0);
            tableLayoutPanel.Controls.Add(tboxDataFileName, 1, 0);
            tableLayoutPanel.Controls.Add(btnDataFileName, 2, 0);
            btnDataFileName.Click += btnDataFileName_Click;
            Controls.Add(tableLayoutPanel);
        }

        public override string Title => TitleText;
        public override string SubTitle => SubTitleText;

        public override void LoadPage()
        {
            // content holds the path as Base64 of UTF-8 and must exist in PageParams.
            tboxDataFileName.Text = Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["content"]));
        }

        public override void SavePage()
        {
            // The path is written back in the same Base64 form that ExecuteFile produces.
            PageParams["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(tboxDataFileName.Text));
        }

        public override bool CheckPageIsValid()
        {
            ValidationMessage.Clear();
            // CheckValidFilesNames skips blank names, so the check below is what rejects an empty
            // field.
            SignUtils.CheckValidFilesNames(tboxDataFileName.Text, DataKind, null, Parameters, ValidationMessage);
            if (string.IsNullOrWhiteSpace(tboxDataFileName.Text))
                ValidationMessage.AppendLine($"Необходимо указать {DataKind} файл.");
            // The page is valid only when no message was added.
            return ValidationMessage.Length == 0;
        }

        private void btnDataFileName_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
                return;
            tboxDataFileName.Text = openFileDialog.FileName;
        }
    }
}
