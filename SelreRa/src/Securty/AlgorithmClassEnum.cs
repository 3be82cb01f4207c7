/*
 * Classifies algorithms by role. Unknown is 0, so default values read as Unknown.
 */
namespace SelreRa.Securty
{
    public enum AlgorithmClassEnum
    {
        Encrypt = 1,
        Hash = 2,
        Exchange = 3,
        Signature = 4,
        Unknown = 0
    }
}
