using System;
using System.Collections.Generic;
using System.Linq;
using CrPluginAPI;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using System.Security.Cryptography;

namespace SelreRa
{
    public partial class CryptoCadesChecker
    {
        /// <summary>
        /// Verifies every embedded OCSP response against the certificates in certValue and checks
        /// each certificate's validity window at the timestamp's time. Writes ocsp, certs and
        /// info_status into cades; status codes are 0 for pass, -1 for fail. Returns true only when
        /// both checks pass.
        /// </summary>
        private bool CheckRevocationValues(RevocationValuesSelreRa revValue, CertificateValues certValue, TimeStampToken dataTimeStamp, ref dynamic cades)
        {
            bool result = true;
            List<X509Certificate> certs =
                certValue.GetCertificates()
                    .Select((structure) => { return new X509Certificate(structure); })
                    .ToList();

            var oscp = new JArray();
            foreach (var ocspRespStructure in revValue.GetOcspVals())
            {
                var ocspResp = new BasicOcspResp(ocspRespStructure);
                // Errors found while checking go into cades.errors; the returned object must carry
                // a status field, where 0 means good.
                var resultOcsp = CheckOcspResponse(ocspResp, certs, cades.errors);
                oscp.Add(resultOcsp);
                // check that status does not failed or revoked
                result &= (resultOcsp.status == 0);
            }

            cades.ocsp = oscp;
            cades.info_status.ocsp_verify_status = (int) (result == true ? 0 : -1);
            bool all_certs_time_valid = true;
            // With no timestamp, genTime stays null and every certificate is marked time-invalid.
            DateTime? genTime = dataTimeStamp?.TimeStampInfo.GenTime.ToUniversalTime();
            JArray time_valid = new JArray();
            foreach (var cert in certs)
            {
                dynamic json = SelreRaElemToString.CertificateToJson(cert);
                // Both bounds are strict, so a certificate whose NotBefore or NotAfter equals
                // genTime counts as invalid.
                bool valid = genTime != null && cert.NotBefore.ToUniversalTime() < genTime &&
                                  cert.NotAfter.ToUniversalTime() > genTime;
                json.time_valid = (int) (valid == true ? 0 : -1);
                all_certs_time_valid &= valid;
                time_valid.Add(json);
            }

            cades.certs = time_valid;
            cades.info_status.time_valid_status = (int)(all_certs_time_valid == true ? 0 : -1);

            // With no OCSP responses and no certificates, both flags stay true and the result is
            // true.
            return result && all_certs_time_valid;
        }

    }
}
