/*
 * Wraps one signing certificate, chosen at construction, and its CryptoBase into a provider that
 * feeds the base class its hooks: pre-operation checks, model factories, the current certificate
 * and hashing. It also adds single and multiple countersigning, plus static helpers for
 * certificate requests, CSP listing, CRL files and name parsing. The constructor checks the trust
 * list and qualified config, validates the installed CSPs, builds a CheckConfig and a CryptoBase,
 * then reads the certificate's key usage and private key usage period into fields. Those fields
 * are read again by the pre-sign and pre-encrypt checks and by both countersign methods, so they
 * reflect the certificate as judged at construction. The sign and verify models share the one
 * CryptoBase, which this object owns and releases on Dispose.
 */
#region Usings

using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using CrPluginAPI.Implementation;
using SelreRa.Annotations;
using SelreRa.Enums;
using SelreRa.forms;
using SelreRa.Models;
using SelreRa.Params;
using SelreRa.qualified;
using SelreRa.Properties;
using SelreRa.Securty;
using SelreRa.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

#endregion

namespace SelreRa.CryptoApiProvider
{
    public class LocalCryptoApiProvider : CryptoApiProviderBase, ICryptoApiProvider, IDisposable
    {
        /// <summary>
        /// Owned by this provider: it holds the signing certificate through NetSigner, is handed to
        /// every sign, verify and countersign model, and is disposed only from Dispose(true).
        /// </summary>
        private readonly CryptoBase _base;
        /// <summary>
        /// Makes Dispose(bool) run once; a second call, or the finalizer after an explicit Dispose,
        /// does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Set by CheckKeyUsage when the key algorithm matches the fixed OID after the cutoff
        /// moment; CheckValidAlgCertificate then refuses signing with an algorithm-specific
        /// message.
        /// </summary>
        private bool _hasOldGost;
        /// <summary>
        /// One mutable result reused for the provider's lifetime; CheckKeyUsage resets it to
        /// Success with an empty message, and only a private key usage period that is not current
        /// turns it into an Error.
        /// </summary>
        private readonly SelreRaResult _hasActualPrivateKey = new SelreRaResult();

        /// <summary>
        /// Throws for a missing TSL or config (unless ForceInit), a failed CSP validation or a
        /// missing signing certificate; key usage or private key period problems only produce
        /// warnings here, and the matching operations are refused later by the pre-checks.
        /// </summary>
        public LocalCryptoApiProvider(CryptoApiParams cryptoApiParams)
            : base(cryptoApiParams)
        {
            // Throws only when ForceInit is false and either the trust list is not initialized or
            // the qualified config reports no version; with ForceInit the missing files are
            // tolerated.
            if (!cryptoApiParams.ForceInit & (!TslList.IsTslInitialized() | string.IsNullOrWhiteSpace(QualifiedConfig.GetVersion())))
            {
                var err = "Файлы CheckConfig.xml и TSLExt.1.0.xml не найдены или не загружены, инициализация невозможна.";
                Log.ErrorFormat(err);
                throw new Exception(err);
            }
            if (!CspValidator.ValidateCsp())
            {
                throw new Exception(@"Установленные в системе криптопровайдеры не прошли валидацию.");
            }

            // All verification settings from the parameters are packed into one CheckConfig for
            // CryptoBase; the qualified mode integer is cast straight to the QualifiedMode enum.
            var checkConfig = new CheckConfig(new CheckConfigParams(cryptoApiParams.RevocationFlag, cryptoApiParams.RevocationMode,
                cryptoApiParams.VerificationFlag, cryptoApiParams.ExtendedKeyUsages, cryptoApiParams.Policies, (QualifiedMode)cryptoApiParams.CheckQualifiedMode, 
                cryptoApiParams.ForceInit, cryptoApiParams.FinalResult, cryptoApiParams.DisableVerifyCades));

            // CryptoBase selects the signing certificate from DefaultCertificate and the serial
            // number lists; if nothing suitable is found NetSigner.SigningCert stays null and the
            // next check throws.
            _base = new CryptoBase(checkConfig, cryptoApiParams.DefaultCertificate,
                cryptoApiParams.SerialNumbers, cryptoApiParams.SerialNumbersCa, cryptoApiParams.ForceInit, cryptoApiParams.VerifyOnlyGost, cryptoApiParams.TspUrl, cryptoApiParams.TspHashAlgoritmOid);

            // This check must come before CheckKeyUsage, which dereferences SigningCert without a
            // null test.
            if (_base.NetSigner.SigningCert == null)
            {
                // The message distinguishes an empty DefaultCertificate from one that was given
                // but did not resolve to a usable certificate.
                throw new Exception(string.IsNullOrWhiteSpace(cryptoApiParams.DefaultCertificate) 
                    ? "Не указан сертификат по умолчанию."
                    : $"Сертификат #{cryptoApiParams.DefaultCertificate} не найден или не удовлетворяет требованиям");
            }

            // Fills HasDigitalSignature, HasDataEncipherment, _hasOldGost and
            // _hasActualPrivateKey, which the branches below and all later pre-checks read.
            CheckKeyUsage();
            // The three branches are exclusive: neither usage, no signing only (split by the
            // algorithm flag), or no encipherment only; dialogs use ServiceNotification instead of
            // an owner window.
            if (!HasDigitalSignature & !HasDataEncipherment)
            {
                Log.Warn(Resources.CryptoApi_CryptoApi_BadCert);
                MessageBox.Show(Resources.CryptoApi_CryptoApi_BadCert,
                Resources.SelreRaSigner_GetCurrentCertificate_ChooseCertError, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
            else if (!HasDigitalSignature)
            {
                // _hasOldGost also cleared HasDigitalSignature, so an algorithm-rejected
                // certificate lands here with the algorithm-specific text, unless it also lacks
                // data encipherment and took the first branch.
                if (_hasOldGost)
                {
                    MessageBox.Show(Resources.CryptoApi_CryptoApi_BadGost,
                        Resources.SelreRaSigner_GetCurrentCertificate_ChooseCertError, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
                else
                {
                    MessageBox.Show(Resources.CryptoApi_CryptoApi_CantSign,
                        Resources.SelreRaSigner_GetCurrentCertificate_ChooseCertError, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }

                Log.Warn(Resources.CryptoApi_CryptoApi_CantSign);
            }
            else if (!HasDataEncipherment)
            {
                MessageBox.Show(Resources.CryptoApi_CryptoApi_CantCipher,
                    Resources.SelreRaSigner_GetCurrentCertificate_ChooseCertError, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                Log.Warn(Resources.CryptoApi_CryptoApi_CantCipher);
            }

            // A private key outside its usage period is reported through a balloon tip, a dialog
            // and the log, but construction still completes; signing is blocked later in
            // CheckBeforeSign and MultipleCounterSign.
            if (_hasActualPrivateKey.ResultType != ResultType.Success)
            {
                CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, _hasActualPrivateKey.Message,
                    ToolTipIcon.Error, 0);
                MessageBox.Show(_hasActualPrivateKey.Message, @"Crypto+DE - " + Resources.CryptoBase_Verify_ErrorOnCheckKey,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                Log.Warn(_hasActualPrivateKey.Message);
            }
        }

        /// <summary>
        /// Both flags come from the KeyUsage extension in CheckKeyUsage; they stay false when the
        /// certificate has no such extension, which leads to the first warning branch in the
        /// constructor.
        /// </summary>
        private bool HasDigitalSignature { get; set; }
        private bool HasDataEncipherment { get; set; }

        /// <summary>
        /// Releases CryptoBase and suppresses the finalizer, since nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string GetCertSerialNumber() => _base.NetSigner.SigningCert?.SerialNumber;

        public string GetCertSubject() => _base.NetSigner.SigningCert?.SubjectName.Name;

        /// <summary>
        /// Returns the text left by CheckKeyUsage: empty when the certificate has no usage period
        /// extension, the period when it is current, or the error text otherwise.
        /// </summary>
        public string GetActualPrivateKeyMessage() => _hasActualPrivateKey.Message;

        /// <summary>
        /// SimpleName with forIssuer false takes the subject's simple name, typically its common
        /// name.
        /// </summary>
        public string GetCommonName() => _base.NetSigner.SigningCert?.GetNameInfo(X509NameType.SimpleName, false);

        /// <summary>
        /// Runs once from the constructor and reads the clock once, so the algorithm rule and the
        /// private key period are judged against that moment for the provider's whole lifetime.
        /// </summary>
        private void CheckKeyUsage()
        {
            // Matches extensions by the KeyUsage OID and casts them to X509KeyUsageExtension, the
            // type .NET creates for that OID; if several were present the flags of the last one
            // remain.
            var extensions = _base.NetSigner.SigningCert.Extensions.Cast<X509Extension>().Where(extension =>
                    extension.Oid.Value.Equals(X509Extensions.KeyUsage.Id))
                .Cast<X509KeyUsageExtension>();
            foreach (var extension in extensions)
            {
                HasDigitalSignature = extension.KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature);
                HasDataEncipherment = extension.KeyUsages.HasFlag(X509KeyUsageFlags.DataEncipherment);
            }

            // currTime is reused for the private key period comparisons below, so both checks use
            // the same instant.
            var currTime = DateTime.Now;
            var startTime = new DateTime(2019, 12, 31, 23, 59, 59);
            // After the fixed cutoff moment, a certificate whose key algorithm OID equals this
            // value loses signing permission regardless of its key usage flags; encipherment is
            // left as it was.
            if (DateTime.Compare(currTime, startTime) >= 0 && _base.NetSigner.SigningCert.GetKeyAlgorithm().Equals("1.2.643.2.2.19"))
            {
                HasDigitalSignature = false;
                _hasOldGost = true;
            }

            // Проверяем срок действия закрытого ключа

            _hasActualPrivateKey.ResultType = ResultType.Success;
            _hasActualPrivateKey.Message = string.Empty;

            // The PrivateKeyUsagePeriod extension is optional; when absent the loop does not run
            // and the result stays Success with an empty message.
            var privateKeyExtensions = _base.NetSigner.SigningCert.Extensions.Cast<X509Extension>()
                .Where(ext => ext.Oid.Value.Equals(X509Extensions.PrivateKeyUsagePeriod.Id));

            foreach (var privateKeyExtension in privateKeyExtensions)
            {
                // RawData holds the DER-encoded extension value, which BouncyCastle parses into
                // NotBefore and NotAfter generalized times.
                var privateKeyUsagePeriod = PrivateKeyUsagePeriod.GetInstance(Asn1Object.FromByteArray(privateKeyExtension.RawData));

                var privateKeyEndTime = privateKeyUsagePeriod.NotAfter.ToDateTime();
                var privateKeyStartTime = privateKeyUsagePeriod.NotBefore.ToDateTime();

                Log.Debug("Период использования закрытого ключа:");
                Log.DebugFormat(@"С {0}", privateKeyStartTime.ToString(DateFormat));
                Log.DebugFormat(@"по {0}", privateKeyEndTime.ToString(DateFormat));

                // Both comparisons are arranged so a positive value means inside the period: with
                // NotBefore at 10:00 and NotAfter at 18:00, a check at 09:00 gives start -1, at
                // 12:00 gives 1 and 1, at 18:00 gives end 0.
                var resultCurrTimeByStart = DateTime.Compare(currTime, privateKeyStartTime);
                var resultCurrTimeByEnd = DateTime.Compare(privateKeyEndTime, currTime);

                // Equality at either boundary counts as outside; the not-started wording is used
                // when the start comparison fails, otherwise the text says the period has expired.
                if (resultCurrTimeByStart <= 0 || resultCurrTimeByEnd <= 0)
                {
                    var msg = new StringBuilder();
                    msg.AppendFormat(
                            $@"Период использования закрытого ключа {(resultCurrTimeByStart <= 0 ? "не наступил" : "истек")}.")
                        .AppendLine();
                    msg.AppendFormat(@"Ключ действует с {0} по {1}.", privateKeyStartTime.ToString(DateFormat),
                        privateKeyEndTime.ToString(DateFormat));
                    _hasActualPrivateKey.ResultType = ResultType.Error;
                    _hasActualPrivateKey.Message = msg.ToString();
                    Log.Warn(_hasActualPrivateKey.Message);
                }
                else
                {
                    // A current key gets its period recorded as informational text, which
                    // GetActualPrivateKeyMessage returns.
                    _hasActualPrivateKey.Message =
                        $@"Период использования закрытого ключа с {privateKeyStartTime.ToString(DateFormat)} по {privateKeyEndTime.ToString(DateFormat)}.";
                }
            }
        }

        /// <summary>
        /// Returns null when the certificate may sign, otherwise an error result; the algorithm
        /// flag is tested first so that case gets its specific message, even though it also cleared
        /// HasDigitalSignature.
        /// </summary>
        private SelreRaResult CheckValidAlgCertificate()
        {
            if (_hasOldGost)
            {
                Log.Error(Resources.CryptoApi_CryptoApi_BadGost);
                return new SelreRaResult(ResultType.Error,
                    Resources.CryptoApi_CryptoApi_BadGost, @"Текущий сертификат непригоден для подписания");
            }

            if (!HasDigitalSignature)
            {
                Log.Error("Текущий сертификат непригоден для подписания");
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при выполнении подписания", @"Текущий сертификат непригоден для подписания");
            }

            return null;
        }

        /// <summary>
        /// Null means signing may proceed; algorithm and key usage are checked before the private
        /// key period, and the certificate is logged at debug level only after every check passed.
        /// </summary>
        protected override SelreRaResult CheckBeforeSign()
        {
            var certResult = CheckValidAlgCertificate();
            if (certResult != null)
            {
                return certResult;
            }

            if (_hasActualPrivateKey.ResultType != ResultType.Success)
            {
                Log.Error(_hasActualPrivateKey.Message);
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при выполнении подписания", _hasActualPrivateKey.Message);
            }

            Log.Debug(_base.NetSigner.SigningCert);

            return null;
        }

        /// <summary>
        /// Verify, sign, plain sign and sign-and-encrypt models all receive the same CryptoBase
        /// instance, so they share its certificate and check configuration.
        /// </summary>
        protected override VerifyXmlModel CreateVerifyXmlModel() => new VerifyXmlModel { CryptoBase = _base };

        protected override SignXmlModel CreateSignXmlModel() => new SignXmlModel
        {
            CryptoBase = _base
        };

        protected override SignModel CreateSignModel() => new SignModel { CryptoBase = _base };

        protected override VerifyModel CreateVerifyModel() => new VerifyModel { CryptoBase = _base };

        protected override SignEncryptModel CreateSignEncryptModel() => new SignEncryptModel
        {
            CryptoBase = _base
        };

        /// <summary>
        /// Encrypt and decrypt models are created without CryptoBase; encryption receivers are
        /// supplied through SetEncryptCertificates.
        /// </summary>
        protected override EncryptModel CreateEncryptModel() => new EncryptModel();

        /// <summary>
        /// Exposes the signing certificate selected at construction.
        /// </summary>
        protected override X509Certificate2 GetCurrentCertificate() => _base.NetSigner.SigningCert;

        /// <summary>
        /// Delegates JSON building to CryptoBase; chain and fullInfo are passed through unchanged.
        /// </summary>
        protected override JObject GetCurrentCertificateData(bool chain, bool fullInfo) => _base.GetCurrCertJson(chain, fullInfo);

        /// <summary>
        /// Only the DataEncipherment flag matters for encryption; the algorithm rule and the
        /// private key period are not consulted.
        /// </summary>
        protected override SelreRaResult CheckBeforeEncrypt()
        {
            if (!HasDataEncipherment)
            {
                Log.Error("Текущий сертификат непригоден для шифрования");
                return new SelreRaResult(ResultType.Error,
                    "Ошибка при выполнении шифрования", @"Текущий сертификат непригоден для шифрования");
            }

            return null;
        }

        /// <summary>
        /// PrepareCertificates turns the base64 certificate strings into certificates, and each
        /// becomes a receiver in the order they are returned.
        /// </summary>
        protected override void SetEncryptCertificates(string[] b64Certs, EncryptModel model)
        {
            var x509Certificates = _base.NetSigner.PrepareCertificates(b64Certs);

            foreach (var certificate in x509Certificates)
            {
                model.AddReceiver(certificate);
            }
        }

        /// <summary>
        /// Same receiver setup as the EncryptModel overload, for the combined sign-and-encrypt
        /// model.
        /// </summary>
        protected override void SetEncryptCertificates(string[] b64Certs, SignEncryptModel model)
        {
            var x509Certificates = _base.NetSigner.PrepareCertificates(b64Certs);

            foreach (var certificate in x509Certificates)
            {
                model.AddReceiver(certificate);
            }
        }

        protected override DecryptModel CreateDecryptModel() => new DecryptModel();

        /// <summary>
        /// Multi-line diagnostic dump; the key usage flags show the values after the algorithm rule
        /// in CheckKeyUsage was applied.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("CryptoApi [ ")
                .AppendLine("\tSystemId : " + SystemId)
                .AppendLine("\tCertificateName : " + GetCertSubject())
                .AppendLine("\tSerialNumber : " + GetCertSerialNumber())
                .AppendLine("\tEncodeExtensions : " + EncryptExt)
                .AppendLine("\tSignExtensions : " + SignExts)
                .AppendLine("\tCookies : " + Cookies)
                .AppendLine("\tHasDigitalSignature : " + HasDigitalSignature)
                .AppendLine("\tHasDataEncipherment : " + HasDataEncipherment);
            return sb.ToString();
        }

        #region Privates

        /// <summary>
        /// Only the explicit path (disposing true) releases CryptoBase, because from the finalizer
        /// that object may already have been finalized; _disposed makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                _base.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Finalizer path; it releases no managed objects and only marks the provider disposed.
        /// </summary>
        ~LocalCryptoApiProvider()
        {
            Dispose(false);
        }

        /// <summary>
        /// Hashing is delegated to ScrtUtils; errMsg carries its error text back to the caller.
        /// </summary>
        protected override string CalculateHash(byte[] rawContent, string hashAlgorithmOid, out string errMsg)
        {
            return ScrtUtils.CalcHash(rawContent, hashAlgorithmOid, out errMsg);
        }

        /// <summary>
        /// Adds a countersignature to one existing signature: runs the signing pre-check, loads
        /// content and signature, resolves the signature file name, fills a CounterSignModel,
        /// optionally asks for confirmation, then executes it. Any exception becomes an Error
        /// result carrying its message.
        /// </summary>
        [UsedImplicitly]
        public SelreRaResult CounterSign(string content, int contentType, string signature, int signatureType,
            string signatureNumber, bool searchFile, bool saveOnDisk, int signFormat, bool showWindowBefore,
            string contentTitle, string contentDescription, string contentExtension, string signComment, bool addResourceId, string signUsage)
        {
            try
            {
                Log.Info("Выполняется добавление заверяющей ЭП");

                // The parameter dump is built only when debug logging is on, skipping the string
                // work otherwise.
                if (Log.IsDebugEnabled)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Вызвана функция добавления заверяющей ЭП с параметрами")
                        .Append("sourceContent : ").AppendLine(content)
                        .Append("contentType : ").AppendLine(contentType.ToString())
                        .Append("b64String : ").AppendLine(signature)
                        .Append("signatureType : ").AppendLine(signatureType.ToString())
                        .Append("signatureNumber : ").AppendLine(signatureNumber)
                        .Append("searchFile : ").AppendLine(searchFile.ToString())
                        .Append("signFormat : ").AppendLine(signFormat.ToString())
                        .Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
                        .Append("contentTitle : ").AppendLine(contentTitle)
                        .Append("contentDescription : ").AppendLine(contentDescription)
                        .Append("contentExtension : ").AppendLine(contentExtension)
                        .Append("signComment : ").AppendLine(signComment)
                        .Append("addResourceId : ").AppendLine(addResourceId.ToString())
                        .Append("signUsage : ").AppendLine(signUsage);

                    Log.Debug(sb.ToString());
                }

                // Algorithm, key usage and the private key period are checked here.
                var certResult = CheckBeforeSign();
                if (certResult != null)
                {
                    return certResult;
                }

                Log.Info(@"Получение контента для подписания.");
                // LoadData reports failure through a non-null cryptoRes rather than an exception;
                // the boolean argument is false for the content load and true for the signature
                // load.
                var rawContent = ContentManager.LoadData(content, contentType, out var cryptoRes, Cookies, false);
                if (cryptoRes != null)
                {
                    Log.Error(@"Возникла ошибка при получении контента.");
                    return cryptoRes;
                }

                Log.Info(@"Получение ЭП.");
                var rawSignature = ContentManager.LoadData(signature, signatureType, out cryptoRes, Cookies, true);
                if (cryptoRes != null)
                {
                    Log.Error(@"Возникла ошибка при получении ЭП.");
                    return cryptoRes;
                }

                // Either piece alone may be null, which the attachment test below treats as an
                // attached signature, so only both missing is an error.
                if (rawSignature == null & rawContent == null)
                {
                    const string msg = @"Нет данных ни о контенте, ни о ЭП.";
                    Log.Info(msg);
                    return new SelreRaResult(ResultType.Error, msg, string.Empty);
                }

                // GetSignFileName takes rawSignature by ref and may replace it, so the value used
                // afterwards can differ from the one just loaded.
                var signFileName = ContentManager.GetSignFileName(SignExts, content, contentType,
                    signature, signatureType, searchFile, false,
                    ref rawSignature, rawContent);

                // Short-circuiting means content is base64-decoded only when it differs from
                // signature and both raw values are present; then the signature counts as attached
                // when its file name equals the decoded text, ignoring case. The flag only chooses
                // the log message.
                var isAttached = content == signature || rawContent == null || rawSignature == null ||
                                 (!string.IsNullOrEmpty(signFileName) && signFileName.Equals(
                                      Encoding.UTF8.GetString(Convert.FromBase64String(content)),
                                      StringComparison.OrdinalIgnoreCase));

                Log.Info(isAttached ? @"ЭП является присоединенной." : @"ЭП является отделенной.");

                Log.Debug("Выполняется подписание");

                // The model combines the caller's arguments with provider-wide settings such as
                // SystemId, SignExts, VerifyOnlyGost and EnabledIcon; SignUsage is mapped from its
                // OID string by SignUsageHelper.
                var csModel = new CounterSignModel
                {
                    CryptoBase = _base,
                    ContentDescription = contentDescription,
                    ContentExtension = contentExtension,
                    ContentTitle = contentTitle,
                    Content = content,
                    ContentType = contentType,
                    Signature = signature,
                    SignatureType = signatureType,
                    SignatureNumber = signatureNumber,
                    SearchFile = searchFile,
                    SaveOnDisk = saveOnDisk,
                    SignFormat = SignCadesFormat.Bes,
                    SystemId = SystemId,
                    SignComment = signComment,
                    AddResourceId = addResourceId,
                    SignUsage = SignUsageHelper.GetValueByOid(signUsage),
                    OnlyGost = VerifyOnlyGost,
                    EnabledIcon = EnabledIcon,
                    SignExts = SignExts,
                    SignFileName = signFileName
                };

                // Raw bytes are attached after construction, using the possibly replaced
                // rawSignature.
                csModel.SetContentData(rawContent, rawSignature);

                // Declining the dialog returns a Warn result rather than an Error and nothing is
                // signed; the form is disposed either way.
                if (showWindowBefore)
                {
                    using(var form = new CryptoFormEx(csModel))
                    { 
                        if (form.ShowDialog() != DialogResult.OK)
                        {
                            var msg =
                                @"Пользователь отказался от выполнения операции добавления заверяющей ЭП";
                            Log.Warn(msg);
                            return new SelreRaResult(ResultType.Warn, msg, string.Empty);
                        }
                    }
                }

                // The model's own result, success or not, is returned unchanged.
                return csModel.Execute();
            }
            catch (Exception ex)
            {
                Log.Error(@"Ошибка при выполнении подписания", ex);
                return new SelreRaResult(ResultType.Error,
                    $"Ошибка при выполнении подписания: {ex.Message}", ex.Message);
            }
        }

        /// <summary>
        /// Выполнение операции "Множественное заверение ЭП"
        /// </summary>
        /// <param name="contents">Json-список TCryptoUIContentData</param>
        /// <param name="searchFile">Искать файлы</param>
        /// <param name="saveOnDisk">Сохранить подпись на диск</param>
        /// <param name="signFormat">Формат подписи</param>
        /// <param name="showWindowBefore">Показывать окно перед выполнением операции</param>
        /// <param name="signComment">Комментарий к подписи</param>
        /// <param name="addResourceId">Добавлять идентификатор ресурса к подписи</param>
        /// <param name="signUsage">Подписать / Завизировать / Представление</param>
        [UsedImplicitly]
        public SelreRaResult MultipleCounterSign(string contents, bool searchFile, bool saveOnDisk, int signFormat,
            bool showWindowBefore, string signComment, bool addResourceId, string signUsage)
        {
            // Every item is decoded and loaded before any is executed, so a failure while
            // preparing returns before anything is signed; once execution starts, a failing item
            // does not stop the rest.
            try
            {
                Log.Info("Выполняется множественное заверение ЭП");

                if (Log.IsDebugEnabled)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("Вызвана функция добавления заверяющей ЭП с параметрами")
                        .Append("contents : ").AppendLine(contents)
                        .Append("searchFile : ").AppendLine(searchFile.ToString())
                        .Append("signFormat : ").AppendLine(signFormat.ToString())
                        .Append("showWindowBefore : ").AppendLine(showWindowBefore.ToString())
                        .Append("signComment : ").AppendLine(signComment)
                        .Append("addResourceId : ").AppendLine(addResourceId.ToString())
                        .Append("signUsage : ").AppendLine(signUsage);

                    Log.Debug(sb.ToString());
                }

                var certResult = CheckValidAlgCertificate();
                if (certResult != null)
                {
                    return certResult;
                }

                // As in single countersign, the private key period is checked here as well.
                if (_hasActualPrivateKey.ResultType != ResultType.Success)
                {
                    Log.Error(_hasActualPrivateKey.Message);
                    return new SelreRaResult(ResultType.Error,
                        "Ошибка при выполнении подписания", _hasActualPrivateKey.Message);
                }

                Log.Debug(_base.NetSigner.SigningCert);

                // The integer format is parsed once and applied to every item's model.
                var newSignFormat = ParseSignFormat(signFormat);

                List<ContentItem> contentItems;
                try
                {
                    // Any deserialization exception becomes a single Error result for the whole
                    // call; the detail goes only to the log.
                    contentItems = DeserializeContentItem(contents);
                }
                catch (Exception error)
                {
                    Log.Error("Не удалось декодировать список файлов", error);
                    return new SelreRaResult(ResultType.Error, @"Не удалось декодировать список файлов", "");
                }

                // Models keep the input order, which also orders the dialog and the results array.
                var csModels = new List<ICryptoControlModel>(contentItems.Count);

                foreach (var contentItem in contentItems)
                {
                    var csModel = new CounterSignModel
                    {
                        CryptoBase = _base,
                        SearchFile = searchFile,
                        SaveOnDisk = saveOnDisk,
                        SignFormat = newSignFormat,
                        SystemId = SystemId,
                        SignComment = signComment,
                        AddResourceId = addResourceId,
                        SignUsage = SignUsageHelper.GetValueByOid(signUsage),
                        OnlyGost = VerifyOnlyGost,
                        EnabledIcon = EnabledIcon,
                        SignExts = SignExts
                    };
                    csModel.SetContentItem(contentItem);

                    // Loads this item's content and signature and resolves its signature file
                    // name; the first item that fails ends the whole call with that item's result,
                    // discarding models built so far.
                    var rawRes = LoadData(contentItem, searchFile, Cookies, SignExts, out var rawContent, out var rawSignature, out var signFileName);
                    if (rawRes.ResultType != ResultType.Success)
                    {
                        return rawRes;
                    }

                    csModel.SignFileName = signFileName;
                    csModel.SetContentData(rawContent, rawSignature);

                    csModels.Add(csModel);
                }

                // The dialog shows all prepared models at once; declining returns Warn and
                // executes none of them.
                if (showWindowBefore)
                {
                    using(var form = new MultipleCryptoForm(SelreRaOperationEnum.Sign, csModels))
                    { 
                        if (form.ShowDialog() != DialogResult.OK)
                        {
                            const string failedMessage = @"Пользователь отказался от выполнения операции ""Множественное заверение ЭП""";
                            Log.Warn(failedMessage);
                            return new SelreRaResult(ResultType.Warn, failedMessage, string.Empty);
                        }
                    }
                }

                var jArray = new JArray();
                var numberSuccess = 0;

                // Example: three items where the second fails give number_successful_operations 2,
                // a results array of three entries in input order, and one balloon tip naming the
                // failed item.
                foreach (var csModel in csModels)
                {
                    var result = csModel.Execute();

                    if (result.ResultType == ResultType.Success)
                    {
                        numberSuccess++;
                    }
                    else
                    {
                        // Всплывающее уведомление об ошибке
                        var message = $"{result.Message}\r\nИсточник: {csModel.ContentTitle}";

                        CryptoApiHelper.VisualDelegate.OnShowBaloonTip(Resources.CryptoApi_PluginTitle, message, ToolTipIcon.Error, 0);
                    }
                    
                    jArray.Add(SelreRaUtils.ResultToJson(result));
                }

                var jResult = new JObject
                {
                    ["number_successful_operations"] = numberSuccess,
                    ["results"] = jArray
                };

                // The call reports Success even if every item failed; the per-item outcome is only
                // in number_successful_operations and results.
                return new SelreRaResult(ResultType.Success, "Множественное заверение ЭП выполнено", jResult);
            }
            catch (Exception ex)
            {
                Log.Error(@"Ошибка при множественном заверение ЭП", ex);
                return new SelreRaResult(ResultType.Error, "Ошибка при множественном заверение ЭП", ex.Message);
            }
        }

#endregion

#region Static

        /// <summary>
        /// Builds a certificate signing request for the given subject DN and returns it
        /// base64-encoded; ProcessingParams rewrites most parameters in place through ref and
        /// returns true with errResult filled when they are invalid.
        /// </summary>
        public static SelreRaResult RequestCertificate(string dn, int keyUsage, string extendedKeyUsage, 
            string policies, string subjectSignTool, string provider, string signatureAlgorithm, string hashAlgorithm)
        {
            // An empty or whitespace DN is rejected before any parameter processing.
            if (string.IsNullOrWhiteSpace(dn))
            {
                const string errNullOfDn = "Имя владельца не задано!";
                Log.Error(errNullOfDn);
                return new SelreRaResult(ResultType.Error, errNullOfDn, string.Empty);
            }

            SelreRaResult errResult;
            var isError = RequestCertificateUtils.ProcessingParams(ref dn, ref keyUsage, ref extendedKeyUsage,
                ref policies, ref provider, signatureAlgorithm, ref hashAlgorithm, ref subjectSignTool, out errResult);

            if (isError)
                return errResult;

            try
            {
                var csr = RequestCertificateUtils.GenerateCsr(dn, provider, keyUsage, extendedKeyUsage, policies, subjectSignTool);

                Log.Info("Запрос сформирован, формирование ответа");

                // The request bytes are returned as base64 under the request property of a JSON
                // object.
                dynamic data = new JObject();
                data.request = Convert.ToBase64String(csr);

                return new SelreRaResult(0, "Запрос на сертификат успешно создан", data);

            }
            catch (Exception e)
            {
                Log.Error(@"Ошибка при формировании запроса на сертификат", e);
                // Exceptions from request generation become an Error result whose message appends
                // the exception text.
                return new SelreRaResult(ResultType.Error, @"Запрос на сертификат не был сформирован. " + e.Message, null);
            }
        }

        /// <summary>
        /// Serializes every provider record from ScrtUtils.ReadAllProviders with snake_case names,
        /// so a property called ProviderType would appear as provider_type, and wraps the array in
        /// a providers property.
        /// </summary>
        public static SelreRaResult EnumProviders()
        {
            try
            {
                Log.Info(@"Выполняется получение списка установленных криптопровайдеров");
                var jsonSerializer = new JsonSerializer
                {
                    ContractResolver = new DefaultContractResolver
                    {
                        NamingStrategy = new SnakeCaseNamingStrategy()
                    }
                };

                var result = new JObject(new JProperty(@"providers",
                    JArray.FromObject(ScrtUtils.ReadAllProviders(), jsonSerializer)));
                Log.Info(@"Получение списка установленных криптопровайдеров успешно выполнено");
                return new SelreRaResult(ResultType.Success, @"Получен список установленных криптопровайдеров", result);
            }
            catch (Exception ex)
            {
                Log.Error(@"Ошибка при получении списка установленных криптопровайдеров", ex);
                return new SelreRaResult(ResultType.Error, @"Ошибка при получении списка установленных криптопровайдеров", ex.Message);
            }
        }

        /// <summary>
        /// Decodes a base64 CRL, describes it as JSON (issuer, key, update times, URL) and writes
        /// it into targetPath as key plus .crl; a null key is taken from the CRL's
        /// AuthorityKeyIdentifier extension.
        /// </summary>
        public static SelreRaResult GetCrlData(string key, string saveFolder, string buf, string targetPath)
        {
            byte[] rawCrl;

            try
            {
                rawCrl = Convert.FromBase64String(buf);
            }
            catch (Exception ex)
            {
                const string err = @"Ошибка при декодировании crl.";
                Log.Error(err, ex);
                return new SelreRaResult(ResultType.Error, err, string.Empty);
            }

            var parser = new X509CrlParser();
            // ReadCrl returns null for data it does not recognise, which triggers the second
            // decoding attempt.
            var x509CrL = parser.ReadCrl(rawCrl);

            if (x509CrL == null)
            {
                Log.Info($@"Поступившие данные о CRL с ключом {key} не были распознаны корректно, необходимо повторное преобразование данных.");

                try
                {
                    // Handles input that was base64-encoded twice: the first decode yields base64
                    // text, read as UTF-8 and decoded again. A failure here is only logged,
                    // leaving x509CrL null for the check below.
                    var newRawCrl = Convert.FromBase64String(Encoding.UTF8.GetString(rawCrl));
                    x509CrL = parser.ReadCrl(newRawCrl);
                }
                catch (Exception error)
                {
                    Log.Error($@"Данные с ключом {key} не являются crl.", error);
                }
            }

            if (x509CrL == null)
            {
                const string error = @"Ошибка при чтении данных о CRL. Скорее всего файл не является CRL";
                Log.Error(error);
                var result = new SelreRaResult
                {
                    ResultType = ResultType.Error,
                    Message = error
                };
                return result;
            }

            if (key == null)
            {
                // The key identifier bytes are turned into a string with its spaces removed,
                // giving the compact identifier that also names the file.
                key = SelreRaUtils.ByteArrayToString(AuthorityKeyIdentifier
                        .GetInstance(Asn1Object.FromByteArray(x509CrL.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier)
                            .GetOctets()))
                        .GetKeyIdentifier()).Replace(" ", string.Empty);
            }

            dynamic item = new JObject();

            item.Issuer = string.Join(", ", SelreRaElemToString.X509NameToString(x509CrL.IssuerDN).ToArray());
            item.AuthorityKeyIdentifier = key;
            // Both update times use the same fixed pattern; the trailing Z is written as a literal
            // character.
            item.ThisUpdate = x509CrL.ThisUpdate.ToString("yyyy-MM-ddTHH:mm:ssZ");
            item.NextUpdate = x509CrL.NextUpdate.Value.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Url is built from saveFolder with a forward slash, independently of the local path
            // where the file is written.
            item.Url = saveFolder + @"/" + key + ".crl";

            // key can come from the caller, so the combined path is checked before writing; a key
            // such as ../x would resolve outside targetPath and be rejected.
            var crlFilePath = Path.Combine(targetPath, key + @".crl");
            if (!IsInsideFolder(targetPath, crlFilePath))
            {
                var pathError = $@"Недопустимый ключ CRL: {key}";
                Log.Error(pathError);
                return new SelreRaResult(ResultType.Error, pathError, string.Empty);
            }

            // Any existing file with the same key is overwritten.
            File.WriteAllBytes(crlFilePath, rawCrl);

            var crlResult = new SelreRaResult { ResultType = ResultType.Success };

            crlResult.SetData(item);

            return crlResult;
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath and compared as a case-insensitive prefix.
        /// The added separator stops a sibling folder that shares the prefix: with folder C:\crl
        /// the base becomes C:\crl\, so C:\crl2\a.crl fails while C:\crl\a.crl passes. An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns all values of the attribute with the given OID from a distinguished name string,
        /// one entry per occurrence; missing input gives an empty array with Success. The string is
        /// parsed by X500DistinguishedName and its DER bytes re-read by BouncyCastle's X509Name.
        /// </summary>
        public static SelreRaResult GetX509NameValueList(string x509Name, string oid)
        {
            var arr = new JArray();

            if (string.IsNullOrEmpty(x509Name) || string.IsNullOrEmpty(oid))
            {
                return new SelreRaResult(ResultType.Success, string.Empty, arr);
            }

            var arrX509 = X509Name.GetInstance(
                Asn1Object.FromByteArray(new X500DistinguishedName(x509Name).RawData));

            foreach (var itm in arrX509.GetValueList(new DerObjectIdentifier(oid)))
            {
                arr.Add(itm);
            }

            return new SelreRaResult(ResultType.Success, string.Empty, arr);
        }

        /// <summary>
        /// Reports paths and versions of the trust list and qualified config as nested tsl and
        /// config objects; a blank path is replaced with a not-found text, while versions and the
        /// date are passed through as returned.
        /// </summary>
        public static dynamic GetResourceInfo()
        {
            dynamic config = new JObject();

            config.tsl = new JObject();

            var tslPath = TslList.GetTslPath();

            config.tsl.path = !string.IsNullOrWhiteSpace(tslPath) ? tslPath : @"Файл не найден";
            config.tsl.version = TslList.GetTslVersion();
            config.tsl.date = TslList.GetTslDate();

            config.config = new JObject();

            var configPath = QualifiedConfig.GetPath();

            config.config.path = !string.IsNullOrWhiteSpace(configPath) ? configPath : @"Файл не найден";
            config.config.version = QualifiedConfig.GetVersion();

            return config;
        }

        /// <summary>
        /// Opens the current user's intermediate certification authorities store read-only and has
        /// ScrtUtils export its CRLs to outputFolder; the using block closes the store even if the
        /// export throws.
        /// </summary>
        public static void ExportCrlFromStore(string outputFolder)
        {
            using (var store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);

                ScrtUtils.ExportCrlFromStore(store, outputFolder);
            }
        }

#endregion
    }
}
