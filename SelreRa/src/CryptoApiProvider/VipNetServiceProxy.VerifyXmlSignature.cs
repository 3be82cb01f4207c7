using System;
using System.Linq;
using System.Net.Http;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelreRa.Models;
using SelreRa.utils;
using SelreRa.VipNetPKI105Model;

namespace SelreRa.CryptoApiProvider
{
    public partial class VipNetServiceProxy : ICloudServiceProxy
    {
        /// <summary>
        /// Builds a JSON verification report from the verify_info service answer, and appends each
        /// signer certificate to the model's XmlCertificate2 list as a side effect.
        /// </summary>
        public JObject VerifyXmlSignature(VerifyXmlModel selreRaVerifyXmlModel)
        {

            // Content is built through a factory, so Post can create a fresh body for each request
            // it sends.
            Func<HttpContent> createPostContentFunc = () =>
            {
                var content = new MultipartFormDataContent();
                content.Add(new ByteArrayContent(selreRaVerifyXmlModel.ContentData), "\"file\"");
                FixBoundaryQuotes(content);

                return content;
            };

            // The skeleton is created before the call, so the early return for a document without
            // signatures still yields empty signatures and certificates arrays.
            dynamic result = new JObject();
            result.result = new JObject();
            result.result.signatures = new JArray();
            result.certificates = new JArray();

            VerifyInfo[] verifyInfoArray;

            try
            {
                verifyInfoArray = Post<VerifyInfo[]>("verify_info", createPostContentFunc);

            }
            catch (Exception ex)
            {
                // Matched by message text, so a change in the service's wording turns this case
                // back into a thrown exception.
                if (ex.Message.Contains("XML файл не содержит XMLDSig подписей"))
                {
                    //бывает, что vipnent_pki отдает такое на входе
                    //соответственно, упасть на этом нельзя
                    return result;
                }
                throw;
            }


            // sign_index is 1-based and follows the order of the service's array.
            int i = 1;
            foreach (var verifyInfoModel in verifyInfoArray)
            {
                dynamic singInfo = new JObject();
                singInfo.signature_status = 0;
                singInfo.sign_index = i;
                singInfo.signature_date = ConvertVipNetDateTimeStringToSelreRa(verifyInfoModel.SignTime);
                singInfo.sign_info_status = new JObject();
                singInfo.sign_info_status.verification_status = VipNetStatusToSelreRaStatus(verifyInfoModel.SignStatus);
                singInfo.sign_info_status.qualified_status = -2;
                singInfo.sign_method = string.Empty;
                singInfo.sign_type = new JArray();
                singInfo.canonic_method = string.Empty;
                singInfo.references = new JArray();

                // XmldsigReferences is a JSON string of its own, and it must parse as an array or
                // the whole call fails.
                var referencesRoot = JArray.Parse(verifyInfoModel.XmldsigReferences);

                foreach (dynamic reference in referencesRoot)
                {
                    dynamic referencesJsonObject = new JObject();
                    referencesJsonObject.uri = reference.uri;
                    referencesJsonObject.type = reference.type;
                    referencesJsonObject.transforms = new JArray();
                    singInfo.references.Add(referencesJsonObject);
                }

                singInfo.chain = new JArray();
                dynamic certificateJObject = GetCertJson(verifyInfoModel);
                //теперь честно основываем проверку сертификата на статусе сертификата

                certificateJObject.certificate_status.result = VipNetStatusToSelreRaStatus(verifyInfoModel.CertificateStatus);
                certificateJObject.certificate_status.errors = new JArray();
                // Only a nonzero status adds an error entry; a null CertificateStatus also adds
                // one, with the code rendered by ToString.
                if (verifyInfoModel.CertificateStatus != 0)
                {
                    certificateJObject.certificate_status.errors.Add(GetErrorObject(verifyInfoModel.CertificateErrorCode.ToString(), verifyInfoModel.CertificateMessage));
                }

                singInfo.sign_info_status.certificate_status = certificateJObject.certificate_status.result;
                AddCertificateAlgorithm(verifyInfoModel.CertificateAlgorithm, certificateJObject);

                singInfo.chain.Add(certificateJObject);
                // A signature is marked -1 when its sign status is nonzero or a certificate status
                // is present and nonzero; a missing certificate status alone does not fail it.
                if (verifyInfoModel.SignStatus != 0 || (verifyInfoModel.CertificateStatus.HasValue && verifyInfoModel.CertificateStatus != 0))
                {
                    singInfo.signature_status = -1;
                }

                result.result.signatures.Add(singInfo);


                // The base64 text goes into the report unchanged, while the X509Certificate2 is
                // built from the length-fixed string; bad base64 throws and aborts the whole
                // report.
                if (!string.IsNullOrEmpty(verifyInfoModel.CertificateBase64))
                {
                    dynamic cert = new JObject();
                    cert.certificate = verifyInfoModel.CertificateBase64;
                    result.certificates.Add(cert);

                    var cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                        Convert.FromBase64String(
                            SelreRaUtils.FixBase64StringLengthIfNeeded(verifyInfoModel.CertificateBase64)));
                    selreRaVerifyXmlModel.XmlCertificate2.Add(cert2);
                }
                i++;
            }

            result.result.signatures_number = verifyInfoArray.Length;
            // Every returned signature is counted as GOST, so both counts are equal.
            result.result.gost_signatures_number = verifyInfoArray.Length;
            result.result.type_sign_xml = 1;
            dynamic fastCheck = new JObject();
            fastCheck.checked_extended_key_usages = new JArray();
            fastCheck.checked_policies = new JArray();
            fastCheck.verification_flag = 0;
            fastCheck.revocation_flag = 0;
            fastCheck.revocation_mode = 0;
            fastCheck.check_qualified_mode = 0;
            fastCheck.final_result = false;
            result.result.verification_conditions = fastCheck;

            return result;
        }
    }
}
