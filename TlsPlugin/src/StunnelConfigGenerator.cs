using System.Collections.Generic;
using System;
using IniParser.Model;
using IniParser;

namespace TlsPlugin
{
    /// <summary>
    /// Представляет класс на языке C#, который используется для генерации INI-файла конфигурации для `stunnel`. Содержит методы для настройки глобальных параметров конфигурации и конфигурации туннелей.
    /// </summary>
    internal class StunnelConfigGenerator
    {
        private const string SectionPrefix = "tunnel_";
        private const string DefaultAcceptPort = "localhost";
        private readonly List<TunnelParam> _tunnelParams;

        /// <summary>
        /// Свойство для установки вывода событий
        /// </summary>
        public string Output { get; set; } = "stunnel.log";

        /// <summary>
        /// Свойство для установки уровня логирования
        /// </summary>
        public string LogLevel { get; set; } = "INFO";

        /// <summary>
        /// Конструктор для инициализации параметров туннеля
        /// </summary>
        /// <param name="tunnelParams">Список параметров для всех туннелей. Параметр type - `List<TunnelParam>`. При `null` используется пустой список.</param>
        public StunnelConfigGenerator(List<TunnelParam> tunnelParams)
        {
            // A null list yields a config with only the global settings.
            _tunnelParams = tunnelParams ?? new List<TunnelParam>();
        }

        /// <summary>
        /// Генерирует конфигурационный файл с сеттингами
        /// </summary>
        /// <returns>INI-файл конфигурации</returns>
        /// <exception cref="ArgumentException">Возникает, когда для одного из элементов списка `_tunnelParams` не указан хост или указан некорректный порт.</exception>
        public string GenerateConfig()
        {
            var iniData = new IniData();

            // Настройка глобальных параметров.
            iniData.Global["output"] = Output;
            // The debug key takes the numeric code, not the level name.
            iniData.Global["debug"] = ConvertLogLevel(LogLevel);

            // Настройка конфигурации туннелей.
            for (int i = 0; i < _tunnelParams.Count; i++)
            {
                var tunnel = _tunnelParams[i];
                // Sections are named by list position, e.g. the third tunnel becomes "tunnel_2";
                // reordering the list renames sections.
                var sectionName = SectionPrefix + i;

                // Validation runs per tunnel inside the loop, so a bad tunnel throws after earlier
                // sections were already added, and no text is returned.
                if (string.IsNullOrEmpty(tunnel.ConnectHost))
                {
                    throw new ArgumentException("Не указан хост сервера для создания туннеля", nameof(tunnel.ConnectHost));
                }
                if (!IsValidPort(tunnel.ConnectPort))
                {
                    throw new ArgumentException("Некорректный порт сервера для создания туннеля", nameof(tunnel.ConnectPort));
                }
                if (!IsValidPort(tunnel.AcceptPort))
                {
                    throw new ArgumentException("Некорректный локальный порт для создания туннеля", nameof(tunnel.AcceptPort));
                }

                iniData[sectionName]["client"] = "yes";
                iniData[sectionName]["connect"] = tunnel.ConnectHost + ":" + tunnel.ConnectPort;
                // The local side always binds to "localhost", so only AcceptPort varies per
                // tunnel.
                iniData[sectionName]["accept"] = DefaultAcceptPort + ":" + tunnel.AcceptPort;
                // Whitespace-only thumbprints are treated as absent and produce no cert key.
                if (!string.IsNullOrWhiteSpace(tunnel.CertificateThumbprint))
                {
                    iniData[sectionName]["cert"] = tunnel.CertificateThumbprint;
                }
            }

            return iniData.ToString();
        }

        /// <summary>
        /// Метод для проверки, что порт указан корректно
        /// </summary>
        /// <param name="port">Порт</param>
        /// <returns><c>true</c> если порт - ushort; иначе - <c>false</c></returns>
        private bool IsValidPort(string port)
        {
            // Accepts 0 to 65535 after trimming; null, empty, negative or larger values fail, e.g.
            // "65536" overflows and is rejected, while "0" passes.
            return UInt16.TryParse(port, out _);
        }

        /// <summary>
        /// Метод для конвертирования переданного уровня логирования в соответствующий числовой код для конфигурационного файла
        /// </summary>
        /// <param name="logLevel">Уровень логирования (ERROR, WARN, DEBUG, INFO)</param>
        /// <returns>Код уровня логирования. ERROR = 3, WARN = 4, DEBUG = 7, INFO = 6</returns>
        private string ConvertLogLevel(string logLevel)
        {
            switch (logLevel)
            {
                case "ERROR":
                    return "3";
                case "WARN":
                    return "4";
                case "DEBUG":
                    return "7";
                case "INFO":
                // Any unrecognised or null level, including lowercase "error", falls back to code
                // 6, the same as INFO; matching is case-sensitive.
                default:
                    return "6";
            }
        }
    }
}
