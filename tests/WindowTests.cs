/*
 * Drives a real MainWindow the way a user would: it opens on demo 1 and waits for the header
 * subtitle to change before each check. Cards reads the window's single Panel and orders the cards
 * top to bottom, then left to right, so Card<T> and index lookups follow reading order. Keys go
 * through ProcessCmdKey by reflection. Opened links are read back from the file named in
 * LANMELIO_LINKS_FILE, with the repo's stubs folder put first on PATH.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanmeLio.Kit;
using LanmeLio.Upgrade;
using Xunit;
using static TestSupport;

/// <summary>The main window as a user drives it: its cards, header buttons, keys and links.</summary>
public class WindowTests : IDisposable
{
    readonly MainWindow w;

    public WindowTests()
    {
        // The name given here is the window title that the demo test expects.
        AppInfo.Init("LanmeLio Upgrade Advisor", "upgrade", "1.0");
        w = new MainWindow(1);
    }

    public void Dispose() { w.Dispose(); }

    void Open(Func<bool> ready)
    {
        w.Show();
        Pump(ready);
    }

    /// <summary>
    /// A null subtitle counts as empty, so waiting can begin before the header is filled.
    /// </summary>
    bool Showing(string subtitle) { return (w.Header.Subtitle ?? "").StartsWith(subtitle, StringComparison.Ordinal); }

    List<CardBase> Cards()
    {
        return w.Controls.OfType<Panel>().Single().Controls.OfType<CardBase>().OrderBy(c => c.Top).ThenBy(c => c.Left).ToList();
    }

    T Card<T>(Func<T, bool> which = null) where T : CardBase
    {
        return Cards().OfType<T>().First(c => which == null || which(c));
    }

    void Key(Keys keys)
    {
        Message msg = new Message();
        // Invoking the protected ProcessCmdKey with an empty Message sends a shortcut without a
        // real keystroke or focus.
        typeof(MainWindow).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { msg, keys });
    }

    [Fact]
    public void DemoOpensOnDemoOneWithEveryCardInFull()
    {
        Open(() => Showing("Dell Latitude 5500"));
        Assert.Equal("Dell Latitude 5500 · laptop · demo", w.Header.Subtitle);
        Assert.Equal("LanmeLio Upgrade Advisor", w.Text);
        Assert.Equal(new[] { "NoticeCard", "NoticeCard", "VerdictCard", "StatCard", "StatCard", "StatCard", "StatCard",
            "TopicCard", "TopicCard", "CheckListCard", "KeyValueCard", "CtaCard", "ToolsCard" }, Cards().Select(c => c.GetType().Name));
        Assert.Equal(new[] { "Memory (RAM)", "Storage" }, Cards().OfType<TopicCard>().Select(c => c.Title));
        List<CardBase> cards = Cards();
        // These are the layout rules every card must keep: it is tall enough for what
        // MeasureHeight asks at its width, it overlaps no other card, and every child control lies
        // inside its client area.
        foreach (CardBase c in cards)
        {
            Assert.True(c.Height >= c.MeasureHeight(c.Width), c.GetType().Name + " is cut off");
            Assert.DoesNotContain(cards, o => o != c && o.Bounds.IntersectsWith(c.Bounds));
            foreach (Control b in c.Controls) Assert.True(c.ClientRectangle.Contains(b.Bounds), b.Text + " sticks out of " + c.Title);
        }
    }

    [Fact]
    public void TopicCardWithNotesButNoRecsPutsTheNotesUnderTheSection()
    {
        TopicCard card = new TopicCard(w.T, "Storage");
        DrivesSection drives = new DrivesSection(null, new[] { new KvRow("Free", "23 GB", Tone.Neutral) }, "Windows didn't report any drives.");
        // The notes-only card must grow by more than 44 scaled units, so the notes take their own
        // block under the drives section.
        card.SetContent(drives, null, null);
        int bare = card.MeasureHeight(w.T.S(1000));
        card.SetContent(drives, null, new[] { "Windows' storage service didn't answer." });
        Assert.True(card.MeasureHeight(w.T.S(1000)) > bare + w.T.S(44));
    }

    [Fact]
    public void NextDemoCyclesThroughTheThreeDemos()
    {
        Open(() => Showing("Dell"));
        // Next demo steps 1 → 2 → 3 and then wraps back to 1.
        foreach (string next in new[] { "HP ProBook 450 G4", "MSI desktop", "Dell Latitude 5500" })
        {
            Button(w, "Next demo").PerformClick();
            Pump(() => Showing(next));
        }
    }

    [Fact]
    public void ScanShowsThisPcOrTheErrorCard()
    {
        using (Env("LANMELIO_WMI_FILE", Repo("stubs/wmi/laptop.txt")))
        {
            Open(() => Showing("Dell"));
            Button(w.Header, "Scan my PC").PerformClick();
            // Straight after the click, before any pumping, a single MessageCard replaces all
            // cards while the scan runs.
            Assert.IsType<MessageCard>(Cards().Single());
            Pump(() => Showing("HP EliteBook 840 G7"));
            Environment.SetEnvironmentVariable("LANMELIO_WMI_FILE", Repo("stubs/wmi/desktop.txt"));
            Key(Keys.F5);
            Pump(() => Showing("Dell OptiPlex 7050"));
            // Clearing the variable makes the next scan fail, which brings up the error card with
            // its Try again and Show demo buttons. Show demo returns to demo 1.
            Environment.SetEnvironmentVariable("LANMELIO_WMI_FILE", null);
            Button(w, "Rescan").PerformClick();
            Pump(() => Showing("Something went wrong"));
            MessageCard error = (MessageCard)Cards().Single();
            Button(error, "Try again");
            Button(error, "Show demo").PerformClick();
            Pump(() => Showing("Dell Latitude 5500"));
        }
    }

    [Fact]
    public void CopyPutsTheSummaryOnTheClipboardOnceAResultShows()
    {
        Clipboard.SetText("before");
        // No result is shown yet, so the shortcut must leave the clipboard as it was.
        Key(Keys.Control | Keys.Shift | Keys.C);
        Assert.Equal("before", Clipboard.GetText());
        Open(() => Showing("Dell"));
        Key(Keys.Control | Keys.Shift | Keys.C);
        Assert.Equal(Advisor.Summary(Advisor.Analyze(DemoData.Create(1))), Clipboard.GetText());
        // After a copy the button reads "Copied" and must revert to "Copy summary" between 1.5 and
        // 3 seconds later.
        Button copy = Button(w, "Copied");
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        Pump(() => copy.Text == "Copy summary");
        Assert.InRange(watch.ElapsedMilliseconds, 1500, 3000);
        Clipboard.SetText("before");
        copy.PerformClick();
        Assert.StartsWith("LanmeLio Upgrade Advisor — summary (demo data)", Clipboard.GetText());
    }

    [Fact]
    public void LinkButtonsOpenTheirLinks()
    {
        string links = Path.GetTempFileName();
        using (Env("PATH", Repo("stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH")))
        using (Env("LANMELIO_LINKS_FILE", links))
        {
            Open(() => Showing("Dell"));
            Analysis a = Advisor.Analyze(DemoData.Create(1));
            string guide = Advisor.GuideUrl();
            List<string> expected = new List<string>();
            // Each click records the URL it should open, so the links file can be compared against
            // the list.
            Action<Control, string, string> click = (root, text, url) => { Button(root, text).PerformClick(); expected.Add(url); };
            VerdictCard verdict = Card<VerdictCard>();
            click(verdict, "Find compatible RAM", a.Verdict.Steps[0].Url);
            click(verdict, "See SSDs that fit", a.Verdict.Steps[1].Url);
            click(verdict, "Windows 11 guide", guide);
            click(Card<TopicCard>(), "Find this RAM", a.Ram.Options[0].Url);
            click(Card<TopicCard>(c => c.Title == "Storage"), "Find an external drive", a.Storage.Recs[1].Url);
            // Cards()[1] is the second notice card, which carries its own Windows 11 guide button.
            click(Cards()[1], "Windows 11 guide", guide);
            // ToolsCard is also a CtaCard, hence the filter.
            click(Card<CtaCard>(c => !(c is ToolsCard)), "Find parts", SiteLinks.Go("laptop", Advisor.MachineParams(a)));
            click(Card<ToolsCard>(), "See all tools", "https://lanmelio.com/apps");
            click(w.Header, "lanmelio.com", "https://lanmelio.com/apps/upgrade-advisor");
            Button(w, "Next demo").PerformClick();
            Pump(() => Showing("HP"));
            Button(w, "Next demo").PerformClick();
            Pump(() => Showing("MSI"));
            click(Card<CheckListCard>(), "How to fix", guide);
            // The links file is compared only once it holds one line per click, and both sides are
            // sorted, so the order the links are written in does not matter.
            Pump(() => File.ReadAllLines(links).Length == expected.Count);
            Assert.Equal(expected.OrderBy(u => u), File.ReadAllLines(links).OrderBy(u => u));
            // Pins the full RAM search link for demo 1, with maker, model, product, type, form,
            // speed, size and count.
            Assert.Contains("https://lanmelio.com/ram?maker=Dell&model=Latitude%205500&product=Latitude%205500&type=DDR4&form=sodimm&speed=2666&size=8&count=1", expected);
        }
    }

    [Fact]
    public void PrivacyButtonShowsThePrivacyText()
    {
        Open(() => Showing("Dell"));
        string shown = null;
        // The privacy box is modal, so PerformClick returns only after it closes. This timer polls
        // for any other open form, records its title and closes it.
        Timer close = new Timer { Interval = 200 };
        close.Tick += delegate
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != w);
            if (box == null) return;
            shown = box.Text;
            close.Stop();
            box.Close();
        };
        close.Start();
        Button(w.Header, "Privacy").PerformClick();
        Assert.Equal("Privacy", shown);
    }

    [Fact]
    public void NarrowWindowStacksReadinessAndThisPc()
    {
        Open(() => Showing("Dell"));
        // At 1000 scaled pixels the readiness list and the This PC card stack at equal width. At
        // 1240 they share a row.
        w.ClientSize = new Size(w.T.S(1000), w.ClientSize.Height);
        Assert.True(Card<KeyValueCard>().Top > Card<CheckListCard>().Bottom);
        Assert.Equal(Card<CheckListCard>().Width, Card<KeyValueCard>().Width);
        w.ClientSize = new Size(w.T.S(1240), w.ClientSize.Height);
        Assert.Equal(Card<CheckListCard>().Top, Card<KeyValueCard>().Top);
        Assert.True(Card<KeyValueCard>().Left > Card<CheckListCard>().Right);
    }
}
