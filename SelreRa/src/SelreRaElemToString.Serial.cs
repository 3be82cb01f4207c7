using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Date;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using System;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        /// <summary>
        /// Null serial is not handled.
        /// </summary>
        public static string SerialToHexString(BigInteger serial)
        {
            // ToByteArray is signed big-endian, so a serial whose top bit is set gains a leading
            // "00"; zero gives "00".
            return Hex.ToHexString(serial.ToByteArray()).ToUpper();
        }
    }
}
