using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using IStream = System.IO.Stream;

namespace SelreRa
{
	public class WebClient
	{
		public readonly string Url;
		public WebClient(string url)
		{
			Url = url;
		}

		public IStream Request(byte[] data, string contType)
		{
			CryptoLogger.Log.Debug("Совершается запрос по url : " + Url);
			var request = WebRequest.Create(Url);
			request.Method = "POST";
			request.ContentType = contType;
			// ContentLength must be set before GetRequestStream is called.
			request.ContentLength = data.Length;
			var reqStream = request.GetRequestStream();
			reqStream.Write(data, 0, data.Length);
			// The request stream must be closed before GetResponse, or the body is not fully sent.
			reqStream.Close();
			WebResponse response;
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex)
			{
				CryptoLogger.Log.Error("Ошибка при запросе по url " + Url, ex);
				// Rethrow keeps the original stack trace after logging.
				throw;
			}
			CryptoLogger.Log.Debug("Получен ответ от " + Url);
			var stream = response.GetResponseStream();
			// The caller owns the returned stream and must dispose it to release the connection.
			if (stream!=null)
				return new BufferedStream(stream);
			throw new InvalidOperationException("Не удалось получить ответ от сервера:"+Url);
		}


	}
}
