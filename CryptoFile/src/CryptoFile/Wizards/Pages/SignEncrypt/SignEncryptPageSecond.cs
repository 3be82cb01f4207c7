using System.Collections.Generic;
using System.Windows.Forms;
using CryptoFile.Wizards.Pages.Encrypt;
using CryptoFile.Wizards.Wizard;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.SignEncrypt {
	/// <summary>
	/// Encryption step of sign-then-encrypt, reusing the encrypt page.
	/// </summary>
	public class SignEncryptPageSecond : EncryptPageFirst {
		private const string TitleText = "Подписание и Шифрование файла";
		private const string SubTitleText = "Укажите файл и необходимые параметры для шифрования";

		public SignEncryptPageSecond(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams) 
			: base(parameters, pageParams) {
			// The data file field is hidden because this page does not take a data file from the
			// user.
			SetVisibleDataFileName(false);
		}

		public override string Title {
			get { return TitleText; }
		}

		public override string SubTitle {
			get { return SubTitleText; }
		}
	}
}
