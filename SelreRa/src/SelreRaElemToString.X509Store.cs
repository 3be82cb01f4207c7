using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreRa
{
    // Generate JSON objects for elements
    public static partial class SelreRaElemToString
    {

        // stores
        public static JObject X509StoreToString(IX509Store store)
        {
            // Built as dynamic so the "certificates" property can be assigned and appended without
            // explicit JToken casts.
            dynamic jo = new JObject();
            jo.certificates = new JArray();

            // empty objects
            if (store.GetMatches(null).Count == 0)
            {
                // An empty store still yields a "certificates" key holding an empty array.
                return jo;
            }

            // valid objects
            foreach (X509Certificate cert in store.GetMatches(null))
            {
                // Each entry is whatever CertificateToJson returns, in the store's match order.
                jo.certificates.Add(CertificateToJson(cert));
            }

            return jo;
        }
    }
}
