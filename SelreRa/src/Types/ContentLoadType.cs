namespace SelreRa.utils
{
    /// <summary>Значения ContentType моделей (int).</summary>
    public static class ContentLoadType
    {
        /// <summary>
        /// Plain int constants rather than an enum, so a model's int ContentType can be compared
        /// with them directly. Changing a value changes how existing ints are read.
        /// </summary>
        public const int LocalA = 0;
        public const int UrlGetWebRequest = 1;
        public const int FileOnDiskF = 2;
    }
}
