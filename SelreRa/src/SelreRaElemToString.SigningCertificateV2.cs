using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;

namespace SelreRa
{
    /// <summary>
    /// Представление различных элементов в строковом варианте
    /// </summary>
    public static partial class SelreRaElemToString
    {
        /// <summary>
        /// Builds a JSON view of a SigningCertificateV2 attribute: one entry per ESSCertIDv2 under
        /// "certificates" and, when present, one entry per policy under "policies".
        /// </summary>
        public static JObject IdAaCertsV2ToJson(SigningCertificateV2 certs)
        {
            dynamic json = new JObject();

            // An attribute with no certificate references yields null rather than an empty object,
            // so callers must handle null.
            if (certs.GetCerts().Length == 0)
            {
                return null;
            }

            json.certificates = new JArray();

            for (var i = 0; i < certs.GetCerts().Length; i++)
            {
                EssCertIDv2 cert = certs.GetCerts()[i];
                dynamic certJson = new JObject();

                certJson.id_aa_certificate_v2 = new JObject();

                // IssuerSerial is optional in ESSCertIDv2; when absent the entry stays an empty
                // id_aa_certificate_v2 object.
                if(cert.IssuerSerial != null)
                {
                    certJson.id_aa_certificate_v2.issuer_serial = new JObject();

                    // Each issuer_serial part is written only when present, so consumers must
                    // expect any of its keys to be missing.
                    if(cert.IssuerSerial.IssuerUid != null)
                        certJson.id_aa_certificate_v2.issuer_serial.issuer_uid = cert.IssuerSerial.IssuerUid.IntValue.ToString();

                    if (cert.IssuerSerial.Issuer != null)
                    {
                        certJson.id_aa_certificate_v2.issuer_serial.issuer = new JArray();
                        foreach (var issuerGn in GeneralNamesToString(cert.IssuerSerial.Issuer))
                            certJson.id_aa_certificate_v2.issuer_serial.issuer.Add(issuerGn);
                    }

                    if (cert.IssuerSerial.Serial != null)
                        certJson.id_aa_certificate_v2.issuer_serial.serial = SerialToHexString(cert.IssuerSerial.Serial.Value);
                }

                json.certificates.Add(certJson);
            }

            // Policies are optional; without them the result has no "policies" key at all, rather
            // than an empty array.
            if (certs.GetPolicies() == null)
            {
                return json;
            }

            json.policies = new JArray();

            for (int i = 0; i < certs.GetPolicies().Length; i++)
            {
                dynamic policieJson = new JObject();
                policieJson.policie = new JObject();

                PolicyInformation policyInformation = certs.GetPolicies()[i];

                if(policyInformation.PolicyIdentifier != null)
                    policieJson.policie.policy_identifier = SelreRaOids.OidToText(policyInformation.PolicyIdentifier.Id);

                if (policyInformation.PolicyQualifiers != null)
                {
                    policieJson.policie.policy_qualifiers = new JArray();
                    // Each qualifier is written as the string form of its ASN.1 object, not
                    // decoded further.
                    for (int j = 0; j < policyInformation.PolicyQualifiers.Count; j++)
                        policieJson.policie.policy_qualifiers.Add(policyInformation.PolicyQualifiers[j].ToAsn1Object().ToString());
                }


                json.policies.Add(policieJson);
            }

            return json;
        }
    }
}
