using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using CrNamedPipe;

namespace CrConsole
{
    public static class CommandLine
    {
        private const string DefaultPluginName = "cryptofile";
        private const string PluginProperty = "--plugin";

        // <summary>
        // Разбирает параметры командной строки и добавляет некоторые параметры,
        // необходимые для использования из named pipe
        // </summary>
        // <param name="args">Параметры командной строки</param>
        // <returns>Запрос, который требуется послать в CrClient</returns>
        public static CrNamedPipeRequest ParsePipeRequest(string[] args)
        {
            var i = 0;
            var request = new CrNamedPipeRequest()
            {
                Plugin = DefaultPluginName,
                Param = new Dictionary<string, string>(),
                Action = null,
                RequiresResponse = true
            };
            for (; i < args.Length; i++)
            {
                // Checked before generic options so that "--plugin" never lands in Param; a
                // repeated "--plugin" keeps the last value.
                if (args[i].Equals(PluginProperty,
                    StringComparison.OrdinalIgnoreCase))
                {
                    i++;
                    // Если аргумент указан, но пользователь не указал его значения
                    if (i >= args.Length || !IsValue(args[i]))
                    {
                        throw new ArgumentException(
                            "Был указан параметр --plugin, но не установлено его значение");
                    }

                    request.Plugin = args[i].ToLower();
                    continue;
                }

                // Если аргумент начинается со знака '-', это параметр
                if (!IsValue(args[i]))
                {
                    // Any number of leading dashes is stripped, so "-q" and "--q" give the same
                    // key; a repeated key keeps the last value.
                    var key = args[i].TrimStart('-').ToLower();
                    string value;
                    // Проверяем, указано ли значение, или же это один из параметров, значения которого 
                    // могут и отсутствовать. Например -quiet и -q
                    if (i + 1 >= args.Length || !IsValue(args[i + 1]))
                    {
                        // A flag with no value is stored as the string "True".
                        value = true.ToString();
                    }
                    else
                    {
                        i++;
                        value = args[i];
                    }

                    request.Param[key] = value;
                    continue;
                }

                // Если команда еще не была задана, задаем ее. В противном случае выводим сообщение об ошибке
                if (request.Action == null)
                {
                    // Only the first bare argument becomes the command; a second one reaches the
                    // exception below.
                    request.Action = args[i].ToLower();
                    continue;
                }

                throw new ArgumentException("Не удалось определить назначение аргумента: " + args[i]);
            }

            // Если не была задана команда, то никакое действие делать не нужно
            if (request.Action == null)
                throw new ArgumentException("Не указана команда для выполнения");

            // Set after parsing, so it always replaces any "current_dir" the user passed as an
            // option.
            request.Param["current_dir"] = Environment.CurrentDirectory;
            return request;
        }

        // <summary>
        // Проверяет, является ли очередной аргумент командной строки значением
        // </summary>
        // <param name="arg">Значение</param>
        // <returns>True - значение, False - параметр</returns>
        private static bool IsValue(string arg)
        {
            // Any argument starting with '-', including a negative number, counts as a parameter
            // name and never as a value.
            return !arg.StartsWith("-");
        }
    }
}
