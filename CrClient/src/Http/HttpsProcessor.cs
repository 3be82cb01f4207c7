using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using CrClient.Properties;
using log4net;

namespace CrClient.Http
{
    /// <summary>
    /// Обработка одного HTTPS-соединения с сертификатом localhost из ресурсов клиента
    /// </summary>
    public class HttpsProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpsProcessor));

        /// <summary>
        /// Серийные номера прежних сертификатов HTTPS сервера, удаляемых из хранилища
        /// </summary>
        public static string[] OldCertificatesSerial = new string[0];

        private static X509Certificate2 _serverCertificate;

        private readonly TcpClient _socket;
        private readonly LocalHttpServer _srv;

        public string HttpUrl { get; private set; }

        public SslStream SslStream { get; private set; }

        public HttpsProcessor(TcpClient socket, LocalHttpServer srv)
        {
            _socket = socket;
            _srv = srv;
        }

        /// <summary>
        /// Loaded from the embedded PFX on first use and reused for every later connection.
        /// </summary>
        private static X509Certificate2 ServerCertificate =>
            _serverCertificate ?? (_serverCertificate = new X509Certificate2(Resources.localhost, "<pfx-password>"));

        public void Process()
        {
            try
            {
                using (_socket)
                using (SslStream = new SslStream(_socket.GetStream(), false))
                {
                    // Requests no client certificate, accepts only TLS 1.2 and does not check
                    // revocation.
                    SslStream.AuthenticateAsServer(ServerCertificate, false, SslProtocols.Tls12, false);
                    string method;
                    string url;
                    MemoryStream body;
                    if (!HttpProcessor.ReadRequest(SslStream, out method, out url, out body))
                        return;

                    HttpUrl = url;
                    if (method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
                        new HttpProcessor(this).WriteSuccess(new StreamWriter(SslStream) { AutoFlush = true });
                    else if (method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                        _srv.HandlePostRequest(this, new StreamReader(body));
                    else
                        _srv.HandleGetRequest(this);
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка обработки HTTPS запроса", e);
            }
        }
    }
}
