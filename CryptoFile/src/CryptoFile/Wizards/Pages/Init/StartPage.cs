/*
 * Lets the user pick one cryptographic operation from the radio buttons laid out in the designer
 * part. CheckPageIsValid requires one of them to be checked. SavePage turns the checked button
 * into an operation value and, when that value has no entry in Parameters yet, clears Parameters
 * and asks the builder to build it. GetNextPage then builds the InitSession entry and passes it,
 * with the same builder, to the next page.
 */
using static CrPluginAPI.CrPlugin;
using CryptoFile.Wizards.Wizard;
using System.Windows.Forms;

namespace CryptoFile.Wizards.Pages.Init
{
    public partial class StartPage : WizardPage
    {
        #region Private Constants

        private const string TitleText = "Выбор действия";

        private const string SubTitleText = "Необходимо указать одно из дальнейших действий";

        #endregion

        #region Private Fields

        private readonly ParametersBuilder _builder;

        #endregion

        #region Construction

        /// <summary>
        /// The builder's Parameters go to the base page before the controls are created. The
        /// builder itself is kept for SavePage and GetNextPage.
        /// </summary>
        public StartPage(ParametersBuilder builder) : base(builder.Parameters)
        {
            _builder = builder;

            InitializeComponent();
        }

        #endregion

        #region Public Properties

        public override string Title
        {
            get
            {
                return TitleText;
            }
        }
        
        public override string SubTitle
        {
            get
            {
                return SubTitleText;
            }
        }

        /// <summary>
        /// Moving forward is never blocked by this property; whether an option is chosen is checked
        /// in CheckPageIsValid.
        /// </summary>
        public override bool CanMoveNext { get { return true; } }

        #endregion

        #region Public Methods

        public override bool CheckPageIsValid()
        {
            // Clearing first stops a message from an earlier failed check from lingering after an
            // option is picked.
            ValidationMessage.Clear();

            // Only the buttons inside flpnlList are checked. All ten options live there, so any
            // checked one makes the page valid.
            foreach (var item in flpnlList.Controls)
            {
                if (item is RadioButton && ((RadioButton)item).Checked)
                    return true;
            }

            ValidationMessage.AppendLine("Не один из пунктов не выбран.");

            return false;
        }

        public override void SavePage()
        {
            // At most one branch can match, because all the buttons share one panel and radio
            // buttons in one container uncheck each other.
            var cryptoOperation = SelreRaOperationEnum.None;

            if (rdbSign.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.Sign;
            }
            else if (rdbVerify.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.Verify;
            }
            else if (rdbEncrypt.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.Encrypt;
            }
            else if (rdbDecrypt.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.Decrypt;
            }
            else if (rdbSignEncrypt.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.SignEncrypt;
            }
            else if (rdbDecryptVerify.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.DecryptVerify;
            }
            else if (rdbCounterSign.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.CounterSign;
            }
            else if (rdbSignXml.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.SignXml;
            }
            else if (rdbSignXmlSmev.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.XmlSmevSign;
            }
            else if (rdbVerifyXml.Checked)
            {
                cryptoOperation = SelreRaOperationEnum.VerifyXml;
            }
            else
            {
                cryptoOperation = SelreRaOperationEnum.None;
            }

            // If Sign is saved twice, the existing Sign entry is kept. If the user switches from
            // Sign to Encrypt, everything is cleared before Encrypt is built. With no choice
            // (None), Parameters are left untouched.
            if (cryptoOperation == SelreRaOperationEnum.None || Parameters.ContainsKey(cryptoOperation))
                return;

            Parameters.Clear();

            _builder.Build(cryptoOperation);
        }

        public override IWizardPage GetNextPage()
        {
            // This runs on every forward move, after SavePage may have cleared Parameters, so the
            // InitSession entry is rebuilt before the indexer below reads it.
            _builder.Build(SelreRaOperationEnum.InitSession);

            return new InitSessionPageFirst(_builder, Parameters[SelreRaOperationEnum.InitSession]);
        }

        #endregion
    }
}
