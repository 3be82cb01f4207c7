using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CrClient.Abstract;
using CrPluginAPI;

namespace CrClient.Implementation
{
    public class InitHelper : IInitHelper
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CrManager));
        private const string SettingsXml = "Settings.xml";
        private const string LibPath = "lib";

        /// <summary>
        /// Deletes every file in the folder above the current user config folder, plus every
        /// sibling subfolder, so only the current version's settings remain. Each delete is caught
        /// on its own, so one locked item doesn't stop the rest.
        /// </summary>
        public void CleanOldSettings()
        {
            string configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string userConfigFolder = Path.GetDirectoryName(configPath);
            Log.DebugFormat("Папка с текущей конфигурацией:{0}", userConfigFolder);
            // The parent of the config folder holds one subfolder per application version. If this
            // points anywhere else, the loops below delete unrelated data.
            string directory = Path.GetDirectoryName(userConfigFolder);
            Log.DebugFormat("Папка со всеми конфигурациями:{0}", directory);
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Ошибка при удалении файла из директории настроек.", e);
                    }
                }

                // The current config folder is excluded by an exact string match of full paths. A
                // different casing or a trailing separator would not match, and the current
                // settings would be deleted too.
                foreach (DirectoryInfo subDirectory in dirInfo.GetDirectories().Where(subDirectory => !subDirectory.FullName.Equals(userConfigFolder)))
                {
                    Log.DebugFormat("Удалена папка {0}", subDirectory);
                    try
                    {
                        subDirectory.Delete(true);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Ошибка при удалении директории настроек предыдущей версии приложения.", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Always returns a document, which is empty when the file is missing or fails to parse, so
        /// callers can't tell "no settings" from "broken settings". The out filename stays null
        /// only if the executable path has no directory.
        /// </summary>
        public XmlDocument LoadXmlSettings(out string filename)
        {
            XmlDocument settingsXmlDoc = new XmlDocument();
            var curDir = Path.GetDirectoryName(Application.ExecutablePath);
            filename = null;
            if (curDir != null)
            {
                filename = Path.Combine(curDir, LibPath, SettingsXml);
            }

            Log.Info(string.Format("Выполняется проверка наличия файла с настройками по пути {0}", filename));
            try
            {
                if (File.Exists(filename))
                {
                    Log.Info("Обнаружен файл с настройками");
                    if (filename != null)
                    {
                        settingsXmlDoc.Load(filename);
                    }
                }
                else
                {
                    Log.Info("Файл с настройками не найден.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return settingsXmlDoc;
        }

        /// <summary>
        /// The return value means "skip this file". It is true for the plugin API assembly itself
        /// and for assemblies with no CrPlugin subclass, and false when a type was found or loading
        /// threw (objType null).
        /// </summary>
        public bool FindPlugins(string pluginFile, out string name, out Type objType)
        {
            // The file name without ".dll", e.g. "C:\\app\\lib\\Foo.dll" -> "Foo".
            name = Path.GetFileNameWithoutExtension(pluginFile);
            objType = null;
            if (name.Equals("CrPluginAPI"))
            {
                return true;
            }

            try
            {
                var assembly = Assembly.LoadFrom(pluginFile);
                if (assembly != null)
                {
                    // Matches only direct subclasses of CrPlugin. A class that derives through an
                    // intermediate base is not found, and only the first match is used.
                    var types = assembly.GetTypes().Where(type => type.BaseType == typeof(CrPlugin));
                    var crTypes = types as Type[] ?? types.ToArray();
                    if (!crTypes.Any())
                    {
                        return true;
                    }

                    objType = crTypes.First();
                }
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Ошибка при поиске плагинов. {0} ", ex.Message);
            }

            return false;
        }
    }
}
