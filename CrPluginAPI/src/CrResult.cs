namespace CrPluginAPI
{
    /// <summary>
    /// Результат операции плагина: код (0 - успех), сообщение и данные
    /// </summary>
    public class CrResult
    {
        /// <summary>
        /// Success is a code rather than a flag: 0 (CrPluginConst.SUCCESS) means success, and any
        /// other value, such as -1, means failure. Callers compare it with 0.
        /// </summary>
        public sbyte Success { get; set; }

        public string Message { get; set; }

        public string Data { get; set; }

        public CrResult() : this(CrPluginConst.SUCCESS, string.Empty, string.Empty) { }

        public CrResult(sbyte success, string message) : this(success, message, string.Empty) { }

        public CrResult(sbyte success, string message, string data)
        {
            Success = success;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// This is used as a log line, so Message and Data appear exactly as they are.
        /// </summary>
        public override string ToString() => $"Success: {Success}, Message: {Message}, Data: {Data}";
    }

    public static class CrPluginConst
    {
        public const sbyte SUCCESS = 0;
        public const sbyte ERROR = -1;
    }

    public enum ErrorCode { ERROR_SUCCESS = 0 }
}
