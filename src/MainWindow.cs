/*
 * Each result comes from a live scan of this PC or a numbered demo sample, both run through
 * RunAsync. The resulting Snapshot goes through Advisor.Analyze, and the Analysis is kept in
 * current. Render then rebuilds the card list in a fixed order: any notices, then the verdict,
 * stats, memory, storage, Windows 11 checks, PC details, an optional parts card and the tools
 * card. The cards are created once in the constructor and refilled on every render, so each
 * Render* method overwrites what the last snapshot left. The copy, call-to-action and verdict
 * handlers read current or the analysis when clicked, and profile records which demo sample is
 * showing so the demo button can cycle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade {
    // The main window: one scan (or demo sample) becomes an Analysis, and every card is drawn from it.
    sealed class MainWindow : AppWindow {
        /// <summary>
        /// Compared with Snapshot.TpmResult in RenderPc, so a missing or switched-off TPM reads
        /// differently from other TPM query failures.
        /// </summary>
        const uint TpmNotFound = 0x8028400F;     // TBS_E_TPM_NOT_FOUND

        /// <summary>
        /// A value above zero makes OnShown open that demo sample instead of scanning; it is never
        /// changed after construction.
        /// </summary>
        readonly int startProfile;
        /// <summary>
        /// These notices are reused across renders and only reach the screen when Render adds them
        /// to the card list for the current snapshot.
        /// </summary>
        readonly NoticeCard demoNotice, dataNotice, supportNotice;
        readonly VerdictCard verdict;
        readonly StatCard memStat, diskStat, cpuStat, winStat;
        readonly TopicCard memory, storage;
        readonly CheckListCard win11;
        readonly KeyValueCard pc;
        readonly CtaCard cta;
        readonly ToolsCard tools;
        readonly FlatButton demoButton, copyButton, scanButton;
        readonly Timer copiedTimer;
        /// <summary>
        /// Stays null until the first Render, which is why CopySummary and the call-to-action
        /// lambda both check it before use.
        /// </summary>
        Analysis current;
        /// <summary>
        /// ScanPc resets it to 0 when a scan starts, and Render sets it from the snapshot's
        /// DemoProfile; NextDemo reads it to pick the next sample.
        /// </summary>
        int profile;

        public MainWindow(int demoProfile) : base(MarkStyle.Upgrade) {
            startProfile = demoProfile;
            PrivacyText = "Upgrade Advisor reads memory, drive, processor and security details from Windows on this PC. It never reads serial numbers, user or computer names, or your files, and it sends nothing. Shopping buttons open lanmelio.com with the part specs and your PC model in the link.";
            InitialSize = new Size(1240, 860);
            MinimumWindowSize = new Size(820, 600);

            // The references are kept because Render and the copy timer relabel these buttons
            // through Header.Relabel.
            demoButton = AddHeaderButton("Show demo", Glyphs.Play, ButtonKind.Secondary, "See the results for sample PCs", NextDemo);
            copyButton = AddHeaderButton("Copy summary", Glyphs.Copy, ButtonKind.Secondary, "Copy a plain-text summary (Ctrl+Shift+C)", CopySummary);
            scanButton = AddHeaderButton("Rescan", Glyphs.Refresh, ButtonKind.Secondary, "Check this PC again (F5)", ScanPc);
            AddStandardButtons("/apps/upgrade-advisor");

            demoNotice = new NoticeCard(T);
            dataNotice = new NoticeCard(T);
            supportNotice = new NoticeCard(T);
            verdict = new VerdictCard(T);
            memStat = new StatCard(T, "Memory");
            diskStat = new StatCard(T, "Windows drive");
            cpuStat = new StatCard(T, "Processor");
            winStat = new StatCard(T, "Windows 11");
            memory = new TopicCard(T, "Memory (RAM)");
            storage = new TopicCard(T, "Storage");
            storage.NotesTitle = "Good to know";
            win11 = new CheckListCard(T, "Windows 11 readiness");
            pc = new KeyValueCard(T, "This PC");
            cta = new CtaCard(T);
            tools = new ToolsCard(T, this);

            // In the wide layout 8 and 4 add up to 12, the span AdaptSpans gives each card on its
            // own when the window is narrow.
            win11.Span = 8;
            pc.Span = 4;
            pc.AllowTwoColumns = false;

            // OpenRec ignores recommendations without a URL, so both topic cards can pass any Rec
            // through.
            memory.OnAction = OpenRec;
            storage.OnAction = OpenRec;
            // The lambda reads current at click time, so it always links the latest analysis; a
            // click before any render does nothing.
            cta.PrimaryAction = () => {
                if (current != null)
                    Open(SiteLinks.Go("laptop", Advisor.MachineParams(current)));
            };

            // The timer restores the copy button label 1800 ms after a successful copy, and stops
            // itself in its first tick so it fires once.
            copiedTimer = new Timer();
            copiedTimer.Interval = 1800;
            copiedTimer.Tick += (sender, e) => {
                copiedTimer.Stop();
                Header.Relabel(copyButton, "Copy summary");
            };
        }

        /// <summary>
        /// On the first display a positive startProfile shows that demo sample and returns, so no
        /// real scan runs; otherwise a scan starts at once.
        /// </summary>
        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            if (startProfile > 0) {
                ShowDemo(startProfile);
                return;
            }
            ScanPc();
        }

        /// <summary>
        /// Handled at form level so F5 and Ctrl+Shift+C work whatever control has focus; returning
        /// true stops the key from being processed further.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == Keys.F5) {
                ScanPc();
                return true;
            }
            if (keyData == (Keys.Control | Keys.Shift | Keys.C)) {
                CopySummary();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            AdaptSpans();
        }

        // Wide windows put the Windows 11 checks and "This PC" side by side; narrow ones stack them.
        void AdaptSpans() {
            // Resize events can arrive before the constructor has created these cards, so the
            // method does nothing until both exist.
            if (win11 == null || pc == null) return;
            int width = (int)(ClientSize.Width / Math.Max(0.5f, T.Scale));
            bool wide = width >= 1100;
            // Returns early when the spans already match, so a resize that doesn't cross the 1100
            // threshold triggers no Relayout.
            if (win11.Span == (wide ? 8 : 12) && pc.Span == (wide ? 4 : 12)) return;
            win11.Span = wide ? 8 : 12;
            pc.Span = wide ? 4 : 12;
            // Two columns inside the PC card are only allowed when it spans the full width.
            pc.AllowTwoColumns = !wide;
            Relayout();
        }

        /// <summary>
        /// Resets profile first, so pressing the demo button after a scan starts again at sample 1.
        /// Collector.Collect runs through RunAsync and its Snapshot goes to Render. On an
        /// exception, the error is logged and a message card offers another scan or the first demo
        /// sample.
        /// </summary>
        void ScanPc() {
            profile = 0;
            SetSubtitle("Checking this PC…");
            ShowBusy("Checking your PC", "Reading memory slots, drives and Windows 11 requirements. This takes a few seconds.");
            this.RunAsync<Snapshot>(() => Collector.Collect(), Render, ex => {
                KitProgram.LogError(ex);
                SetSubtitle("Something went wrong");
                MessageCard card = ShowMessage(Tone.Bad, "Couldn't read this PC", ex.Message);
                card.AddAction("Try again", ButtonKind.Primary, Glyphs.Refresh, ScanPc);
                card.AddAction("Show demo", ButtonKind.Secondary, Glyphs.Play, () => ShowDemo(1));
            });
        }

        void ShowDemo(int p) {
            // Unlike ScanPc, this shows no busy view and passes no error handler.
            this.RunAsync<Snapshot>(() => DemoData.Create(p), Render, null);
        }

        void NextDemo() {
            // Cycles 1, 2, 3 and back to 1: from profile 3, 3 % 3 + 1 gives 1. From a real scan
            // (profile 0) it starts at 1.
            ShowDemo(profile == 0 ? 1 : profile % 3 + 1);
        }

        void Open(string url) {
            Links.Open(this, url);
        }

        void OpenRec(Rec r) {
            if (r != null && !string.IsNullOrEmpty(r.Url))
                Open(r.Url);
        }

        /// <summary>
        /// Does nothing until an analysis exists. Clipboard.SetText throws ExternalException when
        /// the clipboard can't be opened, and then the label stays unchanged. Stopping before
        /// starting restarts the timer, so repeated copies keep "Copied" for a full 1800 ms after
        /// the last one.
        /// </summary>
        void CopySummary() {
            if (current == null) return;
            try {
                Clipboard.SetText(Advisor.Summary(current));
            } catch (ExternalException ex) {
                MessageBox.Show(this, "Couldn't copy to the clipboard: " + ex.Message, AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            Header.Relabel(copyButton, "Copied");
            copiedTimer.Stop();
            copiedTimer.Start();
        }

        static string Gb(int gb) {
            // Invariant culture keeps the digits the same whatever the user's locale.
            return gb.ToString(CultureInfo.InvariantCulture) + " GB";
        }

        /// <summary>
        /// Sets profile and current before any card is filled, so handlers created during this
        /// render see the new analysis.
        /// </summary>
        void Render(Snapshot s) {
            profile = s.DemoProfile;
            Analysis a = Advisor.Analyze(s);
            current = a;
            MachineInfo m = s.Machine;

            // The device kind is appended unless the board name is in use or the display name
            // already ends with that kind text; demo data adds a demo marker.
            SetSubtitle(a.DisplayName
                + (Advisor.UseBoardName(s, a) || a.DisplayName.EndsWith(a.DeviceKind, StringComparison.Ordinal) ? "" : " · " + a.DeviceKind)
                + (s.IsDemo ? " · demo" : ""));
            Header.Relabel(demoButton, s.IsDemo ? "Next demo" : "Show demo");
            Header.Relabel(scanButton, s.IsDemo ? "Scan my PC" : "Rescan");

            var cards = new List<CardBase>();
            // Only one of the demo, virtual machine and missing-data notices can appear, and demo
            // data takes precedence over the other two.
            if (s.IsDemo) {
                demoNotice.Set(Tone.Info, s.DemoText + " Sample " + s.DemoProfile + " of 3.", "Scan my PC", ScanPc);
                cards.Add(demoNotice);
            } else if (a.IsVm) {
                dataNotice.Set(Tone.Info, "This looks like a virtual machine: memory and drives are virtual, so part suggestions may not apply. The Windows 11 checks still work. The demo shows results for a real laptop.",
                    "Show demo", () => ShowDemo(1));
                cards.Add(dataNotice);
            } else if (s.Modules.Count == 0 || s.Disks.Count == 0) {
                // Names only what is absent: for example, no modules but some disks gives "the
                // memory modules".
                string missing = s.Modules.Count == 0 && s.Disks.Count == 0 ? "the memory modules or drives"
                               : s.Modules.Count == 0 ? "the memory modules" : "the drives";
                dataNotice.Set(Tone.Warn, "Windows didn't report " + missing + " on this PC, so part of the advice is limited. The demo shows what a full result looks like.",
                    "Show demo", () => ShowDemo(1));
                cards.Add(dataNotice);
            }

            // Non-LTSC Windows 10 gets a warning; otherwise a known build below 10240, the first
            // Windows 10 release build, gets the stronger Bad tone. A build of 0 means unknown and
            // shows neither.
            if (a.Win11.OnWindows10 && !a.Win11.IsLtsc) {
                supportNotice.Set(Tone.Warn, "This PC runs Windows 10" + (m.OsDisplayVersion != null ? " " + m.OsDisplayVersion : "") + ". Microsoft ended Windows 10 support on October 14, 2025, and the one-year Extended Security Updates for home users ended on October 13, 2026 — so it no longer gets security fixes.",
                    "Windows 11 guide", () => Open(Advisor.GuideUrl()));
                cards.Add(supportNotice);
            } else if (m.OsBuild > 0 && m.OsBuild < 10240) {
                supportNotice.Set(Tone.Bad, "This PC runs " + (m.OsName ?? "an old version of Windows").Replace("Microsoft ", "") + ", which no longer gets security updates.",
                    "Windows 11 guide", () => Open(Advisor.GuideUrl()));
                cards.Add(supportNotice);
            }

            // Each Render* call refills its card just before it is added, and the order of Add
            // calls is the order the cards appear.
            RenderVerdict(a);
            cards.Add(verdict);
            RenderStats(a);
            cards.Add(memStat);
            cards.Add(diskStat);
            cards.Add(cpuStat);
            cards.Add(winStat);
            RenderMemory(a);
            cards.Add(memory);
            RenderStorage(a);
            cards.Add(storage);
            RenderWin11(a);
            cards.Add(win11);
            RenderPc(a);
            cards.Add(pc);
            // The parts card needs a portable, non-virtual machine with a friendly model name; its
            // button uses the PrimaryAction set in the constructor.
            if (a.IsPortable && m.FriendlyModel != null && !a.IsVm) {
                cta.Set("Parts for your " + m.FriendlyModel, "Batteries, chargers, keyboards, screens and upgrades that fit this exact model.", "Find parts", null);
                cards.Add(cta);
            }
            cards.Add(tools);

            // Spans are brought up to date before ShowCards lays out the new list, in case the
            // window was resized while the snapshot was loading.
            AdaptSpans();
            ShowCards(cards.ToArray());
            ContentReady();
        }

        /// <summary>
        /// When a new PC is suggested, the steps read as "If you keep it", and the buttons offer
        /// the Windows 11 guide plus a model link when a friendly model is known, with no shopping
        /// buttons. Otherwise the first two RAM or SSD steps that have URLs become cart buttons,
        /// and only the first is Primary.
        /// </summary>
        void RenderVerdict(Analysis a) {
            VerdictFacts v = a.Verdict;
            verdict.StepsTitle = v.ConsiderNew ? "If you keep it" : "What to do";
            verdict.Set(v.Tone, v.Headline, v.Reason, v.Steps);

            if (v.ConsiderNew) {
                verdict.AddAction("Windows 11 options", ButtonKind.Primary, Glyphs.Open, () => Open(Advisor.GuideUrl()));
                if (a.Snap.Machine.FriendlyModel != null)
                    verdict.AddAction("Your model on lanmelio.com", ButtonKind.Secondary, Glyphs.Globe,
                        () => Open(SiteLinks.Go("laptop", Advisor.MachineParams(a))));
                return;
            }

            bool first = true;
            foreach (Rec step in v.Steps.Where(x => x.Url != null && (x.Area == "ram" || x.Area == "ssd")).Take(2)) {
                string label = step.Area == "ram" ? "Find compatible RAM" : "See SSDs that fit";
                Rec target = step;
                verdict.AddAction(label, first ? ButtonKind.Primary : ButtonKind.Secondary, Glyphs.Cart, () => OpenRec(target));
                first = false;
            }
            // The guide button becomes Primary only when no shopping button was added, and is a
            // plain link otherwise.
            if (v.Steps.Any(x => x.Area == "win11"))
                verdict.AddAction("Windows 11 guide", first ? ButtonKind.Primary : ButtonKind.Link, Glyphs.Open, () => Open(Advisor.GuideUrl()));
        }

        /// <summary>
        /// Memory slot text depends on what was reported: for example, 2 modules in 2 slots with a
        /// 32 GB maximum gives "2 of 2 slots used · max 32 GB". The memory tone is Bad below 8 GB,
        /// Warn from 8 to 15 GB and Good from 16 GB.
        /// </summary>
        void RenderStats(Analysis a) {
            RamFacts ram = a.Ram;
            string slots;
            if (ram.Soldered == SolderState.All)
                slots = "Soldered — can't be upgraded";
            else if (ram.Slots > 0)
                slots = ram.ModuleCount + " of " + ram.Slots + " slots used" + (ram.MaxGb > 0 ? " · max " + Gb(ram.MaxGb) : "");
            else
                slots = ram.ModuleCount > 0 ? ram.ModuleCount + (ram.ModuleCount == 1 ? " module" : " modules") : "Modules not reported";
            memStat.Set(Gb(ram.TotalGb), ram.Type, slots, ram.TotalGb < 8 ? Tone.Bad : ram.TotalGb < 16 ? Tone.Warn : Tone.Good);

            StorageFacts disk = a.Storage;
            diskStat.Label = "Windows drive (" + a.Snap.SystemDrive + ")";
            if (disk.VolumeSize > 0) {
                // A used fraction of 0.853 rounds to 85% and gives Warn. From 0.9 the tone is Bad,
                // and a hard disk is Warn even when nearly empty.
                int percent = (int)Math.Round(disk.UsedFraction * 100d);
                Tone tone = disk.UsedFraction >= 0.9 ? Tone.Bad : disk.UsedFraction >= 0.8 || disk.IsHdd ? Tone.Warn : Tone.Good;
                diskStat.Set(percent + "%", "full", disk.Label + " · " + Fmt.Bytes(disk.Free) + " free", tone);
                diskStat.Fraction = disk.UsedFraction;
            } else {
                // Without a volume size, no percentage is known, so a dash is shown and the fill
                // bar is removed.
                diskStat.Set("—", null, disk.Label, Tone.Neutral);
                diskStat.Fraction = null;
            }

            CpuFacts cpu = a.Cpu;
            MachineInfo m = a.Snap.Machine;
            // Threads are only listed when they exceed cores: 4 cores and 8 threads gives "4
            // cores, 8 threads", while 4 and 4 gives "4 cores".
            string cores = m.CpuCores > 0
                ? m.CpuCores + " cores" + (m.CpuThreads > m.CpuCores ? ", " + m.CpuThreads + " threads" : "")
                : null;
            cpuStat.Set(cpu.ShortName, null, (cpu.GenerationText ?? "") + (cores != null ? " · " + cores : ""),
                cpu.Support == CpuSupport.No ? Tone.Warn : Tone.Neutral);

            Win11Facts w = a.Win11;
            winStat.Set(w.StatusText, null, w.Caption, w.Tone);
        }

        /// <summary>
        /// Strips a leading "Controller" plus digits and a dash, so "Controller0-ChannelA" becomes
        /// "ChannelA". It returns null for null or empty input so callers can fall back with ??.
        /// </summary>
        static string ShortLocator(string s) {
            if (string.IsNullOrEmpty(s)) return null;
            return Regex.Replace(s, @"^Controller\d+-", "").Trim();
        }

        /// <summary>
        /// Builds one Onboard tile for all soldered memory together, one tile per removable module,
        /// then one Empty tile per free slot.
        /// </summary>
        void RenderMemory(Analysis a) {
            RamFacts ram = a.Ram;
            var tiles = new List<SlotTile>();
            if (ram.SolderedModules.Count > 0)
                tiles.Add(new SlotTile { Kind = SlotKind.Soldered, Top = "Onboard", Big = Gb(ram.SolderedGb), Line = (ram.Type ?? "") + " · soldered" });

            int n = 1;
            foreach (MemoryModule mod in ram.Removable) {
                // Uses the higher of the rated and configured speeds, snapped by
                // Advisor.SnapSpeed, so a tile reads like "DDR4-3200"; a speed of 0 leaves the
                // suffix off.
                int speed = Advisor.SnapSpeed(ram.Type, Math.Max(mod.Speed, mod.ConfiguredSpeed));
                tiles.Add(new SlotTile {
                    Kind = SlotKind.Module,
                    Top = ShortLocator(mod.Locator) ?? ShortLocator(mod.Bank) ?? "Slot " + n,
                    Big = Gb(mod.SizeGb),
                    Line = (Advisor.TypeOf(mod) ?? ram.Type ?? "RAM") + (speed > 0 ? "-" + speed : "")
                });
                n++;
            }
            for (int i = 0; i < ram.FreeSlots; i++)
                tiles.Add(new SlotTile { Kind = SlotKind.Empty, Big = "Empty", Line = "free slot" });

            var rows = new List<KvRow>();
            rows.Add(new KvRow("Installed", Gb(ram.TotalGb) + (ram.ModuleCount > 0 ? " (" + ram.ModuleCount + (ram.ModuleCount == 1 ? " module)" : " modules)") : ""), Tone.Neutral));
            if (ram.Type != null)
                rows.Add(new KvRow("Type", ram.Type + " " + ram.FormName + (ram.FormGuessed || ram.TypeGuessed ? " (estimated)" : ""), Tone.Neutral));
            // Running speed is shown only when it is more than 50 MT/s below the rated speed:
            // rated 3200 running 2933 shows it, while 3166 does not.
            if (ram.RatedSpeed > 0)
                rows.Add(new KvRow("Speed", ram.RatedSpeed + " MT/s"
                    + (ram.RunningSpeed > 0 && ram.RunningSpeed < ram.RatedSpeed - 50 ? " · runs at " + ram.RunningSpeed + " MT/s" : ""), Tone.Neutral));
            rows.Add(new KvRow("Slots", ram.Slots > 0
                    ? ram.ModuleCount + " of " + ram.Slots + " used" + (ram.FreeSlots > 0 ? " · " + ram.FreeSlots + " free" : "")
                    : "Not reported",
                ram.FreeSlots > 0 ? Tone.Good : Tone.Neutral));
            rows.Add(new KvRow("Maximum", ram.MaxGb > 0 ? Gb(ram.MaxGb) + " (reported by the firmware)" : "Not reported", Tone.Neutral));
            // A single-channel setup is marked Warn.
            if (ram.Channel != null)
                rows.Add(new KvRow("Channel", ram.Channel, ram.SingleChannel ? Tone.Warn : Tone.Neutral));
            if (ram.ModulesText != null)
                rows.Add(new KvRow("Modules", ram.ModulesText, Tone.Neutral));

            memory.TitleNote = Gb(ram.TotalGb) + (ram.Type != null ? " · " + ram.Spec(0) : "") + (ram.Soldered == SolderState.All ? " · soldered" : "");
            memory.SetContent(new SlotsSection(tiles, rows), ram.Options, ram.Notes);
        }

        /// <summary>
        /// The system disk's tone uses the same thresholds as the disk stat. Other disks stay
        /// neutral and are described as USB, hard-disk data or plain data drives. A null or "SCSI"
        /// bus gets no chip.
        /// </summary>
        void RenderStorage(Analysis a) {
            Snapshot s = a.Snap;
            StorageFacts st = a.Storage;
            int percent = (int)Math.Round(st.UsedFraction * 100d);

            var drives = new List<DriveRow>();
            foreach (DiskInfo disk in s.Disks) {
                bool hdd = Advisor.IsHdd(disk);
                bool ssd = Advisor.IsSsd(disk);
                string bus = Advisor.BusName(disk);
                var row = new DriveRow { Name = disk.Name, Value = Fmt.Bytes(disk.Size) };
                if (disk.IsSystem) {
                    row.Tone = st.UsedFraction >= 0.9 ? Tone.Bad : st.UsedFraction >= 0.8 || hdd ? Tone.Warn : Tone.Good;
                    if (st.VolumeSize > 0) {
                        row.Fraction = st.UsedFraction;
                        row.Detail = "Windows drive " + s.SystemDrive + " · " + percent + "% full";
                    } else {
                        row.Detail = "Windows drive " + s.SystemDrive;
                    }
                } else {
                    row.Tone = Tone.Neutral;
                    row.Detail = disk.IsUsb ? "External USB drive" : hdd ? "Data drive (hard disk)" : "Data drive";
                }
                if (bus != null && bus != "SCSI") row.Chip(bus, Tone.Info);
                if (ssd) row.Chip("SSD", Tone.Good);
                else if (hdd) row.Chip("Hard drive", Tone.Warn);
                if (disk.IsSystem) row.Chip("Windows", Tone.Neutral);
                drives.Add(row);
            }

            var notes = new List<string>();
            if (s.StorageQueryFailed)
                notes.Add("Windows' storage service didn't answer, so the drive type comes from the drive name — double-check it before buying.");
            // The cloning note appears when Windows is on a hard disk or an SSD recommendation has
            // an impact and a link.
            if (st.IsHdd || st.Recs.Any(x => x.Area == "ssd" && x.Impact != Impact.None && x.Url != null))
                notes.Add("Moving Windows to a new drive: clone it with free cloning software (a USB adapter or enclosure connects the new drive), or reinstall Windows and copy your files back.");

            storage.TitleNote = st.Label + (st.VolumeSize > 0 ? " · " + percent + "% full" : "");

            var rows = new List<KvRow>();
            // Used space is derived as VolumeSize minus Free. Used and Free share one tone, which
            // stays Neutral below 80% rather than turning Good.
            if (st.VolumeSize > 0) {
                Tone fill = st.UsedFraction >= 0.9 ? Tone.Bad : st.UsedFraction >= 0.8 ? Tone.Warn : Tone.Neutral;
                rows.Add(new KvRow("Windows drive", s.SystemDrive + " · " + Fmt.Bytes(st.VolumeSize), Tone.Neutral));
                rows.Add(new KvRow("Used", Fmt.Bytes(st.VolumeSize - st.Free) + " (" + percent + "%)", fill));
                rows.Add(new KvRow("Free", Fmt.Bytes(st.Free), fill));
            }
            if (st.System != null) {
                string kind = st.IsHdd
                    ? "Hard drive" + (st.Bus == "SATA" ? " (SATA)" : "")
                    : (st.Bus != null && st.Bus != "SCSI" ? st.Bus + " " : "") + (st.IsSsd ? "SSD" : "drive");
                rows.Add(new KvRow("Drive type", kind, st.IsHdd ? Tone.Warn : Tone.Neutral));
                // A partition style of 2 reads as GPT and any other positive value as MBR; 0 omits
                // the row.
                if (st.System.PartitionStyle > 0)
                    rows.Add(new KvRow("Partition style", st.System.PartitionStyle == 2 ? "GPT" : "MBR", Tone.Neutral));
            }
            // USB drives and the system drive are excluded from the count.
            int others = s.Disks.Count(d => !d.IsSystem && !d.IsUsb);
            rows.Add(new KvRow("Other internal drives", others == 0 ? "None" : others.ToString(CultureInfo.InvariantCulture), Tone.Neutral));

            storage.SetContent(new DrivesSection(drives, rows, "Windows didn't report any drives."), st.Recs, notes);
        }

        /// <summary>
        /// Each check becomes one item. A guide link is attached only to checks flagged Fixable
        /// whose tone is not Good.
        /// </summary>
        void RenderWin11(Analysis a) {
            Win11Facts w = a.Win11;
            var items = new List<Item>();
            foreach (Win11Check check in w.Checks) {
                var item = new Item(check.Tone, check.Name, check.Detail) { Value = check.Value };
                if (check.Chip != null) item.Chip(check.Chip, check.ChipTone);
                if (check.Fixable && check.Tone != Tone.Good)
                    item.WithAction("How to fix", Glyphs.Open, () => Open(Advisor.GuideUrl()));
                items.Add(item);
            }
            win11.TitleNote = w.OnWindows11 ? "Windows 11 installed" : w.StatusText;
            win11.SetItems(items);
        }

        /// <summary>
        /// Clear comes first because this card is reused and rows are appended with Add.
        /// </summary>
        void RenderPc(Analysis a) {
            Snapshot s = a.Snap;
            MachineInfo m = s.Machine;
            pc.Clear();

            string model;
            // When the board name is used for naming, the model shows the maker followed by
            // "(self-built or custom)"; otherwise it falls back from friendly model to maker to
            // "Unknown".
            if (!Advisor.UseBoardName(s, a))
                model = m.FriendlyModel ?? m.Maker ?? "Unknown";
            else
                model = (m.Maker ?? s.BoardMaker ?? "Unknown") + " (self-built or custom)";
            pc.Add("Model", model);
            // Capitalises only the first letter, so "laptop" becomes "Laptop"; this indexes
            // character 0 and so expects a non-empty DeviceKind.
            pc.Add("Type", char.ToUpperInvariant(a.DeviceKind[0]) + a.DeviceKind.Substring(1) + (a.IsVm ? " (virtual machine)" : ""));
            if (!a.IsPortable && s.BoardProduct != null)
                pc.Add("Motherboard", ((s.BoardMaker ?? "") + " " + s.BoardProduct).Trim());
            // Removes a trailing clock suffix, so "Example CPU @ 3.20GHz" becomes "Example CPU".
            pc.Add("Processor", Regex.Replace(a.Cpu.Name, @"\s*@.*$", "")
                + (m.CpuCores > 0 ? " · " + m.CpuCores + " cores / " + m.CpuThreads + " threads" : ""));
            pc.Add("Graphics", s.Gpus.Count > 0 ? string.Join(", ", s.Gpus.ToArray()) : null);
            pc.Add("Windows", (m.OsName ?? "Windows").Replace("Microsoft ", "")
                + (m.OsDisplayVersion != null ? " " + m.OsDisplayVersion : "")
                + (m.OsBuild > 0 ? " (build " + m.OsBuild + ")" : "")
                + (m.Is64BitOs ? "" : " · 32-bit"));
            // Firmware type 2 is UEFI and 1 is Legacy BIOS; Secure Boot 1 is on and 0 is off, and
            // any other value reads as unknown.
            pc.Add("Firmware", (s.FirmwareType == 2 ? "UEFI" : s.FirmwareType == 1 ? "Legacy BIOS" : "Unknown")
                + " · Secure Boot " + (s.SecureBoot == 1 ? "on" : s.SecureBoot == 0 ? "off" : "unknown"));
            // A TPM query result of 0 with version 2 or higher shows "2.0" and is the only Good
            // case; a lower positive version shows "1.2" with a warning.
            pc.Add("TPM",
                s.TpmResult == 0 && s.TpmVersion > 0 ? (s.TpmVersion >= 2 ? "2.0" : "1.2")
                : s.TpmResult == TpmNotFound ? "Not found / turned off" : "Unknown",
                s.TpmResult == 0 && s.TpmVersion >= 2 ? Tone.Good : Tone.Warn);
            if (m.BiosVersion != null)
                pc.Add("BIOS version", m.BiosVersion);
        }
    }
}
