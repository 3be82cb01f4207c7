using System;
using System.ComponentModel;

namespace SelreRa
{
    /// <summary>
    /// Enum типа подписи формата CAdES.
    /// </summary>
    public enum SignCadesFormat
    {
        /// <summary>
        /// CAdES-BES базовый формат электронной подписи.
        /// </summary>
        [Description("CAdES-BES")]
        Bes = 0,

        /// <summary>
        /// CAdES-T формат с меткой доверенного времени.
        /// </summary>
        [Description("CAdES-T")]
        T = 1,

        /// <summary>
        /// CAdES-C расширенный вариант подписи с включением справок о статусе сертификата.
        /// </summary>
        [Description("CAdES-C")]
        C = 3,

        /// <summary>
        /// CAdES-X Type 1 расширенный вариант подписи с включением меток доверенного времени.
        /// </summary>
        [Description("CAdES-X Type 1")]
        XType1 = 7,

        /// <summary>
        /// CAdES-Xlong Type 1 расширенный вариант подписи с включением меток доверенного времени и справок о статусе сертификата.
        /// </summary>
        [Description("CAdES-X Long Type 1")]
        XLongType1 = 23
    }

    /// <summary>
    /// Набор флагов формата подписи CAdES.
    /// </summary>
    [Flags]
    public enum SignCadesFlags
    {
        /// <summary>
        /// Флаги не установлены.
        /// </summary>
        None = 0,

        /// <summary>
        /// Вносить в подписываемое сообщение метку доверенного времени (CAdES-T).
        /// </summary>
        TspSign = 0x1,

        /// <summary>
        /// Включать в подписываемое сообщение все необходимые сертификаты цепочки.
        /// </summary>
        CompleteReference = 0x2,

        /// <summary>
        /// Together with TspSign and CompleteReference this gives 7, the value of
        /// SignCadesFormat.XType1; SignCadesFormat.C is 3, TspSign | CompleteReference.
        /// </summary>
        TspData = 0x4,

        /// <summary>
        /// No SignCadesFormat value contains this bit: XLongType1 is 23, which is 0x1 | 0x2 | 0x4 |
        /// 0x10.
        /// </summary>
        TspReference = 0x8,

        /// <summary>
        /// Вносить в неподписанные атрибуты подписываемого сообщения tspToken (CAdES-T), full-chain-certificates (CAdES-С), full-crls (CAdES-X Type 1).
        /// </summary>
        CompleteValues = 0x10
    }
}
