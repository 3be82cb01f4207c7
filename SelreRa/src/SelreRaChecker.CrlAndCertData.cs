using SelreRa.Securty;
using static SelreRa.Securty.CAPI;
using System;
using System.Security.Cryptography.X509Certificates;
using CrUtils = SelreRa.utils.SelreRaUtils;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace SelreRa
{
    public partial class SelreRaChecker
    {
        /// <summary>
        /// Builds one report per element of the chain's simple chain, in chain order, and returns
        /// them as a JArray. Each report is wrapped by GetCertJson using the managed chain element
        /// at the same index, so the unmanaged and managed element orders must match.
        /// </summary>
        private JArray ReadCrlAndCertData(X509Chain chain, bool isFull)
        {
            var jsonCrl = new JArray();
            var chainInfo = GetCertSimpleChain(chain);
            for (var i = 0; i < chainInfo.cElement; i++)
            {
                dynamic jsonItem = new JObject();
                jsonItem.errors = new JArray();
                jsonItem.Result = 0;
                try
                {
                    // rgpElement is an array of pointers, not of structures, so the stride is the
                    // pointer size: on a 64-bit process element 2 sits at rgpElement + 16.
                    var structureChain = chainInfo.rgpElement + i * Marshal.SizeOf(typeof(IntPtr));
                    var chainPointer = Marshal.ReadIntPtr(structureChain);
                    var certChainElement = (CERT_CHAIN_ELEMENT)Marshal.PtrToStructure(chainPointer, typeof(CERT_CHAIN_ELEMENT));
                    Log.DebugFormat("certChainElement: {0}", certChainElement);
                    var cert = chain.ChainElements[i].Certificate;
                    Log.InfoFormat("Идет чтение данных о списках отзывов сертифката {0}", cert.Subject);
                    // CRL details are read only when the element has no error bits; any nonzero
                    // status goes to the error branch instead.
                    if (certChainElement.dwErrorStatus == 0)
                    {
                        var certRevocationInfoPtr = certChainElement.pRevocationInfo;
                        Log.Debug(certRevocationInfoPtr);
                        // With no revocation info the certificate is reported with a null item
                        // rather than the partly filled jsonItem, and the shared add at the end of
                        // the loop is skipped by continue.
                        if (certRevocationInfoPtr == IntPtr.Zero)
                        {
                            Log.Warn("Указатель pRevocationInfo пуст.");
                            jsonCrl.Add(GetCertJson(chain.ChainElements[i].Certificate, isFull, null));
                            continue;
                        }
                        var certRevocationInfo = (CERT_REVOCATION_INFO)Marshal.PtrToStructure(certRevocationInfoPtr, typeof(CERT_REVOCATION_INFO));
                        Log.Debug(certRevocationInfo);
                        jsonItem.dw_revocation_result = certRevocationInfo.dwRevocationResult;
                        // pCrlInfo and pBaseCRLContext are dereferenced without a zero check; a
                        // zero pointer throws here and the outer catch marks the element with
                        // Result -1.
                        var certRevocationCrlInfo = (CERT_REVOCATION_CRL_INFO)Marshal.PtrToStructure(certRevocationInfo.pCrlInfo, typeof(CERT_REVOCATION_CRL_INFO));
                        Log.DebugFormat("certRevocationCrlInfo: {0}", certRevocationCrlInfo);
                        var crlContext = (CRL_CONTEXT)Marshal.PtrToStructure(certRevocationCrlInfo.pBaseCRLContext, typeof(CRL_CONTEXT));
                        Log.DebugFormat("crlContext: {0}", crlContext);
                        var crlInfo = (CRL_INFO)Marshal.PtrToStructure(crlContext.pCrlInfo, typeof(CRL_INFO));
                        Log.DebugFormat("crlInfo: {0}", crlInfo);
                        string issuer = null;
                        // Issuer and each date are read in separate try blocks, so one failing
                        // field leaves the rest of the report intact.
                        try
                        {
                            issuer = GetCertName(crlInfo.Issuer).ToString();
                            Log.DebugFormat("Издатель: {0}", issuer);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        // A date that fails to read stays default(DateTime) and is still
                        // formatted, so it appears as the minimum date rather than being omitted.
                        DateTime nextUpdate = default(DateTime);
                        DateTime thisUpdate = default(DateTime);
                        try
                        {
                            nextUpdate = ScrtUtils.GetDateTimeFromCrl(crlInfo.NextUpdate.dwHighDateTime, crlInfo.NextUpdate.dwLowDateTime);
                            Log.Debug(nextUpdate);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        
                        try
                        {               
                            thisUpdate = ScrtUtils.GetDateTimeFromCrl(crlInfo.ThisUpdate.dwHighDateTime, crlInfo.ThisUpdate.dwLowDateTime);
                            Log.Debug(thisUpdate);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        jsonItem.issuer = issuer;
                        jsonItem.next_update = nextUpdate.ToString(Constants.CrDateTimeF);
                        jsonItem.this_update = thisUpdate.ToString(Constants.CrDateTimeF);
                        jsonItem.extensions = new JArray();

                        // rgExtension is an array of CERT_EXTENSION structures walked by advancing
                        // the pointer in place. The advance runs even when an extension's data is
                        // empty, so the next iteration still lands on the next entry.
                        for (uint j = 0; j < crlInfo.cExtension; j++)
                        {
                            var certExtension = (CERT_EXTENSION)Marshal.PtrToStructure(crlInfo.rgExtension, typeof(CERT_EXTENSION));
                            Log.DebugFormat("certExtension: {0}", certExtension);
                            // Extensions without data are skipped and leave no entry in the JSON.
                            if (certExtension.Value.pbData != IntPtr.Zero)
                            {
                                dynamic extJson = new JObject();
                                var extData = new byte[certExtension.Value.cbData];
                                Marshal.Copy(certExtension.Value.pbData, extData, 0, extData.Length);
                                var ext = new X509Extension(certExtension.pszObjId, extData, certExtension.fCritical);
                                Log.InfoFormat("Найдено расширение: {0}", ext);
                                SelreRaParser.GetExtensionValue(ext, out var extKey, out var extValue);
                                extJson.key = extKey;
                                extJson.Value = extValue;
                                jsonItem.extensions.Add(extJson);
                            }
                            crlInfo.rgExtension = crlInfo.rgExtension + Marshal.SizeOf(typeof(CERT_EXTENSION));
                        }

                        jsonItem.Result = 0;
                    }
                    else
                    {
                        // status stays 0 unless a RevocationStatusUnknown or Revoked notification
                        // appears; if both occur, the later one in the list wins.
                        jsonItem.status = 0;
                        var certNotifications = CrUtils.GetChainStatusInformation(certChainElement.dwErrorStatus);
                        foreach (var notification in certNotifications)
                        {
                            if (notification.Status == X509ChainStatusFlags.RevocationStatusUnknown ||
                                notification.Status == X509ChainStatusFlags.Revoked)
                            {
                                jsonItem.status = (uint)notification.Status;
                            }
                            // Every notification is recorded as an error, including ones that do
                            // not concern revocation.
                            jsonItem.errors.Add(GetJsonError(Convert.ToString((uint)notification.Status),
                                notification.StatusInformation));
                            Log.WarnFormat("Ошибка проверки СОС. Код ошибки {0}. {1}", (uint)notification.Status,
                                notification.StatusInformation);
                        }

                        jsonItem.Result = -1;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    jsonItem.errors.Add(GetJsonError("", "Не удалось получить информацию из СОС."));
                    jsonItem.Result = -1;
                }

                jsonCrl.Add(GetCertJson(chain.ChainElements[i].Certificate, isFull, jsonItem));
            }
            return jsonCrl;
        }
    }
}
