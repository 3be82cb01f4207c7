/*
 * Sends an RFC 3161 time-stamp request through the base client and parses the reply. Query builds
 * the request from a value that CalcHash derives from the caller's bytes, using the OID given to
 * the constructor. It then posts the DER encoding and wraps the returned bytes in a
 * TimeStampResponse.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace SelreRa
{
    public class TspClient : WebClient
    {
        private string _tspHashAlgoritmOid;

        /// <summary>
        /// Клиент TSP
        /// </summary>
        /// <param name="url">услуга штампов времени</param>
        public TspClient(string url, string tspHashAlgoritmOid)
            : base(url)
        {
            _tspHashAlgoritmOid = tspHashAlgoritmOid;
        }

        public TimeStampResponse Query(byte[] msgDigest, BigInteger nonce, bool certReq)
        {

            CryptoLogger.Log.Debug("Запрос " + this);

            var tsReqGen = new TimeStampRequestGenerator();
            // The same OID both drives CalcHash and names the imprint algorithm in the request, so
            // the two always agree.
            var hash = CryptoCadesSigner.CalcHash(new DerObjectIdentifier(_tspHashAlgoritmOid), msgDigest);

            // Asks the time-stamping authority to include its certificate in the response when
            // certReq is true.
            tsReqGen.SetCertReq(certReq);

            var req = tsReqGen.Generate(_tspHashAlgoritmOid, hash, nonce);
            var encReq = req.GetEncoded();

            // The whole reply is copied into memory before parsing, and the stream is closed only
            // after the response object is built.
            var stream = Request(encReq, "application/timestamp-query");

            byte[] respBuf;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                respBuf = ms.ToArray();
            }
            var timeStampResponse = new TimeStampResponse(respBuf);
            stream.Close();

            // A rejected request is only logged; the response is still returned, so callers must
            // check its status.
            if (timeStampResponse.GetFailInfo() != null)
            {
                CryptoLogger.Log.Error("FailInfo IntValue : " + ((DerBitString)timeStampResponse.GetFailInfo()).IntValue);
            }

            return timeStampResponse;
        }
    }
}
