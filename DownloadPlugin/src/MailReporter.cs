using System;
using System.Net.Mail;
using System.Text;
using DownloadPlugin.Abstract;
using DownloadPlugin.Entities;
using DownloadPlugin.Properties;
using log4net;

namespace DownloadPlugin.Implementation
{
    /// <summary>
    /// Отправляет отчёт о загрузке письмом через SMTP-сервер из настроек (mailServer, mailPort, mailFrom, mailTo)
    /// </summary>
    public class MailReporter : IMailReporter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadPlugin));

        public bool SendReport(MessageType messageType, Report report)
        {
            var body = new StringBuilder()
                .AppendLine($"Загружено сертификатов: {report.DownloadedCertificateCount} из {report.AllCertificatesCount}")
                .AppendLine($"Загружено CRL: {report.DownloadedCrlCount} из {report.AllCrlsCount}")
                .AppendLine($"Загружено дополнительных сертификатов: {report.DownloadedAdditionalCertificateCount} из {report.AllAdditionlaCertificates}")
                .AppendLine($"Загружено дополнительных CRL: {report.DownloadedAdditionalCrlCount} из {report.AllAdditionalCrls}")
                .AppendLine($"Пропущено УЦ: {report.IgneoredCaCount}");
            // Both sections are always written, even when empty, e.g. "Ошибки (0):" followed by
            // nothing.
            body.AppendLine().AppendLine($"Ошибки ({report.Errors.Count}):");
            report.Errors.ForEach(error => body.AppendLine(error));
            body.AppendLine().AppendLine($"Предупреждения ({report.Warnings.Count}):");
            report.Warnings.ForEach(warning => body.AppendLine(warning));

            // The subject depends only on messageType, not on whether Errors is empty.
            var subject = messageType == MessageType.Error
                ? "Загрузка реестра TSL, сертификатов, CRL: ошибки"
                : "Загрузка реестра TSL, сертификатов, CRL";
            try
            {
                // MailMessage accepts several recipients only as a comma-separated list, so a
                // mailTo written with ';' is converted first. An empty mailServer or a bad address
                // ends in the catch below.
                using (var client = new SmtpClient(Settings.Default.mailServer, Settings.Default.mailPort))
                using (var message = new MailMessage(Settings.Default.mailFrom, Settings.Default.mailTo.Replace(';', ','), subject, body.ToString()))
                {
                    // UTF-8 keeps the Cyrillic subject and body readable.
                    message.BodyEncoding = message.SubjectEncoding = Encoding.UTF8;
                    client.Send(message);
                }
                Log.InfoFormat("Отчёт о загрузке отправлен на адрес {0}", Settings.Default.mailTo);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as false, so the caller never sees an
                // exception.
                Log.Error("Ошибка при отправке отчёта о загрузке", ex);
                return false;
            }
        }
    }
}
