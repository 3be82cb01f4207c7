// STAND-IN for an OCSP responder (RFC 6960, POST application/ocsp-request at /ocsp): looks up each requested
// certificate of the test CA in the CA's openssl database (index.txt: V = good, R = revoked, unknown serial = unknown)
// and signs the answer with the responder's key (its certificate from the CA: EKU OCSPSigning, ocsp-nocheck).
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace OnlineServices
{
    public class OcspService
    {
        private readonly X509Certificate _ca;
        private readonly X509Certificate _responder;
        private readonly AsymmetricKeyParameter _key;
        private readonly string _index;

        public OcspService(X509Certificate ca, X509Certificate responder, AsymmetricKeyParameter key, string index)
        {
            _ca = ca;
            _responder = responder;
            _key = key;
            _index = index;
        }

        public byte[] Answer(byte[] body)
        {
            var request = new OcspReq(body);
            var basic = new BasicOcspRespGenerator(new RespID(_responder.SubjectDN));
            var now = DateTime.UtcNow;
            foreach (var one in request.GetRequestList())
            {
                var id = one.GetCertID();
                basic.AddResponse(id, id.MatchesIssuer(_ca) ? Status(id.SerialNumber) : new UnknownStatus(), now, now.AddDays(1), null);
            }
            var signed = basic.Generate("SHA256WITHRSA", _key, new[] { _responder, _ca }, now);
            return new OCSPRespGenerator().Generate(OcspRespStatus.Successful, signed).GetEncoded();
        }

        // index.txt lines: status \t expiry \t revocation date[,reason] \t serial (hex) \t file \t subject
        private CertificateStatus Status(BigInteger serial)
        {
            var line = File.ReadAllLines(_index).Select(l => l.Split('\t'))
                .FirstOrDefault(f => f.Length > 3 && new BigInteger(f[3], 16).Equals(serial));
            if (line == null)
                return new UnknownStatus();
            if (line[0] == "R")
                return new RevokedStatus(DateTime.ParseExact(line[2].Split(',')[0], "yyMMddHHmmss'Z'",
                    System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime(), 0);
            return CertificateStatus.Good;
        }
    }
}
