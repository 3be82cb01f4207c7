using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SelreRa
{
    public partial class CryptoCadesChecker
    {
        /// <summary>
        /// Looks up the embedded OCSP response named by a reference and compares its hash. Returns
        /// true or false, or null when no embedded response matches the reference.
        /// </summary>
        private static bool? CheckOcspReferenceHash(OcspResponsesID ocspRespId, RevocationValuesSelreRa revValues)
        {
            foreach (BasicOcspResponse current in revValues.GetOcspVals())
            {
                // Both responder ID and production time must match; only the first matching
                // response is hashed, because the loop returns right after it.
                if (object.Equals(ocspRespId.OcspIdentifier.OcspResponderID, current.TbsResponseData.ResponderID) && object.Equals(ocspRespId.OcspIdentifier.ProducedAt, current.TbsResponseData.ProducedAt.ToDateTime()))
                {
                    byte[] collection;
                    try
                    {
                        collection = CryptoCadesSigner.CalcHash(ocspRespId.OcspRepHash.HashAlgorithm.Algorithm, current.GetEncoded());
                    }
                    catch (CadesException error)
                    {
                        CryptoLogger.Log.Error("Ошибка формирования хэша OCSP ответа", error);
                        // A hash failure skips this response and the search goes on, so a later
                        // match can still be checked.
                        continue;
                    }
                    return new bool?(collection.SequenceEqual(ocspRespId.OcspRepHash.GetHashValue()));
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when no embedded certificate matches the serial and issuer, so callers can
        /// tell "not found" apart from "hash differs" (false).
        /// </summary>
        private bool? CheckCertReferenceHash(OtherCertID certId, CertificateValues certValues)
        {
            foreach (X509CertificateStructure current in certValues.GetCertificates())
            {
                if (object.Equals(current.SerialNumber, certId.IssuerSerial.Serial) && this.MatchesDN(current.Issuer, certId.IssuerSerial.Issuer))
                {
                    byte[] collection;
                    try
                    {
                        collection = CryptoCadesSigner.CalcHash(certId.OtherCertHash.HashAlgorithm.Algorithm, current.GetEncoded());
                    }
                    catch (CadesException error)
                    {
                        CryptoLogger.Log.Error("Ошибка формирования хэша сертификата", error);
                        // Unlike the OCSP check, a hash failure here ends the search with false.
                        return new bool?(false);
                    }
                    return new bool?(collection.SequenceEqual(certId.OtherCertHash.GetHashValue()));
                }
            }
            return default(bool?);
        }
        /// <summary>
        /// True if any directoryName entry in the list is equivalent to the issuer name; other name
        /// forms are ignored.
        /// </summary>
        private bool MatchesDN(X509Name subject, GeneralNames targets)
        {
            GeneralName[] names = targets.GetNames();
            for (int i = 0; i != names.Length; i++)
            {
                GeneralName generalName = names[i];
                // Tag 4 is the directoryName choice of GeneralName.
                if (generalName.TagNo == 4)
                {
                    try
                    {
                        // An entry that fails to parse as a name counts as no match and does not
                        // stop the scan.
                        if (X509Name.GetInstance(generalName.Name).Equivalent(subject))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Both checks always run, so the error array can collect two messages for one certificate.
        /// </summary>
        public static bool CheckOcspCertExtension(X509Certificate cert, JArray error)
        {
            bool result = true;
            if (cert.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNocheck) == null)
            {
                string message = string.Format("Сертификат OCSP службы № {0} не содержит расширение \"Признак доверия службе OCSP\"", SelreRaElemToString.SerialToHexString(cert.SerialNumber));
                CryptoLogger.Log.Error(message);
                error.Add(message);
                result = false;
            }
            IList extendedKeyUsage = cert.GetExtendedKeyUsage();
            // A certificate with no extended key usage extension fails this check just as one that
            // lacks the OCSP signing purpose.
            if (extendedKeyUsage == null || !extendedKeyUsage.Contains(KeyPurposeID.IdKPOcspSigning.Id))
            {
                string message = string.Format("Сертификат OCSP службы № {0} не содержит значение \"Подпись ответов службы OCSP\" в дополнительных возможностях использования ключа", SelreRaElemToString.SerialToHexString(cert.SerialNumber));
                CryptoLogger.Log.Error(message);
                error.Add(message);
                result = false;
            }
            return result;
        }
        private bool UnsignedAttrExist(SignerInformation info, DerObjectIdentifier oid)
        {
            return info.UnsignedAttributes != null && info.UnsignedAttributes[oid] != null;
        }
    }
}
