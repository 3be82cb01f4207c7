using System;
using DownloadPlugin.Abstract;
using log4net;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        public JObject CreateNewRegistry(JObject registry)
        {
            try
            {
                Log.InfoFormat("-----Формирование JSON для {0}-----", "Registry.2.0.xml");

                dynamic registryJson = new JObject();
                dynamic root = new JObject();

                registryJson.Root = root;
                // A missing element makes the indexer return null, so the next lookup throws and
                // the catch below handles it.
                root.RegistryDate = registry[RootElement][TslElement]["RegistryDate"];
                root.Registry = registry[RootElement][TslElement]["Registry"];
                root.CustomRegistry = new JObject();
                // This replaces the empty placeholder set just above. It reads the literal "Root"
                // key, not RootElement.
                registryJson.Root.CustomRegistry = registry["Root"]["CustomRegistry"];
                Log.DebugFormat("Получен JSON: {0}", registryJson);
                
                Log.InfoFormat("-----Формирование JSON для {0} завершено-----", "Registry.2.0.xml");
                return registryJson;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при разборе JSON с реестром.", e);
                // Any failure, including malformed or missing sections, yields null rather than a
                // partial document.
                return null;
            }
        }
    }
}
