using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CryptoFile.Wizards.Pages.Sign;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.CounterSign {
	/// <summary>
	/// Countersign wizard page that reuses the sign page's controls and overrides only the title
	/// texts and the file-name checks.
	/// </summary>
	public class CounterSignPageFirst : SignPageFirst {
		private const string TitleText = "Добавление заверяющей ЭП";
		private const string SubTitleText = "Укажите файл и необходимые параметры для добавления заверяющей ЭП";

		public CounterSignPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
			: base(parameters, pageParams) { }

		public override string Title {
			get { return TitleText; }
		}

		public override string SubTitle {
			get { return SubTitleText; }
		}

		public override bool CheckPageIsValid() {
			// The message is cleared first so errors from an earlier check are not carried into
			// this one; the page is valid only when nothing is appended below.
			ValidationMessage.Clear();
			var dataFileName = tboxDataFileName.Text;
			var dataFileFilter = "подписываемый";
			var signFileName = tboxSignFileName.Text;

			SignUtils.CheckValidFilesNames(dataFileName, dataFileFilter, signFileName, Parameters, ValidationMessage);
			// With an attached signature only the signature file is required; with file search
			// only the data file; otherwise both must be given.
			if (chbAttached.Checked) {
				if (string.IsNullOrWhiteSpace(tboxSignFileName.Text)) {
					ValidationMessage.AppendLine("Необходимо указать файл ЭП (присоединенной).");
				}
			} else if (chbSearchFile.Checked) {
				if (string.IsNullOrWhiteSpace(tboxDataFileName.Text)) {
					ValidationMessage.AppendLine("Необходимо указать подписываемый файл.");
				}
			} else {
				if (string.IsNullOrWhiteSpace(tboxDataFileName.Text)) {
					ValidationMessage.AppendLine("Необходимо указать подписываемый файл.");
				}
				if (String.IsNullOrWhiteSpace(tboxSignFileName.Text)) {
					ValidationMessage.AppendLine("Необходимо указать файл ЭП.");
				}
			}
			return ValidationMessage.Length == 0;
		}

	}
}
