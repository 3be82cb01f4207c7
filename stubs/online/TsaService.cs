// STAND-IN for a time-stamp authority (RFC 3161, POST application/timestamp-query at /tsp): answers each request
// with a token over its message imprint, signed with the test TSA certificate (critical EKU timeStamping).
using System;
using System.Collections;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace OnlineServices
{
    public class TsaService
    {
        private readonly TimeStampResponseGenerator _generator;
        private long _serial;

        public TsaService(X509Certificate cert, AsymmetricKeyParameter key, X509Certificate ca)
        {
            var tokens = new TimeStampTokenGenerator(key, cert, TspAlgorithms.Sha256, "1.2.643.2.2.38.4");
            tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection",
                new X509CollectionStoreParameters(new ArrayList { cert, ca })));
            _generator = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);
        }

        public byte[] Answer(byte[] request)
        {
            lock (this)
                return _generator.Generate(new TimeStampRequest(request), BigInteger.ValueOf(++_serial), DateTime.UtcNow).GetEncoded();
        }
    }
}
