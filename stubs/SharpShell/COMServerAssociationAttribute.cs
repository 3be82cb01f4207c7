// Stand-in for SharpShell's COMServerAssociationAttribute (SharpShell is not served): the association a
// shell extension declares (Explorer reads it from the registration, which isn't made here).
using System;

namespace SharpShell.Attributes
{
    /// <summary>
    /// С какими объектами оболочки связано расширение
    /// </summary>
    public enum AssociationType
    {
        /// <summary>
        /// Все файлы
        /// </summary>
        AllFiles
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType)
        {
        }
    }
}
