using System.ComponentModel;
using DownloadPlugin.Abstract;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        /// <summary>
        /// Callback signatures, likely marshalled to the UI thread via Control.Invoke.
        /// </summary>
        delegate void CountSetter(int count);
        delegate void TextAppender(string text);
        delegate void ProgressAppender();

        /// <summary>
        /// The Description attribute holds the display text for each category of additional files.
        /// </summary>
        private enum DataType
        {
            [Description("Дополнительные сертификаты")]
            AdditionalCaCertificates = 0,
            [Description("Дополнительные crl")]
            AdditionalCaCrls = 1,
        }
    }
}
