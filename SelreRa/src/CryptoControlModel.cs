/*
 * Enumerations for check category and kind, error severity, legal status, object type and result
 * kind. Most of them have explicit values.
 */
namespace SelreRa
{
    internal enum CheckCategory
    {
        /// <summary>
        /// No member has value 0, so default(CheckCategory) is an unnamed value. CheckKind likewise
        /// skips 1.
        /// </summary>
        UnknownCheckCategory = -1,

        Fsb = 1,
        Mincom = 2
    }

    enum CheckKind
    {
        UnknownCheckKind = -1,

        FieldLength = 0,
        FieldRequired = 2,
        FieldFormat = 3
    }

    enum ErrorType
    {
        Warning = 0,
        Error = 1
    }

    enum LegalStatus
    {
        Legal = 1,
        Individual,
        AnyLegalStatus
    }

    public enum ObjectType
    {
        Unknown = 0,
        Issuer,
        Subject,
        AnyObjectType
    }

    public enum ResultType
    {
        Error = -1,
        Success = 0,
        Warn = 1,
        Info = 2
    }
}
