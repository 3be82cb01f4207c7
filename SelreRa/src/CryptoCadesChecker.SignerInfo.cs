using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using CrPluginAPI.Enums;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Pkcs;

using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ocsp;
using SignerInfo = System.Security.Cryptography.Pkcs.SignerInfo;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Smime;
using SelreRa.Securty;

namespace SelreRa
{
    public partial class CryptoCadesChecker
    {

        /// <summary>
        /// Extends the result of a basic (BES) check: records which extended attributes are present
        /// in signFlags, checks each one found, and in the finally block always writes the derived
        /// format into signJson, even on early return or exception.
        /// </summary>
        public void CheckSignerInfo(SignerInfo info, SignerInformation signerInfoBc, X509Certificate2 signerCert, dynamic signJson)
        {
            CryptoLogger.Log.InfoFormat("Получение формат ЭП #{0}", signJson.sign_format_description);

            MemoryStore additionalCertStore = null;
            SignCadesFlags signFlags = SignCadesFlags.None;
            bool completeChecked = true;

            dynamic signInfo = new JObject();
            signInfo.status = 0;
            signInfo.info_status = new JObject();
            signInfo.errors = new JArray();

            try
            {
                // Without a BouncyCastle signer or any unsigned attributes nothing beyond BES can
                // be present; the finally block still runs with None flags and leaves status
                // untouched because the format stays BES.
                if (signerInfoBc == null || info.UnsignedAttributes.Count == 0)
                    return;

                // Created only after the early-return guard, which is why disposal in finally is
                // null-conditional.
                additionalCertStore = new MemoryStore();

                //Проверяем не приложены ли дополнительные сертификаты
                AddCertificatesToStore(additionalCertStore, signerInfoBc.UnsignedAttributes);

                #region Проверка штампа подписи
                if (UnsignedAttrExist(signerInfoBc, PkcsObjectIdentifiers.IdAASignatureTimeStampToken))
                {
                    signFlags |= SignCadesFlags.TspSign;

                    bool signTspOk = CheckSignTimeStamp(signerInfoBc, signerCert, additionalCertStore, ref signInfo);

                    signInfo.info_status.signature_timestamp_status = signTspOk ? 0 : -1;

                    completeChecked &= signTspOk;
                }
                #endregion

                #region Проверка наличия полного набора ссылок
                var certRefs = SelreRaParser.GetCertRefs(signerInfoBc.ToSignerInfo());
                var revRefs = SelreRaParser.GetRevRefs(signerInfoBc.ToSignerInfo());

                // Both reference sets must exist for the flag; the reference comparisons below
                // additionally require the matching value sets.
                if (certRefs != null && revRefs != null)
                {
                    signFlags |= SignCadesFlags.CompleteReference;
                }
                #endregion

                #region Проверка штампа данных
                TimeStampToken dataTspToken = null;
                if (UnsignedAttrExist(signerInfoBc, PkcsObjectIdentifiers.IdAAEtsEscTimeStamp))
                {
                    signFlags |= SignCadesFlags.TspData;

                    // dataTspToken stays null when this attribute is absent and is passed on as
                    // null to the revocation value check.
                    bool tspOk = CheckDataTimeStamp(signerInfoBc, additionalCertStore, ref signInfo, out dataTspToken);

                    signInfo.info_status.data_timestamp_status = tspOk ? 0 : -1;

                    completeChecked &= tspOk;
                }
                #endregion

                #region Проверка наличия полного набора значений

                var certValues = SelreRaParser.GetCertificateValues(signerInfoBc.ToSignerInfo());
                var revValues = SelreRaParser.GetRevocationValues(signerInfoBc.ToSignerInfo());

                // Values are checked after the data timestamp so the token obtained there can be
                // used as the reference time.
                if (certValues != null && revValues != null)
                {
                    signFlags |= SignCadesFlags.CompleteValues;

                    bool valuesOk = CheckRevocationValues(revValues, certValues, dataTspToken, ref signInfo);
                    completeChecked &= valuesOk;
                }
                #endregion

                #region Проверка ссылок на сертификаты

                if (certRefs != null && certValues != null)
                {
                    bool refsOk = true;
                    foreach (var otherCertId in certRefs.GetOtherCertIDs())
                    {
                        //Проверяем хэши, должны найти соответствующий сертификат
                        var certCheckHash = CheckCertReferenceHash(otherCertId, certValues);
                        // Null means no attached certificate matched the reference; false means
                        // one was found but its hash differs. Both fail the reference check, with
                        // different messages.
                        if (!certCheckHash.HasValue)
                        {
                            signInfo.errors.Add(
                                string.Format("Не найден сертификат для идентификатора № {0}, издатель: {1}",
                                    SelreRaElemToString.SerialToHexString(otherCertId.IssuerSerial.Serial.Value),
                                    otherCertId.IssuerSerial.Issuer.GetNames().FirstOrDefault()?.Name)
                            );
                            refsOk = false;
                        }
                        else if (!certCheckHash.Value)
                        {
                            signInfo.errors.Add(
                                string.Format("Приложенный сертификат не совпадает с идентификатором № {0}, издатель: {1}",
                                    SelreRaElemToString.SerialToHexString(otherCertId.IssuerSerial.Serial.Value),
                                    otherCertId.IssuerSerial.Issuer.GetNames().FirstOrDefault()?.Name)
                            );
                            refsOk = false;
                        }
                    }
                    // Set even when certRefs holds no IDs; an empty list leaves refsOk true.
                    signInfo.info_status.cert_reference_status = refsOk ? 0 : -1;

                    completeChecked &= refsOk;
                }
                #endregion

                #region Проверка ссылок на статус
                if (revRefs != null && revValues != null)
                {
                    bool refsOk = true;
                    // Only OCSP references are compared against attached values; CRL references in
                    // the same entry are not examined here.
                    foreach (var crlorefs in revRefs.GetCrlOcspRefs())
                    {
                        //Сначала эталонные метки
                        var orvids = crlorefs.OcspIDs?.GetOcspResponses();
                        if (orvids != null)
                        {
                            foreach (var orvidsItem in orvids)
                            {
                                var otherid = CheckOcspReferenceHash(orvidsItem, revValues);

                                // Same three-way result as the certificate reference check: null
                                // not found, false hash mismatch.
                                if (!otherid.HasValue)
                                {
                                    signInfo.errors.Add(
                                        string.Format("Не найден OCSP-ответ для идентификатора: {0}, дата предоставления ответа : {1}",
                                                      orvidsItem.OcspIdentifier.OcspResponderID.Name,
                                                      orvidsItem.OcspIdentifier.ProducedAt.ToLocalTime().ToString(Constants.CrDateTimeF))
                                    );
                                    refsOk = false;
                                }
                                else if (!otherid.Value)
                                {
                                    signInfo.errors.Add(
                                        string.Format("Приложенный OCSP-ответ не совпадает с идентификатором: {0}, дата предоставления ответа : {1}",
                                        orvidsItem.OcspIdentifier.OcspResponderID.Name,
                                        orvidsItem.OcspIdentifier.ProducedAt.ToLocalTime().ToString(Constants.CrDateTimeF))
                                    );
                                    refsOk = false;
                                }

                            }
                        }
                    }

                    completeChecked &= refsOk;

                    signInfo.info_status.revocation_reference_status = refsOk ? 0 : -1;
                }
                #endregion
            }
            finally
            {
                // Disposed before the format is derived, because nothing after this point reads
                // the extra certificates.
                additionalCertStore?.Dispose();

                //Определяем окончательный формат
                var signFormat = GetSignFormat(signFlags);
                signJson.sign_format = (int)signFormat;
                signJson.sign_format_description = EnumHelper.GetEnumDescription(signFormat);

                // For BES only the format fields are updated; signInfo, cades and the overall
                // signature_status are left as the basic check set them.
                if (!signFormat.Equals(SignCadesFormat.Bes))
                {
                    // completeChecked starts true and is only ANDed with results of checks that
                    // actually ran, so a signature with no checkable attributes reports 0.
                    signInfo.status = completeChecked ? 0 : -1;
                    // The same message can be added by several reference or timestamp checks;
                    // duplicates are removed by JSON value equality before publishing.
                    signInfo.errors = new JArray(
                            ((JArray)signInfo.errors).Distinct(JToken.EqualityComparer)
                        );
                    signJson.cades = signInfo;

                    //Если не возникло проблем с проверкой, но изменился формат ЭП (кроме BES)
                    //  если не прошла полная проверка (completeChecked == false)
                    //  то изменяем статус ЭП сделанной в BES формате, на результат полученный при проверке ЭП в усовершенствованом формате
                    signJson.sign_info_status.cades_status = signInfo.status;

                    if (!completeChecked)
                    {
                        // Only a failure is propagated; a success never raises a status the basic
                        // check already set to -1.
                        signJson.signature_status = -1;
                    }
                }

                // Logged for every call, including early returns, using the format description
                // just overwritten above.
                CryptoLogger.Log.InfoFormat("Формат ЭП #{0} - {1}", signJson.sign_index, signJson.sign_format_description);
                if (CryptoLogger.Log.IsDebugEnabled)
                {
                    CryptoLogger.Log.Debug("Результат поверки усовершенствованной ЭП: \r\n" + signInfo);
                }
            }
        }
    }
}
