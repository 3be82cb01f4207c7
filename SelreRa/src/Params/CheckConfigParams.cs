using SelreRa.qualified;

namespace SelreRa.Params
{
    /// <summary>
    /// Settings for checking certificates. The revocation and verification values are kept as raw
    /// integers and passed on without checks.
    /// </summary>
    public class CheckConfigParams
    {
        public readonly int RevocationFlag;
        public readonly int RevocationMode;
        public readonly int VerificationFlag;
        public readonly string ExtendedKeyUsages;
        public readonly string Policies;
        public readonly QualifiedMode CheckQualifiedMode;
        public readonly bool ForceInit;
        public readonly bool FinalResult;
        public readonly bool DisableVerifyCades;

        /// <summary>
        /// The cloud signing settings can be changed after construction, unlike the readonly check
        /// settings above.
        /// </summary>
        public bool UseCloudSign { get; set; }
        public string CloudSignServerUrl { get; set; }
        public string CloudSignServerLogin { get; set; }
        public string CloudSignServerPassword { get; set; }


        /// <summary>
        /// Stores the arguments as given, with no checks; null strings are kept as null.
        /// </summary>
        public CheckConfigParams(int revocationFlag, int revocationMode, int verificationFlag, string extendedKeyUsages,
            string policies, QualifiedMode checkQualifiedMode, bool forceInit, bool finalResult, bool disableVerifyCades)
        {
            RevocationFlag = revocationFlag;
            RevocationMode = revocationMode;
            VerificationFlag = verificationFlag;
            ExtendedKeyUsages = extendedKeyUsages;
            Policies = policies;
            CheckQualifiedMode = checkQualifiedMode;
            ForceInit = forceInit;
            FinalResult = finalResult;
            DisableVerifyCades = disableVerifyCades;

        }
    }
}
