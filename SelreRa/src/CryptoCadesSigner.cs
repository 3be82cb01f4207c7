using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Utilities;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using CrPluginAPI.Enums;
using SelreRa.Securty;
using SelreRa.utils;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace SelreRa
{
    public class CryptoCadesSigner
    {
        private readonly X509Certificate2 _signCert;
        private readonly SelreRaChecker _checker;

        // Сервер штампов
        private readonly TspClient _tspClient;

        /// <summary> Конструктор класса CryptoCadesSigner</summary>
        public CryptoCadesSigner(X509Certificate2 signCert, SelreRaChecker checker, string tspUrl,
            string tspHashAlgoritmOid)
        {
            _tspClient = new TspClient(tspUrl, tspHashAlgoritmOid);
            _signCert = signCert;
            _checker = checker;
        }

        #region Добавление атрибутов в подпись CADES

        /// <summary>
        /// Добавление дополнительных атрибутов в подпись
        /// </summary>
        public byte[] AddCadesAttribute(SignCadesFormat signFormat, byte[] signData,
            DateTime signDateTime)
        {
            CryptoLogger.Log.Info($"Выполняется добавление атрибутов для формата ЭП " +
                                  EnumHelper.GetEnumDescription(signFormat));
            // BES needs no extra attributes, so the input is returned unchanged and no TSP address
            // is required.
            if (signFormat.Equals(SignCadesFormat.Bes)) return signData;

            if (string.IsNullOrWhiteSpace(_tspClient.Url))
            {
                throw new CadesException(
                    "В настройках не указан адрес TSP-сервера. Добавление штампа времени невозможно");
            }

            // подпись и сертификат
            var signedData = new CmsSignedData(signData);

            List<SignerInformation> cmsSignerList = signedData.GetSignerInfos().GetSigners()
                .Cast<SignerInformation>().ToList();
            // The signer is found by its signing time rather than by index, so when a document has
            // several signers, only the one created at signDateTime gets the new attributes.
            int signerCount = SearchCreatedSigner(cmsSignerList, signDateTime);

            SignerInformation cmsSigner = cmsSignerList[signerCount];
            TimeStampToken tst = null;

            if (signFormat.HasFlag(SignCadesFormat.T))
            {
                tst = CreateTimeStampToSignature(cmsSigner);

                // добавление атрибутов формата в штамп
                tst = AddCadesAttrToTimeStamp(signFormat, tst);
            }

            List<OtherCertID> certReferences = null;
            List<X509CertificateStructure> certificateValues = null;
            List<CrlOcspRef> revocationReferences = null;
            RevocationValues revocationValues = null;
            if (signFormat.HasFlag(SignCadesFormat.C))
            {
                // For the C flags the time stamp's generation time (UTC) is the moment the OCSP
                // answers are checked against, so this call depends on the T branch above having
                // produced tst; a C format without T would fail here on a null token.
                GetCompleteAttributes(false, _signCert, null, tst.TimeStampInfo.GenTime.ToUniversalTime(), out certReferences,
                    out certificateValues, out revocationReferences, out revocationValues);
            }



            var unsignedAttr = cmsSigner.UnsignedAttributes ?? new AttributeTable(new BerSet());
            if (signFormat.HasFlag(SignCadesFormat.T))
            {
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                    tst.ToCmsSignedData().ContentInfo);
            }
            //Если формат ХЛ
            if (signFormat.HasFlag(SignCadesFormat.C))
            {
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAAEtsCertificateRefs,
                    new CompleteCertificateRefs(certReferences));
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAAEtsRevocationRefs,
                    new CompleteRevocationRefs(revocationReferences));
            }

            //Добавление атрибута на подпись данных
            if (signFormat.HasFlag(SignCadesFormat.XType1))
            {
                // This stamp covers the signature together with the unsigned attributes gathered
                // so far, so it must come after the time stamp and C references are added and
                // before the certificate and revocation values, which it is not meant to cover.
                var signedContentTst = CreateTimeStampToData(cmsSigner, unsignedAttr);
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAAEtsEscTimeStamp,
                    signedContentTst.ToCmsSignedData().ContentInfo);
            }

            if (signFormat.HasFlag(SignCadesFormat.XLongType1))
            {
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAAEtsCertValues,
                    new CertificateValues(certificateValues));
                unsignedAttr = unsignedAttr.Add(
                    PkcsObjectIdentifiers.IdAAEtsRevocationValues,
                    revocationValues);
            }

            // Only the matched signer is replaced; the other signers keep their position and
            // attributes in the rebuilt store.
            cmsSignerList[signerCount] = SignerInformation.ReplaceUnsignedAttributes(cmsSigner, unsignedAttr);

            var signerStore = new SignerInformationStore(cmsSignerList);
            CmsSignedData result = CmsSignedData.ReplaceSigners(signedData, signerStore);
            return result.ContentInfo.GetDerEncoded();
        }

        #region Пересобор подписи с доп. атрибутами

        /// <summary>
        /// Поиск/Проверка подписанта в списке подписантов
        /// </summary>

        private int SearchCreatedSigner(List<SignerInformation> cmsSignerList, DateTime signingTime)
        {
            DateTime searchDateTime = signingTime.ToUniversalTime();

            for (int k = 0; k < cmsSignerList.Count; k++)
            {
                if (EqualSigningDateTime(cmsSignerList[k], searchDateTime)) return k;
            }

            throw new CadesException("Не найдена ЭП для добавления атрибутов усовершенствованной ЭП");
        }

        private static bool EqualSigningDateTime(SignerInformation sInfo, DateTime searchDateTime)
        {
            var attr = sInfo.SignedAttributes?[PkcsObjectIdentifiers.Pkcs9AtSigningTime]?.AttrValues?[0];

            // Only UTCTime is recognised; a signer whose signing time is missing or encoded as
            // GeneralizedTime is never matched.
            if (!(attr is DerUtcTime derSigningTime)) return false;

            // A tolerance of under one second absorbs the loss of fractional seconds in the
            // UTCTime encoding; for example 12:00:00.700 local versus 12:00:00 stored gives 0.7
            // and matches.
            var timeDiff = Math.Abs((searchDateTime - derSigningTime.ToDateTime()).TotalSeconds);
            return timeDiff < 1.0;
        }

        #endregion

        #region Добавление атрибутов в штам времени

        /// <summary>
        /// Добавляет атрибуты формата ХЛ2 и ХЛ1 в штамп времени
        /// </summary>
        private TimeStampToken AddCadesAttrToTimeStamp(SignCadesFormat signFormat, TimeStampToken tst)
        {
            // Attributes are added to the stamp only for the C formats; a plain T stamp is
            // returned as the server issued it.
            if (tst == null || !signFormat.HasFlag(SignCadesFormat.C)) return tst;


            CryptoLogger.Log.InfoFormat("Добавление атрибутов {0} в штамп на ЭП", EnumHelper.GetEnumDescription(signFormat));
            var tstSertStore = tst.GetCertificates("Collection");
            SignerID sid = tst.SignerID;
            ICollection tspSigner = tstSertStore.GetMatches(sid);

            if (tspSigner.Count == 0)
            {
                throw new CadesException("Ошибка получения сертификатов из атрибутов штампа времени на ЭП");
            }

            var certList = tstSertStore.GetMatches(null);
            //Возьмем сертификат выдавший штамп и создадим на его основе доказательство подлиности для каждого 
            // сертификата
            IEnumerator enumerator = tspSigner.GetEnumerator();
            // tspSigner is known to be non-empty here, so the first match is taken as the
            // certificate that issued the stamp.
            enumerator.MoveNext();
            X509Certificate x509 = (X509Certificate)enumerator.Current;
            // All certificates carried in the stamp go into the chain's extra store so the TSA
            // chain can be built even if its intermediates are not installed locally.
            var chain = certList.OfType<X509Certificate>()
                .Select(certificate => new X509Certificate2(DotNetUtilities.ToX509Certificate(certificate)))
                .ToArray();

            AttributeTable unsignedAttr = tst.UnsignedAttributes ?? new AttributeTable(new BerSet());


            // forTimeStamp is true, so only certificate references and values are collected for
            // the TSA chain; no OCSP requests are made and the revocation values are left empty.
            GetCompleteAttributes(
                true,
                new X509Certificate2(DotNetUtilities.ToX509Certificate(x509)),
                chain,
                tst.TimeStampInfo.GenTime.ToUniversalTime(),
                out var certReferences,
                out var certificateValues,
                out var revocationReferences,
                out var revocationValues);
            //Если формат ХЛ
            unsignedAttr = unsignedAttr.Add(
                PkcsObjectIdentifiers.IdAAEtsCertificateRefs,
                new CompleteCertificateRefs(certReferences));
            unsignedAttr = unsignedAttr.Add(
                PkcsObjectIdentifiers.IdAAEtsRevocationRefs,
                new CompleteRevocationRefs(revocationReferences));
            unsignedAttr = unsignedAttr.Add(
                PkcsObjectIdentifiers.IdAAEtsCertValues,
                new CertificateValues(certificateValues));

            unsignedAttr = unsignedAttr.Add(
                PkcsObjectIdentifiers.IdAAEtsRevocationValues,
                revocationValues);

            CmsSignedData signedData = tst.ToCmsSignedData();
            var signers = new ArrayList(signedData.GetSignerInfos().GetSigners());
            // A time stamp token holds exactly one signer, so index 0 is the TSA signer whose
            // unsigned attributes are replaced.
            var currentTstSigner = (SignerInformation)signers[0];

            signers[0] = SignerInformation.ReplaceUnsignedAttributes(currentTstSigner, unsignedAttr);
            var newSignedData = CmsSignedData.ReplaceSigners(signedData, new SignerInformationStore(signers));
            return new TimeStampToken(newSignedData);
        }
        #endregion

        #region Создание штампов
        /// <summary>
        /// Создает штамп подписанный на ЭП для формата T и С
        /// </summary>
        private TimeStampToken CreateTimeStampToSignature(SignerInformation signerInfo)
        {
            CryptoLogger.Log.Info("Создание штампа времени на ЭП");
            var resp = _tspClient.Query(signerInfo.GetSignature(), BigInteger.ValueOf(DateTime.Now.Ticks), true);
            // Status 0 (granted) and 1 (granted with modifications) are accepted; anything greater
            // is treated as a refusal.
            if (resp.Status > 1)
            {
                throw new CadesException($"Запрос TSP на подпись вернул ошибку с кодом {resp.Status} : {Environment.NewLine}{resp.GetStatusString()}{Environment.NewLine}(fail code - {resp.GetFailInfo()?.GetString()}){Environment.NewLine}");
            }
            if (resp.TimeStampToken == null)
            {
                throw new CadesException($"Не удалось получить штамп времени на ЭП из ответа сервера");
            }

            return resp.TimeStampToken;
        }

        /// <summary>
        /// Создает штамп подписанный на ЭП и атрибуты подписи
        /// </summary>
        private TimeStampToken CreateTimeStampToData(SignerInformation signerInfo, AttributeTable unsignedAttr)
        {
            CryptoLogger.Log.Info("Создание штампа времени на подпись");
            var resp = _tspClient.Query(SelreRaUtils.GetArrayForDataTimeStamp(signerInfo, unsignedAttr), BigInteger.ValueOf(DateTime.Now.Ticks), true);
            if (resp.Status > 1)
            {
                string errorText = $"Запрос TSP на массив данных вернул ошибку с кодом {resp.Status} : {Environment.NewLine}{resp.GetStatusString()}{Environment.NewLine}(fail code - {resp.GetFailInfo()?.GetString()}){Environment.NewLine}";
                CryptoLogger.Log.Error(errorText);
                throw new CadesException(errorText);
            }

            // Unlike the signature stamp, a missing token here is not checked and null is returned
            // to the caller.
            return resp.TimeStampToken;
        }
        #endregion

        #region Получить все необходимые атрибуты для форматов х

        private static OtherCertID CreateOtherHash(X509Certificate cert, string hashAlg)
        {
            DerObjectIdentifier oid = new DerObjectIdentifier(hashAlg);
            return new OtherCertID(
                new OtherHash(
                    new OtherHashAlgAndValue(new AlgorithmIdentifier(oid), CalcHash(oid, cert.GetEncoded()))),
                new IssuerSerial(new GeneralNames(new GeneralName(cert.IssuerDN)), new DerInteger(cert.SerialNumber))
            );
        }

        /// <summary>
        /// Вычисление значений атрибутов для формата ХЛ
        /// </summary>
        private void GetCompleteAttributes(bool forTimeStamp, X509Certificate2 certificate, X509Certificate2[] extraCertificates, DateTime tstDateTime,
            out List<OtherCertID> certReferences,
            out List<X509CertificateStructure> certificateValues,
            out List<CrlOcspRef> revocationReferences,
            out RevocationValues revocationValues)
        {
            using (var chain = _checker.GetVerifyChain())
            {
                if (extraCertificates != null)
                {
                    chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
                }

                chain.Build(certificate);
                var certCount = chain.ChainElements.Count;
                certReferences = new List<OtherCertID>();
                // The signed certificate itself goes into the values but not the references,
                // because its reference is already part of the signature; the references start
                // from chain element 1.
                certificateValues = new List<X509CertificateStructure>
                {
                    DotNetUtilities.FromX509Certificate(certificate).CertificateStructure
                };
                revocationReferences = new List<CrlOcspRef>();
                revocationValues = null;
                // The hash algorithm follows the algorithm of the certificate being processed, and
                // is reused for every reference built below.
                var hashGostAlgOid = SelreRaUtils.GetHashAlgorithm(certificate);
                //Заполним списки для ссылок на сертификаты и значений сертификатов
                for (int i = 1; i < certCount; i++)
                {
                    X509Certificate cert = DotNetUtilities.FromX509Certificate(chain.ChainElements[i].Certificate);
                    certificateValues.Add(cert.CertificateStructure);
                    certReferences.Add(CreateOtherHash(cert, hashGostAlgOid));
                }

                if (forTimeStamp == true)
                {
                    revocationValues = new RevocationValues(new CertificateList[0], null, null);
                    return;
                }

                //Проверим наличие всех ответов OCSP в цепочке до корня
                var ocsps = new List<BasicOcspResponse>();
                // Each element ind is checked against its issuer at i, so the root, being last, is
                // never queried for itself.
                for (int i = 1; i < certCount; i++)
                {
                    int ind = i - 1;
                    var ocspResp = GetOcspResp(chain.ChainElements[ind].Certificate, chain.ChainElements[i].Certificate, tstDateTime);
                    if (ocspResp == null)
                    {
                        throw new CadesException(
                            "Не удалось получить доказательства подлинности для сертификата: " + chain.ChainElements[ind].Certificate.SerialNumber);
                    }

                    CheckCertIsRevoked(ocspResp, chain.ChainElements[ind].Certificate.Subject);

                    //Проходим по ответу OCSP
                    foreach (X509Certificate cert in ocspResp.GetCerts())
                    {
                        certificateValues.Add(cert.CertificateStructure);
                        certReferences.Add(CreateOtherHash(cert, hashGostAlgOid));
                    }

                    // The response is re-parsed from its encoding so the reference hash and the
                    // stored value come from the same DER bytes.
                    BasicOcspResponse ocspAtt = BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(ocspResp.GetEncoded()));
                    revocationReferences.Add(GetOcspReference(ocspAtt, hashGostAlgOid));
                    ocsps.Add(ocspAtt);
                }

                revocationValues = new RevocationValues(null, ocsps, null);
            }
        }

        private void CheckCertIsRevoked(BasicOcspResp ocspResp, string subject)
        {
            // Only the first single response is checked, which assumes each request asks about one
            // certificate serial.
            SingleResp singleResp = ocspResp.Responses.First();
            if (singleResp.GetCertStatus() is RevokedStatus)
            {
                var revokeStatus = (RevokedStatus)singleResp.GetCertStatus();
                if (revokeStatus.HasRevocationReason)
                {
                    CryptoLogger.Log.Error(new CrlReason(revokeStatus.RevocationReason));
                }

                throw new CadesException("Ответ OCSP - сертификат отозван\r\n" + subject);
            }
        }

        #region Ocsp

        private static List<string> GetOcspList(X509Certificate2 cert)
        {
            List<string> listOcsp = new List<string>();
            var xcert509 = cert.Extensions.GetEnumerator();
            while (xcert509.MoveNext())
            {
                var a = xcert509.Current;
                if (X509Extensions.AuthorityInfoAccess.Id.Equals(a.Oid.Value))
                {
                    IEnumerator enumerator = AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(a.RawData))
                        .GetAccessDescriptions().GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        AccessDescription adesc = (AccessDescription)enumerator.Current;
                        if (AccessDescription.IdADOcsp.Equals(adesc.AccessMethod))
                        {
                            listOcsp.Add(adesc.AccessLocation.Name.ToString());
                        }
                    }
                }
            }

            return listOcsp;
        }

        //Научился тягать только через OcspClient
        private static BasicOcspResp GetOcspResp(X509Certificate2 cert, X509Certificate2 issuerCert, DateTime tstDateTime)
        {
            var x509Cert = DotNetUtilities.FromX509Certificate(cert);
            var x509Issuer = DotNetUtilities.FromX509Certificate(issuerCert);

            var listOcsp = GetOcspList(cert);
            bool hasErrors = false;

            foreach (var url in listOcsp)
            {
                try
                {
                    var ocspCient = new OcspClient(url);
                    OcspResp ocspResp = ocspCient.Query(x509Issuer, x509Cert.SerialNumber);
                    // The date 1990-01-01 acts as a marker that disables the check that OCSP
                    // answers are produced no earlier than the stamp time.
                    if (!tstDateTime.Equals(new DateTime(1990, 1, 1)))
                    {
                        DateTime producedDateTime = ((BasicOcspResp) ocspResp.GetResponseObject()).ProducedAt.ToUniversalTime();
                        TimeSpan diffTime = tstDateTime - producedDateTime;
                        // A positive difference means the stamp is later than the OCSP answer,
                        // which cannot prove status at stamp time, so the method waits and asks
                        // again.
                        if (diffTime.TotalMilliseconds > 0)
                        {
                            var errorText = "Время в штампе времени опережает время ответа OCSP на {0} сек.";
                    
                            // The wait is capped at one minute; if the answer is still older than
                            // the stamp after one retry, this URL fails and the next one is tried.
                            if (diffTime.TotalMilliseconds > 60000)
                            {
                                diffTime = TimeSpan.FromMinutes(1);
                            }

                            CryptoLogger.Log.InfoFormat($"{errorText} Будет выдержана соответствующая пауза.", diffTime.TotalSeconds);
                            System.Threading.Thread.Sleep((int)diffTime.TotalMilliseconds);
                            ocspResp = ocspCient.Query(x509Issuer, x509Cert.SerialNumber);
                            producedDateTime = ((BasicOcspResp) ocspResp.GetResponseObject()).ProducedAt.ToUniversalTime();
                            diffTime = tstDateTime - producedDateTime;
                            if (diffTime.TotalMilliseconds > 0)
                            {
                                throw new Exception(string.Format(errorText, diffTime.TotalSeconds));
                            }
                        }
                    }

                    return (BasicOcspResp) ocspResp.GetResponseObject();
                }
                catch (Exception e)
                {
                    CryptoLogger.Log.Error("Ошибка при получении ответа ocsp: " + url, e);
                    hasErrors = true;
                }
            }

            // Returns null only when the certificate lists no OCSP URL; if URLs exist but all
            // fail, an exception is thrown instead.
            if (hasErrors)
            {
                throw new Exception("Не удалось сформировать доказательства подлиности OCSP");
            }

            return null;
        }

        private CrlOcspRef GetOcspReference(BasicOcspResponse ocspResp, string hashAlg)
        {
            DerObjectIdentifier oid = new DerObjectIdentifier(hashAlg);
            OcspResponsesID[] ocspRespIds = new OcspResponsesID[1];
            ResponderID rId = ocspResp.TbsResponseData.ResponderID;
            ocspRespIds[0] = new OcspResponsesID(
                new OcspIdentifier(rId, ocspResp.TbsResponseData.ProducedAt.ToDateTime()),
                new OtherHash(
                    new OtherHashAlgAndValue(new AlgorithmIdentifier(oid),
                        CalcHash(oid, ocspResp.GetDerEncoded()))));
            // The reference carries the responder, the production time and a hash of the full
            // encoded response, which lets a verifier match it to the stored value.
            return new CrlOcspRef(null, new OcspListID(ocspRespIds), null);
        }

        #endregion

        public static byte[] CalcHash(DerObjectIdentifier algOid, byte[] source)
        {
            string errorText;
            var hash = ScrtUtils.CalcHashRaw(source, algOid.Id, out errorText);
            // A null hash signals failure; the library's error text is passed on in the exception.
            if (hash == null)
            {
                throw new CadesException("Не удалось вычислить хэш: " + errorText);
            }
            return hash;
        }
        #endregion

        #endregion
    }
}
