using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CrPluginAPI.Enums;
using SelreRa.Models;

namespace SelreRa.forms
{
    /// <summary>Окно перед множественной операцией: список контентов и параметры выбранного. OK - выполнить все.</summary>
    public class MultipleCryptoForm : Form
    {
        internal readonly ListBox Items = new ListBox { Dock = DockStyle.Left, Width = 220 };
        private readonly ListView _params = CryptoFormControls.CreateList("Параметр", "Значение");
        private readonly List<ICryptoControlModel> _models;

        public MultipleCryptoForm(SelreRaOperationEnum operation, List<ICryptoControlModel> models)
        {
            _models = models;
            Text = EnumHelper.GetEnumDescription(operation);
            Size = new Size(760, 520);
            StartPosition = FormStartPosition.CenterScreen;
            foreach (var model in models)
                Items.Items.Add(model.ContentTitle ?? "");
            Items.SelectedIndexChanged += (s, e) => ShowModel();
            // _params is added first with Fill, so it takes what the left list, top label and
            // bottom bar leave.
            Controls.Add(_params);
            Controls.Add(Items);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 20, Text = $"Количество файлов: {models.Count}" });
            Controls.Add(CryptoFormControls.OkCancel(this));
            // Set after the handler is attached, so the first model's parameters appear at once.
            // An empty list leaves the parameters empty.
            if (models.Count > 0)
                Items.SelectedIndex = 0;
        }

        private void ShowModel()
        {
            _params.Items.Clear();
            // SelectedIndex is -1 when nothing is selected.
            if (Items.SelectedIndex < 0) return;
            var model = _models[Items.SelectedIndex];
            CryptoFormControls.Fill(_params, model.BeforeWindowParams());
            CryptoFormControls.Fill(_params, model.BeforeWindowContentParams());
        }
    }
}
