using CrPluginAPI;

namespace CryptoFile.FileService
{
    /// <summary>
    /// Сервис подписания файлов входного каталога
    /// </summary>
    public class SignFileService : FileService
    {
        public SignFileService(object lockExecuteObject, CryptoFile cryptoFilePlugin, FileServiceSetting setting)
            : base(lockExecuteObject, cryptoFilePlugin, setting)
        {
            AddExistFiles();
        }

        /// <summary>
        /// The file is signed with the service's showWindow setting, then handed to MoveFiles
        /// together with the result.
        /// </summary>
        protected override bool ProcessingFile(string file)
        {
            FileWatcher.Log.DebugFormat("Подписание файла - {0}", file);
            // A null result is treated as failure with code -1, so MoveFiles always receives a
            // result.
            var crResult = _cryptoFile.SignFile(file, _showWindow) ?? new CrResult(-1, string.Empty, string.Empty);
            return MoveFiles(file, crResult);
        }
    }
}
