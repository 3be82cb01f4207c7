/*
 * First wizard page, where the user picks one of two document types with radio buttons. Validation
 * requires a checked button. SavePage resets the shared Parameters to a single empty entry for the
 * chosen type, and GetNextPage uses that entry to open the type's first page.
 */
using Novell.Directory.Ldap;
using System.Collections.Generic;
using System.Windows.Forms;
using SyncPlugin.Enums;
using SyncPlugin.Structs;
using SyncPlugin.Wizards.Pages.StatementCert;
using SyncPlugin.Wizards.Pages.StatementTraining;

namespace SyncPlugin.Wizards.Pages.Common
{
    public partial class StartPage : WizardPage
    {
        public StartPage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters) : base(parameters)
        {
            InitializeComponent();
        }

        #region Properties

        public override string Title => "Выбор действия";

        public override bool CanMoveNext => true;

        #endregion

        #region Methods

        public override bool CheckPageIsValid()
        {
            ValidationMessage.Clear();

            // Only RadioButton controls count; any other control in the panel is skipped.
            foreach (var control in flpnlList.Controls)
            {
                var button = control as RadioButton;
                if (button != null && button.Checked)
                    return true;
            }

            ValidationMessage.AppendLine("Не один из пунктов не выбран.");
            return false;
        }

        public override void SavePage()
        {
            // Switching type clears the other type's data; choosing the type already present keeps
            // the values entered for it.
            if (rdbStatementTraining.Checked && !Parameters.ContainsKey(SkziDocumentType.StatementTraining))
            {
                Parameters.Clear();
                Parameters.Add(SkziDocumentType.StatementTraining, new Dictionary<string, object>());
            }
            else if (rdbStatementCert.Checked && !Parameters.ContainsKey(SkziDocumentType.StatementCert))
            {
                Parameters.Clear();
                Parameters.Add(SkziDocumentType.StatementCert, new Dictionary<string, object>());
            }
        }

        public override IWizardPage GetNextPage()
        {
            // Depends on SavePage having run first; if the checked type has no entry yet, the
            // method returns null.
            if (rdbStatementTraining.Checked && Parameters.ContainsKey(SkziDocumentType.StatementTraining))
            {
                return new UserInfoPage(Parameters);
            }
            else if (rdbStatementCert.Checked && Parameters.ContainsKey(SkziDocumentType.StatementCert))
            {
                return new StatementCertificatePage(Parameters);
            }

            return null;
        }

        #endregion
    }
}
