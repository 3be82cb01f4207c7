using System.Collections.Generic;
using CryptoFile.Wizards.Pages.Verify;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.DecryptVerify {
	/// <summary>
	/// Decrypt-and-verify page built on the verify page, with the data file relabelled as the
	/// encrypted file.
	/// </summary>
	class DecryptVerifyPageFirst : VerifyPageFirst {
		private const string TitleText = "Расшифрование и Проверка ЭП файла";
		private const string SubTitleText = "Укажите файл и необходимые параметры для расшифрования и проверки ЭП";

		public DecryptVerifyPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
			: base(parameters, pageParams) {
			SetLabelDataFileName("Зашифрованный файл");
		}

		public override string Title {
			get { return TitleText; }
		}

		public override string SubTitle {
			get { return SubTitleText; }
		}

		/// <summary>
		/// Only the encrypted file is required here; the signature file is checked only by the
		/// shared file-name check.
		/// </summary>
		public override bool CheckPageIsValid() {
			ValidationMessage.Clear();
			var dataFileName = tboxDataFileName.Text;
			const string dataFileFilter = "зашифрованный";
			var signFileName = tboxSignFileName.Text;

			SignUtils.CheckValidFilesNames(dataFileName, dataFileFilter, signFileName, Parameters, ValidationMessage);
			{
				if (string.IsNullOrWhiteSpace(tboxDataFileName.Text)) {
					ValidationMessage.AppendLine("Необходимо указать зашифрованный файл.");
				}
			}
			// Valid only when neither the shared check nor the required-file check appended a
			// message.
			return ValidationMessage.Length == 0;
		}

	}
}
