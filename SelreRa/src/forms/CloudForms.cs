using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using SelreRa.CryptoApiProvider;
using SelreRa.Enums;
using SelreRa.VipNetPKI105Model;

namespace SelreRa.forms
{
    /// <summary>Ввод логина и пароля сервиса облачной подписи.</summary>
    public class SelectCloudLoginPasswordForm : Form
    {
        internal readonly TextBox Login = new TextBox { Dock = DockStyle.Top };
        internal readonly TextBox Password = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };
        internal readonly CheckBox SavePassword = new CheckBox { Dock = DockStyle.Top, Text = "Сохранить пароль" };

        public SelectCloudLoginPasswordForm(string login, string password, bool savePassword, string errorMessage)
        {
            Text = "Вход в сервис облачной подписи";
            Size = new Size(380, 230);
            StartPosition = FormStartPosition.CenterScreen;
            // A null login or password is shown as an empty box.
            Login.Text = login ?? "";
            Password.Text = password ?? "";
            SavePassword.Checked = savePassword;
            // Top-docked controls stack in reverse order of adding. From the top: the error label
            // if present, then "Логин", the login box, "Пароль", the password box, and the
            // checkbox.
            Controls.Add(SavePassword);
            Controls.Add(Password);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 18, Text = "Пароль" });
            Controls.Add(Login);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 18, Text = "Логин" });
            if (!string.IsNullOrEmpty(errorMessage))
                Controls.Add(new Label { Dock = DockStyle.Top, Height = 34, ForeColor = Color.DarkRed, Text = errorMessage });
            Controls.Add(CryptoFormControls.OkCancel(this));
        }

        public string CloudLogin => Login.Text;
        public string CloudPassword => Password.Text;
        public bool IsSavePassword => SavePassword.Checked;
    }

    /// <summary>Выбор одного из сертификатов пользователя в сервисе облачной подписи.</summary>
    public class SelectCloudCertificateForm : Form
    {
        internal readonly ListView Certificates = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

        public SelectCloudCertificateForm(CertificatesResponse certificatesResponse)
        {
            Text = "Выбор сертификата";
            Size = new Size(640, 360);
            StartPosition = FormStartPosition.CenterScreen;
            Certificates.Columns.Add("Наименование сертификата", 260);
            Certificates.Columns.Add("Серийный номер", 180);
            Certificates.Columns.Add("Действует по", 120);
            // Rows follow the order of Data, so SelectedCertificateIndex indexes into Data.
            foreach (var cert in certificatesResponse.Data)
                Certificates.Items.Add(new ListViewItem(new[] { cert.CommonName, cert.SerialNumber, cert.NotAfter.ToShortDateString() }));
            // The first row is preselected so pressing OK without a click picks index 0.
            if (Certificates.Items.Count > 0)
                Certificates.Items[0].Selected = true;
            Controls.Add(Certificates);
            Controls.Add(CryptoFormControls.OkCancel(this));
        }

        /// <summary>
        /// Returns 0 when nothing is selected, including when the list is empty.
        /// </summary>
        public int SelectedCertificateIndex => Certificates.SelectedIndices.Count > 0 ? Certificates.SelectedIndices[0] : 0;
    }

    /// <summary>
    /// Выбор пользователя, когда сертификат по умолчанию не подходит, для облачной подписи: выбрать
    /// сертификат в сервисе (ChooseCertificate), блокировать инициализацию или игнорировать.
    /// </summary>
    public class UserChoiceCloud : Form
    {
        private readonly VipNetServiceProxy _proxy;
        /// <summary>
        /// Stays null if the window is closed without pressing a button.
        /// </summary>
        private DefaultCertificateChoice? _choice;

        public UserChoiceCloud(VipNetServiceProxy proxy)
        {
            _proxy = proxy;
            Text = "Выбор сертификата";
            Size = new Size(460, 160);
            StartPosition = FormStartPosition.CenterScreen;
            var bar = CryptoFormControls.Bar();
            bar.Controls.Add(CryptoFormControls.Button("Игнорировать", () => Choose(DefaultCertificateChoice.Ignore)));
            bar.Controls.Add(CryptoFormControls.Button("Блокировать", () => Choose(DefaultCertificateChoice.BlockInit)));
            bar.Controls.Add(CryptoFormControls.Button("Выбрать", () => Choose(DefaultCertificateChoice.SetNew)));
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Сертификат по умолчанию не найден в сервисе облачной подписи или не соответствует требованиям." });
            Controls.Add(bar);
        }

        public X509Certificate2 ChooseCertificate { get; private set; }

        internal void Choose(DefaultCertificateChoice choice)
        {
            // Only "Выбрать" asks the proxy for a certificate, and it does so before the form
            // closes.
            if (choice == DefaultCertificateChoice.SetNew)
                ChooseCertificate = _proxy.GetCertificate(null);
            _choice = choice;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Hides Form.ShowDialog and returns the chosen action, or null if the window was closed
        /// otherwise. A call through a Form reference runs the base method instead.
        /// </summary>
        public new DefaultCertificateChoice? ShowDialog()
        {
            base.ShowDialog();
            return _choice;
        }
    }
}
