using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using SelreRa.models;
using SelreRa.Properties;
using SelreRa.utils;
using CrPluginAPI.Enums;
using log4net;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Cms;
using ChainStatus = System.Security.Cryptography.X509Certificates.X509ChainStatus;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Builds the JSON status for one signer and recurses into its counter-signatures; nested
        /// calls pass a dotted strIndex and the matching BouncyCastle counter-signer.
        /// </summary>
        public JObject FullCheckSignerInfo(SignerInfo info, SignerInformation signerInfoBc, X509Certificate2 signerCert, bool detached, int resultFormat, byte[] data,
            byte[] sign, int signerIndex, string strIndex, bool verifyOnlyGost)
        {
            dynamic signStatus = new JObject();

            //Set sign status
            signStatus.signature_status = 0;
            
            //Set sign date
            signStatus.signature_date = SelreRaParser.GetSignDate(signerInfoBc.ToSignerInfo(), "");

            //Set sign check sum
            var hashAlgName = info.DigestAlgorithm.FriendlyName ?? info.DigestAlgorithm.Value.OidToString();
            // Keeps the 2012 name but appends the 2018 standard name so both designations appear
            // in the report.
            hashAlgName = hashAlgName.Replace("ГОСТ Р 34.11-2012", "ГОСТ Р 34.11-2012 (ГОСТ 34.11-2018)");
            signStatus.hash_algorithm = $"{hashAlgName} ({info.DigestAlgorithm.Value})";
            signStatus.signature_check_sum = SelreRaParser.GetMessageDigest(signerInfoBc.ToSignerInfo());

            if (string.IsNullOrEmpty(strIndex))
            {
                signStatus.sign_index = signerIndex + 1;
            }
            else
            {
                signStatus.sign_index = strIndex;
            }

            //Counter sign verify info
            if (info.CounterSignerInfos.Count > 0)
            {
                Log.Info("Обнаружены заверяющие ЭП.");

                signStatus.counter_signatures = new JArray();

                int checkIndex = 0;

                var allCounterSigners = info.CounterSignerInfos.Cast<SignerInfo>().ToList();
                var bcCounterSigners = signerInfoBc.GetCounterSignatures().GetSigners().Cast<SignerInformation>().ToList();
                var signerInfoList = allCounterSigners.Where(SelreRaUtils.IsGostSigner).ToList();

                // When verifyOnlyGost is set, non-GOST counter-signers are skipped entirely and do
                // not consume an index number.
                var infos = verifyOnlyGost ? 
                    signerInfoList : //список состоит из только из госты подписей
                    allCounterSigners;//список состоит из всех подписей, даже если не гост

                foreach (SignerInfo counSignerInfo in infos)
                {
                    JObject signStatusCounterSign = null;

                    string strIndex2;

                    if (!string.IsNullOrWhiteSpace(strIndex))
                    {
                        // Nested indexes extend the parent's path, e.g. parent "2.1" with third
                        // counter-signer gives "2.1.3"; at top level signer 1 (index 0) gives
                        // "1.1".
                        strIndex2 = $"{strIndex}.{checkIndex + 1}";
                    }
                    else
                    {
                        strIndex2 = $"{signerIndex + 1}.{checkIndex + 1}";
                    }

                    try
                    {
                        var cert = SelreRaParser.GetSignerInfoCert(counSignerInfo);
                        // A failure in one counter-signature is logged and dropped from the array,
                        // so the remaining counter-signatures are still reported.
                        signStatusCounterSign = FullCheckSignerInfo(counSignerInfo, bcCounterSigners[allCounterSigners.IndexOf(counSignerInfo)], cert, detached, resultFormat, data, sign, checkIndex, strIndex2, verifyOnlyGost);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    // The index advances even when the check failed, so later counter-signatures
                    // keep their positional numbers and gaps show failures.
                    checkIndex++;

                    if (signStatusCounterSign != null)
                    {
                        signStatus.counter_signatures.Add(signStatusCounterSign);
                    }
                }
            }

            //Set sign_info_status
            signStatus.sign_info_status = new JObject();

            dynamic signInfoVerifyResultJson = GetJsonVerifyResult();
            try
            {
                // Only top-level signers are verified against the whole message;
                // counter-signatures have no message position and are checked through their own
                // SignerInfo.
                if (string.IsNullOrWhiteSpace(strIndex))
                {
                    if (detached)
                    {
                        SelreRaUtils.VerifyDetachedMessageSignature(data, sign, signerCert, signerIndex);
                    }
                    else if (sign != null && sign.Length > 0)
                    {
                        SelreRaUtils.VerifyMessage(sign, signerCert, signerIndex);
                    }
                    else if (data != null && data.Length > 0)
                    {
                        SelreRaUtils.VerifyMessage(data, signerCert, signerIndex);
                    }
                }
                else
                {
                    // Passing true verifies the signature value only, without building or
                    // validating the certificate chain.
                    info.CheckSignature(true);
                }
            }
            catch (Exception ex)
            {
                // Any verification exception is turned into CV_ERROR in the report instead of
                // aborting the whole check.
                signInfoVerifyResultJson[Result] = (int) CryptoVerifyMessageResult.CV_ERROR;
                signInfoVerifyResultJson.errors.Add(GetJsonError(ex.Message));
            }

            signStatus.sign_info_status.verification_status = signInfoVerifyResultJson[Result];

            //Add sign attributes
            if ((resultFormat & (int) SignProfiveResultFormat.CPRF_SIGN_ATTRIBUTES) == (int) SignProfiveResultFormat.CPRF_SIGN_ATTRIBUTES)
            {
                BuildSignedAttributeBlockJson(info, signStatus);
                BuildUnsignedAttributesBlockJson(info, signStatus);
            }

            //Chaining
            bool withRevocation = (resultFormat & (int) SignProfiveResultFormat.CPRF_CHAIN_WITH_REVOCATION) == (int) SignProfiveResultFormat.CPRF_CHAIN_WITH_REVOCATION;
            bool checkRevocation = (resultFormat & (int) SignProfiveResultFormat.CPRF_CHECK_CERT_STATUS) == (int) SignProfiveResultFormat.CPRF_CHECK_CERT_STATUS;
            signStatus[Chain] = GetChainJson(signerCert, withRevocation, checkRevocation);

            //Add sign_verification_status
            AddStatus(signStatus);

            // With CAdES checking disabled, the format is always reported as BES without
            // inspecting the attributes.
            if (_conf.DisableVerifyCades)
            {
                signStatus.sign_format = (int)SignCadesFormat.Bes;
                signStatus.sign_format_description = EnumHelper.GetEnumDescription(SignCadesFormat.Bes);
            }
            else
            {
                // Runs after AddStatus so the CAdES checker sees the completed status object,
                // including the chain.
                new CryptoCadesChecker(this, withRevocation).CheckSignerInfo(info, signerInfoBc, signerCert, signStatus);
            }


            return signStatus;
        }

    }
}
