using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CrPluginAPI;
using CrPluginAPI.Enums;
using Newtonsoft.Json.Linq;

namespace CrClient.Abstract
{
    /// <summary>
    /// Интерфейс для взаимодействия с плагинами
    /// </summary>
    public interface ICrManager
    {
        /// <summary>
        /// Метод возвращает JSON строку с данными о текущих плагинах и командах.
        /// </summary>
        /// <returns>JSON объект список плагинов. Каждый плагин представлен в виде объекта содержащего
        /// описание плагина и выполняемые им команды.</returns>
        string GetClientSettings();
        /// <summary>
        /// Метод возвращает объект, содержащий сведения о текущих плагинах.
        /// </summary>
        /// <returns>Объект, содержащий сведения о текущих плагинах.</returns>
        Dictionary<string, JObject> GetPluginsInfo();
        /// <summary>
        /// Метод принимает List со списком плагинов, сравнивает полученный список с текущим.
        /// Если список отличается - обновление списка плагинов
        /// Если объект на входе null - список актуален, обнвления списка не требуется.
        /// </summary>
        /// <param name="ldapPlugins">Объект со списком плагинов с сервера информации. null если список плагинов устарел.</param>
        void ComparePlugins(List<LdapPlugin> ldapPlugins);

        
        /// <summary>
        /// Returns plugin settings as name/value string pairs.
        /// </summary>
        Dictionary<string, string> ReadPluginsSettings();
        /// <summary>
        /// The settings arrive as an XmlNode, so a whole document or a single element can be
        /// passed.
        /// </summary>
        void SetPluginsSettings(XmlNode document);
        /// <summary>
        /// Decides from the same kind of XmlNode settings whether a plugin is to be disabled.
        /// </summary>
        bool NeedDisablePlugin(XmlNode document);
        /// <summary>
        /// Takes the client form and returns the menu items built from the plugins.
        /// </summary>
        List<CrMenuItem> Init(CrClientForm crClientForm);
        /// <summary>
        /// The result type is CrResult, the same as ExecutePipeRequest.
        /// </summary>
        CrResult ExecuteMethod(string pluginName, string action, Dictionary<string, string> pars, bool b, bool b1);
        /// <summary>
        /// Выполняем метод конкретного плагина с заданными параметрами.
        /// Например, выполнить проверку сертификата методом CheckCert.
        /// </summary>
        /// <param name="pluginName">Имя плагина, который нужно выполнить.</param>
        /// <param name="methodName">Название метода, который нужно выполнить.</param>
        /// <param name="pars">Параметры к методу.</param>
        /// <returns>Возвращает объект CrResult,
        /// Success содержит 0 если метод выполнен успешно, -1 при ошибке, -3 если метод не найден,
        /// Message содержит результат выполнения метода (результат методов GetCertList и KeyCatalog всегда будет в XML формате),
        /// Data содержит результат выполнения метода в виде бинарного массива.</returns>
        CrResult ExecutePipeRequest(string pluginName, string methodName, Dictionary<string, string> pars);
        /// <summary>
        /// StopServers is a separate member; this one stops only the crypto server.
        /// </summary>
        void StopCryptoServer();
        void StartCrHttpServer();
        /// <summary>
        /// Fully qualified because CrClient.CheckStatus is a different enum that would otherwise be
        /// found first from this namespace.
        /// </summary>
        CrPluginAPI.Enums.CheckStatus CheckMethodStatus(string pluginName, string action, Dictionary<string, string> pars, bool b);
        /// <summary>
        /// Обновление полей настроек для всех компонентов
        /// </summary>
        void UpdateSettingsControls();
        /// <summary>
        /// Сохранение настроек в XmlDocument
        /// </summary>
        void SavePluginSettings();
        int GetMaxHeight();
        int GetMaxWidth();
        /// <summary>
        /// Keyed by string and holding WinForms controls, matching the Control import.
        /// </summary>
        Dictionary<string, Control> GetControls();
        string[] GetPluginDescriptionsStrings();
        /// <summary>
        /// Сброс в дефолт
        /// </summary>
        void ResetSettings();
        void UpdateDefaultProxy();
        void StartPipeServer();
        void StopPipeServer();
        void StopServers();
    }
}
