using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using CrPluginAPI.Enums;
using SelreRa.Models;
using SelreRa.VipNetPKI105Model;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SelreRa.Helpers;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SelreRa.CryptoApiProvider
{
    /// <summary>
    /// Прокси подписания файлов через vipnetws.
    /// </summary>
    public partial class VipNetServiceProxy : ICloudServiceProxy
    {
        /// <summary>
        /// Проверка подписи
        /// </summary>
        /// <param name="selreRaVerifyModel">Сущность</param>
        public JObject VerifySignature(VerifyModel selreRaVerifyModel)
        {
            // Builds the JSON answer as dynamic JObject/JArray trees; result.signatures and
            // certificates are filled in place through scrs and crts as the loop runs.
            dynamic obj = new JObject();
            obj.result = new JObject();
            dynamic scrs = new JArray();
            obj.result.signatures = scrs;
            dynamic crts = new JArray();
            obj.certificates = crts;
            VerifyInfo[] verifyeds;
            try
            {
                verifyeds = Post<VerifyInfo[]>("verify_info", () =>
                {
                    var content = new MultipartFormDataContent();
                    // Both parts are sent under the same form name "file"; an empty or null array
                    // is left out, so the service may receive only one part.
                    if (selreRaVerifyModel.ContentData is { Length: > 0 })
                        content.Add(new ByteArrayContent(selreRaVerifyModel.ContentData), @"""file""");
                    if (selreRaVerifyModel.SignatureData is { Length: > 0 })
                        content.Add(new ByteArrayContent(selreRaVerifyModel.SignatureData),
                            @"""file""");
                    // Called after all parts are added so the boundary in the content type is
                    // final when it is adjusted.
                    FixBoundaryQuotes(content);
                    return content;
                });
            }
            catch (Exception ex)
            {
                // An unsupported file type from the service yields the empty result with no
                // signatures, not an error; any other failure is rethrown unchanged.
                if (ex.Message.Contains("Загруженный тип файла не поддерживается"))
                {
                    return obj;
                }

                throw;
            }

            // Signature indexes are 1-based and follow the order of the service's array: the third
            // entry gets sign_index 3.
            var signatures_number = 1;

            foreach (var vr in verifyeds)
            {
                dynamic v = new JObject();

                v.signature_status = 0;
                v.sign_index = signatures_number;
                v.signature_date = ConvertVipNetDateTimeStringToSelreRa(vr.SignTime);
                // A non-empty timestamp string marks the signature as CAdES-T; otherwise it is
                // reported as plain CMS and no cades block is written.
                var csf = string.IsNullOrEmpty(vr.Timestamp) ? SignCadesFormat.Bes : SignCadesFormat.T;
                v.sign_format = (int)csf;
                v.sign_format_description = EnumHelper.GetEnumDescription(csf);
                v.sign_info_status = new JObject();

                v.sign_info_status.verification_status = VipNetStatusToSelreRaStatus(vr.SignStatus);

                v.sign_info_status.qualified_status = -2;//-2-неизвестно,-1-недействительно,0-действительно

                if (csf != SignCadesFormat.Bes)
                {
                    v.sign_info_status.cades_status = VipNetStatusToSelreRaStatus(vr.CadesStatus);
                    dynamic cades = new JObject();
                    v.cades = cades;
                    cades.status = vr.CadesStatus;
                    cades.info_status = new JObject();
                    cades.errors = new JArray();
                    if (!string.IsNullOrEmpty(vr.CadesMessage))
                        cades.errors.Add(vr.CadesMessage);

                    // The timestamp block is built only when the service returned a timestamp
                    // signature status, even if the timestamp string itself is present.
                    if (vr.TimestampSignatureStatus != null)
                    {
                        cades.info_status.signature_timestamp_status = VipNetStatusToSelreRaStatus(vr.TimestampSignatureStatus);
                        dynamic signatureTimestamp = new JObject();
                        cades.signature_timestamp = signatureTimestamp;
                        signatureTimestamp.time = ConvertVipNetDateTimeStringToSelreRa(vr.Timestamp);
                        signatureTimestamp.verification_status = VipNetStatusToSelreRaStatus(vr.TimestampSignatureStatus);
                        signatureTimestamp.certificate = new JObject();
                        signatureTimestamp.certificate.subject = GetTimestampCertificateDistinguishedNameValue(vr.TimestampCertificateSubject);
                        signatureTimestamp.certificate.issuer = GetTimestampCertificateDistinguishedNameValue(vr.TimestampCertificateIssuer);
                        signatureTimestamp.certificate.serial_number = vr.TimestampCertificateSerialNumber;
                        signatureTimestamp.certificate.not_before = ConvertVipNetDateTimeStringToSelreRa(vr.TimestampCertificateNotBefore);
                        signatureTimestamp.certificate.not_after = ConvertVipNetDateTimeStringToSelreRa(vr.TimestampCertificateNotAfter);
                        signatureTimestamp.certificate.certificate_status = new JObject();
                        signatureTimestamp.certificate.certificate_status.result = VipNetStatusToSelreRaStatus(vr.TimestampCertificateStatus);
                        signatureTimestamp.certificate.certificate_status.errors = new JArray();
                        // A nonzero certificate status adds one error object with the service's
                        // code and message; status zero leaves errors empty.
                        if (vr.TimestampCertificateStatus != 0)
                            signatureTimestamp.certificate.certificate_status.errors.Add(GetErrorObject(vr.TimestampCertificateErrorCode.ToString(),
                                vr.TimestampCertificateMessage));

                        // The timestamp certificate has no algorithm from the service, so an empty
                        // name is passed.
                        AddCertificateAlgorithm("", signatureTimestamp.certificate);
                    }
                }

                v.chain = new JArray();
                dynamic cert = GetCertJson(vr);

                // The mapped status replaces whatever certificate_status.result GetCertJson set,
                // and errors is reset to a new array below.
                cert.certificate_status.result = VipNetStatusToSelreRaStatus(vr.CertificateStatus);

                cert.certificate_status.errors = new JArray();
                if (vr.CertificateStatus != 0)
                {
                    cert.certificate_status.errors.Add(GetErrorObject(vr.CertificateErrorCode.ToString(),
                        vr.CertificateMessage));
                }

                // Copies the mapped certificate result into the signature-level summary so both
                // places agree.
                v.sign_info_status.certificate_status = cert.certificate_status.result;

                AddCertificateAlgorithm(vr.CertificateAlgorithm, cert);

                // Any failing part marks the whole signature as -1; a null certificate or CAdES
                // status counts as success, while the sign status must be exactly 0.
                if (vr.SignStatus != 0 || vr.CertificateStatus is not (null or 0) || vr.CadesStatus is not (null or 0))
                {
                    v.signature_status = -1;
                }

                v.chain.Add(cert);

                scrs.Add(v);

                // Certificates are collected only on request and only when the service returned
                // one, so this list can be shorter than the signature list.
                if (selreRaVerifyModel.GetCertificates && !string.IsNullOrEmpty(vr.CertificateBase64))
                {
                    dynamic crt = new JObject();
                    crt.certificate = vr.CertificateBase64;
                    crts.Add(crt);
                }

                signatures_number++;
            }

            // Every returned signature is counted as a GOST signature, so both totals are always
            // equal.
            obj.result.signatures_number = verifyeds.Length;
            obj.result.gost_signatures_number = verifyeds.Length;
            dynamic gostScrs = new JObject();
            gostScrs.checked_extended_key_usages = new JArray();
            gostScrs.checked_policies = new JArray();
            gostScrs.verification_flag = 0;
            gostScrs.revocation_flag = 0;
            gostScrs.revocation_mode = 0;
            gostScrs.check_qualified_mode = 0;
            gostScrs.final_result = false;
            obj.result.verification_conditions = gostScrs;

            return obj;
        }
    }
}
