using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using SelreRa.utils;
using Newtonsoft.Json.Linq;

namespace SelreRa.Models
{
    /// <summary>
    /// Модель проверки ЭП формата XMLDSig: контент - подписанный XML, сертификаты подписей берутся из него.
    /// </summary>
    public class VerifyXmlModel : VerifyModel
    {
        /// <summary>
        /// Reports this model as the XMLDSig check so callers can route on the operation.
        /// </summary>
        public override SelreRaOperationEnum Operation => SelreRaOperationEnum.VerifyXml;

        /// <summary>Сертификаты подписей XML в порядке подписей результата.</summary>
        public X509Certificate2Collection XmlCertificate2 { get; set; } = new X509Certificate2Collection();

        public void SetContentData(byte[] contentData)
        {
            // Passes null for the second argument; the signed XML carries its own signatures.
            SetContentData(contentData, null);
        }

        protected override JObject CheckSignature()
        {
            var sigList = new CryptoXml(CryptoBase.GetCertificate().RawData).VerifyXml(ContentData);
            var result = new CryptoXml(CryptoBase.GetCertificate().RawData)
                .FullCheckSignatureXml(sigList, ResultFormat, CryptoBase.NetChecker, OnlyGost, out var certificates);
            // BuildSignList builds the tree from this collection, so it only reflects the most
            // recent CheckSignature call.
            XmlCertificate2 = certificates;
            return result;
        }

        protected override List<TreeSign> BuildSignList()
        {
            return SelreRaFormUtils.GetTreeSignList(XmlCertificate2, OnlyGost, VerifyJson);
        }
    }
}
