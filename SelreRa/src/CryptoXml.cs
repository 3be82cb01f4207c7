using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelreRa.utils;

namespace SelreRa
{
    class CryptoXml
    {
        private readonly byte[] _certContent;

        /// <summary>
        /// Kept in an instance field so the delegate stays referenced while native code may call
        /// back into it during Init and the calls that follow.
        /// </summary>
        private XmlSecUnmanaged.xmlErrorsCallback errDelegate = xmlErrorsCallback;
        private static object _lockObject = new object();
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        public CryptoXml(byte[] certContent)
        {
            _certContent = certContent;
        }

        private int Init()
        {
            try{ 
                return XmlSecUnmanaged.WrapperInit(_certContent, _certContent.Length, ref errDelegate);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return -1;
            }
        }

        public static void xmlErrorsCallback(string file, int line, string func, string errorObject, string errorSubject, int reason, string msg)
        {
            Log.Error(string.Format("XMLSEC ERROR:{7}{7}File: {0}{7}Line: {1}{7}Func: {2}{7}Error object: {3}{7}Error subject: {4}{7}Reason: {5}{7}Message:{6}", file, line, func, errorObject, errorSubject, reason, msg, Environment.NewLine));
        }

        private void Shutdown()
        {
            XmlSecUnmanaged.WrapperShutdown();
        }

        internal bool SignXml(byte[] doc, string references, bool smevSign, string targetNode, string idSignNode, string prefixSignNode, X509Certificate2 cert, bool disabledAddCertInfo, ref byte[] sResult)
        {
            var pXmlResult = IntPtr.Zero;
            int iSmevSign = smevSign ? 1 : 0;
            int iDisabledAddCertInfo = disabledAddCertInfo ? 1 : 0;

            // Init, the native call and Shutdown are one unit under a single static lock, so only
            // one sign or verify runs in the native library at a time across all instances.
            lock (_lockObject)
            {
                if (Init() != 0)
                {
                    throw new Exception("Не удалось инициализировать контекст для формирования ЭП");
                }

                try
                {
                    if (XmlSecUnmanaged.WrapperSignXml(doc,
                                                       doc.Length,
                                                       Encoding.UTF8.GetBytes(references),
                                                       iSmevSign,
                                                       Encoding.UTF8.GetBytes(targetNode),
                                                       String.IsNullOrWhiteSpace(idSignNode) ? null : Encoding.UTF8.GetBytes(idSignNode),
                                                       String.IsNullOrWhiteSpace(prefixSignNode) ? null : Encoding.UTF8.GetBytes(prefixSignNode),
                                                       ref pXmlResult,
                                                       iDisabledAddCertInfo) != 0)
                    {
                        // GetLastWin32Error only holds the native error if the P/Invoke
                        // declaration sets SetLastError; otherwise it may be zero or stale.
                        var err = Marshal.GetLastWin32Error();
                        Log.Error("Ошибка при вызове функции WrapperSignXml", new Win32Exception(err));
                        return false;
                    }
                }
                finally
                {
                    Shutdown();
                }
            }

            try
            {
                // The native result buffer is read after the lock is released and after Shutdown,
                // so it must stay valid once the wrapper is shut down.
                var xmlResult = Marshal.PtrToStringAnsi(pXmlResult);
                if (xmlResult == null)
                {
                    throw new Exception("Не удалось прочитать подписанное содержимое");
                }

                // The byte count comes from re-encoding the ANSI string with the default code
                // page, so it matches the native buffer length only while that code page is
                // single-byte per character; the terminating zero is not copied.
                var rLength = Encoding.Default.GetBytes(xmlResult).Length;
                var rBytes = new byte[rLength];
                Marshal.Copy(pXmlResult, rBytes, 0, rLength);
                sResult = rBytes;
                Log.DebugFormat("Получен результат создания ЭП в формате XMLDsig : {0}", sResult);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        internal JObject VerifyXml(byte[] bContent)
        {
            var pResult = IntPtr.Zero;

            lock(_lockObject)
            { 
            if (Init() != 0)
            {
                throw new Exception("Не удалось инициализировать контекст для проверки ЭП");
            }

            try
            {
                var iResult = XmlSecUnmanaged.WrapperVerifyXml(bContent, bContent.Length, ref pResult);
                if (iResult != 0)
                {
                    var err = Marshal.GetLastWin32Error();
                    // A nonzero result with a zero last error is not treated as a failure, and any
                    // result buffer is still parsed below.
                    if (err != 0)
                    {
                        var win32Exception = new Win32Exception(err);
                        Log.Error("Ошибка при вызове функции WrapperVerifyXml", win32Exception);
                        throw new Exception("Во время проведения операции проверки ЭП формата XMLDSig произошла ошибка.", win32Exception);
                    }
                }
 
            }
            finally
            {
                Shutdown();
            }
            }

            JObject xmlResult = null;
            if (pResult != IntPtr.Zero)
            {
                var node = Marshal.PtrToStringAnsi(pResult);
                //данные приходят в windows 1251, это мы исправляем декодированием
                if (node != null)
                {
                    // The string is read with the default code page and its bytes are decoded
                    // again as UTF-8, so it round-trips only while the default code page maps each
                    // byte back unchanged.
                    node = Encoding.UTF8.GetString(Encoding.Default.GetBytes(node));
                }
                Log.Info(node);
                // A null node here makes JObject.Parse throw; a zero pointer instead returns null
                // to the caller.
                xmlResult = JObject.Parse(node);
            }

            return xmlResult;
        }

        public JObject FullCheckSignatureXml(JObject sigList, int resFormat, SelreRaChecker checker, bool verifyOnlyGost, out X509Certificate2Collection certificate2Collection)
        {
            dynamic res = new JObject();
            res.result = new JObject();
            res.result.signatures = new JArray();
            res.result.verification_conditions = checker.GetVerificationConditions();
            // When the checker's conditions report no final result, final_result is never written
            // and existValidSign stays true.
            bool totalResult = res.result.verification_conditions.final_result;
            bool existValidSign = true;
            var signaturesNumber = 0;
            certificate2Collection = new X509Certificate2Collection();
            var gostSignaturesNumber = 0;
            if (sigList != null && sigList.ContainsKey("signatures"))
            {
                foreach (var sigNode in sigList["signatures"])
                {
                    X509Certificate2 cert;
                    var jsonResult = FullCheckSignerInfoXml((JObject)sigNode, resFormat, checker, signaturesNumber, out cert);
                    // The counter grows before the GOST filter, so signatures_number counts every
                    // signature, including ones skipped when verifyOnlyGost is set, while
                    // sign_index stays its position in the full list.
                    signaturesNumber++;

                    var gostCertificate = SelreRaUtils.IsGostCertificate(cert);
                    
                    if (gostCertificate)
                        gostSignaturesNumber++;
                    else if (verifyOnlyGost)
                        //если клиент запросил только проверку ГОСТ
                        continue; //сертификат не гост и мы такие не добавляем в результат

                    // Only the first signature with status -1 matters; one invalid signature makes
                    // final_result 0 even if others are valid.
                    if (totalResult && existValidSign && jsonResult["signature_status"].Value<int>() == -1)
                    {
                        existValidSign = false;
                    }
                    res.result.signatures.Add(jsonResult);
                    if (cert != null)
                        certificate2Collection.Add(cert);
                }
            }
            res.result.signatures_number = signaturesNumber;
            res.result.gost_signatures_number = gostSignaturesNumber;

            res.result.type_sign_xml = 1;
            if (totalResult)
            {
                // An empty or missing signatures list gives 0, because a document with no
                // signatures is not accepted.
                res.result.final_result = signaturesNumber > 0 && existValidSign ? 1 : 0;
            }
            return res;
        }

        private JObject FullCheckSignerInfoXml(JObject signJson, int resFormat, SelreRaChecker checker, int signerIndex, out X509Certificate2 xmlCert)
        {
            // The incoming signature object is changed in place and returned as the report entry,
            // so the caller's sigList is modified.
            signJson["signature_status"] = 0;
            signJson["sign_index"] = signerIndex+1;
            xmlCert = null;
            dynamic jsonResult = SelreRaChecker.GetJsonVerifyResult();
            if (signJson.ContainsKey("X509Certificate"))
            {
                try
                {
                    var strCert = signJson["X509Certificate"].Value<string>();
                    Log.Debug("X509Certificate: " + strCert);
                    xmlCert = new X509Certificate2(Convert.FromBase64String(strCert));
                }
                catch (Exception ex)
                {
                    Log.Error("Не удалось получить сертификат из ЭП", ex);
                    jsonResult.result = -1;
                    jsonResult.errors.Add(SelreRaChecker.GetJsonError("Не удалось получить сертификат из ЭП"));
                }
                // The certificate text is removed whether or not it parsed, so the base64 data
                // never reaches the report.
                signJson.Remove("X509Certificate");
            }
            else
            {
                jsonResult.result = -1;
                jsonResult.errors.Add(SelreRaChecker.GetJsonError("В ЭП отсутствует сертификат для проверки"));
            }

            // Throws if sign_info_status or verification_status is missing; -1 means the signature
            // is invalid, any other nonzero value means the check itself failed.
            var verificationState = (int)signJson["sign_info_status"]["verification_status"];
            if (verificationState != 0)
            {
                jsonResult.result = -1;
                jsonResult.errors.Add(SelreRaChecker.GetJsonError(verificationState != -1 ? "При проверке ЭП произошла ошибка" : "ЭП не действительна"));
            }

            // A certificate error is written into verification_status only when the native check
            // passed, so a native failure code is never overwritten.
            if (jsonResult.result != 0 && verificationState == 0)
                signJson["sign_info_status"]["verification_status"] = jsonResult.result;

            if (xmlCert != null)
            {
                signJson["signature_algorithm"] = string.Format("{0} ({1})", xmlCert.SignatureAlgorithm.FriendlyName, xmlCert.SignatureAlgorithm.Value);
                // resFormat is a bit set: bit value 2 turns off certificate validation and bit
                // value 8 adds chain checking, so 10 sets both.
                bool disableCertValidation = (resFormat & 2) == 2;
                bool checkCertificateChain = (resFormat & 8) == 8;
                signJson["chain"] = checker.GetChainJson(xmlCert, disableCertValidation, checkCertificateChain);
            }
            checker.AddStatus(signJson);
            return signJson;
        }
    }
}
