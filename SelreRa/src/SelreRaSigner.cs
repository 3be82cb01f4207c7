using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelreRa.Enums;
using SelreRa.utils;
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using AlgorithmIdentifier = Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier;
using SignerInfo = System.Security.Cryptography.Pkcs.SignerInfo;

namespace SelreRa
{
    /// <summary>
    /// Создание ЭП (CMS) сертификатом сессии: выбор сертификата, подписанные атрибуты
    /// (время подписи, сертификат подписанта, комментарий, ресурс, использование ЭП), заверяющая ЭП,
    /// затем добавление атрибутов усовершенствованной ЭП (CAdES).
    /// </summary>
    public class SelreRaSigner
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>OID атрибута версии подписанта (признак "новой" подписи).</summary>
        public static string SignOid = "1.2.643.2.45.1.1.4";

        private readonly CryptoCadesSigner _cades;

        public X509Certificate2 SigningCert { get; private set; }

        /// <summary>
        /// If no candidate certificate is found, SigningCert stays null. The CAdES signer is still
        /// created, and CreateSignature then throws.
        /// </summary>
        public SelreRaSigner(string defaultCertificate, string serialNumbers, string serialNumbersCa, CheckConfig checkConfig,
            bool forceInit, bool verifyOnlyGost, string tspUrl, string tspHashAlgoritmOid)
        {
            var candidates = SelreRaUtils.FindCertificate(defaultCertificate, serialNumbers, serialNumbersCa, checkConfig, forceInit, verifyOnlyGost);
            if (candidates != null && candidates.Count > 0)
                SigningCert = SelreRaUtils.ChooseCertificate(candidates, "Выбор сертификата");
            _cades = new CryptoCadesSigner(SigningCert, new SelreRaChecker(checkConfig), tspUrl, tspHashAlgoritmOid);
        }

        /// <summary>Сертификаты получателей из base64 (DER или base64 от base64).</summary>
        public IEnumerable<X509Certificate2> PrepareCertificates(string[] b64Certs)
        {
            var result = new List<X509Certificate2>();
            if (b64Certs == null) return result;
            foreach (var b64 in b64Certs.Where(s => !string.IsNullOrWhiteSpace(s)))
            {
                // Invalid base64 throws FormatException out of the method, so entries already
                // parsed are not returned.
                var raw = Convert.FromBase64String(SelreRaUtils.FixBase64StringLengthIfNeeded(b64.Trim()));
                try
                {
                    // A second decode succeeds only when the first result is itself base64 text.
                    // Otherwise the FormatException means raw is already DER, and it is kept as
                    // is.
                    raw = X509Utils.CryptStringToBinary(Encoding.UTF8.GetString(raw));
                }
                catch (FormatException)
                {
                    // уже DER
                }
                result.Add(new X509Certificate2(raw));
            }
            return result;
        }

        /// <summary>
        /// Подписывает контент (или добавляет заверяющую ЭП к подписи номер signatureNumber, к каждой при пустом номере).
        /// </summary>
        public byte[] CreateSignature(SignedCms signedCms, byte[] signatureData, SignCadesFormat format, SelreRaChecker checker,
            string resourceId, string signComment, bool addResourceId, int signUsage, bool counterSign, string signatureNumber)
        {
            if (SigningCert == null)
                throw new Exception("Не выбран сертификат для проведения криптографических операций.");

            var signingTime = DateTime.UtcNow;
            // Truncates to whole seconds, for example 12:00:05.734 becomes 12:00:05. The
            // signing-time attribute and the time given to the CAdES step are then the same value.
            signingTime = signingTime.AddTicks(-(signingTime.Ticks % TimeSpan.TicksPerSecond));
            var signer = CreateCmsSigner(signingTime, resourceId, signComment, addResourceId, (SignUsage)signUsage);

            if (counterSign)
            {
                var infos = signedCms.SignerInfos.Cast<SignerInfo>().ToList();
                // An empty number counter-signs every top-level signer.
                if (string.IsNullOrWhiteSpace(signatureNumber))
                {
                    foreach (var info in infos)
                        info.ComputeCounterSignature(signer);
                }
                else
                {
                    // Numbers are 1-based. Non-numeric text throws FormatException from int.Parse.
                    var number = int.Parse(signatureNumber);
                    if (number < 1 || number > infos.Count)
                        throw new Exception($"ЭП с номером {number} не найдена");
                    infos[number - 1].ComputeCounterSignature(signer);
                }
                Log.Info("Заверяющая ЭП добавлена");
                // Counter-signatures return here without the CAdES step, so format has no effect
                // on them.
                return signedCms.Encode();
            }

            // silent is false, so the cryptographic provider may show a PIN or key prompt.
            signedCms.ComputeSignature(signer, false);
            var encoded = signedCms.Encode();
            Log.Info("ЭП создана, добавление атрибутов формата " + format);
            return _cades.AddCadesAttribute(format, encoded, signingTime);
        }

        private CmsSigner CreateCmsSigner(DateTime signingTime, string resourceId, string signComment, bool addResourceId, SignUsage signUsage)
        {
            // The digest follows the certificate's key algorithm, and the same OID hashes the
            // certificate in the signing-certificate attribute.
            var hashOid = SelreRaUtils.GetHashAlgorithm(SigningCert);
            // The signer is identified by issuer and serial, and only the end certificate is
            // embedded, not its chain.
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, SigningCert)
            {
                DigestAlgorithm = new Oid(hashOid),
                IncludeOption = X509IncludeOption.EndCertOnly
            };

            signer.SignedAttributes.Add(new Pkcs9SigningTime(signingTime));
            signer.SignedAttributes.Add(SigningCertificateAttribute(hashOid));

            if (!string.IsNullOrEmpty(signComment))
                signer.SignedAttributes.Add(new Pkcs9AttributeObject(CryptoArmOids.SignatureComment,
                    new DerBmpString(DecodeComment(signComment)).GetDerEncoded()));
            if (addResourceId && !string.IsNullOrEmpty(resourceId))
                signer.SignedAttributes.Add(new Pkcs9AttributeObject(MicrosoftOids.ResourceIdentificator,
                    new DerBmpString(resourceId).GetDerEncoded()));
            var usageOid = SignUsageHelper.GetOidValue(signUsage);
            if (usageOid != null)
                signer.SignedAttributes.Add(new Pkcs9AttributeObject(CryptoArmOids.SignatureUsing,
                    new DerBmpString(usageOid).GetDerEncoded()));
            // Marks the signature as the new version: UTF8String "2" under SignOid.
            signer.SignedAttributes.Add(new Pkcs9AttributeObject(SignOid, new DerUtf8String("2").GetDerEncoded()));
            return signer;
        }

        /// <summary>Комментарий приходит как base64 от текста UTF-16; другой текст берётся как есть.</summary>
        private static string DecodeComment(string signComment)
        {
            try
            {
                // Any comment that happens to be valid base64 is decoded as UTF-16, even if it was
                // meant as plain text.
                return Encoding.Unicode.GetString(Convert.FromBase64String(signComment));
            }
            catch (FormatException)
            {
                return signComment;
            }
        }

        /// <summary>signing-certificate (SHA-1) или signing-certificate-v2 с хэшем по алгоритму ключа.</summary>
        private AsnEncodedData SigningCertificateAttribute(string hashOid)
        {
            var issuerSerial = new IssuerSerial(
                new GeneralNames(new GeneralName(X509Name.GetInstance(Asn1Object.FromByteArray(SigningCert.IssuerName.RawData)))),
                new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, SigningCert.GetSerialNumber().Reverse().ToArray())));
            var hash = DigestUtilities.CalculateDigest(hashOid, SigningCert.RawData);
            // ESS signing-certificate v1 only carries SHA-1. Every other digest goes into v2,
            // which names its algorithm.
            if (hashOid == "1.3.14.3.2.26")
                return new Pkcs9AttributeObject(PkcsObjectIdentifiers.IdAASigningCertificate.Id,
                    new SigningCertificate(new EssCertID(hash, issuerSerial)).GetDerEncoded());
            return new Pkcs9AttributeObject(PkcsObjectIdentifiers.IdAASigningCertificateV2.Id,
                new SigningCertificateV2(new[] { new EssCertIDv2(new AlgorithmIdentifier(new DerObjectIdentifier(hashOid)), hash, issuerSerial) }).GetDerEncoded());
        }

        /// <summary>
        /// Отбор сертификатов по разрешённым назначениям ключа и политикам (через ';'), серийным номерам
        /// сертификатов и серийным номерам сертификатов издателей (через ';' или ',').
        /// </summary>
        public static X509Certificate2Collection PreFilteringCertificates(string ekus, string serialNumbers, string serialNumbersCa,
            X509Certificate2Collection certs, string policies)
        {
            // An empty or null list disables that filter.
            var serials = SplitSerials(serialNumbers);
            var caSerials = SplitSerials(serialNumbersCa);
            var result = new X509Certificate2Collection();
            foreach (var cert in certs)
            {
                // Serials are compared upper-case with spaces removed on the list side.
                if (serials.Count > 0 && !serials.Contains(cert.SerialNumber.ToUpperInvariant()))
                    continue;
                if (caSerials.Count > 0 && !caSerials.Contains(IssuerSerial(cert)))
                    continue;
                // Each certificate gets a fresh result object. A result of -1 from either check
                // drops the certificate.
                dynamic check = SelreRaChecker.GetJsonVerifyResult();
                SelreRaUtils.CheckCertExtendedKeyUsage(cert, ekus, check);
                SelreRaUtils.CheckCertPolicy(cert, policies, check);
                if ((int)check.result == -1)
                    continue;
                result.Add(cert);
            }
            return result;
        }

        private static HashSet<string> SplitSerials(string serials)
        {
            // For example, "0a 1b; 2C,," gives {"0A1B", "2C"}. Empty entries are never kept.
            return new HashSet<string>((serials ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Replace(" ", "").Trim().ToUpperInvariant()).Where(s => s.Length > 0));
        }

        private static string IssuerSerial(X509Certificate2 cert)
        {
            // Revocation is not checked; the chain is built only to reach the issuer certificate.
            using (var chain = new X509Chain { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } })
            {
                chain.Build(cert);
                // If no issuer is found, an empty string is returned. SplitSerials never yields
                // one, so such a certificate never passes an issuer filter.
                return chain.ChainElements.Count > 1 ? chain.ChainElements[1].Certificate.SerialNumber.ToUpperInvariant() : "";
            }
        }
    }
}
