using System;
using System.IO;
using System.Xml;

using DownloadPlugin.Abstract;
using DownloadPlugin.Entities;

using Newtonsoft.Json.Linq;

using log4net;

namespace DownloadPlugin.Implementation
{
	public partial class RegistryBuilder : IRegistryBuilder
	{
		/// <summary>
		/// Builds JSON entries for every child of certificate, saved under the folder derived from
		/// node's short name. Returns an empty array when that name is absent or converts to null.
		/// </summary>
		private JArray GetCertificates(XmlNode certificate, XmlNode node)
		{
			var cert = new JArray();
			var xNode = node.SelectSingleNode("КраткоеНазвание");
			string saveFolder = null;

			if (xNode != null)
			{
				saveFolder = ConvertSaveFolder(xNode.InnerText);
			}

			if (saveFolder == null)
			{
				return cert;
			}

			// A failure on one certificate is logged with its XML and skipped, so the rest are
			// still processed.
			foreach (XmlNode chText in certificate.ChildNodes)
			{
				try
				{
					dynamic r = ConvertCertToJson(chText);
					var file = SaveCertificate(chText, saveFolder);

					// Url is set and self-signed files signed only when saving returned a file
					// name.
					if (file != null)
					{
						r.Url = _registryManager.GetBaseUrl() + saveFolder + "/" + file;

						if (_registryManager != null && r.Selfsigned == 1)
						{
							var filePath = Path.Combine(saveFolder, file);
							_registryManager.SignFile(filePath, false);
						}
					}

					string message = string.Format("Добавлен сертификат {0}", r.Subject.ToString());
					Log.Info(message);

					if (_registryManager != null)
					{
						// The shared counter grows per certificate, giving progress across calls.
						_registryManager.DownloadedCertificateCount++;
						var infoMessage = string.Format("Загружено сертификатов {0} из {1}", _registryManager.DownloadedCertificateCount, _registryManager.AllCertificatesCount);
						Log.Info(infoMessage);
					}

					cert.Add(r);
				}
				catch (Exception ex)
				{
					Log.Error("Не удалось обработать сертификат: " + chText.InnerXml, ex);
				}
			}
			return cert;
		}
	}
}
