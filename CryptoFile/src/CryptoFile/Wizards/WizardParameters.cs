namespace CryptoFile.Wizards
{
    using System.Collections.Generic;

    using static CrPluginAPI.CrPlugin;

    /// <summary>
    /// Pairs a parameters builder with the settings collected so far, keyed by cryptographic
    /// operation and then by setting name.
    /// </summary>
    public class WizardParameters
    {
        public ParametersBuilder Builder { get; private set; }
        public Dictionary<SelreRaOperationEnum, Dictionary<string, string>> Parameters { get; private set; }

        public WizardParameters(ParametersBuilder builder, Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters)
        {
            this.Builder = builder;
            this.Parameters = parameters;
        }
    }
}
