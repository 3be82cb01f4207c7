#region using

using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using SyncPlugin.Enums;

#endregion

namespace SyncPlugin.Wizards.Pages
{
    /// <summary>
    /// Base for wizard pages; every member is a neutral default, so a page that overrides nothing
    /// shows an empty title, stays valid and blocks moving forward.
    /// </summary>
    public class WizardPage : UserControl, IWizardPage
    {
        #region Constructor/Destructor

        protected WizardPage()
        {
            ValidationMessage = new StringBuilder();
            Parameters = new Dictionary<SkziDocumentType, Dictionary<string, object>>();
        }

        /// <summary>
        /// The dictionary is kept by reference, so pages built with the same instance see each
        /// other's parameters.
        /// </summary>
        protected WizardPage(Dictionary<SkziDocumentType, Dictionary<string, object>> parameters)
        {
            ValidationMessage = new StringBuilder();
            Parameters = parameters;
        }

        #endregion

        #region Implementation of IWizardPage

        protected Dictionary<SkziDocumentType, Dictionary<string, object>> Parameters { get; }

        public virtual string Title => string.Empty;

        public virtual string SubTitle => string.Empty;

        public virtual UserControl Content => this;

        public virtual StringBuilder ValidationMessage { get; }

        public virtual bool IsBusy { get; protected set; }

        /// <summary>
        /// Defaults to false, so a derived page must override this before the wizard can move past
        /// it.
        /// </summary>
        public virtual bool CanMoveNext => false;

        public virtual void LoadPage()
        {
        }

        public virtual void SavePage()
        {
        }

        public virtual void Cancel()
        {
        }

        public virtual bool CheckPageIsValid()
        {
            return true;
        }

        public virtual IWizardPage GetNextPage()
        {
            // Null here means this page names no next page.
            return null;
        }

        #endregion
    }
}
