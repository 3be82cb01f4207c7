namespace CrPluginAPI.Implementation
{
    /// <summary>
    /// Plain property bag; property names mirror the CryptoParamsConst keys, but nothing here
    /// converts between them or checks values.
    /// </summary>
    public class ContentItem
    {
        #region Constructor
        public ContentItem() { }
        #endregion

        #region Properties
        public string Content { get; set; }
        public int ContentType { get; set; }
        public string Signature { get; set; }
        public int SignatureType { get; set; }
        public string ContentTitle { get; set; }
        public string ContentDescription { get; set; }
        public string ContentExtension { get; set; }
        public string MchdUid { get; set; }
        public string MchdDocType { get; set; }
        public string SignatureNumber { get; set; }
        #endregion
    }
}
