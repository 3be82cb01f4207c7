using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CrPluginAPI.Abstract;
using log4net;
using SelreRa;
using SelreRa.Params;
using SelreRa.qualified;

namespace CryptoServer {
    /// <summary>
    /// Форма настроек криптосервера: закладки с настройками плагина и выбор сертификата по умолчанию
    /// </summary>
    public class CryptoServerParamsForm : Form {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoServerParamsForm));

        /// <summary>
        /// Закладки и настройки на них: имя настройки - подпись поля
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Pages =
            new Dictionary<string, Dictionary<string, string>> {
                { "Проверка ЭП", new Dictionary<string, string> {
                    { "revocationFlag", "Проверка отзыва (флаг)" }, { "revocationMode", "Режим проверки отзыва" },
                    { "verificationFlag", "Флаги проверки цепочки" }, { "checkQualifiedMode", "Проверка КЭП (0-нет, 1-ФСБ, 2-Минком)" },
                    { "finalResult", "Итоговый результат" }, { "disableVerifyCades", "Не проверять формат CAdES" },
                    { "extendedKeyUsages", "Назначения ключа (через ;)" }, { "policies", "Политики (через ;)" },
                    { "serialNumbers", "Серийные номера сертификатов" }, { "serialNumbersCA", "Серийные номера сертификатов УЦ" } } },
                { "Подпись и шифрование", new Dictionary<string, string> {
                    { "signFlag", "Формат ЭП (0-BES, 1-T, 3-C, 7-X, 23-X Long)" }, { "tspUrl", "Адрес службы штампов времени" },
                    { "tspHashAlgoritm", "Алгоритм хэширования штампа" }, { "encryptAlgoritm", "Алгоритм шифрования" },
                    { "signExtensions", "Расширения файлов ЭП" }, { "encryptExtensions", "Расширения зашифрованных файлов" },
                    { "attorneyServiceAddress", "Адрес сервиса МЧД" } } },
                { "Облачная подпись", new Dictionary<string, string> {
                    { "useCloudSign", "Использовать облачную подпись" }, { "cloudServer", "Адрес сервера" },
                    { "cloudLogin", "Логин" }, { "cloudPassword", "Пароль" } } },
                { "Общие", new Dictionary<string, string> {
                    { "timeOut", "Время жизни сессии, мин." }, { "logLevel", "Уровень журнала" },
                    { "tslUrl", "Адрес реестра аккредитованных УЦ" }, { "tslUpdateOnStartup", "Обновлять реестр при запуске (-1/0/1)" },
                    { "checkIntegrity", "Проверять целостность файлов" }, { "certRequestURL", "Адрес запроса сертификата" } } }
            };

        private readonly VisualDelegate _visualDelegate;
        private readonly Action<string, string> _setLoginPassword;
        private readonly TabControl _tabControl = new TabControl { Dock = DockStyle.Fill, Width = 520, Height = 360 };
        /// <summary>
        /// Keys are setting names and must be unique across all pages, because Add throws on a
        /// duplicate key.
        /// </summary>
        private readonly Dictionary<string, Control> _fields = new Dictionary<string, Control>();
        private readonly TextBox _certificate = new TextBox { ReadOnly = true, Multiline = true, Height = 60, Width = 480 };

        public CryptoServerParamsForm(VisualDelegate visualDelegate, Action<string, string> setLoginPassword) {
            _visualDelegate = visualDelegate;
            _setLoginPassword = setLoginPassword;
            Text = "Криптосервер";

            var certPage = new TabPage("Сертификат");
            var chooseButton = new Button { Text = "Выбрать сертификат по умолчанию", Width = 250, Top = 70 };
            // An empty excluded certificate means none is excluded. Errors are shown in a balloon
            // because this is a direct user action.
            chooseButton.Click += (sender, args) => ChooseDefaultCertificate(string.Empty, "Выбор сертификата по умолчанию.", true);
            certPage.Controls.Add(_certificate);
            certPage.Controls.Add(chooseButton);
            _tabControl.TabPages.Add(certPage);

            foreach (var page in Pages) {
                var tabPage = new TabPage(page.Key) { AutoScroll = true };
                var top = 5;
                foreach (var field in page.Value) {
                    // Every key in Pages must be a property of Settings, or the form cannot be
                    // built.
                    var type = Properties.Settings.Default.Properties[field.Key].PropertyType;
                    // A bool setting gets a check box that carries its own caption. Any other type
                    // gets a text box with a separate label on the left.
                    Control control = type == typeof(bool)
                        ? new CheckBox { Text = field.Value, Width = 480 }
                        : (Control)new TextBox { Left = 250, Width = 240 };
                    if (!(control is CheckBox))
                        tabPage.Controls.Add(new Label { Text = field.Value, Top = top, Width = 245 });
                    control.Top = top;
                    // Rows are 26 px apart, so the 10th field on a page starts at 5 + 9 * 26 =
                    // 239.
                    top += 26;
                    tabPage.Controls.Add(control);
                    _fields.Add(field.Key, control);
                }
                _tabControl.TabPages.Add(tabPage);
            }
            Controls.Add(_tabControl);
            // Fills the fields from the stored settings so the form never opens empty.
            ResetCertFields();
        }

        public TabControl GetSettingsTabControl() {
            return _tabControl;
        }

        /// <summary>
        /// Заполнение полей формы из настроек
        /// </summary>
        public void ResetCertFields() {
            // Any unsaved edits in the fields are overwritten. The bool cast holds because check
            // boxes are created only for bool settings.
            foreach (var field in _fields) {
                var value = Properties.Settings.Default[field.Key];
                if (field.Value is CheckBox checkBox)
                    checkBox.Checked = (bool)value;
                else
                    field.Value.Text = Convert.ToString(value);
            }
            // No balloon here, so a missing certificate is only logged and shown in the field.
            SetDefaultCertificate(false);
        }

        /// <summary>
        /// Запись значений полей в настройки и их сохранение
        /// </summary>
        public void UpdateAppSettings() {
            // Each field is converted to its setting's type on its own, so one bad value does not
            // block the rest.
            foreach (var field in _fields) {
                var type = Properties.Settings.Default.Properties[field.Key].PropertyType;
                try {
                    // For example, "abc" or an empty text for the int timeOut makes ChangeType
                    // throw. That setting then keeps its previous value.
                    Properties.Settings.Default[field.Key] = field.Value is CheckBox checkBox
                        ? checkBox.Checked
                        : Convert.ChangeType(field.Value.Text, type);
                }
                catch (Exception ex) {
                    Log.Error($"Некорректное значение настройки {field.Key}: {field.Value.Text}", ex);
                }
            }
            // Saved even when some fields failed to convert.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Показ сертификата по умолчанию (поиск в личном хранилище по серийному номеру)
        /// </summary>
        /// <param name="showWarning">сообщить, если сертификат по умолчанию не найден</param>
        public void SetDefaultCertificate(bool showWarning) {
            var serial = Properties.Settings.Default.defaultCertificate;
            // Null or whitespace means no default certificate has been chosen.
            if (string.IsNullOrWhiteSpace(serial)) {
                _certificate.Text = "Сертификат по умолчанию не выбран";
                return;
            }

            X509Certificate2Collection found = null;
            try {
                // Only the current user's personal store is searched, and it is opened read-only.
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates are still found and
                // shown.
                found = store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false);
                store.Close();
            }
            catch (Exception ex) {
                // A store error is logged and then handled the same as "not found".
                Log.Error("Ошибка при поиске сертификата по умолчанию", ex);
            }

            if (found == null || found.Count == 0) {
                _certificate.Text = $"Сертификат по умолчанию {serial} не найден в личном хранилище";
                Log.Warn(_certificate.Text);
                if (showWarning)
                    _visualDelegate?.OnShowBaloonTip(Text, _certificate.Text, ToolTipIcon.Warning);
                return;
            }

            // If several certificates share the serial number, the first one is shown.
            var cert = found[0];
            _certificate.Text = $"{cert.Subject}\r\nСерийный номер: {cert.SerialNumber}\r\nДействует с {cert.NotBefore} по {cert.NotAfter}";
        }

        /// <summary>
        /// Выбор сертификата по умолчанию с сохранением его номера в настройках
        /// </summary>
        /// <returns>выбранный сертификат, null - сертификат не выбран</returns>
        public X509Certificate2 ChooseDefaultCertificate(string excludedCert, string title, bool showError) {
            var settings = Properties.Settings.Default;
            // Built from the saved settings, not from the form fields, so unsaved edits do not
            // affect the choice. checkQualifiedMode is cast directly to QualifiedMode.
            var checkConfigParams = new CheckConfigParams(settings.revocationFlag, settings.revocationMode,
                settings.verificationFlag, settings.extendedKeyUsages, settings.policies,
                (QualifiedMode)settings.checkQualifiedMode, false, settings.finalResult, settings.disableVerifyCades) {
                UseCloudSign = settings.useCloudSign,
                CloudSignServerUrl = settings.cloudServer,
                CloudSignServerLogin = settings.cloudLogin,
                CloudSignServerPassword = settings.cloudPassword
            };

            SelreRaResult result;
            var cert = CryptoServerUtils.ChooseCertificate(excludedCert, title, checkConfigParams, out result, _setLoginPassword);
            if (cert == null) {
                if (showError)
                    _visualDelegate?.OnShowBaloonTip(title, result?.Message, ToolTipIcon.Error);
                return null;
            }

            // The serial is set in memory before saving, so a failed save is only logged and the
            // choice still lasts for this session.
            settings.defaultCertificate = cert.SerialNumber;
            try {
                settings.Save();
            }
            catch (Exception ex) {
                Log.Error(ex);
            }
            // Refreshes the certificate field from the new serial.
            SetDefaultCertificate(false);
            return cert;
        }
    }
}
