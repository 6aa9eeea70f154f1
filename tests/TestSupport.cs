using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Tests start windows and set the process's environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the tests share: the repository's files, the window's message loop and its controls.</summary>
internal static class TestSupport
{
    public static string Repo(string relative)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        return Path.Combine(dir, relative);
    }

    /// <summary>Runs the message loop until the condition holds; fails after ten seconds.</summary>
    public static void Pump(Func<bool> until)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!until())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    public static IEnumerable<Control> All(Control root)
    {
        foreach (Control c in root.Controls)
        {
            yield return c;
            foreach (Control d in All(c)) yield return d;
        }
    }

    /// <summary>The visible button with this text.</summary>
    public static Button Button(Control root, string text)
    {
        return All(root).OfType<Button>().Single(b => b.Text == text && b.Visible);
    }

    /// <summary>Sets an environment variable for one test and puts the old value back.</summary>
    public static IDisposable Env(string name, string value)
    {
        return new Restore(name, Environment.GetEnvironmentVariable(name), value);
    }

    sealed class Restore : IDisposable
    {
        readonly string name, old;

        public Restore(string name, string old, string value)
        {
            this.name = name;
            this.old = old;
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose() { Environment.SetEnvironmentVariable(name, old); }
    }
}
