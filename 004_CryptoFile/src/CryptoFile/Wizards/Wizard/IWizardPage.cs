// The wizard page contract and the wizard window are 012's (SyncPlugin/src/Wizards), compiled in here
// by link from CryptoFile.csproj; this alias makes 012's IWizardPage the one the pages name.
global using IWizardPage = SyncPlugin.Wizards.Pages.IWizardPage;
