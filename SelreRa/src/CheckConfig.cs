using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelreRa.Params;
using SelreRa.qualified;
using SelreRa.utils;
using log4net;

namespace SelreRa
{
    public class CheckConfig
    {
        /// <summary>
        /// These flags are always added to any non-zero requested verification flag; the caller
        /// cannot remove them through ConvertVerificationFlag.
        /// </summary>
        private const X509VerificationFlags LockedVerificationFlags =
            X509VerificationFlags.IgnoreCtlNotTimeValid
            | X509VerificationFlags.IgnoreNotTimeNested |
            X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;

        /// <summary>
        /// Only these bits survive from a requested verification flag; every other requested bit is
        /// dropped with a warning.
        /// </summary>
        private const X509VerificationFlags AlowedVerificationFlags =
            X509VerificationFlags.IgnoreInvalidBasicConstraints |
            X509VerificationFlags.IgnoreWrongUsage |
            X509VerificationFlags.IgnoreInvalidName |
            X509VerificationFlags.IgnoreInvalidPolicy;

        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// State is static, so every instance shares and overwrites the same revocation and
        /// verification settings.
        /// </summary>
        private static X509RevocationFlag _revocationFlag = X509RevocationFlag.EntireChain;
        private static X509RevocationMode _revocationMode = X509RevocationMode.Offline;
        private static X509VerificationFlags _verificationFlags = X509VerificationFlags.NoFlag;

        public CheckConfig()
        {
        }

        public CheckConfig(X509RevocationFlag revFlag, X509RevocationMode revMode)
        {
            _revocationFlag = revFlag;
            _revocationMode = revMode;
            // Replaces any earlier verification flags with the locked set, even when a later step
            // leaves them unchanged.
            _verificationFlags = LockedVerificationFlags;
        }

        public CheckConfig(CheckConfigParams checkConfigParams)
            : this(SelreRaUtils.RevFlagFromInt(checkConfigParams.RevocationFlag),
                SelreRaUtils.RevModeFromInt(checkConfigParams.RevocationMode))
        {
            ExtendedKeyUsages = checkConfigParams.ExtendedKeyUsages;
            Policies = checkConfigParams.Policies;
            CheckQualifiedMode = checkConfigParams.CheckQualifiedMode;
            DisableVerifyCades = checkConfigParams.DisableVerifyCades;

            // Disabling the qualified check forces FinalResult to false regardless of the
            // requested value.
            if (CheckQualifiedMode == QualifiedMode.Disable)
            {
                FinalResult = false;
                Log.Warn("Проверка КЭП не будет выполняться в рамках этой сессии, значение флага " +
                         "finalResult принудительно установлено в false.");
            }
            else
            {
                FinalResult = checkConfigParams.FinalResult;
            }

            // Zero is compared on the raw integer before conversion; NoCheck is kept only for a
            // forced session, otherwise Offline replaces it.
            if (checkConfigParams.RevocationMode == 0) //X509RevocationMode.NoCheck
            {
                if (checkConfigParams.ForceInit)
                {
                    Log.WarnFormat("Инициализация форсированной сессии, значение revocationMode = 0");
                }
                else
                {
                    Log.WarnFormat("Невозможно использовать значение {0} для флага revocationMode, " +
                                   "будет устанолено значение пол умолчанию - {1}", (X509RevocationMode)checkConfigParams.RevocationMode, X509RevocationMode.Offline);
                    _revocationMode = X509RevocationMode.Offline;
                }
            }

            // Revocation must cover more than the end certificate; EndCertificateOnly is raised to
            // EntireChain.
            if (_revocationFlag == X509RevocationFlag.EndCertificateOnly)
            {
                Log.WarnFormat
                    ("Невозможно установить значение флага revocationFlag в {0}, будет установлено значение по умолчанию - {1}.",
                        X509RevocationFlag.EndCertificateOnly, X509RevocationFlag.EntireChain);
                _revocationFlag = X509RevocationFlag.EntireChain;
            }

            Log.Info
                (string.Format("Получено значение флага для проверки сертификата:{0}.",
                    (X509VerificationFlags)checkConfigParams.VerificationFlag));

            // Zero or negative values skip conversion and keep the locked flags set by the chained
            // constructor.
            if (checkConfigParams.VerificationFlag > 0)
            {
                ConvertVerificationFlag(checkConfigParams.VerificationFlag);
            }
            else
            {
                Log.InfoFormat("Конечное значение флага проверки:{0}", _verificationFlags);
            }
        }

        public bool FinalResult { get; set; }
        public bool DisableVerifyCades { get; set; }
        public X509RevocationFlag RevocationFlag => _revocationFlag;

        public X509RevocationMode RevocationMode => _revocationMode;

        public X509VerificationFlags VerificationFlags => _verificationFlags;



        public string ExtendedKeyUsages { get; set; }

        public string Policies { get; set; }

        public QualifiedMode CheckQualifiedMode { get; set; }

        /// <summary>
        /// Result is the locked set plus the allowed subset of the request. For example, a request
        /// of IgnoreWrongUsage plus IgnoreCtlSignerTimeValid yields the locked set plus
        /// IgnoreWrongUsage only.
        /// </summary>
        private static void ConvertVerificationFlag(int verificationFlag)
        {
            Log.Info("Необходимо произвести преобразование значения флага.");

            var newVerificationFlag = (X509VerificationFlags)(verificationFlag & (int)AlowedVerificationFlags);
            Log.Info(string.Format("Значение флага после преобразования: {0}.", newVerificationFlag));

            _verificationFlags = LockedVerificationFlags | newVerificationFlag;
            // Warns only when filtering or adding locked bits changed the requested value.
            if ((int)_verificationFlags != verificationFlag)
            {
                Log.WarnFormat("Конечное значение флага проверки:{0}", _verificationFlags);
            }
        }

        /// <summary>
        /// Hides object.ToString and returns a builder, so string formatting of a CheckConfig does
        /// not call this method.
        /// </summary>
        public StringBuilder ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Условия проверки сертификатов: ");
            builder.AppendLine();
            builder.AppendFormat("RevocationFlag: {0}", RevocationFlag);
            builder.AppendLine();
            builder.AppendFormat("RevocationMode: {0}", RevocationMode);
            builder.AppendLine();
            builder.AppendFormat("VerificationFlag: {0}", VerificationFlags);
            builder.AppendLine();
            builder.AppendFormat("ExtendedKeyUsages: {0}", ExtendedKeyUsages);
            builder.AppendLine();
            builder.AppendFormat("Policies: {0}", Policies);
            builder.AppendLine();
            builder.AppendFormat("Режим проверки КЭП: {0}", CheckQualifiedMode);
            return builder;
        }
    }
}
