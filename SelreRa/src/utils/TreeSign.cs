using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SelreRa.SelreRaTypes;
using Org.BouncyCastle.Cms;
using Newtonsoft.Json.Linq;
using SelreRa.Annotations;


namespace SelreRa.utils
{
    /// <summary>
    /// One row of the signature tree: a signer or an attached certificate, with its check results
    /// and, for signers, a nested list of counter-signatures.
    /// </summary>
    public class TreeSign
    {
        /// <summary>
        /// Every status starts as Undefined so a row with no verify JSON, or with missing keys,
        /// shows "-" in each check column.
        /// </summary>
        public TreeSign()
        {
            IsCoSign = false;
            Res = "-";
            QualResult = (int)VerifyStatus.Undefined;
            MathResult = (int)VerifyStatus.Undefined;
            CertResult = (int)VerifyStatus.Undefined;
            CadesResult = (int)VerifyStatus.Undefined;
            CoSigns = null;
            SignatureStatus = (int)VerifyStatus.Undefined;
            MchdResult = (int)VerifyStatus.Undefined;
        }

        /// <summary>
        /// Recurses through GetCoSignInfo, so counter-signatures of counter-signatures become
        /// deeper rows.
        /// </summary>
        public TreeSign(SignerInformation item, CmsSignedData signedCms, string signNumber,
            bool verifyOnlyGost, [CanBeNull] JObject verifyJson, bool isCoSign = false) : this()
        {
            Num = signNumber;
            SignDate = SelreRaParser.GetSignDate(item.ToSignerInfo(), Constants.CrDateF + Environment.NewLine + Constants.CrTimeF);
            Certificate = SelreRaParser.GetSignerInfoCert(item, signedCms);

            Subject = Certificate.SubjectName.Name;
            Issuer = Certificate.IssuerName.Name;

            var serial = new System.Text.StringBuilder();

            if (Certificate.SerialNumber != null)
            {
                // The serial is split into 8-character chunks, one per line, so a long serial
                // wraps inside its cell; 20 characters give lines of 8, 8 and 4.
                foreach (var part in SelreRaUtils.Divider(Certificate.SerialNumber, 8))
                {
                    serial.AppendLine(part);
                }
            }

            SerialNumber = serial.ToString();

            if (verifyJson != null)
            {
                SetVerifyResult(verifyJson);
            }
            
            // Built after SetVerifyResult because the counter-signature JSON is taken from the
            // same verifyJson node.
            CoSigns = GetCoSignInfo(item, signedCms, signNumber, verifyOnlyGost, verifyJson);
            IsCoSign = isCoSign;
            Res = SelreRaFormUtils.GetResourceInfo(item.SignedAttributes, null);
        }

        /// <summary>
        /// Row for a bare certificate with no signature: no date, no counter-signatures, and
        /// CoSigns stays null.
        /// </summary>
        public TreeSign(X509Certificate2 item, string signNumber, [CanBeNull] JObject verifyJson) : this()
        {
            Num = signNumber;
            SignDate = string.Empty;

            Subject = item.SubjectName.Name;
            Issuer = item.IssuerName.Name;

            var serial = new System.Text.StringBuilder();

            if (item.SerialNumber != null)
            {
                foreach (var part in SelreRaUtils.Divider(item.SerialNumber, 8))
                {
                    serial.AppendLine(part);
                }
            }

            SerialNumber = serial.ToString();

            Certificate = item;

            if (verifyJson != null)
            {
                SetVerifyResult(verifyJson);
            }
        }

        /// <summary>
        /// Numbers children as parent number plus position, for example "2.1" and "2.2"; the result
        /// is empty, never null, when there are no counter-signatures.
        /// </summary>
        private List<TreeSign> GetCoSignInfo(SignerInformation item, CmsSignedData signedCms,
            string strCount, bool verifyOnlyGost, [CanBeNull] JObject verifyJson)
        {
            var coSigns = new List<TreeSign>();
            var coSignItems = verifyOnlyGost
                ? item.GetCounterSignatures().GetSigners().Cast<SignerInformation>()
                    .Where(SelreRaUtils.IsGostSigner).ToList()
                : item.GetCounterSignatures().GetSigners().Cast<SignerInformation>().ToList();

            // Null when verifyJson is null or has no "counter_signatures"; each child then gets a
            // null JSON and keeps Undefined statuses.
            var coSignJson = (JArray)verifyJson?.SelectToken("counter_signatures");

            // JSON entries are matched to signers by index k, so the verifier's array must be in
            // the same order as the list here; with GOST filtering the indexes are of the filtered
            // list. An array shorter than the list throws.
            for (var k = 0; k < coSignItems.Count; k++)
            {
                var signerInformationCoSign = coSignItems[k];

                // Already filtered above, so this check never skips anything.
                if (verifyOnlyGost && !SelreRaUtils.IsGostSigner(signerInformationCoSign))
                {
                    continue;
                }

                const bool isCoSign = true;
                var signNumber = $"{strCount}.{k + 1}";

                var coSign = new TreeSign(signerInformationCoSign, signedCms, signNumber,
                    verifyOnlyGost, (JObject)coSignJson?[k], isCoSign);

                coSigns.Add(coSign);
            }

            return coSigns;
        }

        public int SignatureStatus { get; set; }
        public string Num { get; set; }
        public string SignDate { get; set; }
        public string SerialNumber { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public int QualResult { get; set; }
        public string Res { get; set; }
        public int MathResult { get; set; }
        public int CertResult { get; set; }
        public int CadesResult { get; set; }
        public List<TreeSign> CoSigns { get; set; }
        public bool IsCoSign { get; set; }
        public X509Certificate2 Certificate { get; set; }
        public string Protocol { get; set; }
        public JObject VerifyJson { get; set; }
        public int MchdResult { get; set; }
        
        /// <summary>
        /// Missing keys leave the Undefined default; a present key whose value is not an integer
        /// throws on the cast.
        /// </summary>
        private void SetVerifyResult(JObject verifyJson)
        {
            VerifyJson = verifyJson;
            
            if (verifyJson.ContainsKey("sign_info_status"))
            {
                var signInfo = (JObject)verifyJson["sign_info_status"];
                
                if (signInfo.ContainsKey("qualified_status"))
                    QualResult = (int)signInfo["qualified_status"];

                if (signInfo.ContainsKey("verification_status"))
                    MathResult = (int)signInfo["verification_status"];

                if (signInfo.ContainsKey("certificate_status"))
                    CertResult = (int)signInfo["certificate_status"];

                if (signInfo.ContainsKey("cades_status"))
                    CadesResult = (int)signInfo["cades_status"];
                
                if (signInfo.ContainsKey("mchd_status"))
                    MchdResult = (int)signInfo["mchd_status"];
            }
            
            if (verifyJson.ContainsKey("signature_status"))
            {
                SignatureStatus = (int)verifyJson["signature_status"];
            }
        }
    }
}
