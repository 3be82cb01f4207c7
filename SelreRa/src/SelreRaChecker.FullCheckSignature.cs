using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Cms;

namespace SelreRa
{
    /// <summary>
    ///     Плагин для проверки ЭП
    /// </summary>
    public partial class SelreRaChecker
    {
        /// <summary>
        ///     Полная проверка (всех подписей)
        /// </summary>
        public JObject FullCheckSignature(SignedCms signedCms, int resultFormat, bool getCerts, byte[] data, byte[] sign,
            bool verifyOnlyGost)
        {
            dynamic result = new JObject();
            result.result = new JObject();
            result.result.signatures = new JArray();
            result.certificates = new JArray();

            //Получаем подписи для проверки
            var allSigners = signedCms.SignerInfos.Cast<SignerInfo>().ToList();
            var signers = allSigners.Where(SelreRaUtils.IsGostSigner).ToList();

            var signersForVerify = verifyOnlyGost ? signers : allSigners.ToList();
            var viaBcSigners = new List<SignerInformation>();
            if (signedCms.SignerInfos.Count > 0)
            {
                // The BouncyCastle view is built from the re-encoded CMS. It is built only when
                // signers exist, so an empty CMS leaves the list empty.
                var cmsSignedData = new CmsSignedData(signedCms.Encode());
                viaBcSigners = cmsSignedData.GetSignerInfos().GetSigners().Cast<SignerInformation>()
                    .Where(info => !verifyOnlyGost || SelreRaUtils.IsGostSigner(info)).ToList();
            }

            var i = 0;
            foreach (var signerInfo in signersForVerify)
            {
                var cert = SelreRaParser.GetSignerInfoCert(signerInfo);
                // One signer without a certificate aborts the whole check rather than just that
                // signature.
                if (cert == null)
                {
                    throw new Exception("ЭП не содержит сертификат подписанта");
                }
                // viaBcSigners[i] is paired by position with signerInfo, so both lists must keep
                // the same order and the same GOST filter. Otherwise the wrong BouncyCastle signer
                // is checked, or the index runs past the end.
                result.result.signatures.Add(FullCheckSignerInfo(signerInfo, viaBcSigners[i], cert,
                    signedCms.Detached, resultFormat, data, sign, i, null, verifyOnlyGost));
                i++;
                if (getCerts)
                {
                    result.certificates.Add(new JObject(
                        new JProperty("certificate", Convert.ToBase64String(cert.RawData))));
                }
            }

            // This counts every signer, even when only GOST signatures were verified.
            result.result.signatures_number = signedCms.SignerInfos.Count;
            result.result.gost_signatures_number = signers.Count;
            result.result.verification_conditions = GetVerificationConditions();

            //Прошли ли проверку все подписи
            bool allOK = true;
            // If the verification conditions fail, the result is returned with no final_result
            // field at all.
            if (!(bool)result.result.verification_conditions.final_result)
            {
                return result;
            }

            Log.Info("Выполняется проверка подлинности данных.");
            // A document with no signatures is never reported as authentic.
            if (signedCms.SignerInfos.Count == 0)
            {
                result.result.final_result = 0;
                return result;
            }
            foreach (dynamic signature in result.result.signatures)
            {
                // Only signature_status 0 counts as valid. Any other value makes final_result 0.
                if (signature.signature_status == 0) continue;
                Log.Error("Одна из КЭП недействительна, подлинность данных не подтверждена");
                allOK = false;
                break;
            }

            result.result.final_result = allOK ? 1 : 0;

            return result;
        }

    }
}
