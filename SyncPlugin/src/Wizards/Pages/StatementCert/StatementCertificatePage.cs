/*
 * Wizard page that edits the certificate-statement entry of the shared parameters dictionary.
 * LoadPage copies that entry into the controls, falling back to the Windows user name and
 * LdapInteraction.Cid, and SavePage writes each field back as a string, packing the checked
 * purposes into one integer bitmask. The document number is the user ID, a dash and a
 * seconds-based counter, and editing the ID rewrites its prefix. Only a non-blank user ID is
 * required before moving on to a UserInfoPage built on the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SyncPlugin.Enums;
using SyncPlugin.Implimentation;
using SyncPlugin.Wizards.Pages.StatementTraining;

namespace SyncPlugin.Wizards.Pages.StatementCert
{
    internal partial class StatementCertificatePage : WizardPage
    {
        public StatementCertificatePage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters)
            : base(parameters)
        {
            InitializeComponent();
            // The list is filled before LoadPage runs because the stored bitmask maps bit i to
            // item i in this order, so reordering the items changes what saved values mean.
            clbCertExtensions.Items.AddRange(Utils.CertExtensions);
        }

        public override string Title => "Заявление на сертификат";
        public override string SubTitle => "Укажите необходимые параметры";

        public override void LoadPage()
        {
            var numberDoc = (string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "numberDoc");
            // The resolved uid feeds both the ID box and the prefix of a newly generated document
            // number.
            var uid = (string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "uid") ?? Environment.UserName;
            if (string.IsNullOrEmpty(numberDoc))
            {
                numberDoc = $"{uid}-{GenerateNumDoc()}";
            }
            // The number is set before tboxUid below, since assigning the uid can raise
            // tboxUid_TextChanged, which replaces everything before the last dash with the uid.
            tboxNumberDoc.Text = numberDoc;
            tboxAppSkzi.Text = (string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "appSKZI");
            tboxCaHeadName.Text = (string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "certAuthorityHeadName");
            LoadCertExtensions((string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "certExtensions"));
            tboxUid.Text = uid;
            tboxUserCode.Text = (string)Utils.GetValueOrDefault(Parameters[SkziDocumentType.StatementCert], "userCode") ?? LdapInteraction.Cid;
        }

        public override void SavePage()
        {
            Parameters[SkziDocumentType.StatementCert]["numberDoc"] = tboxNumberDoc.Text;
            Parameters[SkziDocumentType.StatementCert]["appSKZI"] = tboxAppSkzi.Text;
            Parameters[SkziDocumentType.StatementCert]["certAuthorityHeadName"] = tboxCaHeadName.Text;
            SaveCertExtensions();
            Parameters[SkziDocumentType.StatementCert]["uid"] = tboxUid.Text;
            Parameters[SkziDocumentType.StatementCert]["userCode"] = tboxUserCode.Text;
        }

        private void LoadCertExtensions(string certExtensions)
        {
            var extForLoad = 0;
            // A null or non-numeric value leaves the mask at 0, so every item ends up unchecked;
            // "5" (binary 101) checks items 0 and 2.
            if (certExtensions != null && int.TryParse(certExtensions, out int intCertExtensions))
            {
                extForLoad = intCertExtensions;
            }
            for (var i = 0; i < clbCertExtensions.Items.Count; i++)
            {
                clbCertExtensions.SetItemChecked(i, ((extForLoad >> i) & 1) == 1);
            }
        }

        private void SaveCertExtensions()
        {
            var extForSave = 0;
            for (var i = 0; i < clbCertExtensions.Items.Count; i++)
            {
                if (clbCertExtensions.GetItemChecked(i))
                {
                    // Items 0 and 2 checked give 1 | 4 = 5, saved as "5".
                    extForSave |= 1 << i;
                }
            }
            Parameters[SkziDocumentType.StatementCert]["certExtensions"] = extForSave.ToString();
        }

        private string GenerateNumDoc()
        {
            // The fixed offset only shortens the value; it grows by one per second, so numbers
            // made within the same second are equal.
            var numDoc = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1524800000;
            return numDoc.ToString();
        }

        public override bool CanMoveNext => true;

        public override IWizardPage GetNextPage()
        {
            return new UserInfoPage(Parameters);
        }

        public override bool CheckPageIsValid()
        {
            ValidationMessage.Clear();

            if (string.IsNullOrWhiteSpace(tboxUid.Text))
            {
                ValidationMessage.AppendLine("Не указан ID пользователя");
            }

            return ValidationMessage.Length == 0;
        }

        private void tboxUid_TextChanged(object sender, EventArgs e)
        {
            var dashIndex = tboxNumberDoc.Text.LastIndexOf('-');
            // Number "ivanov-123" with uid "petrov" becomes "petrov-123", the suffix keeping its
            // dash; with no dash a fresh counter is appended.
            tboxNumberDoc.Text = dashIndex >= 0
                ? $"{tboxUid.Text}{tboxNumberDoc.Text.Substring(dashIndex)}"
                : $"{tboxUid.Text}-{GenerateNumDoc()}";
        }
    }
}
