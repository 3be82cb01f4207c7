using System;
using System.Collections.Concurrent;
using System.Xml;
using DownloadPlugin.Abstract;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Builds the registry skeleton from the downloaded list; the caller fills Tsl.Registry.CA
        /// afterwards.
        /// </summary>
        private dynamic BuildTslJson(XmlDocument doc)
        {
            dynamic registry = new JObject();
            registry.Tsl = new JObject();
            
            var caVersion = doc.SelectSingleNode("АккредитованныеУдостоверяющиеЦентры/Версия");
            registry.Tsl.ParentCaUrl = _registryManager.GetBaseUrl() + "TSLExt.1.0.xml";
            registry.Tsl.RegistryDate = DateTime.UtcNow.ToString(DateTimeFormat);
            // A missing version node yields an empty string rather than null, so the JSON field is
            // always present.
            registry.Tsl.TslId = caVersion != null ? caVersion.InnerText : "";

            var caDate = doc.SelectSingleNode("АккредитованныеУдостоверяющиеЦентры/Дата");
            registry.Tsl.TslDate = caDate != null ? caDate.InnerText : "";

            registry.Tsl.Registry = new JObject();
            // Starts empty.
            registry.Tsl.Registry.CA = new JArray();
            return registry;
        }
    }
}
