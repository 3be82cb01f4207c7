using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.Wizards
{
    /// <summary>
    /// Общие проверки и вычисления страниц мастера
    /// </summary>
    public static class SignUtils
    {
        /// <summary>
        /// Проверяет, что указанные (непустые) файлы существуют; сообщения добавляются в msg
        /// </summary>
        public static void CheckValidFilesNames(string dataFile, string dataKind, string signFile,
            Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, StringBuilder msg)
        {
            // Blank names are not checked, so callers must reject required empty fields
            // themselves.
            if (!string.IsNullOrWhiteSpace(dataFile) && !File.Exists(dataFile))
                msg.AppendLine($"Указанный {dataKind} файл не существует: {dataFile}");
            if (!string.IsNullOrWhiteSpace(signFile) && !File.Exists(signFile))
                msg.AppendLine($"Указанный файл ЭП не существует: {signFile}");
        }

        public static bool GetBit(int value, int bit)
        {
            // Bits are 0-based, so GetBit(5, 2) is true because 5 is 101 in binary. C# masks the
            // shift count to 5 bits, so bit 32 acts as bit 0.
            return (value & (1 << bit)) != 0;
        }

        public static int SetBit(int value, int bit, bool on)
        {
            // SetBit(5, 0, false) gives 4, and SetBit(4, 1, true) gives 6.
            return on ? value | (1 << bit) : value & ~(1 << bit);
        }

        /// <summary>
        /// Сертификат из хранилища "Личные" текущего пользователя по серийному номеру, null - если не найден
        /// </summary>
        public static X509Certificate2 GetMyCertificateFromSerNum(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial))
                return null;
            // The store is opened read-only and closed in finally on every path.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // validOnly is false, so expired or untrusted certificates are found too. The
                // first match is returned.
                var found = store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false);
                return found.Count > 0 ? found[0] : null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
