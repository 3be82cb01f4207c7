namespace CrPluginAPI.Enums
{
    /// <summary>
    /// Kind of binary payload; the values are fixed, with Plugin as zero.
    /// </summary>
    public enum BinaryDataType
    {
        /// <summary>
        /// Плагин
        /// </summary>
        Plugin = 0x00000000,

        /// <summary>
        /// Подпись
        /// </summary>
        Signature = 0x00000001
    }
}
