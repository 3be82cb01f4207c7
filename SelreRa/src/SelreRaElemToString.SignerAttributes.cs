using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {

        /// <summary>
        /// Lists only the selector criteria that are set, so the result has no null members. Every
        /// read casts SignerID to X509CertStoreSelector; any other selector type throws
        /// InvalidCastException.
        /// </summary>
        private static dynamic GetSignerId(TimeStampToken tst)
        {
            dynamic data = new JObject();

            // Issuer becomes an array with one entry per name part, while subject below becomes
            // one "; "-joined string.
            if (((X509CertStoreSelector)tst.SignerID).Issuer != null)
            {
                data.issuer = new JArray();
                foreach (var item in X509NameToString(((X509CertStoreSelector)tst.SignerID).Issuer))
                {
                    data.issuer.Add(item);
                }
            }

            if (((X509CertStoreSelector)tst.SignerID).Subject != null)
            {
                data.subject = string.Join("; ", X509NameToString(((X509CertStoreSelector)tst.SignerID).Subject));
            }

            if (((X509CertStoreSelector)tst.SignerID).SubjectPublicKey != null)
            {
                data.subject_public_key = ((X509CertStoreSelector)tst.SignerID).SubjectPublicKey.ToString();
            }

            if (((X509CertStoreSelector)tst.SignerID).SubjectPublicKeyAlgID != null)
            {
                data.subject_public_key_alg_id = SelreRaOids.OidToString(((X509CertStoreSelector)tst.SignerID).SubjectPublicKeyAlgID.Id);
            }

            if (((X509CertStoreSelector)tst.SignerID).PrivateKeyValid != null)
            {
                data.private_key_valid = ((X509CertStoreSelector)tst.SignerID).PrivateKeyValid.ToString();
            }

            if (((X509CertStoreSelector)tst.SignerID).Policy != null)
            {
                data.policy = ((X509CertStoreSelector)tst.SignerID).Policy;
            }

            if (((X509CertStoreSelector)tst.SignerID).Certificate?.CertificateStructure != null)
            {
                data.certificate = ((X509CertStoreSelector)tst.SignerID).Certificate.CertificateStructure.ToAsn1Object().ToString();
            }

            if (((X509CertStoreSelector)tst.SignerID).CertificateValid != null)
            {
                data.certificate_valid = ((X509CertStoreSelector)tst.SignerID).CertificateValid;
            }

            // An empty identifier is treated like a missing one, so the key is only written when
            // there is at least one byte.
            if (((X509CertStoreSelector)tst.SignerID).AuthorityKeyIdentifier != null && ((X509CertStoreSelector)tst.SignerID).AuthorityKeyIdentifier.Length > 0)
            {
                data.authority_key_identifier = SelreRa.utils.SelreRaUtils.ByteArrayToString(((X509CertStoreSelector)tst.SignerID).AuthorityKeyIdentifier);
            }

            return data;
        }

        /// <summary>
        /// Produces one entry per attribute value, not per attribute, so a multi-valued attribute
        /// appears several times under the same name.
        /// </summary>
        public static JArray AttributeTableToString(AttributeTable attrs)
        {
            Asn1EncodableVector vecAttr = attrs.ToAsn1EncodableVector();

            dynamic data = new JArray();

            foreach (Org.BouncyCastle.Asn1.Cms.Attribute attrib in vecAttr)
            {
                for (int i = 0; i < attrib.AttrValues.Count; i++)
                {
                    var t = SelreRaParser.AttributeToString(attrib.AttrType.Id, attrib.AttrValues[i].GetEncoded());
                    dynamic elem = new JObject();
                    elem.name = t.Key;
                    // When the parsed value is an object with children, only its "value" member is
                    // used. If that is blank the entry keeps its name and has no value.
                    if (t.Value.HasValues)
                    {
                        if (!string.IsNullOrWhiteSpace(t.Value["value"].ToString().Trim()))
                        {
                            string val = t.Value["value"].ToString();
                            // A semicolon means several values were joined. The parts are trimmed
                            // and blank ones dropped, so "a; ;b;" gives ["a","b"] and ";" gives an
                            // empty array.
                            if (val.Contains(";"))
                            {
                                elem.value = new JArray();
                                string[] sep = val.Split(';');
                                foreach (string s in sep)
                                {
                                    if (!string.IsNullOrWhiteSpace(s))
                                        elem.value.Add(s.Trim());
                                }
                            }
                            else
                            {
                                elem.value = t.Value["value"];
                            }
                        }
                    }
                    else
                    {
                        // A value with no children, such as a plain string, is shown as text. It
                        // keeps its whitespace unless it is split.
                        string val = t.Value.ToString();
                        if (val.Contains(";"))
                        {
                            elem.value = new JArray();
                            string[] sep = val.Split(';');
                            foreach (string s in sep)
                            {
                                if (!string.IsNullOrWhiteSpace(s))
                                    elem.value.Add(s.Trim());
                            }
                        }
                        else
                        {
                            elem.value = val;
                        }
                    }
                    data.Add(elem);
                }
            }

            return data;
        }
    }
}
