using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TlsPlugin
{
	/// <summary>
	/// One saved tunnel entry. Ports are kept as strings, so nothing here checks that they are
	/// numeric.
	/// </summary>
	public class TunnelParam
	{
		public string ConnectHost
		{
			get;
			set;
		}

		public string ConnectPort
		{
			get;
			set;
		}

		public string AcceptPort
		{
			get;
			set;
		}

		public string CertificateThumbprint
		{
			get;
			set;
		}

		public string CertificateInfo
		{
			get;
			set;
		}

		/// <summary>
		/// Expects a JSON array with snake_case keys, such as connect_host. A null or "null" input
		/// gives null, not an empty list.
		/// </summary>
		public static List<TunnelParam> ParseSettings(string defaultSiteSettings)
        {
            var contractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() };
            return JsonConvert.DeserializeObject<List<TunnelParam>>(defaultSiteSettings, new JsonSerializerSettings { ContractResolver = contractResolver });
        }

        /// <summary>
        /// Writes the same snake_case shape that ParseSettings reads, indented, so a saved value
        /// round-trips.
        /// </summary>
        public static string ToJson(IEnumerable<TunnelParam> tunnelParams)
		{
            var contractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() };
            var tunnels = tunnelParams.Select(urlRule => urlRule).ToArray();
			var res = JsonConvert.SerializeObject(tunnels, new JsonSerializerSettings { ContractResolver = contractResolver, Formatting = Formatting.Indented });
			return res;
		}
	}
}
