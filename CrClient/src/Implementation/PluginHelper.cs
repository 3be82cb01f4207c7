/*
 * Keeps the client's installed plugins current at start-up. ExecuteUpdateOnStart drives the work.
 * LoadCurrentPlugins builds a name-to-version map inside a temporary AppDomain. That map is
 * compared with the list the sync plugin returns. For each remote entry that is new or newer,
 * UpdatePlugin fetches the archive and its detached signature through the sync plugin,
 * CheckSignature verifies them, and UpdatePluginFile unpacks the archive. Files that cannot be
 * overwritten during extraction are scheduled for a move at reboot through MoveFileEx. The only
 * instance state is the list of attribute names that CheckSignature accepts when it matches the
 * signer's subject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using CrClient.Abstract;
using CrPluginAPI;
using Ionic.Zip;
using PluginLoader;

namespace CrClient.Implementation
{
    public class PluginHelper : IPluginHelper
    {
        /// <summary>
        /// Entries are written under the CrManager logger name, not under PluginHelper.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CrManager));
        private const string SyncPluginDll = "SyncPlugin.dll";
        private const string PluginsDir = "plugins";
        /// <summary>
        /// CheckSignature compares this value with the signer attribute value using ordinal,
        /// case-sensitive equality, after trimming surrounding double quotes.
        /// </summary>
        private const string CryptoUpdateService = "Crypto+ Update Service";
        private const string CryptoServerPlugin = "CryptoServer";
        /// <summary>
        /// Key removed from the version map when no sync plugin is available.
        /// </summary>
        private const string SyncPlugin = "SyncPlugin";

        /// <summary>
        /// Attribute names, compared case-insensitively, whose value in the signer subject may
        /// carry the expected owner name. The constructor fills it and CheckSignature only reads it
        /// through Any, so a duplicate entry changes nothing.
        /// </summary>
        private readonly List<string> _verifyRdnList;

        public PluginHelper()
        {
            _verifyRdnList = new List<string>
            {
                "cn",
                "UnstructuredName",
                "1.2.840.113549.1.9.2"
            };


            // FromOidValue throws CryptographicException when the platform has no entry for the
            // OID. The list then keeps only its three fixed names.
            try
            {
                _verifyRdnList.Add(Oid.FromOidValue("1.2.840.113549.1.9.2", OidGroup.All).FriendlyName);
            }
            catch (CryptographicException)
            {
            }


        }

        /// <summary>
        /// Flag values for MoveFileEx; they combine with the bitwise or operator.
        /// </summary>
        internal enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause after a false return,
        /// though MoveFile only uses the boolean.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// Moves nothing right away. It registers a rename of busyFile onto a new temp file at the
        /// next reboot, and the file stays where it is until then. GetTempFileName has already
        /// created that target as an empty file, so REPLACE_EXISTING is required for the deferred
        /// rename to overwrite it. Returns false if Windows rejects the request or the call throws.
        /// </summary>
        public bool MoveFile(string busyFile)
        {
            var newFileName = Path.GetTempFileName();
            Log.DebugFormat("Файл {0} будет перенесен в {1}", busyFile, newFileName);
            bool returnedValue = false;
            try
            {
                returnedValue = MoveFileEx(busyFile, newFileName, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT | MoveFileFlags.MOVEFILE_REPLACE_EXISTING);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }

            return returnedValue;
        }

        /// <summary>
        /// ext is passed to Directory.GetFiles as a search pattern, so it needs a wildcard such as
        /// "*.dll". The search covers every subdirectory. Invalid arguments are logged and the
        /// method returns without throwing.
        /// </summary>
        public void CleanDirectory(string dir, string ext)
        {
            if (string.IsNullOrWhiteSpace(dir))
            {
                Log.Error("Не задана директория для очистки.");
                return;
            }

            if (string.IsNullOrWhiteSpace(ext))
            {
                Log.Error("Не указано расширение файлов, которые требуется удалить.");
                return;
            }

            if (!Directory.Exists(dir))
            {
                Log.ErrorFormat("Директория {0} не существует, очистка невозможна.", dir);
                return;
            }

            // GetFiles itself is outside the try block, so an access error while enumerating
            // propagates to the caller.
            var libFiles = Directory.GetFiles(dir, ext, SearchOption.AllDirectories);
            foreach (var libFile in libFiles)
            {
                try
                {
                    // Each failed delete is logged and skipped, so one locked file does not stop
                    // the rest.
                    File.Delete(libFile);
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
        }

        /// <summary>
        /// Takes the first SyncPlugin.dll found anywhere under dir. A null dir, or no match (First
        /// throws and the exception is logged), yields null. A null result is also returned when
        /// the plugin reports itself disabled or when loading or construction fails.
        /// ExecuteUpdateOnStart treats null as "no synchronisation".
        /// </summary>
        public CrPlugin LoadSyncPlugin(string dir)
        {
            // Проверка наличия плагина.
            string pluginPath = null;
            try
            {
                if (dir != null)
                {
                    pluginPath = Directory.GetFiles(dir, SyncPluginDll, SearchOption.AllDirectories).First();
                }
            }
            catch (Exception e)
            {
                Log.Error("Файл плагина синхронизации не найден.", e);
            }

            if (pluginPath == null)
                return null;

            Log.DebugFormat("Выполняется поиск плагина по пути {0}", pluginPath);
            CrPlugin syncPlugin = null;
            try
            {
                // LoadFrom loads the assembly into the current domain, where it stays for the life
                // of the process.
                var syncPluginAssembly = Assembly.LoadFrom(pluginPath);
                // Only types whose direct base type is CrPlugin qualify; a type deriving from
                // CrPlugin through another class is not picked.
                var syncPluginTypes = syncPluginAssembly.GetTypes().Where(type => type.BaseType == typeof(CrPlugin));
                // First throws when no type qualifies. CreateInstance needs a public parameterless
                // constructor. Both failures land in the catch below.
                syncPlugin = (CrPlugin)Activator.CreateInstance(syncPluginTypes.ToArray().First());
                if (!syncPlugin.IsEnabled())
                {
                    Log.WarnFormat("Плагин синхронизации был найден, но но может быть подключен в соответствии с выставленными настройками.");
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                // A ReflectionTypeLoadException from GetTypes carries per-type causes in
                // LoaderExceptions that its own message does not include.
                var reflectionTypeLoadException = e as ReflectionTypeLoadException;
                if (reflectionTypeLoadException != null)
                {
                    Log.Error(reflectionTypeLoadException.LoaderExceptions);
                }
            }

            return syncPlugin;
        }

        /// <summary>
        /// Unpacks a zip archive into the plugin's folder under plugins/ (else plugins/&lt;lowercased
        /// name&gt;). Returns true even if some entries were skipped or failed; false only on a bad
        /// name, null data, or an archive-level error.
        /// </summary>
        public bool UpdatePluginFile(string pluginName, sbyte[] binaryData)
        {
            try
            {
                string appPath = Path.GetDirectoryName(Application.ExecutablePath);
                if (appPath == null)
                    return false;

                // The plugin name comes from directory data, so the combined path is checked to
                // stay under the plugins folder. A name like "..\\x" or a rooted path is rejected.
                // The plugin's existing folder whatever its case (one folder on Windows), else the lower-cased name.
                var pluginsPath = Path.Combine(appPath, PluginsDir);
                // Example: with pluginName "Foo" and an existing folder plugins\foo, that folder
                // is reused; with no match the target becomes plugins\foo. A null pluginName
                // throws in ToLower, reaches the outer catch and returns false.
                var extractPath = (Directory.Exists(pluginsPath) ? Directory.GetDirectories(pluginsPath) : new string[0])
                    .FirstOrDefault(dir => string.Equals(Path.GetFileName(dir), pluginName, StringComparison.OrdinalIgnoreCase))
                    ?? Path.Combine(pluginsPath, pluginName.ToLower());
                if (!IsInsideDirectory(pluginsPath, extractPath))
                {
                    Log.ErrorFormat("Недопустимое имя плагина {0}.", pluginName);
                    return false;
                }

                if (binaryData == null)
                    return false;

                // Casting through Array reinterprets the sbyte array as byte without copying,
                // since both element types are one byte wide.
                using (MemoryStream readStream = new MemoryStream((byte[])(Array)binaryData))
                {
                    int extracted = 0;
                    // A corrupt archive throws here and ends in the outer catch. The plugin
                    // directory is created only after the archive has been read.
                    ZipFile zip = ZipFile.Read(readStream);
                    if (!Directory.Exists(extractPath))
                    {
                        Log.WarnFormat("Директория {0} не существует! Будет создана.", extractPath);
                        Directory.CreateDirectory(extractPath);
                    }


                    foreach (ZipEntry e in zip.Entries)
                    {
                        // Files from the previous version are overwritten without prompting.
                        e.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        // dest is used only for the containment check and for the locked-file
                        // fallback. Example: an entry named "..\x.dll" resolves outside
                        // extractPath and is skipped.
                        var dest = Path.Combine(extractPath, e.FileName);
                        if (!IsInsideDirectory(extractPath, dest))
                        {
                            Log.WarnFormat("Элемент архива {0} указывает за пределы директории плагина и будет пропущен.", e.FileName);
                            continue;
                        }

                        try
                        {
                            e.Extract(extractPath);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc.Message);

                            // An extract failure is treated as a locked file: the current file is
                            // scheduled for a move at reboot and extraction is retried once. A
                            // failure on that retry is logged and the rest of the archive is still
                            // processed. The entry is never counted in extracted either way.
                            if (MoveFile(dest))
                            {
                                try
                                {
                                    e.Extract(extractPath);
                                }
                                catch (Exception retryExc)
                                {
                                    Log.Error(retryExc.Message);
                                }
                            }
                            else
                            {
                                Log.WarnFormat("Не удалось переместить файл {0}", dest);
                            }

                            continue;
                        }

                        // Counts only entries that succeeded on the first attempt. The count feeds
                        // the log line and does not affect the return value.
                        extracted++;
                    }

                    Log.Info(string.Format("Успешно распаковано элементов: {0}", extracted));
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Ошибка при распаковке архива с плагином {0}", pluginName), e);
            }

            return false;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator, so a
        /// sibling such as "plugins2" is not taken for "plugins". Example: with base C:\app\plugins
        /// the prefix is C:\app\plugins\. C:\app\plugins\foo passes, while C:\app\plugins2\foo and
        /// C:\app\plugins itself fail. The comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Expects PluginLoader.dll in dir\lib. A missing lib folder or any failure yields an empty
        /// map. The result can also be null when the loader leaves the "pluginList" slot unset, and
        /// ExecuteUpdateOnStart checks for that.
        /// </summary>
        private static Dictionary<string, string> LoadCurrentPlugins(string dir)
        {
            Dictionary<string, string> pluginsVersions = new Dictionary<string, string>();

            Log.Info(string.Format("Поиск плагинов в директории {0}", dir));
            var dllDir = Path.Combine(dir, "lib");
            if (!Directory.Exists(dllDir))
            {
                return pluginsVersions;
            }

            try
            {
                // First throws when the loader DLL is absent; the catch below logs the exception
                // and returns the empty map.
                var dllPath = Directory.GetFiles(dllDir, "PluginLoader.dll").First();
                // Plugins are enumerated in a separate domain, and the loader reports back through
                // the domain data slot "pluginList". The domain is unloaded once that is done.
                AppDomain secondaryAppDomain = AppDomain.CreateDomain("pluginLoader");
                try
                {
                    var loader = (PluginLoader.PluginLoader)secondaryAppDomain.CreateInstanceFromAndUnwrap(dllPath, typeof(PluginLoader.PluginLoader).ToString());
                    Log.Debug("Загрузка существующих плагинов в домен приложения...");
                    // DoCallBack runs the loader inside the secondary domain, so the plugin
                    // assemblies it loads are released when that domain is unloaded.
                    secondaryAppDomain.DoCallBack(loader.LoadCurrentPlugins);
                    Log.Debug("Загрузка существующих плагинов в домен приложения успешно завершена.");
                    // The slot must be read here, before the finally block unloads the domain.
                    pluginsVersions = (Dictionary<string, string>)secondaryAppDomain.GetData("pluginList");
                }
                finally
                {
                    AppDomain.Unload(secondaryAppDomain);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return pluginsVersions;
            }

            return pluginsVersions;
        }

        /// <summary>
        /// Verifies a detached CMS signature over the raw archive bytes. singnatureBytes must hold
        /// UTF-8 Base64 text. The method checks the signature value, then builds the first signer's
        /// certificate chain with online revocation, then requires a subject attribute named in
        /// _verifyRdnList whose value equals CryptoUpdateService. Null or empty input and every
        /// failure are logged and give false.
        /// </summary>
        public bool CheckSignature(sbyte[] cryptoServerBytes, sbyte[] singnatureBytes)
        {
            if (cryptoServerBytes == null || cryptoServerBytes.Length == 0)
            {
                Log.Error("Нет данных о новой версии плагина.");
                return false;
            }

            if (singnatureBytes == null || singnatureBytes.Length == 0)
            {
                Log.Error("Нет данных файла ЭП.");
                return false;
            }

            byte[] rawSignature;
            try
            {
                rawSignature = Convert.FromBase64String(Encoding.UTF8.GetString((byte[])(object)singnatureBytes));
            }
            catch (Exception ex)
            {
                Log.Error("При проверке ЭП произошла ошибка при декодировании ЭП.", ex);
                return false;
            }

            SignedCms signedCms;
            try
            {
                // Passing true marks the content as detached, so the archive bytes are supplied
                // here rather than read from the signature.
                signedCms = new SignedCms(new ContentInfo((byte[])(object)cryptoServerBytes), true);
                signedCms.Decode(rawSignature);
                // With true, only the signature value is verified; certificate trust is checked by
                // the chain build below.
                signedCms.CheckSignature(true);
            }
            catch (Exception ex)
            {
                Log.Error("При проверке сертификата ЭП новой версии плагина произошла ошибка.", ex);
                return false;
            }

            // Only the first signer is examined; any further SignerInfos are not checked.
            if (signedCms.SignerInfos.Count > 0)
            {
                var cert = signedCms.SignerInfos[0].Certificate;
                var collection = new X509Certificate2Collection(cert);

                Log.Info("Построение цепочки для проверки сертификата");

                // Revocation is checked for the signer. The extra store holds only the signer certificate
                // itself, so intermediates must come from the machine stores for Build to succeed.
                var chain = new X509Chain
                {
                    ChainPolicy =
                    {
                        RevocationFlag = X509RevocationFlag.EndCertificateOnly,
                        RevocationMode = X509RevocationMode.Online,
                        VerificationFlags = X509VerificationFlags.NoFlag
                    }
                };

                foreach (X509Certificate2 cert1 in collection)
                {
                    chain.ChainPolicy.ExtraStore.Add(cert1);
                }

                bool isBuilded;
                try
                {
                    // NoFlag tolerates no chain error, so an untrusted root, an expired
                    // certificate or revocation status that cannot be fetched online makes Build
                    // return false.
                    isBuilded = chain.Build(cert);
                }
                catch (Exception ex)
                {
                    Log.Error("При проверке сертификата ЭП новой версии плагина произошла ошибка.", ex);
                    return false;
                }

                if (!isBuilded)
                {
                    Log.Error("При проверке сертификата ЭП новой версии плагина произошла ошибка. Цепочка не была построена");
                    return false;
                }

                Log.InfoFormat("Имя владельца сертификата в ЭП новой версии плагина:{0}.", cert.SubjectName.Name);
                // Format(true) puts each relative name on its own line. Splitting on newline and
                // trimming (which also drops a carriage return) gives "name=value" items. Example:
                // the item "CN=value" splits into "CN" and "value". "CN" matches "cn" ignoring
                // case, and the value must equal CryptoUpdateService exactly.
                var name = cert.SubjectName.Format(true);
                Log.DebugFormat("Проверка имени владельца: {0}", name);
                if (name.Split('\n').FirstOrDefault(str =>
                {
                    var item = str.Trim().Split(new[] { '=' }, 2);
                    return item.Length == 2 && _verifyRdnList.Any(s => s.Equals(item[0], StringComparison.OrdinalIgnoreCase)) && item[1].Trim('"').Equals(CryptoUpdateService);
                }) == null)
                {
                    Log.Error("Некорректное имя владельца.");
                    return false;
                }
            }
            else
            {
                Log.Error("При проверке сертификата ЭП новой версии плагина произошла ошибка. Файле не найдены ЭП");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the name-to-version map of plugins to treat as active. Without a sync plugin,
        /// the local map is returned minus the SyncPlugin key. Otherwise each remote entry is
        /// handled in turn. Entries disabled remotely are dropped from the map. Entries whose local
        /// version is equal or higher are kept as they are. Newer or unknown entries are
        /// downloaded, and their remote version is recorded only if the update succeeds.
        /// </summary>
        public Dictionary<string, string> ExecuteUpdateOnStart(CrPlugin syncPlugin, string appPath)
        {
            Dictionary<string, string> pluginsVersions = LoadCurrentPlugins(appPath);
            if (pluginsVersions == null)
            {
                Log.Error("Плагины не были найдены.");
                return new Dictionary<string, string>();
            }

            foreach (KeyValuePair<string, string> plugin in pluginsVersions)
            {
                Log.InfoFormat("Обнаружен плагин {0}", plugin.Key);
            }

            // Синхронизация доступна не всегда.
            if (syncPlugin == null)
            {
                if (pluginsVersions.ContainsKey(SyncPlugin))
                {
                    pluginsVersions.Remove(SyncPlugin);
                }

                return pluginsVersions;
            }

            // OnStart is called before any OnExecute request on the sync plugin.
            syncPlugin.OnStart(null);
            // A null list keeps the local map unchanged. A result of another type throws
            // InvalidCastException, which is not caught here.
            var ldapPluginInfoes = ((List<LdapPlugin>)syncPlugin.OnExecute(CrPlugin.SelreRaOperationEnum.GetPluginList, null, false));
            if (ldapPluginInfoes == null)
            {
                return pluginsVersions;
            }

            foreach (var syncPluginInfo in ldapPluginInfoes)
            {
                if (pluginsVersions.ContainsKey(syncPluginInfo.Cn))
                {
                    if (!syncPluginInfo.Enabled)
                    {
                        Log.WarnFormat("Плагин {0} отключен в LDAP, будет проигнорирован.", syncPluginInfo.Cn);
                        pluginsVersions.Remove(syncPluginInfo.Cn);
                        continue;
                    }

                    // Было обновление приложения. Возможна ситуация, что устанавливается более старая версия.
                    var localPluginVer = new Version(pluginsVersions[syncPluginInfo.Cn]);
                    var ldapPluginVer = new Version(syncPluginInfo.Version);
                    var compResult = localPluginVer.CompareTo(ldapPluginVer);
                    if (compResult > 0)
                    {
                        Log.Info(string.Format("Версия плагина {0} старше версии из LDAP.", syncPluginInfo.Cn));
                        continue;
                    }

                    if (compResult == 0)
                    {
                        Log.Info(string.Format("Версия плагина {0} актуальна.", syncPluginInfo.Cn));
                        continue;
                    }

                    Log.Info(string.Format("Обнаружена новая версия плагина {0}.", syncPluginInfo.Cn));
                }
                else
                {
                    Log.InfoFormat("Обнаружен ранее не загруженный плагин");
                }

                // Entries absent from the local map also reach this point and are downloaded.
                if (UpdatePlugin(syncPlugin, syncPluginInfo))
                {
                    // A failed update leaves the local version in place, and an unknown plugin is
                    // then not added.
                    pluginsVersions[syncPluginInfo.Cn] = syncPluginInfo.Version;
                }
            }

            return pluginsVersions;
        }

        /// <summary>
        /// Requests the archive and then its signature with identical parameters, changing only
        /// binaryDataType. EntryDn identifies the entry to the sync plugin, while Cn names the
        /// extraction folder. Null results are rejected by CheckSignature's empty-data checks.
        /// </summary>
        private bool UpdatePlugin(CrPlugin syncPlugin, LdapPlugin item)
        {
            var param = new Dictionary<string, string>
            {
                { "binaryDataType", "Plugin" },
                { "pluginName", item.EntryDn }
            };
            // The direct cast throws if OnExecute returns anything other than an sbyte array or
            // null.
            var cryptoServerBytes = (sbyte[])syncPlugin.OnExecute(CrPlugin.SelreRaOperationEnum.GetBinaryData, param, false);

            param["binaryDataType"] = "Signature";
            var singnatureBytes = (sbyte[])syncPlugin.OnExecute(CrPlugin.SelreRaOperationEnum.GetBinaryData, param, false);
            if (!CheckSignature(cryptoServerBytes, singnatureBytes))
            {
                Log.Error("Не пройдена проверка ЭП новой версии плагина " + item.EntryDn);
                return false;
            }

            bool wasExtracted = UpdatePluginFile(item.Cn, cryptoServerBytes);
            return wasExtracted;
        }
    }
}
