using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.X509;
using SelreRa.utils;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Crypto.Prng;


//Defines methods for extracting TSO elements and serialize them into JSON.
namespace SelreRa
    {
    public static partial class SelreRaElemToString
        {
        

        //Extracts references to certificate revocation information.
        public static JObject RevRefsToJson(CompleteRevocationRefs revRef)
            {
            //NOTE: 6.3.4. {id-aa-ets-revocationRefs}

            dynamic temp = new JObject();
            // The array is created before the empty check, so a CompleteRevocationRefs with no
            // entries still returns an object with an empty crl_ocsp_refs array and never a
            // missing key.
            temp.crl_ocsp_refs = new JArray();
            if (revRef.GetCrlOcspRefs().Length == 0)
                return temp;

            //Loop through the responses
            for (int i = 0; i < revRef.GetCrlOcspRefs().Length; i++)
                {
                #region CrlIDs

                // Only exists when the CrlIDs element is used!
                if (revRef.GetCrlOcspRefs()[i].CrlIDs != null)
                    {
                    //Loop through each CRL
                    for (int k = 0; k < revRef.GetCrlOcspRefs()[i].CrlIDs.GetCrls().Length; k++)
                        {
                        //Get the CRL
                        CrlValidatedID crl = revRef.GetCrlOcspRefs()[i].CrlIDs.GetCrls()[k];

                        dynamic crs = new JObject();
                        crs.crl = new JObject();
                        crs.crl.crl_number = crl.CrlIdentifier?.CrlNumber != null ?
                            SelreRaElemToString.SerialToHexString(crl.CrlIdentifier.CrlNumber) : null;
                        crs.crl.crl_issuer = crl.CrlIdentifier?.CrlIssuer?.ToString(); // An object can be null! https://stackoverflow.com/questions/14366856/understanding-object-null-when-using-the-is-operator
                        // The issued time is converted to the local time zone of the machine that
                        // runs this, so the same data can print differently on different hosts.
                        crs.crl.crl_issued_time = crl.CrlIdentifier?.CrlIssuedTime.ToLocalTime().ToString(Constants.CrDateTimeF);

                        crs.crl_hash = new JObject();
                        // The hash algorithm is given by its friendly name from SelreRaOids,
                        // while the hash value itself is written out as text by ByteArrayToString.
                        crs.crl_hash.hash_algorithm = SelreRaOids.OidToString(crl.CrlHash.HashAlgorithm.Algorithm.Id);
                        crs.crl_hash.hash_value = SelreRaUtils.ByteArrayToString(crl.CrlHash.GetHashValue());
                        
                        // Each CRL, OCSP response and other revocation value becomes its own flat
                        // item in crl_ocsp_refs, so the grouping by CrlOcspRef index i does not
                        // survive in the JSON.
                        temp.crl_ocsp_refs.Add(crs);
                        }
                    }

                #endregion

                #region OscpIDs

                // Only exists when the OscpIDs element is used!
                if (revRef.GetCrlOcspRefs()[i].OcspIDs != null)
                    {
                    //Loop through each OSCP response.
                    for (int j = 0; j < revRef.GetCrlOcspRefs()[i].OcspIDs.GetOcspResponses().Length; j++)
                        {
                        dynamic osc = new JObject();

                        osc.ocsp_response = new JObject();

                        //Get the OSCP
                        OcspResponsesID osp = revRef.GetCrlOcspRefs()[i].OcspIDs.GetOcspResponses()[j];

                        if (osp.OcspIdentifier != null)
                            {
                            osc.ocsp_response.ocsp_identifier = new JObject();

                            // ProducedAt is also converted to local time, just like the CRL issued
                            // time.
                            osc.ocsp_response.ocsp_identifier.ProducedAt = osp.OcspIdentifier.ProducedAt.ToLocalTime().ToString(Constants.CrDateTimeF);

                            // Note: The ResponderId can also be a nameId!
                            if (osp.OcspIdentifier.OcspResponderID != null)
                                {
                                // The responder is formatted from its ASN.1 text form because it
                                // may be a name or a key hash, and CorrectResponder can return
                                // several parts that are joined with commas.
                                List<string> responders = SelreRaElemToString.CorrectResponder(osp.OcspIdentifier.OcspResponderID.ToAsn1Object().ToString());
                                osc.ocsp_response.ocsp_identifier.ocsp_responder_id = string.Join(", ", responders.ToArray());
                                }
                            }

                        // Only exists when the OscpIDs element is used!
                        if (osp.OcspRepHash != null)
                            osc.ocsp_response.ocsp_rep_hash = SelreRaUtils.ByteArrayToString(osp.OcspRepHash.GetHashValue());

                        // The OCSP entry is added even when both the identifier and the hash are
                        // null, which leaves an empty ocsp_response object in the output.
                        temp.crl_ocsp_refs.Add(osc);
                        }
                    }

                #endregion

                #region OtherRev

                // A new certificate-revocation source may be defined in the future, and the ASN.1 structure has been defined with
                // this extensibility in mind. Thus, implementations must be prepared to receive values
                // other than CRLs or OCSP responses but simply ignore values that they do not recognize.
                if (revRef.GetCrlOcspRefs()[i].OtherRev != null)
                    {
                    // OtherRev is added as its ASN.1 text form rather than converted to a JObject, so
                    // this array can mix plain JObjects with strings.
                    temp.crl_ocsp_refs.Add(revRef.GetCrlOcspRefs()[i].OtherRev.ToAsn1Object().ToString());
                    }
                #endregion
                }

            return temp;
            }
        }
    }
