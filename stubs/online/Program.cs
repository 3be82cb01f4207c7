// STAND-IN for the online services the signing code calls (not reachable here): one HTTP server on 127.0.0.1 with
// the time-stamp authority at /tsp (TsaService.cs), the OCSP responder at /ocsp (OcspService.cs) and the
// power-of-attorney check service at /api/v1/power-attorney/check (AttorneyService.cs).
// Usage: mono OnlineServices.exe <test PKI folder> <port> [attorney registry .json]
// The PKI folder is the one of stubs/testpki/make-test-pki.sh after stubs/online/make-online-pki.sh: the CA's key and
// database (ca.crt, index.txt), the time-stamp authority's and the OCSP responder's certificates and keys.
using System;
using System.IO;
using System.Net;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;

namespace OnlineServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var pki = args[0];
            var tsa = new TsaService(ReadCert(Path.Combine(pki, "tsa.pem")), ReadKey(Path.Combine(pki, "tsa.key")),
                ReadCert(Path.Combine(pki, "ca.crt")));
            var ocsp = new OcspService(ReadCert(Path.Combine(pki, "ca.crt")), ReadCert(Path.Combine(pki, "responder.pem")),
                ReadKey(Path.Combine(pki, "responder.key")), Path.Combine(pki, "index.txt"));
            var attorney = new AttorneyService(args.Length > 2 ? args[2] : Path.Combine(pki, "attorneys.json"));

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[1]}/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[1]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    byte[] body;
                    using (var ms = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(ms);
                        body = ms.ToArray();
                    }
                    var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                    if (path == "/tsp")
                        Reply(context, "application/timestamp-reply", tsa.Answer(body));
                    else if (path == "/ocsp")
                        Reply(context, "application/ocsp-response", ocsp.Answer(body));
                    else if (path == "/api/v1/power-attorney/check")
                        Reply(context, "application/json", Encoding.UTF8.GetBytes(attorney.Answer(Encoding.UTF8.GetString(body))));
                    else
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                    Console.WriteLine(context.Request.HttpMethod + " " + path);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                }
            }
        }

        private static void Reply(HttpListenerContext context, string type, byte[] data)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private static X509Certificate ReadCert(string path)
        {
            using (var reader = File.OpenText(path))
                return (X509Certificate)new PemReader(reader).ReadObject();
        }

        private static AsymmetricKeyParameter ReadKey(string path)
        {
            using (var reader = File.OpenText(path))
            {
                var key = new PemReader(reader).ReadObject();
                return key is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)key;
            }
        }
    }
}
