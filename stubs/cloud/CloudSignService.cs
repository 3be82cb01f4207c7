// Stand-in for the cloud signing service (VipNet PKI Service REST API, not available here) that SelreRa's
// VipNetServiceProxy calls: only the endpoints the proxy calls, on 127.0.0.1, doing the real work with test keys it
// makes at start (BouncyCastle: an RSA test CA and two RSA certificates with keys per user).
// Usage: CloudSignService.exe <port> <login>:<password> [<login>:<password> ...]; prints "ready <url>" when listening.
// Login: POST /api/login {login,password} sets the "token" and "XSRF-TOKEN" cookies; later requests must carry the
// token cookie and the X-XSRF-TOKEN header (else 403). A wrong password answers error_type 2, the second one in a row
// 3 (last attempt), the third and every login for LockSeconds after it 4 (temporarily blocked).
// XML: the SMEV transform is done as exclusive c14n.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace CloudSignService
{
    internal class ServiceException : Exception
    {
        public readonly int Status;
        public ServiceException(int status, string message) : base(message) { Status = status; }
    }

    internal class CloudCert
    {
        public long Id;
        public BcCertificate Cert;
        public AsymmetricKeyParameter Key;
    }

    internal class User
    {
        public string Password;
        public List<CloudCert> Certs = new List<CloudCert>();
        public int Failures;
        public DateTime LockedUntil;
    }

    internal static class Program
    {
        private const int LockSeconds = 5;
        private static readonly SecureRandom Random = new SecureRandom();
        private static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        // token cookie -> (login, XSRF token)
        private static readonly Dictionary<string, Tuple<string, string>> Sessions = new Dictionary<string, Tuple<string, string>>();
        private static BcCertificate _ca;
        private static AsymmetricKeyParameter _caKey;
        private static long _nextId = 1;

        private static int Main(string[] args)
        {
            var caKeys = NewKeys();
            _caKey = caKeys.Private;
            var caName = new X509Name("CN=Cloud Test CA, O=Cloud Sign Stand-in, C=RU");
            _ca = Issue(caName, caKeys.Public, 0x5A000000, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(5), true);
            foreach (var pair in args.Skip(1).Select(a => a.Split(new[] { ':' }, 2)))
            {
                var user = new User { Password = pair[1] };
                for (var i = 1; i <= 2; i++)
                {
                    var keys = NewKeys();
                    var id = _nextId++;
                    var name = new X509Name($"CN=Cloud User {pair[0]} {i}, O=Cloud Sign Stand-in, C=RU");
                    user.Certs.Add(new CloudCert { Id = id, Key = keys.Private,
                        Cert = Issue(name, keys.Public, 0x5A000000 + id, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1), false) });
                }
                Users[pair[0]] = user;
            }

            var url = $"http://127.0.0.1:{args[0]}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("ready " + url);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    var status = (e as ServiceException)?.Status ?? 500;
                    Console.WriteLine($"{context.Request.Url.AbsolutePath}: {status} {e.Message}");
                    Reply(context, status, Encoding.UTF8.GetBytes(e.Message), "text/plain; charset=utf-8");
                }
            }
        }

        private static AsymmetricCipherKeyPair NewKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 2048));
            return generator.GenerateKeyPair();
        }

        private static BcCertificate Issue(X509Name subject, AsymmetricKeyParameter publicKey, long serial, DateTime from, DateTime to, bool ca)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(serial));
            generator.SetIssuerDN(ca ? subject : _ca.SubjectDN);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(from);
            generator.SetNotAfter(to);
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ca ? KeyUsage.KeyCertSign | KeyUsage.CrlSign
                : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment));
            if (!ca)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPEmailProtection, KeyPurposeID.IdKPClientAuth));
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", _caKey, Random));
        }

        private static void Reply(HttpListenerContext context, int status, byte[] body, string type)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static void Json(HttpListenerContext context, JToken json) =>
            Reply(context, 200, Encoding.UTF8.GetBytes(json.ToString()), "application/json; charset=utf-8");

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/').Skip(2).ToArray(); // /api/<...>
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            if (path.Length == 1 && path[0] == "login")
            {
                Login(context, JObject.Parse(Encoding.UTF8.GetString(body)));
                return;
            }

            var token = request.Cookies["token"]?.Value;
            if (token == null || !Sessions.TryGetValue(token, out var session) || request.Headers["X-XSRF-TOKEN"] != session.Item2)
                throw new ServiceException(403, "Требуется аутентификация");
            var user = Users[session.Item1];
            Console.WriteLine($"{session.Item1}: {request.HttpMethod} {request.Url.AbsolutePath}");

            if (request.HttpMethod == "GET")
            {
                var cert = path.Length > 1 ? Find(user, path[1]) : null;
                switch (path[0])
                {
                    case "cert" when path.Length == 1:
                        Json(context, new JObject { ["data"] = new JArray(user.Certs.Select(c => new JObject {
                            ["commonName"] = CommonName(c.Cert.SubjectDN), ["ser_num"] = Serial(c.Cert),
                            ["not_before"] = c.Cert.NotBefore.ToLocalTime(), ["not_after"] = c.Cert.NotAfter.ToLocalTime(), ["id"] = c.Id })) });
                        return;
                    case "valid_certs":
                        Json(context, new JObject { ["data"] = new JArray(user.Certs.Where(c => c.Cert.IsValidNow)
                            .Select(c => new JObject { ["id"] = c.Id })) });
                        return;
                    case "cert_file":
                        Reply(context, 200, cert.Cert.GetEncoded(), "application/octet-stream");
                        return;
                    case "cert" when path.Length == 2:
                        Json(context, CertJson(cert.Cert));
                        return;
                    case "cert" when path.Length == 3 && path[2] == "status":
                        var error = CertError(cert.Cert);
                        Json(context, new JObject { ["status"] = error == null ? "valid" : "invalid",
                            ["description"] = error ?? "Сертификат действителен", ["summary_code"] = error == null ? 0 : 1 });
                        return;
                }
                throw new ServiceException(404, "Не найдено");
            }

            var parts = Multipart(request.ContentType, body);
            switch (path[0])
            {
                case "sign":
                    Reply(context, 200, Sign(user, parts), "application/octet-stream");
                    return;
                case "xml_sign":
                    Reply(context, 200, SignXml(user, parts), "application/xml");
                    return;
                case "verify_info":
                    Json(context, Verify(parts));
                    return;
                case "encrypt":
                    var generator = new CmsEnvelopedDataGenerator();
                    foreach (var recipient in parts.Skip(1))
                        generator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(recipient.Item2));
                    Reply(context, 200, generator.Generate(new CmsProcessableByteArray(parts[0].Item2), CmsEnvelopedGenerator.Aes256Cbc).ContentInfo.GetDerEncoded(),
                        "application/octet-stream");
                    return;
                case "decrypt":
                    Reply(context, 200, Decrypt(user, parts[0].Item2), "application/octet-stream");
                    return;
                case "hash_r34_11_94":
                case "hash_r34_11_2012_256":
                case "hash_r34_11_2012_512":
                    var oid = path[0].EndsWith("94") ? "1.2.643.2.2.9" : path[0].EndsWith("256") ? "1.2.643.7.1.1.2.2" : "1.2.643.7.1.1.2.3";
                    Json(context, new JObject { ["hash"] = Hex.ToHexString(DigestUtilities.CalculateDigest(oid, parts[0].Item2)) });
                    return;
            }
            throw new ServiceException(404, "Не найдено");
        }

        private static void Login(HttpListenerContext context, JObject credentials)
        {
            var login = (string)credentials["login"];
            Users.TryGetValue(login ?? "", out var user);
            int? error = null;
            if (user != null && user.LockedUntil > DateTime.UtcNow)
                error = 4;
            else if (user == null || user.Password != (string)credentials["password"])
            {
                error = 2;
                if (user != null && ++user.Failures >= 2)
                    error = user.Failures == 2 ? 3 : 4;
                if (error == 4)
                {
                    user.LockedUntil = DateTime.UtcNow.AddSeconds(LockSeconds);
                    user.Failures = 0;
                }
            }
            Console.WriteLine($"login {login}: {(error == null ? "ok" : "error_type " + error)}");
            if (error != null)
            {
                Json(context, new JObject { ["error_type"] = error });
                return;
            }
            user.Failures = 0;
            var token = Guid.NewGuid().ToString("N");
            var xsrf = Guid.NewGuid().ToString("N");
            Sessions[token] = Tuple.Create(login, xsrf);
            context.Response.Headers.Add("Set-Cookie", $"token={token}; Path=/; HttpOnly");
            context.Response.Headers.Add("Set-Cookie", $"XSRF-TOKEN={xsrf}; Path=/");
            Json(context, new JObject { ["login"] = login });
        }

        private static CloudCert Find(User user, string id) =>
            user.Certs.FirstOrDefault(c => c.Id.ToString() == id) ?? throw new ServiceException(404, "Сертификат не найден");

        private static string Serial(BcCertificate cert) => cert.SerialNumber.ToString(16).ToUpperInvariant();

        private static string CommonName(X509Name name) => name.GetValueList(X509Name.CN).Cast<string>().FirstOrDefault();

        private static string Value(X509Name name, DerObjectIdentifier oid) => name.GetValueList(oid).Cast<string>().FirstOrDefault();

        /// <summary>Null when the certificate is one of the service's CA and valid now, else the reason</summary>
        private static string CertError(BcCertificate cert)
        {
            try
            {
                cert.Verify(_ca.GetPublicKey());
            }
            catch (Exception)
            {
                return "Сертификат выдан не доверенным УЦ";
            }
            return cert.IsValidNow ? null : "Срок действия сертификата истёк или не наступил";
        }

        private static JObject CertJson(BcCertificate cert) => new JObject
        {
            ["commonName"] = CommonName(cert.SubjectDN),
            ["organizationName"] = Value(cert.SubjectDN, X509Name.O),
            ["countryName"] = Value(cert.SubjectDN, X509Name.C),
            ["iss_commonName"] = CommonName(cert.IssuerDN),
            ["iss_organizationName"] = Value(cert.IssuerDN, X509Name.O),
            ["iss_countryName"] = Value(cert.IssuerDN, X509Name.C),
            ["ser_num"] = Serial(cert),
            ["thumbPrint"] = Hex.ToHexString(DigestUtilities.CalculateDigest("SHA1", cert.GetEncoded())).ToUpperInvariant(),
            ["not_before"] = cert.NotBefore.ToLocalTime().ToString("s"),
            ["not_after"] = cert.NotAfter.ToLocalTime().ToString("s"),
            ["key_type"] = cert.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.Algorithm.Id
        };

        /// <summary>The parts of a multipart/form-data body: (name, bytes)</summary>
        private static List<Tuple<string, byte[]>> Multipart(string contentType, byte[] body)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Split(';').Select(p => p.Trim())
                .First(p => p.StartsWith("boundary=")).Substring(9).Trim('"'));
            var parts = new List<Tuple<string, byte[]>>();
            var start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                var headersStart = start + boundary.Length + 2;
                var next = IndexOf(body, boundary, headersStart);
                if (next < 0) break;
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                var name = headers.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("name="))?.Substring(5).Trim('"');
                var data = new byte[next - 2 - (headersEnd + 4)];
                Array.Copy(body, headersEnd + 4, data, 0, data.Length);
                parts.Add(Tuple.Create(name, data));
                start = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (var i = from; i <= data.Length - what.Length; i++)
            {
                var j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        private static byte[] Part(List<Tuple<string, byte[]>> parts, string name) =>
            parts.FirstOrDefault(p => p.Item1 == name)?.Item2 ?? throw new ServiceException(400, "Нет части " + name);

        private static CloudCert Certificate(User user, JObject data) =>
            user.Certs.FirstOrDefault(c => c.Id == (long)data["id_cert"]) ?? throw new ServiceException(400, "Сертификат пользователя не найден");

        /// <summary>CAdES-BES (signing time, signing certificate v2), attached for sign_type 0, detached for 1</summary>
        private static byte[] Sign(User user, List<Tuple<string, byte[]>> parts)
        {
            var data = JObject.Parse(Encoding.UTF8.GetString(Part(parts, "data")));
            if (data["ts_uri"] != null)
                throw new ServiceException(500, "Служба штампов времени сервисом не поддерживается");
            var cert = Certificate(user, data);
            var signingCertificate = new SigningCertificateV2(new[] { new EssCertIDv2(
                DigestUtilities.CalculateDigest("SHA256", cert.Cert.GetEncoded()),
                new IssuerSerial(new GeneralNames(new GeneralName(cert.Cert.IssuerDN)), new DerInteger(cert.Cert.SerialNumber))) });
            var attributes = new Dictionary<DerObjectIdentifier, object> {
                { PkcsObjectIdentifiers.IdAASigningCertificateV2, new Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(signingCertificate)) } };
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(cert.Key, cert.Cert, CmsSignedGenerator.DigestSha256, new AttributeTable(attributes), null);
            generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { cert.Cert })));
            return generator.Generate(new CmsProcessableByteArray(Part(parts, "file")), (int)data["sign_type"] == 0).ContentInfo.GetDerEncoded();
        }

        private static byte[] SignXml(User user, List<Tuple<string, byte[]>> parts)
        {
            var data = JObject.Parse(Encoding.UTF8.GetString(Part(parts, "data")));
            var cert = Certificate(user, data);
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(Encoding.UTF8.GetString(Part(parts, "file")));
            var signed = new SignedXml(doc) { SigningKey = DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)cert.Key) };
            signed.SignedInfo.CanonicalizationMethod = (string)data["canonicalization"];
            signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            var uris = ((string)data["ref_uri"] ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToList();
            if (uris.Count == 0) uris.Add("");
            foreach (var uri in uris)
            {
                var reference = new Reference(uri.Length == 0 || uri.StartsWith("#") ? uri : "#" + uri) { DigestMethod = SignedXml.XmlDsigSHA256Url };
                if ((int)data["sign_type"] != 2) reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signed.AddReference(reference);
            }
            if (data["sign_id"] != null) signed.Signature.Id = (string)data["sign_id"];
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(new X509Certificate2(cert.Cert.GetEncoded())));
            signed.ComputeSignature();
            var location = (string)data["sign_location"];
            var parent = location != null ? doc.GetElementsByTagName(location).Cast<XmlNode>().FirstOrDefault() : null;
            (parent ?? doc.DocumentElement).AppendChild(doc.ImportNode(signed.GetXml(), true));
            return Encoding.UTF8.GetBytes(doc.OuterXml);
        }

        private static byte[] Decrypt(User user, byte[] content)
        {
            var enveloped = new CmsEnvelopedData(content);
            foreach (RecipientInformation recipient in enveloped.GetRecipientInfos().GetRecipients())
            {
                var own = user.Certs.FirstOrDefault(c => recipient.RecipientID.Match(c.Cert));
                if (own != null)
                    return recipient.GetContent(own.Key);
            }
            throw new ServiceException(500, "Нет ключа ни одного из получателей сообщения");
        }

        /// <summary>One VerifyInfo per signature: CMS (content and signature parts, or an attached signature) or XMLDSig</summary>
        private static JArray Verify(List<Tuple<string, byte[]>> parts)
        {
            var result = new JArray();
            var last = parts.Last().Item2;
            if (parts.Count == 1 && Encoding.UTF8.GetString(last).TrimStart('\uFEFF', ' ', '\r', '\n', '\t').StartsWith("<"))
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(Encoding.UTF8.GetString(last));
                var elements = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList();
                if (elements.Count == 0)
                    throw new ServiceException(500, "XML файл не содержит XMLDSig подписей");
                foreach (var element in elements)
                {
                    var signed = new SignedXml(doc);
                    signed.LoadXml(element);
                    var cert = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).First();
                    var info = VerifyInfo(new X509CertificateParser().ReadCertificate(cert.RawData), signed.CheckSignature(cert, true), null);
                    info["xmldsig_refs"] = new JArray(signed.SignedInfo.References.Cast<Reference>()
                        .Select(r => new JObject { ["uri"] = r.Uri, ["type"] = r.Type })).ToString();
                    result.Add(info);
                }
                return result;
            }

            CmsSignedData cms;
            try
            {
                cms = new CmsSignedData(last);
                if (cms.SignedContent == null && parts.Count > 1)
                    cms = new CmsSignedData(new CmsProcessableByteArray(parts[0].Item2), last);
            }
            catch (Exception)
            {
                throw new ServiceException(500, "Загруженный тип файла не поддерживается");
            }
            foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
            {
                var cert = cms.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<BcCertificate>().First();
                bool valid;
                try
                {
                    valid = signer.Verify(cert);
                }
                catch (Exception)
                {
                    valid = false;
                }
                var time = signer.SignedAttributes?[CmsAttributes.SigningTime];
                result.Add(VerifyInfo(cert, valid, time == null ? (DateTime?)null : Org.BouncyCastle.Asn1.Cms.Time.GetInstance(time.AttrValues[0]).Date));
            }
            return result;
        }

        private static JObject VerifyInfo(BcCertificate cert, bool valid, DateTime? signTime)
        {
            var info = CertJson(cert);
            var error = CertError(cert);
            info["cert_status"] = error == null ? 0 : 1;
            info["cert_msg"] = error;
            info["cert_err_code"] = error == null ? 0 : 1;
            info["cert"] = Convert.ToBase64String(cert.GetEncoded());
            info["algorithm"] = "RSA";
            info["sign_status"] = valid ? 0 : 1;
            info["sign_msg"] = valid ? "Подпись верна" : "Подпись неверна";
            info["signTime"] = signTime?.ToLocalTime().ToString("s");
            return info;
        }
    }
}
