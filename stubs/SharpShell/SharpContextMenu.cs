// Stand-in for SharpShell's SharpContextMenu (SharpShell is not served). In SharpShell, Explorer calls
// IShellExtInit.Initialize with the selected items and IContextMenu.QueryContextMenu to get the menu; here
// the same two steps are public methods that Explorer's stand-in (ContextMenuExample) calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.SharpContextMenu
{
    /// <summary>
    /// Основа контекстного меню оболочки: выбранные файлы и построение меню
    /// </summary>
    public abstract class SharpContextMenu
    {
        private List<string> _selectedItemPaths = new List<string>();

        /// <summary>
        /// Пути выбранных в проводнике файлов
        /// </summary>
        protected IEnumerable<string> SelectedItemPaths => _selectedItemPaths;

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// Проводник передаёт выбранные файлы (IShellExtInit.Initialize)
        /// </summary>
        public void Initialize(IEnumerable<string> selectedItemPaths)
        {
            _selectedItemPaths = selectedItemPaths.ToList();
        }

        /// <summary>
        /// Проводник запрашивает меню (IContextMenu.QueryContextMenu): null, если расширение его не показывает
        /// </summary>
        public ContextMenuStrip QueryContextMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
