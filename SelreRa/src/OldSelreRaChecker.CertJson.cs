using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using SelreRa.Catalogs;
using SelreRa.qualified;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace SelreRa
{
    partial class OldSelreRaChecker
    {
        #region json

        /// <summary>
        /// Builds the certificate JSON. The light mode stops after the chain and qualified status,
        /// so the public key and the decoded extensions are written only when isFull is true.
        /// </summary>
        public JObject GetCertJson(X509Certificate2 cert, bool isFull)
        {
            dynamic jo = new JObject();
            jo.serial_number = cert.SerialNumber;
            if (cert.IssuerName.Name != null)
            {
                // Format(true) puts one RDN on each line. Blank lines are dropped and quotes are
                // removed from each value.
                var issuer = cert.IssuerName.Format(true).Split(new char[] { '\n' });
                jo.issuer = new JArray();
                foreach (var item in issuer.Where(item => !string.IsNullOrWhiteSpace(item)))
                {
                    // AddFirst reverses the order of the RDNs, so the last line of the formatted
                    // name comes first in the array.
                    jo.issuer.AddFirst(item.Trim().Replace("\"", ""));
                }
            }
            if (cert.Subject != null)
            {
                var subject = cert.SubjectName.Format(true).Split(new char[] { '\n' });
                jo.subject = new JArray();
                foreach (var item in subject.Where(item => !string.IsNullOrWhiteSpace(item)))
                {
                    jo.subject.AddFirst(item.Trim().Replace("\"", ""));
                }
            }
            jo.thumbprint = cert.Thumbprint;
            jo.not_before = cert.NotBefore.ToString(Constants.CrDateTimeF);
            jo.not_after = cert.NotAfter.ToString(Constants.CrDateTimeF);
            jo.version = cert.Version;

            var basicConstraintsExtension = SelreRaParser.GetBasicConstraints(cert.Extensions);
            if (basicConstraintsExtension != null)
            {
                jo.BasicConstraints = new JObject();
                jo.BasicConstraints.IsCertificateAuthority = basicConstraintsExtension.CertificateAuthority;
                jo.BasicConstraints.IsCritical = basicConstraintsExtension.Critical;
                // IsPresent is only a marker. Its presence in the JSON, not its empty value, shows
                // that the extension was found.
                jo.BasicConstraints.IsPresent = string.Empty;
                // This holds whether a path length constraint is present at all, not the length
                // itself.
                jo.BasicConstraints.PathLenConstraint = basicConstraintsExtension.HasPathLengthConstraint;
            }
            // ExtendedKeyUsage and its EKUs array are always written, even when the extension is
            // missing, so readers can expect the node to exist. IsCritical and IsPresent appear
            // only when the extension exists.
            jo.ExtendedKeyUsage = new JObject();
            jo.ExtendedKeyUsage.EKUs = new JArray();
            foreach (
                X509Extension extension in
                    cert.Extensions.Cast<X509Extension>().Where(ext => X509Extensions.ExtendedKeyUsage.Id.Equals(ext.Oid.Value))
                )
            {
                // The raw extension bytes are parsed with BouncyCastle to list every usage OID.
                // Malformed DER throws here and aborts the whole JSON.
                foreach (var usage in ExtendedKeyUsage.GetInstance(Asn1Sequence.GetInstance(Asn1Object.FromByteArray(extension.RawData))).GetAllUsages())
                {
                    var id = DerObjectIdentifier.GetInstance(usage).Id;
                    dynamic item = new JObject();
                    item.EKU = new JObject();
                    item.EKU.Name = SelreRaOids.OidToText(id);
                    item.EKU.OID = id;
                    jo.ExtendedKeyUsage.EKUs.Add(item);
                }
                jo.ExtendedKeyUsage.IsCritical = extension.Critical;
                jo.ExtendedKeyUsage.IsPresent = string.Empty;
            }
            jo.HasPrivateKey = cert.HasPrivateKey;
            jo.KeyUsage = new JObject();
            foreach (
                X509Extension extension in
                    cert.Extensions.Cast<X509Extension>().Where(ext => X509Extensions.KeyUsage.Id.Equals(ext.Oid.Value))
                )
            {
                jo.KeyUsage.IsCritical = extension.Critical;
                jo.KeyUsage.IsPresent = string.Empty;
                var keyUsage = new CryptoKeyUsage((X509KeyUsageExtension)extension);
                // The CryptoKeyUsage checks return an int, and only 1 counts as enabled.
                jo.KeyUsage.IsCRLSignEnabled = keyUsage.IsCrlSignEnabled() == 1;
                jo.KeyUsage.IsDataEnciphermentEnabled = keyUsage.IsDataEnciphermentEnabled() == 1;
                jo.KeyUsage.IsDigitalSignatureEnabled = keyUsage.IsDigitalSignatureEnabled() == 1;
                jo.KeyUsage.IsEncipherOnlyEnabled = keyUsage.IsEncipherOnlyEnabled() == 1;
                jo.KeyUsage.IsKeyAgreementEnabled = keyUsage.IsKeyAgreementEnabled() == 1;
                jo.KeyUsage.IsKeyCertSignEnabled = keyUsage.IsKeyCertSignEnabled() == 1;
                jo.KeyUsage.IsKeyEnciphermentEnabled = keyUsage.IsKeyEnciphermentEnabled() == 1;
                jo.KeyUsage.IsNonRepudiationEnabled = keyUsage.IsNonRepudiationEnabled() == 1;
            }
            // This resolves the key algorithm OID in the public-key group so the output reads like
            // "FriendlyName (1.2...)".
            Oid algId = Oid.FromOidValue(cert.GetKeyAlgorithm(), OidGroup.PublicKeyAlgorithm);
            jo.PublicKeyAlg = string.Format("{0} ({1})", algId.FriendlyName, algId.Value);

            if (isFull)
            {
                // The raw key bytes are written as space-separated hex pairs, for example "04 40
                // AB".
                jo.public_key = BitConverter.ToString(cert.PublicKey.EncodedKeyValue.RawData).Replace("-", " ");
            }

            var chain = GetVerifyChain();
            // The result of Build is ignored. The status is read from the chain itself inside
            // JsonCertStatusWithChain.
            chain.Build(cert);
            jo.@CertificateStatus = JsonCertStatusWithChain(cert, chain);
            Log.InfoFormat("Режим проверки КЭП:{0}",
                QualifiedChecker.GetCheckQualVerifyValue((int)_conf.CheckQualifiedMode));
            // QualifiedStatus is left out entirely when the qualified check mode is None.
            if (_conf.CheckQualifiedMode != ECheckQualified.CheckQualified_None)
                jo.@QualifiedStatus = QualifiedChecker.CheckQualifedCertificate(cert, chain, _conf.CheckQualifiedMode);
            if (!isFull)
            {
                return jo;
            }
            jo.extensions = new JArray();
            foreach (X509Extension extension in cert.Extensions)
            {
                dynamic obj = new JObject();
                obj.oid = extension.Oid.Value;
                var name = String.Empty;
                var value = String.Empty;

                SelreRaParser.GetExtensionValue(extension, out name, out value);

                obj.name = name.Trim();
                obj.Value = new JArray();
                // Values are split on ';' first and then on ','. A part that has a comma is split
                // further, and the others only lose the line break plus five spaces.
                foreach (var item in value.Split(new char[] { ';' }).Where(item => !string.IsNullOrWhiteSpace(item)))
                {
                    if (item.Contains(','))
                    {
                        foreach (var subItem in item.Split(new char[] { ',' }).Where(subItem => !string.IsNullOrWhiteSpace(subItem)))
                        {
                            obj.Value.Add(subItem.Trim());
                        }
                    }
                    else
                    {
                        obj.Value.Add(item.Trim().Replace("\n     ", ""));
                    }
                }
                jo.extensions.Add(obj);
            }
            return jo;
        }

        #endregion json
    }
}
