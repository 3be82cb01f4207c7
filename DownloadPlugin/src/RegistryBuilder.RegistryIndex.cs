#region

using System;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using DownloadPlugin.Abstract;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace DownloadPlugin.Implementation
{
	public partial class RegistryBuilder : IRegistryBuilder
	{
        /// <summary>
        /// Builds an index record from a parsed registry. Returns null, never throws, if any lookup
        /// fails, e.g. a missing root or Tsl element makes the chained indexer dereference null.
        /// </summary>
        public JObject CreateRegistryIndex(JObject registry, string registryUrl, string tslUrl)
        {
            try
            {
                Log.InfoFormat("-----Формирование JSON для {0}-----", "RegistryIndex.xml");
                // Declared dynamic so that property assignments add JSON properties with those
                // names on the JObject.
                dynamic registryIndex = new JObject();
                registryIndex.RegistryIndex = new JObject();

                registryIndex.RegistryIndex.CheckConfigVersion = registry[RootElement]["CheckConfigVersion"];
                registryIndex.RegistryIndex.CheckConfigUrl = registry[RootElement]["CheckConfigUrl"];
                registryIndex.RegistryIndex.RegistryDate = registry[RootElement][TslElement]["RegistryDate"];
                // Addresses come from the caller, not the registry, so the record names where both
                // documents were fetched.
                registryIndex.RegistryIndex.RegistryUrl = registryUrl;
                registryIndex.RegistryIndex.TslId = registry[RootElement][TslElement]["TslId"];
                registryIndex.RegistryIndex.TslUrl = tslUrl;
                Log.InfoFormat("Получен JSON: {0}", registryIndex);

                Log.InfoFormat("-----Формирование JSON для {0} завершено-----", "RegistryIndex.xml");
                return registryIndex;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка при разборе JSON с реестром.", ex);
            }
            // Reached only after an exception has been logged.
            return null;
        }
	}
}
