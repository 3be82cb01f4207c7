/*
 * Presents the outcome of a signature verification to a bound view and runs the actions offered on
 * it. Assigning Model is the entry point. A VerifyModel fills the bindable properties, builds a
 * SignatureListVM over the same model and derives Status from its signature counts, while any
 * other value or null clears them. The four commands wrap methods that use the stored _model to
 * show a protocol, write a zip archive, open the content from a temporary file or save it.
 * Property setters raise PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows.Forms;

using Newtonsoft.Json.Linq;


namespace SelreRa.ViewModel
{
    public class VerifyVM : IItemAction, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Length passed to GetContentPreview whenever a model is assigned.
        /// </summary>
        protected const int LengthContentPreview = 65536;

        #region Конструкторы

        /// <summary>
        /// Creates the four commands once, all executable from the start; only CreateInfoZipCommand
        /// has its CanExecute toggled later, by CreateInfoZip.
        /// </summary>
        public VerifyVM()
        {
            ShowProtocolCommand = new CommandHandler((ShowProtocol), true);
            CreateInfoZipCommand = new CommandHandler(CreateInfoZip, true);
            OpenContentCommand = new CommandHandler(OpenContent, true);
            SaveContentToFileCommand = new CommandHandler(SaveContentToFile, true);
        }

        #endregion


        #region События

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion



        #region Методы

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so setters call
        /// this without an argument; nothing is raised while no handler is attached.
        /// </summary>
        [SelreRa.Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets the bindable state when Model is set to null or to something other than a
        /// VerifyModel. The existing list view-model is detached from its model before the
        /// reference is dropped. ShowFinalResult and EnabledIcon keep their previous values.
        /// </summary>
        protected void ClearModel()
        {
            FinalResult = false;
            HeaderTitle = null;
            Description = null;
            ContentInfo = null;
            Parameters = null;
            ContentPreview = null;
            ProtocolPath = null;

            Status = null;
            if (SignatureList?.Model != null)
            {
                SignatureList.Model = null;
            }
            SignatureList = null;
        }

        /// <summary>
        /// Returns null when there is no list or it has no signatures, Success when every signature
        /// is correct, and Issues otherwise. For example, 3 signatures with 3 correct gives
        /// Success, while 3 with 2 correct gives Issues. The list must already hold its
        /// verification results when this runs.
        /// </summary>
        protected ResultType? GetStatus()
        {
            if ((SignatureList == null) || (SignatureList.CountSignatures == 0))
            {
                return null;
            }
            return SignatureList.CountSignatures == SignatureList.CountCorrectSignatures ? ResultType.Success : ResultType.Issues;
        }

        /// <summary>
        /// Reuses a protocol file that is still on disk; otherwise it asks the model to generate
        /// one and takes its path, which needs verification data in VerifyJson.
        /// </summary>
        protected void ShowProtocol()
        {
            if (string.IsNullOrWhiteSpace(ProtocolPath) || !File.Exists(ProtocolPath))
            {
                if (_model?.VerifyJson == null)
                {
                    CryptoLogger.Log.Error("Отсутствуют данные о проверке ЭП.");
                    return;
                }
                _model.GenerateProtocol();
                ProtocolPath = _model.ProtocolPath;
            }

            // A path that is still empty after generation is not opened.
            if (!string.IsNullOrEmpty(ProtocolPath))
            {
                System.Diagnostics.Process.Start(ProtocolPath);
            }
        }

        /// <summary>
        /// Asks for a target file, has the model write the archive there and reports success or
        /// failure in a message box; failures are also logged.
        /// </summary>
        protected void CreateInfoZip()
        {
            string path;
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "Zip-архив (*.zip)|*.zip|Все файлы (*.*)|*.*";
                dialog.FilterIndex = 1;
                // Short-circuit order matters: without a model carrying a NetChecker the method
                // returns before any dialog is shown; cancelling the dialog also returns.
                if ((_model?.CryptoBase?.NetChecker == null) || (dialog.ShowDialog() != DialogResult.OK))
                    return;
                // The file name is read while the dialog is still alive, before the using block
                // disposes it.
                path = dialog.FileName;
            }

            // The command is disabled while the archive is written and re-enabled after either
            // outcome, since the catch absorbs every exception.
            CreateInfoZipCommand.CanExecute = false;

            try
            {
                _model.CreateInfoZip(path);
                MessageBox.Show(Properties.Resources.VerifyForm_ArchiveCreated_Path + path
                    , @"Crypto+DE - " + Properties.Resources.VerifyForm_PackageConflictSituations
                    , MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                CryptoLogger.Log.Error(Properties.Resources.VerifyForm_CantCreatePCS, ex);
                MessageBox.Show(Properties.Resources.VerifyForm_CantCreatePCS
                    , @"Crypto+DE - " + Properties.Resources.VerifyForm_PackageConflictSituations
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            CreateInfoZipCommand.CanExecute = true;
        }

        /// <summary>
        /// Saves the content to a temporary file and opens it; a null path or a missing file ends
        /// with an error box instead. The command parameter must be a bool: true opens the file in
        /// Notepad, false passes the path alone to Process.Start.
        /// </summary>
        public void OpenContent(object openInNotepad)
        {
            var tempPath = _model.SaveContentToTemp();
            if (tempPath == null)
            {
                MessageBox.Show($@"Не удалось сохранить контент во временный файл"
                    , @"Crypto+DE - Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!File.Exists(tempPath))
            {
                MessageBox.Show($@"Файл {tempPath} не найден."
                    , @"Crypto+DE - Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if ((bool)openInNotepad)
            {
                System.Diagnostics.Process.Start("notepad.exe", tempPath);
            }
            else
            {
                System.Diagnostics.Process.Start(tempPath);
            }
        }

        /// <summary>
        /// Delegates the save to the stored model.
        /// </summary>
        public void SaveContentToFile()
        {
            _model.SaveContentToFile();
        }

        #endregion


        #region Комманды

        /// <summary>
        /// Bound by the view and set only in the constructor.
        /// </summary>
        public CommandHandler ShowProtocolCommand { get; private set; }
        public CommandHandler CreateInfoZipCommand { get; private set; }
        public CommandHandler OpenContentCommand { get; private set; }
        public CommandHandler SaveContentToFileCommand { get; private set; }
        #endregion


        #region Свойства

        public string HeaderTitle
        {
            get => _headerTitle;
            set
            {
                if (value == _headerTitle)
                    return;
                _headerTitle = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Equals on a dictionary compares references, so assigning a new dictionary with the same
        /// entries still raises PropertyChanged.
        /// </summary>
        public Dictionary<string, string> ContentInfo
        {
            get => _contentInfo;
            set
            {
                if (Equals(value, _contentInfo))
                    return;
                _contentInfo = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<string, string> Parameters
        {
            get => _parameters;
            set
            {
                if (Equals(value, _parameters))
                    return;
                _parameters = value;
                OnPropertyChanged();
            }
        }

        public string ContentPreview
        {
            get => _contentPreview;
            set
            {
                if (value == _contentPreview) 
                    return;
                _contentPreview = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced by a new instance, not updated, each time a VerifyModel is assigned.
        /// </summary>
        public SignatureListVM SignatureList
        {
            get => _signatureList;
            set
            {
                if (Equals(value, _signatureList))
                    return;
                _signatureList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from Status only while ShowFinalResult is true; otherwise it keeps its last value.
        /// </summary>
        public bool FinalResult
        {
            get => _finalResult;
            set
            {
                if (value == _finalResult)
                    return;
                _finalResult = value;
                OnPropertyChanged();
            }
        }

        public bool ShowFinalResult
        {
            get => _showFinalResult;
            set
            {
                if (value == _showFinalResult)
                    return;
                _showFinalResult = value;
                OnPropertyChanged();
            }
        }

        public bool EnabledIcon
        {
            get => _enabledIcon;
            set
            {
                if (value == _enabledIcon)
                    return;
                _enabledIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property that raises no PropertyChanged; it caches the protocol file path for
        /// ShowProtocol and is cleared on every model assignment.
        /// </summary>
        public string ProtocolPath { get; set; }

        public ResultType? Status
        {
            get => _status;
            set
            {
                if (value == _status)
                    return;
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every assignment resets ProtocolPath, even when the same model is assigned again, so the
        /// next ShowProtocol call regenerates the protocol.
        /// </summary>
        public Models.IItemActionModel Model
        {
            get => _model;
            set
            {
                // Any value that is not a VerifyModel, null included, becomes null here and clears
                // the view-model.
                _model = value as Models.VerifyModel;
                ProtocolPath = null;
                if (_model == null)
                {
                    ClearModel();
                    return;
                }

                ShowFinalResult = _model.ShowFinalResult;
                HeaderTitle = _model.ContentTitle;
                Description = _model.ContentDescription;
                ContentInfo = _model.ContentInfoParam();
                Parameters = SelreRaFormUtils.GetParamsAfterVerify(_model.VerifyJson);
                ContentPreview = _model.GetContentPreview(LengthContentPreview);
                // Order matters: the list is built over the same model and ShowVerifyResult runs
                // before GetStatus reads its signature counts, and FinalResult below depends on
                // that Status.
                SignatureList = new SignatureListVM() { Model = _model };
                SignatureList.ShowVerifyResult();
                Status = GetStatus();
                EnabledIcon = _model.EnabledIcon;

                if (ShowFinalResult)
                {
                    // True only for Success; Issues or a null status, meaning no signatures, gives
                    // false.
                    FinalResult = (Status.HasValue && (Status.Value == ResultType.Success));
                }
            }
        }

        #endregion



        #region Поля

        /// <summary>
        /// Kept as the concrete VerifyModel, since the commands call members that IItemActionModel
        /// does not declare.
        /// </summary>
        private Models.VerifyModel _model;
        private string _headerTitle;
        private string _description;
        private Dictionary<string, string> _contentInfo;
        private Dictionary<string, string> _parameters;
        private string _contentPreview;
        private SignatureListVM _signatureList;
        private bool _finalResult;
        private bool _showFinalResult;
        private bool _enabledIcon;
        private ResultType? _status;

        #endregion
    }
}
