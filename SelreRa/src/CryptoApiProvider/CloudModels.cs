using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SelreRa.Models;
using Newtonsoft.Json.Linq;

namespace SelreRa.CryptoApiProvider
{
    // Модели операций облачного провайдера: та же логика, что у локальных моделей, а криптографическая
    // операция выполняется сервисом облачной подписи через ICloudServiceProxy.

    public class CloudSignModel : SignModel
    {
        /// <summary>
        /// This must be set before any operation, because every override calls it without a null
        /// check.
        /// </summary>
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        protected override byte[] InternalCreateSignature() => CloudServiceProxy.Sign(this);

        /// <summary>
        /// The verify model gets the same proxy, so checking a fresh signature also goes through
        /// the service.
        /// </summary>
        protected override VerifyModel CreateVerifyModel() => new CloudVerifyModel { CloudServiceProxy = CloudServiceProxy };
    }

    public class CloudSignEncryptModel : SignEncryptModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        protected override byte[] InternalCreateSignature() => CloudServiceProxy.Sign(this);

        protected override byte[] EncryptData(byte[] contentData, List<ReceiverModel> receiverList)
            => CloudServiceProxy.Encrypt(contentData, Certificates(receiverList));

        protected override VerifyModel CreateVerifyModel() => new CloudVerifyModel { CloudServiceProxy = CloudServiceProxy };

        /// <summary>
        /// Receivers whose Source is not an X509Certificate2 are dropped silently, so an empty list
        /// can reach Encrypt.
        /// </summary>
        internal static IList<X509Certificate2> Certificates(List<ReceiverModel> receiverList)
            => receiverList.Select(r => r.Source).OfType<X509Certificate2>().ToList();
    }

    public class CloudEncryptModel : EncryptModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        protected override byte[] EncryptData(byte[] contentData, List<ReceiverModel> receiverList)
            => CloudServiceProxy.Encrypt(contentData, CloudSignEncryptModel.Certificates(receiverList));
    }

    public class CloudDecryptModel : DecryptModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        /// <summary>Контейнер разбирает сервис: локально получатели не читаются.</summary>
        protected override void DecodeContent(byte[] contentData)
        {
        }

        /// <summary>
        /// ContentData is sent whole, with nothing parsed locally first.
        /// </summary>
        protected override byte[] DecryptData() => CloudServiceProxy.Decrypt(ContentData);
    }

    public class CloudSignXmlModel : SignXmlModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        protected override byte[] InternalSignXml() => CloudServiceProxy.SignXml(this);

        protected override VerifyXmlModel CreateVerifyXmlModel() => new CloudVerifyXmlModel { CloudServiceProxy = CloudServiceProxy };
    }

    public class CloudVerifyModel : VerifyModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        /// <summary>
        /// Unlike the base CheckSignature, this does not set SignedCms, so it stays unset for cloud
        /// verification.
        /// </summary>
        protected override JObject CheckSignature() => CloudServiceProxy.VerifySignature(this);
    }

    public class CloudVerifyXmlModel : VerifyXmlModel
    {
        public ICloudServiceProxy CloudServiceProxy { get; set; }

        protected override JObject CheckSignature() => CloudServiceProxy.VerifyXmlSignature(this);
    }
}
