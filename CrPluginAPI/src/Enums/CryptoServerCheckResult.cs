namespace CrPluginAPI.Enums
{
    /// <summary>
    /// Outcome of validating a signed server response; members have no explicit values, so their
    /// order sets their numbers.
    /// </summary>
    public enum CryptoServerCheckResult
    {
        /// <summary>
        /// Проверка прошла успешно
        /// </summary>
        Success,

        /// <summary>
        /// Проверка подписи прошла неуспешно.
        /// </summary>
        FailSignature,

        /// <summary>
        /// Проверка сертификата прошла неуспешно.
        /// </summary>
        FailCertificate,

        /// <summary>
        /// В полученном ответе отсутствует подпись.
        /// </summary>
        NoSignature,

         /// <summary>
         /// No summary here; the name is the only description.
         /// </summary>
         NoCryptoServer,

         /// <summary>
         /// В Base64 имеются ошибки.
         /// </summary>
        BadB64,

        /// <summary>
        /// CommonName сертификата подписавшего не соответствует.
        /// </summary>
        BadCommonName
    }
}
