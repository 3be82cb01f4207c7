using System.Drawing;
using System.Windows.Forms;
using CrPluginAPI.Enums;
using SelreRa.content;
using SelreRa.Models;

namespace SelreRa.forms
{
    /// <summary>Окно результата проверки ЭП после операции.</summary>
    public class VerifyFormEx : Form
    {
        public VerifyFormEx(IVerifyControlModel verifyModel)
        {
            Text = EnumHelper.GetEnumDescription(verifyModel.Operation);
            Size = new Size(700, 560);
            StartPosition = FormStartPosition.CenterScreen;
            // The control fills the whole form and brings its own OK button through ShowOkButton.
            // The form adds no buttons.
            VerifyControl = new VerifyControl { Dock = DockStyle.Fill, ShowOkButton = true, VerifyModel = verifyModel };
            Controls.Add(VerifyControl);
        }

        /// <summary>
        /// Exposed within the assembly so callers can reach the hosted control.
        /// </summary>
        internal VerifyControl VerifyControl { get; }
    }
}
