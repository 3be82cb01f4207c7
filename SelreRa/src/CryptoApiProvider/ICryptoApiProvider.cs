/*
 * Defines the crypto operations a host can call, each returning a SelreRaResult. Several
 * operations also have a Multiple* batch form, which takes all items in one contents string and
 * drops per-item parameters such as contentType and titles. The parameters are flat strings, ints
 * and bools, so positional order is the only thing tying an argument to its meaning.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SelreRa.CryptoApiProvider
{
    /// <summary>
    /// Every operation returns a SelreRaResult; implementations are disposable, so whoever
    /// creates one should dispose it.
    /// </summary>
    public interface ICryptoApiProvider : IDisposable
    {
        /// <summary>
        /// This property has no setter, so only the implementation decides its value.
        /// </summary>
        string SystemId { get; }

        /// <summary>
        /// Unlike SystemId, this flag has a public setter, so any holder of the provider can read
        /// it and reset it between operations.
        /// </summary>
        bool WasAction { get; set; }

        /// <summary>
        /// These four getters take no arguments, so any certificate they describe is chosen by the
        /// implementation, not by the caller.
        /// </summary>
        string GetCertSerialNumber();

        string GetCertSubject();

        string GetActualPrivateKeyMessage();

        string GetCommonName();

        /// <summary>
        /// Takes 17 parameters, five of them bools. Swapped bools or swapped strings still compile,
        /// so named arguments are the reliable way to call it. signFormat is nullable here, unlike
        /// in CounterSign, so null is an accepted value.
        /// </summary>
        SelreRaResult Sign(
            string content,
            int contentType,
            string signature,
            int signatureType,
            bool searchFile,
            bool attached,
            int? signFormat,
            bool showWindowBefore,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            bool saveOnDisk,
            string signComment,
            bool addResourceId,
            string signUsage,
            string mchdUid,
            string mchdDocType);

        /// <summary>
        /// Batch form of Sign: the items arrive together in contents. There are no parameters for
        /// contentType, signature, titles, extension or the mchd values, so only options shared by
        /// the whole call remain.
        /// </summary>
        SelreRaResult MultipleSign(string contents,
                                     bool searchFile,
                                     bool attached,
                                     int? signFormat,
                                     bool showWindowBefore,
                                     bool saveOnDisk,
                                     string signComment,
                                     bool addResourceId,
                                     string signUsage);

        /// <summary>
        /// Takes 16 parameters. resultFormat is a plain int, so any integer compiles. The six bools
        /// come in the order searchFile, showWindowAfter, loadContent, saveOnDisk, getCertificates,
        /// saveProtocol.
        /// </summary>
        SelreRaResult Verify(
            string content,
            int contentType,
            string signature,
            int signatureType,
            int resultFormat,
            bool searchFile,
            bool showWindowAfter,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            bool loadContent,
            bool saveOnDisk,
            bool getCertificates,
            bool saveProtocol,
            string mchdUid,
            string mchdDocType);

        /// <summary>
        /// Keeps Verify's flags but drops contentType, signature, titles, extension and the mchd
        /// values, which have no parameter here.
        /// </summary>
        SelreRaResult MultipleVerify(string contents,
                                       int resultFormat,
                                       bool searchFile,
                                       bool showWindowAfter,
                                       bool loadContent,
                                       bool saveOnDisk,
                                       bool getCertificates,
                                       bool saveProtocol);

        /// <summary>
        /// The three bools come in the order chain, fullInfo, showWindow. No parameter selects a
        /// certificate, so the implementation decides which one is reported.
        /// </summary>
        SelreRaResult CurrentCertificate(bool chain, bool fullInfo, bool showWindow);

        /// <summary>
        /// Recipients are passed as one string, whereas ICloudServiceProxy.Encrypt takes an
        /// IList&lt;X509Certificate2&gt;.
        /// </summary>
        SelreRaResult Encrypt(
            string content,
            int contentType,
            string certificates,
            bool showWindowBefore,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            bool saveOnDisk);

        /// <summary>
        /// Takes one certificates string for the whole call, next to the single contents string.
        /// </summary>
        SelreRaResult MultipleEncrypt(string contents,
                                        string certificates,
                                        bool showWindowBefore,
                                        bool saveOnDisk);

        /// <summary>
        /// There is no certificate parameter, unlike Encrypt, so the decrypting key is not chosen
        /// through this call.
        /// </summary>
        SelreRaResult Decrypt(
            string content,
            int contentType,
            bool showWindowBefore,
            string contentTitle,
            string contentDescription,
            bool saveOnDisk);

        /// <summary>
        /// Only showWindowBefore and saveOnDisk remain from Decrypt's options.
        /// </summary>
        SelreRaResult MultipleDecrypt(string contents,
                                        bool showWindowBefore,
                                        bool saveOnDisk);

        /// <summary>
        /// overwrite defaults to false. C# compiles optional defaults into each call site, so
        /// changing the default here reaches callers only after they are recompiled.
        /// </summary>
        SelreRaResult SignXml(string content,
                                int contentType,
                                string references,
                                string idSignature,
                                string prefix,
                                bool disabledAddCertInfo,
                                bool showWindowBefore,
                                string contentTitle,
                                string contentDescription,
                                bool saveOnDisk,
                                string mchdUid,
                                string mchdDocType,
                                bool overwrite = false);

        /// <summary>
        /// Same parameters as SignXml plus targetNode, which is inserted after references. A
        /// SignXml argument list reused positionally would therefore shift every later argument by
        /// one.
        /// </summary>
        SelreRaResult SignXmlSmev(string content,
                                    int contentType,
                                    string references,
                                    string targetNode,
                                    string idSignature,
                                    string prefix,
                                    bool disabledAddCertInfo,
                                    bool showWindowBefore,
                                    string contentTitle,
                                    string contentDescription,
                                    bool saveOnDisk,
                                    string mchdUid,
                                    string mchdDocType,
                                    bool overwrite = false);

        /// <summary>
        /// Serves batches of both SignXml and SignXmlSmev through the smevSign flag and takes
        /// SignXmlSmev's targetNode. The id and prefix parameters are named idSignNode and
        /// prefixSignNode here.
        /// </summary>
        SelreRaResult MultipleSignXml(string contents,
                                        bool smevSign,
                                        string references,
                                        string targetNode,
                                        string idSignNode,
                                        string prefixSignNode,
                                        bool disabledAddCertInfo,
                                        bool showWindowBefore,
                                        bool saveOnDisk,
                                        bool overwrite = false);

        /// <summary>
        /// Unlike Verify, there is no signature, signatureType or searchFile parameter, so the
        /// content string is the only data input.
        /// </summary>
        SelreRaResult VerifyXml(
            string content,
            int contentType,
            int resultFormat,
            bool showWindowAfter,
            string contentTitle,
            string contentDescription,
            bool saveProtocol,
            string mchdUid,
            string mchdDocType);

        /// <summary>
        /// Keeps only resultFormat and the showWindowAfter and saveProtocol flags from VerifyXml.
        /// </summary>
        SelreRaResult MultipleVerifyXml(string contents,
                                          int resultFormat,
                                          bool showWindowAfter,
                                          bool saveProtocol);

        /// <summary>
        /// Takes Sign's parameter list with certificates inserted after saveOnDisk and before
        /// signComment. That position matters for callers who pass arguments positionally.
        /// </summary>
        SelreRaResult SignEncrypt(
            string content,
            int contentType,
            string signature,
            int signatureType,
            bool searchFile,
            bool attached,
            int? signFormat,
            bool showWindowBefore,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            bool saveOnDisk,
            string certificates,
            string signComment,
            bool addResourceId,
            string signUsage,
            string mchdUid,
            string mchdDocType);

        /// <summary>
        /// Takes Verify's parameters plus showWindowBefore, placed just before showWindowAfter, for
        /// 17 in total.
        /// </summary>
        SelreRaResult DecryptVerify(
            string content,
            int contentType,
            string signature,
            int signatureType,
            int resultFormat,
            bool searchFile,
            bool showWindowBefore,
            bool showWindowAfter,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            bool loadContent,
            bool saveOnDisk,
            bool getCertificates,
            bool saveProtocol,
            string mchdUid,
            string mchdDocType);

        /// <summary>
        /// hashAlgorithm is a free string here, while ICloudServiceProxy.CalculateHash names its
        /// parameter hashAlgorithmOid.
        /// </summary>
        SelreRaResult CalcHash(string content, int contentType, string hashAlgorithm);

        /// <summary>
        /// Same inputs as CalcHash plus hashValue, the expected hash.
        /// </summary>
        SelreRaResult VerifyHash(string content, int contentType, string hashAlgorithm, string hashValue);

        /// <summary>
        /// signatureNumber is a string, and signFormat is a non-nullable int here, so a null format
        /// cannot be passed as it can be to Sign.
        /// </summary>
        SelreRaResult CounterSign(
            string content,
            int contentType,
            string signature,
            int signatureType,
            string signatureNumber,
            bool searchFile,
            bool saveOnDisk,
            int signFormat,
            bool showWindowBefore,
            string contentTitle,
            string contentDescription,
            string contentExtension,
            string signComment,
            bool addResourceId,
            string signUsage);

        /// <summary>
        /// Batch form of CounterSign, with no content, signature or signatureNumber parameters.
        /// </summary>
        SelreRaResult MultipleCounterSign(string contents,
                                            bool searchFile,
                                            bool saveOnDisk,
                                            int signFormat,
                                            bool showWindowBefore,
                                            string signComment,
                                            bool addResourceId,
                                            string signUsage);

        /// <summary>
        /// Returns a SelreRaResult rather than a bool, so the answer is carried inside the
        /// result.
        /// </summary>
        SelreRaResult IsAttachedSignature(string signature);
    }
}
