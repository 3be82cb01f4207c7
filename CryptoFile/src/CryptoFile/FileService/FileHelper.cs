using System;
using System.IO;
using log4net;

namespace CryptoFile.FileService
{
    public static class FileHelper
    {
        /// <summary>
        /// Свободное имя файла: при наличии файла с таким именем добавляет " (N)" перед расширением
        /// </summary>
        public static string GetFileName(string path)
        {
            // Each candidate name is built from the original path, so "a.txt" is followed by "a
            // (1).txt", then "a (2).txt", and so on.
            var name = path;
            for (var i = 1; File.Exists(name); i++)
                name = Path.Combine(Path.GetDirectoryName(path),
                    $"{Path.GetFileNameWithoutExtension(path)} ({i}){Path.GetExtension(path)}");
            return name;
        }

        /// <summary>
        /// Returns false instead of throwing, and the error is logged. File.Move fails if dst
        /// already exists.
        /// </summary>
        public static bool MoveFile(string src, string dst, ILog log)
        {
            try
            {
                File.Move(src, dst);
                log.InfoFormat("Файл {0} перенесён в {1}", src, dst);
                return true;
            }
            catch (Exception ex)
            {
                log.Error($"Не удалось перенести файл {src} в {dst}", ex);
                return false;
            }
        }
    }
}
