/*
 * Base for a folder service that watches an input folder and passes each new file to a derived
 * class's ProcessingFile, one file at a time, on its own background thread. The constructor reads
 * the paths from the setting, then starts the watcher and the worker thread at once. Watcher
 * events only enqueue paths into a blocking queue, which Work drains. MoveFiles is the shared last
 * step for derived classes. Dispose stops the watcher and completes the queue, which ends the
 * worker once the queued files are done.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CrPluginAPI;
using CrPluginAPI.Enums;

namespace CryptoFile.FileService
{
    /// <summary>
    /// Сервис каталога: следит за входным каталогом и по очереди обрабатывает появившиеся файлы
    /// (под общей блокировкой операций плагина); результат - в выходной каталог, ошибка - в каталог ошибок.
    /// </summary>
    public abstract class FileService : IDisposable
    {
        /// <summary>
        /// Supplied by the caller; Work holds it around ProcessingFile, so files are processed one
        /// at a time across all services and operations given the same object.
        /// </summary>
        private readonly object _lockExecuteObject;
        private readonly FileSystemWatcher _watcher;
        private readonly BlockingCollection<string> _files = new BlockingCollection<string>();
        protected readonly CryptoFile _cryptoFile;
        protected readonly bool _showWindow;

        protected FileService(object lockExecuteObject, CryptoFile cryptoFilePlugin, FileServiceSetting setting)
        {
            _lockExecuteObject = lockExecuteObject;
            _cryptoFile = cryptoFilePlugin;
            _showWindow = setting.ShowWindow ?? false;
            OutputPath = setting.OutputPath;
            ErrorPath = setting.ErrorPath;
            InputPath = setting.InputPath;
            Title = $"{cryptoFilePlugin.Title}: {setting.Operation.GetEnumDescription()}";

            _watcher = new FileSystemWatcher(InputPath);
            // A path can be queued more than once, for example created and then renamed, or also
            // added by AddExistFiles; Work skips paths that no longer exist.
            _watcher.Created += (s, e) => _files.Add(e.FullPath);
            _watcher.Renamed += (s, e) => _files.Add(e.FullPath);
            _watcher.EnableRaisingEvents = true;
            new Thread(Work) { IsBackground = true, Name = Title }.Start();
        }

        public string InputPath { get; }
        public string OutputPath { get; }
        public string ErrorPath { get; }
        public string Title { get; }

        protected abstract bool ProcessingFile(string file);

        /// <summary>
        /// Ставит в очередь файлы, уже лежащие во входном каталоге
        /// </summary>
        protected void AddExistFiles()
        {
            foreach (var file in Directory.GetFiles(InputPath))
                _files.Add(file);
        }

        /// <summary>
        /// Файл есть и не занят другим процессом (открывается монопольно)
        /// </summary>
        protected bool FileAvailable(string file)
        {
            try
            {
                // Any exception, whether the file is missing, locked or read-only, gives false.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// При успехе переносит файл и файл результата (путь в Data, Base64) в выходной каталог,
        /// иначе - исходный файл в каталог ошибок. Возвращает признак успеха.
        /// </summary>
        protected bool MoveFiles(string file, CrResult result)
        {
            if (result.Success == 0)
            {
                // Data must be Base64 of the UTF-8 result file path; invalid Base64 throws out to
                // Work's catch.
                var resultFile = Encoding.UTF8.GetString(Convert.FromBase64String(result.Data));
                var moved = FileHelper.MoveFile(resultFile,
                    FileHelper.GetFileName(Path.Combine(OutputPath, Path.GetFileName(resultFile))), FileWatcher.Log);
                // The source is moved too when it is a separate file that still exists; if the
                // result move or this move fails, the source goes to the error folder below.
                if (moved && resultFile != file && File.Exists(file))
                    moved = FileHelper.MoveFile(file,
                        FileHelper.GetFileName(Path.Combine(OutputPath, Path.GetFileName(file))), FileWatcher.Log);
                if (moved)
                    return true;
            }

            FileHelper.MoveFile(file, FileHelper.GetFileName(Path.Combine(ErrorPath, Path.GetFileName(file))), FileWatcher.Log);
            _cryptoFile.VisualDelegate.OnShowBaloonTip(Title, $"Ошибка обработки файла {file}. {result.Message}",
                ToolTipIcon.Error, 0);
            return false;
        }

        private void Work()
        {
            // Blocks until a path arrives and ends once Dispose has completed adding and the queue
            // is empty.
            foreach (var file in _files.GetConsumingEnumerable())
            {
                // файл мог быть уже обработан (перенесён) вместе с другим
                for (var i = 0; i < 20 && File.Exists(file) && !FileAvailable(file); i++)
                    Thread.Sleep(500);
                if (!File.Exists(file))
                    continue;
                try
                {
                    // The bool returned by ProcessingFile is not used; exceptions are logged and
                    // the loop goes on with the next file.
                    lock (_lockExecuteObject)
                        ProcessingFile(file);
                }
                catch (Exception ex)
                {
                    FileWatcher.Log.Error($"Ошибка обработки файла {file}", ex);
                }
            }
        }

        public void Dispose()
        {
            _watcher.Dispose();
            // The watcher is disposed first so no event adds to the queue after CompleteAdding,
            // when Add would throw.
            _files.CompleteAdding();
        }
    }
}
