using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelreRa.content
{
    /// <summary>
    /// Элемент списка файлов окна множественной проверки: название, число подписей и действительных,
    /// итоговый результат. Щелчок выделяет элемент и сообщает об этом событием Selected.
    /// </summary>
    public class OperationItemControl : UserControl
    {
        public delegate void SelectedHandler(object sender);

        public event SelectedHandler Selected;

        private readonly Label _lblTitle = new Label { AutoSize = false, Dock = DockStyle.Top, Height = 18, Font = new Font(Control.DefaultFont, FontStyle.Bold) };
        private readonly Label _lblInfo = new Label { AutoSize = false, Dock = DockStyle.Top, Height = 16 };
        private readonly Label _lblResult = new Label { AutoSize = false, Dock = DockStyle.Top, Height = 16 };
        private bool _isSelected;
        private int _countSign;
        private int _countValidSign;
        private bool _showCountSign = true;
        private bool _showFinalResult;
        private int _finalResult;
        private bool _verified;

        public OperationItemControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            // Top-docked controls stack in reverse order of adding, so the title is highest, then
            // info, then result.
            Controls.Add(_lblResult);
            Controls.Add(_lblInfo);
            Controls.Add(_lblTitle);
            Height = 54;
            // The labels cover almost the whole item, so each child forwards its clicks. Without
            // this, clicking a label would not select the item.
            foreach (Control c in Controls)
                c.Click += (s, e) => OnItemClick();
            Click += (s, e) => OnItemClick();
        }

        private void OnItemClick()
        {
            // Only this item is marked; other items are not deselected here.
            IsSelected = true;
            Selected?.Invoke(this);
        }

        public object Model { get; set; }

        public string Title
        {
            get { return _lblTitle.Text; }
            set { _lblTitle.Text = value; }
        }

        /// <summary>
        /// Every setter redraws the texts, so these properties can be set in any order.
        /// </summary>
        public bool Verified { get { return _verified; } set { _verified = value; UpdateText(); } }
        public bool ShowFinalResult { get { return _showFinalResult; } set { _showFinalResult = value; UpdateText(); } }
        public int FinalResult { get { return _finalResult; } set { _finalResult = value; UpdateText(); } }
        public int CountSign { get { return _countSign; } set { _countSign = value; UpdateText(); } }
        public int CountValidSign { get { return _countValidSign; } set { _countValidSign = value; UpdateText(); } }
        public bool ShowCountSign { get { return _showCountSign; } set { _showCountSign = value; UpdateText(); } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selection is shown with system highlight colours, not a border.
                BackColor = value ? SystemColors.Highlight : SystemColors.Control;
                ForeColor = value ? SystemColors.HighlightText : SystemColors.ControlText;
            }
        }

        private void UpdateText()
        {
            // Until Verified is true, counts are hidden whatever their values.
            _lblInfo.Text = !_verified ? "Проверка не выполнена"
                : _showCountSign ? $"Подписей: {_countSign}, действительных: {_countValidSign}" : "";
            _lblResult.Text = _verified && _showFinalResult
                ? (_finalResult == 1 ? "Подлинность данных подтверждена" : "Подлинность данных не подтверждена")
                : "";
            // The colour is set even when the result text is empty. Any value other than 1 counts
            // as not confirmed.
            _lblResult.ForeColor = _finalResult == 1 ? Color.DarkGreen : Color.DarkRed;
        }
    }
}
