using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using log4net;
using SyncPlugin.Enums;
using SyncPlugin.Wizards.Pages.Common;

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Shows the document wizard as a modal dialog and reports its outcome through tray balloon
    /// tips.
    /// </summary>
    public class SkziDocumentWizard
    {
        private const    string Title = "Мастер по работе с документами по учету СКЗИ";
        private readonly VisualDelegate _visualDelegate;
        private readonly ActiveIcon     _activeIcon;

        private static readonly ILog Log = LogManager.GetLogger(typeof(SkziDocumentWizard));

        public SkziDocumentWizard(VisualDelegate visualDelegate, ActiveIcon activeIcon)
        {
            _visualDelegate = visualDelegate;
            _activeIcon     = activeIcon;
        }

        public void Execute()
        {
            try
            {
                // The start page gets this map to collect parameters for each document type.
                var documentsParams = new Dictionary<SkziDocumentType, Dictionary<string, object>>();
                var window = new WizardWindow
                {
                    StartPage = new StartPage(documentsParams)
                };

                window.LoadWizard();
                _visualDelegate.OnSetIcon(_activeIcon);

                try
                {
                    _visualDelegate.OnShowBaloonTip(Title, "Начало работы мастера", ToolTipIcon.Info, 0);

                    var result = window.ShowDialog();
                    if (result != DialogResult.OK)
                    {
                        _visualDelegate.OnShowBaloonTip(Title, "Пользователь отменил работу с мастером", ToolTipIcon.Warning, 0);
                        return;
                    }

                    _visualDelegate.OnShowBaloonTip(Title, "Мастер завершил работу", ToolTipIcon.Info, 0);
                }
                finally
                {
                    // The tray icon is cleared even when the dialog was cancelled or threw an
                    // exception.
                    _visualDelegate.OnCleanIcon();
                }
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время работы мастера", e);
                _visualDelegate.OnShowBaloonTip(Title, 
                                                "Мастер завершил работу с ошибкой: " + e.Message, 
                                                ToolTipIcon.Error, 
                                                0);
            }
        }
    }
}
