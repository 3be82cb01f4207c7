using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using CryptoFile.Wizards.Pages.Decrypt;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards.Pages.Encrypt
{
    /// <summary>
    /// Страница шифрования: файл и сертификаты получателей ("certificates" - Base64 DER через ';';
    /// пустой список - криптосервер сам покажет выбор сертификатов)
    /// </summary>
    public class EncryptPageFirst : DecryptPageFirst
    {
        private const string TitleText = "Шифрование файла";
        private const string SubTitleText = "Укажите файл и сертификаты получателей";

        private readonly ListBox lbCertificates = new ListBox { Dock = DockStyle.Fill, Height = 120 };
        private readonly Button btnAddCertificate = new Button { Text = "Добавить", AutoSize = true };
        private readonly Button btnRemoveCertificate = new Button { Text = "Удалить", AutoSize = true };
        private readonly OpenFileDialog certificateDialog = new OpenFileDialog { Filter = "Сертификаты (*.cer;*.crt;*.der)|*.cer;*.crt;*.der|Все файлы|*.*" };

        public EncryptPageFirst(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
            : base(parameters, pageParams)
        {
            lblDataFileName.Text = "Шифруемый файл";
            DataKind = "шифруемый";
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnAddCertificate, btnRemoveCertificate });
            tableLayoutPanel.Controls.Add(new Label { Text = "Сертификаты получателей", AutoSize = true }, 0, 1);
            tableLayoutPanel.Controls.Add(lbCertificates, 1, 1);
            tableLayoutPanel.Controls.Add(buttons, 2, 1);
            btnAddCertificate.Click += btnAddCertificate_Click;
            // Removes the selected certificate from the recipient list.
            btnRemoveCertificate.Click += (s, e) => lbCertificates.Items.Remove(lbCertificates.SelectedItem);
        }

        public override string Title => TitleText;
        public override string SubTitle => SubTitleText;

        /// <summary>
        /// When this is false, the file row is hidden, and load, save and validation skip the
        /// inherited file handling.
        /// </summary>
        private bool _dataFileVisible = true;

        protected void SetVisibleDataFileName(bool visible)
        {
            // The chained assignment sets the flag and the visibility of all three file controls
            // together.
            _dataFileVisible = lblDataFileName.Visible = tboxDataFileName.Visible = btnDataFileName.Visible = visible;
        }

        public override void LoadPage()
        {
            if (_dataFileVisible)
                base.LoadPage();
            lbCertificates.Items.Clear();
            // Each ';'-separated entry must be valid Base64 DER. A bad entry throws from here,
            // since there is no catch.
            foreach (var certificate in PageParams["certificates"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                lbCertificates.Items.Add(new CertificateItem(new X509Certificate2(Convert.FromBase64String(certificate))));
        }

        public override void SavePage()
        {
            // при скрытом поле (подписание и шифрование) файл задан на странице подписания
            if (_dataFileVisible)
                base.SavePage();
            // Certificates are saved in list order. No duplicate check is made, and an empty list
            // saves an empty string.
            PageParams["certificates"] = string.Join(";",
                lbCertificates.Items.Cast<CertificateItem>().Select(c => Convert.ToBase64String(c.Certificate.RawData)));
        }

        public override bool CheckPageIsValid()
        {
            // With the file row hidden, this page always passes validation.
            return !_dataFileVisible || base.CheckPageIsValid();
        }

        private void btnAddCertificate_Click(object sender, EventArgs e)
        {
            if (certificateDialog.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                // If the file can't be read as a certificate, the error is shown and the list is
                // left unchanged.
                lbCertificates.Items.Add(new CertificateItem(new X509Certificate2(certificateDialog.FileName)));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Ошибка чтения сертификата", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private class CertificateItem
        {
            public CertificateItem(X509Certificate2 certificate) { Certificate = certificate; }
            public X509Certificate2 Certificate { get; }
            /// <summary>
            /// Shown as "name (serial)".
            /// </summary>
            public override string ToString() => $"{Certificate.GetNameInfo(X509NameType.SimpleName, false)} ({Certificate.SerialNumber})";
        }
    }
}
