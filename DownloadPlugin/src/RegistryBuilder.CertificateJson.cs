using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using DownloadPlugin.Abstract;
using log4net;
using Newtonsoft.Json.Linq;
using static System.Convert;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Builds one registry entry. Text fields start as empty strings, so a record without
        /// "Данные" or with an empty payload still yields a complete entry with blank thumbprints
        /// and dates.
        /// </summary>
        private JObject ConvertCertToJson(XmlNode cert)
        {
            dynamic certificate = new JObject();
            var subject = cert.SelectSingleNode("КомуВыдан");
            certificate.Subject = subject != null ? subject.InnerText : string.Empty;
            var serialNumber = cert.SelectSingleNode("СерийныйНомер");
            certificate.SerialNumber = serialNumber != null ? serialNumber.InnerText : string.Empty;
            certificate.GostThumbprint = string.Empty;
            certificate.Thumbprint = string.Empty;
            certificate.NotBefore = string.Empty;
            certificate.NotAfter = string.Empty;
            var data = cert.SelectSingleNode("Данные");
            if (data == null)
                return certificate;
            // Malformed base64 throws FormatException here, and undecodable bytes throw in the
            // X509Certificate2 constructor. Neither is caught in this method.
            var certBuffer = FromBase64String(data.InnerText);
            if (certBuffer.Length == 0) 
                return certificate;
            var cryptoCert = new X509Certificate2(certBuffer);
            if (cryptoCert.Thumbprint != null)
                certificate.Thumbprint = cryptoCert.Thumbprint.Trim().ToUpper();
            // The hash is taken over the base64 text as stored, not over the decoded bytes.
            certificate.GostThumbprint = _registryManager.CalcHash(data.InnerText);
            // Dates are converted to UTC before formatting, so the output does not depend on the
            // machine's time zone.
            certificate.NotBefore = cryptoCert.NotBefore.ToUniversalTime().ToString(DateTimeFormat);
            certificate.NotAfter = cryptoCert.NotAfter.ToUniversalTime().ToString(DateTimeFormat);
            // A certificate counts as self-signed only when the subject and issuer names match
            // exactly and case-sensitively. Selfsigned is only set in that case and is absent
            // otherwise.
            if (string.CompareOrdinal(cryptoCert.SubjectName.Name, cryptoCert.IssuerName.Name) == 0)
            {
                certificate.Selfsigned = 1;
                Log.InfoFormat("Сертификат с серийным номером {0} определён как самоподписанный.", certificate.SerialNumber);
            }
            return certificate;
        }

        #region методы сохранения сертификата

/// <summary>
/// Returns the file name on success. Returns null when a node is missing, the path check fails or
/// writing throws.
/// </summary>
private static string SaveCertificate(XmlNode cert, string folder)
        {
            var subject = cert.SelectSingleNode("КомуВыдан");
            var serialNumber = cert.SelectSingleNode("СерийныйНомер");
            var data = cert.SelectSingleNode("Данные");
            if (subject == null || serialNumber == null || data == null)
                return null;
            var subjectName = serialNumber.InnerText;
            var certificate = data.InnerText;
            // The file is named after the serial number, so a record with the same serial
            // overwrites the earlier file.
            var certName = subjectName + ".cer";
            var rootPath = Path.Combine(Path.GetTempPath(),"tempCertificates", folder);
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            try
            {
                var path = Path.Combine(Path.GetTempPath(), "tempCertificates", folder, certName);
                if (string.IsNullOrWhiteSpace(rootPath))
                {
                    Log.Error("Некорректное имя папки");
                    return null;
                }
                // The trailing separator stops a sibling folder sharing the same prefix from
                // passing the StartsWith check.
                var fullRoot = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error("Некорректное имя файла сертификата");
                    return null;
                }
                path = fullPath;
                if (!Directory.Exists(rootPath))
                    Directory.CreateDirectory(rootPath);
                File.WriteAllBytes(path, FromBase64String(certificate));
                return certName;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при сохранении сертификата", ex);

            }
            return null;
        }

        #endregion
    }
}
