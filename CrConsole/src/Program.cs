/*
 * Command-line front end that turns its arguments into one request for the running Crypto+DE
 * client and prints the reply. Main sets up logging and shows help when there are no arguments or
 * a help flag is given. Otherwise it starts the client if neither its mutex nor its named pipe
 * shows a running copy, parses the arguments with CommandLine.ParsePipeRequest and sends the
 * request. SendToCryptoDe writes the request to the client's pipe with BinaryFormatter and reads
 * back one response, whose types ResponseBinder limits to the response's own assembly. Errors are
 * logged and their message is written to standard error, so none leave Main.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using CrNamedPipe;
using log4net;
using log4net.Config;

namespace CrConsole
{
    internal class Program
    {
        private static readonly ILog Log = LogManager.GetLogger("CrConsoleLogger");
        private static readonly string CryptoDePath = Path.Combine("Crypto+DE", "Crypto+DE.exe");
        /// <summary>
        /// Connect timeout in milliseconds: 1,200,000 ms is 20 minutes, which gives a client that
        /// CheckRunCryptoDe has just started time to open its pipe.
        /// </summary>
        private const int TimeoutConnect = 1200000;

        private static void Main(string[] args)
        {
            try
            {
                XmlConfigurator.Configure();
                Log.Error("Запуск консольной программы с параметрами:" + string.Join(" ", args));

                if (args.Length == 0 ||
                    args.Contains("--help") ||
                    args.Contains("-help"))
                {
                    ShowHelp();
                    return;
                }

                CheckRunCryptoDe();

                CrNamedPipeRequest request;
                // Bad arguments end the run with only their message on standard error; any other
                // exception falls through to the outer catch.
                try
                {
                    request = CommandLine.ParsePipeRequest(args);
                }
                catch (ArgumentException e)
                {
                    Log.Error("Ошибка разбора параметров", e);
                    Console.Error.WriteLine(e.Message);
                    return;
                }

                SendToCryptoDe(request);
            }
            catch (Exception e)
            {
                // Also catches the launch failure thrown by CheckRunCryptoDe and a rejected
                // response type, so the process never ends on an unhandled exception.
                Log.Error("Произошла ошибка во время выполнения команды: " + string.Join(" ", args), e);
                Console.Error.WriteLine(e.Message);
            }
        }

        private static void ShowHelp()
        {
            Console.WriteLine(@"
Синтаксис:

cryptoplusde <command> [-param_name values]

    command                         Выполняемая команда
    -param_name values              Установка значений параметров

Список доступных команд:
    sign                            Создание ЭП
    verify                          Проверка ЭП
    signxml                         Создание ЭП в формате XMLDsig 
    verifyxml                       Проверка ЭП формата XMLDSig
    encrypt *                       Шифрование
    decrypt *                       Расшифрование
    signencrypt *                   Создание ЭП и шифрование
    decryptverify *                 Расшифрование и проверка ЭП
    countersign                     Добавление заверяющей ЭП
    calchash                        Вычисление хэша
    verifyhash                      Проверка значения хэша

* - команда недоступна в lite-версии приложения 

Список параметров:
    -file                           обрабатываемый файл 
    -algorithm                      алгоритм хэширования
    -hash                           значение проверяемого хэша


Примеры:

  Простое подписание файла
cryptoplusde sign -file text.txt 

  Пример проверка файла
cryptoplusde verify -file ""Новая папка\text2.txt""

  Формирование хэша
cryptoplusde calchash -algorithm 1.2.643.2.2.9 -file text.txt -file text.txt

  Проверка хэша
cryptoplusde verifyhash -algorithm 1.2.643.2.2.9 -file text.txt -hash 9E7558DB6E63566E277992097D2A4CF2BC53A1DB12E30CA76ABBC02F2174B6D8");
        }

        private static void CheckRunCryptoDe()
        {
            bool createdNew;
            // The mutex is taken and released at once; createdNew is false only while another
            // process holds the same name.
            using (new Mutex(true, "mutexCrClient", out createdNew))
            {
            }

            // Returns when either test finds the client running; otherwise the client is started
            // here, and SendToCryptoDe's long connect timeout covers the wait for its pipe.
            if (!createdNew || IsPipeServerRunning())
                return;

            Log.Warn("Crypto+DE не запущен. Выполняется запуск");
            try
            {
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    CryptoDePath));
                Log.Info("Crypto+DE запущен");
            }
            catch (Exception e)
            {
                Log.Error("Ошибка запуска Crypto+DE", e);
                // The launch error is replaced by a general message, which Main's outer catch
                // prints.
                throw new Exception("Не удалось запустить Crypto+DE");
            }
        }

        /// <summary>
        /// Под Mono именованный мьютекс виден только своему процессу: запущенный клиент узнаём по его каналу
        /// </summary>
        private static bool IsPipeServerRunning()
        {
            try
            {
                // Disposing the probe right after connecting closes the connection again; any
                // failure, a timeout included, counts as no server.
                using (var probe = new NamedPipeClientStream(".", "CryptoPlusDe_NamedPipe", PipeDirection.InOut))
                    probe.Connect(500);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void SendToCryptoDe(CrNamedPipeRequest req)
        {
            Log.Info("Выполняется формирование Pipe запроса: " + req);
            using (var clientStream = new NamedPipeClientStream(".", "CryptoPlusDe_NamedPipe", PipeDirection.InOut))
            {
                clientStream.Connect(TimeoutConnect);

                IFormatter streamFormatter = new BinaryFormatter();
                streamFormatter.Serialize(clientStream, req);
                // The binder only affects Deserialize, so setting it after the request is written
                // still covers the response.
                streamFormatter.Binder = new ResponseBinder();

                var res = (CrNamedPipeResponse) streamFormatter.Deserialize(clientStream);
                // Success 0 means the command worked; any other value prints the response's
                // Message as the error.
                if (res.Success == 0)
                {
                    PrintResult(req.Action, res);
                }
                else
                {
                    Log.Error(res.Message);
                    Console.Error.WriteLine(res.Message);
                }
            }
        }

        private static void PrintResult(string action, CrNamedPipeResponse response)
        {
            // Matching ignores case; for sign, countersign and calchash, Data holds Base64 of
            // UTF-8 text that is printed after the message, while other actions print only the
            // message.
            switch (action.ToLower())
            {
                case "sign":
                case "countersign":
                case "calchash":
                    string data;
                    try
                    {
                        data = Encoding.UTF8.GetString(Convert.FromBase64String(response.Data));
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Не удалось декодировать содержимое Data из Base64: " + response.Data, e);
                        // Data that is not valid Base64 is printed as received.
                        data = response.Data;
                    }

                    Console.WriteLine(response.Message);
                    Console.WriteLine(data);
                    break;
                default:
                    Console.WriteLine(response.Message);
                    break;
            }
        }

        /// <summary>
        /// Resolves only types from the assembly that defines CrNamedPipeResponse, compared by
        /// simple name so version and culture are ignored; any other assembly, or a type name not
        /// found there, throws SerializationException and stops the read.
        /// </summary>
        private sealed class ResponseBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var allowedAssembly = typeof(CrNamedPipeResponse).Assembly;
                Type type = null;
                if (new System.Reflection.AssemblyName(assemblyName).Name == allowedAssembly.GetName().Name)
                    type = allowedAssembly.GetType(typeName);
                if (type == null)
                    throw new SerializationException("Недопустимый тип в ответе: " + typeName);
                return type;
            }
        }
    }
}
