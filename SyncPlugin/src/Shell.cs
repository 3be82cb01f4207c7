using System;
using System.Diagnostics;

namespace SyncPlugin
{
    /// <summary>
    /// Opens a URL or a document with the desktop's handler: the shell on Windows, xdg-open on Linux, where
    /// Mono's Process.Start does not hand them over ("Cannot find the specified file").
    /// </summary>
    internal static class Shell
    {
        internal static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + target + "\"");
                return;
            }

            Process.Start(target);
        }
    }
}
