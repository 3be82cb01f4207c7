using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PluginLoader
{
    [Serializable]
    public class PluginLoader
    {
        /// <summary>
        /// Scans the plugins folder, keeps assemblies with a direct subclass of CrPlugin, and
        /// publishes product name to version under the "pluginList" key of the current domain.
        /// </summary>
        public void LoadCurrentPlugins()
        {
            var pluginNames = new Dictionary<string, string>();

            var currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Steps up one level, so "plugins" is a sibling of the folder holding this assembly;
            // at a drive root this yields null and nothing is published.
            currentFolder = Path.GetDirectoryName(currentFolder);
            if (currentFolder == null) return;
            currentFolder = Path.Combine(currentFolder, "plugins");
            // Searches subfolders too; this call sits outside the try, so a missing plugins folder
            // throws to the caller.
            var allFiles = Directory.GetFiles(currentFolder, "*.dll", SearchOption.AllDirectories);

            var setup = new AppDomainSetup {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                PrivateBinPath = "plugins"
            };

            var permission = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.None);
            permission.AddPermission(new System.Security.Permissions
                .ReflectionPermission(System.Security.Permissions.ReflectionPermissionFlag.MemberAccess));
            permission.AddPermission(new System.Security.Permissions
                .SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.Execution));
            permission.AddPermission(new System.Security.Permissions
                .UIPermission(System.Security.Permissions.UIPermissionWindow.AllWindows));
            permission.AddPermission(new System.Security.Permissions
                .FileIOPermission(System.Security.Permissions.FileIOPermissionAccess
                    .AllAccess,
                    currentFolder));

            try
            {
                AppDomain.CreateDomain("pluginReader", null, setup, permission);

                foreach (var file in allFiles)
                {
                    Assembly assembly;
                    try
                    {
                        // Files that are not loadable assemblies are skipped silently.
                        assembly = Assembly.LoadFrom(file);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    AssemblyProductAttribute info;
                    try
                    {
                        // Exact BaseType match, so only direct subclasses count; a type deriving
                        // through an intermediate class is not found.
                        var types = assembly.GetTypes().
                            Where(type => type.BaseType == typeof(CrPluginAPI.CrPlugin));
                        if (!types.Any()) continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    var productAttributes = assembly
                        .GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (productAttributes.Length == 0) continue;
                    info = (AssemblyProductAttribute)productAttributes[0];
                    try
                    {
                        // Keys are product names: a duplicate (or null) product throws, is logged,
                        // and the first entry seen is kept.
                        pluginNames.Add(info.Product, assembly.GetName().Version.ToString());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }

                AppDomain.CurrentDomain.SetData("pluginList", pluginNames);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
