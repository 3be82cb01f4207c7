namespace SelreRa.Enums
{
    /// <summary>
    /// SetNew is zero, so an unset choice means SetNew.
    /// </summary>
    public enum DefaultCertificateChoice
    {
        /// <summary>
        /// Установить новый
        /// </summary>
        SetNew,

        /// <summary>
        /// Блокировать
        /// </summary>
        BlockInit,

        /// <summary>
        /// Игнорировать
        /// </summary>
        Ignore
    }
}
