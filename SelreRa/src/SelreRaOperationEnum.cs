/*
 * Names each SelreRaResult-returning operation of ICryptoApiProvider except IsAttachedSignature.
 * Each member has a Russian display label in a DescriptionAttribute, which can be read through
 * reflection.
 */
using System;
using System.ComponentModel;

namespace SelreRa
{
    [Flags]
    public enum SelreRaOperationEnum
    {
        /// <summary>
        /// Unknown is 0, so default(SelreRaOperationEnum) and any unset field read as Unknown.
        /// </summary>
        [Description("Операция не определена")]
        Unknown = 0,

        /// <summary>
        /// Members after Unknown take consecutive implicit values, from Sign as 1 to
        /// MultipleCounterSign as 20. Inserting or reordering members therefore changes the stored
        /// number of every later member.
        /// </summary>
        [Description("Создание ЭП")]
        Sign,

        [Description("Проверка ЭП")]
        Verify,

        [Description("Шифрование")]
        Encrypt,

        [Description("Расшифрование")]
        Decrypt,

        [Description("Создание ЭП в формате XMLDsig")]
        SignXml,

        [Description("Создание ЭП в формате XMLDsig СМЭВ")]
        SignXmlSmev,

        [Description("Проверка ЭП формата XMLDSig")]
        VerifyXml,

        [Description("Создание ЭП и шифрование")]
        SignEncrypt,

        [Description("Расшифрование и проверка ЭП")]
        DecryptVerify,

        [Description("Получение информации о текущем сертификате")]
        CurrentCertificate,

        [Description("Вычисление хэша")]
        CalcHash,

        [Description("Проверка значения хэша")]
        VerifyHash,

        [Description("Добавление заверяющей ЭП")]
        CounterSign,

        [Description("Множественное создание ЭП")]
        MultipleSign,

        [Description("Множественная проверка ЭП")]
        MultipleVerify,

        [Description("Множественное создание ЭП в формате XMLDsig")]
        MultipleSignXml,

        [Description("Множественная проверка ЭП в формате XMLDsig")]
        MultipleVerifyXml,

        [Description("Множественное шифрование")]
        MultipleEncrypt,

        [Description("Множественное расшифрование")]
        MultipleDecrypt,

        [Description("Множественное добавление заверяющей ЭП")]
        MultipleCounterSign
    }
}
