/*
 * Runs a chain of IWizardPage objects inside one form. Each page's Content is docked into the page
 * panel, Next follows the page's own GetNextPage, and Previous pops the history list ChainPages.
 * StartPage must be set before LoadWizard is called. Next and Ready validate the page first; Ready
 * and Cancel both set DialogResult and raise WizardCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyncPlugin.Wizards.Pages;

namespace SyncPlugin.Wizards
{
    /// <summary>
    /// Главная форма Водопровода Выполнения Страниц Свойств
    /// </summary>
    public partial class WizardWindow : Form
    {
        public delegate void WizardCompletedEventHandler();

        public event WizardCompletedEventHandler WizardCompleted;

        public WizardWindow()
        {
            InitializeComponent();
            ChainPages = new List<IWizardPage>();
            StartPage = null;
            CurrentPage = null;
        }

        public IWizardPage StartPage { get; set; }

        public IWizardPage CurrentPage { get; private set; }
        public List<IWizardPage> ChainPages { get; private set; }

        /// <summary>
        /// Every page that SaveCurrentPage has saved, each listed once, so Cancel still reaches
        /// pages that were left by going back.
        /// </summary>
        private readonly List<IWizardPage> _savedPages = new List<IWizardPage>();

        private void NotifyWizardCompleted()
        {
            WizardCompleted?.Invoke();
        }

        private void SaveCurrentPage()
        {
            CurrentPage.SavePage();
            if (!_savedPages.Contains(CurrentPage)) _savedPages.Add(CurrentPage);
        }

        /// <summary>
        /// Функция проверки правильности заполнения страницы
        /// </summary>
        /// <returns>Результат проверки</returns>
        private bool CheckPageIsValid()
        {
            if (CurrentPage.CheckPageIsValid()) return true;
            MessageBox.Show(this, CurrentPage.ValidationMessage.ToString(), @"Мастер - Ошибка введенных данных",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        public void UpdateNavigation()
        {
            // On the start page the history is empty, so Previous is disabled; this keeps
            // MoveToPreviousPage from calling Last on an empty list, which throws.
            btnPrevious.Enabled = ChainPages.Any();
            var canMoveNext = CurrentPage.CanMoveNext; 
            // Exactly one of Next and Ready is shown and enabled, chosen by the current page's
            // CanMoveNext.
            btnReady.Enabled = !canMoveNext;
            btnReady.Visible = !canMoveNext;
            btnNext.Enabled = canMoveNext;
            btnNext.Visible = canMoveNext;
        }

        private void LoadCurrentPage()
        {
            // The panel is cleared first so only one page's Content is shown; LoadPage runs after
            // the content and titles are in place.
            pnlPage.Controls.Clear();
            pnlPage.Controls.Add(CurrentPage.Content);
            lblTitle.Text = CurrentPage.Title;
            lblSubTitle.Text = CurrentPage.SubTitle;
            CurrentPage.Content.Dock = DockStyle.Fill;
            CurrentPage.LoadPage();
            UpdateNavigation();
        }

        public void LoadWizard()
        {
            MoveToNextPage(StartPage);
        }

        public void MoveToNextPage(IWizardPage nextPage)
        {
            // The page being left goes onto the history so Previous can return to it. A null next
            // page leaves CurrentPage null and the panel unchanged.
            if (CurrentPage != null)
            {
                ChainPages.Add(CurrentPage);
            }
            CurrentPage = nextPage;
            if (CurrentPage == null) return;
            LoadCurrentPage();
        }

        public void MoveToPreviousPage()
        {
            CurrentPage = ChainPages.Last();
            ChainPages.Remove(CurrentPage);
            if (CurrentPage == null) return;
            LoadCurrentPage();
        }

        public void LoadNextPage(uint pageIndex, uint previousPageIndex, bool savePreviousPage)
        {
            // Its three arguments are not used; it advances like Next, but without validation or
            // saving.
            MoveToNextPage(CurrentPage.GetNextPage());
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            // Going back saves the page without validating it, so partly filled input is kept.
            SaveCurrentPage();
            MoveToPreviousPage();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (!CheckPageIsValid()) return;
            SaveCurrentPage();
            MoveToNextPage(CurrentPage.GetNextPage());
        }

        private void btnReady_Click(object sender, EventArgs e)
        {
            if (!CheckPageIsValid()) return;
            CurrentPage.SavePage();
            // Setting DialogResult closes the form when it was opened with ShowDialog.
            DialogResult = DialogResult.OK;
            NotifyWizardCompleted();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            // Pages in the history and every page saved so far get Cancel.
            foreach (var page in ChainPages.Union(_savedPages))
            {
                // Union drops duplicates, so a page that is both in the history and saved gets
                // Cancel once.
                page.Cancel();
            }
            NotifyWizardCompleted();
        }
    }
}
