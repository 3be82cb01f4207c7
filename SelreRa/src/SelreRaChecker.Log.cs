namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Logs under the CryptoLogger type, the same logger the signer and the verify controls
        /// use.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CryptoLogger));
    }
}
