using System;
using System.IO;
using System.Reflection;
using System.Xml;
using CrClient.Abstract;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrClient.Implementation
{
    /// <summary>
    /// Класс для работы с файлом настроек
    /// </summary>
    /// <remarks>
    /// Класс содержит API, для работы с содержимым файла crp.settings.xml
    /// </remarks>
    public class CrpSettingsHelper : ICrpSettingsHelper
    {
        /// <summary>
        /// Экземпляр объекта для ведения логов
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrManager));

        /// <summary>
        /// Полный путь к файлу с настройками
        /// </summary>
        private string _resFName;

        /// <summary>
        /// Имя файла с настройками
        /// </summary>
        private const string FileName = "crp.settings.xml";

        /// <summary>
        /// Корневой узел файла
        /// </summary>
        private const string CrpSettings = "crpSettings";

        private const string SettingsToken = "settings";

        private const string SettingToken = "setting";

        private const string ValueToken = "value";

        private const string PluginToken = "plugin";

        private const string KeyToken = "key";

        private const string NameToken = "name";

        private JObject _jsonSettings;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public CrpSettingsHelper()
        {
            // IsFileExist also sets _resFName, so it must run before GetSettings, CreateFile or
            // WriteSettings, which all use that path.
            if (IsFileExist())
            {
                _jsonSettings = GetSettings();
            }
            else if (CreateFile())
            {
                WriteSettings();
            }

            // Covers both a file that exists but is empty, unreadable or lacks the crpSettings
            // root, and a failed first write; the file is then truncated and a new computer
            // identifier is generated, so any earlier identifier is lost.
            if (_jsonSettings == null)
            {
                Log.Error("Уникальные настройки компьютера не были получены! Файл будет создан принудительно.");
                if (CreateFile())
                {
                    WriteSettings();
                }
            }
        }

        private JObject GetSettings()
        {
            // Returns the cached object when present, so after a successful load the file is not
            // read again.
            if (_jsonSettings != null)
                return _jsonSettings;

            JObject res = null;

            Log.InfoFormat("Выполняется чтение содержимого файла {0}", FileName);

            var xml = new XmlDocument();
            try
            {
                var xmlFileInfo = new FileInfo(_resFName);
                Log.DebugFormat("Открываем файл {0} для чтения ...", FileName);
                var fileInfo = new FileInfo(_resFName);
                // Hidden is cleared during the read and set again afterwards, so the file stays
                // hidden when the load succeeds; if Load throws, the flag stays cleared.
                fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.Hidden;
                Log.DebugFormat("Файл {0} открыт для чтения", FileName);

                Log.Debug("Произвоится чтение файла.");
                xml.Load(_resFName);
                Log.Debug("Чтение файла завершено.");

                Log.DebugFormat("Закрываем файл {0} для чтения ...", FileName);
                fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
                Log.DebugFormat("Файл {0} закрыт для чтения", FileName);

                xmlFileInfo.Attributes = xmlFileInfo.Attributes | FileAttributes.Hidden;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при загрузке файла.", ex);
                return null;
            }

            Log.DebugFormat("Содержимое : {0} ", xml.InnerXml);

            var docNode = xml.SelectSingleNode(CrpSettings);

            if (docNode == null)
            {
                Log.ErrorFormat("В файле отсутствует блок {0}", CrpSettings);
                return null;
            }

            try
            {
                // Json.NET turns the XML into JSON by shape, not by schema: one child element
                // becomes an object and repeated children become an array, which is why the
                // readers below check the token type at each level.
                res = JObject.Parse(JsonConvert.SerializeXmlNode(docNode));
                Log.DebugFormat("Получен json : {0}", res);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при конвертации настроек в json.", ex);
            }

            return res;
        }

        /// <summary>
        /// Метод для создания и наполнения файла.
        /// </summary>
        /// <returns>Флаг успешности операции. <c>true</c> - успех</returns>
        private bool CreateFile()
        {
            Log.InfoFormat("Выполняется операция по созданию файла {0} с настройками для плагина синхронизации.", FileName);
            try
            {
                Log.DebugFormat("Создается файл по пути : {0}", _resFName);
                // File.Create truncates an existing file, so a forced recreate wipes any earlier
                // content before WriteSettings fills it.
                if (File.Exists(_resFName))
                {
                    File.SetAttributes(_resFName, File.GetAttributes(_resFName) & ~FileAttributes.Hidden);
                }
                using (FileStream fs = File.Create(_resFName))
                {
                    File.SetAttributes(_resFName, FileAttributes.Hidden);
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при создании файла.", ex);
                return false;
            }

            Log.InfoFormat("Файл {0} успешно создан.", FileName);
            return true;
        }

        /// <summary>
        /// Считывает значение из файла по имени ключа.
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="key">Имя ключа</param>
        /// <returns>Значение ключа</returns>
        public string ReadSettings(string pluginName, string key)
        {
            Log.InfoFormat("Получение значения настройки {0} для плагина {1}", key, pluginName);
            if (_jsonSettings == null)
            { 
                Log.Error("Уникальные настройки компьютера не были получены, выполнение операции невозможно.");
                return null;
            }

            string res = null;

            try
            {
                var main = _jsonSettings[CrpSettings];
                var plugins = new JArray();

                // With one plugin element the converted "plugin" is a single object, so it is
                // wrapped in an array to let one loop handle both shapes.
                if (main.Type == JTokenType.Object)
                {
                    plugins.Add(main[PluginToken]);
                }
                else
                {
                    // The cast fails if crpSettings holds something other than an object or array;
                    // the exception is logged and null is returned.
                    plugins = (JArray)main[PluginToken];
                }

                if (plugins == null)
                { 
                    return null;
                }

                // The result is overwritten on each pass, so only the last element decides the
                // outcome; a match in an earlier element is replaced by null if a later one does
                // not match.
                foreach (var plugin in plugins)
                {
                    Log.InfoFormat("Обработка элемента {0}", plugin);
                    Log.DebugFormat("Тип объекта : {0}", plugin.Type);

                    // An array here means several plugin elements were written as repeated nodes
                    // inside one entry.
                    if (plugin.Type.Equals(JTokenType.Array))
                    {
                        res = ReadPluginJarray(pluginName, key, plugin);
                    }
                    else
                    {
                        res = ReadPluginJobject(pluginName, key, plugin);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return res;
        }

        /// <summary>
        /// Метод для обработки одного плагина.
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="key">Ключ настройки</param>
        /// <param name="plugin">Объект с описанием плагина.</param>
        /// <returns>Строковое значение</returns>
        private static string ReadPluginJobject(string pluginName, string key, JToken plugin)
        {
            Log.Debug("Обработка объекта JObject");

            // A plugin without a name element throws a NullReferenceException here, which reaches
            // the catch in ReadSettings and gives null.
            if (!plugin[NameToken].ToString().Equals(pluginName))
                return null;
            
            var blockSettings = plugin[SettingsToken];

            Log.DebugFormat("Будет обработан блок настроек : {0}", blockSettings);
            Log.DebugFormat("Тип объекта блока настроек - {0}", blockSettings.Type);

            return ReadSettingsObject(key, blockSettings);
        }

        /// <summary>
        /// Метод для обработки одного плагина. Реализация для массива
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="key">Ключ настройки</param>
        /// <param name="plugin">Объект с описанием плагина.</param>
        /// <returns>Строковое значение</returns>
        private static string ReadPluginJarray(string pluginName, string key, JToken plugin)
        {
            string res = null;
            Log.Debug("Обработка массива JArray");

            foreach (var jToken in plugin)
            {
                Log.Debug(jToken.ToString());

                // When several plugins share the name, the last match wins, even if it has no
                // value for the key.
                if (jToken[NameToken].ToString().Equals(pluginName))
                {
                    var blockSettings = jToken[SettingsToken];
                    res = ReadSettingsObject(key, blockSettings);
                }
            }

            return res;
        }


        /// <summary>
        /// Метод для обработки блока с настройками. Реализация для JObject.
        /// </summary>
        /// <param name="key">Ключ настройки</param>
        /// <param name="settings">блок настроек. Представляет JObject, в котором лежит массив записей</param>
        /// <returns>Строковое значение.</returns>
        private static string ReadSettingsObject(string key, JToken settings)
        {
            string res = null;
            Log.DebugFormat("Обработка блока настроек : {0} ", settings);

            try
            {
                // если для плагина определена только одна настройка, то в key будет JObject, в котором лежит ключ и значение
                if (settings.Type == JTokenType.Object)
                {
                    // A settings block written by WriteSettings as one setting entry comes back
                    // from XML as an object holding "setting", not as an array.
                    var val = settings[SettingToken];

                    // A settings element with no setting child makes val null, and reading its
                    // Type throws; the catch below logs it and returns null.
                    switch (val.Type)
                    {
                        case JTokenType.Object:
                            if (val[KeyToken].ToString().Equals(key))
                            {
                                // ToString on a JValue gives the raw text, so the value is
                                // returned without JSON quotes.
                                res = val[ValueToken].ToString();
                                return res;
                            }
                            break;

                        case JTokenType.Array:
                            Log.Debug("Для плагина определено несколько настроек.");
                            foreach (var element in val)
                            {
                                Log.Debug(element.ToString());
                                if (element[KeyToken].ToString().Equals(key))
                                {
                                    res = element[ValueToken].ToString();
                                    return res;
                                }
                            }
                            break;
                    }
                }
                // если для плагина определено несколько значений, то будет JArray, в котором лежит ключ и значение
                else
                {
                    // This branch handles a settings block that is itself an array, which is the
                    // shape WriteSettings builds in memory before it is saved.
                    foreach (var element in settings)
                    {
                        Log.DebugFormat("Обработка элемента типа {0}, значение - {1}", element.Type, element);
                        // Each element must hold setting.key and setting.value; an element missing
                        // either throws, which stops the search and returns null.
                        if (element[SettingToken][KeyToken].ToString().Equals(key))
                        {
                            res = element[SettingToken][ValueToken].ToString();
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return res;
        }

        /// <summary>
        /// Метод для записи конфигурация в сформированный файл на основе переданных данных.
        /// </summary>
        private void WriteSettings()
        {
            Log.Info("--- Выполняется операция по формированию блока с настройками для плагинов. ---");

            // The JSON is built to match what reading the saved XML yields, so the same readers
            // work on both the stored object and a reloaded one.
            dynamic mainJson = new JObject();
            mainJson[CrpSettings] = new JObject();
            mainJson[CrpSettings][PluginToken] = new JArray();

            dynamic syncPluginSetting = GenerateSyncPluginSettings();

            mainJson[CrpSettings][PluginToken].Add(syncPluginSetting);
            Log.DebugFormat("Сформирован json : {0}", mainJson);
            try
            {
                // Json.NET needs one root property to build an XML document; crpSettings becomes
                // the root element.
                var doc = (XmlDocument)JsonConvert.DeserializeXmlNode(mainJson.ToString());
                Log.DebugFormat("Сформирован xml : {0}", doc.InnerXml);

                Log.DebugFormat("Открываем файл {0} для записи ...", FileName);
                var xmlFileInfo = new FileInfo(_resFName);
                // On Windows, opening a hidden file for overwrite throws
                // UnauthorizedAccessException, so the Hidden flag is cleared before Save and set
                // again after it.
                xmlFileInfo.Attributes = xmlFileInfo.Attributes & ~FileAttributes.Hidden;
                Log.DebugFormat("Файл {0} открыт для записи", FileName);

                Log.Debug("Произвоится запись в файл.");
                doc.Save(_resFName);
                Log.Debug("Запись в файл завершена.");

                Log.DebugFormat("Закрываем файл {0} для записи ...", FileName);
                xmlFileInfo.Attributes = xmlFileInfo.Attributes | FileAttributes.Hidden;
                Log.DebugFormat("Файл {0} закрыт для записи", FileName);

                // The in-memory settings keep the JArray shape, which differs from what the saved
                // XML gives when read back; both shapes are handled in ReadSettingsObject.
                _jsonSettings = mainJson;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при сохранении xml с настройками.", ex);
            }

            Log.Info("--- Формирование блока с настройками для плагинов завершено. ---");
        }

        /// <summary>
        /// The plugin name "syncPlugin" and key "cid" are what callers must pass to ReadSettings to
        /// get the identifier.
        /// </summary>
        private static dynamic GenerateSyncPluginSettings()
        {
            Log.Info("Формируем настройки для плагина синхронизации");

            dynamic syncPluginSetting = new JObject();

            syncPluginSetting[NameToken] = "syncPlugin";
            syncPluginSetting[SettingsToken] = new JObject();

            var settingsArray = new JArray();

            dynamic setting = new JObject();
            setting[SettingToken] = new JObject();
            setting[SettingToken][KeyToken] = "cid";
            // The machine name plus a new GUID gives a value such as "PC01_3f2b...", unique even
            // across machines with the same name; a new one is made each time the file is
            // recreated.
            var computerIdentifier = $"{Environment.MachineName}_{Guid.NewGuid()}";
            Log.InfoFormat("Сформирован идентификатор компьютера : {0}", computerIdentifier);
            setting[SettingToken][ValueToken] = computerIdentifier;

            settingsArray.Add(setting);

            syncPluginSetting[SettingsToken] = settingsArray;

            Log.InfoFormat("Для плагина синхронизации сформирован блок : {0}", syncPluginSetting);

            return syncPluginSetting;
        }

        /// <summary>
        /// Проверка существует ли файл
        /// </summary>
        /// <returns>Флаг окончания процедуры проверки существования файла</returns>
        private bool IsFileExist()
        {
            // CodeBase is a file URI, so the path is unescaped to turn characters such as %20 back
            // into spaces before the directory is taken.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var asmDir = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            _resFName = asmDir + Path.DirectorySeparatorChar + FileName;

            Log.InfoFormat("Проверка существования файла {0}", _resFName);

            if (File.Exists(_resFName))
            {
                Log.Info("Файл существует.");
                return true;
            }

            Log.Info("Файл не существует.");
            return false;
        }
    }
}
