using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CrPluginAPI;
using CrPluginAPI.Implementation;
using DownloadPlugin.Implementation;
using DownloadPlugin.Properties;
using log4net;
using Newtonsoft.Json.Linq;

namespace DownloadPlugin
{
    /// <summary>
    /// Плагин загрузки: формирует реестр УЦ из TSL (сертификаты, CRL), подписывает RegistryIndex.xml и
    /// Registry.2.0.xml, публикует их в каталог публикации и отправляет отчёт по почте
    /// </summary>
    public class DownloadPlugin : CrPlugin
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadPlugin));

        /// <summary>
        /// Signed in this order. Signing stops at the first failure, so a failed index leaves the
        /// registry file unsigned.
        /// </summary>
        private static readonly string[] RegistryFiles = { "RegistryIndex.xml", "Registry.2.0.xml" };

        private ParamsForm _form;

        private Panel _settingsPanel;

        private TabControl _settingsTabControl;

        public override void SettingsPanel(Panel value)
        {
            _settingsPanel = value;
        }

        public override Panel GettingsPanel()
        {
            // AfterStart must have run first, because _form is created there.
            _settingsPanel = _form.GetSettingsPanel();
            return _settingsPanel;
        }

        public override void SettingsTabControl(TabControl value)
        {
            _settingsTabControl = value;
        }

        public override TabControl GettingsTabControl()
        {
            return _settingsTabControl;
        }

        protected override void Initialize()
        {
            Title = "Загрузка реестра TSL, сертификатов, CRL";
            // The log level is applied here and again after settings are saved from the form.
            SetLevel(Settings.Default.logLevel);
        }

        public override void AfterStart()
        {
            _form = new ParamsForm();
            SettingsPanel(_form.GetSettingsPanel());
        }

        protected override void InitActiveIcon()
        {
            //no op
        }

        protected override void InitFuncLists()
        {
            // One empty parameter list is shared by the web table and the local table. The task
            // operation is the only entry.
            var parameters = new List<string>();
            WebFuncList.Add(SelreRaOperationEnum.SelreRaOperationExecuteTask.ToString(), parameters);
            FuncList.Add(SelreRaOperationEnum.SelreRaOperationExecuteTask.ToString(), parameters);
        }

        public override object OnExecute(SelreRaOperationEnum methodName, Dictionary<string, string> parameters, bool isWeb)
        {
            // The method is checked against the table for the calling channel. Any listed method
            // runs Download.
            if (!(isWeb ? WebFuncList : FuncList).ContainsKey(methodName.ToString()))
            {
                var err = $"Метод {methodName} не задан.";
                Log.Error(err);
                return new CrResult(CrPluginConst.ERROR, err);
            }
            return Download();
        }

        /// <summary>
        /// Загрузка реестра: формирование, подписание, публикация и отчёт; менеджер реестра - на один запуск
        /// </summary>
        public CrResult Download()
        {
            Log.Info("Запуск загрузки реестра TSL, сертификатов, CRL");
            // Using one manager per run means it is disposed after the report has been sent.
            using (var manager = new RegistryManager(VisualDelegate, new CryptoDelegate(typeof(DownloadPlugin)), Title))
            {
                var result = manager.CreateRegistry(Settings.Default.downloadMode);
                // Signing and publishing happen only after the registry was created successfully.
                if (result != null && result.Success == CrPluginConst.SUCCESS)
                {
                    // A null result from SignFile counts as a failure.
                    var unsigned = RegistryFiles.FirstOrDefault(file => manager.SignFile(file, true)?.Success != CrPluginConst.SUCCESS);
                    if (unsigned != null)
                        result = new CrResult(CrPluginConst.ERROR, $"Не удалось подписать файл {unsigned}, публикация не выполнена.");
                    else if (!manager.CopyFiles())
                        result = new CrResult(CrPluginConst.ERROR, "Не удалось опубликовать реестр.");
                }
                // Any failure message goes into the report as a warning. The report is sent
                // whether the run succeeded or not.
                if (result != null && result.Success != CrPluginConst.SUCCESS)
                    manager.AddWarning(result.Message);
                manager.SendReport();
                Log.InfoFormat("Загрузка реестра завершена: {0}", result?.Message);
                // A null result from CreateRegistry is reported to the caller as an error.
                return result ?? new CrResult(CrPluginConst.ERROR, "Реестр не был сформирован.");
            }
        }

        public override void OnStop()
        {
            //no op
        }

        public override List<CrMenuItem> GetToolStripItems()
        {
            return new List<CrMenuItem>
            {
                new CrMenuItem("Загрузка реестра TSL, сертификатов, CRL", null, OnClick)
            };
        }

        private void OnClick(object sender, EventArgs eventArgs)
        {
            // The run happens off the UI thread so the menu does not freeze. A background thread
            // does not keep the process alive on exit.
            new Thread(() => Download()) { IsBackground = true }.Start();
        }

        public override JObject GetSpecialInfo(Type getType)
        {
            return null;
        }

        public override string GetFilesPath()
        {
            return null;
        }

        public override SettingsPropertyCollection GetSettingsPropertyCollection()
        {
            var settingsCollection = new SettingsPropertyCollection();
            foreach (SettingsProperty property in Settings.Default.Properties)
                settingsCollection.Add(new SettingsProperty(property) { DefaultValue = Settings.Default[property.Name] });
            settingsCollection.Add(new SettingsProperty("pluginVersion") { DefaultValue = Version });
            return settingsCollection;
        }

        public override void SaveSettingsFromForm()
        {
            _form.UpdateAppSettings();
            SetLevel(Settings.Default.logLevel);
        }

        public override void MandatoryAction()
        {
            //no op
        }

        protected override void SetCommonName()
        {
            CommonName = "crpSettingsDownloadPlugin";
        }

        protected override ApplicationSettingsBase GetPluginSettings()
        {
            return Settings.Default;
        }

        protected override string[] GetFilesForCheck()
        {
            return new string[0];
        }

        public override string GetPluginDirectory()
        {
            return "downloadPlugin";
        }

        public override void SetOrderNumber()
        {
            OrderNumber = 6;
        }

        public override bool IsEnabled()
        {
            return Settings.Default.enabled;
        }

        public override void SetEnabledValue(bool value)
        {
            Settings.Default.enabled = value;
            // Saved immediately, so the flag persists without a separate settings save.
            Settings.Default.Save();
        }

        public override void ResetSettings()
        {
            // Rereads the stored values and discards changes made in memory.
            Settings.Default.Reload();
        }
    }
}
