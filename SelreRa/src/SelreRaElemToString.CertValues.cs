using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using CrPluginAPI;

namespace SelreRa
{
	public static partial class SelreRaElemToString
	{
		/// <summary>
		/// Builds one JSON object per certificate held in the validation data, in the order
		/// GetCertificates returns them; an empty set yields an empty array.
		/// </summary>
		public static JArray CertValuesToJson(CertificateValues certVs)
		{
			dynamic certsJson = new JObject();
			certsJson.array = new JArray();

			foreach (X509CertificateStructure xcStru in certVs.GetCertificates())
			{
				dynamic json = new JObject();

				X509Certificate xc = new X509Certificate(xcStru);

				json.serial_number = SerialToHexString(xc.SerialNumber);

				json.issuer_dn = new JArray();
				// Each name part is trimmed before being added.
				foreach (string s1 in X509NameToString(xc.IssuerDN))
					json.issuer_dn.Add(s1.Trim());

				// Validity dates are shifted to the machine's local time zone before formatting,
				// so the same certificate prints differently on hosts in different zones.
				json.not_before = xc.NotBefore.ToLocalTime().ToString(Constants.CrDateTimeF);
				json.not_after = xc.NotAfter.ToLocalTime().ToString(Constants.CrDateTimeF);

				json.subject_dn = new JArray();
				foreach (string s2 in X509NameToString(xc.SubjectDN))
					json.subject_dn.Add(s2.Trim());

				certsJson.array.Add(json);
			}

			return certsJson.array;
		}
	}
}
