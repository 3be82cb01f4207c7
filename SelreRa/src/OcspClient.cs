using SelreRa.Securty;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System;
using System.Net;

namespace SelreRa
{
    /// <summary>
    /// Client for a single OCSP responder address.
    /// </summary>
    public class OcspClient : WebClient
    {
        public OcspClient(string url) : base(url)
        {
        }

		/// <summary>
		/// Выполняем запрос актуальных статусов сертификата
		/// </summary>
		public OcspResp Query(Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.Math.BigInteger eeSerialNumber)
        {
			CryptoLogger.Log.Debug("Запрос " + this);
			// The issuer name and key are hashed with GOST R 34.11, so the responder must accept
			// that hash algorithm.
			var certificateId = new CertificateID(
				CryptoProObjectIdentifiers.GostR3411.Id,
				issuerCert,
				eeSerialNumber);
            var generator = new OcspReqGenerator();
            generator.AddRequest(certificateId);
            var ocspReq = generator.Generate();
            OcspResp ocspResp;
            // The response is parsed inside the using block, before the stream is closed.
            using (var stream = Request(ocspReq.GetEncoded(), "application/ocsp-request"))
                ocspResp = new OcspResp(stream);

            // Any status other than 0 throws. Codes without a message below, such as 4, report
            // only the number.
            if (ocspResp.Status != 0)
            {
                string strErr = "Ошибка при обращении к службе OCSP. Код ошибки : " + ocspResp.Status;
                if (ocspResp.Status == 2)
                {
                    strErr += "\nВнутренняя ошибка в службе OCSP";
                }
                else if (ocspResp.Status == 1)
                {
                    strErr += "\nНезаконно подтвержденный запрос";
                }
                else if (ocspResp.Status == 5)
                {
                    strErr += "\nТребуется подпись";
                }
                else if (ocspResp.Status == 3)
                {
                    strErr += "\nПопытаться позднее";
                }
                else if (ocspResp.Status == 6)
                {
                    strErr += "\nНеавторизованный запрос";
                }
                throw new Exception(strErr);
            }
            return ocspResp;
        }

        public override string ToString()
        {
            return "Служба актуальных статусов сертификатов : " + Url;
        }

    }
}
