using System.Windows.Forms;
using SyncPlugin.Enums;
using SyncPlugin.Properties;

namespace SyncPlugin.Forms
{
    /// <summary>
    /// Окно выбора действия, когда регистрация или активация пользователя не удалась.
    /// Для InputUid новые uid и контрольная сумма записываются в настройки до закрытия окна.
    /// </summary>
    public class UserDialog : Form
    {
        private readonly RadioButton rdbRegUid = new RadioButton { Text = "Зарегистрироваться заново под текущим именем", AutoSize = true };
        private readonly RadioButton rdbReactivate = new RadioButton { Text = "Выполнить повторную активацию", AutoSize = true };
        private readonly RadioButton rdbInputUid = new RadioButton { Text = "Ввести учетные данные:", AutoSize = true };
        private readonly RadioButton rdbSyncOff = new RadioButton { Text = "Отключить синхронизацию", AutoSize = true };
        private readonly TextBox tboxUid = new TextBox { Width = 250 };
        private readonly TextBox tboxCheckSum = new TextBox { Width = 250, UseSystemPasswordChar = true };

        public UserDialog(DialogShowReason reason)
        {
            Text = @"Crypto+ DE - Синхронизация";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
            layout.Controls.Add(new Label
            {
                AutoSize = true,
                Text = reason == DialogShowReason.RegError
                    ? "Пользователь " + Settings.Default.uid + " уже зарегистрирован в каталоге."
                    : "Учетные данные пользователя " + Settings.Default.uid + " не приняты каталогом."
            });
            // TopDown flow stacks the controls in this order. All four radio buttons share one
            // container, so only one can be checked.
            layout.Controls.AddRange(new Control[] { rdbRegUid, rdbReactivate, rdbInputUid, new Label { Text = "uid:", AutoSize = true }, tboxUid,
                new Label { Text = "Контрольная сумма:", AutoSize = true }, tboxCheckSum, rdbSyncOff, btnOk, btnCancel });
            Controls.Add(layout);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            // The uid box starts with the current uid, and the checksum box starts empty.
            tboxUid.Text = Settings.Default.uid;
            // Reactivation is preselected.
            rdbReactivate.Checked = true;
        }

        /// <summary>
        /// Выбор пользователя; null, если окно закрыто без выбора.
        /// </summary>
        public new UserChoice? ShowDialog()
        {
            // Cancel or closing the window returns null and leaves the settings untouched.
            if (base.ShowDialog() != DialogResult.OK)
            {
                return null;
            }

            if (rdbRegUid.Checked) return UserChoice.RegUid;
            if (rdbSyncOff.Checked) return UserChoice.SyncOff;
            // Reactivate is the fallback whenever none of the other three is checked.
            if (!rdbInputUid.Checked) return UserChoice.Reactivate;

            // Only InputUid writes settings. They are saved before returning, so the caller
            // already reads the new uid and checksum.
            Settings.Default.uid = tboxUid.Text.Trim();
            Settings.Default.checkSum = tboxCheckSum.Text;
            Settings.Default.Save();
            return UserChoice.InputUid;
        }
    }
}
