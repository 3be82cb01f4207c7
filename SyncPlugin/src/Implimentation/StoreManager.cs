using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using CrPluginAPI;
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Encoders;
using SyncPlugin.Abstract;
using SyncPlugin.Enums;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace SyncPlugin.Implimentation
{
    /// <summary>
    /// Реализует методы работы с хранилищем сертификатов
    /// </summary>
    public class StoreManager : IStoreManager
    {

        #region fields

        /// <summary>
        /// Logs under the SyncPlugin type so messages share the plugin's logger.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof(SyncPlugin));

        /// <summary>
        /// A certificate whose chain was checked less than this many minutes ago is skipped.
        /// </summary>
        private const int CacheTimeout = 15; //minutes

        private readonly ILdapInteraction _ldapInteraction;

        private readonly ActionDelegate _actionDelegate;

        private readonly SyncPlugin _syncPlugin;        

        private Dictionary<string, DateTime> _updatedCert;

        private Dictionary<string, DateTime> _updatedOrg;

        #endregion

        public StoreManager(ILdapInteraction ldapInteraction, ActionDelegate actionDelegate, SyncPlugin syncPlugin)
        {
            _ldapInteraction = ldapInteraction;
            _actionDelegate = actionDelegate;
            _syncPlugin = syncPlugin;
            // Creates the cache dictionaries; without this the first lookup would hit null fields.
            ResetCache();
        }

        //разбор входной строки
        private static string ConvertStringByLdap(string str)
        {
            // Null and empty both yield an empty string, which GeneratePath treats as "no value".
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // Drops CR, strips everything except Latin and Cyrillic letters, digits, underscore,
            // dot and spaces, then folds runs of whitespace and non-breaking spaces into one
            // underscore. Example: "Saint  Petersburg!" becomes "Saint_Petersburg".
            return Regex.Replace(Regex.Replace(str.Replace("\r", ""),
                @"[^a-zA-Zа-яА-Я0-9_.\sё\u00A0]+",
                string.Empty),
                    @"[\u00A0\s]+",
                    "_");
        }

        /// <summary>
        /// Looks up issuer material for a certificate in the directory and installs it; returns
        /// true if any found certificate was installed or already present.
        /// </summary>
        public bool FindAndInstallCertificate(X509Certificate2 x509Certificate2, RegistryType regstryType,
            X509Store caStore, X509Store rootStore, bool updateBySubject,
            bool forceUpdateChain = false)
        {
            Log.Info("Вызыван метод установки сертификатов для построения цепочки.");
            Log.DebugFormat("Была предпринята попытка построить цепочку по следущему сертфиикату : {0}", x509Certificate2);
            // Certificates without a serial number bypass the cache and are looked up every time.
            if (x509Certificate2.SerialNumber != null)
            {
                if (_updatedCert.ContainsKey(x509Certificate2.SerialNumber))
                {
                    if (DateTime.Now.Subtract(_updatedCert[x509Certificate2.SerialNumber]).TotalMinutes < CacheTimeout)
                    {
                        Log.Info("Обновление не требуется.");
                        Log.DebugFormat("Проверка обновлений сертификата {0} производилась менее {1} минут назад.", x509Certificate2.SerialNumber, CacheTimeout);
                        return false;
                    }
                }
                // The time is recorded before the lookup, so a failed lookup still suppresses
                // retries for CacheTimeout minutes.
                _updatedCert[x509Certificate2.SerialNumber] = DateTime.Now;
            }

            try
            {               
                if (updateBySubject)
                {
                    // The subject lookup by SKI finds the certificate itself or its CRLs; its
                    // result is ignored, only the AKI lookup decides the return value.
                    var ski = GetSki(x509Certificate2);
                    if (!string.IsNullOrEmpty(ski))
                    {
                        Log.Info("Выполняется обновление по полю владелец сертификата. Ski: " + ski);
                        FindAndInstallCertificate(x509Certificate2.SubjectName, ski, regstryType, caStore, rootStore, forceUpdateChain);
                    }
                }

                //всегда выполняем обновление по AKI
                var aki = GetAki(x509Certificate2);

                if (string.IsNullOrEmpty(aki))
                {
                    Log.Warn("Не удалось определить значение параметра aki для сертификта, поиск в централизованном хранилище невозможен.");
                    return false;
                }

                // Searches under the issuer's name path because AKI identifies the issuer's key.
                return FindAndInstallCertificate(x509Certificate2.IssuerName, aki, regstryType, caStore, rootStore, forceUpdateChain);
            }
            finally
            {
                // The directory session is ended even on exceptions or early returns.
                _syncPlugin.KillSession();
            }
        }

        private bool FindAndInstallCertificate(X500DistinguishedName name, string ki,
            RegistryType regstryType, X509Store caStore, X509Store rootStore, bool forceUpdateChain)
        {
            var crls = new List<byte[]>();
            var certs = new List<Dictionary<string, string>>();

            // Each flag set in regstryType adds one directory path to search, so a combined value
            // searches both registries.
            foreach (RegistryType type in Enum.GetValues(typeof(RegistryType)))
            {
                if (regstryType.HasFlag(type))
                {
                    string strCrlCenterPath = GeneratePath(name, type);
                    Log.InfoFormat("Будет произведен поиск объектов в каталоге: {0}", strCrlCenterPath);
                    crls.AddRange(_ldapInteraction.FindCrl(strCrlCenterPath, ki));

                    certs.AddRange(_ldapInteraction.FindCert(strCrlCenterPath, ki));
                }
            }

            // CRLs are installed before certificates, and all of them regardless of certificate
            // results.
            foreach (byte[] crl in crls)
            {
                InstallCrl(crl, caStore);
            }

            var result = false;

            foreach (var cert in certs)
            {
                // |= keeps true once any certificate succeeds; every certificate is still
                // attempted.
                result |= InstallCertificate(cert["certBody"], cert["signature"], 
                    caStore, rootStore, forceUpdateChain);
            }

            return result;
        }

        public void ResetCache()
        {
            _updatedCert = new Dictionary<string, DateTime>();
            _updatedOrg = new Dictionary<string, DateTime>();
            Log.Debug("Кэш обновленных сертификатов сброшен");
        }

        #region Private Member

        private string GetAki(X509Certificate2 certificate)
        {
            Log.Debug("Получение значения для поиска по полю aki");

            foreach (X509Extension extension in certificate.Extensions)
            {
                // Reads only the keyIdentifier part of the AKI; an AKI with just issuer and serial
                // gives null.
                if (X509Extensions.AuthorityKeyIdentifier.Id.Equals(extension.Oid.Value))
                {
                    string keyID = ByteArrayToString(
                        AuthorityKeyIdentifier.GetInstance(
                            Asn1Sequence.GetInstance(
                                Asn1Object.FromByteArray(extension.RawData))).GetKeyIdentifier());
                    Log.DebugFormat("Значение aki : {0} ",
                        keyID);
                    return keyID;
                }
            }

            return null;
        }

        private string GetSki(X509Certificate2 certificate)
        {
            Log.Debug("Получение значения для поиска по полю ski");

            foreach (X509Extension extension in certificate.Extensions)
            {
                if (X509Extensions.SubjectKeyIdentifier.Id.Equals(extension.Oid.Value))
                {
                    // The SKI extension value is a bare OCTET STRING, so it is decoded directly
                    // rather than as a sequence.
                    Asn1OctetString octs = (Asn1OctetString) Asn1OctetString.FromByteArray(extension.RawData);
                    string keyID = ByteArrayToString(octs.GetOctets());
                    Log.DebugFormat("Значение ski : {0} ",
                        keyID);
                    return keyID;
                }
            }

            return null;
        }

         
        /// <summary>
        /// Builds a directory DN
        /// "l=..,st=..,c=..,dc=&lt;registry&gt;,dc=certificates,dc=cryptoplusstore" from the name.
        /// Example: L=Moscow, C=RU, Tsl gives
        /// "l=Moscow,,c=RU,dc=TSL,dc=certificates,dc=cryptoplusstore". Missing city or state leave
        /// an empty slot between commas.
        /// </summary>
        private static string GeneratePath(X500DistinguishedName name, RegistryType registryType)
        {
            // Format(true) puts one RDN per line, which is what the split relies on.
            string[] str = name.Format(true).Split('\n');
            string countryCode = string.Empty;
            string city = string.Empty;
            string state = string.Empty;
            try
            {
                foreach (string s in str)
                {
                    // Contains, not StartsWith, is used, and C= is checked first, so any line
                    // containing "C=" is treated as country.
                    if (s.Contains("C="))
                    {
                        string str1 = ConvertStringByLdap(s.Split(new[] { '=' }, 2)[1]);
                        // When an attribute repeats, the ordinally smallest value wins, making the
                        // path independent of RDN order.
                        if ((countryCode == string.Empty || string.Compare(countryCode, str1, StringComparison.Ordinal) > 0))
                            countryCode = str1;
                    }
                    else if (s.Contains("S="))
                    {
                        string str1 = ConvertStringByLdap(s.Split(new[] { '=' }, 2)[1]);
                        if ((state == string.Empty || string.Compare(state, str1, StringComparison.Ordinal) > 0))
                            state = str1;
                    }
                    else if (s.Contains("L="))
                    {
                        string str1 = ConvertStringByLdap(s.Split(new[] { '=' }, 2)[1]);
                        if ((city == string.Empty || string.Compare(city, str1, StringComparison.Ordinal) > 0))
                            city = str1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Without a country the path defaults to c=RU.
            countryCode = countryCode != string.Empty ? "c=" + countryCode : "c=RU";
            if (city != string.Empty)
                city = "l=" + city;
            if (state != string.Empty)
                state = "st=" + state;

            var sb = new StringBuilder();
            sb.Append(city.Replace("\r", string.Empty));
            sb.Append(',');
            sb.Append(state.Replace("\r", string.Empty));
            sb.Append(',');
            sb.Append(countryCode.Replace("\r", string.Empty));//сделано для того, чтобы удалить символ "\r"
            sb.Append(',');

            switch (registryType)
            {
                case RegistryType.Tsl:
                    sb.Append("dc=TSL");
                    break;
                case RegistryType.Custom:
                    sb.Append("dc=Custom Registry");
                    break;
                default:
                    // Only single flags are valid here; callers pass one enum value at a time.
                    throw new ArgumentOutOfRangeException("registryType", registryType, null);
            }
            sb.Append(',');
            sb.Append("dc=certificates");
            sb.Append(',');
            sb.Append("dc=cryptoplusstore");

            return sb.ToString();
        }

        private static void InstallCrl(byte[] crl, X509Store caStore)
        {
            // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING.
            const uint dwCertEncodingType = 0x00010001;
            // Adds the CRL only if it is newer than an existing one from the same issuer.
            const uint dwAddDisposition = 6; //CERT_STORE_ADD_NEWER
            var anonymousStore = false;

            try
            {
                // Without a supplied store the current user's intermediate CA store is opened and
                // closed here.
                if (caStore == null)
                { //если не был задан уже открытый caStore
                    caStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                    caStore.Open(OpenFlags.ReadWrite);
                    anonymousStore = true;
                }
                // Mono's stores are files (no crypt32 handle): the CRL goes to the same store's CRL folder.
                if (caStore.StoreHandle == IntPtr.Zero)
                {
                    Mono.Security.X509.X509StoreManager.CurrentUser.IntermediateCA.Import(new Mono.Security.X509.X509Crl(crl));
                }
                var crlContext = caStore.StoreHandle == IntPtr.Zero ? IntPtr.Zero : Win32.CertCreateCRLContext(dwCertEncodingType, crl, (uint)crl.Length);
                // A zero context means the bytes did not parse as a CRL; such data is skipped
                // silently.
                if (crlContext != IntPtr.Zero)
                {
                    Win32.CertAddCRLContextToStore(caStore.StoreHandle, crlContext,
                        dwAddDisposition,
                        IntPtr.Zero);
                    Win32.CertFreeCRLContext(crlContext);
                }
                if (anonymousStore)
                {
                    caStore.Close();
                }
            }
            catch (Exception ex)
            {
                // CRL failures are logged and swallowed so one bad CRL does not stop certificate
                // installation.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Installs one certificate from base64; self-signed ones go to Root and only after
        /// signature verification, others go to the CA store. Returns false on any failure.
        /// </summary>
        private bool InstallCertificate(string certBody, string signature, X509Store caStore, X509Store rootStore,
            bool forceUpdateChain = false)
        {
            X509Certificate2 x509Certificate2;
            try
            {
                byte[] rawCertificate = Convert.FromBase64String(certBody);
                if (rawCertificate.Length == 0)
                {
                    throw new Exception("Сертификат не был найден в централизованном хранилище");
                }
                x509Certificate2 = new X509Certificate2(rawCertificate);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при построении сертификата из base64, полученного из централизованного хранилища!", ex);
                return false;
            }
            Log.InfoFormat(
                "В централизованном храниище был найден сертификат {0}",
                x509Certificate2);
            Log.Info("Производится установка сертификата в хранилище...");

            try
            {
                var anonymousStore = false;
                X509Store store;
                //если сертификат является самоподписанным
                var isSelfSigned = string.CompareOrdinal(x509Certificate2.SubjectName.Name,
                    x509Certificate2.IssuerName.Name) == 0;
                if (isSelfSigned)
                {
                    if (rootStore == null)
                    { //если не был задан уже открытый rootStore
                        rootStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                        rootStore.Open(OpenFlags.ReadWrite);
                        anonymousStore = true;
                    }
                    store = rootStore;
                }
                else
                {
                    if (caStore == null)
                    { //если не был задан уже открытый caStore
                        caStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                        caStore.Open(OpenFlags.ReadWrite);
                        anonymousStore = true;
                    }                    
                    store = caStore;
                }
                try
                {
                    var chainChanged = false;
                    // Presence is checked by SHA-1 thumbprint directly in the store, so an already
                    // installed certificate is neither re-verified nor re-added.
                    if (!CertExistInStore(store, x509Certificate2.Thumbprint))
                    {
                        // A missing plugin counts as failed verification, so no root is added
                        // without it.
                        if (isSelfSigned && (_syncPlugin == null ||
                            !_syncPlugin.VerifySign(0, certBody, 0, signature,
                            "Crypto+ Download Service")))
                        {
                            Log.ErrorFormat("Сертификат {0} не является доверенным и не будет установлен.", x509Certificate2.SerialNumber);
                            return false;
                        }
                        store.Add(x509Certificate2);

                        chainChanged = true;

                        Log.Info("Установка успешно завершена.");
                    }
                    else
                    {
                        Log.Info("Сертификат найден в хранилище, повторная установка не требуется.");
                    }
                    
                    // Other plugins are notified when the store changed or when the caller forces
                    // it, even if nothing new was installed.
                    if (chainChanged || forceUpdateChain)
                    {
                        if (_actionDelegate != null)
                        {
                            //Передача информации в актуальный плагин
                            var data = new Dictionary<string, object>
                            {
                                {"cert", x509Certificate2},
                                {"caStore", caStore},
                                {"rootStore", rootStore}                                
                            };
                            _actionDelegate.OnCallPluginMethod("syncplugin", CrPlugin.OpenMethod.SignCheck, data);
                        }
                    }
                }
                finally
                {
                    // Only stores opened in this method are closed; caller-supplied stores stay
                    // open.
                    if (anonymousStore)
                    {
                        store.Close();
                    }
                }                
            }
            catch (Exception ex)
            {
                Log.Error(
                    "Во время установки сертификата произошла ошибка.",
                    ex);
                return false;
            }
            return true;
        }

        private bool CertExistInStore(X509Store x509Store, string thumbprint)
        {
            // Mono's stores have no crypt32 handle: they are searched by thumbprint directly.
            if (x509Store.StoreHandle == IntPtr.Zero)
            {
                return x509Store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0;
            }

            // The thumbprint hex string becomes the raw 20-byte hash that CERT_FIND_SHA1_HASH
            // expects.
            var hexStr = Hex.Decode(thumbprint);
            var data = Marshal.AllocHGlobal(hexStr.Length);
            try
            {
                Marshal.Copy(hexStr, 0, data, hexStr.Length);
                var blob =
                    new NativeMethods.CRYPTOAPI_BLOB {cbData = (uint) hexStr.Length, pbData = data};
                // The native call receives a pointer to the blob, which itself points at the hash
                // bytes; both buffers must live until the call returns.
                var pvPara = Marshal.AllocHGlobal(Marshal.SizeOf(blob));
                try
                {
                    Marshal.StructureToPtr(blob, pvPara, false);
                    var handle = NativeMethods.CertFindCertificateInStore(x509Store.StoreHandle,
                        NativeMethods.X509_ASN_ENCODING | NativeMethods.PKCS_7_ASN_ENCODING,
                        0, //dwFlags - не используется, должно быть 0
                        NativeMethods.CERT_FIND_SHA1_HASH,
                        pvPara,
                        IntPtr.Zero); //pPrevCertContext - должно быть null при первом вызове
                    if (handle == IntPtr.Zero)
                    {
                        return false;
                    }
                    // A found context must be released or it leaks a reference.
                    NativeMethods.CertFreeCertificateContext(handle);
                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(pvPara);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
        /// <summary>
        /// Конвертирует массив байт в строку
        /// </summary>
        /// <param name="arr">Входной массив</param>
        /// <returns>Строка</returns>
        public static string ByteArrayToString(byte[] arr)
        {
            // Null stays null and an empty array gives an empty string; otherwise uppercase hex
            // with no separators, e.g. {0x0A,0xFF} becomes "0AFF".
            return arr == null ? null : (arr.Length == 0 ? string.Empty : BitConverter.ToString(arr).Replace("-", string.Empty));
        }

        internal static class NativeMethods
        {
            internal const uint CERT_FIND_SHA1_HASH = 65536;
            internal const uint X509_ASN_ENCODING = 0x00000001;
            internal const uint PKCS_7_ASN_ENCODING = 0x00010000;
            internal const uint PKCS_7_OR_X509_ASN_ENCODING = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING;

            [DllImport("Crypt32.dll", SetLastError = true)]
            internal static extern IntPtr CertFindCertificateInStore(
                IntPtr hCertStore,
                uint dwCertEncodingType,
                uint dwFindFlags,
                uint dwFindType,
                IntPtr pszFindPara,
                IntPtr pPrevCertCntxt);

            [SuppressUnmanagedCodeSecurity]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [DllImport("Crypt32.dll", SetLastError = true)]
            internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct CRYPTOAPI_BLOB
            {
                internal uint cbData;
                internal IntPtr pbData;
            }
        }
        #endregion
    }
}
