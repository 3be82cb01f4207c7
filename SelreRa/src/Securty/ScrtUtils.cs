using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using static SelreRa.Securty.CAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using log4net;

namespace SelreRa.Securty
{
    /// <summary>
    /// Static helpers over the Windows CryptoAPI: exporting CRLs from a store, enumerating
    /// providers and their algorithms, and hashing with a provider chosen by algorithm OID.
    /// </summary>
    public static class ScrtUtils
    {
        private const uint CspKeyType = 0; //Тип ключа для открытия контекста криптопровайдера

        private static readonly ILog Log = LogManager.GetLogger(typeof(ScrtUtils));

        /// <summary>
        /// Преобразование FILETIME в DateTime
        /// </summary>
        public static DateTime GetDateTimeFromCrl(int dwHighDateTime, int dwLowDateTime)
        {
            // The low half is cast to uint first so its sign bit is not extended over the high
            // half; high 1 and low -1 give 0x1_FFFFFFFF.
            var bits = ((long) dwHighDateTime << 32) | (uint) dwLowDateTime;
            return DateTime.FromFileTime(bits);
        }

        /// <summary>
        /// Экспорт всех CRL из хранилища сертификатов в каталог
        /// </summary>
        public static void ExportCrlFromStore(X509Store store, string outputFolder)
        {
            Log.InfoFormat("Выполняется экспорт crl в каталог: {0}", outputFolder);
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            IntPtr pPrevCrlContext = IntPtr.Zero;
            // The first call is given a zero previous context and starts the enumeration; each
            // later call takes the context returned before it.
            pPrevCrlContext = CAPIUnsafe.CertEnumCRLsInStore(store.StoreHandle, pPrevCrlContext);
            // A zero pointer ends the enumeration, so an empty store writes nothing but the output
            // folder.
            while (pPrevCrlContext != IntPtr.Zero)
            {
                string strCrlCn = null;
                // A failure on one CRL is logged and the loop moves on to the next, so one bad
                // entry does not stop the export.
                try
                {
                    var tempStr = Marshal.PtrToStructure<CRL_CONTEXT>(pPrevCrlContext);
                    var crlInfo = Marshal.PtrToStructure<CRL_INFO>(tempStr.pCrlInfo);
                    // Read the CN before anything else that can throw, so the error message below
                    // can name the issuer.
                    strCrlCn = GetCrlIssuerCn(crlInfo);
                    DateTime crlIssueDate = GetDateTimeFromCrl(crlInfo.ThisUpdate.dwHighDateTime, crlInfo.ThisUpdate.dwLowDateTime);
                    byte[] crlContent = new byte[tempStr.cbCrlEncoded];
                    Marshal.Copy(tempStr.pbCrlEncoded, crlContent, 0, tempStr.cbCrlEncoded);
                    SaveCrlToFolder(outputFolder, strCrlCn, crlIssueDate, crlContent);
                }
                catch (Exception e)
                {
                    string err = "Ошибка при экспорте crl";
                    if (strCrlCn != null)
                    {
                        err += " с CN издателя: " + strCrlCn;
                    }
                    Log.Error(err, e);
                }

                // The current context is passed back in to get the next one and is never kept
                // after this call.
                pPrevCrlContext = CAPIUnsafe.CertEnumCRLsInStore(store.StoreHandle, pPrevCrlContext);
            }
        }
        /// <summary>
        /// Метод сохранения CRL в файл
        /// </summary>
        /// <param name="outputFolder">Директория для сохранения</param>
        /// <param name="crlIssuerCn">CN издателя CRL</param>
        /// <param name="crlThisUpdate">Дата выпуска CRL</param>
        /// <param name="crlData">Содержимое CRL</param>
        private static void SaveCrlToFolder(string outputFolder, string crlIssuerCn, DateTime crlThisUpdate, byte[] crlData)
        {
            // Each CRL goes into a subfolder named after its issuer CN, reduced to characters that
            // are legal in a path.
            Log.InfoFormat("Сохранение crl с CN издателя: {0}. Действителен с {1}", crlIssuerCn, crlThisUpdate.ToString());
            outputFolder = Path.Combine(outputFolder, ConvertSaveFolder(crlIssuerCn));
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            // The "hh" format is a 12-hour clock, so morning and evening issues share a prefix;
            // the 23-character GUID prefix keeps the names distinct.
            string filename = crlThisUpdate.ToString("yyyy-MM-dd_hh-mm") + "_" + Guid.NewGuid().ToString().Substring(0, 23);
            File.WriteAllBytes(Path.Combine(outputFolder, filename + ".crl"), crlData);
        }
        /// <summary>
        /// Преобразование пути к сохраняемой директории
        /// </summary>
        /// <param name="saveFolder">Директория для сохранения</param>
        private static string ConvertSaveFolder(string saveFolder)
        {
            // An empty or blank CN is returned unchanged, and Path.Combine then writes straight
            // into the base folder.
            if (string.IsNullOrWhiteSpace(saveFolder))
            {
                Log.Error("Строка со значением пути пустая!");
                return saveFolder;
            }
            // Keep only Latin and Cyrillic letters, digits, underscore, dot and whitespace; runs
            // of whitespace then become one underscore.
            var inputStr = Regex.Replace(saveFolder, @"[^a-zA-Zа-яА-Я0-9_.\sё]+", string.Empty,
                RegexOptions.Compiled);
            inputStr = Regex.Replace(inputStr, @"[\s]+", "_");
            // Cut the name to at most 60 characters.
            return inputStr.Substring(0, Math.Min(inputStr.Length, 60));
        }
        /// <summary>
        /// Получение CN издателя CRL
        /// </summary>
        private static string GetCrlIssuerCn(CRL_INFO crlInfo)
        {
            try
            {
                var bufIssuer = new byte[crlInfo.Issuer.cbData];
                Marshal.Copy(crlInfo.Issuer.pbData, bufIssuer, 0, bufIssuer.Length);
                var issuerName = X509Name.GetInstance(Asn1Object.FromByteArray(bufIssuer));
                // Only the first CN value is used; a name with no CN throws here and falls through
                // to "other".
                return issuerName.GetValueList(X509Name.CN)[0].ToString();
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получени CN издателя crl", e);
            }
            // Any CRL whose issuer cannot be parsed is saved under the shared "other" folder.
            return "other";
        }

        /// <summary>
        /// Enumerates every installed provider and loads its algorithm list.
        /// </summary>
        public static List<CryptoServiceProvider> ReadAllProviders()
        {
            uint provType;
            uint dwIndex = 0;
            uint pcbName = 0;
            var listProviders = new List<CryptoServiceProvider>();
            // The first call at each index passes no buffer and only reads the name length into
            // pcbName; false ends the loop.
            while (CAPIUnsafe.CryptEnumProviders(dwIndex, IntPtr.Zero, 0, out provType, null, ref pcbName))
            {
                var tempName = new StringBuilder((int)pcbName);
                // The index moves on only here, so if this second call fails the same index is
                // asked again and the loop does not advance.
                if (CAPIUnsafe.CryptEnumProviders(dwIndex++, IntPtr.Zero, 0, out provType, tempName, ref pcbName))
                {
                    var csp = new CryptoServiceProvider(provType, tempName.ToString());
                    LoadAlgorithms(csp);
                    listProviders.Add(csp);
                    Log.Debug("Получена информация по криптопровайдеру " + csp.Name);
                }
            }
            return listProviders;
        }

        internal static void LoadAlgorithms([In, Out] CryptoServiceProvider csp)
        {
            Log.Debug(csp.Name);
            var hCryptProv = SafeCryptProvHandle.InvalidHandle;
            // These flags are passed unchanged to CryptAcquireContext when opening the provider.
            const uint dwFlags = 0xF0000000;
            if (!CAPIUnsafe.CryptAcquireContext(ref hCryptProv, null, csp.Name, csp.Type, dwFlags))
            {
                var exception = new Win32Exception(Marshal.GetLastWin32Error());
                Log.Error("Ошибка при получении списка алгоритмов провайдера", exception);
                return;
            }
            uint pdwDataLen = 0;
            const uint paramType = (uint)ProviderParameters.PP_ENUMALGS_EX;

            // A first call with no buffer gets the data size for PP_ENUMALGS_EX; its result is not
            // checked.
            CAPIUnsafe.CryptGetProvParam(hCryptProv, paramType, null, ref pdwDataLen, 1);
            var enumAlgs = new PROV_ENUMALGS_EX();
            // Flag 1 starts the enumeration from the first algorithm; after that flag 0 returns
            // the next one until the call fails.
            uint flags = 1;
            while (CAPIUnsafe.CryptGetProvParam(hCryptProv, paramType, ref enumAlgs, ref pdwDataLen, flags))
            {
                flags = 0;
                // The long name is a fixed buffer padded with zeros, so trailing NULs are trimmed.
                var algDescription = Encoding.UTF8.GetString(enumAlgs.szLongName).TrimEnd('\0');
                csp.Algorithms.Add(new CryptoAlgorithm(enumAlgs.aiAlgid, algDescription));
            }
            var lastWin32Error = Marshal.GetLastWin32Error();
            hCryptProv.Close();
        }

        /// <summary>
        /// Returns the hash as upper-case hex text, encoded as UTF-8 and then Base64; null on
        /// failure, with errMsg set where a reason is known.
        /// </summary>
        public static string CalcHash(byte[] rawContent, string hashAlgOid, out string errMsg)
        {
            byte[] hashVal = CalcHashRaw(rawContent, hashAlgOid, out errMsg);
            if (hashVal == null)
            {
                return null;
            }

            try
            {
                string hex = BitConverter.ToString(hashVal).Replace("-", String.Empty);
                Log.Debug(hex);
                var ch = hex.ToCharArray();
                // For this OID only, the hex characters are swapped in pairs before encoding, as
                // Swap below does.
                if (hashAlgOid.Equals("1.2.643.2.2.9"))
                {
                    Log.Debug("Необходимо произвести преобразование массива символов.");
                    Swap(ref ch);
                }
                else return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));

                var strHex = new string(ch);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(strHex));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errMsg = ex.Message;
            }

            return null;
        }
        /// <summary>
        /// Picks the first provider that has an algorithm with the given OID and hashes the data
        /// with it; returns null on failure.
        /// </summary>
        public static byte[] CalcHashRaw(byte[] rawContent, string hashAlgOid, out string errMsg)
        {
            errMsg = null;
            var hCryptProv = SafeCryptProvHandle.InvalidHandle;
            const uint dwFlags = 0xF0000000;
            uint algId = 0;

            CryptoServiceProvider csp = null;
            try
            {
                // Every provider and its algorithms are enumerated again on each call.
                var providers = ReadAllProviders();
                foreach (var p in providers)
                {
                    foreach (var alg in p.Algorithms)
                    {
                        // Algorithms with no OID mapping are skipped.
                        if (alg?.Oid == null) continue;
                        if (!alg.Oid.Equals(hashAlgOid)) continue;
                        csp = p;
                        algId = alg.AlgId;
                        Log.InfoFormat("Для хэширования выбран криптопровайден {0}", csp.Name);
                        Log.InfoFormat("Идентификатор алгоритма {0}", algId);
                        break;
                    }
                    if (csp != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }

            if (csp == null)
            {
                errMsg = $"Криптопровайдер с алгоритмом хэширования {hashAlgOid} не найден.";
                Log.Error(errMsg);
                return null;
            }

            if (!CAPIUnsafe.CryptAcquireContext(ref hCryptProv, null, csp.Name, csp.Type, dwFlags))
            {
                var exception = new Win32Exception(Marshal.GetLastWin32Error());
                errMsg = $"Ошибка при получении списка алгоритмов провайдера: {exception}";
                Log.Error(errMsg);
                return null;
            }

            IntPtr hHash = IntPtr.Zero;
            try
            {
                if (!CAPIUnsafe.CryptCreateHash(hCryptProv, algId, IntPtr.Zero, 0, out hHash))
                {
                    return null;
                }
                if (!CAPIUnsafe.CryptHashData(hHash, rawContent, (uint)rawContent.Length, 0))
                {
                    return null;
                }
                int len = 0;

                if (!CAPIUnsafe.CryptGetHashParam(hHash, HashParameters.HP_HASHVAL, null, ref len, 0))
                {
                    var exception = new Win32Exception(Marshal.GetLastWin32Error());
                    errMsg = $"Ошибка при хешировании. {exception}";
                    Log.Error(errMsg);
                    return null;
                }

                // The first call set len to the hash size; this buffer gets the value itself.
                var cipherData = new byte[len];
                if (!CAPIUnsafe.CryptGetHashParam(hHash, HashParameters.HP_HASHVAL, cipherData, ref len, 0))
                {
                    return null;
                }

                return cipherData;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errMsg = ex.Message;
            }
            finally
            {
                if (hHash != IntPtr.Zero)
                {
                    CAPIUnsafe.CryptDestroyHash(hHash);
                }
            }
            return null;
        }

        /// <summary>
        /// Swaps each pair of adjacent characters: "A1B2" becomes "1A2B". With odd length the last
        /// character stays in place.
        /// </summary>
        private static void Swap(ref char[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 1)
            {
                if ((i % 2) != 0)
                {
                    char tmp = bytes[i - 1];
                    bytes[i - 1] = bytes[i];
                    bytes[i] = tmp;
                }
            }
        }
    }
}
