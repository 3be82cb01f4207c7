/*
 * First page of the signature-verification wizard: it collects the signed file path, the signature
 * file path and the result options. LoadPage fills the controls from PageParams, where paths are
 * Base64 of UTF-8 text, flags are boolean strings and the options are bits of an integer. SavePage
 * writes them back in the same encodings, and CheckPageIsValid collects errors in
 * ValidationMessage. Checking chbSearchFile disables the signature path box, and that box's
 * EnabledChanged handler keeps its hidden text in Tag until it is enabled again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CryptoFile.Wizards.Wizard;

namespace CryptoFile.Wizards.Pages.Verify
{
    public partial class VerifyPageFirst : WizardPage
    {
        /// <summary>
        /// Bit positions inside the resultFormat integer; ResultHtmlFormat has no checkbox and is
        /// only ever set, in SavePage.
        /// </summary>
        private const int ResultFullSignInfo = 0;
        private const int ResultFullCertificate = 1;
        private const int ResultHtmlFormat = 2;
        private const int ResultGetCrlInfo = 3;

        private const string TitleText = "Проверка ЭП файла";
        private const string SubTitleText = "Укажите файл и необходимые параметры для проверки ЭП";

        public VerifyPageFirst(Dictionary<CrPluginAPI.CrPlugin.SelreRaOperationEnum, Dictionary<string, string>> parameters,
            Dictionary<string, string> pageParams)
            : base(parameters, pageParams)
        {
            InitializeComponent();
        }

        public override string Title { get { return TitleText; } }
        public override string SubTitle { get { return SubTitleText; } }
        #region Public
        /// <summary>
        /// Устанавливает текст метки подписанного файла
        /// </summary>
        public void SetLabelDataFileName(string text)
        {
            lblDataFileName.Text = text;
        }
        #endregion

        #region Protected

        public override void LoadPage()
        {
            // The keys "content", "signature", "saveProtocol" and "resultFormat" must exist; a
            // missing key throws KeyNotFoundException and bad Base64 throws FormatException.
            tboxDataFileName.Text           = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["content"]));
            tboxSignFileName.Text           = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["signature"]));
            // If the box was unchecked, this raises CheckedChanged, which disables the signature
            // box; its EnabledChanged handler then moves the path just loaded into Tag and clears
            // the text.
            chbSearchFile.Checked           = true;
            chbSaveProtocol.Checked         = Convert.ToBoolean(PageParams["saveProtocol"]);

            var resultFormat                = Convert.ToInt32(PageParams["resultFormat"]);
            chbResultFullSignInfo.Checked   = SignUtils.GetBit(resultFormat, ResultFullSignInfo);
            chbResultFullCertificate.Checked= SignUtils.GetBit(resultFormat, ResultFullCertificate);
            chbResultGetCrlInfo.Checked     = SignUtils.GetBit(resultFormat, ResultGetCrlInfo);
        }

        public override void SavePage()
        {
            PageParams["content"]       = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tboxDataFileName.Text));
            PageParams["signature"]     = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tboxSignFileName.Text));
            // The test runs on the Base64 form, which is empty only for an empty path, so "" gives
            // BASE64 while a path of three spaces encodes to "ICAg" and gives FILE.
            PageParams["contentType"]   = string.IsNullOrWhiteSpace(PageParams["content"]) ? ((int)CrPluginAPI.CrPlugin.SignContentType.CONTENT_TYPE_BASE64).ToString() : 
                                ((int)CrPluginAPI.CrPlugin.SignContentType.CONTENT_TYPE_FILE).ToString();
            PageParams["saveOnDisk"]    = true.ToString();
            PageParams["searchFile"]    = chbSearchFile.Checked.ToString();
            PageParams["saveProtocol"]  = chbSaveProtocol.Checked.ToString();

            // Starts from 0 so no earlier bits survive, forces the HTML bit on, and then mirrors
            // each checkbox into its bit.
            var resultFormat            = SignUtils.SetBit(0, ResultHtmlFormat, true);
            resultFormat                = SignUtils.SetBit(resultFormat, ResultFullSignInfo, chbResultFullSignInfo.Checked);
            resultFormat                = SignUtils.SetBit(resultFormat, ResultFullCertificate, chbResultFullCertificate.Checked);
            resultFormat                = SignUtils.SetBit(resultFormat, ResultGetCrlInfo, chbResultGetCrlInfo.Checked);
            PageParams["resultFormat"]  = resultFormat.ToString();
        }

        public override bool CheckPageIsValid()
        {
            // Cleared first so messages from an earlier call cannot keep the page invalid; the
            // page is valid only if neither step below appends anything.
            ValidationMessage.Clear();
            SignUtils.CheckValidFilesNames(tboxDataFileName.Text, "подписанный", tboxSignFileName.Text, Parameters, ValidationMessage);

            // With search on, the signature box is disabled and empty, so only the signed file is
            // required; with search off, the signature file is required instead.
            if (chbSearchFile.Checked)
            {
                if (string.IsNullOrWhiteSpace(tboxDataFileName.Text))
                    ValidationMessage.AppendLine("Необходимо указать подписанный файл.");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(tboxSignFileName.Text))
                    ValidationMessage.AppendLine($"Необходимо указать файл ЭП \nили поставить галочку \"{chbSearchFile.Text}\".");
            }

            return ValidationMessage.Length == 0;
        }

        #endregion

        private void btnDataFileName_Click(object sender, EventArgs e)
        {
            // Both buttons share one dialog, so FileName still holds the previous pick; Cancel
            // leaves the text unchanged.
            if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;
            tboxDataFileName.Text = openFileDialog.FileName;
        }

        private void btnSignFileName_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;
            tboxSignFileName.Text = openFileDialog.FileName;
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The signature box and its button are enabled only while search is off.
            tboxSignFileName.Enabled        = !chbSearchFile.Checked; // инвертируем
            btnSignFileName.Enabled = tboxSignFileName.Enabled;
        }

        private void tboxSignFileName_EnabledChanged(object sender, EventArgs e)
        {
            if (tboxSignFileName.Enabled)
            {
                // Tag is null before the first disable, and setting a TextBox's Text to null
                // leaves it empty.
                tboxSignFileName.Text = tboxSignFileName.Tag as string;
                tboxSignFileName.Tag = string.Empty;
            }
            else
            {
                tboxSignFileName.Tag = tboxSignFileName.Text;
                tboxSignFileName.Text = string.Empty;
            }
        }
    }
}
