/*
 * Shows signature verification results for several files: a list of items on the left, one per
 * model, and a detail pane on the right for the selected item. The constructor reverses the
 * caller's list in place and builds the items from it. Selecting an item deselects the others and
 * then either shows that model's error text or passes the model to the verify control. The
 * protocol button builds a JSON summary of all results, saves it through the temp protocol helper,
 * caches the path and opens it, regenerating only when the cached file is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelreRa.content;
using SelreRa.Models;
using SelreRa.utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelreRa.forms
{
    public class MultipleVerifyForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
        /// <summary>
        /// Cached protocol file path; stays null until the first successful generation.
        /// </summary>
        private string _protocolPath;
        /// <summary>
        /// Shared by the constructor and GenerateProtocol, so protocol entries follow the reversed
        /// order.
        /// </summary>
        private readonly List<IVerifyControlModel> _verifyModelList;

        public MultipleVerifyForm(List<IVerifyControlModel> verifyModelList)
        {
            _verifyModelList = verifyModelList;
            // Reverse mutates the caller's list, since it is the same object.
            _verifyModelList.Reverse();

            InitializeComponent();

            // Removes the sample items InitializeComponent placed in the panel, so this must run
            // after it.
            pnlItems.Controls.Clear();
            foreach (var verifyControlModel in _verifyModelList)
            {
                var itemControl = new OperationItemControl
                {
                    Dock = DockStyle.Top,
                    Model = verifyControlModel,
                    Verified = true,
                    Title = verifyControlModel.ContentTitle,
                    ShowFinalResult = verifyControlModel.ShowFinalResult
                };
                // FinalResult is copied only for items that display it.
                if (itemControl.ShowFinalResult)
                {
                    itemControl.FinalResult = verifyControlModel.FinalResult;
                }
                itemControl.CountSign = verifyControlModel.SignList.Count;
                itemControl.CountValidSign = verifyControlModel.CountValidSign;
                itemControl.Selected += ItemControl_OnSelected;
                pnlItems.Controls.Add(itemControl);
            }
            // Same list object as _verifyModelList, so the count matches the items built above.
            lblCount.Text = $"Количество файлов: {verifyModelList.Count}";
        }

        private void ItemControl_OnSelected(object sender)
        {
            // Runs the selection logic on the UI thread; when called from that thread it runs
            // immediately.
            Invoke((Action) (() =>
            {
                // select model
                foreach (OperationItemControl operationControl in pnlItems.Controls.Cast<object>())
                {
                    if (operationControl != sender)
                    {
                        operationControl.IsSelected = false;
                    }
                }
                if (((OperationItemControl)sender).Model is IVerifyControlModel verifyControlModel)
                {
                    // For an error result the label shows Message, plus "data" on a new line if
                    // present, e.g. "X" and "Y" become "X\nY"; the early return leaves ucVerify's
                    // model unchanged.
                    if (verifyControlModel.Result?.ResultType == ResultType.Error)
                    {
                        lblErrMsg.Visible = true;
                        lblErrMsg.Text = verifyControlModel.Result.Message;
                        var data = verifyControlModel.Result.JObject["data"]?.ToString();
                        if (!string.IsNullOrEmpty(data))
                        {
                            lblErrMsg.Text += Environment.NewLine + data;
                        }
                        return;
                    }
                }

                // Any non-error result, or a null Result, hides the error label and shows the
                // model in the detail pane.
                lblErrMsg.Visible = false;
                ucVerify.VerifyModel = ((OperationItemControl) sender).Model as IVerifyControlModel;
            }));
        }

        private void btnProtocol_Click(object sender, EventArgs e)
        {
            // Builds the protocol on first click, or again if the file was removed since.
            if (string.IsNullOrWhiteSpace(_protocolPath) || !File.Exists(_protocolPath))
            {
                _protocolPath = GenerateProtocol();
            }
            // A null path means generation failed and was already logged, so nothing is opened.
            if (!string.IsNullOrEmpty(_protocolPath))
            {
                try
                {
                    Process.Start(_protocolPath);
                }
                catch (Exception ex)
                {
                    Log.Error("Ошибка при открытии общего протокола", ex);
                }
            }
        }

        /// <summary>
        /// Returns the saved protocol path, or null if any step throws.
        /// </summary>
        private string GenerateProtocol()
        {
            try
            {
                var jArray = new JArray();
                var count_success = 0;
                var count_error = 0;
                foreach (var multipleVerifyControlModel in _verifyModelList)
                {
                    var verifyJson = new JObject
                    {
                        ["Success"] = (int)multipleVerifyControlModel.Result.ResultType,
                        ["Message"] = multipleVerifyControlModel.Result.Message,
                        ["ContentTitle"] = multipleVerifyControlModel.ContentTitle
                    };
                    // Any result type other than Success counts as an error, so the two counts add
                    // up to the file count; for example, 2 successes and 1 error among 3 files
                    // give 3, 2 and 1.
                    if (multipleVerifyControlModel.Result.ResultType == ResultType.Success)
                    {
                        verifyJson["Data"] = multipleVerifyControlModel.VerifyJson;
                        count_success++;
                    }
                    else
                    {
                        verifyJson["Data"] = multipleVerifyControlModel.Result.JObject["data"];
                        count_error++;
                    }
                    jArray.Add(verifyJson);
                }

                // Through dynamic, each assignment adds a property of that name to the JObject.
                dynamic multipleVerifyJson = new JObject();
                multipleVerifyJson.verifications = jArray;
                multipleVerifyJson.count_files = _verifyModelList.Count;
                multipleVerifyJson.count_verified_files = count_success;
                multipleVerifyJson.count_error_files = count_error;

                string protocolPath = SelreRaFormUtils.GenerateTempProtocolPath(SelreRaUtils.ProtocolType.Multiply,
                    multipleVerifyJson);
                return protocolPath;
            }
            catch (Exception ex)
            {
                CryptoLogger.Log.Error("Произошла ошибка во время формирования протокола множественной проверки", ex);
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private SplitContainer splitContainer1;
        private Panel panel3;
        private Label lblCount;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button button1;
        private Button btnProtocol;
        private VerifyControl ucVerify;
        private OperationItemControl testItem1;
        private Panel pnlItems;
        private OperationItemControl operationItemControl1;
        private OperationItemControl operationItemControl3;
        private Label lblErrMsg;

        /// <summary>
        /// Designer layout; its three sample OperationItemControl entries are cleared by the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MultipleVerifyForm));
            this.splitContainer1 = new SplitContainer();
            this.pnlItems = new Panel();
            this.operationItemControl1 = new OperationItemControl();
            this.operationItemControl3 = new OperationItemControl();
            this.testItem1 = new OperationItemControl();
            this.ucVerify = new VerifyControl();
            this.panel3 = new Panel();
            this.lblCount = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.button1 = new Button();
            this.btnProtocol = new Button();
            this.lblErrMsg = new Label();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pnlItems.SuspendLayout();
            this.panel3.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.pnlItems);
            this.splitContainer1.Panel1MinSize = 200;
            this.splitContainer1.Panel2.Controls.Add(this.lblErrMsg);
            this.splitContainer1.Panel2.Controls.Add(this.ucVerify);
            this.splitContainer1.Size = new System.Drawing.Size(830, 527);
            this.splitContainer1.SplitterDistance = 200;
            this.splitContainer1.TabIndex = 0;
            // 
            // pnlItems
            // 
            this.pnlItems.AutoScroll = true;
            this.pnlItems.BackColor = System.Drawing.SystemColors.Control;
            this.pnlItems.Controls.Add(this.operationItemControl1);
            this.pnlItems.Controls.Add(this.operationItemControl3);
            this.pnlItems.Controls.Add(this.testItem1);
            this.pnlItems.Dock = DockStyle.Fill;
            this.pnlItems.Location = new System.Drawing.Point(0, 0);
            this.pnlItems.Name = "pnlItems";
            this.pnlItems.Size = new System.Drawing.Size(198, 525);
            this.pnlItems.TabIndex = 1;
            // 
            // operationItemControl1
            // 
            this.operationItemControl1.AutoSize = true;
            this.operationItemControl1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.operationItemControl1.CountSign = 10;
            this.operationItemControl1.CountValidSign = 10;
            this.operationItemControl1.Dock = DockStyle.Top;
            this.operationItemControl1.FinalResult = 0;
            this.operationItemControl1.IsSelected = false;
            this.operationItemControl1.Location = new System.Drawing.Point(0, 93);
            this.operationItemControl1.Margin = new Padding(0);
            this.operationItemControl1.MinimumSize = new System.Drawing.Size(200, 0);
            this.operationItemControl1.Model = null;
            this.operationItemControl1.Name = "operationItemControl1";
            this.operationItemControl1.Padding = new Padding(0, 0, 0, 1);
            this.operationItemControl1.ShowCountSign = true;
            this.operationItemControl1.ShowFinalResult = true;
            this.operationItemControl1.Size = new System.Drawing.Size(200, 53);
            this.operationItemControl1.TabIndex = 4;
            this.operationItemControl1.Title = "Title";
            this.operationItemControl1.Verified = true;
            // 
            // operationItemControl3
            // 
            this.operationItemControl3.AutoSize = true;
            this.operationItemControl3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.operationItemControl3.CountSign = 10;
            this.operationItemControl3.CountValidSign = 10;
            this.operationItemControl3.Dock = DockStyle.Top;
            this.operationItemControl3.FinalResult = 1;
            this.operationItemControl3.IsSelected = false;
            this.operationItemControl3.Location = new System.Drawing.Point(0, 40);
            this.operationItemControl3.Margin = new Padding(0);
            this.operationItemControl3.MinimumSize = new System.Drawing.Size(200, 0);
            this.operationItemControl3.Model = null;
            this.operationItemControl3.Name = "operationItemControl3";
            this.operationItemControl3.Padding = new Padding(0, 0, 0, 1);
            this.operationItemControl3.ShowCountSign = true;
            this.operationItemControl3.ShowFinalResult = true;
            this.operationItemControl3.Size = new System.Drawing.Size(200, 53);
            this.operationItemControl3.TabIndex = 3;
            this.operationItemControl3.Title = "Title";
            this.operationItemControl3.Verified = true;
            // 
            // testItem1
            // 
            this.testItem1.AutoSize = true;
            this.testItem1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.testItem1.CountSign = 10;
            this.testItem1.CountValidSign = 10;
            this.testItem1.Dock = DockStyle.Top;
            this.testItem1.FinalResult = 0;
            this.testItem1.IsSelected = false;
            this.testItem1.Location = new System.Drawing.Point(0, 0);
            this.testItem1.Margin = new Padding(0);
            this.testItem1.MinimumSize = new System.Drawing.Size(200, 0);
            this.testItem1.Model = null;
            this.testItem1.Name = "testItem1";
            this.testItem1.Padding = new Padding(0, 0, 0, 1);
            this.testItem1.ShowCountSign = true;
            this.testItem1.ShowFinalResult = false;
            this.testItem1.Size = new System.Drawing.Size(200, 40);
            this.testItem1.TabIndex = 0;
            this.testItem1.Title = "Test";
            this.testItem1.Verified = false;
            // 
            // ucVerify
            // 
            this.ucVerify.Dock = DockStyle.Fill;
            this.ucVerify.Location = new System.Drawing.Point(0, 0);
            this.ucVerify.Name = "ucVerify";
            this.ucVerify.ShowOkButton = false;
            this.ucVerify.Size = new System.Drawing.Size(624, 525);
            this.ucVerify.TabIndex = 0;
            this.ucVerify.VerifyModel = null;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblCount);
            this.panel3.Controls.Add(this.flowLayoutPanel1);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 527);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(830, 34);
            this.panel3.TabIndex = 7;
            // 
            // lblCount
            // 
            this.lblCount.Dock = DockStyle.Fill;
            this.lblCount.Location = new System.Drawing.Point(0, 0);
            this.lblCount.Name = "lblCount";
            this.lblCount.Padding = new Padding(6, 0, 0, 3);
            this.lblCount.Size = new System.Drawing.Size(644, 34);
            this.lblCount.TabIndex = 4;
            this.lblCount.Text = "Количество файлов:";
            this.lblCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.button1);
            this.flowLayoutPanel1.Controls.Add(this.btnProtocol);
            this.flowLayoutPanel1.Dock = DockStyle.Right;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(644, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(186, 34);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(105, 5);
            this.button1.Margin = new Padding(3, 5, 6, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "ОК";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btnProtocol
            // 
            this.btnProtocol.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnProtocol.Location = new System.Drawing.Point(24, 5);
            this.btnProtocol.Margin = new Padding(3, 5, 3, 3);
            this.btnProtocol.Name = "btnProtocol";
            this.btnProtocol.Size = new System.Drawing.Size(75, 23);
            this.btnProtocol.TabIndex = 1;
            this.btnProtocol.Text = "Протокол";
            this.btnProtocol.UseVisualStyleBackColor = true;
            this.btnProtocol.Click += new EventHandler(this.btnProtocol_Click);
            // 
            // lblErrMsg
            // 
            this.lblErrMsg.Dock = DockStyle.Fill;
            this.lblErrMsg.Location = new System.Drawing.Point(0, 0);
            this.lblErrMsg.Name = "lblErrMsg";
            this.lblErrMsg.Size = new System.Drawing.Size(624, 525);
            this.lblErrMsg.TabIndex = 0;
            this.lblErrMsg.Text = "lblErrMsg";
            this.lblErrMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblErrMsg.Visible = false;
            // 
            // MultipleVerifyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(830, 561);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel3);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "MultipleVerifyForm";
            this.Text = "Crypto+DE - Проверка ЭП";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.pnlItems.ResumeLayout(false);
            this.pnlItems.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
