using SelreRa.utils;

namespace SelreRa.Models
{
    /// <summary>
    /// Модель добавления заверяющей ЭП: подпись подписи с номером SignatureNumber (все подписи, если номер не задан).
    /// </summary>
    public class CounterSignModel : SignModel
    {
        public override SelreRaOperationEnum Operation => SelreRaOperationEnum.CounterSign;

        /// <summary>Номер заверяемой подписи (с 1).</summary>
        public string SignatureNumber { get; set; }

        public void SetContentData(byte[] contentData, byte[] signatureData)
        {
            SetContentData(contentData, signatureData, contentData == null);
        }

        protected override byte[] InternalCreateSignature()
        {
            var signedCms = SelreRaUtils.CreateDotnetSignedCms(ContentData, SignatureData, Attached);
            return CryptoBase.NetSigner.CreateSignature(signedCms, SignatureData, SignFormat,
                CryptoBase.NetChecker, ResourceId, SignComment,
                AddResourceId, (int)SignUsage, true, SignatureNumber);
        }
    }
}
