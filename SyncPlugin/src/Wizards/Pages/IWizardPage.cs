using System.Text;
using System.Windows.Forms;

namespace SyncPlugin.Wizards.Pages
{
    /// <summary>
    /// A single wizard step. CanMoveNext and IsBusy control navigation, and GetNextPage gives the
    /// next step, so the page order is chosen by each page.
    /// </summary>
    public interface IWizardPage
    {
        string Title { get; }
        string SubTitle { get; }
        UserControl Content { get; }
        StringBuilder ValidationMessage { get; }
        bool IsBusy { get; }
        bool CanMoveNext { get; }
        void LoadPage();
        void SavePage();
        void Cancel();
        bool CheckPageIsValid();
        IWizardPage GetNextPage();
    }
}
