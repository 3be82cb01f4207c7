using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CrClient
{
    public static class AssemblyResolver
    {
        internal static void Hook()
        {
            var curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (curDir == null)
                return;
            // The folder list is taken once here; add-on folders created later are never searched,
            // and a missing plugins folder makes this call throw.
            var folders = Directory.GetDirectories(Path.Combine(curDir, "plugins"));

            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
            {
                var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
                if (loadedAssembly != null)
                    return loadedAssembly;

                var requestedAssemblyName = new AssemblyName(args.Name);
                // Returning null lets the runtime fall back for optional lookups; throwing here
                // would break serializer generation and resource probing.
                if (requestedAssemblyName.Name.EndsWith(".xmlserializers", StringComparison.OrdinalIgnoreCase))
                    return null;
                if (requestedAssemblyName.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                    return null;

                string location = null;

                var subFolder = Environment.Is64BitProcess ? "x64" : "x86";

                // some dll's are foolish enough to only reside in the x64 or x86 subfolder.
                foreach (string folder in folders)
                {
                    // The bitness subfolder is checked before its parent, so its copy takes
                    // precedence.
                    var subFolderPath = Path.Combine(folder, subFolder);
                    if (Directory.Exists(subFolderPath))
                        location = FindAssemblyInDir(requestedAssemblyName, subFolderPath);

                    if (location == null) // try curren folder directly.
                        location =  FindAssemblyInDir(requestedAssemblyName, folder);

                    if (location != null)
                        return Assembly.LoadFrom(location);
                }

                // Throwing instead of returning null means an assembly absent from every folder
                // surfaces as this exception.
                throw new ApplicationException("Assembly " + args.Name + " not found");
            };

        }

        private static string FindAssemblyInDir(AssemblyName assemblyName, string dir)
        {
            return new[] { "*.dll", "*.exe" }
                .SelectMany(pattern => Directory.EnumerateFiles(dir, pattern))
                .FirstOrDefault(f =>
                {
                    try
                    {
                        // Only the simple name is compared; version, culture and public key token
                        // of the request are ignored, so the first file with a matching name wins.
                        return assemblyName.Name.Equals(
                            AssemblyName.GetAssemblyName(f).Name,
                            StringComparison.OrdinalIgnoreCase);
                    }
                    catch (BadImageFormatException)
                    {
                        // Native or non-.NET files in the folder are skipped.
                        return false;
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException($"Error loading assembly {f}", e);
                    }
                });
        }
    }
}
