/*
 * A wizard page that collects the settings for signing an XML file: the file path, the elements to
 * sign, the signature block id and prefix, and two flags. LoadPage copies values from PageParams
 * into the controls, SavePage writes the control values back under the same keys, and
 * CheckPageIsValid blocks the page until a file path is entered. The file path and the element
 * list are stored as Base64 of their UTF-8 bytes; the other text is stored as typed, and the flags
 * as bool strings.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using CryptoFile.Wizards.Wizard;
using static CrPluginAPI.CrPlugin;
using System.Text;

namespace CryptoFile.Wizards.Pages.SignXml
{
    public partial class SignXmlPageFirst : WizardPage
    {
        /// <summary>
        /// Заголовок страницы.
        /// </summary>
        private const string TitleText = "Подписание XML-файла";

        /// <summary>
        /// Краткое описание страницы.
        /// </summary>
        private const string SubTitleText = "Укажите файл и необходимые параметры для его подписания";

        #region Конструктор формы.

        /// <summary>
        /// Конструктор страницы
        /// </summary>
        public SignXmlPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
            : base(parameters, pageParams)
        {
            // Creates the controls that LoadPage, SavePage and CheckPageIsValid read; they are
            // null until this runs.
            InitializeComponent();
        }
        #endregion

        #region Свойства.

        /// <summary>
        /// Заголовок страницы.
        /// </summary>
        public override string Title => TitleText;

        /// <summary>
        /// Краткое описание страницы.
        /// </summary>
        public override string SubTitle => SubTitleText;

        #endregion

        #region Методы.

        /// <summary>
        /// Загрузка страницы.
        /// </summary>
        public override void LoadPage()
        {
            // Each key must already exist in PageParams, or the indexer throws
            // KeyNotFoundException; these two values must also be valid Base64 (for example "YQ=="
            // gives "a"), or FormatException is thrown.
            this.tboxDataFileName.Text = Encoding.UTF8.GetString(Convert.FromBase64String(this.PageParams["content"]));
            this.tboxSignedItems.Text = Encoding.UTF8.GetString(Convert.FromBase64String(this.PageParams["references"]));
            this.tboxIdSignature.Text = this.PageParams["idSignature"];
            this.tboxPrefix.Text = this.PageParams["prefix"];
            // Convert.ToBoolean accepts "True" or "False" in any case and throws on other text, so
            // the bool.ToString output from SavePage reads back correctly.
            this.chbOverwrite.Checked = Convert.ToBoolean(this.PageParams["overwrite"]);
            this.chbDisabledAddCertInfo.Checked = Convert.ToBoolean(this.PageParams["disabledAddCertInfo"]);
        }

        /// <summary>
        /// Сохранение введённых данных.
        /// </summary>
        public override void SavePage()
        {
            // Mirrors the decoding in LoadPage, so text saved here loads back unchanged; an empty
            // box is stored as an empty string.
            this.PageParams["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.tboxDataFileName.Text));
            this.PageParams["references"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.tboxSignedItems.Text));
            this.PageParams["idSignature"] = this.tboxIdSignature.Text;
            this.PageParams["prefix"] = this.tboxPrefix.Text;
            this.PageParams["overwrite"] = this.chbOverwrite.Checked.ToString();
            this.PageParams["disabledAddCertInfo"] = this.chbDisabledAddCertInfo.Checked.ToString();
        }

        /// <summary>
        /// Валидация страницы.
        /// </summary>
        public override bool CheckPageIsValid()
        {
            // Cleared first so messages from an earlier check do not pile up; the page counts as
            // valid only if nothing is appended below.
            this.ValidationMessage.Clear();

            // Only the path is required; text made of whitespace counts as empty, and the file's
            // existence is not checked here.
            if (string.IsNullOrWhiteSpace(this.tboxDataFileName.Text))
            {
                this.ValidationMessage.AppendLine("Необходимо указать подписываемый XML-файл.");
            }

            return this.ValidationMessage.Length == 0;
        }

        #endregion

        #region Обработчики событий.

        /// <summary>
        /// Обработка нажатия кнопки <btnDataFileName>
        /// </summary>
        private void btnDataFileName_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, the path already in the box stays as it was.
            if (this.openFileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            this.tboxDataFileName.Text = this.openFileDialog.FileName;
        }

        #endregion
    }
}
