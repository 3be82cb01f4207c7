using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        /// <summary>
        /// Returns null when the attribute lists no certificates. Otherwise returns an object with
        /// "aa_certificates" and, only when policies are present, "policies".
        /// </summary>
        public static JObject IdAaCertsJson(SigningCertificate certs)
        {
            dynamic dres = new JObject();
            // An empty certificate list gives null rather than an empty object, so callers must
            // check for null.
            if (0 == certs.GetCerts().Length)
            {
                return null;
            }
            dres.aa_certificates = new JArray();
            for (int i = 0; i < certs.GetCerts().Length; i++)
            {
                var ec = certs.GetCerts()[i];
                // Entries without an IssuerSerial are skipped entirely, so "aa_certificates" can
                // be shorter than the list, or even empty.
                if (null != ec.IssuerSerial)
                {
                    dynamic dcid = new JObject();
                    // With dynamic JObject access, each nested object must exist before properties
                    // are assigned under it.
                    dcid.id_aa_certificate = new JObject();
                    if (null != ec.IssuerSerial)
                    {
                        dcid.id_aa_certificate.issuer_serial = new JObject();
                        if (null != ec.IssuerSerial.IssuerUid)
                        {
                            dcid.id_aa_certificate.issuer_serial.issuer_uid = ec.IssuerSerial.IssuerUid.IntValue;
                        }
                        if (null != ec.IssuerSerial.Issuer)
                        {
                            dcid.id_aa_certificate.issuer_serial.issuer = new JArray();
                            // Each general name becomes one string, and the issuer array keeps
                            // their order.
                            foreach (string s in
                                            GeneralNamesToString(
                                                ec.IssuerSerial.Issuer
                                            )
                                    )
                            {
                                dcid.id_aa_certificate.issuer_serial.issuer.Add(
                                    s
                                    );
                            }
                        }
                        if (null != ec.IssuerSerial.Serial)
                        {
                            dcid.id_aa_certificate.issuer_serial.serial =
                                SerialToHexString(ec.IssuerSerial.Serial.Value);
                        }
                    }
                    dres.aa_certificates.Add(
                        dcid
                    );
                }
            }

            {
                // A null policy array leaves the "policies" key out altogether, which is different
                // from an empty array.
                if (null == certs.GetPolicies())
                {
                    return dres;
                }
                dres.policies = new JArray();
                for (int i = 0; i < certs.GetPolicies().Length; i++)
                {
                    var poli = certs.GetPolicies()[i];
                    dynamic dpoli = new JObject();
                    dpoli.policy = new JObject();
                    if (null != poli.PolicyIdentifier)
                    {
                        // The OID goes through OidToText, so the output may be a readable name
                        // instead of the dotted form.
                        dpoli.policy.policy_identifier = SelreRaOids.OidToText(
                                                            poli.PolicyIdentifier.Id);
                    }
                    if (null != poli.PolicyQualifiers)
                    {
                        dpoli.policy.policy_qualifiers = new JArray();
                        for (int j = 0; j < poli.PolicyQualifiers.Count; j++)
                        {
                            // Qualifiers are written as the ASN.1 object's ToString text and are
                            // not decoded further.
                            dpoli.policy.policy_qualifiers.Add(
                                        poli.PolicyQualifiers[j]
                                            .ToAsn1Object().ToString()
                                        );
                        }
                    }
                    dres.policies.Add(
                        dpoli
                        );
                }
            }
            return dres;
        }
    }
}
