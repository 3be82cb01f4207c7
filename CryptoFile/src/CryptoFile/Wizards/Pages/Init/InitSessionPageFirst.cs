/*
 * Wizard page that fills its controls from the string dictionary PageParams in LoadPage, lets the
 * user pick a certificate through the builder's CryptoDelegate, and writes the control state back
 * to PageParams in SavePage. Each group of three radio buttons stands for one integer option from
 * 0 to 2, and SetChecked and GetChecked convert between that integer and the buttons.
 * _verificationParams holds the verification flag: LoadPage fills it, ChooseCertificate and
 * SavePage read it, and the verification-flag window receives it. GetNextPage then picks the next
 * page from the operation keys found in Parameters.
 */
using System;
using System.Collections.Generic;
using CryptoFile.Utils;
using CryptoFile.Wizards.Wizard;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CrPluginAPI;
using SelreRaOperationEnum = CrPluginAPI.CrPlugin.SelreRaOperationEnum;
#pragma warning disable CS0618

namespace CryptoFile.Wizards.Pages.Init
{
    public partial class InitSessionPageFirst : WizardPage
    {
        private const string TitleText = "Инициализация сессии";
        private const string SubTitleText = "Укажите необходимые параметры для инициализации сессии";

        /// <summary>
        /// Holds only the "verificationFlag" entry. It is filled in LoadPage, so ChooseCertificate
        /// and SavePage throw KeyNotFoundException if they run before LoadPage.
        /// </summary>
        private readonly Dictionary<string, string> _verificationParams;
        private readonly ParametersBuilder _builder;
        private readonly string _prefixTitle;

        /// <summary>
        /// Null until a certificate is found by serial number or chosen by the user. Once set, it
        /// is only ever replaced by another certificate, never cleared.
        /// </summary>
        private X509Certificate2 _currentCertificate;

        public InitSessionPageFirst(
            ParametersBuilder builder, Dictionary<string, string> pageParams)
            : base(builder.Parameters, pageParams)
        {
            _builder = builder;
            _verificationParams = new Dictionary<string, string>();
            // This runs before InitializeComponent and reads Parameters, so the base constructor
            // must already have stored builder.Parameters.
            _prefixTitle = GetPrefixTitle();

            InitializeComponent();
        }

        /// <summary>
        /// Получить префикс для заголовка мастера.
        /// </summary>
        private string GetPrefixTitle()
        {
            var prefix = string.Empty;

            // Takes the first operation other than InitSession, in dictionary order. If there is
            // no such entry, FirstOrDefault returns a default pair whose Value is null, and the ?.
            // skips the lookup.
            var dicParameters = Parameters.FirstOrDefault(p => p.Key != SelreRaOperationEnum.InitSession);
            // If the key is missing, TryGetValue sets prefix to null, so the result may be null as
            // well as empty. Title handles both cases.
            dicParameters.Value?.TryGetValue("contentTitle", out prefix);

            return prefix;
        }

        #region Абстрактные элементы базового класса

        /// <summary>
        /// With the prefix "X" the title becomes "X - Инициализация сессии". With a null, empty or
        /// blank prefix it is just TitleText.
        /// </summary>
        public override string Title => string.IsNullOrWhiteSpace(_prefixTitle)
            ? TitleText
            : $"{_prefixTitle} - {TitleText}";

        public override string SubTitle => SubTitleText;

        public override bool CanMoveNext => true;

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Установить значение по индексу.
        /// </summary>
        /// <param name="index">Индекс, по которому нужно установить значение.</param>
        private static void SetChecked(int index, RadioButton rbtn0, RadioButton rbtn1, RadioButton rbtn2)
        {
            // Any index outside 0..2 changes nothing, so the group keeps whatever state it already
            // has. Checking one button clears the other buttons in the same flow panel, because
            // WinForms radio buttons in one container exclude each other.
            switch (index)
            {
                case 0:
                    rbtn0.Checked = true;
                    break;
                case 1:
                    rbtn1.Checked = true;
                    break;
                case 2:
                    rbtn2.Checked = true;
                    break;
            }
        }
        /// <summary>
        /// Получить выбранное значение.
        /// </summary>
        /// <returns>Выбранное значение</returns>
        private static int GetChecked(RadioButton rbtn0, RadioButton rbtn1, RadioButton rbtn2)
        {
            // The guards are tested in order, and the first checked button wins.
            switch (true)
            {
                case bool _ when rbtn0.Checked:
                    return 0;
                case bool _ when rbtn1.Checked:
                    return 1;
                case bool _ when rbtn2.Checked:
                    return 2;
            }

            // This is reached when no button in the group is checked. Callers then store "-1".
            return -1;
        }
        /// <summary>
        /// Выбрать сертификат для подписи.
        /// </summary>
        /// <returns>Сертификат.</returns>
        private X509Certificate2 ChooseCertificate()
        {
            // The option values are taken from the controls at the moment of the click. A user who
            // changes the radio buttons and then presses "Выбрать" therefore chooses under the new
            // settings before SavePage runs.
            var operationParams = new Dictionary<string, string>
            {
                { "excludedCertificate", "" },                                  // исключаемый серийный номер на сертификате
                { "titleDialog", "Выбор сертификата" },                         // заголовок окна диалога
                { "revocationFlag", GetChecked(rbtnRevocationFlag0, rbtnRevocationFlag1, rbtnRevocationFlag2).ToString() },     // флаг условий проверки отзыва сертификатов
                { "revocationMode", GetChecked(rbtnRevocationMode0, rbtnRevocationMode1, rbtnRevocationMode2).ToString() },     // режим проверки отзыва сертификатов
                { "verificationFlag", _verificationParams["verificationFlag"] },// условия проверки сертификатов
                { "checkQualifiedMode", GetChecked(rbtnCheckQualifiedMode0, rbtnCheckQualifiedMode1, rbtnCheckQualifiedMode2).ToString() },   // режим проверки квалифицированной ЭП
                { "finalResult", chbFinalResult.Checked.ToString() }            // формировать итоговый результат проверки КЭП
            };

            var crResultChooseCertificate = _builder.CryptoDelegate.ChooseCertificate(operationParams);

            // A null result or any nonzero Success counts as failure and yields null. On success,
            // Data is decoded from Base64 into the certificate bytes.
            return crResultChooseCertificate == null 
                || crResultChooseCertificate.Success != 0 
                ? null 
                : new X509Certificate2(Convert.FromBase64String(crResultChooseCertificate.Data));
        }
        /// <summary>
        /// Установить текущий сертификат.
        /// </summary>
        /// <param name="certificate">Сертификат.</param>
        private void SetCurrentCertificate(X509Certificate2 certificate)
        {
            _currentCertificate = certificate;

            // Subject and issuer are shown as full distinguished names, in the multiline boxes
            // that span two columns.
            tboxOwner.Text = _currentCertificate.SubjectName.Name;
            tboxPublisher.Text = _currentCertificate.IssuerName.Name;
            tboxSerNum.Text = _currentCertificate.SerialNumber;
            // Each date has the form dd.MM.yyyy HH:mm:ss followed by the zzz UTC offset, such as
            // +03:00.
            tboxValidPerion.Text = $@"с {_currentCertificate.NotBefore:dd.MM.yyyy HH:mm:sszzz} по {_currentCertificate.NotAfter:dd.MM.yyyy HH:mm:sszzz}";
        }
        /// <summary>
        /// Установить текущий сертификат по серийному номеру.
        /// </summary>
        /// <param name="serialNumber">Серийный номер.</param>
        private void SetCurrentCertificateFromSerNum(string serialNumber)
        {
            var certificate = SignUtils.GetMyCertificateFromSerNum(serialNumber);
            // If no certificate has this serial number, the previous certificate and its text
            // boxes stay as they are.
            if (certificate != null)
            {
                SetCurrentCertificate(certificate);
            }
        }
        /// <summary>
        /// Получить серийный номер сертификата из текущего сертификата.
        /// </summary>
        /// <returns>Серийный номер сертификата.</returns>
        private string GetSerNumFromCurrentCertificate()
        {
            // An empty string stands for no certificate, so PageParams["serialNumbers"] is never
            // null after SavePage.
            return _currentCertificate == null ? string.Empty : _currentCertificate.SerialNumber;
        }
        /// <summary>
        /// Установить видимость компонентов.
        /// </summary>
        private void SetVisibilityControls()
        {
            // The certificate group and its separator are hidden when Verify or VerifyXml is among
            // the operations. The final-result checkbox is hidden for SignXml, VerifyXml and
            // XmlSmevSign.
            gbCertificate.Visible = !Parameters.ContainsKey(SelreRaOperationEnum.Verify) && !Parameters.ContainsKey(SelreRaOperationEnum.VerifyXml);
            pnlSeparator.Visible = gbCertificate.Visible;
            chbFinalResult.Visible = !Parameters.ContainsKey(SelreRaOperationEnum.SignXml)
                                     && !Parameters.ContainsKey(SelreRaOperationEnum.VerifyXml)
                                     && !Parameters.ContainsKey(SelreRaOperationEnum.XmlSmevSign);
        }

        #endregion

        #region Реализация методов базового класса

        public override void LoadPage()
        {
            // The dictionary is cleared first because Add throws on a duplicate key, and LoadPage
            // can run again when the user returns to this page.
            _verificationParams.Clear();
            // PageParams must contain all six keys read here. A missing key makes the indexer
            // throw.
            _verificationParams.Add("verificationFlag", PageParams["verificationFlag"]);

            SetVisibilityControls();
            SetCurrentCertificateFromSerNum(PageParams["serialNumbers"]);

            // SavePage stores the checkbox state as "True" or "False", and Convert.ToBoolean reads
            // those strings back.
            chbFinalResult.Checked = Convert.ToBoolean(PageParams["finalResult"]);
            SetChecked(Convert.ToInt32(PageParams["revocationFlag"]), rbtnRevocationFlag0, rbtnRevocationFlag1, rbtnRevocationFlag2);
            SetChecked(Convert.ToInt32(PageParams["revocationMode"]), rbtnRevocationMode0, rbtnRevocationMode1, rbtnRevocationMode2);
            SetChecked(Convert.ToInt32(PageParams["checkQualifiedMode"]), rbtnCheckQualifiedMode0, rbtnCheckQualifiedMode1, rbtnCheckQualifiedMode2);
        }

        public override void SavePage()
        {
            // These writes mirror LoadPage key for key, so a page reloaded after SavePage shows
            // the same state.
            PageParams["verificationFlag"] = _verificationParams["verificationFlag"];
            PageParams["serialNumbers"] = GetSerNumFromCurrentCertificate();

            PageParams["finalResult"] = chbFinalResult.Checked.ToString();
            // If a group has no checked button, "-1" is saved here. On the next load, SetChecked
            // ignores that value.
            PageParams["revocationFlag"] = GetChecked(rbtnRevocationFlag0, rbtnRevocationFlag1, rbtnRevocationFlag2).ToString();
            PageParams["revocationMode"] = GetChecked(rbtnRevocationMode0, rbtnRevocationMode1, rbtnRevocationMode2).ToString();
            PageParams["checkQualifiedMode"] = GetChecked(rbtnCheckQualifiedMode0, rbtnCheckQualifiedMode1, rbtnCheckQualifiedMode2).ToString();
        }

        public override bool CheckPageIsValid()
        {
            // Only checks that PageParams exists. The settings on the page are not validated.
            return PageParams != null;
        }

        /// <summary>
        /// The checks run in a fixed order and the first matching operation wins. For example, when
        /// both Sign and Verify are present, the Sign page follows. If none of these operations is
        /// present, the method returns null.
        /// </summary>
        public override IWizardPage GetNextPage()
        {
            // страница подписания
            if (Parameters.ContainsKey(SelreRaOperationEnum.Sign))
            {
                return new Sign.SignPageFirst(Parameters, Parameters[SelreRaOperationEnum.Sign]);
            }
            // страница подписания xml
            if (Parameters.ContainsKey(SelreRaOperationEnum.SignXml))
            {
                return new SignXml.SignXmlPageFirst(Parameters, Parameters[SelreRaOperationEnum.SignXml]);
            }   
            // страница проверки
            if (Parameters.ContainsKey(SelreRaOperationEnum.Verify))
            {
                return new Verify.VerifyPageFirst(Parameters, Parameters[SelreRaOperationEnum.Verify]);
            }
            // страница проверки
            if (Parameters.ContainsKey(SelreRaOperationEnum.VerifyXml))
            {
                return new VerifyXml.VerifyXmlPageFirst(Parameters, Parameters[SelreRaOperationEnum.VerifyXml]);
            }
            // страница шифрования
            if (Parameters.ContainsKey(SelreRaOperationEnum.Encrypt))
            {
                return new Encrypt.EncryptPageFirst(Parameters, Parameters[SelreRaOperationEnum.Encrypt]);
            }
            // страница расшифрования
            if (Parameters.ContainsKey(SelreRaOperationEnum.Decrypt))
            {
                return new Decrypt.DecryptPageFirst(Parameters, Parameters[SelreRaOperationEnum.Decrypt]);
            }
            // страница подписания_шифрования
            if (Parameters.ContainsKey(SelreRaOperationEnum.SignEncrypt))
            {
                return new SignEncrypt.SignEncryptPageFirst(Parameters, Parameters[SelreRaOperationEnum.SignEncrypt]);
            }
            // страница расшифрования_проверки
            if (Parameters.ContainsKey(SelreRaOperationEnum.DecryptVerify))
            {
                return new DecryptVerify.DecryptVerifyPageFirst(Parameters, Parameters[SelreRaOperationEnum.DecryptVerify]);
            }
            // страница заверения
            if (Parameters.ContainsKey(SelreRaOperationEnum.CounterSign))
            {
                return new CounterSign.CounterSignPageFirst(Parameters, Parameters[SelreRaOperationEnum.CounterSign]);
            }

            // страница подписания xml для СМЭВ 3
            if (Parameters.ContainsKey(SelreRaOperationEnum.XmlSmevSign))
            {
                return new SignXmlSmev.SignXmlSmevPageFirst(Parameters, Parameters[SelreRaOperationEnum.XmlSmevSign]);
            }

            return null;
        }
        #endregion

        #region Обработчики событий формы

        private void btnView_Click(object sender, EventArgs e)
        {
            if (_currentCertificate != null)
            {
                // The page's window Handle is passed as the owner of the system certificate
                // dialog.
                X509Certificate2UI.DisplayCertificate(_currentCertificate, Handle);
            }
        }

        private void btnChoose_Click(object sender, EventArgs e)
        {
            // A cancelled or failed choice returns null, and the current certificate is kept.
            var certificate = ChooseCertificate();
            if (certificate != null)
            {
                SetCurrentCertificate(certificate);
            }
        }

        private void btnVerificationFlag_Click(object sender, EventArgs e)
        {
            // The window gets the same dictionary instance, so any value it stores under
            // "verificationFlag" is what ChooseCertificate and SavePage read next.
            var verificationFlagWindow = new VerificationFlagWindow(_verificationParams);
            verificationFlagWindow.LoadVerificationFlag();
            // Show opens the window without blocking, so this page stays usable while the window
            // is open.
            verificationFlagWindow.Show(this);
        }

        #endregion
    }
}
