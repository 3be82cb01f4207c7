using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    internal partial class OldSelreRaChecker
    {
        /// <summary>
        /// Builds the per-signer JSON: date, digest algorithm, checksum, signature check result,
        /// optional attributes and the certificate chain, then applies AddStatus.
        /// </summary>
        public JObject FullCheckSignerInfo(SignerInfo info, int resultFormat)
        {
            dynamic signJson = new JObject();
            signJson.signature_status = 0;
            signJson.signature_date = SelreRaParser.GetSignDate(info, "");
            signJson.hash_algorithm = string.Format("{0} ({1})",
                info.DigestAlgorithm.FriendlyName,
                info.DigestAlgorithm.Value);
            signJson.signature_check_sum = SelreRaParser.GetMessageDigest(info);
            signJson.sign_info_status = new JObject();
            dynamic signStatusJson = GetJsonVerifyResult();
            try
            {
                // CheckSignature(true) verifies only the signature value and skips certificate
                // validation; chain trust is reported separately through GetChainJson.
                info.CheckSignature(true);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                signStatusJson.result = -1;
                signStatusJson.errors.Add(GetJsonError(e.Message));
            }
            // Only the numeric result is copied into the output; the collected error messages in
            // signStatusJson stay out of signJson.
            signJson.sign_info_status.verification_status = signStatusJson.result;

            // Both bits of FullAttObj must be set, so a partial match does not emit attribute
            // blocks.
            if ((resultFormat & (int) ResultFormat.FullAttObj) == (int) ResultFormat.FullAttObj)
            {
                BuildSignedAttributeBlockJson(info, signJson);
                BuildUnsignedAttributesBlockJson(info, signJson);
            }
            // Masking keeps only the FullCertInfo bits; full certificate details are written only
            // when all of them are present.
            var formats = (ResultFormat)(resultFormat & (int)ResultFormat.FullCertInfo);
            signJson.chain = GetChainJson(SelreRaParser.GetSignerInfoCert(info),
                    formats == ResultFormat.FullCertInfo);
            AddStatus(signJson);
            return (JObject)signJson;
        }

        /// <summary>
        /// Построение Json-цепи используя стандартный механизм верификации цепи сертификатов.
        /// </summary>
        /// <param name="cert">проверяемый стертификат</param>
        /// <param name="isFull">выгружать ли подробную информацию</param>
        public JArray GetChainJson(X509Certificate2 cert, bool isFull)
        {
            JArray chainObjects = new JArray();
            X509Certificate2Collection extraCertCollection = new X509Certificate2Collection();
            extraCertCollection.Add(cert);
            X509Chain chain = null;
            try
            {
                // The signer certificate is passed as an extra certificate for chain building; any
                // failure here is logged and yields an empty chain array.
                chain = GetVerifyChain(extraCertCollection);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            if (chain == null) return chainObjects;
            // The Build result is ignored; the elements are listed whether or not the chain is
            // valid.
            chain.Build(cert);
            //фиксируем подробности по цепи путем прохода по всем объектам сертификатов
            if (chain.ChainElements == null || chain.ChainElements.Count <= 0)
                return chainObjects;
            foreach (X509ChainElement chainElement in chain.ChainElements)
            {
                chainObjects.Add(GetCertJson(chainElement.Certificate, isFull));
            }
            return chainObjects;
        }

        private static void BuildUnsignedAttributesBlockJson(SignerInfo info, dynamic signJson)
        {
            dynamic items = new JArray();
            foreach (dynamic jUnsignedAttribute in
                info.UnsignedAttributes.Cast<CryptographicAttributeObject>().Select(item => SetAttributeJson(item)))
            {
                items.Add(jUnsignedAttribute);
            }
            // The unsigned_attributes key is added only when at least one attribute exists, so
            // consumers must handle its absence.
            if (items.HasValues)
                signJson.unsigned_attributes = items;
        }
    }
}
