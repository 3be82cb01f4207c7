using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CrClient.Abstract;
using CrNamedPipe;
using log4net;

namespace CrClient.Pipe
{
    /// <summary>
    /// Single instance per process, obtained through Instance().
    /// </summary>
    internal class CrNamedPipeServer: ICrNamedPipeServer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrNamedPipeServer));
        private static readonly object LockObject = new object();
        private static CrNamedPipeServer _instance;

        private bool _isActive;
        private ICrManager _crManager;
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
        private NamedPipeServerStream _pipeServer;

        private CrNamedPipeServer()
        {
        }

        public static CrNamedPipeServer Instance()
        {
            if (_instance == null)
            {
                // Checked again inside the lock so that two first callers cannot each create an
                // instance.
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new CrNamedPipeServer();
                    }
                }
            }

            return _instance;
        }

        public void Start(ICrManager crManager)
        {
            // A null manager is rejected before any pipe is created.
            _crManager = crManager ?? throw new ArgumentException("Не передан объект ICrManager");
            if (_pipeServer == null)
            {
                // Clients must use this exact pipe name; at most 2 server instances of it can
                // exist at once.
                _pipeServer = new NamedPipeServerStream("CryptoPlusDe_NamedPipe",
                    PipeDirection.InOut, 2,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);
            }  

            if (!_isActive)
            {
                var listenThread = new Thread(ListenPipe);
                listenThread.Start();
            }
            else
            {
                Log.Warn("Pipe сервер уже запущен");
            }
        }

        public void Stop()
        {
            try
            {
                if (_pipeServer == null) return;
                // Order matters: clear the flag, wake the waiting loop, then close the pipe, so
                // ListenPipe exits instead of waiting forever.
                _isActive = false;
                _resetEvent.Set(); // чтобы все остальные потоки не ждали вечного события

                _pipeServer.Close();
                _pipeServer.Dispose();
                // Cleared so the next Start creates a fresh pipe.
                _pipeServer = null;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка завершения Pipe сервера", e);
            }
        }

        protected void ListenPipe()
        {
            _isActive = true;
            while (_isActive)
            {
                try
                {
                    // Reset before beginning the wait, so a Set left over from the previous
                    // connection cannot release WaitOne early.
                    _resetEvent.Reset();
                    var asyncResult = _pipeServer.BeginWaitForConnection(_ => _resetEvent.Set(), null);

                    _resetEvent.WaitOne(); // Ждём подключения клиента

                    // Woken by Stop rather than by a client, so there is nothing to accept; the
                    // loop condition then ends the thread.
                    if (!asyncResult.IsCompleted) continue;
                    try
                    {
                        _pipeServer.EndWaitForConnection(asyncResult);
                        ProcessRequest();
                    }
                    catch (ObjectDisposedException)
                    {
                        // Если за время ожидания потока произошло закрытие pipe, то не кидаем ошибку
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка при работе с pipe запросом", e);
                    try
                    {
                        // A pipe that is still connected cannot wait for the next client, so it is
                        // disconnected after a failure.
                        if (_pipeServer != null && _pipeServer.IsConnected)
                        {
                            _pipeServer.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }

        private void ProcessRequest()
        {
            // The binder limits which types the incoming stream may create.
            var formatter = new BinaryFormatter { Binder = new PipeRequestBinder() };
            try
            {
                // One request is read per connection; the finally block disconnects afterwards.
                var request = (CrNamedPipeRequest) formatter.Deserialize(_pipeServer);
                Log.Info("Получен pipe запрос для плагина: " + request.Plugin);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Параметры запроса: " + string.Join(";", request.Param.Select(x => x.Key + "=" + x.Value).ToArray()));
                }
                var result = _crManager.ExecutePipeRequest(request.Plugin, request.Action, request.Param);
                Log.Info("Операция для pipe запроса выполнена");

                // Without RequiresResponse the client gets no reply before the disconnect.
                if (request.RequiresResponse)
                {
                    Log.Info("Выполняется отправка ответа на запрос");
                    var response = new CrNamedPipeResponse
                    {
                        Success = result.Success,
                        Message = result.Message,
                        Data = result.Data
                    };
                    formatter.Serialize(_pipeServer, response);
                    Log.Info("Ответ на pipe запрос отправлен клиенту");
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка обработки pipe запроса", e);

                try
                {
                    // Success of -1 marks an error, the same code ExecutePipeRequest uses for a
                    // failed method.
                    var response = new CrNamedPipeResponse
                    {
                        Success = -1,
                        Message = "Произошла ошибка во время обработки запроса: " + e.Message
                    };
                    formatter.Serialize(_pipeServer, response);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            finally
            {
                try
                {
                    // Disconnect frees the pipe for the next client; the null check covers a Stop
                    // that ran meanwhile.
                    _pipeServer?.Disconnect();
                }
                catch (Exception e)
                {
                    Log.Error("Ошибка завершения pipe соединения", e);
                }
            }
        }

        /// <summary>
        /// Разрешает десериализацию только типов pipe запроса и простых коллекций
        /// </summary>
        private sealed class PipeRequestBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Unknown types come back as null and are rejected like disallowed ones.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }

                throw new SerializationException("Недопустимый тип в pipe запросе: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so string[] is allowed.
                if (type.IsArray) return IsAllowed(type.GetElementType());
                // Every type from the assembly of CrNamedPipeRequest is allowed.
                if (type.Assembly == typeof(CrNamedPipeRequest).Assembly) return true;
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)) return true;
                // Generic types pass only from System.Collections.Generic in the core library and
                // only with allowed arguments, so Dictionary<string, string> is accepted and
                // List<Uri> is not.
                return type.IsGenericType
                       && type.Assembly == typeof(object).Assembly
                       && type.Namespace == "System.Collections.Generic"
                       && type.GetGenericArguments().All(IsAllowed);
            }
        }
    }
}
