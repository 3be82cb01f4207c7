using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class PluginLoaderTests
    {
        [Fact]
        public void ListsPluginAssembliesWithVersionsInASecondDomain()
        {
            // As the client does: a second domain over out/, PluginLoader from out/lib, the list from its data slot
            var domain = AppDomain.CreateDomain("pluginLoader", null,
                new AppDomainSetup { ApplicationBase = OutTree.Root, PrivateBinPath = "lib" });
            try
            {
                // The loader is created inside the second domain from out/lib, not from the test's
                // own copy.
                var loader = (PluginLoader.PluginLoader)domain.CreateInstanceFromAndUnwrap(
                    Path.Combine(OutTree.Root, "lib", "PluginLoader.dll"), typeof(PluginLoader.PluginLoader).ToString());
                // LoadCurrentPlugins runs in that domain and leaves the name-to-version map in its
                // pluginList slot.
                domain.DoCallBack(loader.LoadCurrentPlugins);
                var plugins = (Dictionary<string, string>)domain.GetData("pluginList");
                Assert.True(Version.TryParse(plugins["TlsPlugin"], out _));
                // CrPluginAPI must not be listed as a plugin.
                Assert.DoesNotContain("CrPluginAPI", plugins.Keys);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
