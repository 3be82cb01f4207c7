namespace SelreRa.models
{
    /// <summary>Что включать в результат проверки подписи (флаги ResultFormat).</summary>
    public enum SignProfiveResultFormat
    {
        CPRF_SIGN_ATTRIBUTES = 0x01,
        CPRF_CHAIN_WITH_REVOCATION = 0x02,
        CPRF_CHECK_CERT_STATUS = 0x08
    }

    /// <summary>Результат математической проверки подписи.</summary>
    public enum CryptoVerifyMessageResult
    {
        CV_ERROR = -1,
        CV_OK = 0
    }
}
