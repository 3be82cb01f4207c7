using SelreRa.utils;
using Newtonsoft.Json.Linq;

namespace SelreRa.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Extension form of SelreRaUtils.ResultToJson.
        /// </summary>
        public static JObject ResultToJson(this SelreRaResult result) => SelreRaUtils.ResultToJson(result);
    }
}
