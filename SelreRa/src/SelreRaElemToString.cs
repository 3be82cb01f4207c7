using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509.Store;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Timers;
using CrPluginAPI;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        public static List<string> GeneralNamesToString(GeneralNames names)
        {
            var result = new List<string>();

            // A null input yields an empty list rather than null, so callers can always enumerate
            // the result.
            if (names == null)
                return result;

            foreach (var name in names.GetNames())
            {
                result.AddRange(GeneralNameToString(name));
            }

            return result;
        }

        public static List<string> GeneralNameToString(GeneralName name)
        {
            var result = new List<string>();

            if (name == null)
                return result;

            // A directory name is split into one line per attribute; every other name form becomes
            // a single line of its own text.
            var snrn = name.Name as X509Name;
            if (snrn != null)
            {
                return X509NameToString(snrn);
            }
                

            result.Add(name.Name.ToString());

            return result;
        }

        public static List<string> X509NameToString(X509Name name)
        {
            var result = new List<string>();

            if (name == null)
                return result;

            // Each distinct OID is visited once and all of its values are pulled together, so a
            // name repeating one attribute type yields one grouped run of lines rather than one
            // pass per occurrence.
            foreach (DerObjectIdentifier key in name.GetOidList().Cast<DerObjectIdentifier>().Distinct())
            {
                if (name.GetValueList(key).Count > 0)
                {
                    string prefix = SelreRaOids.OidToText(key.Id) + "=";

                    var temp = new List<string>();

                    foreach (var val in name.GetValueList(key))
                    {
                        // Blank or whitespace-only values are dropped, so a key whose values are
                        // all blank adds no lines.
                        if(!string.IsNullOrWhiteSpace(val.ToString()))                      
                            temp.Add(prefix + val);
                    }

                    // Each group is inserted at the front, so attribute groups come out in reverse
                    // of their first appearance in the name, while values within a group keep
                    // their order.
                    result.InsertRange(0, temp);
                }
            }

            return result;
        }

        public static JObject CertificateToJson(X509Certificate cert)
        {
            dynamic joCert = new JObject();
            joCert.serial_number = SerialToHexString(cert.SerialNumber);
            joCert.issuer_dn = new JArray();
            foreach (var v in X509NameToString(cert.IssuerDN))
            {
                if(!string.IsNullOrWhiteSpace(v))
                    joCert.issuer_dn.Add(v.Trim());
            }
            // Validity dates are shown in the local time zone of the machine running the tool.
            joCert.not_before = cert.NotBefore.ToLocalTime().ToString(Constants.CrDateTimeF);
            joCert.not_after = cert.NotAfter.ToLocalTime().ToString(Constants.CrDateTimeF);
            joCert.subject_dn = new JArray();
            foreach (var v in X509NameToString(cert.SubjectDN))
            {
                if(!string.IsNullOrWhiteSpace(v.Trim()))
                    joCert.subject_dn.Add(v.Trim());
            }

            return joCert;
        }

        public static JObject TimeStampTokenToJson(TimeStampToken tst)
        {
            dynamic joTst = new JObject();
            joTst.signer_id = GetSignerId(tst);

            // Unsigned attributes and certificates are attached to the timestamp info object, not
            // to the top-level token object, which only holds signer id, signed attributes and
            // CRLs.
            dynamic timeStampInfo = GetTimeStampInfo(tst);

            if (tst.SignedAttributes != null)
            {
                joTst.signed_attributes = AttributeTableToString(tst.SignedAttributes);
            }

            if (tst.UnsignedAttributes != null)
            {
                timeStampInfo.unsigned_attributes = AttributeTableToString(tst.UnsignedAttributes);
            }

            // CRLs are added only when the store is present and holds at least one entry, so an
            // empty store leaves the key out of the JSON.
            if (tst.GetCrls("Collection") != null && tst.GetCrls("Collection").GetMatches(null).Count > 0)
            {
                joTst.crls = new JArray(tst.GetCrls("Collection").GetMatches(null).Cast<X509Crl>().Select(crl => string.Join("; ", X509NameToString(crl.IssuerDN))));
            }

            if (tst.GetCertificates("Collection") != null && tst.GetCertificates("Collection").GetMatches(null).Count > 0)
            {
                timeStampInfo.certificates = X509StoreToString(tst.GetCertificates("Collection"))["certificates"];
            }

            joTst.time_stamp_info = timeStampInfo;


            return joTst;
        }
    }
}
