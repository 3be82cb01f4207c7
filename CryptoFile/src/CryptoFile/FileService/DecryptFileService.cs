using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CrPluginAPI;

namespace CryptoFile.FileService
{
    public class DecryptFileService : FileService
    {
        public DecryptFileService(object lockExecuteObject,
            CryptoFile cryptoFilePlugin, FileServiceSetting setting)
            : base(lockExecuteObject, cryptoFilePlugin, setting)
        {
            // Files already in the input folder are queued at construction, not only new arrivals.
            AddExistFiles();
        }

        protected override bool ProcessingFile(string file)
        {
            if (file == null)
                return false;
            //Расшифровываем файл
            FileWatcher.Log.DebugFormat("Расшифрование файла - {0}", file);
            var crResult = _cryptoFile.DecryptFile(file) ??
                           new CrResult(-1, string.Empty, string.Empty);
            if (FileWatcher.Log.IsDebugEnabled)
            {
                var logMessage = crResult.Success == 0
                    ? $"Расшифрование файла {file} - успешно"
                    : $"Ошибка расшифрование файла {file}. {crResult.Data}";
                FileWatcher.Log.Debug(logMessage);
            }

            var fileName = Path.GetFileName(file);
            string decryptFile = null;
            // Success 0 means Data holds the decrypted file's path as Base64-encoded UTF-8 text,
            // not the file contents.
            if (crResult.Success == 0)
            {
                //Получаем расшифрованный файл
                var decrypt = Convert.FromBase64String(crResult.Data);
                decryptFile = Encoding.UTF8.GetString(decrypt);
                var decryptFileName = Path.GetFileName(decryptFile);
                // GetFileName is applied to the target path so that an existing file in the output
                // folder is not overwritten.
                var decryptOutFile = FileHelper.GetFileName(Path.Combine(OutputPath, decryptFileName));
                if (FileHelper.MoveFile(decryptFile, decryptOutFile, FileWatcher.Log))
                {
                    //Оригинальный файл из входящего каталога удаляем
                    try
                    {
                        // The decrypted copy is already in the output folder, so a failed delete
                        // only warns and still counts as success.
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        var msg = $"Не удалось удалить оригинальный файл - {file} после расшифрования";
                        FileWatcher.Log.Warn(msg, ex);
                        _cryptoFile.VisualDelegate.OnShowBaloonTip(Title, msg, ToolTipIcon.Warning, 0);
                    }
                    return true;
                }
                //Если не удалось переместить файл в выходной каталог
                _cryptoFile.VisualDelegate.OnShowBaloonTip(Title,
                    "Не удалось перенести в выходной каталог файл - " + decryptFile, ToolTipIcon.Error, 0);
            }

            // Reached on decrypt failure or when the decrypted file could not be moved; the
            // encrypted original goes to the error folder.
            var errorFile = FileHelper.GetFileName(Path.Combine(ErrorPath, fileName));
            if (!FileHelper.MoveFile(file, errorFile, FileWatcher.Log))
            {
                _cryptoFile.VisualDelegate.OnShowBaloonTip(Title,
                    "Не удалось перенести в каталог ошибок файл - " + file, ToolTipIcon.Error, 0);
            }
            //Удаляем расшифрованный файл из временного каталога
            if (decryptFile != null)
            {
                try
                {
                    File.Delete(decryptFile);
                }
                catch (Exception ex)
                {
                    FileWatcher.Log.Error("Не удалось удалить файл - " + decryptFile, ex);
                }
            }
            return false;
        }
    }
}
