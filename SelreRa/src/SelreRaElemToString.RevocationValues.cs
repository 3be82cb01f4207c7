using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Utilities.Collections;
using SelreRa.utils;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Pkcs;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        internal static JObject RevValuesTojson(RevocationValuesSelreRa rev)
        {
            // Returns null for null input; an empty object is returned when there are no
            // revocation lists and no status responses, because both arrays are added only when
            // non-empty.
            if (rev == null) return null;

            dynamic json = new JObject();
            

            if (rev.GetCrlVals() != null && rev.GetCrlVals().Length > 0)
            {
                json.crl_vals = new JArray();
                for(int i = 0; i < rev.GetCrlVals().Length; i++)
                {
                    // Only the issuer of each revocation list is listed; its entries and update
                    // times are not shown.
                    json.crl_vals.Add(string.Join("; ", X509NameToString(rev.GetCrlVals()[i].Issuer)));
                }
            }
            if (rev.GetOcspVals() != null && rev.GetOcspVals().Length > 0)
            {
                json.ocsp_vals = new JArray();
                for(int i = 0; i < rev.GetOcspVals().Length; i++)
                {
                    dynamic tmp = new JObject();
                    Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse  baseOcspVal = rev.GetOcspVals()[i];
                    if (baseOcspVal.Certs != null) {
                        tmp.certs = new JArray();
                        for (int j = 0; j < baseOcspVal.Certs.Count; j++) {
                            // Each embedded certificate is re-parsed from its ASN.1 form into a
                            // BouncyCastle certificate so CertificateToJson renders it the same
                            // way as any other certificate.
                            JObject t = CertificateToJson(new Org.BouncyCastle.X509.X509Certificate(X509CertificateStructure.GetInstance(baseOcspVal.Certs[j])));
                            tmp.certs.Add(t);
                        }
                    }
                    
                    tmp.signature = SelreRaUtils.ByteArrayToString(baseOcspVal.Signature.GetBytes());
                    tmp.signature_algorithm = new JObject();
                    tmp.signature_algorithm.id = SelreRaOids.OidToString(baseOcspVal.SignatureAlgorithm.Algorithm.Id);

                    tmp.tbs_response_data = new JObject();

                    
                    // All times are converted to local time before formatting, so the same
                    // response prints differently on machines in different time zones.
                    tmp.tbs_response_data.produced_at = baseOcspVal.TbsResponseData.ProducedAt .ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF) ;
                    // The responder ID is rendered from its ASN.1 text, which holds either a name
                    // or a key hash, and CorrectResponder turns it into parts joined with ", ".
                    List<string> l = CorrectResponder(baseOcspVal.TbsResponseData.ResponderID.ToAsn1Object().ToString()) ;
                    tmp.tbs_response_data.responder_id = string.Join(", ", l.ToArray());
                    
                    // The extensions array appears only when the response carries extensions, so
                    // readers of this JSON must treat response_extensions as optional.
                    if (baseOcspVal.TbsResponseData.ResponseExtensions != null && baseOcspVal.TbsResponseData.ResponseExtensions.ExtensionOids != null)
                    {
                        tmp.tbs_response_data.response_extensions = new JArray();
                        foreach (DerObjectIdentifier item in baseOcspVal.TbsResponseData.ResponseExtensions.ExtensionOids)
                        {
                            tmp.tbs_response_data.response_extensions.Add(baseOcspVal.TbsResponseData.ResponseExtensions.GetExtension(item).Value.ToAsn1Object().ToString());
                        }
                       
                    }
                    
                    if (baseOcspVal.TbsResponseData.Responses != null && baseOcspVal.TbsResponseData.Responses.Count > 0)
                    {
                        tmp.tbs_response_data.responses = new JArray();
                        foreach (var item in baseOcspVal.TbsResponseData.Responses)
                        {
                            // Each entry of Responses is cast to Asn1Sequence before parsing, so
                            // an entry that is already a SingleResponse object would throw an
                            // InvalidCastException here.
                            SingleResponse singleObject = Org.BouncyCastle.Asn1.Ocsp.SingleResponse.GetInstance((Asn1Sequence)item);

                            dynamic oResp = new JObject();
                            oResp.cert_id = new JObject();
                            oResp.cert_id.hash_algorithm = new JObject();
                            oResp.cert_id.hash_algorithm.object_id = SelreRaOids.OidToString(singleObject.CertId.HashAlgorithm.Algorithm.Id);

                            oResp.cert_id.issuer_key_hash = SelreRaUtils.ByteArrayToString(singleObject.CertId.IssuerKeyHash.GetOctets());
                            oResp.cert_id.issuer_name_hash = SelreRaUtils.ByteArrayToString(singleObject.CertId.IssuerNameHash.GetOctets());
                            oResp.cert_id.serial_number = SerialToHexString(singleObject.CertId.SerialNumber.Value);
                            
                            // Tag 0 in BouncyCastle's CertStatus marks the "good" choice,
                            // which carries no body, so it is shown as "OK"; revoked and unknown
                            // statuses fall through to the ASN.1 text of their body.
                            oResp.cert_id.status = singleObject.CertStatus.TagNo == 0 ? "OK" : singleObject.CertStatus.Status.ToString();

                            // NextUpdate is optional in a status response, so next_update is
                            // omitted when the responder gives none.
                            if(singleObject.NextUpdate !=null) oResp.next_update = singleObject.NextUpdate.ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF);
                            if (singleObject.ThisUpdate != null) oResp.this_update = singleObject.ThisUpdate.ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF);

                            
                            if (singleObject.SingleExtensions != null)
                            {
                                oResp.single_extensions = new JArray();
                                foreach (DerObjectIdentifier extensionOids in singleObject.SingleExtensions.ExtensionOids)
                                {
                                    // Each single extension is written as "oid : value" using the
                                    // ASN.1 text of its octet string.
                                    oResp.single_extensions.Add(string.Format("{0} : {1}", extensionOids,  singleObject.SingleExtensions.GetExtension(extensionOids).Value));
                                }
                                
                            }
                            tmp.tbs_response_data.responses.Add(oResp);
                            
                        }
                        
                    }
                    
                    
                    json.ocsp_vals.Add(tmp);
                }
                
            }
     
            return json;
            
        }
    }
}
