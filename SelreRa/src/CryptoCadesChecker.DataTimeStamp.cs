using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using SelreRa.Securty;
using SelreRa.utils;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using OcspResp = Org.BouncyCastle.Ocsp.OcspResp;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SelreRa
{
    public partial class CryptoCadesChecker
    {
        /// <summary>
        /// Returns true only when the timestamp decodes and its signature check sets
        /// verification_status to 0. Any decode or verification error goes into cades.errors, and
        /// timeStampToken stays null when decoding fails.
        /// </summary>
        private bool CheckDataTimeStamp(SignerInformation info, MemoryStore additionalStore, ref dynamic cades,
            out TimeStampToken timeStampToken)
        {
            CryptoLogger.Log.Info("Декодирование штампа времени на данные");
            cades.data_timestamp = new JObject();
            // The data timestamp is read from the signer's unsigned attributes under the ESC
            // timestamp OID.
            var attr = info.UnsignedAttributes[PkcsObjectIdentifiers.IdAAEtsEscTimeStamp];
            var jArrayData = cades.data_timestamp;
            // On decode failure this writes verification_status = -1 into the new
            // cades.data_timestamp object before the early return.
            timeStampToken = DecodeTimeStampFromAttribute(attr, ref jArrayData);
            if (timeStampToken == null)
            {
                cades.errors.Add("Не удалось декодировать штамп времени на данные");
                return false;
            }
            // Certificates carried in the token's unsigned attributes must be in the store before
            // verification, so the TSA chain can be built from them.
            AddCertificatesToStore(additionalStore, timeStampToken.UnsignedAttributes);
            //проверим штамп времени
            var dataToCheck = SelreRaUtils.GetArrayForDataTimeStamp(info, info.UnsignedAttributes);
            // This replaces the object created above, so the -1 status set during decoding never
            // survives a successful decode.
            cades.data_timestamp = TimeStampToJson(timeStampToken, dataToCheck, additionalStore, cades.errors);
            return cades.data_timestamp.verification_status == 0;
        }

        /// <summary>
        ///     Декодирует штамп времени из атрибута
        /// </summary>
        /// <param name="attribute">атрибут</param>
        /// <returns></returns>
        private TimeStampToken DecodeTimeStampFromAttribute(Attribute attribute, ref dynamic jsonResult)
        {
            try
            {
                // Only the first value of the attribute is decoded. An empty or malformed value
                // throws, and the catch turns it into null.
                return new TimeStampToken(ContentInfo.GetInstance(attribute.AttrValues[0].ToAsn1Object()));
            }
            catch (Exception e)
            {
                CryptoLogger.Log.Error("Не удалось декодировать штамп времени", e);
                jsonResult.verification_status = -1;
                return null;
            }
        }

        /// <summary>
        ///     Преобразует штамп времени в json
        /// </summary>
        /// <param name="timeStamp">штамп времени</param>
        /// <param name="dataToCheck">Данные для проверки контноллера </param>
        /// <param name="additionalStore">Дополнительное хранилище</param>
        /// <param name="errorList">массив для занчений с ошибками</param>
        /// <returns></returns>
        private JObject TimeStampToJson(TimeStampToken timeStamp, byte[] dataToCheck, MemoryStore additionalStore, JArray errorList)
        {
            dynamic jsonResult = new JObject();
            try
            {
                // The signature is checked against the bytes built from the signer info, not
                // against the original content. Any exception counts as a failed check.
                SelreRaUtils.VerifyTimeStampSignature(timeStamp.GetEncoded(), dataToCheck, additionalStore);
                jsonResult.verification_status = 0;
            }
            catch (Exception e)
            {
                var errorText = "Ошибка в результате проверки маткорректности штампа времени: " + e.Message;
                errorList.Add(errorText);
                CryptoLogger.Log.Error(errorText, e);
                jsonResult.verification_status = -1;
            }
            // Field extraction is separate from verification, so serial, time and policy are still
            // reported for a timestamp that failed verification.
            try
            {
                jsonResult.serial = SelreRaElemToString.SerialToHexString(timeStamp.TimeStampInfo.SerialNumber);
                // GenTime is converted to the machine's local time zone, so the same token prints
                // differently on different hosts.
                jsonResult.time = timeStamp.TimeStampInfo.GenTime.ToLocalTime().ToString(Constants.CrDateTimeF);
                jsonResult.policy = timeStamp.TimeStampInfo.Policy;
                var cert = timeStamp.GetCertificates("Collection")
                    .GetMatches(timeStamp.SignerID).Cast<X509Certificate>().FirstOrDefault();
                if (cert != null)
                {
                  
                    var c = new X509Certificate2(DotNetUtilities.ToX509Certificate(cert));
                    jsonResult.certificate = _selreRaChecker.GetCertJson(c, _isFull, null);
                }
            }
            catch (Exception e)
            {
                errorList.Add("Не удалось получить информацию о штампе времени");
                CryptoLogger.Log.Error("Ошибка при получении параметров штампа времени", e);
                // A failure here also marks the whole timestamp as failed, even if the signature
                // verified.
                jsonResult.verification_status = -1;
            }
            return jsonResult;
        }
    }
}
