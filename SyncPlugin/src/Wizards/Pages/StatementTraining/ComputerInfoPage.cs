using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyncPlugin.Enums;
using SyncPlugin.Implimentation;
using SyncPlugin.Wizards.Pages.Common;

namespace SyncPlugin.Wizards.Pages.StatementTraining
{
    /// <summary>
    /// Последняя страница ввода перед FinishPage: для заявки на обучение - сведения о компьютере,
    /// для заявления на сертификат - сведения о владельце сертификата.
    /// </summary>
    public class ComputerInfoPage : WizardPage
    {
        /// <summary>
        /// Each entry is {key, caption}. The key is both the Parameters key and the text box name
        /// suffix. A type missing here throws KeyNotFoundException in the constructor.
        /// </summary>
        private static readonly Dictionary<SkziDocumentType, string[][]> Fields = new Dictionary<SkziDocumentType, string[][]>
        {
            {
                SkziDocumentType.StatementTraining, new[]
                {
                    new[] { SkziDocumentConst.Cid, "Идентификатор компьютера" }, new[] { SkziDocumentConst.ModelPc, "Модель ПК" },
                    new[] { SkziDocumentConst.SerialPc, "Серийный номер ПК" }, new[] { SkziDocumentConst.InventoryPc, "Инвентарный номер ПК" },
                    new[] { SkziDocumentConst.PostalAddress, "Адрес размещения" }, new[] { SkziDocumentConst.Reason, "Основание" },
                    new[] { SkziDocumentConst.BossName, "Руководитель" }
                }
            },
            {
                SkziDocumentType.StatementCert, new[]
                {
                    new[] { SkziDocumentConst.Sn, "Фамилия" }, new[] { SkziDocumentConst.GivenName, "Имя Отчество" },
                    new[] { SkziDocumentConst.Snils, "СНИЛС" }, new[] { SkziDocumentConst.Email, "E-mail" },
                    new[] { SkziDocumentConst.UnstructuredName, "Неструктурированное имя" }, new[] { SkziDocumentConst.C, "Страна" },
                    new[] { SkziDocumentConst.St, "Область" }, new[] { SkziDocumentConst.L, "Город" },
                    new[] { SkziDocumentConst.Street, "Улица, дом" }, new[] { SkziDocumentConst.InnOrganization, "ИНН организации" },
                    new[] { SkziDocumentConst.OgrnOrganization, "ОГРН организации" }
                }
            }
        };

        private readonly Dictionary<string, TextBox> _boxes = new Dictionary<string, TextBox>();

        public ComputerInfoPage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters) : base(parameters)
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };
            foreach (var field in Fields[DocumentType])
            {
                var box = new TextBox { Name = "tbox" + field[0], Width = 350 };
                // A duplicate key in a field list would throw here.
                _boxes.Add(field[0], box);
                table.Controls.Add(new Label { Text = field[1] + ":", AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(box);
            }
            Controls.Add(table);
        }

        /// <summary>
        /// Taken as the first key of Parameters, so an empty Parameters throws
        /// InvalidOperationException.
        /// </summary>
        private SkziDocumentType DocumentType => Parameters.Keys.First();

        public override string Title => DocumentType == SkziDocumentType.StatementCert ? "Данные владельца сертификата" : "Данные о компьютере";

        public override string SubTitle => "Заполните информацию для документа";

        /// <summary>
        /// No field is required, so the page always lets the user move on.
        /// </summary>
        public override bool CanMoveNext => true;

        public override void LoadPage()
        {
            var values = Parameters[DocumentType];
            foreach (var box in _boxes)
            {
                // A missing key or null value gives empty text.
                box.Value.Text = values.GetValueOrDefault(box.Key)?.ToString();
            }

            // Only StatementTraining has a Cid box. For other types the "-" substitute is
            // non-empty, so the indexer below is never reached. An empty Cid box is filled from
            // LdapInteraction.Cid.
            if (string.IsNullOrEmpty(_boxes.GetValueOrDefault(SkziDocumentConst.Cid)?.Text ?? "-"))
            {
                _boxes[SkziDocumentConst.Cid].Text = LdapInteraction.Cid;
            }
        }

        public override void SavePage()
        {
            foreach (var box in _boxes)
            {
                // Every key is overwritten with trimmed text, and empty boxes are stored as empty
                // strings, not removed.
                Parameters[DocumentType][box.Key] = box.Value.Text.Trim();
            }
        }

        /// <summary>
        /// The next page is always FinishPage, sharing the same Parameters dictionary.
        /// </summary>
        public override IWizardPage GetNextPage() => new FinishPage(Parameters);
    }
}
