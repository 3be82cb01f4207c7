using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using SelreRa.utils;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        /// <summary>
        /// Builds {"cert_refs":[{"other_cert_id":{...}}]} from the references. A null or empty
        /// reference list gives an empty object with no cert_refs key.
        /// </summary>
        public static JObject CertRefsToJson(CompleteCertificateRefs certRefs)
        {
            dynamic JsonCertRefs = new JObject();
            if (certRefs.GetOtherCertIDs()==null || certRefs.GetOtherCertIDs().Length==0) return JsonCertRefs;
            JsonCertRefs.cert_refs = new JArray();
            for (int i = 0; i < certRefs.GetOtherCertIDs().Length; i++)
            {
                dynamic certRef = new JObject();
                certRef.other_cert_id = new JObject();
                // Keys are added only for parts that are present, so a reference with no
                // issuer/serial and no hash still appears as {"other_cert_id":{}}, which keeps
                // array positions matching the reference order.
                if (certRefs.GetOtherCertIDs()[i].IssuerSerial != null)
                {
                    certRef.other_cert_id.issuer_serial = new JObject();
                    if (certRefs.GetOtherCertIDs()[i].IssuerSerial.Issuer != null)
                    {
                        certRef.other_cert_id.issuer_serial.issuer = new JArray();
                        foreach (string issuer in GeneralNamesToString(certRefs.GetOtherCertIDs()[i].IssuerSerial.Issuer))
                        {
                            certRef.other_cert_id.issuer_serial.issuer.Add(issuer);
                        }
                    }
                    if (certRefs.GetOtherCertIDs()[i].IssuerSerial.Serial != null)
                    {
                        // The serial goes to a hex string rather than a JSON number, because
                        // serials can exceed 64 bits.
                        certRef.other_cert_id.issuer_serial.serial = SerialToHexString(certRefs.GetOtherCertIDs()[i].IssuerSerial.Serial.Value);
                    }
                }
                if (certRefs.GetOtherCertIDs()[i].OtherCertHash != null)
                {
                    certRef.other_cert_id.other_cert_hash = SelreRaUtils.ByteArrayToString(certRefs.GetOtherCertIDs()[i].OtherCertHash.GetHashValue());
                }
                JsonCertRefs.cert_refs.Add(certRef);
            }
            return JsonCertRefs;
        }
    }
}
