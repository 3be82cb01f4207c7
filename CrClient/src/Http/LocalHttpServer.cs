using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace CrClient.Http
{
    /// <summary>
    /// Абстрактный класс-сервер для HTTP и HTTPS запросов с хоста
    /// </summary>
    public abstract class LocalHttpServer
    {
        /// <summary>
        /// Entries from this class appear under the CrManager logger name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrManager));

        private TcpListener _httpListener;
        private TcpListener _httpsListener;
        protected int Port;
        /// <summary>
        /// One flag is shared by the HTTP and HTTPS loops, so Stop ends both.
        /// </summary>
        private bool _isActive = true;

        protected LocalHttpServer(int port)
        {
            // Default poll delay is 50 ms when no connection is pending.
            DelayListen = 50;
            Port = port;
        }

        /// <summary>
        /// Задержка для метода прослушки запросов по HTTP и HTTPS
        /// </summary>
        public int DelayListen { get; set; }

        protected void SetPort(int value)
        {
            Port = value;
        }

        /*
       * Метод возвращает true только лишь в том случае если запрос со стороны локального хоста.
       */

        public static bool IsLocalIpAddress(IPAddress hostIp)
        {
            // A null address makes IsLoopback throw; the error is logged and false is returned.
            try
            {
                // проверка на запрос с локального хоста
                if (IPAddress.IsLoopback(hostIp))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
            
            return false;
        }

        /// <summary>
        /// Метод для обработки входящих HTTP-запросов.
        /// Запускается внутри отдельного потока
        /// </summary>
        public void ListenHttp()
        {
            _isActive = true;
            while (_isActive) // каждые 50 мс проверяем подключениие клиента
            {
                // Pending is polled instead of blocking in AcceptTcpClient, so a cleared _isActive
                // is seen within about DelayListen ms.
                if (!_httpListener.Pending())
                {
                    Thread.Sleep(DelayListen);
                    continue;
                }

                var client = _httpListener.AcceptTcpClient();
                // Only loopback senders get a processor thread.
                if (IsLocalIpAddress(((IPEndPoint)client.Client.RemoteEndPoint).Address))
                {
                    var processor = new HttpProcessor(client, this);
                    // Background threads, so unfinished requests do not keep the process alive.
                    var thread = new Thread(processor.Process) { IsBackground = true };
                    thread.Start();
                    Thread.Sleep(10);
                }
            }

            // Always true once the loop has ended; the listener is stopped from its own thread.
            if (!_isActive)
            {
                _httpListener.Stop();
            }
        }

        /// <summary>
        /// Метод для обработки входящих HTTPS-запросов.
        /// Запускается внутри отдельного потока
        /// </summary>
        public void ListenHttps()
        {
            _isActive = true;
            while (_isActive) // каждые 50 мс проверяем подключениие клиента
            {
                if (!_httpsListener.Pending())
                {
                    Thread.Sleep(DelayListen);
                    continue;
                }

                var client = _httpsListener.AcceptTcpClient();
                if (IsLocalIpAddress(((IPEndPoint)client.Client.RemoteEndPoint).Address))
                {
                    var processor = new HttpsProcessor(client, this);
                    var thread = new Thread(processor.Process) { IsBackground = true };
                    thread.Start();
                    Thread.Sleep(10);
                }
            }

            if (!_isActive)
            {
                _httpsListener.Stop();
            }
        }

        /// <summary>
        /// Метод запуска локального HTTP сервера ЭЦП
        /// </summary>
        /// <param name="port">Порт на котором сервер будет принимать HTTP запросы</param>
        /// <param name="enableHttps">Запускать ли HTTPS сервер на port+1</param>
        public void Start(int port, bool enableHttps)
        {
            // HTTPS listens on Port + 1, so a port of 8080 gives HTTPS on 8081.
            Port = port;
            StartHttpListen();
            if (enableHttps)
            {
                StartHttpsListen();
            }
        }

        public void StartHttpListen()
        {
            // A new listener is made only when none exists or its socket is not bound; a bound one
            // is reused.
            if (_httpListener == null || !_httpListener.Server.IsBound)
            {
                _httpListener = new TcpListener(IPAddress.Loopback, Port);
                _httpListener.Start();
            }

            _isActive = true;
            // IsBackground is not set, so this thread keeps the process running until Stop ends
            // the loop.
            var thread1 = new Thread(ListenHttp);
            thread1.Start();
        }

        public void StartHttpsListen()
        {
            if (_httpsListener == null || !_httpsListener.Server.IsBound)
            {
                _httpsListener = new TcpListener(IPAddress.Loopback, Port + 1);
                _httpsListener.Start();
            }

            _isActive = true;
            var thread2 = new Thread(ListenHttps);
            thread2.Start();
        }

        public void Stop()
        {
            // The flag is cleared before the listeners are stopped so that both loops leave on
            // their next check.
            _isActive = false;
            try
            {
                _httpListener?.Stop();
                _httpsListener?.Stop();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public bool IsStarted()
        {
            return _isActive;
        }

        /// <summary>
        /// HTTP handlers receive writeSuccess; the HTTPS ones below do not.
        /// </summary>
        public abstract void HandleGetRequest(HttpProcessor httpProcessor, bool writeSuccess);
        public abstract void HandlePostRequest(HttpProcessor httpProcessor, System.IO.StreamReader inputData, bool writeSuccess);

        public abstract void HandleGetRequest(HttpsProcessor httpsProcessor);
        public abstract void HandlePostRequest(HttpsProcessor httpsProcessor, System.IO.StreamReader inputData);
    }
}
