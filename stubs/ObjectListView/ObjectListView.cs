// Stand-in for ObjectListView (BrightIdeasSoftware), which is not served: a WinForms ListView that
// shows model objects, one row per object, one cell per column from the column's AspectGetter or
// the model's property named by AspectName. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public partial class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public bool FillsFreeSpace { get; set; }

        public object GetValue(object rowObject)
        {
            if (AspectGetter != null) return AspectGetter(rowObject);
            if (string.IsNullOrEmpty(AspectName) || rowObject == null) return null;
            return rowObject.GetType().GetProperty(AspectName)?.GetValue(rowObject, null);
        }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject) { RowObject = rowObject; }
        public object RowObject { get; }
    }

    public class FormatRowEventArgs : EventArgs
    {
        public OLVListItem Item { get; internal set; }
        public object Model => Item?.RowObject;
    }

    public partial class ObjectListView : ListView, ISupportInitialize
    {
        private IEnumerable _objects;

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        /// <summary>
        /// These three are only stored here and nothing reads them, whereas ObjectListView acts on
        /// them for cell editing, the right-click filter menu and sorting within groups.
        /// </summary>
        public bool CellEditUseWholeCell { get; set; }
        public bool ShowFilterMenuOnRightClick { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; }

        public event EventHandler<FormatRowEventArgs> FormatRow;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable Objects
        {
            get => _objects;
            set
            {
                _objects = value;
                BeginUpdate();
                Items.Clear();
                foreach (var model in value ?? new object[0])
                {
                    var item = new OLVListItem(model);
                    var first = true;
                    foreach (ColumnHeader header in Columns)
                    {
                        var text = (header as OLVColumn)?.GetValue(model)?.ToString() ?? string.Empty;
                        if (first) item.Text = text; else item.SubItems.Add(text);
                        first = false;
                    }
                    FormatRow?.Invoke(this, new FormatRowEventArgs { Item = item });
                    Items.Add(item);
                }
                EndUpdate();
            }
        }

        public object SelectedObject => SelectedItems.Count == 1 ? (SelectedItems[0] as OLVListItem)?.RowObject : null;

        public void BeginInit() { }

        public void EndInit() { }
    }
}
