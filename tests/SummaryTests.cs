/*
 * Runs the program's entry point in-process and checks the summary file it writes, both for the
 * demos and for two scanned WMI files. It also checks the exit code 1 and the error-log entry on
 * failure. Main reaches Program's non-public static Main by reflection, so the arguments and
 * return value are exactly those of a real start.
 */
using System;
using System.IO;
using System.Reflection;
using LanmeLio.Upgrade;
using Xunit;

/// <summary>The written summary, started as the program starts: through Program.Main.</summary>
public class SummaryTests
{
    static int Main(params string[] args)
    {
        return (int)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
    }

    static string ErrorLog()
    {
        // The error log accumulates across runs, and a missing log reads as empty text.
        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanmeLio", "upgrade", "error.log");
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    [Fact]
    public void DemoWritesDemoOnesSummary()
    {
        string file = Path.GetTempFileName();
        Assert.Equal(0, Main("--summary-out", file, "--demo"));
        string text = File.ReadAllText(file);
        // The header line ends in CRLF and marks the data as demo data.
        Assert.StartsWith("LanmeLio Upgrade Advisor — summary (demo data)\r\n", text);
        Assert.Contains("PC: Dell Latitude 5500 (laptop)", text);
        Assert.Contains("Memory: 8 GB DDR4 SO-DIMM, 1 of 2 slots used", text);
        Assert.Contains("C: 91% full", text);
        Assert.Contains("Windows 11: Ready", text);
        Assert.Contains("Made with LanmeLio Upgrade Advisor 1.0", text);
    }

    [Theory]
    [InlineData("2", "Verdict: Consider a new PC")]
    [InlineData("3", "Windows 11: Fixable — Turn on AMD fTPM")]
    [InlineData("4", "PC: Dell Latitude 5500")]
    [InlineData("two", "PC: Dell Latitude 5500")]
    public void DemoProfileChoosesTheDemo(string profile, string expected)
    {
        // Profiles "4" and "two" name no demo, so the run falls back to demo 1 instead of failing.
        string file = Path.GetTempFileName();
        Assert.Equal(0, Main("--summary-out", file, "--demo", "--demo-profile", profile));
        Assert.Contains(expected, File.ReadAllText(file));
    }

    [Theory]
    [InlineData("laptop.txt", "PC: HP EliteBook 840 G7 Notebook PC (laptop)", "Memory: 8 GB DDR4 SO-DIMM, 1 of 2 slots used")]
    [InlineData("desktop.txt", "Also: 500 GB SATA SSD", "Memory: 16 GB DDR4 DIMM, 2 of 4 slots used")]
    public void ScanWritesThisPcsSummary(string pc, string expected, string memory)
    {
        string file = Path.GetTempFileName();
        using (TestSupport.Env("LANMELIO_WMI_FILE", TestSupport.Repo("stubs/wmi/" + pc)))
            Assert.Equal(0, Main("--summary-out", file));
        string text = File.ReadAllText(file);
        Assert.DoesNotContain("demo", text);
        Assert.Contains(expected, text);
        Assert.Contains(memory, text);
    }

    [Fact]
    public void FailureExitsWithOneAndLogs()
    {
        // Only text appended after this length counts, so entries from earlier runs cannot satisfy
        // the checks. The summary path sits in a directory that was never created, so writing it
        // fails.
        int logged = ErrorLog().Length;
        string unwritable = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "summary.txt");
        Assert.Equal(1, Main("--summary-out", unwritable, "--demo"));
        Assert.Contains(unwritable, ErrorLog().Substring(logged));
        logged = ErrorLog().Length;
        // With no WMI file configured the scan fails, and the log says why.
        using (TestSupport.Env("LANMELIO_WMI_FILE", null))
            Assert.Equal(1, Main("--summary-out", Path.GetTempFileName()));
        Assert.Contains("WMI is not available", ErrorLog().Substring(logged));
    }
}
