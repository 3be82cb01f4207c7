using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SelreRa.qualified;
using SelreRa.utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SelreRa
{
	public partial class SelreRaChecker
	{
		/// <summary>
		/// Builds the JSON description of a certificate. The CRL block is copied as given, and the
		/// public key and extension list are added only when isFull is true.
		/// </summary>
		public JObject GetCertJson(X509Certificate2 cert, bool isFull, JObject crlInfo)
		{
			dynamic result = new JObject();
			if (crlInfo != null) result.crl_count = 1;
			else
			{
				Log.Info("Данные о CRL не найдены, блок о списках отзывов не будет составлен.");
				result.crl_count = 0;
			}
			result.serial_number = cert.SerialNumber;
			if (cert.IssuerName.Name != null)
			{
				// Format(true) puts each RDN on its own line. Blank lines from the split are
				// skipped.
				var parts = cert.IssuerName.Format(true).Split('\n');
				result.issuer = new JArray();
				foreach (var item in parts.Where(item => !string.IsNullOrWhiteSpace(item)))
				{
					// AddFirst reverses the formatted name order, so the last RDN printed by
					// Format(true) becomes the first array element. Quotes are stripped from each
					// part.
					result.issuer.AddFirst(item.Trim().Replace("\"", ""));
				}
			}
			if (cert.Subject != null)
			{
				var parts = cert.SubjectName.Format(true).Split('\n');
				result.subject = new JArray();
				foreach (var item in parts.Where(item => !string.IsNullOrWhiteSpace(item)))
				{
					result.subject.AddFirst(item.Trim().Replace("\"", ""));
				}
			}
			result.thumbprint = cert.Thumbprint;
			result.not_before = cert.NotBefore.ToString(Constants.CrDateTimeF);
			result.not_after = cert.NotAfter.ToString(Constants.CrDateTimeF);
			result.version = cert.Version;
			result.sign_algorithm = new JObject();
			// The BouncyCastle copy supplies the signature algorithm OID and the raw signature
			// value, which the .NET certificate object is not used for here.
			var bouncyCert = DotNetUtilities.FromX509Certificate(cert);
			Log.Debug(bouncyCert);
			var sigAlg = new Oid { Value = bouncyCert.SigAlgOid }.FriendlyName;
			result.sign_algorithm.alg_oid = string.Format("{0} ({1})",
				sigAlg,
				bouncyCert.SigAlgOid);
			result.sign_algorithm.value = SelreRaUtils.ByteArrayToString(bouncyCert.GetSignature());
			var aOid = new Oid(cert.GetKeyAlgorithm());
			var certKeyAlgValue = aOid.FriendlyName;
			// FriendlyName can be null for an unknown OID, in which case the string shows only the
			// OID in parentheses.
			if (certKeyAlgValue != null)
				certKeyAlgValue = certKeyAlgValue.Replace("ГОСТ Р 34.10-2012",
					"ГОСТ Р 34.10-2012 (ГОСТ 34.10-2018)");
			result.public_key_alg = string.Format("{0} ({1})", certKeyAlgValue, aOid.Value);
			if (isFull)
				result.public_key = SelreRaUtils.ByteArrayToString(cert.PublicKey.EncodedKeyValue.RawData);
			var chain = GetVerifyChain();
			// The chain must be built before the status and qualified checks, since both read the
			// same chain object.
			chain.Build(cert);
			result.certificate_status = JsonCertStatusWithChain(cert, chain);
			Log.InfoFormat("Режим проверки КЭП:{0}", QualifiedChecker.GetCheckQualVerifyValue((int)_conf.CheckQualifiedMode));
			if (_conf.CheckQualifiedMode != QualifiedMode.NoCheck)
				result.qualified_status = QualifiedChecker.CheckQualifedCertificate(cert, chain, _conf.CheckQualifiedMode);
			// Short mode returns here, so the extensions are never added.
			if (!isFull)
			{
				result.crl = crlInfo;
				return result;
			}
			result.extensions = new JArray();
			foreach (X509Extension ext in cert.Extensions)
			{
				dynamic extItem = new JObject();
				extItem.oid = ext.Oid.Value;
				string name;
				string value;
				SelreRaParser.GetExtensionValue(ext, out name, out value);
				extItem.name = name.Trim();
				extItem.value = new JArray();
				// Semicolons separate the value's entries. An entry holding commas is split again,
				// and each comma-separated part is added as its own array element.
				foreach (string fields in value.Split(';').Where(item => !string.IsNullOrWhiteSpace(item)))
				{
					if (fields.Contains(','))
					{
						foreach (
							string field in
								fields.Split(',').Where(subItem => !string.IsNullOrWhiteSpace(subItem)))
						{
							extItem.value.Add(field.Trim());
						}
						continue;
					}
					extItem.value.Add(fields.Trim().Replace("\n     ", ""));
				}
				result.extensions.Add(extItem);
			}
			result.crl = crlInfo;
			return result;
		}
	}
}
