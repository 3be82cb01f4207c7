using System.Collections.Generic;

namespace DownloadPlugin.Entities
{
    /// <summary>
    /// Тип отчёта о загрузке
    /// </summary>
    public enum MessageType
    {
        Info,
        Error
    }

    /// <summary>
    /// Отчёт о загрузке реестра: ошибки, предупреждения и счётчики
    /// </summary>
    public class Report
    {
        /// <summary>
        /// The lists are created once and cannot be replaced, only added to.
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        public List<string> Warnings { get; } = new List<string>();

        public int AllAdditionalCrls { get; set; }

        public int AllAdditionlaCertificates { get; set; }

        public int AllCertificatesCount { get; set; }

        public int AllCrlsCount { get; set; }

        public int DownloadedAdditionalCertificateCount { get; set; }

        public int DownloadedAdditionalCrlCount { get; set; }

        public int DownloadedCertificateCount { get; set; }

        public int DownloadedCrlCount { get; set; }

        public int IgneoredCaCount { get; set; }
    }
}
