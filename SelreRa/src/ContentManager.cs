using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using SelreRa.Securty;
using SelreRa.utils;
using log4net;
using static System.Text.Encoding;
using Convert = System.Convert;

namespace SelreRa
{
	internal static class ContentManager
	{
		/// <summary>
		/// Uses the CryptoLogger logger, so the level and appenders set by CryptoLogger.InitLog
		/// apply here too.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof (CryptoLogger));
		private const string Binary = "binary";

		/// <summary>
		/// Returns null for an empty url or on any failure; errors are logged, never thrown.
		/// </summary>
		public static byte[] GetContentByUrl(string url, string cookies)
		{
			byte[] bytes = null;
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			try
			{
				Log.DebugFormat("Получение данных по url : {0}", url);
				var request = WebRequest.Create(url) as HttpWebRequest;
				if (request != null)
				{
					request.Method = "POST";
					request.AllowAutoRedirect = true;
					request.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/536.5 (KHTML, like Gecko) YaBrowser/1.1.1084.5409 Chrome/19.1.1084.5409 Safari/536.5";
					if (!string.IsNullOrWhiteSpace(cookies))
					{
						request.CookieContainer = new CookieContainer();
						// "a=b; c=d" splits at ';' and then at the first '=', so values may
						// contain '='; pieces without '=' are skipped.
						var cs = cookies.Split(';');
						foreach (var c in cs)
						{
							var i = c.IndexOf("=", StringComparison.Ordinal);
							if (i != -1)
							{
								request.CookieContainer.Add(new Cookie(c.Substring(0, i).Trim(), c.Substring(i + 1).Trim(), "/", request.RequestUri.Host));
							}
						}
						if (request.RequestUri.Segments.Length > 1)
						{
							request.Referer = request.RequestUri.GetLeftPart(UriPartial.Authority) + @"/" + request.RequestUri.Segments[1];
						}
						else
						{
							request.Referer = request.RequestUri.OriginalString;
						}
					}
					// The POST is sent with an empty body.
					request.GetRequestStream().Write(new byte[0], 0, 0);
					request.GetRequestStream().Close();
					using (var ms = new MemoryStream())
					{
						using (var response = request.GetResponse() as HttpWebResponse)
						{
							if (response != null)
							{
								using (var stream = response.GetResponseStream())
								{
									if (stream != null) stream.CopyTo(ms);
								}
							}
						}
						bytes = ms.ToArray();
					}
				}
				Log.DebugFormat("Данные по url : {0} получены", url);
			}
			catch (Exception ex)
			{
				Log.Error("Ошибка при получении контента по URL " + url, ex);
			}
			return bytes;
		}

		/// <summary>
		/// Returns null when the file is missing. If decoding the text throws, the bytes read from
		/// the file are returned unchanged.
		/// </summary>
		public static byte[] ExtractSignatureBytesFromFile(string fileName)
		{
			Log.DebugFormat("Получение контента из файла '{0}'", fileName);
			byte[] bytes = null;
			if ((fileName != null) && File.Exists(fileName))
			{
				string type;
				try
				{
					bytes = File.ReadAllBytes(fileName);
					type = Binary;
				}
				catch (Exception)
				{
					type = Binary;
				}
				Log.InfoFormat("Контент ({1}) из файла '{0}' получен", fileName, type);
				Log.Info("Производится попытка декодирование контента.");
				try
				{
					bytes = X509Utils.CryptStringToBinary(UTF8.GetString(bytes));
				}
				catch (Exception)
				{
					Log.Info("Контент не является контентом в формате base64.");
				}
			}
			else
			{
				Log.WarnFormat("Контент из файла '{0}' не был получен, поскольку файла не существует", fileName);
			}
			return bytes;
		}

		/// <summary>
		/// For each extension in order, tries "dir\doc.pdf" + ".sig" first, then (when
		/// searchForEncrypted and the content file exists) "dir\doc.sig". The first hit wins, so
		/// extension order sets priority.
		/// </summary>
		public static void SearchSignature(string contentFileName, string[] exts, bool searchForEncrypted, out byte[] bSign, out string signFileName)
		{
			Log.Info("Выполняется поиск файла с ЭП");
			bSign = null;
			signFileName = null;
			if (contentFileName == null)
			{
				return;
			}
			Log.DebugFormat("Поиск файла ЭП для контента '{0}'", contentFileName);
			foreach (var ext in exts)
			{
				if (File.Exists(contentFileName + ext))
				{
					signFileName = contentFileName + ext;
					Log.InfoFormat("Найден файл ЭП : '{0}'", signFileName);
					bSign = ExtractSignatureBytesFromFile(signFileName);
					break;
				}
				if (File.Exists(contentFileName) && searchForEncrypted)
				{
					var path = Path.GetDirectoryName(contentFileName);
					if (path != null)
					{
						var pathSignNameWoExt = Path.Combine(path, Path.GetFileNameWithoutExtension(contentFileName));
						if (File.Exists(pathSignNameWoExt + ext))
						{
							signFileName = pathSignNameWoExt + ext;
							Log.InfoFormat("Найден файл ЭП : '{0}'", signFileName);
							bSign = ExtractSignatureBytesFromFile(signFileName);
							break;
						}
					}
				}
			}
			if (bSign == null)
			{
				Log.InfoFormat("Файл ЭП для '{0}' не был найден. Получение контента завершено", contentFileName);
			}
		}

		/// <summary>
		/// For "C:\x\report.pdf.enc" the target is "C:\x\report.pdf" and the dialog filter uses
		/// ".pdf". Returns null when nothing was written.
		/// </summary>
		internal static string SaveDecryptedFile(string rawString, byte[] bytes, out string oldName)
		{
			oldName = null;
			string filter;
			var fName = Path.GetFileNameWithoutExtension(rawString);
			var extension = Path.GetExtension(fName);
			if (!string.IsNullOrWhiteSpace(extension))
			{
				filter = string.Format("Файл (*{0})|*{0}|Файл (*.*)|*.*", extension);
			}
			else
			{
				filter = "Все файлы (*.*)|*.*";
			}
			var baseDirName = Path.GetDirectoryName(rawString);
			if (baseDirName != null && fName != null)
			{
				fName = Path.Combine(baseDirName, fName);
			}
			if (string.IsNullOrWhiteSpace(fName))
			{
				throw new Exception("Ошибка при сохранении расшифрованного файла : Пустое имя файла");
			}
			// oldName is set only when the target already exists; the save below then goes to the
			// temp-dir rewrite or the dialog.
			if (File.Exists(fName))
			{
				oldName = fName;
				Log.WarnFormat("Файл {0} уже существует! Будет сохранена копия файла", fName);
				MessageBox.Show(string.Format("Файл {0} уже существует! Будет сохранена копия файла", fName), @"Сохранение копии файла");
			}
			if (SaveFileOnDisk(bytes, ref fName, filter, "Сохранение расшифрованного файла", false, false))
			{
				Log.InfoFormat("Расшифрование успешно завершено, выходной файл: {0}", fName);
			}
			else
			{
				Log.WarnFormat("Расшифрование успешно завершено, но пользователь отказался от формирования выходного файла ({0})", fName);
				fName = null;
			}
			return fName;
		}

		/// <summary>
		/// Tried in order: direct write, temp-dir rewrite, write over an existing file when append
		/// is set, then the save dialog. Empty content is refused with a message box.
		/// </summary>
		internal static bool SaveFileOnDisk(string filter, string windowTitle, string ext, byte[] content, ref string fileName, bool isBase64, bool append, bool showDialog)
		{
			var logStringBuilder = new StringBuilder();
			logStringBuilder.AppendLine("Сохранение контента.");
			logStringBuilder.AppendLine($"Фильтр:{filter}");
			if (ext != null)
			{
				logStringBuilder.AppendLine($"Расширение по умолчанию:{ext}");
			}
			if (fileName != null)
			{
				logStringBuilder.AppendLine($"Имя файла:{fileName}");
			}
			logStringBuilder.AppendLine($"Кодировать в base64:{isBase64}");
			logStringBuilder.AppendLine($"Дописывать в имеющийся файл:{append}");
			Log.Info(logStringBuilder.ToString());
			if (content == null || content.Length == 0)
			{
				Log.Error("Невозможно сохранить пустой контент!");
				MessageBox.Show("Невозможно сохранить пустой контент!", string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			var base64String = Convert.ToBase64String(content);
			// Direct write only when a name is given, the file does not exist yet and no dialog is
			// wanted.
			if (!string.IsNullOrWhiteSpace(fileName) && !File.Exists(fileName) && !showDialog)
			{
				return DirectSaveFileOnDisk(content, fileName, isBase64, base64String);
			}
			if (!showDialog && RewriteTempFile(content, fileName))
			{
				return true;
			}
			// With append set, an existing file is replaced by the whole content; nothing is added
			// to its end.
			if (AppendNewSign(content, fileName, isBase64, append, base64String))
			{
				return true;
			}
			if (!SelreRaUiUtil.ShowSaveDialog(filter, windowTitle, ext, ref fileName))
			{
				return false;
			}
			try
			{
				// The dialog path writes the raw bytes regardless of isBase64.
				File.WriteAllBytes(fileName, content);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Ошибка при сохранении файла {0}.", fileName);
				Log.Error(ex);
				return false;
			}
			return true;
		}

		private static bool AppendNewSign(byte[] content, string fileName, bool isBase64, bool append, string base64String)
		{
			if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) || !append)
			{
				return false;
			}
			Log.InfoFormat("Производится добавление ЭП в файл {0}", fileName);
			var byte2write = content;
			try
			{
				if (isBase64)
				{
					byte2write = UTF8.GetBytes(base64String);
				}
				File.WriteAllBytes(fileName, byte2write);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Ошибка при сохранении файла {0}.", fileName);
				Log.Error(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only for files lying directly in the temp folder. GetTempPath ends with '\', so
		/// "C:\Temp" + "\" matches "C:\Temp\". The comparison is case-sensitive, and subfolders do
		/// not match.
		/// </summary>
		private static bool RewriteTempFile(byte[] content, string fileName)
		{
			string path2 = fileName != null ? Path.GetDirectoryName(fileName) : null;
			string tempDir = Path.GetTempPath();
			if (string.IsNullOrWhiteSpace(fileName) || !tempDir.Equals(path2 + "\\"))
			{
				return false;
			}
			try
			{
				File.WriteAllBytes(fileName, content);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Ошибка при сохранении файла {0}.", fileName);
				Log.Error(ex);
				return false;
			}
			return true;
		}

		private static bool DirectSaveFileOnDisk(byte[] content, string fileName, bool isBase64, string base64String)
		{
			if (isBase64)
			{
				var s = base64String;
				// If IsBase64 rejects the text, the raw bytes are written instead.
				if (SelreRaUtils.IsBase64(s))
				{
					try
					{
						File.WriteAllBytes(fileName, UTF8.GetBytes(s));
					}
					catch (Exception ex)
					{
						Log.ErrorFormat("Ошибка при сохранении файла {0}.", fileName);
						Log.Error(ex);
						return false;
					}
					return true;
				}
			}
			try
			{
				File.WriteAllBytes(fileName, content);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Ошибка при сохранении файла {0}.", fileName);
				Log.Error(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Never shows the dialog first and sets no default extension.
		/// </summary>
		internal static bool SaveFileOnDisk(byte[] content, ref string fileName, string filter, string title, bool isBase64, bool append)
		{
			if (string.IsNullOrWhiteSpace(title))
			{
				title = "Сохранение файла";
			}
			return SaveFileOnDisk(filter, title, null, content, ref fileName, isBase64, append, false);
		}

		/// <summary>
		/// contentType 0 means base64 data, 1 a base64-encoded URL, 2 a base64-encoded file path.
		/// Any other value yields an empty array. Returns null only for blank content or when the
		/// URL fetch returns null.
		/// </summary>
		internal static byte[] LoadData(string content, int contentType, out SelreRaResult selreRaResult, string cookies, bool decode)
		{
			var bData = new byte[0];
			selreRaResult = null;
			if (string.IsNullOrWhiteSpace(content))
			{
				Log.Warn("Для получения контента на вход была подана пустая строка, операция невозможна.");
				return null;
			}
			switch (contentType)
			{
				case 0:
					Log.Info("Выполняется преобразование данных из base64.");
					try
					{
						bData = Convert.FromBase64String(content);
					}
					catch (Exception ex)
					{
						Log.Error("Ошибка при преобразовании данных исходного контента.", ex);
					}
					break;
				case 1:
					{
						Log.Info("Выполняется получение url адреса.");
						string url;
						try
						{
							url = UTF8.GetString(Convert.FromBase64String(content));
						}
						catch (Exception ex)
						{
							Log.Error("Ошибка при преобразовании данных исходного контента.", ex);
							break;
						}
						bData = GetContentByUrl(url, cookies);
						break;
					}
				case 2:
					{
						Log.Info("Выполняется получение расположения файла.");
						string fileName;
						try
						{
							fileName = UTF8.GetString(Convert.FromBase64String(content));
						}
						catch (Exception ex)
						{
							Log.Error("Ошибка при преобразовании данных исходного контента.", ex);
							break;
						}
						if (string.IsNullOrEmpty(fileName))
						{
							// File errors set selreRaResult and return the empty array before any
							// decoding.
							selreRaResult = new SelreRaResult(ResultType.Error,
								"Невозможно проверить существование файла.", string.Empty);
							return bData;
						}
						if (!File.Exists(fileName))
						{
							selreRaResult = new SelreRaResult(ResultType.Error,
								string.Format("Файл {0} не существует.", fileName), string.Empty);
							return bData;
						}
						try
						{
							bData = File.ReadAllBytes(fileName);
						}
						catch (Exception ex)
						{
							selreRaResult = new SelreRaResult(ResultType.Error,
								string.Format("Возникла ошибка при считывании файла {0}.", fileName), ex.Message);
							return bData;
						}
						break;
					}
			}
			// Runs even when loading failed. If decoding throws, bData keeps its previous value.
			if (decode)
			{
				Log.Info("Необходимо произвести декодирование контента.");
				try
				{
					bData = X509Utils.CryptStringToBinary(UTF8.GetString(bData));
				}
				catch (Exception)
				{
					Log.Info("Контент не является контентом в формате base64.");
				}
			}
			Log.Info("Данные успешно получены.");
			return bData;
		}

		/// <summary>
		/// When content is a file (type 2), a signature not yet loaded is searched next to it and
		/// bSign is filled. Otherwise a signature given as a path (type 2) is used.
		/// </summary>
		internal static string GetSignFileName(string[] signExts, string content, int contentType, string signature, int signatureType, bool searchFile, bool searchForEncrypted,
															ref byte[] bSign, byte[] bContent)
		{
			string signFileName = null;
			string contentFile = null;
			if ((contentType == 2) & (bSign == null) & searchFile & (bContent != null) & (content != null))
			{
				try
				{
					contentFile = UTF8.GetString(Convert.FromBase64String(content));
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
				SearchSignature(contentFile, signExts, searchForEncrypted, out bSign, out signFileName);
			}
			if (string.IsNullOrWhiteSpace(signFileName) & (signatureType == 2) & (signature != null))
			{
				try
				{
					signFileName = UTF8.GetString(Convert.FromBase64String(signature));
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
				return signFileName;
			}
			// Derive the name from the content path. A path already ending in a signature
			// extension is itself the signature file. Otherwise "a.pdf" with ".sig" first gives
			// "a.pdf.sig". signExts must be non-empty.
			if (!string.IsNullOrEmpty(signFileName) || contentType != 2)
			{
				return signFileName;
			}
			// Decoded again because the search branch above may not have run.
			try
			{
				contentFile = UTF8.GetString(Convert.FromBase64String(content));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
			if (contentFile == null)
			{
				return signFileName;
			}
			if (signExts.Any(ext => contentFile.EndsWith(ext)))
			{
				return contentFile;
			}
			signFileName = contentFile + signExts[0];
			return signFileName;
		}
	}
}
