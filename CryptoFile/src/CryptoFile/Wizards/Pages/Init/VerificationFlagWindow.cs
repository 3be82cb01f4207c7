/*
 * Shows certificate verification flags from a caller-owned string dictionary as check boxes, and
 * writes the flags back when the window closes. LoadVerificationFlag must run before showing so
 * the boxes match the stored value. Both the Close button and losing focus save and close. A mouse
 * press on the form, its panels or its labels drags the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace CryptoFile.Wizards.Pages.Init
{
    public partial class VerificationFlagWindow : Form
    {
        /// <summary>
        /// Shared with the caller, who sees saved changes through this same dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _verificationParams;

        public VerificationFlagWindow(Dictionary<string, string> verificationParams)
        {
            _verificationParams = verificationParams;
            InitializeComponent();
        }

        public void LoadVerificationFlag()
        {
            // A missing "verificationFlag" key throws, and so does a non-numeric value.
            var flag = (X509VerificationFlags)(Convert.ToInt32(_verificationParams["verificationFlag"]));

            chbIgnoreInvalidName.Checked = flag.HasFlag(X509VerificationFlags.IgnoreInvalidName);
            chbIgnoreInvalidBasicConstraints.Checked = flag.HasFlag(X509VerificationFlags.IgnoreInvalidBasicConstraints);
            chbIgnoreWrongUsage.Checked = flag.HasFlag(X509VerificationFlags.IgnoreWrongUsage);
            chbIgnoreInvalidPolicy.Checked = flag.HasFlag(X509VerificationFlags.IgnoreInvalidPolicy);
        }

        private void SaveVerificationFlag()
        {
            X509VerificationFlags flag = X509VerificationFlags.NoFlag;

            if (chbIgnoreInvalidName.Checked) flag |= X509VerificationFlags.IgnoreInvalidName;
            if (chbIgnoreInvalidBasicConstraints.Checked)
                flag |= X509VerificationFlags.IgnoreInvalidBasicConstraints;
            if (chbIgnoreWrongUsage.Checked) flag |= X509VerificationFlags.IgnoreWrongUsage;
            if (chbIgnoreInvalidPolicy.Checked) flag |= X509VerificationFlags.IgnoreInvalidPolicy;

            // Only the four bits with enabled boxes are rebuilt, so any other stored bits are
            // cleared. For example, name and policy checked give 64|128, stored as "192".
            _verificationParams["verificationFlag"] = ((int)flag).ToString();
        }

        private void VerificationFlagWindow_Activated(object sender, EventArgs e)
        {
            CenterToParent();
        }

        private void VerificationFlagWindow_Deactivate(object sender, EventArgs e)
        {
            // Clicking outside the window saves the current choices.
            btnClose_Click(sender, e);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            SaveVerificationFlag();
            Close();
        }

        private void VerificationFlagWindow_MouseDown(object sender, MouseEventArgs e)
        {
            Control control = sender as Control;

            if (control == null) return;

            // Releasing capture lets the caption-click message below start a native window drag.
            control.Capture = false;
            Message m = Message.Create(Handle, 0xA1, (IntPtr)0x2, IntPtr.Zero);
            WndProc(ref m);
        }
    }
}
