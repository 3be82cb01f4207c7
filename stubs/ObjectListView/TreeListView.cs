// Stand-in for ObjectListView's TreeListView (BrightIdeasSoftware, not served): a ListView that shows
// root model objects and, when expanded, their children (CanExpandGetter/ChildrenGetter) indented by
// level, drawn by a TreeRenderer that the owner may replace. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public enum HitTestLocation { Nothing, Text, Image, CheckBox, ExpandButton }

    public class OlvListViewHitTestInfo
    {
        public HitTestLocation HitTestLocation { get; set; }
        public object RowObject { get; set; }
    }

    public partial class OLVColumn
    {
        private bool _isVisible = true;

        /// <summary>Hidden columns keep their place in AllColumns and get zero width.</summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            // This stub applies the change at once by setting Width. In ObjectListView the change
            // has no effect until RebuildColumns is called, and a hidden column is then taken out
            // of Columns.
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                if (value) { Width = _savedWidth > 0 ? _savedWidth : 60; }
                else { _savedWidth = Width; Width = 0; }
            }
        }

        private int _savedWidth;
    }

    public partial class ObjectListView
    {
        public static ArrayList EnumerableToArray(IEnumerable collection, bool alwaysCreate)
        {
            if (collection == null) return new ArrayList();
            if (!alwaysCreate && collection is ArrayList list) return list;
            return new ArrayList(collection.Cast<object>().ToList());
        }

        public int GetItemCount() => Items.Count;
    }

    public class TreeListView : ObjectListView
    {
        public delegate bool CanExpandGetterDelegate(object model);

        public delegate IEnumerable ChildrenGetterDelegate(object model);

        private readonly HashSet<object> _expanded = new HashSet<object>();
        private IEnumerable _roots;
        private TreeRenderer _treeRenderer;

        public TreeListView()
        {
            TreeModel = new Tree(this);
            OwnerDraw = true;
            TreeColumnRenderer = new TreeRenderer();
        }

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }
        public Tree TreeModel { get; }

        public TreeRenderer TreeColumnRenderer
        {
            get { return _treeRenderer; }
            set { _treeRenderer = value; if (value != null) value.TreeListView = this; }
        }

        public IEnumerable ExpandedObjects => _expanded.ToList();

        public new IEnumerable Objects
        {
            get { return _roots; }
            set { _roots = value; Rebuild(); }
        }

        public void Expand(object model) { _expanded.Add(model); Rebuild(); }
        public void Collapse(object model) { _expanded.Remove(model); Rebuild(); }
        /// <summary>
        /// This expands only the branches of the rows shown when it is called, so each call opens
        /// one more level. ObjectListView's ExpandAll opens branches at every depth.
        /// </summary>
        public void ExpandAll() { foreach (var b in TreeModel.AllBranches()) if (b.CanExpand) _expanded.Add(b.Model); Rebuild(); }

        /// <summary>Rows in display order: each root, then its expanded children.</summary>
        private void Rebuild()
        {
            TreeModel.Clear();
            var rows = new List<object>();
            foreach (var root in _roots ?? new object[0]) Walk(root, 0, rows);
            base.Objects = rows;
        }

        private void Walk(object model, int level, List<object> rows)
        {
            var branch = TreeModel.Add(model, level);
            rows.Add(model);
            if (!branch.CanExpand || !branch.IsExpanded) return;
            foreach (var child in ChildrenGetter?.Invoke(model) ?? new object[0]) Walk(child, level + 1, rows);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            var item = e.Item as OLVListItem;
            if (e.ColumnIndex != 0 || item == null || _treeRenderer == null) { e.DrawDefault = true; return; }
            e.DrawBackground();
            _treeRenderer.Render(e.Graphics, e.Bounds, item.RowObject, Columns[0] as OLVColumn);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var info = HitTest(e.Location);
            var item = info.Item as OLVListItem;
            if (item == null || _treeRenderer == null) return;
            var branch = TreeModel.GetBranch(item.RowObject);
            var hti = new OlvListViewHitTestInfo { RowObject = item.RowObject };
            using (var g = CreateGraphics())
                _treeRenderer.HitTest(g, item.Bounds, item.RowObject, Columns[0] as OLVColumn, hti, e.X, e.Y);
            if (hti.HitTestLocation == HitTestLocation.ExpandButton && branch.CanExpand)
            {
                if (branch.IsExpanded) Collapse(item.RowObject); else Expand(item.RowObject);
            }
            else if (hti.HitTestLocation == HitTestLocation.CheckBox && CheckBoxes)
                item.Checked = !item.Checked;
        }

        public class Tree
        {
            private readonly TreeListView _owner;
            private readonly Dictionary<object, Branch> _branches = new Dictionary<object, Branch>();

            internal Tree(TreeListView owner) { _owner = owner; }

            internal void Clear() => _branches.Clear();

            internal Branch Add(object model, int level)
            {
                var b = new Branch(_owner, model, level);
                _branches[model] = b;
                return b;
            }

            internal IEnumerable<Branch> AllBranches() => _branches.Values.ToList();

            public Branch GetBranch(object model)
            {
                if (model != null && _branches.TryGetValue(model, out var b)) return b;
                throw new ArgumentException("Объект не найден в дереве");
            }
        }

        public class Branch
        {
            private readonly TreeListView _owner;

            internal Branch(TreeListView owner, object model, int level) { _owner = owner; Model = model; Level = level; }

            public object Model { get; }
            public int Level { get; }
            public bool CanExpand => _owner.CanExpandGetter?.Invoke(Model) ?? false;
            public bool IsExpanded => _owner._expanded.Contains(Model);
        }

        /// <summary>Draws the tree column: indentation and lines by level, expand glyph, image, text, check box.</summary>
        public class TreeRenderer
        {
            public const int PIXELS_PER_LEVEL = 17;
            private const int CheckBoxSize = 13;

            public TreeListView TreeListView { get; internal set; }
            public ListView ListView => TreeListView;
            public object RowObject { get; private set; }
            public OLVColumn Column { get; private set; }
            public Rectangle Bounds { get; private set; }
            public Padding CellPadding { get; set; } = new Padding(1, 0, 1, 0);

            internal void Render(Graphics g, Rectangle r, object model, OLVColumn column)
            {
                Setup(r, model, column);
                var branch = TreeListView.TreeModel.GetBranch(model);
                var mid = r.Top + r.Height / 2;
                using (var pen = new Pen(SystemColors.ControlDark))
                    DrawLines(g, r, pen, branch, mid);
                var textRect = r;
                textRect.X += (branch.Level + 1) * PIXELS_PER_LEVEL;
                textRect.Width -= (branch.Level + 1) * PIXELS_PER_LEVEL;
                DrawImageAndText(g, textRect);
            }

            internal void HitTest(Graphics g, Rectangle r, object model, OLVColumn column, OlvListViewHitTestInfo hti, int x, int y)
            {
                Setup(r, model, column);
                var branch = TreeListView.TreeModel.GetBranch(model);
                var glyph = new Rectangle(r.X + branch.Level * PIXELS_PER_LEVEL, r.Y, PIXELS_PER_LEVEL, r.Height);
                if (branch.CanExpand && glyph.Contains(x, y)) { hti.HitTestLocation = HitTestLocation.ExpandButton; return; }
                HandleHitTest(g, hti, x, y);
            }

            private void Setup(Rectangle r, object model, OLVColumn column)
            {
                Bounds = r;
                RowObject = model;
                Column = column;
            }

            protected virtual void DrawLines(Graphics g, Rectangle r, Pen p, Branch br, int glyphMidVertical)
            {
                var x = r.X + br.Level * PIXELS_PER_LEVEL + PIXELS_PER_LEVEL / 2;
                if (br.Level > 0)
                    g.DrawLine(p, x - PIXELS_PER_LEVEL, glyphMidVertical, x, glyphMidVertical);
                if (br.CanExpand)
                {
                    var box = new Rectangle(x - 4, glyphMidVertical - 4, 8, 8);
                    g.DrawRectangle(p, box);
                    g.DrawLine(p, box.Left + 2, glyphMidVertical, box.Right - 2, glyphMidVertical);
                    if (!br.IsExpanded) g.DrawLine(p, x, box.Top + 2, x, box.Bottom - 2);
                }
            }

            protected virtual void DrawImageAndText(Graphics g, Rectangle r)
            {
                var width = DrawImage(g, r, GetImageSelector());
                r.X += width;
                r.Width -= width;
                DrawText(g, r, GetText());
            }

            /// <summary>
            /// This reports only Text or Nothing, so the CheckBox branch of OnMouseClick is reached
            /// only through an override. ObjectListView's renderer also locates the check box and
            /// the image.
            /// </summary>
            protected virtual void HandleHitTest(Graphics g, OlvListViewHitTestInfo hti, int x, int y)
            {
                hti.HitTestLocation = Bounds.Contains(x, y) ? HitTestLocation.Text : HitTestLocation.Nothing;
            }

            protected Rectangle ApplyCellPadding(Rectangle r)
                => new Rectangle(r.X + CellPadding.Left, r.Y + CellPadding.Top, r.Width - CellPadding.Horizontal, r.Height - CellPadding.Vertical);

            /// <summary>
            /// This always gives null, so DrawImage never draws anything and the tree cell shows no
            /// image. In ObjectListView the selector comes from the column's image settings.
            /// </summary>
            protected object GetImageSelector() => null;

            protected string GetText() => Column?.GetValue(RowObject)?.ToString() ?? "";

            protected int CalculateImageWidth(Graphics g, object imageSelector) => imageSelector is Image image ? image.Width + 2 : 0;

            protected Size CalculateCheckBoxSize(Graphics g) => new Size(CheckBoxSize, CheckBoxSize);

            protected int DrawImage(Graphics g, Rectangle r, object imageSelector)
            {
                if (!(imageSelector is Image image)) return 0;
                g.DrawImage(image, r.X, r.Y + (r.Height - image.Height) / 2);
                return image.Width + 2;
            }

            protected void DrawText(Graphics g, Rectangle r, string text)
            {
                var cell = new Rectangle(r.X, r.Y, Math.Max(r.Width, Bounds.Right - r.X), r.Height);
                TextRenderer.DrawText(g, text, ListView.Font, cell, ListView.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }

            protected int DrawCheckBox(Graphics g, Rectangle r)
            {
                var item = TreeListView.Items.Cast<OLVListItem>().FirstOrDefault(i => i.RowObject == RowObject);
                var state = item != null && item.Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal
                    : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;
                CheckBoxRenderer.DrawCheckBox(g, new Point(r.X, r.Y + (r.Height - CheckBoxSize) / 2), state);
                return CheckBoxSize;
            }
        }
    }
}
