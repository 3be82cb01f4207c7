// The wizard page contract and the wizard window are SyncPlugin's (SyncPlugin/src/Wizards), compiled in here
// by link from CryptoFile.csproj; this alias makes SyncPlugin's IWizardPage the one the pages name.
global using IWizardPage = SyncPlugin.Wizards.Pages.IWizardPage;
