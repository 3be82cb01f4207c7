/*
 * Declares the operations a cloud signing service must provide: certificate lookup by serial
 * number and status, signing of raw and XML data, verification returning JSON, encryption to a
 * list of recipient certificates, decryption, and hashing by an algorithm OID.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using SelreRa.Models;

namespace SelreRa.CryptoApiProvider
{
    public interface ICloudServiceProxy
    {
        void Authenticate();

        X509Certificate2 GetCertificate(string certificateSerialNumber);

        JObject GetCurrentCertificateStatus();

        byte[] Sign(SignModel selreRaSignModel);

        byte[] SignXml(SignXmlModel selreRaSignXmlModel);

        JObject VerifySignature(VerifyModel selreRaVerifyModel);

        JObject VerifyXmlSignature(VerifyXmlModel selreRaVerifyXmlModel);

        byte[] Encrypt(byte[] content, IList<X509Certificate2> recipients);

        byte[] Decrypt(byte[] content);

        string CalculateHash(byte[] rawContent, string hashAlgorithmOid);
    }
}
