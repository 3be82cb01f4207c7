using System;
using System.IO;
using System.Linq;
using CrPluginAPI;

namespace CryptoFile.FileService
{
    public class CounterSignFileService : SignFileService
    {
        public CounterSignFileService(object lockExecuteObject,
                                      CryptoFile cryptoFilePlugin, FileServiceSetting setting)
            : base(lockExecuteObject, cryptoFilePlugin, setting) { }

        /// <summary>
        /// Returns true only when MoveFiles succeeds; with no signature extensions configured the
        /// file is left untouched and false is returned.
        /// </summary>
        protected override bool ProcessingFile(string file)
        {
            if (_cryptoFile.SignExtension == null)
                return false;

            //Если файл рассширения подписи то выбираем файл контента для подписи
            var fileExtension = Path.GetExtension(file);
            // A signature file is redirected to its content file by dropping its last extension,
            // so "doc.pdf.sig" becomes "doc.pdf"; if that file is not available the signature file
            // itself is countersigned.
            if (_cryptoFile.SignExtension.Contains(fileExtension))
            {
                FileWatcher.Log.Info("Текущий файл имеет расширение ЭП");
                var fileComtent = Path.ChangeExtension(file, null);
                if (FileAvailable(fileComtent))
                {
                    FileWatcher.Log.Info("Обнаружен файл с контентом для ЭП");
                    file = fileComtent;
                }
            }

            FileWatcher.Log.DebugFormat("Заверение ЭП для файла - {0}", file);
            // A null result from the plugin is treated as failure (Success -1) so MoveFiles always
            // receives a result.
            var crResult = _cryptoFile.CounterSign(file, _showWindow) ??
                           new CrResult(-1, string.Empty, string.Empty);
            if (FileWatcher.Log.IsDebugEnabled)
            {
                var logMessage = crResult.Success == 0
                    ? $"Заверение ЭП для файла {file} - успешно"
                    : $"Ошибка заверения ЭП для файла {file}. {crResult.Data}";
                FileWatcher.Log.Debug(logMessage);
            }

            return MoveFiles(file, crResult);
        }
    }
}
