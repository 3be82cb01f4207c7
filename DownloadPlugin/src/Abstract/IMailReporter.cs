using DownloadPlugin.Entities;

namespace DownloadPlugin.Abstract
{
    /// <summary>
    /// Отправка отчёта о загрузке по почте
    /// </summary>
    public interface IMailReporter
    {
        bool SendReport(MessageType messageType, Report report);
    }
}
