using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace CrPluginAPI
{
    /// <summary>
    /// Общие операции с папками
    /// </summary>
    public static class CrUtils
    {
        /// <summary>
        /// Удаляет папку со всем содержимым, если она есть
        /// </summary>
        public static void ClearDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Копирует файлы папки (и вложенных папок) в другую папку с заменой; при deleteSource исходная папка удаляется
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool deleteSource)
        {
            var dir = new DirectoryInfo(sourceDirName);
            Directory.CreateDirectory(destDirName);
            foreach (var file in dir.GetFiles())
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            if (copySubDirs)
                foreach (var subDir in dir.GetDirectories())
                    DirectoryCopy(subDir.FullName, Path.Combine(destDirName, subDir.Name), true, false);
            if (deleteSource)
                dir.Delete(true);
        }

        /// <summary>
        /// Переносит настройки предыдущей версии, пока эта версия не сохранила свои (их секция в user.config)
        /// </summary>
        public static void UpgradeSettings(ApplicationSettingsBase settings)
        {
            if (ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal)
                    .GetSectionGroup("userSettings")?.Sections[settings.GetType().FullName] == null)
                settings.Upgrade();
        }
    }

    public static class CrCommon
    {
        /// <summary>
        /// Настройки, которые не передаются в LDAP
        /// </summary>
        public static readonly List<string> ExcludedKeys = new List<string> { "pluginVersion" };
    }

    public static class CrParameters
    {
        /// <summary>
        /// Тип контента (0 - base64; 1 - url; 2 - file), как его читает SelreRa (ContentManager.LoadData)
        /// </summary>
        public enum ContentType { BASE64 = 0, URL = 1, FILE = 2 }
    }
}

namespace CrPluginAPI.Misc
{
    public enum CrErrorCode { CrOk = 0 }

    /// <summary>
    /// Формат результата проверки (resultFormat)
    /// </summary>
    public enum VerifyFormatEnum { CrCertificate = 2 }
}
