using System.Drawing;
using System.Windows.Forms;

namespace SelreRa.forms
{
    /// <summary>Окно сообщения, которое закрывается само через timeout мс (с результатом Cancel).</summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton, int timeout)
        {
            // A hidden 1x1 topmost owner keeps the box on top and gives the timer something to
            // close. The WinForms Timer rejects a timeout below 1 ms.
            using (var owner = new Form { Size = new Size(1, 1), StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false, TopMost = true })
            using (var timer = new Timer { Interval = timeout })
            {
                var timedOut = false;
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    timedOut = true;
                    // On timeout, closes the first open form that is owned by the owner or is
                    // modal, then the owner itself.
                    foreach (Form form in Application.OpenForms)
                        if (form.Owner == owner || form.Modal && form != owner)
                        {
                            form.DialogResult = DialogResult.Cancel;
                            form.Close();
                            break;
                        }
                    owner.Close();
                };
                owner.Show();
                timer.Start();
                var result = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
                timer.Stop();
                // After a timeout the result is always Cancel, whatever MessageBox returned.
                return timedOut ? DialogResult.Cancel : result;
            }
        }
    }
}
