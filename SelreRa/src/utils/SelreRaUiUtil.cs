using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using SelreRa.SelreRaTypes;

namespace SelreRa.utils
{
    /// <summary>
    /// Tree renderer that hides tree lines for a lone row without counter-signatures and moves its
    /// checkbox into the icon position.
    /// </summary>
    internal class CertTreeRenderer : BrightIdeasSoftware.TreeListView.TreeRenderer
    {
        private const int SPACE_IN_CELL = 10;
        private const int DEFAULT_WIDTH_TREE_ROW = 36;
        private const int TREE_CHECKBOX_WIDTH = 23;
        private const int TREE_LEFT_OFFSET = 3;

        protected override void DrawLines(Graphics g, Rectangle r, Pen p, BrightIdeasSoftware.TreeListView.Branch br,
            int glyphMidVertical)
        {
            var treeSign = RowObject as TreeSign;

            if (treeSign == null)
            {
                base.DrawLines(g, r, p, br, glyphMidVertical);
                return;
            }

            // Если лист является единственным в списке подписей, скрываем линии дерева
            if (TreeListView.Items.Count == 1)
            {
                // Если данный подписи нет соподписантов, не отображаем линии дерева
                if (treeSign.CoSigns == null || !treeSign.CoSigns.Any())
                {
                    return;
                }
            }

            r = ApplyCellPadding(r);

            base.DrawLines(g, r, p, br, glyphMidVertical);

            if (br.CanExpand && br.IsExpanded)
            {
                var glyphRect = r;
                // Draws an elbow from the expanded glyph down to the row's bottom, linking the
                // parent to its first child row.
                glyphRect.Width = PIXELS_PER_LEVEL;
                var horzLineLength = PIXELS_PER_LEVEL / 2;
                var horzStart = glyphRect.Right;

                int bottomX;
                bottomX = horzStart + horzLineLength;

                g.DrawLine(p, glyphRect.Right, glyphMidVertical, bottomX, glyphMidVertical);
                g.DrawLine(p, bottomX, glyphMidVertical, bottomX, r.Bottom);
            }
        }

        protected override void DrawImageAndText(Graphics g, Rectangle r)
        {
            var treeSign = RowObject as TreeSign;

            if (treeSign == null)
            {
                base.DrawImageAndText(g, r);
                return;
            }

            // Если лист является единственным в списке подписей, смещаем чекбокс на место иконки
            if (TreeListView.Items.Count == 1)
            {
                // Если нет соподписантов, то это привязанный сертификат, смещаем чекбокс на место иконки
                if (treeSign.CoSigns == null || !treeSign.CoSigns.Any())
                {
                    // Same left shift as in HandleHitTest and resizeTreeColumn; all three must
                    // change together or clicks miss the drawn checkbox.
                    r.X = TREE_LEFT_OFFSET;
                }
            }

            var width = DrawImage(g, r, GetImageSelector());
            r.X += width;
            r.Width -= width;
            DrawText(g, r, GetText());

            // If this cell has a checkbox, draw it
            if (!treeSign.IsCoSign && ListView.CheckBoxes && ColumnIsPrimary)
            {
                r.Offset(SPACE_IN_CELL, 0);
                // 6 pixels of spacing after the checkbox.
                width = DrawCheckBox(g, r) + 6;
                r.X += width;
                r.Width -= width;
            }
        }

        private bool ColumnIsPrimary => Column != null && Column.Index == 0;

        protected override void HandleHitTest(Graphics g, BrightIdeasSoftware.OlvListViewHitTestInfo hti, int x, int y)
        {
            var treeSign = RowObject as TreeSign;

            if (treeSign == null)
            {
                hti.HitTestLocation = BrightIdeasSoftware.HitTestLocation.Nothing;
                return;
            }

            // The hit areas here must mirror the layout in DrawImageAndText: image, then a
            // SPACE_IN_CELL gap, then the checkbox.
            var branch = Branch;
            var indent = this.CalculateImageWidth(g, GetImageSelector());
            var imageRect = ApplyCellPadding(Bounds);
            imageRect.Offset(branch.Level * BrightIdeasSoftware.TreeListView.TreeRenderer.PIXELS_PER_LEVEL, 0);
            imageRect.Width = indent;

            if (TreeListView.Items.Count == 1)
            {
                if (treeSign.CoSigns == null || !treeSign.CoSigns.Any())
                {
                    imageRect.X = TREE_LEFT_OFFSET;
                }
            }

            var checkBoxHitPoint = imageRect.X;

            if (imageRect.Contains(x, y))
            {
                hti.HitTestLocation = BrightIdeasSoftware.HitTestLocation.Image;
            }
            else
            {
                // Check to see if the hit point is actually in the checkbox
                imageRect.Offset(indent + SPACE_IN_CELL, 0);
                imageRect.Width = CalculateCheckBoxSize(g).Width;

                if (imageRect.Contains(x, y))
                    hti.HitTestLocation = BrightIdeasSoftware.HitTestLocation.CheckBox;
                else
                {
                    // Points left of the image (the tree glyph area) go to the base handling so
                    // expand and collapse still work; everything else is text.
                    if (checkBoxHitPoint > x)
                        base.HandleHitTest(g, hti, x, y);
                    else
                        hti.HitTestLocation = BrightIdeasSoftware.HitTestLocation.Text;
                }
            }
        }

        private BrightIdeasSoftware.TreeListView.Branch Branch => TreeListView.TreeModel.GetBranch(RowObject);


        /// <summary>
        /// Any value other than Failed or Success shows "-".
        /// </summary>
        public static char getStatusSymbol(int status)
        {
            switch (status)
            {
                case (int)VerifyStatus.Undefined:
                    return '-'; // (-) progress, none result
                case (int)VerifyStatus.Failed:
                    return '✗'; // (x) fail
                case (int)VerifyStatus.Success:
                    return '✓'; // (v) success
                default:
                    return '-';
            }
        }

        public static void resizeTreeColumn(BrightIdeasSoftware.TreeListView signTable, log4net.ILog log = null)
        {
            // Изменяем ширину левой колонки таблицы подписей по максимальному уровню вложенности
            var treeLevel = 0;

            // Only expanded objects are counted, so the width tracks the deepest visible level and
            // must be recalculated after expand or collapse.
            foreach (var item in signTable.ExpandedObjects)
            {
                try
                {
                    var level = signTable.TreeModel.GetBranch(item).Level;

                    if (treeLevel < level)
                    {
                        treeLevel = level;
                    }
                }
                catch (Exception e)
                {
                    if (log != null)
                    {
                        // A failed branch lookup is logged and skipped, so one bad item does not
                        // stop the resize.
                        log.Error(e.Message);
                    }
                }
            }

            var newColumnWidth = PIXELS_PER_LEVEL * treeLevel;
            // Keeps at least room for a checkbox when the tree is flat (level 0 gives width 0).
            newColumnWidth = newColumnWidth < TREE_CHECKBOX_WIDTH && signTable.CheckBoxes
                ? TREE_CHECKBOX_WIDTH
                : newColumnWidth;

            var listItems = BrightIdeasSoftware.ObjectListView.EnumerableToArray(signTable.Objects, false);

            // Если в списке подписей только 1 лист, смещаем чекбокс на место иконки
            if (listItems != null && listItems.Count == 1)
            {
                var treeSigns = listItems[0] as TreeSign;

                // Если для данной подписи нет соподписантов, то это привязанный сертификат, смещаем чекбокс на место иконки
                if (treeSigns != null)
                {
                    if (treeSigns.CoSigns == null || treeSigns.CoSigns.Count == 0)
                    {
                        // Matches the checkbox shift in the renderer: removes one level of indent
                        // and adds the small left offset.
                        newColumnWidth += TREE_LEFT_OFFSET - PIXELS_PER_LEVEL;
                    }
                }
            }

            // With PIXELS_PER_LEVEL as L and deepest level 2, the width is 36 + 2L.
            signTable.AllColumns[0].Width = DEFAULT_WIDTH_TREE_ROW + newColumnWidth;
        }
    }

    public static class SelreRaUiUtil
    {
        /// <summary>
        /// Returns false on cancel and leaves fileName unchanged; on OK fileName holds the chosen
        /// full path.
        /// </summary>
        public static bool ShowSaveDialog(string filter, string title, string defaultExt, ref string fileName)
        {
            // Получаем расширение из переданного имени файла, если расширение по умолчанию не определено
            if (string.IsNullOrWhiteSpace(defaultExt))
            {
                // GetExtension includes the dot, so the appended extension below keeps its dot.
                defaultExt = Path.GetExtension(fileName);
            }

            using (var sd = new SaveFileDialog
            {
                Filter = filter,
                Title = title,
                DefaultExt = defaultExt,
                AddExtension = true,
                SupportMultiDottedExtensions = true
            })
            {
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    sd.FileName = Path.GetFileName(fileName);
                    // GetDirectoryName is empty for a bare file name, which leaves the dialog on
                    // its default folder.
                    sd.InitialDirectory = Path.GetDirectoryName(fileName);
                }

                if (StaShowDialog(sd) != DialogResult.OK)
                {
                    return false;
                }

                fileName = sd.FileName;
            }

            // Appends the extension when the chosen name does not end with it, even if the user
            // typed another one.
            if (defaultExt != null && !fileName.EndsWith(defaultExt, StringComparison.OrdinalIgnoreCase))
            {
                fileName += defaultExt;
            }

            return true;
        }
        
        /// <summary>
        /// Функция для корректного отображения окна выбора файла из сервиса чтения
        /// </summary>
        /// <param name="dialog">Окно выбора файла. В таком формате, потому что окна для выбора и сохранения файла, потомки данного класса.</param>
        private static DialogResult StaShowDialog(FileDialog dialog)
        {
            //С Windows клиентом, окна для выбора файла отображались с задержкой и проваливались под основное окно.
            //Данный код работает корректно.
            var state = new DialogState { Dialog = dialog };
            
            // The dialog runs on a new STA thread because Windows Forms file dialogs need a
            // single-threaded apartment; Join blocks the caller until the dialog closes.
            var t = new Thread(state.ThreadProcShowDialog);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();

            return state.Result;
        }
        
        public static void ShowCert(X509Certificate2 cert)
        {
            //Код для корректного отображения окна информации о сертификате. Если не вызывать его в отдельном потоке, то окно информации о сертификате лагает при закрытии.
            var certOpen = new ShowCert() { Certificate = cert };
            // Not joined, so the caller returns at once and the certificate window lives on its
            // own thread.
            var showCert = new Thread(certOpen.ThreadProcShowCert);
            showCert.Start();
        }

        public static string GetFormTitle(string systemId, SelreRaOperationEnum operation, string contentTitle)
        {
            return $"Crypto+ DE - {systemId} - {SelreRaOperation.GetDescription(operation)}{(string.IsNullOrWhiteSpace(contentTitle) ? "" : " - " + contentTitle)}";
        }
    }

    public class ShowCert
    {
        public X509Certificate2 Certificate { get; set; }

        public void ThreadProcShowCert()
        {
            X509Certificate2UI.DisplayCertificate(Certificate);
        }
    }

    /// <summary>
    /// Инициализирует диалоговое окно выбора файла и отображает его.
    /// Работает корректно, добавив некоторые костыли.
    /// </summary>
    public class DialogState
    {
        public DialogResult Result { get; set; }
        public FileDialog Dialog { get; set; }
        
        public void ThreadProcShowDialog()
        {
            // A new TopMost owner form keeps the dialog above other windows; the form is never
            // shown or disposed here.
            Result = Dialog.ShowDialog(new Form { TopMost = true, TopLevel = true });
        }
    }
}
