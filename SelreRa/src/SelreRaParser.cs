using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;
using SelreRa.utils;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace SelreRa
{
    static class SelreRaParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary>
        /// Treats a signer as old unless its SelreRaSigner.SignOid attribute holds a UTF-8 string
        /// containing "SelreRa". A missing attribute, a value that fails to parse as
        /// DerUtf8String, or a blank string all count as old.
        /// </summary>
        public static bool IsOldSignerInfo(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, SelreRaSigner.SignOid);
            if (data == null)
            {
                return true;
            }

            // Starts empty so a parse failure falls through to the blank check below and returns
            // true instead of throwing.
            var s = "";
            try
            {
                s = ((DerUtf8String) Asn1Object.FromByteArray(data)).ToString();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            if (string.IsNullOrWhiteSpace(s))
            {
                return true;
            }

            return !s.Contains("SelreRa");
        }

        /// <summary>
        /// Finds the signer certificate in three steps, in this order: the certificate held on the
        /// SignerID, then a certificate in the SignedData set whose issuer and serial match the
        /// SignerID, then the first certificate in the CertificateValues attribute. Returns null
        /// when none of these yields one.
        /// </summary>
        public static X509Certificate2 GetSignerInfoCert(SignerInformation info, CmsSignedData signedCms)
        {
            if (info.SignerID.Certificate != null)
            {
                return new X509Certificate2(info.SignerID.Certificate.GetEncoded());
            }

            // The issuer plus serial search covers signers that are identified only by
            // IssuerAndSerialNumber, where SignerID.Certificate is null.
            var signedData = Org.BouncyCastle.Asn1.Pkcs.SignedData.GetInstance(signedCms.ContentInfo.Content);
            foreach (var bcCert in signedData.Certificates ?? new DerSet())
            {
                var certificate = new Org.BouncyCastle.X509.X509Certificate(X509CertificateStructure.GetInstance(bcCert));
                if (certificate.IssuerDN.Equivalent(info.SignerID.Issuer) &&
                    certificate.SerialNumber.Equals(info.SignerID.SerialNumber))
                {
                    return new X509Certificate2(certificate.GetEncoded());
                }
            }

            // The last resort takes the first entry of CertificateValues, which is not checked
            // against the SignerID.
            var certificateValues = GetCertificateValues(info.ToSignerInfo());
            if (certificateValues == null || certificateValues.GetCertificates().Length == 0)
            {
                return null;
            }

            // A conversion failure is logged and reported as null, the same result as when no
            // certificate is found.
            try
            {
                var cert = DotNetUtilities.ToX509Certificate(certificateValues.GetCertificates().First());
                return new X509Certificate2(cert);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось привести сертификат к классу X509Certificate2", e);
                return null;
            }
        }

        /// <summary>
        /// This overload for System.Security.Cryptography.Pkcs has no SignedData certificate set to
        /// search. It goes straight from the attached certificate to the CertificateValues
        /// attribute.
        /// </summary>
        public static X509Certificate2 GetSignerInfoCert(System.Security.Cryptography.Pkcs.SignerInfo info)
        {
            if (info.Certificate != null)
            {
                return info.Certificate;
            }

            var certificateValues = GetCertificateValues(info);
            if (certificateValues == null || certificateValues.GetCertificates().Length == 0)
            {
                return null;
            }

            try
            {
                var cert = DotNetUtilities.ToX509Certificate(certificateValues.GetCertificates().First());
                return new X509Certificate2(cert);
            }
            catch (Exception e)
            {
                Log.Error("Не удалось привести сертификат к классу X509Certificate2", e);
                return null;
            }
        }

        /// <summary>
        /// Each timestamp getter returns null when its attribute is absent. A present but malformed
        /// token throws from the TimeStampToken or CmsSignedData constructor.
        /// </summary>
        public static TimeStampToken GetContentTimeStamp(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsContentTimestamp.Id);
            return data == null ? null : new TimeStampToken(new CmsSignedData(data));
        }

        public static TimeStampToken GetSignatureTimeStamp(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAASignatureTimeStampToken.Id);
            return data == null ? null : new TimeStampToken(new CmsSignedData(data));
        }

        public static TimeStampToken GetSignatureTimeStamp(System.Security.Cryptography.Pkcs.SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAASignatureTimeStampToken.Id);
            return data == null ? null : new TimeStampToken(new CmsSignedData(data));
        }

        public static TimeStampToken GetDataTimeStamp(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsEscTimeStamp.Id);
            return data == null ? null : new TimeStampToken(new CmsSignedData(data));
        }

        /// <summary>
        /// Prefers the signing-time attribute. It falls back to the signature timestamp's GenTime
        /// only when that attribute is missing, which shows up as the Constants.CrNullDate
        /// sentinel. With neither present, the sentinel itself is returned.
        /// </summary>
        public static string GetSignDate(SignerInfo sInfo, string format="")
        {
            if (string.IsNullOrEmpty(format))
            {
                format = Constants.CrDateTimeF;
            }

            var dateF = GetSignDateFormat(sInfo, format);
            // The sentinel comparison only works because GetSignDateFormat returns
            // Constants.CrNullDate unchanged, without formatting it.
            if (!dateF.Equals(Constants.CrNullDate))
            {
                return dateF;
            }

            var stamp = GetSignatureTimeStamp(sInfo);
            return stamp == null ? dateF : stamp.TimeStampInfo.GenTime.ToString(format);
        }

        /// <summary>
        /// Same rule as the BouncyCastle overload above, applied to a
        /// System.Security.Cryptography.Pkcs signer.
        /// </summary>
        public static string GetSignDate(System.Security.Cryptography.Pkcs.SignerInfo sInfo, string format="")
        {
            if (string.IsNullOrEmpty(format))
            {
                format = Constants.CrDateTimeF;
            }

            var dateF = GetSignDateFormat(sInfo, format);
            if (!dateF.Equals(Constants.CrNullDate))
            {
                return dateF;
            }

            var stamp = GetSignatureTimeStamp(sInfo);
            return stamp == null ? dateF : stamp.TimeStampInfo.GenTime.ToString(format);
        }

        /// <summary>
        /// Returns Constants.CrNullDate when signing time is absent. The value must decode as
        /// UTCTime: a GeneralizedTime encoding fails the cast and throws. The result is converted
        /// to local time before formatting.
        /// </summary>
        public static string GetSignDateFormat(SignerInfo sInfo, string format)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.Pkcs9AtSigningTime.Id);
            if (data == null)
            {
                return Constants.CrNullDate;
            }

            var d = ((DerUtcTime)Asn1Object.FromByteArray(data)).ToDateTime().ToLocalTime();
            // A null or empty format falls back to Constants.CrDateTimeF, so direct callers need
            // not pass one.
            return d.ToString(format == null || format == "" ? Constants.CrDateTimeF : format);
        }

        public static string GetSignDateFormat(System.Security.Cryptography.Pkcs.SignerInfo sInfo, string format)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.Pkcs9AtSigningTime.Id);
            if (data == null)
            {
                return Constants.CrNullDate;
            }

            var d = ((DerUtcTime)Asn1Object.FromByteArray(data)).ToDateTime().ToLocalTime();
            return d.ToString(format == null || format == "" ? Constants.CrDateTimeF : format);
        }

        /// <summary>
        /// Returns an empty string when there is no message-digest attribute. Otherwise it returns
        /// the digest octets rendered by ByteArrayToString.
        /// </summary>
        public static string GetMessageDigest(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.Pkcs9AtMessageDigest.Id);
            if (data == null)
            {
                return "";
            }
            
            return Asn1OctetString.GetInstance(Asn1Object.FromByteArray(data)).GetOctets().ByteArrayToString();
        }

        /// <summary>
        /// Unauthenticated attributes are searched before authenticated ones. If both sets carry
        /// the same OID, the unsigned copy wins. Only the DER encoding of the first value is
        /// returned, and null means the OID was not found.
        /// </summary>
        private static byte[] GetAttribute(SignerInfo sInfo, String oid)
        {
            if (sInfo.UnauthenticatedAttributes != null)
            {
                foreach (var att in sInfo.UnauthenticatedAttributes)
                {
                    var attribute = Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance(att);
                    if (oid.Equals(attribute.AttrType.Id))
                    {
                        // Any further values of a multi-valued attribute are ignored.
                        return attribute.AttrValues[0].GetEncoded();
                    }
                }
            }

            if (sInfo.AuthenticatedAttributes != null)
            {
                foreach (var att in sInfo.AuthenticatedAttributes)
                {
                    var attribute = Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance(att);
                    if (oid.Equals(attribute.AttrType.Id))
                    {
                        return attribute.AttrValues[0].GetEncoded();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the same unsigned-before-signed precedence as the BouncyCastle overload, so both
        /// overloads agree on which copy of a duplicated attribute they read.
        /// </summary>
        private static byte[] GetAttribute(System.Security.Cryptography.Pkcs.SignerInfo sInfo, String oid)
        {
            var enumerator = sInfo.UnsignedAttributes.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var cryptographicAttributeObject = enumerator.Current;
                var attr = cryptographicAttributeObject.Values.GetEnumerator();
                // The first value is fetched before the OID test, so only the first value's
                // RawData is ever returned.
                attr.MoveNext();
                if (oid.Equals(cryptographicAttributeObject.Oid.Value))
                {
                    return attr.Current.RawData;
                }
            }
            enumerator = sInfo.SignedAttributes.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var cryptographicAttributeObject = enumerator.Current;
                var attr = cryptographicAttributeObject.Values.GetEnumerator();
                attr.MoveNext();
                if (oid.Equals(cryptographicAttributeObject.Oid.Value))
                {
                    return attr.Current.RawData;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Searches a single attribute collection and returns the first value of the first matching
        /// OID, or null.
        /// </summary>
        public static byte[] GetAttribute(CryptographicAttributeObjectCollection attributes, String oid)
        {
            var enumerator = attributes.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var cryptographicAttributeObject = enumerator.Current;
                var attr = cryptographicAttributeObject.Values.GetEnumerator();
                attr.MoveNext();
                if (oid.Equals(cryptographicAttributeObject.Oid.Value))
                {
                    return attr.Current.RawData;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the raw DER of the first extension with this OID, or null when the certificate
        /// has none.
        /// </summary>
        public static byte[] GetExtension(X509Certificate2 cert, string oid)
        {
            return cert.Extensions
                .Cast<X509Extension>()
                .Where(extension => extension.Oid.Value.Equals(oid))
                .Select(extension => extension.RawData).FirstOrDefault();
        }

        /// <summary>
        /// Each of these attribute getters returns null when its attribute is absent, and throws
        /// when the value does not decode as the expected ASN.1 structure.
        /// </summary>
        public static RevocationValuesSelreRa GetRevocationValues(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsRevocationValues.Id);
            return data == null ? null : RevocationValuesSelreRa.GetInstance(Asn1Sequence.GetInstance((Asn1Object.FromByteArray((data)))));
        }

        public static CompleteRevocationRefs GetRevRefs(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsRevocationRefs.Id);
            return data == null ? null : CompleteRevocationRefs.GetInstance(Asn1Sequence.GetInstance((Asn1Object.FromByteArray((data)))));
        }

        public static CertificateValues GetCertificateValues(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsCertValues.Id);
            return data == null ? null : CertificateValues.GetInstance(Asn1Object.FromByteArray(data));
        }
        public static CertificateValues GetCertificateValues(System.Security.Cryptography.Pkcs.SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsCertValues.Id);
            return data == null ? null : CertificateValues.GetInstance(Asn1Object.FromByteArray(data));
        }

        public static CompleteCertificateRefs GetCertRefs(SignerInfo sInfo)
        {
            var data = GetAttribute(sInfo, PkcsObjectIdentifiers.IdAAEtsCertificateRefs.Id);
            return data == null ? null : CompleteCertificateRefs.GetInstance(Asn1Object.FromByteArray(data));
        }

        /// <summary>
        /// Builds the input for a timestamp hash by concatenating, in this order: the signature
        /// bytes, the given timestamp attribute, the attribute at unVec[2], then the one at
        /// unVec[0]. Callers must lay out unVec so that those two indices hold the intended
        /// attributes. Changing the order or the indices changes the hash.
        /// </summary>
        public static byte[] CalcForTstHash(Asn1EncodableVector unVec, byte[] signBytes, Org.BouncyCastle.Asn1.Cms.Attribute tstAttr)
        {
            var tstAttrBytes = AttributeBytesForHash(tstAttr);
            var crlBytes = AttributeBytesForHash((Org.BouncyCastle.Asn1.Cms.Attribute)unVec[2]);
            var revBytes = AttributeBytesForHash((Org.BouncyCastle.Asn1.Cms.Attribute)unVec[0]);
            var controlling = new List<byte>();
            controlling.AddArrayToList(signBytes);
            controlling.AddArrayToList(tstAttrBytes);
            controlling.AddArrayToList(crlBytes);
            controlling.AddArrayToList(revBytes);
            return controlling.ToArray();
        }
        /// <summary>
        /// Serializes an attribute as its encoded type OID followed directly by its encoded value
        /// set. The outer Attribute SEQUENCE header is not included.
        /// </summary>
        public static byte[] AttributeBytesForHash(Org.BouncyCastle.Asn1.Cms.Attribute attr)
        {
            var tstAttrBytes = new List<byte>();
            tstAttrBytes.AddArrayToList(attr.AttrType.GetEncoded());
            tstAttrBytes.AddArrayToList(attr.AttrValues.GetEncoded());
            return tstAttrBytes.ToArray();
        }

        /// <summary>
        /// Returns null when there is no key-usage extension. The cast relies on the collection
        /// exposing that extension as X509KeyUsageExtension.
        /// </summary>
        public static CryptoKeyUsage GetKeyUsage(X509ExtensionCollection exts)
        {
            return exts.Cast<X509Extension>()
                .Where(extension => extension.Oid.Value.Equals(X509Extensions.KeyUsage.Id))
                .Select(extension => new CryptoKeyUsage((X509KeyUsageExtension)extension)).FirstOrDefault();
        }
        /// <summary>
        /// The Cast is a type cast, not a filter. It depends on the framework returning the typed
        /// extension subclass for this OID, and yields null when the extension is absent.
        /// </summary>
        public static X509BasicConstraintsExtension GetBasicConstraints(X509ExtensionCollection exts)
        {
            return exts.Cast<X509Extension>()
                .Where(extension => extension.Oid.Value.Equals(X509Extensions.BasicConstraints.Id))
                .Cast<X509BasicConstraintsExtension>().FirstOrDefault();
        }
        public static X509EnhancedKeyUsageExtension GetEnhancedKeyUsage(X509ExtensionCollection exts)
        {
            return exts.Cast<X509Extension>()
                .Where(extension => extension.Oid.Value.Equals(MicrosoftOids.EnhancedKeyUsage.ToString()))
                .Cast<X509EnhancedKeyUsageExtension>().FirstOrDefault();
        }

        /// <summary>
        /// Produces one entry per extension, with a Russian label as the key and a ";"-joined
        /// string as the value. Duplicate keys are handled by TemplDic.Add.
        /// </summary>
        public static TemplDic ParseExtensionToDic(X509ExtensionCollection exts)
        {
            var dic = new TemplDic();
            foreach (X509Extension ext in exts)
            {
                string key;
                string value;
                GetExtensionValue(ext, out key, out value);
                dic.Add(key, value);

            }

            return dic;
        }

        /// <summary>
        /// Maps known extension OIDs to a Russian label and a readable value. Unknown OIDs fall
        /// back to OidToText and the framework's multi-line Format(true). Every branch assigns key,
        /// and the collected parts are joined with ";".
        /// </summary>
        public static void GetExtensionValue(X509Extension ext, out string key, out string value)
        {
            List<string> vals = new List<string>();
            if (X509Extensions.SubjectKeyIdentifier.Id.Equals(ext.Oid.Value))
            {
                key = "Идентификатор ключа субъекта";
                vals.Add(SubjectKeyIdentifier.GetInstance(Asn1Object.FromByteArray(ext.RawData)).GetKeyIdentifier().ByteArrayToString());
            }
            else if (X509Extensions.KeyUsage.Id.Equals(ext.Oid.Value))
            {
                key = "Использование ключа";
                vals.Add(new CryptoKeyUsage((X509KeyUsageExtension)ext).ToString());
            }
            else if (X509Extensions.ExtendedKeyUsage.Id.Equals(ext.Oid.Value))
            {
                // Each extended usage OID is shown through OidToString rather than as the dotted
                // number.
                var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData));
                var ext_key_usages = ExtendedKeyUsage.GetInstance(seq);
                vals.AddRange(ext_key_usages.GetAllUsages().Cast<object>().Select(item => DerObjectIdentifier.GetInstance(item).Id.OidToString()));
                key = "Улучшенный ключ";
            }
            else if (X509Extensions.CertificatePolicies.Id.Equals(ext.Oid.Value))
            {
                var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData));
                foreach (var el in seq)
                {
                    var info = PolicyInformation.GetInstance(el);
                    // Policies that fail to parse or have no identifier are skipped without adding
                    // anything.
                    if (info == null || info.PolicyIdentifier == null)
                    {
                        continue;
                    }

                    vals.Add(info.PolicyIdentifier.Id.OidToString());
                    if (info.PolicyQualifiers == null)
                    {
                        continue;
                    }

                    string data = "";
                    foreach (var item in info.PolicyQualifiers)
                    {
                        // Only qualifiers that are DER sequences are shown. Other qualifier
                        // encodings are skipped.
                        if (!(item is DerSequence))
                        {
                            continue;
                        }

                        // Reshapes BouncyCastle's "[a, b]" text into "a( b)". The doubled "))"
                        // that comes from nested sequences is collapsed to one.
                        var itemStr = item.ToString().Replace('[', ' ').Replace(',', '(').Replace(']', ')');
                        if (itemStr.Contains("))"))
                        {
                            itemStr = itemStr.Replace("))", ")");
                        }

                        vals.Add(itemStr);
                    }
                    vals.Add(data);
                }
                key = "Политики сертификата";
            }
            else if (CryptoProOids.SubjectSignTool.ToString().Equals(ext.Oid.Value))
            {
                key = "Средство электронной подписи владельца";
                // Reads the raw DER as UTF-8 and drops the first two characters. For a short-form
                // encoded string, these are the tag and length bytes.
                vals.Add(Encoding.UTF8.GetString(ext.RawData).Substring(2));
            }
            else if (CryptoProOids.IssuerSignTool.ToString().Equals(ext.Oid.Value))
            {
                var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData));
                vals.AddRange(seq.Cast<object>().Select(item => item.ToString()));
                key = "Средство электронной подписи издателя";
            }
            else if (X509Extensions.AuthorityKeyIdentifier.Id.Equals(ext.Oid.Value))
            {
                var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.RawData));
                var id = AuthorityKeyIdentifier.GetInstance(seq);
                var generalNames = new List<string>();
                if (id.AuthorityCertIssuer != null)
                {
                    // Each issuer name is re-encoded and rendered by X500DistinguishedName, so it
                    // shows in the Windows DN format.
                    generalNames.AddRange(id.AuthorityCertIssuer.GetNames().Select(item => $"{(new X500DistinguishedName(item.Name.GetEncoded())).Name}"));
                }

                key = "Идентификатор ключа центра сертификатов";
                vals.Add(id.GetKeyIdentifier().ByteArrayToString());

                if (generalNames.Count > 0)
                {
                    vals.AddRange(generalNames);
                }

                if (id.AuthorityCertSerialNumber != null)
                {
                    vals.Add($"серийный номер {id.AuthorityCertSerialNumber}");
                }
            }
            else if (X509Extensions.PrivateKeyUsagePeriod.Id.Equals(ext.Oid.Value))
            {
                var seq = Asn1Object.FromByteArray(ext.RawData);
                var id = PrivateKeyUsagePeriod.GetInstance(seq);
                key = "Период действия закрытого ключа";
                // Shown as "start - end", both in local time and in Constants.CrDateTimeF format.
                // Both bounds are read, so both must be present.
                vals.Add($"{id.NotBefore.ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF)} - {id.NotAfter.ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF)}");
            }
            else if (X509Extensions.CrlDistributionPoints.Id.Equals(ext.Oid.Value))
            {
                var seq = Asn1Object.FromByteArray(ext.RawData);
                foreach (var dp in CrlDistPoint.GetInstance(seq).GetDistributionPoints())
                {
                    // The cast assumes each distribution point names its location as GeneralNames,
                    // the full-name form.
                    vals.AddRange(SelreRaElemToString.GeneralNamesToString((GeneralNames)dp.DistributionPointName.Name));
                }

                key = "Точки распространения списков отзыва (CRL)";
            }
            else if (X509Extensions.AuthorityInfoAccess.Id.Equals(ext.Oid.Value))
            {
                var seq = Asn1Object.FromByteArray(ext.RawData);
                var info = AuthorityInformationAccess.GetInstance(seq);
                foreach (var acInfo in info.GetAccessDescriptions())
                {
                    var method = acInfo.AccessMethod.Id.OidToString();
                    // The two well-known access methods get short labels. Any other method keeps
                    // its OidToString text.
                    if (AccessDescription.IdADCAIssuers.Equals(acInfo.AccessMethod))
                    {
                        method = "id-ad-caIssuers";
                    }
                    else if (AccessDescription.IdADOcsp.Equals(acInfo.AccessMethod))
                    {
                        method = "OCSP";
                    }
                    vals.Add($"Расположение {acInfo.AccessLocation.Name}, метод {method}");
                }
                key = "Доступ к информации о центрах сертификации";
            }
            else if (X509Extensions.BasicConstraints.Id.Equals(ext.Oid.Value))
            {
                var bc = (X509BasicConstraintsExtension) ext;
                key = "Основные ограничения";
                if (bc.CertificateAuthority)
                {
                    vals.Add("Тип субъекта УЦ");
                    // The path length appears only for CA certificates. "ОТСУТСТВУЕТ" marks a CA
                    // with no length constraint.
                    var len = bc.HasPathLengthConstraint ? $"{bc.PathLengthConstraint}" : "ОТСУТСТВУЕТ";
                    vals.Add($"Ограничение на длину пути {len}");
                }
                else
                {
                    vals.Add("Тип субъекта Пользователь");
                }
            }
            else if (X509Extensions.CrlNumber.Id.Equals(ext.Oid.Value))
            {
                key = "Номер CRL";
                // Shows the whole extension RawData as hex, including the INTEGER tag and length
                // bytes.
                var hex = ext.RawData.ByteArrayToString();
                vals.Add(hex);
            }
            else
            {
                key = ext.Oid.Value.OidToText();
                vals.Add(ext.Format(true));
            }

            value = string.Join(";", vals);
        }

        /// <summary>
        /// Turns one signer attribute into a Russian or standard label paired with a JObject whose
        /// "value" holds the readable form. OIDs not listed here fall through to a hex dump
        /// labelled via OidToText.
        /// </summary>
        public static KeyValuePair<string, JObject> AttributeToString(string oid, byte[] data)
        {
            if (oid.Equals(PkcsObjectIdentifiers.IdAASignatureTimeStampToken.Id))
            {
                TimeStampToken tt = new TimeStampToken(new CmsSignedData(data));
                dynamic timeStampToken = new JObject();
                timeStampToken.value = SelreRaElemToString.TimeStampTokenToJson(tt);
                return new KeyValuePair<string, JObject>("Штамп времени на ЭП", timeStampToken);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsEscTimeStamp.Id))
            {
                TimeStampToken tt = new TimeStampToken(new CmsSignedData(data));
                dynamic timeStampToken = new JObject();
                timeStampToken.value = SelreRaElemToString.TimeStampTokenToJson(tt);
                return new KeyValuePair<string, JObject>("Штамп времени на данные", timeStampToken);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsContentTimestamp.Id))
            {
                TimeStampToken tt = new TimeStampToken(new CmsSignedData(data));
                dynamic timeStampToken = new JObject();
                timeStampToken.value = SelreRaElemToString.TimeStampTokenToJson(tt);
                return new KeyValuePair<string, JObject>("Штамп времени на контент", timeStampToken);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsRevocationValues.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var soVals = Asn1Sequence.GetInstance(seq);
                dynamic revValues = new JObject();
                // An empty RevocationValues sequence yields a JObject with no "value" property.
                if (soVals.Count > 0)
                {
                    revValues.value = SelreRaElemToString.RevValuesTojson(RevocationValuesSelreRa.GetInstance(soVals));
                }

                return new KeyValuePair<string, JObject>("RevocationValues", revValues);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsCertValues.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var cVals = SelreRaElemToString.CertValuesToJson(CertificateValues.GetInstance(seq));
                dynamic cValues = new JObject();
                cValues.value = cVals;
                return new KeyValuePair<string, JObject>("CertificateValues", cValues);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsRevocationRefs.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var j = SelreRaElemToString.RevRefsToJson(CompleteRevocationRefs.GetInstance(seq));
                dynamic rVals = new JObject();
                rVals.value = j;
                return new KeyValuePair<string, JObject>("CompleteRevocationRefs", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAAEtsCertificateRefs.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var j = SelreRaElemToString.CertRefsToJson(CompleteCertificateRefs.GetInstance(seq));
                dynamic rVals = new JObject();
                rVals.value = j;
                return new KeyValuePair<string, JObject>("CompleteCertificateRefs", rVals);
            }
            if (oid.Equals(CryptoArmOids.SignatureComment.ToString()))
            {
                var seq = Asn1Object.FromByteArray(data);
                // The DerBmpString is built from the ASN.1 object's ToString text, not by decoding
                // the bytes as BMP. The displayed value is that text.
                var str = new DerBmpString(seq.ToString());
                dynamic rVals = new JObject();
                rVals.value = str.GetString();
                return new KeyValuePair<string, JObject>("Комментарий к ЭП", rVals);
            }
            if (oid.Equals(CryptoArmOids.ResourceName.ToString()))
            {
                var seq = Asn1Object.FromByteArray(data);
                var str = new DerBmpString(seq.ToString());
                dynamic rVals = new JObject();
                rVals.value = str.GetString();
                return new KeyValuePair<string, JObject>("Наименование ресурса (файла)", rVals);
            }
            if (oid.Equals(CryptoArmOids.SignatureUsing.ToString()))
            {
                var seq = Asn1Object.FromByteArray(data);
                var str = new DerBmpString(seq.ToString());
                dynamic rVals = new JObject();
                rVals.value = str.GetString();
                return new KeyValuePair<string, JObject>("Использование ЭП", rVals);
            }
            if (oid.Equals(MicrosoftOids.ResourceIdentificator.ToString()))
            {
                var seq = Asn1Object.FromByteArray(data);
                var str = new DerBmpString(seq.ToString());
                dynamic rVals = new JObject();
                rVals.value = str.GetString();
                return new KeyValuePair<string, JObject>("Идентификатор ресурса", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAASigningCertificate.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var s = SigningCertificate.GetInstance(Asn1Sequence.GetInstance(seq));
                var j = SelreRaElemToString.IdAaCertsJson(s);
                dynamic rVals = new JObject();
                rVals.value = j;
                return new KeyValuePair<string, JObject>("id-aa-signingCertificate", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.IdAASigningCertificateV2.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var s = SigningCertificateV2.GetInstance(Asn1Sequence.GetInstance(seq));
                var j = SelreRaElemToString.IdAaCertsV2ToJson(s);
                dynamic rVals = new JObject();
                rVals.value = j;
                return new KeyValuePair<string, JObject>("id-aa-signingCertificateV2", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.Pkcs9AtSigningTime.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                // Only UTCTime is accepted here. Any other time encoding throws on this cast.
                var derTime = (DerUtcTime) seq;
                dynamic rVals = new JObject();
                rVals.value = derTime.ToDateTime().ToLocalTime().ToString(Constants.CrDateTimeF);
                return new KeyValuePair<string, JObject>("Дата и время подписания", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.Pkcs9AtContentType.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var str = new DerBmpString(seq.ToString());
                dynamic rVals = new JObject();
                // FriendlyName is looked up by the framework for the OID text and may be null for
                // OIDs it does not know.
                rVals.value = new Oid(){Value = str.GetString()}.FriendlyName;
                return new KeyValuePair<string, JObject>("Тип содержимого", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.Pkcs9AtMessageDigest.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                var s = Asn1OctetString.GetInstance(seq);
                dynamic rVals = new JObject();
                rVals.value = s.GetOctets().ByteArrayToString();
                return new KeyValuePair<string, JObject>("Контрольная сумма", rVals);
            }
            if (oid.Equals(PkcsObjectIdentifiers.Pkcs9AtSigningDescription.Id))
            {
                var seq = Asn1Object.FromByteArray(data);
                dynamic rVals = new JObject();
                // The signing description must be a UTF8String. Any other string type throws on
                // this cast.
                rVals.value = ((DerUtf8String) seq).ToString();
                return new KeyValuePair<string, JObject>("Описание ЭП", rVals);
            }
            else
            {
                dynamic rVals = new JObject();
                rVals.value = data.ByteArrayToString();
                return new KeyValuePair<string, JObject>(oid.OidToText(), rVals);
            }
        }
    }
}
