#region

using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using SelreRa.Attorney;
using log4net;
using Newtonsoft.Json.Linq;

#endregion

namespace SelreRa.CryptoApiProvider
{
    public partial class VipNetServiceProxy: ICloudServiceProxy
    {
        /// <summary>
        /// Logs under the CryptoLogger type, so entries share that logger's name and configuration
        /// instead of this proxy's.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// Maps the service's algorithm names to GOST object identifiers. Keys must match the
        /// service's spelling exactly, case included.
        /// </summary>
        private static Dictionary<string, string> _vipNetAlgNameToOid = new Dictionary<string, string>()
        {
            {"GostR3410_2001", "1.2.643.2.2.19"},
            {"GostR3410_2012_256", "1.2.643.7.1.1.1.1"},
            {"GostR3410_2012_512", "1.2.643.7.1.1.1.2"},
        };

        /// <summary>
        /// Readable titles keyed by the same names as the OID map. Add a new algorithm to both maps
        /// together.
        /// </summary>
        private static Dictionary<string, string> _vipNetAlgNameToName = new Dictionary<string, string>()
        {
            {"GostR3410_2001", "ГОСТ Р 34.10-2001"},
            {"GostR3410_2012_256", "ГОСТ Р 34.10-2012 (ГОСТ 34.10-2018) 256 бит"},
            {"GostR3410_2012_512", "ГОСТ Р 34.10-2012 (ГОСТ 34.10-2018) 512 бит"},
        };
    }
}
