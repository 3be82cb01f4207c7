/*
 * Shows a user's tasks from an ITaskExecutor in a window with two tabs, scheduled and completed,
 * each holding an ObjectListView grid above a read-only RichTextBox. The constructor builds the
 * controls, replaces the text of both date columns with custom formatters, then loads both grids
 * once through SetValues. Picking a row in either grid fills the text box under it with that
 * task's ToRichString output.
 */
using System.Windows.Forms;
using SyncPlugin.Abstract;
using SyncPlugin.Structs;
using BrightIdeasSoftware;
using System.Collections.Generic;
using System;

namespace SyncPlugin.Forms
{
    public class TaskListForm : System.Windows.Forms.Form
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SyncPlugin));

        /// <summary>
        /// May be null, in which case SetValues leaves both grids empty.
        /// </summary>
        private readonly ITaskExecutor _taskExecutor;

        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl1;
        private TabPage completedTasksTab;
        private TabPage scheduledTasksTab;
        private DataGridViewTextBoxColumn descriptionColumn;
        private DataGridViewTextBoxColumn dateColumn;
        private DataGridViewTextBoxColumn priorityColumn;
        private DataGridViewTextBoxColumn taskTypeColumn;
        private DataGridViewTextBoxColumn titleColumn;
        private ObjectListView scheduledTasksGrid;
        private OLVColumn sTitleColumn;
        private OLVColumn sTypeColumn;
        private OLVColumn sPriorityColumn;
        private OLVColumn sDateColumn;
        private OLVColumn sDescriptionColumn;
        private ObjectListView objectListView1;
        private OLVColumn olvColumn1;
        private OLVColumn olvColumn2;
        private OLVColumn olvColumn3;
        private OLVColumn olvColumn4;
        private OLVColumn olvColumn5;
        private ObjectListView completedTasksGrid;
        private OLVColumn cTitleColumn;
        private OLVColumn cTypeColumn;
        private OLVColumn cPriorityColumn;
        private OLVColumn cDateColumn;
        private OLVColumn cDescriptionColumn;
        private RichTextBox cTextBox;
        private RichTextBox sTextBox;

        public TaskListForm(ITaskExecutor taskExecutor)
        {
            this.InitializeComponent();

            this._taskExecutor = taskExecutor;

            // Builds the scheduled date cell from the two optional bounds. Both set gives "start -
            // end" as short dates, one set gives that date after a prefix, and neither set or a
            // row that is not a Task gives "-". The AspectName "Date" on this column is not used
            // for its text.
            sDateColumn.AspectGetter = delegate (object rowObject) {
                var task = rowObject as Structs.Task;
                if (task == null) return "-";
                if (task.NotAfter != null)
                {
                    if (task.NotBefore != null) return task.NotBefore.Value.ToShortDateString() + " - " + task.NotAfter.Value.ToShortDateString();
                }
                if (task.NotBefore != null) return "Не ранее " + task.NotBefore.Value.ToShortDateString();
                if (task.NotAfter != null) return "Не позднее " + task.NotAfter.Value.ToShortDateString();
                return "-";
            };

            // Shows the short CompletedDate, or "-" for rows without one or rows that are not a
            // Task.
            cDateColumn.AspectGetter = delegate (object rowObject) {
                var task = rowObject as Structs.Task;
                if (task == null) return "-";
                if (task.CompletedDate == null) return "-";
                return task.CompletedDate.Value.ToShortDateString();
            };

            // Must run after InitializeComponent, which creates the grids it fills.
            SetValues();
        }

        private void SetValues()
        {
            if(this._taskExecutor != null)
            {
                // Assigning Objects replaces the whole list, so a repeated call reloads rather
                // than appends.
                scheduledTasksGrid.Objects = _taskExecutor.GetAllUserTasks();
                completedTasksGrid.Objects = _taskExecutor.GetCompletedTasks();
            }
        }

        private void scheduledTasksGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            Structs.Task task = scheduledTasksGrid.SelectedObject as Structs.Task;
            // Clearing first leaves the box empty when the selection is removed and SelectedObject
            // turns null.
            sTextBox.Clear();
            if(task != null)
                sTextBox.Text = task.ToRichString();
        }

        private void completedTasksGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            Structs.Task task = completedTasksGrid.SelectedObject as Structs.Task;
            cTextBox.Clear();
            if (task != null)
                cTextBox.Text = task.ToRichString();
        }

        /// <summary>
        /// Paints every row white, while the grid itself has an ActiveBorder background, so only
        /// the space below the rows keeps that colour.
        /// </summary>
        private void scheduledTasksGrid_FormatRow(object sender, BrightIdeasSoftware.FormatRowEventArgs e)
        {
            e.Item.BackColor = System.Drawing.Color.White;
        }

        private void completedTasksGrid_FormatRow(object sender, BrightIdeasSoftware.FormatRowEventArgs e)
        {
            e.Item.BackColor = System.Drawing.Color.White;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tab control fills the form. In each tab the text box docks to the bottom and the
        /// grid is anchored over the rest. Each column's AspectName names the task property it
        /// reads.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskListForm));
            this.tabControl1 = new TabControl();
            this.scheduledTasksTab = new TabPage();
            this.sTextBox = new RichTextBox();
            this.scheduledTasksGrid = new ObjectListView();
            this.sTitleColumn = new OLVColumn();
            this.sTypeColumn = new OLVColumn();
            this.sPriorityColumn = new OLVColumn();
            this.sDateColumn = new OLVColumn();
            this.sDescriptionColumn = new OLVColumn();
            this.completedTasksTab = new TabPage();
            this.cTextBox = new RichTextBox();
            this.completedTasksGrid = new ObjectListView();
            this.cTitleColumn = new OLVColumn();
            this.cTypeColumn = new OLVColumn();
            this.cPriorityColumn = new OLVColumn();
            this.cDateColumn = new OLVColumn();
            this.cDescriptionColumn = new OLVColumn();
            this.descriptionColumn = new DataGridViewTextBoxColumn();
            this.dateColumn = new DataGridViewTextBoxColumn();
            this.priorityColumn = new DataGridViewTextBoxColumn();
            this.taskTypeColumn = new DataGridViewTextBoxColumn();
            this.titleColumn = new DataGridViewTextBoxColumn();
            this.objectListView1 = new ObjectListView();
            this.olvColumn1 = new OLVColumn();
            this.olvColumn2 = new OLVColumn();
            this.olvColumn3 = new OLVColumn();
            this.olvColumn4 = new OLVColumn();
            this.olvColumn5 = new OLVColumn();
            this.tabControl1.SuspendLayout();
            this.scheduledTasksTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scheduledTasksGrid)).BeginInit();
            this.completedTasksTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.completedTasksGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.scheduledTasksTab);
            this.tabControl1.Controls.Add(this.completedTasksTab);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(625, 415);
            this.tabControl1.TabIndex = 0;
            // 
            // scheduledTasksTab
            // 
            this.scheduledTasksTab.Controls.Add(this.sTextBox);
            this.scheduledTasksTab.Controls.Add(this.scheduledTasksGrid);
            this.scheduledTasksTab.Location = new System.Drawing.Point(4, 22);
            this.scheduledTasksTab.Name = "scheduledTasksTab";
            this.scheduledTasksTab.Padding = new Padding(3);
            this.scheduledTasksTab.Size = new System.Drawing.Size(617, 389);
            this.scheduledTasksTab.TabIndex = 0;
            this.scheduledTasksTab.Text = "Назначенные";
            this.scheduledTasksTab.UseVisualStyleBackColor = true;
            // 
            // sTextBox
            // 
            this.sTextBox.BackColor = System.Drawing.Color.White;
            this.sTextBox.Dock = DockStyle.Bottom;
            this.sTextBox.Location = new System.Drawing.Point(3, 211);
            this.sTextBox.Name = "sTextBox";
            this.sTextBox.ReadOnly = true;
            this.sTextBox.Size = new System.Drawing.Size(611, 175);
            this.sTextBox.TabIndex = 7;
            this.sTextBox.Text = "";
            // 
            // scheduledTasksGrid
            // 
            this.scheduledTasksGrid.AllColumns.Add(this.sTitleColumn);
            this.scheduledTasksGrid.AllColumns.Add(this.sTypeColumn);
            this.scheduledTasksGrid.AllColumns.Add(this.sPriorityColumn);
            this.scheduledTasksGrid.AllColumns.Add(this.sDateColumn);
            this.scheduledTasksGrid.AllColumns.Add(this.sDescriptionColumn);
            this.scheduledTasksGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.scheduledTasksGrid.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.scheduledTasksGrid.CellEditUseWholeCell = false;
            this.scheduledTasksGrid.Columns.AddRange(new ColumnHeader[] {
            this.sTitleColumn,
            this.sTypeColumn,
            this.sPriorityColumn,
            this.sDateColumn,
            this.sDescriptionColumn});
            this.scheduledTasksGrid.Cursor = Cursors.Default;
            this.scheduledTasksGrid.FullRowSelect = true;
            this.scheduledTasksGrid.GridLines = true;
            this.scheduledTasksGrid.Location = new System.Drawing.Point(3, 3);
            this.scheduledTasksGrid.MultiSelect = false;
            this.scheduledTasksGrid.Name = "scheduledTasksGrid";
            this.scheduledTasksGrid.ShowFilterMenuOnRightClick = false;
            this.scheduledTasksGrid.ShowGroups = false;
            this.scheduledTasksGrid.Size = new System.Drawing.Size(610, 205);
            this.scheduledTasksGrid.SortGroupItemsByPrimaryColumn = false;
            this.scheduledTasksGrid.TabIndex = 4;
            this.scheduledTasksGrid.UseCompatibleStateImageBehavior = false;
            this.scheduledTasksGrid.View = View.Details;
            this.scheduledTasksGrid.FormatRow += new EventHandler<FormatRowEventArgs>(this.scheduledTasksGrid_FormatRow);
            this.scheduledTasksGrid.SelectedIndexChanged += new EventHandler(this.scheduledTasksGrid_SelectedIndexChanged);
            // 
            // sTitleColumn
            // 
            this.sTitleColumn.AspectName = "Cn";
            this.sTitleColumn.Text = "Название";
            this.sTitleColumn.Width = 110;
            // 
            // sTypeColumn
            // 
            this.sTypeColumn.AspectName = "TypeName";
            this.sTypeColumn.Text = "Тип задачи";
            this.sTypeColumn.Width = 150;
            // 
            // sPriorityColumn
            // 
            this.sPriorityColumn.AspectName = "PriorityName";
            this.sPriorityColumn.Text = "Приоритет";
            this.sPriorityColumn.Width = 80;
            // 
            // sDateColumn
            // 
            this.sDateColumn.AspectName = "Date";
            this.sDateColumn.Text = "Дата";
            this.sDateColumn.Width = 120;
            // 
            // sDescriptionColumn
            // 
            this.sDescriptionColumn.AspectName = "Description";
            this.sDescriptionColumn.FillsFreeSpace = true;
            this.sDescriptionColumn.Text = "Описание";
            this.sDescriptionColumn.Width = 140;
            // 
            // completedTasksTab
            // 
            this.completedTasksTab.Controls.Add(this.cTextBox);
            this.completedTasksTab.Controls.Add(this.completedTasksGrid);
            this.completedTasksTab.Location = new System.Drawing.Point(4, 22);
            this.completedTasksTab.Name = "completedTasksTab";
            this.completedTasksTab.Padding = new Padding(3);
            this.completedTasksTab.Size = new System.Drawing.Size(617, 389);
            this.completedTasksTab.TabIndex = 1;
            this.completedTasksTab.Text = "Выполненные";
            this.completedTasksTab.UseVisualStyleBackColor = true;
            // 
            // cTextBox
            // 
            this.cTextBox.BackColor = System.Drawing.Color.White;
            this.cTextBox.Dock = DockStyle.Bottom;
            this.cTextBox.Location = new System.Drawing.Point(3, 211);
            this.cTextBox.Name = "cTextBox";
            this.cTextBox.ReadOnly = true;
            this.cTextBox.Size = new System.Drawing.Size(611, 175);
            this.cTextBox.TabIndex = 6;
            this.cTextBox.Text = "";
            // 
            // completedTasksGrid
            // 
            this.completedTasksGrid.AllColumns.Add(this.cTitleColumn);
            this.completedTasksGrid.AllColumns.Add(this.cTypeColumn);
            this.completedTasksGrid.AllColumns.Add(this.cPriorityColumn);
            this.completedTasksGrid.AllColumns.Add(this.cDateColumn);
            this.completedTasksGrid.AllColumns.Add(this.cDescriptionColumn);
            this.completedTasksGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.completedTasksGrid.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.completedTasksGrid.CellEditUseWholeCell = false;
            this.completedTasksGrid.Columns.AddRange(new ColumnHeader[] {
            this.cTitleColumn,
            this.cTypeColumn,
            this.cPriorityColumn,
            this.cDateColumn,
            this.cDescriptionColumn});
            this.completedTasksGrid.Cursor = Cursors.Default;
            this.completedTasksGrid.FullRowSelect = true;
            this.completedTasksGrid.GridLines = true;
            this.completedTasksGrid.Location = new System.Drawing.Point(3, 3);
            this.completedTasksGrid.MultiSelect = false;
            this.completedTasksGrid.Name = "completedTasksGrid";
            this.completedTasksGrid.ShowFilterMenuOnRightClick = false;
            this.completedTasksGrid.ShowGroups = false;
            this.completedTasksGrid.Size = new System.Drawing.Size(610, 205);
            this.completedTasksGrid.SortGroupItemsByPrimaryColumn = false;
            this.completedTasksGrid.TabIndex = 5;
            this.completedTasksGrid.UseCompatibleStateImageBehavior = false;
            this.completedTasksGrid.View = View.Details;
            this.completedTasksGrid.FormatRow += new EventHandler<FormatRowEventArgs>(this.completedTasksGrid_FormatRow);
            this.completedTasksGrid.SelectedIndexChanged += new EventHandler(this.completedTasksGrid_SelectedIndexChanged);
            // 
            // cTitleColumn
            // 
            this.cTitleColumn.AspectName = "Cn";
            this.cTitleColumn.Text = "Название";
            this.cTitleColumn.Width = 110;
            // 
            // cTypeColumn
            // 
            this.cTypeColumn.AspectName = "TypeName";
            this.cTypeColumn.Text = "Тип задачи";
            this.cTypeColumn.Width = 150;
            // 
            // cPriorityColumn
            // 
            this.cPriorityColumn.AspectName = "PriorityName";
            this.cPriorityColumn.Text = "Приоритет";
            this.cPriorityColumn.Width = 80;
            // 
            // cDateColumn
            // 
            this.cDateColumn.AspectName = "Date";
            this.cDateColumn.Text = "Дата выполнения";
            this.cDateColumn.Width = 120;
            // 
            // cDescriptionColumn
            // 
            this.cDescriptionColumn.AspectName = "Description";
            this.cDescriptionColumn.FillsFreeSpace = true;
            this.cDescriptionColumn.Text = "Описание";
            this.cDescriptionColumn.Width = 140;
            // 
            // descriptionColumn
            // 
            this.descriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.descriptionColumn.HeaderText = "Описание";
            this.descriptionColumn.Name = "descriptionColumn";
            this.descriptionColumn.ReadOnly = true;
            // 
            // dateColumn
            // 
            this.dateColumn.HeaderText = "Дата";
            this.dateColumn.Name = "dateColumn";
            this.dateColumn.ReadOnly = true;
            // 
            // priorityColumn
            // 
            this.priorityColumn.HeaderText = "Приоритет";
            this.priorityColumn.Name = "priorityColumn";
            this.priorityColumn.ReadOnly = true;
            // 
            // taskTypeColumn
            // 
            this.taskTypeColumn.HeaderText = "Тип задачи";
            this.taskTypeColumn.Name = "taskTypeColumn";
            this.taskTypeColumn.ReadOnly = true;
            // 
            // titleColumn
            // 
            this.titleColumn.HeaderText = "Название";
            this.titleColumn.Name = "titleColumn";
            this.titleColumn.ReadOnly = true;
            // 
            // objectListView1
            // 
            this.objectListView1.AllColumns.Add(this.sTitleColumn);
            this.objectListView1.AllColumns.Add(this.sTypeColumn);
            this.objectListView1.AllColumns.Add(this.sPriorityColumn);
            this.objectListView1.AllColumns.Add(this.sDateColumn);
            this.objectListView1.AllColumns.Add(this.sDescriptionColumn);
            this.objectListView1.CellEditUseWholeCell = false;
            this.objectListView1.Cursor = Cursors.Default;
            this.objectListView1.Location = new System.Drawing.Point(0, 30);
            this.objectListView1.Name = "objectListView1";
            this.objectListView1.Size = new System.Drawing.Size(611, 115);
            this.objectListView1.TabIndex = 4;
            this.objectListView1.UseCompatibleStateImageBehavior = false;
            this.objectListView1.View = View.Details;
            // 
            // olvColumn1
            // 
            this.olvColumn1.AspectName = "Cn";
            this.olvColumn1.Text = "Название";
            this.olvColumn1.Width = 110;
            // 
            // olvColumn2
            // 
            this.olvColumn2.AspectName = "Type";
            this.olvColumn2.Text = "Тип задачи";
            this.olvColumn2.Width = 110;
            // 
            // olvColumn3
            // 
            this.olvColumn3.AspectName = "Priority";
            this.olvColumn3.Text = "Приоритет";
            this.olvColumn3.Width = 80;
            // 
            // olvColumn4
            // 
            this.olvColumn4.AspectName = "Date";
            this.olvColumn4.Text = "Дата";
            this.olvColumn4.Width = 120;
            // 
            // olvColumn5
            // 
            this.olvColumn5.AspectName = "Description";
            this.olvColumn5.FillsFreeSpace = true;
            this.olvColumn5.Text = "Описание";
            this.olvColumn5.Width = 122;
            // 
            // TaskListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 415);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TaskListForm";
            this.Text = "Список задач";
            this.tabControl1.ResumeLayout(false);
            this.scheduledTasksTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scheduledTasksGrid)).EndInit();
            this.completedTasksTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.completedTasksGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
