using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace LanmeLio.Kit
{
    /// <summary>Opens web links in the default browser.</summary>
    internal static class Links
    {
        public static void Open(IWin32Window owner, string url)
        {
            try
            {
                // Off Windows the shell can't start a URL itself, so xdg-open hands it to the browser.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                else
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show(owner, "Couldn't open the link " + url + ": " + ex.Message, AppInfo.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
