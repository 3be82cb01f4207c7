using CERTENROLLLib;
using SelreRa.Securty;
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using static SelreRa.Securty.CAPI;
using static SelreRa.Securty.CAPI.CAPIUnsafe;

namespace SelreRa.utils
{
    /// <summary>
    /// Builds a signed PKCS#10 certificate request from a new key pair, marshalling every structure
    /// into unmanaged memory for CryptoAPI and freeing it in the same method.
    /// </summary>
    public class RequestCertificateUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        #region KeyUsage
        /// <summary>
        /// Bit values as laid out by BouncyCastle's KeyUsage, where keyCertSign is 4 and cRLSign is
        /// 2; these are cleared from whatever the caller asks for.
        /// </summary>
        private const int XcnCertKeyCertSignKeyUsage = 4;
        private const int XcnCertCrlSignKeyUsage = 2;

        #endregion
        /// <summary>
        /// Метод обарабатывает параметры, переданные для генерации запроса, и исправляет их, если они не корректны. 
        /// </summary>
        internal static bool ProcessingParams(ref string dn, ref int keyUsage, ref string extendedKeyUsage,
                                                ref string policies, ref string provider, 
                                                string signatureAlgorithm, ref string hashAlgorithm, ref string subjectSignTool,
                                                out SelreRaResult selreRaResult)
        {
            // Returns true on failure and false on success, so callers must treat true as "stop";
            // selreRaResult is null only when false is returned.
            try
            {
                provider = HttpUtility.UrlDecode(provider);
                // The subject arrives Base64 encoded UTF-8 that is also URL encoded, so it is
                // decoded in that order; a bad Base64 string ends in the catch below.
                dn = Encoding.UTF8.GetString(Convert.FromBase64String(dn));
                dn = HttpUtility.UrlDecode(dn);

                // Unlike dn, the sign tool string is only Base64 decoded, not URL decoded.
                subjectSignTool = Encoding.UTF8.GetString(Convert.FromBase64String(subjectSignTool));

                Log.Info("Обработка параметра KeyUsage.");
                
                Log.WarnFormat("Значение бита {0} ({1}) будет установлено в 0.",
                    X509KeyUsageFlags.XCN_CERT_KEY_CERT_SIGN_KEY_USAGE, XcnCertKeyCertSignKeyUsage);
                // Certificate signing is never requested, whatever bits the caller set.
                keyUsage &= ~(XcnCertKeyCertSignKeyUsage);

                Log.WarnFormat("Значение бита {0} ({1}) будет установлено в 0.",
                                    X509KeyUsageFlags.XCN_CERT_OFFLINE_CRL_SIGN_KEY_USAGE, XcnCertCrlSignKeyUsage);
                // CRL signing is cleared as well, so keyUsage keeps only the remaining bits; for
                // example 0xC3 becomes 0xC0.
                keyUsage &= ~(XcnCertCrlSignKeyUsage);
                
               
                Log.InfoFormat("Обработка завершена, параметр keyUsage содержит следующие значения: {0}",
                    (X509KeyUsageFlags)keyUsage);

                
                Log.Info("Выполняется создание запроса на сертификат.");
                var paramsBuilder = new StringBuilder();
                paramsBuilder.AppendLine("Параметры создания запроса на сертификат")
                    .Append("provider : ").AppendLine(provider)
                    .Append("hashAlgorithm : ").AppendLine(hashAlgorithm)
                    .Append("signatureAlgorithm : ").AppendLine(signatureAlgorithm)
                    .Append("dn : ").AppendLine(dn)
                    .Append("policies : ").AppendLine(policies)
                    .Append("extendedKeyUsage : ").AppendLine(extendedKeyUsage)
                    .Append("keyUsage : ").AppendLine(keyUsage.ToString());

                Log.Info(paramsBuilder.ToString());

            }
            catch (Exception e)
            {
                var message = "Ошибка при обработке входных параметров для создания запроса на сертификат";
                Log.Error(message, e);
                selreRaResult = new SelreRaResult(ResultType.Error, message, e.Message);
                // true here means the parameters could not be processed.
                return true;
            }

            selreRaResult = null;
            return false;
        }

        /// <summary>
        /// Creates a new key container with a random name, so every request gets a fresh key and
        /// never reuses an existing one.
        /// </summary>
        private static SafeCryptProvHandle CryptAcquireContext(string provider)
        {
            provider = provider.Trim();

            Log.InfoFormat("Создание криптографического контейнера. Используемый провайдер: {0}", provider);

            var providerType = SelreRaUtils.GetProviderType(provider);

            var hProv = SafeCryptProvHandle.InvalidHandle;

            // A GUID makes a name clash with CRYPT_NEWKEYSET unlikely; a clash would make the call
            // fail.
            var containerName = "rnd-" + Guid.NewGuid();

            Log.InfoFormat("Используемое имя контейнера: {0}", containerName);

            // CRYPT_NEWKEYSET fails if the container already exists, and the Win32 error is kept
            // as the inner exception.
            bool crtn = CAPI.CryptAcquireContext(ref hProv, containerName, provider, providerType, (int)CryptContext.CRYPT_NEWKEYSET);
            if (!crtn)
            {
                throw new Exception("Ошибка при создании криптографического контейнера",
                    new CryptographicException(Marshal.GetLastWin32Error()));
            }

            return hProv;
        }

        /// <summary>
        /// Standard two-pass CryptoAPI call: first get the size, then fill a buffer of that size.
        /// The caller owns the returned handle.
        /// </summary>
        private static SafeLocalAllocHandle CryptExportPublicKeyInfo(SafeCryptProvHandle hProv)
        {
            Log.Info("Получение чтение информации из открытого ключа");

            // Пройдем первый раз что бы определить размер памяти 
            uint pcbPublicKey = 0;
            var ret = CAPI.CAPIUnsafe.CryptExportPublicKeyInfo(
                hProv, (int)KeySpec.AT_SIGNATURE, (int)(MsgEncodingType.PKCS_7_ASN_ENCODING | MsgEncodingType.X509_ASN_ENCODING),
                SafeLocalAllocHandle.InvalidHandle, ref pcbPublicKey);
            if (!ret)
            {
                Log.Info("Ошибка при получении требуемого объема памяти для информации из открытого ключа");
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            
            // Теперь заполняем данными
            var publicKeyInfoHandle = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(pcbPublicKey));
            ret = CAPI.CAPIUnsafe.CryptExportPublicKeyInfo(
                hProv, (int)KeySpec.AT_SIGNATURE, (int)(MsgEncodingType.PKCS_7_ASN_ENCODING | MsgEncodingType.X509_ASN_ENCODING),
                publicKeyInfoHandle, ref pcbPublicKey);
            if (!ret)
            {
                // The buffer is released here because the caller never receives it on failure.
                publicKeyInfoHandle.Dispose();
                
                Log.Info("Ошибка при получении информации из открытого ключа");
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            
            return publicKeyInfoHandle;
        }

        /// <summary>
        /// Converts a semicolon separated X.500 string into a DER-encoded name. The caller owns
        /// subjectNameHandle and must dispose it even if the second call throws.
        /// </summary>
        private static void EncodeSubject(string subject, out uint subjectNameLength,
                                            out SafeLocalAllocHandle subjectNameHandle)
        {
            Log.Info("Декдирование имени владельца");

            subjectNameLength = 0;

            // The reverse flag flips the order of the RDNs, and UTF-8 flags force UTF8String so
            // Cyrillic values keep their characters.
            uint flag = (uint)(CertNameType.CERT_X500_NAME_STR | CertNameType.CERT_NAME_STR_REVERSE_FLAG
                               | CertNameType.CERT_NAME_STR_NO_QUOTING_FLAG | CertNameType.CERT_NAME_STR_SEMICOLON_FLAG
                               | CertNameType.CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG
                               | CertNameType.CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG);

            // Получим необходимый размер для памяти
            if (CAPI.CAPISafe.CertStrToNameW(
                (int)(MsgEncodingType.PKCS_7_ASN_ENCODING | MsgEncodingType.X509_ASN_ENCODING),
                subject, flag, IntPtr.Zero, SafeLocalAllocHandle.InvalidHandle, ref subjectNameLength, IntPtr.Zero) == false)
            {
                Log.Info("Ошибка при получении требуемого объема памяти для имени владельца");
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            // Выделим память под субъект
            subjectNameHandle = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(subjectNameLength));

            
            if (CAPI.CAPISafe.CertStrToNameW(
                (int)(MsgEncodingType.PKCS_7_ASN_ENCODING | MsgEncodingType.X509_ASN_ENCODING),
                subject, flag, IntPtr.Zero, subjectNameHandle, ref subjectNameLength, IntPtr.Zero) == false)
            {

                Log.Info("Ошибка при декодировании имени владельца");
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Maps the public key algorithm OID to the signature algorithm OID used to sign the
        /// request; any other key algorithm throws.
        /// </summary>
        private static SafeLocalAllocHandle GetAlgorithmIdentifier(string keyOid)
        {
            string oid;
            switch (keyOid)
            {
                // См. http://cpdn.cryptopro.ru/default.asp?url=/content/cap/encodedAlgIdMoreInfo.html
                case "1.2.643.2.2.19":
                    oid = "1.2.643.2.2.3";
                    break;
                case "1.2.643.7.1.1.1.1":
                    oid = "1.2.643.7.1.1.3.2";
                    break;
                case "1.2.643.7.1.1.1.2":
                    oid = "1.2.643.7.1.1.3.3";
                    break;
                default:
                    throw new CryptographicException("Не удалось определить алгоритм сертификата");
            }

            Log.Info("Формирование идентификатора алгоритма ЭП");

            // Создадим и заполним структуру идентификатора алгоритма ЭП. 
            var algorithmIdentifier = new CRYPT_ALGORITHM_IDENTIFIER
            {
                pszObjId = oid,
                Parameters = new CRYPTOAPI_BLOB
                {
                    cbData = 0,
                    pbData = IntPtr.Zero
                }
            };

            // Marshal.StructureToPtr marshals pszObjId into a separate unmanaged string that is
            // not freed when this handle is disposed.
            var algorithmHandle = CAPI.LocalAlloc(
                (uint)LocalMemoryFlags.LMEM_ZEROINIT,
                new IntPtr(Marshal.SizeOf(algorithmIdentifier)));

            Marshal.StructureToPtr(algorithmIdentifier, algorithmHandle.DangerousGetHandle(), false);
            
            return algorithmHandle;
        }

        /// <summary>
        /// Lays the extension structures out back to back in one block, then DER-encodes them as a
        /// CERT_EXTENSIONS value. The pbData buffers inside the extensions stay owned by the
        /// caller.
        /// </summary>
        internal static byte[] EncodeExtensions(List<CERT_EXTENSION> extensionList)
        {
            var structSize = Marshal.SizeOf<CERT_EXTENSION>();
            using (var extensionsHandle = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(structSize * extensionList.Count)))
            {
                for (var i = 0; i < extensionList.Count; i++)
                {
                    var extension = extensionList[i];
                    var dangerousHandle = extensionsHandle.DangerousGetHandle();
                    // Each element goes at base + i * structSize; for example with a 32-byte
                    // struct the third one starts at offset 64.
                    Marshal.StructureToPtr(extension, new IntPtr(dangerousHandle.ToInt64() + i * structSize), false);
                }

                var ext = new CERT_EXTENSIONS
                {
                    cExtension = (uint) extensionList.Count,
                    rgExtension = extensionsHandle.DangerousGetHandle()
                };
                using (var extBlobHandle = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(Marshal.SizeOf(ext))))
                {
                    Marshal.StructureToPtr(ext, extBlobHandle.DangerousGetHandle(), false);

                    byte[] data;
                    if (CAPI.EncodeObject(new IntPtr(X509_CERT_EXTENSIONS), extBlobHandle.DangerousGetHandle(), out data) == false)
                    {
                        Log.Error("Ошибка при кодировании расширений запроса на сертификат");
                        throw new CryptographicException(Marshal.GetLastWin32Error());
                    }

                    return data;
                }
            }
        }

        /// <summary>
        /// Copies the attributes into one contiguous array; the caller disposes the handle, while
        /// the rgValue buffers are freed by FreeAttrMemory.
        /// </summary>
        private static SafeLocalAllocHandle AttributeListToPointer(List<CRYPT_ATTRIBUTE> attributeList)
        {
            var cryptAttrSize = Marshal.SizeOf<CRYPT_ATTRIBUTE>();
            var attrs = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(cryptAttrSize * attributeList.Count));
            for (var i = 0; i < attributeList.Count; i++)
            {
                Marshal.StructureToPtr(attributeList[i], new IntPtr(attrs.DangerousGetHandle().ToInt64() + i * cryptAttrSize), false);
            }
                
            return attrs;
        }

        /// <summary>
        /// Метод создает запрос на сертификат.
        /// </summary>
        internal static byte[] GenerateCsr(
            string subject, 
            string provider, 
            int keyUsage, 
            string extendedKeyUsage, 
            string policies,
            string subjectSignTool)
        {
            // Disposing hProv releases the context but not the container, which stays in the key
            // store with the new private key.
            using (var hProv = CryptAcquireContext(provider))
            {
                Log.Info("Создание ключевой пары");

                SafeCspKeyHandle hKey;
                if (!CryptGenKey(hProv, (int)KeySpec.AT_SIGNATURE, 0u, out hKey))
                {
                    throw new Exception("Ошибка при создании ключевой пары", new CryptographicException(Marshal.GetLastWin32Error()));
                }
                // Only the key handle is closed; the key stays in the container and is later used
                // by AT_SIGNATURE for signing.
                hKey.Dispose();

                using (var publicKeyInfoHandle = CryptExportPublicKeyInfo(hProv))
                {
                    
                    // Положим в структуру CERT_PUBLIC_KEY_INFO
                    var publicKeyInfo = Marshal.PtrToStructure<CERT_PUBLIC_KEY_INFO>(publicKeyInfoHandle.DangerousGetHandle());

                    byte[] csrExtensions;
                    var extList = new List<CERT_EXTENSION>();
                    // The extension values are copied into csrExtensions, so their unmanaged
                    // buffers can be freed as soon as encoding finishes, whether or not it
                    // succeeded.
                    try
                    {
                        // Key usage and the subject key identifier are always added; the other
                        // extensions only when their string is not blank.
                        extList.Add(CreateKeyUsage(keyUsage));
                        extList.Add(CreateSubjectKeyIdentifier(publicKeyInfo));
                        if (!string.IsNullOrWhiteSpace(extendedKeyUsage))
                            extList.Add(CreateExtendedKeyUsage(extendedKeyUsage));

                        if (!string.IsNullOrWhiteSpace(subjectSignTool))
                        {
                            extList.Add(CreateSubjectSignTools(subjectSignTool));
                        }

                        if (!string.IsNullOrWhiteSpace(policies))
                            extList.Add(CreatePolicies(policies));

                        csrExtensions = EncodeExtensions(extList);
                    }
                    finally
                    {
                        FreeExtensionMemory(extList);
                    }

                    // Starting with invalid handles lets the finally block dispose only what was
                    // actually allocated before a failure.
                    var subjectHandle = SafeLocalAllocHandle.InvalidHandle;
                    var attrsHandle = SafeLocalAllocHandle.InvalidHandle;
                    var requestHandle = SafeLocalAllocHandle.InvalidHandle;
                    var algorithmIdentifer = SafeLocalAllocHandle.InvalidHandle;
                    var attrList = new List<CRYPT_ATTRIBUTE>();
                    try
                    {
                        // Декодируем субъект
                        uint subjectNameLength;
                        EncodeSubject(subject, out subjectNameLength, out subjectHandle);

                        // Расширения положим, через атрибуты в запрос.
                        attrList.Add(CreateAttrStruct(WellKnownOids.Csr_Attr.szOID_RSA_certExtensions, csrExtensions));

                        // Создание умного указателя для атрибутов. 
                        attrsHandle = AttributeListToPointer(attrList);

                        // Заполняем структуру CERT_REQUEST_INFO
                        var info = new CERT_REQUEST_INFO
                        {
                            Subject = new CRYPTOAPI_BLOB
                            {
                                cbData = subjectNameLength,
                                pbData = subjectHandle.DangerousGetHandle(),
                            },
                            cAttribute = (uint)attrList.Count,
                            rgAttribute = attrsHandle.DangerousGetHandle(),
                            dwVersion = 0,
                            SubjectPublicKeyInfo = publicKeyInfo
                        };

                        // Структуру в указатель.
                        requestHandle = CAPI.LocalAlloc((uint)LocalMemoryFlags.LMEM_ZEROINIT, new IntPtr(Marshal.SizeOf(info)));
                        Marshal.StructureToPtr(info, requestHandle.DangerousGetHandle(), false);

                        // Идентификатор алгоритма
                        algorithmIdentifer = GetAlgorithmIdentifier(publicKeyInfo.Algorithm.pszObjId);

                        Log.Info("Формирование запроса на сертификат");
                        // Запрос на сертификат получится подписанным.
                        // Подписанный blob будет закодирован в формате DER.
                        
                        uint csrLength = 0;
                        // First pass with a null buffer only reports the size of the signed DER
                        // request.
                        if (!CryptSignAndEncodeCertificate(
                            hProv,
                            (int) KeySpec.AT_SIGNATURE,
                            (int) MsgEncodingType.X509_ASN_ENCODING,
                            new IntPtr(CRYPT_REQUEST_TO_BE_SIGNED),
                            requestHandle,
                            algorithmIdentifer,
                            IntPtr.Zero,
                            null,
                            ref csrLength))
                        {
                            Log.Info("Ошибка при получении требуемого объема памяти для запроса на сертификат");
                            throw new CryptographicException(Marshal.GetLastWin32Error());
                        }

                        var csr = new byte[csrLength];
                        
                        if (!CryptSignAndEncodeCertificate(
                            hProv,
                            (int) KeySpec.AT_SIGNATURE,
                            (int) MsgEncodingType.X509_ASN_ENCODING,
                            new IntPtr(CRYPT_REQUEST_TO_BE_SIGNED),
                            requestHandle,
                            algorithmIdentifer,
                            IntPtr.Zero,
                            csr,
                            ref csrLength))
                        {
                            Log.Info("Ошибка при формировании запроса на сертификат");
                            throw new CryptographicException(Marshal.GetLastWin32Error());
                        }

                        // The returned bytes are a DER-encoded, signed PKCS#10 request.
                        return csr;

                    }
                    finally
                    {
                        FreeAttrMemory(attrList);

                        if (!subjectHandle.IsClosed)
                            subjectHandle.Dispose();

                        if (!attrsHandle.IsClosed)
                            attrsHandle.Dispose();

                        if (!requestHandle.IsClosed)
                            requestHandle.Dispose();

                        if (!algorithmIdentifer.IsClosed)
                            algorithmIdentifer.Dispose();
                    }
                }
            }
        }

        #region Создание расширений

        /// <summary>
        /// Метод создает структуру CertExtension и возвращает ее. 
        /// </summary>
        /// <param name="keyUsage">Используемые флаги упорядочены в том же порядке, что определены в перечислении X509KeyUsageFlags.</param>
        internal static CERT_EXTENSION CreateKeyUsage(int keyUsage)
        {
            try
            {
                Log.Info("Выполняется обработка keyUsage");
                // Marked critical below, as key usage usually is.
                var keyUsageExtensionBytes = new KeyUsage(keyUsage).GetDerEncoded();

                return CreateExtensionStruct(WellKnownOids.Csr_Extensions.szOID_KEY_USAGE, true, keyUsageExtensionBytes);

            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке keyUsage", ex);
            }
        }
        
        /// <summary>
        /// Метод создает структуру CertExtension и возвращает ее. 
        /// </summary>
        internal static CERT_EXTENSION CreateExtendedKeyUsage(string extendedKeyUsageString)
        {
            try
            {
                Log.Info("Выполняется обработка EKU");

                // Entries are split on ';' with no trimming, so spaces around a separator give an
                // invalid OID and the method throws.
                var ekuCollection = extendedKeyUsageString.Trim().Split(';').Select(eku => new DerObjectIdentifier(eku));
                var extendedKeyUsageExtensionBytes = new ExtendedKeyUsage(ekuCollection).GetDerEncoded();

                return CreateExtensionStruct("2.5.29.37", false, extendedKeyUsageExtensionBytes);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке EKU", ex);
            }
        }

        /// <summary>
        /// Метод создает структуру CertExtension и возвращает ее. 
        /// </summary>
        internal static CERT_EXTENSION CreatePolicies(string policies)
        {
            try
            {
                Log.Info("Выполняется обработка политик");

                // Each OID becomes a PolicyInformation without qualifiers.
                var policysCollection = policies.Trim().Split(';').Select(eku => new DerObjectIdentifier(eku));

                var vector = new Asn1EncodableVector();

                foreach (var identifier in policysCollection)
                {
                    vector.Add(new PolicyInformation(identifier));
                }

                var policiesExtensionBytes = new DerSequence(vector).GetDerEncoded();

                return CreateExtensionStruct("2.5.29.32", false, policiesExtensionBytes);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке политик", ex);
            }
        }

        internal static CERT_EXTENSION CreateSubjectSignTools(string subjectSignTool)
        {
            try
            {
                Log.Info("Выполняется обработка средства электронной подписи владельца");
                // The value is the DER encoding of a UTF8String.
                var subjectSignToolExtByte = new DerUtf8String(subjectSignTool).GetDerEncoded();
                
                return CreateExtensionStruct(CryptoProOids.SubjectSignTool.ToString(), false, subjectSignToolExtByte);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке средства электронной подписи владельца", ex);
            }
        }

        /// <summary>
        /// Метод создает структуру CertExtension и возвращает ее. 
        /// </summary>
        private static CERT_EXTENSION CreateSubjectKeyIdentifier(CERT_PUBLIC_KEY_INFO publicKeyInfo)
        {
            try
            {
                Log.Info("Выполняется обработка идентификатора ключа субъекта");

                // Копируем данные открытого ключа в массив байтов.
                var pubKey = new byte[publicKeyInfo.PublicKey.cbData];

                // Only the raw key bits are taken; the algorithm parameters are left out of the
                // SubjectPublicKeyInfo built below.
                Marshal.Copy(publicKeyInfo.PublicKey.pbData, pubKey, 0, (int)publicKeyInfo.PublicKey.cbData);
                
                // Преобразуем полученный массив в ключ, соответсвующий Определенному номеру (2.5.29.14).
                var skiExtensionBytes = new SubjectKeyIdentifier(
                    new SubjectPublicKeyInfo(new AlgorithmIdentifier(new DerObjectIdentifier(publicKeyInfo.Algorithm.pszObjId)), pubKey))
                    .GetDerEncoded();

                return CreateExtensionStruct(WellKnownOids.Csr_Extensions.szOID_SUBJECT_KEY_IDENTIFIER, false, skiExtensionBytes);

            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке идентификатора ключа субъекта", ex);
            }
        }

        /// <summary>
        /// The value buffer comes from AllocHGlobal and must be freed with FreeExtensionMemory.
        /// </summary>
        private static CERT_EXTENSION CreateExtensionStruct(string oid, bool critical, byte[] extensionValue)
        {
            var ext = new CERT_EXTENSION
            {
                pszObjId = oid,
                fCritical = critical,
            };
            
            ext.Value.cbData = (uint)extensionValue.Length;
            ext.Value.pbData = Marshal.AllocHGlobal(extensionValue.Length);
            Marshal.Copy(extensionValue, 0, ext.Value.pbData, extensionValue.Length);

            return ext;

        }

        /// <summary>
        /// Every value gets its own AllocHGlobal buffer, as does the blob array; FreeAttrMemory
        /// frees both levels.
        /// </summary>
        private static CRYPT_ATTRIBUTE CreateAttrStruct(string oid, params byte[][] attrValues)
        {
            var blobSize = Marshal.SizeOf<CRYPTOAPI_BLOB>();

            var csrAttribute = new CRYPT_ATTRIBUTE
            {
                pszObjId = oid,
                cValue = (uint)attrValues.Length,
                rgValue = Marshal.AllocHGlobal(blobSize * attrValues.Length)
            };

            for (var i = 0; i < attrValues.Length; i++)
            {
                var attrBytes = attrValues[i];
                var blob = new CRYPTOAPI_BLOB
                {
                    cbData = (uint)attrBytes.Length,
                    pbData = Marshal.AllocHGlobal(attrBytes.Length)
                };
                Marshal.Copy(attrBytes, 0, blob.pbData, attrBytes.Length);
                
                Marshal.StructureToPtr(blob, new IntPtr(csrAttribute.rgValue.ToInt64() + i * blobSize), false);
            }

            return csrAttribute;
        }

        #endregion

        #region Освобождение памяти

        /// <summary>
        /// Метод освободит память для атрибутов.
        /// </summary>
        internal static void FreeAttrMemory(List<CRYPT_ATTRIBUTE> attributeList)
        {
            Log.Info("Производится освобождение памяти использованной для создания атрибутов");

            var blobSize = Marshal.SizeOf<CRYPTOAPI_BLOB>();

            foreach (var attr in attributeList)
            {
                // A zero rgValue means nothing was allocated for this attribute.
                if (attr.rgValue == IntPtr.Zero)
                    continue;

                Log.DebugFormat("Производится освобождение памяти для атрибута {0}", attr.pszObjId);

                // Освободим память указателей в блобах
                if (attr.rgValue != IntPtr.Zero)
                {
                    for (long i = 0; i < attr.cValue; i++)
                    {
                        try
                        {
                            var blob = Marshal.PtrToStructure<CRYPTOAPI_BLOB>(
                                new IntPtr(attr.rgValue.ToInt64() + i * blobSize));
                            if (blob.pbData != IntPtr.Zero)
                                Marshal.FreeHGlobal(blob.pbData);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Ошибка при получении структуры значения атрибута из указателя", ex);
                        }
                    }
                }
                // Освободим память значения атрибута
                Marshal.FreeHGlobal(attr.rgValue);
            }

            
        }

        /// <summary>
        /// Метод освободит память для расширений.
        /// </summary>
        internal static void FreeExtensionMemory(List<CERT_EXTENSION> extensionList)
        {
            Log.Info("Производится освобождение памяти использованной для создания расширений");
            
            foreach (var ext in extensionList)
            {
                // Extensions whose value buffer is zero are skipped, so the list can hold partly
                // built entries.
                if (ext.Value.pbData == IntPtr.Zero)
                    continue;

                Log.DebugFormat("Производится освобождение памяти для расширения {0}",ext.pszObjId);
                Marshal.FreeHGlobal(ext.Value.pbData);
            }
        }
        #endregion
    }
}
