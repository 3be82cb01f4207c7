using System;
using System.Xml;
using CrPluginAPI;

namespace CrClient.Abstract
{
    /// <summary>
    /// Вспомогательный класс для инициализации сборки
    /// </summary>
    public interface IInitHelper
    {
        /// <summary>
        /// Удаляет старые настройки с диска C
        /// </summary>
        void CleanOldSettings();
        
        /// <summary>
        /// The file name used is handed back through the out parameter.
        /// </summary>
        XmlDocument LoadXmlSettings(out string filename);
        
        /// <summary>
        /// Name and type are only meaningful when this returns true.
        /// </summary>
        bool FindPlugins(string pluginFile, out string name, out Type objType);
    }
}
