using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.Remoting;
using CrPluginAPI;
using CrPluginAPI.Abstract;
using log4net;
using Newtonsoft.Json.Linq;
using DownloadPlugin.Abstract;
using DownloadPlugin.Entities;

namespace DownloadPlugin.Implementation
{
    public partial class RegistryBuilder : IRegistryBuilder
    {
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private const string RootElement = "Root";
        private const string TslElement = "Tsl";

        private readonly ICryptoDelegate _cryptoDelegate;
        private readonly IDataLoader _dataLoader;
        private readonly LoadWindow _loadWindow;
        private readonly RegistryManager _registryManager;

        private bool _isAborted;

        public bool IsAborted()
        {
            return _isAborted;
        }

        private event TextAppender TextAppend;

        private event ProgressAppender ProgressAppend;

        private event CountSetter CountSet;

        public RegistryBuilder(RegistryManager registryManager, ICryptoDelegate cryptoDelegate,
            IDataLoader dataLoader, LoadWindow loadWindow)
        {
            _cryptoDelegate = cryptoDelegate;
            _dataLoader = dataLoader;
            _loadWindow = loadWindow;
            _registryManager = registryManager;
            // Without a load window, no text or progress handlers are attached.
            if (loadWindow == null) return;
            TextAppend += loadWindow.AddText;
            ProgressAppend += loadWindow.Increment;
            CountSet += loadWindow.SetProgressBarValues;
            loadWindow.BreakLoad += () => _isAborted = true;
        }


        /// <summary>
        /// Asks the crypto server about a downloaded list and records it in crlsDictionary; returns
        /// false with errMsg set on rejected replies.
        /// </summary>
        private bool ReadCrlData(string key, string saveFolder, byte[] buf, string targetPath, Dictionary<string, string> crlsDictionary, out string errMsg)
        {
            var parameters = new Dictionary<string, string> { { "key", key }, { "saveFolder", saveFolder }, { "buf", Convert.ToBase64String(buf) }, { "targetPath", targetPath } };

            try
            {
                var result = _cryptoDelegate.GetCrlData(parameters);
                var msg = "Отсутствуют данные о загруженном crl";
                
                if (result != null && (result.Data != null || result.Success == -1))
                {
                    // A Success of -1 marks a failed reply, and its Message is passed back to the
                    // caller.
                    if (result.Success == -1)
                    {
                        Log.Error(result.Message);
                        errMsg = result.Message;
                        return false;
                    }
                    var jCrl = JObject.Parse(result.Data);
                    jCrl["Url"] = _registryManager.GetBaseUrl() + jCrl["Url"].ToString();
                    // With no key passed in, the list's own AuthorityKeyIdentifier becomes the
                    // dictionary key.
                    if (key == null) key = (string)jCrl["AuthorityKeyIdentifier"];
                    // Only the first list seen for a key is stored; later ones with the same key
                    // are ignored.
                    if (key != null && !crlsDictionary.ContainsKey(key))
                        crlsDictionary.Add(key, jCrl.ToString());
                }
                else Log.Warn(msg);
                
                // Failure is reported only when there is neither a reply nor a key, so a reply
                // without Data still returns true.
                if (key == null && result == null)
                {
                    errMsg = msg;
                    return false;
                }
                msg = $"Добавлен crl с ключом {key}";
                
                Log.Info(msg);
                errMsg = null;
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получении данных о crl от криптосервера", e);
            }

            // On an exception the result is false with errMsg null, so callers get no message
            // text.
            errMsg = null;
            return false;
        }
    }
}
