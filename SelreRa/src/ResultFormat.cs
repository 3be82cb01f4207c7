using System;

namespace SelreRa
{
    /// <summary>
    /// ShortJson is zero, so it is what remains with no bit set, and HasFlag(ShortJson) is always
    /// true.
    /// </summary>
    [Flags]
    enum ResultFormat
    {
        /// <summary>
        /// Краткий результат в формате JSON.
        /// </summary>
        ShortJson = 0,

        /// <summary>
        /// JSON-результат с информацией о подписи.
        /// </summary>
        FullSignInfo = 0x01,

        /// <summary>
        /// JSON-результат с полной информацией о подписи и сертификате.
        /// </summary>
        FullCertInfo = 0x02,

        /// <summary>
        /// Представление входных данных, результата, действий в HTML-формате.
        /// </summary>
        Html = 0x04,
        /// <summary>
        /// Part of FullHtml, which totals 0x0F, that is 15.
        /// </summary>
        Crlinfo = 0x08,

        /// <summary>
        /// Полный результат действия в формате HTML.
        /// </summary>
        FullHtml = Html | FullSignInfo | FullCertInfo | Crlinfo
    }
}
