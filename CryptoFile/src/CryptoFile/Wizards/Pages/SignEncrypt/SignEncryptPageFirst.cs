using System.Collections.Generic;
using CryptoFile.Wizards.Pages.Sign;
using CryptoFile.Wizards.Wizard;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.SignEncrypt {
	/// <summary>
	/// First step of sign-then-encrypt; only the texts and the navigation differ from the plain
	/// sign page.
	/// </summary>
	public class SignEncryptPageFirst : SignPageFirst {
		private const string TitleText = "Подписание и Шифрование файла";
		private const string SubTitleText = "Укажите файл и необходимые параметры для его подписания";

		public SignEncryptPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams) 
			: base(parameters, pageParams) { }

		public override string Title {
			get { return TitleText; }
		}

		public override string SubTitle {
			get { return SubTitleText; }
		}

		/// <summary>
		/// Always allows moving on, so this page puts no condition of its own on leaving it.
		/// </summary>
		public override bool CanMoveNext {
			get { return true; }
		}

		/// <summary>
		/// A new second page is built on each call, sharing the same Parameters and PageParams
		/// dictionaries.
		/// </summary>
		public override IWizardPage GetNextPage() {
			return new SignEncryptPageSecond(Parameters, PageParams);
		}
	}
}
