/*
 * Last wizard page: turns the parameters gathered by earlier pages into output files for the
 * document type, which it reads as the first key of the shared Parameters dictionary. StartPage's
 * SavePage leaves that dictionary with a single key. One button writes the print form, a .docx
 * built by PrintForm from a template, to the temp folder and opens it. The other bundles that
 * form, an LDIF buffer from LdifCreator and, for StatementCert only, an ExportFields text file
 * into a zip chosen by the user. GetTemplatePath locates the template, and both handlers log and
 * display any exception instead of letting it escape.
 */
using CrPluginAPI.Enums;
using Ionic.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SyncPlugin.Enums;

namespace SyncPlugin.Wizards.Pages.Common
{
    public partial class FinishPage : WizardPage
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(FinishPage));

        /// <summary>
        /// Arguments are the type's description, the "numberDoc" parameter and the current time.
        /// The date and 24-hour time are joined by dashes and underscores, so the name holds no
        /// colons.
        /// </summary>
        private const string DocumentNameFormat = "{0}_{1}_{2:yyyy-MM-dd_HH-mm-ss}";

        #endregion

        public FinishPage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters) : base(parameters)
        {
            InitializeComponent();
        }

        #region Properties

        public override string Title => "Выбор действия";

        public override string SubTitle => "Выполните необходимые действия";

        #endregion

        #region Methods

        public override void LoadPage()
        {
            var documentType = Parameters.Keys.First();
            // The label must match the export logic below, which adds the .txt entry only for
            // StatementCert.
            btnExportArray.Text = documentType == SkziDocumentType.StatementCert
                ? "Сохранить файлы (в формате .doc, .ldif и .txt)"
                : "Сохранить файлы (в формате .doc и .ldif)";
        }

        private void btnExportArray_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Info("Пользователь нажал кнопку сохранения архива");

                saveFileDialog1.Filter = "Zip-архив (*.zip)|*.zip|Все файлы (*.*)|*.*";
                if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                {
                    Log.Warn("Пользователь отказался от сохранения архива");
                    return;
                }

                var filePath = saveFileDialog1.FileName;

                var documentType = Parameters.Keys.First();
                Log.InfoFormat("Тип документа: {0}", documentType.ToString());

                using (var zip = new ZipFile())
                {
                    // Entry names containing non-ASCII characters are stored as UTF-8; plain ASCII
                    // names keep the default encoding.
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;

                    // Throws KeyNotFoundException if earlier pages did not store "numberDoc"; the
                    // catch below reports it.
                    var use8asValue = Parameters[documentType]["numberDoc"];
                    var documentName = string.Format(DocumentNameFormat, documentType.GetEnumDescription(), use8asValue, DateTime.Now);

                    var templatePath = GetTemplatePath(documentType);

                    var printForm = new PrintForm(Parameters[documentType], templatePath);
                    var buffer = printForm.Generate();

                    Log.Info("Добавление печатной формы в архив");
                    zip.AddEntry(documentName + ".docx", buffer);

                    var ldifBuffer = LdifCreator.Create(documentType, Parameters[documentType]);

                    Log.Info("Добавление ldif в архив");
                    zip.AddEntry(documentName + ".ldif", ldifBuffer);

                    if (documentType == SkziDocumentType.StatementCert)
                    {
                        var exportFields = new ExportFields(Parameters[documentType]);
                        var exportBuffer = exportFields.Generate();

                        Log.Info("Добавление файла для загрузки в ЦР в архив");
                        // This entry's name carries only a timestamp, not the document name used
                        // for the other two entries.
                        var exportFileName = string.Format("ra_{0:yyyy-MM-dd_hh-mm-ss}.txt", DateTime.Now);
                        zip.AddEntry(exportFileName, exportBuffer);
                    }

                    Log.InfoFormat("Сохранение архива: {0}", filePath);
                    // Nothing is written to disk until every entry has been generated, so a
                    // failure earlier leaves no partial archive.
                    zip.Save(filePath);

                    MessageBox.Show("Файлы сохранены", "Crypto+ DE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Ошибка при создании архива", exception);
                MessageBox.Show("Ошибка при создании архива: " + exception.Message, "Crypto+ DE", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnShowPrintForm_Click(object sender, EventArgs e)
        {
            try
            {
                var documentType = Parameters.Keys.First();
                Log.InfoFormat("Тип документа для создания печатной формы: {0}", documentType.ToString());

                var templatePath = GetTemplatePath(documentType);
                var printForm = new PrintForm(Parameters[documentType], templatePath);

                var use8AsValue = Parameters[documentType]["numberDoc"];
                var documentName = string.Format(DocumentNameFormat, documentType.GetEnumDescription(), use8AsValue, DateTime.Now);
                // The timestamp in the name gives each click a new temp file, unless two clicks
                // fall within the same second.
                var file = Path.Combine(Path.GetTempPath(), documentName + ".docx");
                var buffer = printForm.Generate();
                File.WriteAllBytes(file, buffer);
                Shell.Open(file);
            }
            catch (Exception exception)
            {
                Log.Error("Ошибка при создании печатной формы", exception);
                MessageBox.Show("Ошибка при создании печатной формы: " + exception.Message, "Crypto+ DE", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private string GetTemplatePath(SkziDocumentType documentType)
        {
            // CodeBase is a file URI. UriBuilder.Path returns it percent-escaped, so unescaping
            // restores characters such as spaces before the directory is taken.
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            var path = Uri.UnescapeDataString(uri.Path);

            var resourceFolder = Path.Combine(Path.GetDirectoryName(path), "Resources");
            switch (documentType)
            {
                case SkziDocumentType.StatementTraining:
                    return Path.Combine(resourceFolder, "statementTraining");
                case SkziDocumentType.StatementCert:
                    return Path.Combine(resourceFolder, "statementCert");
                default:
                    // Both click handlers catch this and show it to the user.
                    throw new NotSupportedException();
            }
        }

        #endregion
    }
}
