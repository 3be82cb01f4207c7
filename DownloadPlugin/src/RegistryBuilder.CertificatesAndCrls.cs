using System.Linq;
using System.Xml;
using DownloadPlugin.Abstract;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation;

/// <summary>
/// Реализация IRegistryBuilder.
/// </summary>
public partial class RegistryBuilder : IRegistryBuilder
{
    /// <summary>
    /// Добавляет сертификаты и списки отзыва УЦ в объектное представление реестра.
    /// </summary>
    /// <param name="caNode">Корневой xml-узел УЦ.</param>
    /// <param name="rootJson">Объектное представление реестра.</param>
    private void GetCertificatesAndCrls(XmlNode caNode, dynamic rootJson)
    {
        var certStatus = caNode.SelectSingleNode("СтатусАккредитации/Статус");
        if (_registryManager.IgnoredList != null &&
            _registryManager.IgnoredList.Count > 0)
        {
            var registryNumber = caNode.SelectSingleNode("РеестровыйНомер");
            if (registryNumber != null && _registryManager.IgnoredList.Contains(registryNumber.InnerText))
            {
                OnProgressAppend();
                return;
            }
        }

        // Only an exact, case-sensitive match of the status text counts as active. An authority
        // with no status node is treated as active and processed.
        if (certStatus != null && string.CompareOrdinal("Действует", certStatus.InnerText) != 0)
        {
            var shortName = caNode.SelectSingleNode("КраткоеНазвание");
            if (shortName != null)
            {
                Log.InfoFormat("УЦ {0} будет проигнорирован.", shortName.InnerText);
            }

            // An inactive authority still reports progress, so the progress count advances once
            // per authority whichever path it takes.
            _registryManager.IgneoredCaCount++;
            OnProgressAppend();
            return;
        }

        var certs = caNode.SelectNodes("ПрограммноАппаратныеКомплексы/ПрограммноАппаратныйКомплекс/КлючиУполномоченныхЛиц/Ключ/Сертификаты");
        var ca = caNode.SelectSingleNode("КраткоеНазвание");

        // The entry is built apart from the registry and joined to it only at the end, so early
        // returns leave the registry untouched.
        dynamic root = new JObject();
        root.CA = new JObject();
        if (ca != null)
        {
            root.CA.CAShortName = ca.InnerText;
        }

        root.CA.Certificates = new JObject();
        // The array is created even when no certificates are found, so such an entry carries an
        // empty list.
        root.CA.Certificates.Certificate = new JArray();

        if (certs != null)
        {
            var tmpNode = caNode;
            // Each certificate node can yield several certificates, which are flattened into one
            // list.
            var data = certs.Cast<XmlNode>().Select(cert => GetCertificates(cert, tmpNode)).SelectMany(certData => certData).ToList();
            foreach (var certData in data)
            {
                root.CA.Certificates.Certificate.Add(certData);
            }
        }

        string? saveFolder = null;
        if (ca != null)
        {
            // Without a short name there is no save folder, so revocation lists are not fetched.
            saveFolder = ConvertSaveFolder(ca.InnerText);
        }

        if (saveFolder != null && GetCrls(caNode, root, saveFolder.Trim()))
        {
            return;
        }

        lock ((object)rootJson) rootJson.Tsl.Registry.CA.Add(root.CA);
        OnProgressAppend();
    }
}
