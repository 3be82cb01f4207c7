using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Abstract
{
    /// <summary>
    /// Построение реестра УЦ из TSL
    /// </summary>
    public interface IRegistryBuilder
    {
        /// <summary>
        /// Reads the TSL XML file at this path and returns the registry as JSON.
        /// </summary>
        JObject CreateRegistryFromTslXml(string tslXmlPath);

        JObject CreateRegistryIndex(JObject registry, string registryUrl, string tslUrl);

        JObject CreateNewRegistry(JObject registry);

        bool IsAborted();
    }
}
