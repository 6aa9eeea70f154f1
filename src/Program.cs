/*
 * Either writes a text summary of one analysis to a file and exits, or opens the main window. Both
 * paths use the same demo profile, so demo data can be produced headless or on screen.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            AppInfo.Init("LanmeLio Upgrade Advisor", "upgrade", "1.0");
            int profile = 0;
            // --demo alone selects profile 1, and --demo-profile overrides that only with an
            // integer from 1 to 3; any other value is ignored. Without --demo the profile stays 0,
            // which means a real collection.
            if (KitProgram.HasFlag(args, "--demo"))
            {
                profile = 1;
                string profileText = KitProgram.Option(args, "--demo-profile");
                if (profileText != null && int.TryParse(profileText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int profileValue) && profileValue >= 1 && profileValue <= 3)
                {
                    profile = profileValue;
                }
            }

            string summaryOut = KitProgram.Option(args, "--summary-out");
            if (summaryOut != null)
            {
                // Invariant culture keeps numbers in the written summary formatted the same way
                // under every locale.
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                try
                {
                    Snapshot snap = profile > 0 ? DemoData.Create(profile) : Collector.Collect();
                    // Written as UTF-8 without a byte-order mark. Any exception during collection,
                    // analysis or writing is logged and turns into exit code 1 instead of 0.
                    File.WriteAllText(summaryOut, Advisor.Summary(Advisor.Analyze(snap)), new UTF8Encoding(false));
                    return 0;
                }
                catch (Exception ex)
                {
                    KitProgram.LogError(ex);
                    return 1;
                }
            }
            // Reached only without --summary-out; the window is built with the same profile.
            return KitProgram.Run(args, delegate(string[] a) { return new MainWindow(profile); });
        }
    }
}
