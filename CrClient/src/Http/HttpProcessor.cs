using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using log4net;

namespace CrClient.Http
{
    /// <summary>
    /// Обработка одного HTTP-соединения: разбор запроса и передача его серверу
    /// </summary>
    public class HttpProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpProcessor));

        private readonly TcpClient _socket;
        private readonly LocalHttpServer _srv;

        /// <summary>
        /// Адрес запроса (путь и строка запроса)
        /// </summary>
        public string HttpUrl { get; private set; }

        /// <summary>
        /// Поток ответа для HTTP
        /// </summary>
        public StreamWriter OutputStream { get; private set; }

        /// <summary>
        /// Поток ответа для HTTPS
        /// </summary>
        public SslStream SslStream { get; private set; }

        public HttpProcessor(TcpClient socket, LocalHttpServer srv)
        {
            _socket = socket;
            _srv = srv;
        }

        /// <summary>
        /// Copies only the URL and the TLS stream so WriteSuccess can be used for HTTPS. The socket
        /// and server stay null, so Process must not be called on this instance.
        /// </summary>
        public HttpProcessor(HttpsProcessor httpsProcessor)
        {
            HttpUrl = httpsProcessor.HttpUrl;
            SslStream = httpsProcessor.SslStream;
        }

        public void Process()
        {
            try
            {
                using (_socket)
                using (var stream = _socket.GetStream())
                {
                    // UTF8Encoding(false) writes no byte order mark, so nothing precedes the
                    // status line.
                    OutputStream = new StreamWriter(stream, new UTF8Encoding(false));
                    string method;
                    string url;
                    MemoryStream body;
                    // If the request line is malformed, nothing is written and the connection
                    // closes with an empty response.
                    if (ReadRequest(stream, out method, out url, out body))
                    {
                        HttpUrl = url;
                        if (method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
                            WriteSuccess(OutputStream);
                        else if (method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                            _srv.HandlePostRequest(this, new StreamReader(body), true);
                        else
                            _srv.HandleGetRequest(this, true);
                    }

                    // The writer has no AutoFlush, and disposing the network stream does not flush
                    // it, so without this the buffered response would be lost.
                    OutputStream.Flush();
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка обработки HTTP запроса", e);
            }
        }

        /// <summary>
        /// Заголовок успешного ответа
        /// </summary>
        public void WriteSuccess(StreamWriter output)
        {
            // HTTP requires CRLF line endings whatever the platform's default NewLine is.
            output.NewLine = "\r\n";
            output.WriteLine("HTTP/1.0 200 OK");
            output.WriteLine("Content-Type: application/json; charset=utf-8");
            output.WriteLine("Access-Control-Allow-Origin: *");
            output.WriteLine("Access-Control-Allow-Headers: Content-Type");
            output.WriteLine("Connection: close");
            // The empty line ends the headers.
            output.WriteLine("");
        }

        /// <summary>
        /// Читает строку запроса, заголовки и тело (по Content-Length) из потока
        /// </summary>
        internal static bool ReadRequest(Stream stream, out string method, out string url, out MemoryStream body)
        {
            method = null;
            url = null;
            body = new MemoryStream();
            var requestLine = ReadLine(stream);
            // "POST /sign HTTP/1.1" gives method "POST" and URL "/sign". The protocol version is
            // ignored.
            var tokens = requestLine?.Split(' ');
            if (tokens == null || tokens.Length < 2)
            {
                Log.Error("Некорректная строка запроса: " + requestLine);
                return false;
            }

            method = tokens[0];
            url = tokens[1];
            var contentLength = 0;
            string line;
            // Headers end at an empty line or at the end of the stream.
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                var separator = line.IndexOf(':');
                // An unparsable value sets contentLength to 0, and if the header repeats, the last
                // one wins. A negative length yields an empty body.
                if (separator > 0 && line.Substring(0, separator).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(line.Substring(separator + 1).Trim(), out contentLength);
            }

            var buffer = new byte[4096];
            // Reads in chunks of at most 4096 bytes. For example, Content-Length 10000 takes reads
            // of 4096, 4096 and 1808. If the peer closes early, the body is shorter than declared.
            while (body.Length < contentLength)
            {
                var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, contentLength - body.Length));
                if (read <= 0)
                    break;
                body.Write(buffer, 0, read);
            }

            // Rewound so the StreamReader starts at the first body byte.
            body.Position = 0;
            return true;
        }

        /// <summary>
        /// Reads one byte at a time, so no body bytes past the line are consumed. Every '\r' is
        /// dropped, not only one before '\n'. Returns null only when the stream ends with no bytes
        /// read; a final line without '\n' is still returned.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            var line = new MemoryStream();
            int next;
            while ((next = stream.ReadByte()) != -1 && next != '\n')
            {
                if (next != '\r')
                    line.WriteByte((byte)next);
            }

            return next == -1 && line.Length == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
        }
    }
}
