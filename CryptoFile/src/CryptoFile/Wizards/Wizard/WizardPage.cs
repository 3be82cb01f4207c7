namespace CryptoFile.Wizards.Wizard
{
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;

    using static CrPluginAPI.CrPlugin;

    public class WizardPage : UserControl, IWizardPage
    {
        public WizardPage()
            : this(new Dictionary<SelreRaOperationEnum, Dictionary<string, string>>(), null)
        {
        }

        public WizardPage(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters)
            : this(parameters, null)
        {
        }

        public WizardPage(Dictionary<SelreRaOperationEnum, Dictionary<string, string>> parameters, Dictionary<string, string> pageParams)
        {
            // Keeps the caller's map rather than a copy, so pages built on the same map share what
            // each one saves.
            this.Parameters = parameters;
            this.PageParams = pageParams;
            this.ValidationMessage = new StringBuilder();
            this.IsBusy = false;
        }

        public Dictionary<SelreRaOperationEnum, Dictionary<string, string>> Parameters { get; private set; }
        protected Dictionary<string, string> PageParams { get; private set; }
        public virtual string Title => string.Empty;
        public virtual string SubTitle => string.Empty;
        public virtual UserControl Content => this;
        public StringBuilder ValidationMessage { get; private set; }
        public bool IsBusy { get; protected set; }
        /// <summary>
        /// Defaults to false, so a page that does not override this blocks moving forward.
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
            // Null by default, meaning the base page names no following page.
            return null;
        }
    }
}
