using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.FileService
{
    /// <summary>
    /// Запускает и останавливает сервисы каталогов по списку заданий
    /// </summary>
    public class FileWatcher : IDisposable
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(FileWatcher));

        private readonly List<FileService> _services = new List<FileService>();

        public FileWatcher(object lockExecuteObject, CryptoFile cryptoFilePlugin, IEnumerable<FileServiceSetting> settings)
        {
            // Only enabled settings start. Each one is created in its own try, so one failure
            // doesn't stop the rest.
            foreach (var setting in settings.Where(s => s.Enabled))
            {
                Log.Info("Запуск сервиса каталога " + setting);
                try
                {
                    // Only Sign, CounterSign and Decrypt have directory services. Other operations
                    // are logged and skipped.
                    switch (setting.Operation)
                    {
                        case SelreRaOperationEnum.Sign:
                            _services.Add(new SignFileService(lockExecuteObject, cryptoFilePlugin, setting));
                            break;
                        case SelreRaOperationEnum.CounterSign:
                            _services.Add(new CounterSignFileService(lockExecuteObject, cryptoFilePlugin, setting));
                            break;
                        case SelreRaOperationEnum.Decrypt:
                            _services.Add(new DecryptFileService(lockExecuteObject, cryptoFilePlugin, setting));
                            break;
                        default:
                            Log.WarnFormat("Операция {0} не поддерживается сервисами каталогов", setting.Operation);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A service that throws during construction is never added, so Dispose does
                    // not reach it.
                    Log.Error("Не удалось запустить сервис каталога " + setting, ex);
                }
            }
        }

        public void Dispose()
        {
            // Services are disposed in the order they were started.
            _services.ForEach(s => s.Dispose());
        }
    }
}
