/*
 * Handles the first page of the wizard that creates an XMLDsig SMEV signature. The user picks an
 * XML file and enters the signed references, target node, signature id and prefix, plus a flag to
 * omit certificate info. LoadPage fills the controls from the shared PageParams dictionary, and
 * SavePage writes them back under the same keys and encodings, so the two methods must change
 * together. CheckPageIsValid requires only the file name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CrPluginAPI;

namespace CryptoFile.Wizards.Pages.SignXmlSmev
{
	public partial class SignXmlSmevPageFirst : Wizard.WizardPage
	{
		private const string TitleText = "Создание ЭП в формате XMLDsig СМЭВ";
		private const string SubTitleText = "Укажите файл и необходимые параметры для его подписания";

		public override string Title => TitleText;
		public override string SubTitle => SubTitleText;

		public SignXmlSmevPageFirst(Dictionary<CrPlugin.SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams) 
			: base(parameters, pageParams)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Every key must be present, because a missing one throws KeyNotFoundException and an
		/// invalid Base64 value throws FormatException. The content, references and targetNode
		/// values are Base64 of UTF-8 text, while the other values are plain strings.
		/// </summary>
		public override void LoadPage()
		{
			tboxDataFileName.Text = Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["content"]));

			tboxSignedItems.Text = Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["references"]));

			tboxTargetNode.Text = Encoding.UTF8.GetString(Convert.FromBase64String(PageParams["targetNode"]));

			tboxIdSignature.Text = PageParams["idSignature"];

			tboxPrefix.Text = PageParams["prefix"];

			chbDisabledAddCertInfo.Checked = Convert.ToBoolean(PageParams["disabledAddCertInfo"]);
		}

		public override void SavePage()
		{
			PageParams["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(tboxDataFileName.Text));

			PageParams["references"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(tboxSignedItems.Text));

			PageParams["targetNode"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(tboxTargetNode.Text));

			PageParams["idSignature"] = tboxIdSignature.Text;

			PageParams["prefix"] = tboxPrefix.Text;

			// bool.ToString yields "True" or "False", which Convert.ToBoolean in LoadPage parses
			// back.
			PageParams["disabledAddCertInfo"] = chbDisabledAddCertInfo.Checked.ToString();
		}

		public override bool CheckPageIsValid()
		{
			// Cleared first so messages from an earlier call do not pile up. A path of only
			// whitespace also fails.
			ValidationMessage.Clear();

			if (string.IsNullOrWhiteSpace(tboxDataFileName.Text))
			{
				ValidationMessage.AppendLine("Необходимо указать подписываемый XML-файл.");
			}

			return ValidationMessage.Length == 0;
		}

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
