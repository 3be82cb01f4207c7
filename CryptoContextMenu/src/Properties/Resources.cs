using System.Drawing;

namespace CryptoContextMenu.Properties
{
    /// <summary>
    /// Ресурсы контекстного меню: значок пункта Crypto+DE (icon.png, встроен в сборку)
    /// </summary>
    internal class Resources
    {
        internal static Image icon =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CryptoContextMenu.Properties.icon.png"));
    }
}
