using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Crypto;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using SelreRa;
using Newtonsoft.Json;

namespace SelreRa
{
    /// <summary>
    /// This class is used to verify a CAdES format digital signature.
    /// </summary>
    public partial class CryptoCadesChecker
    {

        private JObject CheckOcspResponse(BasicOcspResp ocspResp, List<Org.BouncyCastle.X509.X509Certificate> certValues, JArray errors)
        {
            bool result = true;
            dynamic ocspResult = new JObject();

            ocspResult.status = 0;
            ocspResult.info_status = new JObject();
            ocspResult.info_status.verification_status = -1;
            ocspResult.info_status.certificate_status = -1;
            ocspResult.info_status.verify_hash_status = -1;
            ocspResult.info_status.issuer_check = -1;

            // The response status starts as unknown (2). If an exception occurs before the status
            // is read, it stays 2, and the final check below fails.
            ocspResult.response_status = 2;

            try
            {
                //взяли первый response
                SingleResp singleResp = ocspResp.Responses.First();
                var certStatus = singleResp.GetCertStatus();


                // In BouncyCastle a null status means the certificate is good. Any non-null status
                // other than UnknownStatus is treated as revoked, so the order of these branches
                // matters.
                if (certStatus == null)
                {
                    ocspResult.response_status = 0; //SUCCESS
                }
                else if (!(certStatus is UnknownStatus))
                {
                    ocspResult.response_status = 1; //REVOKED
                }
                else
                {
                    ocspResult.response_status = 2; //UNKNOWN
                }

                ocspResult.response_time = ocspResp.ProducedAt.ToLocalTime().ToString(Constants.CrDateTimeF);
                ocspResult.this_update = singleResp.ThisUpdate.ToLocalTime().ToString(Constants.CrDateTimeF);
                if (singleResp.NextUpdate != null)
                    ocspResult.next_update = singleResp.NextUpdate.Value.ToLocalTime().ToString(Constants.CrDateTimeF);
                ocspResult.service_id = ocspResp.ResponderId.ToAsn1Object().Name.ToString();


                CertificateID ocspResponseCertId = singleResp.GetCertID();
                // The certificate is matched by serial number only, and the first match in the
                // list wins.
                Org.BouncyCastle.X509.X509Certificate certificateForCheck = certValues.FirstOrDefault(certificate => certificate.SerialNumber.Equals(ocspResponseCertId.SerialNumber));


                bool verity_in_cert = false;
                if (certificateForCheck != null)
                {
                    X509Certificate2 cert2 = new X509Certificate2(Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(certificateForCheck));
                    X509Chain chain = _selreRaChecker.GetVerifyChainBc(certValues);
                    chain.Build(cert2);
                    // Element 1 of the built chain is the issuer of the checked certificate. A
                    // chain with a single element gives no issuer, so the hash check stays false.
                    if (chain.ChainElements.Count > 1)
                    {
                        verity_in_cert = ocspResponseCertId.MatchesIssuer(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(chain.ChainElements[1].Certificate));
                        if (!verity_in_cert)
                        {
                            errors.Add($"Не корректный хэш сертификата № {ocspResponseCertId.SerialNumber} из ocsp ответа");
                        }
                    }
                }
                else
                {
                    errors.Add($"Не удалось найти сертификат № {ocspResponseCertId.SerialNumber} из ocsp ответа");
                }

                bool resultCertVerify = false;
                bool resultChainVerify = false;
                bool resultIssuerEqual = false;
                var certCollection = ocspResp.GetCerts();
                if (certCollection.Length != 0)
                {
                    //проверяем подпись на OCSP ответе сертификатом, полученным из OCSP ответа
                    resultCertVerify = ocspResp.Verify(certCollection[0].GetPublicKey());

                    X509Certificate2 ocspCert = new X509Certificate2(Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(certCollection[0]));
                    ocspResult.certificate = this._selreRaChecker.GetCertJson(ocspCert, this._isFull, null);
                    using (X509Chain chain = _selreRaChecker.GetVerifyChainBc(certValues))
                    {
                        resultChainVerify = chain.Build(ocspCert);
                    }

                    if (!resultChainVerify)
                    {
                        errors.Add(
                            $"Не удалось подтвердить достоверность сертификата OCSP службы № {SelreRaElemToString.SerialToHexString(certCollection[0].SerialNumber)} ");
                    }

                    // The responder's certificate extensions are folded into the chain result, so
                    // either failure reports certificate_status as -1.
                    resultChainVerify &= CheckOcspCertExtension(certCollection[0], errors);

                    // certificateForCheck may be null here when no serial number matched. In that
                    // case it is passed as null and the issuer comparison is counted as failed.
                    resultIssuerEqual = certCollection[0].IssuerDN.Equivalent(certificateForCheck?.IssuerDN);
                    if (!resultIssuerEqual)
                    {
                        errors.Add(
                            $"Издатель сертификата № {SelreRaElemToString.SerialToHexString(certCollection[0].SerialNumber)} OCSP службы не соответствует издателю проверяемого сертификата № {SelreRaElemToString.SerialToHexString(ocspResponseCertId.SerialNumber)}");
                    }
                }
                else
                {
                    errors.Add("Не удалось получить сертификат OCSP службы");
                }

                // Each sub-check is reported as 0 when it passed and -1 otherwise. The initial -1
                // values remain if an exception skips this block.
                ocspResult.info_status.verification_status = resultCertVerify ? 0 : -1;
                ocspResult.info_status.certificate_status = resultChainVerify ? 0 : -1;
                ocspResult.info_status.verify_hash_status = verity_in_cert ? 0 : -1;
                ocspResult.info_status.issuer_check = resultIssuerEqual ? 0 : -1;

                // Non-short-circuit & is used, so all four flags are combined. Each failing check
                // has already added its own error message above.
                result &= verity_in_cert & resultCertVerify & resultChainVerify & resultIssuerEqual;
            }
            catch (Exception ex)
            {
                // Any exception is logged, reported as an error message and turns the result into
                // a failure instead of being thrown to the caller.
                CryptoLogger.Log.Error("Ошибка при проверке OCSP ответа", ex);
                errors.Add("Ошибка при проверке OCSP ответа: " + ex.Message);
                result = false;
            }

            // The overall status is success only when every check passed and the certificate
            // status is good; a revoked or unknown status fails the result even if the response
            // itself is genuine.
            result = result && (ocspResult.response_status == 0);

            ocspResult.status = result ? 0 : -1;
            return ocspResult;
        }
    }
}
