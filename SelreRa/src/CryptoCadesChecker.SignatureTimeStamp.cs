using System;
using System.Dynamic;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Version = System.Version;

namespace SelreRa
{
	public partial class CryptoCadesChecker
	{
		/// <summary>
		/// Copies certificates carried in the certificate-values attribute into the extra store so
		/// later chain checks can find them; a null table or a missing attribute leaves the store
		/// unchanged.
		/// </summary>
		private void AddCertificatesToStore(Securty.MemoryStore additionalStore, AttributeTable unsignedAttributes)
		{
			var certificateValuesAttr = unsignedAttributes?[PkcsObjectIdentifiers.IdAAEtsCertValues];
			if (certificateValuesAttr == null)
			{
				return;
			}

			foreach (var attrValue in certificateValuesAttr.AttrValues)
			{
				try
				{
					var certificateValues = CertificateValues.GetInstance(((Asn1Encodable)attrValue).ToAsn1Object());
					var x509Certificates = certificateValues.GetCertificates();
					foreach (var cert in x509Certificates)
					{
						// Each certificate is added on its own, so one that fails to add is logged
						// and skipped without stopping the rest.
						try
						{
							additionalStore.Add(cert.GetDerEncoded());
						}
						catch (Exception ex)
						{
							CryptoLogger.Log.Error(string.Format("Ошибка при добавлении сертификата {0} в дополнительное хранилище", cert.SerialNumber), ex);
						}
					}
				}
				catch (Exception ex)
				{
					CryptoLogger.Log.Error("Ошибка при получении сертификатов из атрибута ЭП", ex);
				}
			}
		}

		/// <summary>
		/// Picks the highest format level whose flags are all set, checked from highest to lowest;
		/// with none of them set the signature counts as BES.
		/// </summary>
		private static SignCadesFormat GetSignFormat(SignCadesFlags flags)
		{
			var t = (SignCadesFormat)flags;
			if (t.HasFlag(SignCadesFormat.XLongType1))
			{
				return SignCadesFormat.XLongType1;
			}
			if (t.HasFlag(SignCadesFormat.XType1))
			{
				return SignCadesFormat.XType1;
			}
			if (t.HasFlag(SignCadesFormat.C))
			{
				return SignCadesFormat.C;
			}
			if (t.HasFlag(SignCadesFormat.T))
			{
				return SignCadesFormat.T;
			}
			return SignCadesFormat.Bes;
		}

		private bool CheckSignTimeStamp(SignerInformation info, X509Certificate2 signerCertificate, Securty.MemoryStore additionalStore,	ref dynamic cades)
		{
			CryptoLogger.Log.Info("Декодирование штампа времени на ЭП");
			cades.signature_timestamp = new JObject();
			// The timestamp's own certificates go into the store before TimeStampToJson runs, so
			// its check can use them.
			var tstAttr = info.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
			object dataTimestamp = cades.signature_timestamp;
			TimeStampToken token = DecodeTimeStampFromAttribute(tstAttr, ref dataTimestamp);
			if (token == null)
			{
				cades.errors.Add("Не удалось декодировать штамп времени на ЭП");
				return false;
			}

			AddCertificatesToStore(additionalStore, token.UnsignedAttributes);

			var signature = info.GetSignature();
			cades.signature_timestamp = TimeStampToJson(token, signature, additionalStore, cades.errors);

			var tsaTime = token.TimeStampInfo.GenTime.ToUniversalTime();
			// Both bounds are strict and compared in UTC, so a timestamp exactly at NotBefore or
			// NotAfter counts as outside validity.
			var timeValid = signerCertificate.NotBefore.ToUniversalTime() < tsaTime && signerCertificate.NotAfter.ToUniversalTime() > tsaTime;
			cades.signature_timestamp.time_valid = timeValid ? 0 : -1;
			if (!timeValid)
			{
				cades.errors.Add("Сертификат ЭП не был действителен на момент формирования штампа времени");
			}
			// Success needs both the validity window and a zero verification status from the
			// timestamp check.
			return timeValid && cades.signature_timestamp.verification_status == 0;
		}
	}
}
