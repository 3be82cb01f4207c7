using CrPluginAPI;
using CrPluginAPI.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static CrPluginAPI.CrPlugin;

namespace CryptoFile.FileService
{
    public class FileServiceSetting
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Enums are stored by name rather than number, so the JSON keeps working if enum values
        /// are renumbered.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SelreRaOperationEnum Operation { get; set; }

        public string InputPath { get; set; }

        public string OutputPath { get; set; }

        public string ErrorPath { get; set; }

        /// <summary>
        /// Null values are omitted from the JSON, so a task without ShowWindow or VerifyResultType
        /// stores no key for them.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowWindow { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public VerifyResultType? VerifyResultType { get; set; }

        public override string ToString()
        {
            return $"Enabled: {Enabled}, Operation: {EnumHelper.GetEnumDescription(Operation)}," +
                   $" InputPath: {InputPath}, OutputPath: {OutputPath}, ErrorPath: {ErrorPath}," +
                   $" ShowWindow: {ShowWindow}, VerifyResultType: {VerifyResultType}";
        }
    }
}
