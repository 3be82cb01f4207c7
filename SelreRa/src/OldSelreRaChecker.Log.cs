#region

using log4net;

#endregion

namespace SelreRa
{
    internal partial class OldSelreRaChecker
    {
        /// <summary>
        /// Named after CryptoLogger, not this class, so output follows that logger's configuration.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
    }
}
