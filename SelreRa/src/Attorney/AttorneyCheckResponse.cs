using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelreRa.Attorney
{
    /// <summary>
    /// Answer of a power-of-attorney check, read from JSON by Newtonsoft.Json.
    /// </summary>
    public class AttorneyCheckResponse
    {
        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Holds the findings. It stays null when the JSON has no "protocol" field.
        /// </summary>
        [JsonProperty("protocol")]
        public List<AttorneyCheckProtocol> Protocol { get; set; }

    }

    public class AttorneyCheckProtocol
    {
        /// <summary>
        /// Filled from the "mnemonic" field.
        /// </summary>
        [JsonProperty("mnemonic")]
        public string ErrorCode { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("recommendation")]
        public string Recommendation { get; set; }

    }
}
