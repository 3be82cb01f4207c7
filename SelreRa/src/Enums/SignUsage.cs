/*
 * Signature usage kinds. Each non-zero member carries an Oid and a TextValue attribute.
 */
namespace SelreRa.Enums
{
    public enum SignUsage
    {
        /// <summary>
        /// NoUsage has no attributes. For the other members, the OID's last arc is the enum value
        /// minus one: Approved is 6, and its OID ends in .5.
        /// </summary>
        NoUsage = 0,

        [Oid("1.2.643.6.3.1.0")]
        [TextValue("Создание")]
        Formation,

        [Oid("1.2.643.6.3.1.1")]
        [TextValue("Исправлено")]
        Corrected,

        [Oid("1.2.643.6.3.1.2")]
        [TextValue("Ознакомлен")]
        AwareOf,

        [Oid("1.2.643.6.3.1.3")]
        [TextValue("Согласовано")]
        Agreed,

        [Oid("1.2.643.6.3.1.4")]
        [TextValue("Подписано")]
        Signed,

        [Oid("1.2.643.6.3.1.5")]
        [TextValue("Утверждено")]
        Approved
    }
}
