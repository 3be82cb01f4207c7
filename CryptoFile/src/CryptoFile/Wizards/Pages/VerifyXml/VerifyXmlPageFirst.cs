/*
 * Handles the first page of the XMLDSig verification wizard, where the user picks a signed XML
 * file and chooses result options. LoadPage and SavePage move values between the controls and the
 * shared PageParams dictionary. The three result checkboxes are packed into the integer stored as
 * "resultFormat", using the bit positions declared below through SignUtils. CheckPageIsValid
 * requires only the file name, and SetLabelDataFileName lets a caller change the file label text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CrPluginAPI;

namespace CryptoFile.Wizards.Pages.VerifyXml
{
	public partial class VerifyXmlPageFirst : Wizard.WizardPage
	{
		/// <summary>
		/// bit 0 - полный формат информации об ЭП, иначе краткий
		/// </summary>
		private const int ResultFullSignInfo = 0;
		
		/// <summary>
		/// bit 1 - полный формат информации сертификата, иначе краткий
		/// </summary>
		private const int ResultFullCertificate = 1;

		/// <summary>
		/// bit 2 - результат возвращается в формате Html
		/// </summary>
		private const int ResultHtmlFormat = 2;
		
		/// <summary>
		/// bit 3 - требуется возвратить информацию о CRL
		/// </summary>
		private const int ResultGetCrlInfo = 3;

		private const string TitleText = "Проверка ЭП формата XMLDSig";
		private const string SubTitleText = "Укажите файл и необходимые параметры для проверки ЭП";

		public override string Title => TitleText;
		public override string SubTitle => SubTitleText;

		public void SetLabelDataFileName(string text)
		{
			lblDataFileName.Text = text;
		}

		public VerifyXmlPageFirst(Dictionary<CrPlugin.SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
			: base(parameters, pageParams)
		{
			InitializeComponent();
		}

		public override void LoadPage()
		{
			tboxDataFileName.Text = Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["content"]));

			chbSaveProtocol.Checked = Convert.ToBoolean(PageParams["saveProtocol"]);

			// A null value converts to 0, which leaves all three boxes unchecked. No control reads
			// back the HTML bit.
			var result = Convert.ToInt32(PageParams["resultFormat"]);

			chbResultFullSignInfo.Checked = SignUtils.GetBit(result, ResultFullSignInfo);
			chbResultFullCertificate.Checked = SignUtils.GetBit(result, ResultFullCertificate);
			chbResultGetCrlInfo.Checked = SignUtils.GetBit(result, ResultGetCrlInfo);
		}

		public override void SavePage()
		{
			PageParams["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(tboxDataFileName.Text));

			// Always written as "True" whatever the controls show, and LoadPage never reads it.
			PageParams["saveOnDisk"] = true.ToString();

			PageParams["saveProtocol"] = chbSaveProtocol.Checked.ToString();

			// Starts from 0 with the HTML bit already set, so every saved value carries it, and
			// bits from the loaded value are not kept. For example, with only the full signature
			// info box checked, bits 2 and 0 are set.
			var result = SignUtils.SetBit(0, ResultHtmlFormat, true);

			result = SignUtils.SetBit(result, ResultFullSignInfo, chbResultFullSignInfo.Checked);
			result = SignUtils.SetBit(result, ResultFullCertificate, chbResultFullCertificate.Checked);
			result = SignUtils.SetBit(result, ResultGetCrlInfo, chbResultGetCrlInfo.Checked);

			PageParams["resultFormat"] = result.ToString();
		}

		public override bool CheckPageIsValid()
		{
			// Cleared first so earlier messages do not pile up, and a path of only whitespace also
			// fails.
			ValidationMessage.Clear();

			if (string.IsNullOrWhiteSpace(tboxDataFileName.Text))
			{
				ValidationMessage.AppendLine("Необходимо указать подписанный XML-файл.");
			}

			return ValidationMessage.Length == 0;
		}

		/// <summary>
		/// Cancelling the dialog leaves the current path unchanged.
		/// </summary>
		private void btnDataFileName_Click(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}

			tboxDataFileName.Text = openFileDialog.FileName;
		}
	}
}
