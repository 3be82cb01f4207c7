/*
 * Check result codes and modes. CheckSumReturn gives failures negative values and Ok zero.
 */
namespace SelreRa.qualified
{
    public enum CheckSumReturn
    {
        WrongChar = -3,
        WrongLength = -2,
        WrongSum = -1,
        Ok = 0
    }

    public enum QualifiedMode
    {
        /// <summary>
        /// Inactive and Disable share NoCheck's value 0, so they compare equal, and ToString on 0
        /// may print any of the three names.
        /// </summary>
        NoCheck,
        Fsb,
        MinKom,
        Inactive = NoCheck,
        Disable = NoCheck
    }

    enum CheckType
    {
        Tsl,
        Field,
        Name,
        Extension
    }

    enum SignToolFields
    {
        SignToolField,
        CaToolField,
        SignToolCertField,
        CaToolCertField
    }
}
