using System;
using CrPluginAPI;

namespace DownloadPlugin.Abstract
{
    /// <summary>
    /// Формирование, подписание и публикация реестра УЦ, отчёт о загрузке
    /// </summary>
    public interface IRegistryManager : IDisposable
    {
        CrResult CreateRegistry(int downloadMode);

        bool CopyFiles();

        void SendReport();

        CrResult SignFile(string fileName, bool xmlSign = false);

        string CalcHash(string base64Content);

        string GetBaseUrl();

        void AddWarning(string msg);

        string GetDownloadedFilePath();
    }
}
