/*
 * Builds upgrade advice from a hardware Snapshot in one pass. Analyze works out the device kind
 * and display name and parses the CPU. It then fills the RAM facts and plans, the storage facts
 * and recommendations and a Windows 11 readiness check, and finally makes a verdict; each stage
 * reads fields the earlier ones set on the shared Analysis. RAM plans come from a small cost
 * search over module sizes and counts, storage advice from capacity tiers and how full the drive
 * is, and Windows 11 status from blockers, fixes and uncertain checks ranked in that order. Advice
 * is carried as Rec objects holding text, tone, impact and shop links built through SiteLinks, and
 * Summary renders the finished Analysis as CRLF plain text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using LanmeLio.Kit;

namespace LanmeLio.Upgrade {
    // Turns a raw Snapshot into upgrade advice: RAM plans, SSD tiers, CPU generation,
    // firmware checks and the overall verdict.
    internal static class Advisor {
        /// <summary>
        /// Topic key for the guide link that GuideUrl builds; the Windows 11 step in the verdict
        /// uses that link.
        /// </summary>
        public const string GuideTopic = "windows-11-upgrade";

        /// <summary>
        /// The stages run in a fixed order because each reads what earlier ones set. The
        /// form-factor guess in AnalyzeRam needs DeviceKind and IsPortable, AnalyzeWin11 reads
        /// a.Ram.TotalGb, a.Ram.Soldered and a.Storage.Bus, and MakeVerdict reads all of them. If
        /// these assignments were reordered, later stages would see null facts.
        /// </summary>
        public static Analysis Analyze(Snapshot s) {
            var a = new Analysis();
            a.Snap = s;
            // IsVm is false when the machine record is null.
            a.IsVm = s.Machine != null && s.Machine.IsVirtualMachine;
            a.DeviceKind = DeviceKind(s);
            // Portable means laptop, 2-in-1 or tablet. All-in-ones and mini PCs are not portable
            // here, though AnalyzeRam still guesses SO-DIMM for them.
            a.IsPortable = a.DeviceKind == "laptop" || a.DeviceKind == "2-in-1" || a.DeviceKind == "tablet";
            a.DisplayName = DisplayName(s, a);
            // a.Cpu feeds the Windows 11 processor check and the verdict's "too old" and "still
            // capable" tests.
            a.Cpu = Cpus.Parse(s.Machine.CpuName, s.CpuArchitecture);
            a.Ram = AnalyzeRam(s, a);
            a.Storage = AnalyzeStorage(s, a);
            a.Win11 = AnalyzeWin11(s, a);
            a.Verdict = MakeVerdict(a);
            return a;
        }

        /// <summary>
        /// Tests run in priority order, so a machine reporting a tablet chassis code and the laptop
        /// flag is a tablet, and the 2-in-1 code also beats the laptop flag. The laptop flag
        /// decides only when neither matched; after it come all-in-one, mini PC and, by default,
        /// desktop. A null Chassis array counts as empty, so such machines fall through to the
        /// laptop flag or desktop.
        /// </summary>
        static string DeviceKind(Snapshot s) {
            var ch = s.Chassis ?? new long[0];
            if (ch.Contains(30) || ch.Contains(32)) return "tablet";
            if (ch.Contains(31)) return "2-in-1";
            if (s.Machine.IsLaptop) return "laptop";
            if (ch.Contains(13)) return "all-in-one";
            if (ch.Contains(35) || ch.Contains(36)) return "mini PC";
            return "desktop";
        }

        // A maker's own badge/box name on a desktop (Dell OptiPlex 7070, HP ZBook)
        // says far more than "Desktop · HP" — but portables keep the manufacturer
        // + chassis form.
        public static bool UseBoardName(Snapshot s, Analysis a) {
            // Portables never use the board name, and with no board product there is nothing to
            // show.
            if (a.IsPortable || s.BoardProduct == null) return false;
            // When Useful yields null, the model counts as absent and the board name is used
            // outright. Otherwise the board name is used only when it contains the model text,
            // ignoring case, so an unrelated board string never replaces a model name.
            string model = MachineInfo.Useful(s.Machine.Model);
            return model == null || s.BoardProduct.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// There are three outcomes. With the board name, the result is maker, kind and board, e.g.
        /// maker M, desktop, board B gives "M desktop · B". With no friendly model, it is maker
        /// plus kind, or "This laptop" when no maker is known either. Otherwise it is the machine's
        /// own display name. The system maker is preferred over the board maker in both fallbacks.
        /// </summary>
        static string DisplayName(Snapshot s, Analysis a) {
            if (UseBoardName(s, a)) {
                string who = s.Machine.Maker ?? s.BoardMaker;
                return (who != null ? who + " " : "") + a.DeviceKind + " · " + s.BoardProduct;
            }
            if (s.Machine.FriendlyModel == null) {
                string who = s.Machine.Maker ?? s.BoardMaker;
                return (who != null ? who + " " : "This ") + a.DeviceKind;
            }
            return s.Machine.DisplayName;
        }

        // ------------------------------------------------------------------ RAM

        // SMBIOS memory type first, the legacy memory type second.
        public static string TypeOf(MemoryModule m) {
            // Stays null when neither code is recognised; AnalyzeRam then tries the next module
            // and finally guesses from speed.
            string t = null;
            switch (m.SmbiosType) {
                case 18: t = "DDR"; break;   case 19: case 20: t = "DDR2"; break;
                case 24: t = "DDR3"; break;  case 26: t = "DDR4"; break;
                case 27: t = "LPDDR"; break; case 28: t = "LPDDR2"; break;
                case 29: t = "LPDDR3"; break; case 30: t = "LPDDR4"; break;
                case 34: t = "DDR5"; break;  case 35: t = "LPDDR5"; break;
            }
            // The legacy code is only read when the SMBIOS code gave nothing, so a recognised
            // SMBIOS code always wins.
            if (t == null)
                switch (m.LegacyType) {
                    case 20: t = "DDR"; break;
                    case 21: case 22: t = "DDR2"; break;
                    case 24: t = "DDR3"; break;
                    case 26: t = "DDR4"; break;
                }
            // Low-voltage DDR3 is split out so BuildRamOptions can warn against 1.5 V modules. A
            // voltage of 0 (unreported) leaves plain DDR3: 1350 mV gives DDR3L, 1500 mV gives
            // DDR3.
            if (t == "DDR3" && m.VoltageMv > 0 && m.VoltageMv <= 1350) t = "DDR3L";
            return t;
        }

        // Chip packages are always soldered; so are memory types that only exist
        // as chips (LPDDR).
        static bool IsChipForm(int ff) { return ff == 9 || ff == 10 || (ff >= 14 && ff <= 23); }

        // "Onboard" anywhere in a module's label/locator/bank text means soldered.
        static bool OnboardLocator(string s) {
            // Null or empty text never marks a module as soldered.
            if (string.IsNullOrEmpty(s)) return false;
            // Lower-casing once makes every hint below a case-insensitive substring test, so
            // "OnBoard DIMM0" and "ONBOARD" both match.
            string l = s.ToLowerInvariant();
            foreach (string h in new string[] { "onboard", "on board", "on-board", "soldered",
                "system board", "motherboard", "mainboard", "embedded", "built-in", "builtin" })
                if (l.Contains(h)) return true;
            return false;
        }

        // JEDEC speed grades for the common types, so 2666 reads as 2666 rather than
        // 2660.
        public static int SnapSpeed(string type, int mts) {
            // Zero or negative means the speed wasn't reported. The 0 is passed on, and later code
            // treats it as unknown.
            if (mts <= 0) return 0;
            int[] grades;
            // The tests use Contains, not equality, so LPDDR5 and LPDDR4 also snap to the DDR5 and
            // DDR4 grades, and DDR3L to the DDR3 grades.
            if (type != null && type.Contains("DDR5")) grades = new int[] { 4800, 5200, 5600, 6000, 6400, 7200, 8000 };
            else if (type != null && type.Contains("DDR4")) grades = new int[] { 2133, 2400, 2666, 2933, 3200, 3600 };
            else if (type != null && type.Contains("DDR3")) grades = new int[] { 1066, 1333, 1600, 1866, 2133 };
            else return mts;
            // Picks the nearest grade. OrderBy is stable, so on an exact tie the lower, earlier
            // grade wins.
            int g = grades.OrderBy(x => Math.Abs(x - mts)).First();
            // Snaps only within 40 MT/s. For DDR4, 2660 becomes 2666, but 3000 stays 3000 because
            // the nearest grade, 2933, is 67 away.
            return Math.Abs(g - mts) <= 40 ? g : mts;
        }

        // Readable maker name for a module's manufacturer: known makers by JEDEC
        // code or name, null for raw or placeholder values.
        public static string CleanMemoryMaker(string raw) {
            // Blank or whitespace input gives null, the same as a placeholder value.
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string v = raw.Trim();
            // Matching runs on an upper-cased copy, but the fallback at the end returns the
            // trimmed text in its original casing.
            string upper = v.ToUpperInvariant();
            // Each known maker is matched by one of two hex prefixes or by its name appearing
            // anywhere. These tests run before the placeholder and hex filters below, so a hex id
            // with a known prefix still maps to a name.
            if (upper.StartsWith("80CE") || upper.StartsWith("CE00") || upper.Contains("SAMSUNG")) return "Samsung";
            if (upper.StartsWith("80AD") || upper.StartsWith("AD00") || upper.Contains("HYNIX")) return "SK hynix";
            if (upper.StartsWith("802C") || upper.StartsWith("2C00") || upper.Contains("MICRON")) return "Micron";
            if (upper.StartsWith("859B") || upper.StartsWith("9B85") || upper.Contains("CRUCIAL")) return "Crucial";
            if (upper.StartsWith("0198") || upper.StartsWith("9801") || upper.Contains("KINGSTON")) return "Kingston";
            if (upper.StartsWith("04CB") || upper.StartsWith("CB04") || upper.Contains("ADATA") || upper.Contains("A-DATA")) return "ADATA";
            if (upper.StartsWith("029E") || upper.StartsWith("9E02") || upper.Contains("CORSAIR")) return "Corsair";
            if (upper.StartsWith("04CD") || upper.StartsWith("CD04") || upper.Contains("G.SKILL") || upper.Contains("GSKILL")) return "G.Skill";
            if (upper.Contains("RAMAXEL") || upper.StartsWith("0443")) return "Ramaxel";
            // Placeholder words give null, so they never appear in the module list.
            if (upper.Contains("UNKNOWN") || upper.Contains("UNDEFINED") || upper.StartsWith("MANUFACTURER")) return null;
            // Any other string made only of hex digits and spaces, with an optional 0X, is treated
            // as an id with no known maker and dropped rather than shown raw.
            if (System.Text.RegularExpressions.Regex.IsMatch(upper, @"^(0X)?[0-9A-F ]+$")) return null;
            // Anything else is treated as readable and returned trimmed.
            return v;
        }

        const double GiB = 1073741824.0;   // DIMM sizes are binary: 8 GB = 8 × 1024³

        /// <summary>
        /// Invariant culture keeps counts free of locale-specific digits and grouping.
        /// </summary>
        static string Plural(int n, string one, string many) { return n.ToString(C) + " " + (n == 1 ? one : many); }
        static string Gb(int gb) { return gb.ToString(C) + " GB"; }
        /// <summary>
        /// Equal sizes collapse and mixed sizes are listed largest first: [8, 8] gives "2 × 8 GB",
        /// [8, 16] gives "16 GB + 8 GB", and an empty list gives "nothing".
        /// </summary>
        static string Describe(List<int> sizes) {
            if (sizes.Count == 0) return "nothing";
            if (sizes.Distinct().Count() == 1) return sizes.Count + " × " + Gb(sizes[0]);
            return string.Join(" + ", sizes.OrderByDescending(x => x).Select(Gb).ToArray());
        }

        /// <summary>
        /// Fills RamFacts from the module list, then passes the removable/soldered split to
        /// BuildRamOptions, which writes the advice.
        /// </summary>
        static RamFacts AnalyzeRam(Snapshot s, Analysis a) {
            var r = new RamFacts();
            var modules = s.Modules;
            r.ModuleCount = modules.Count;
            // Sums module sizes when modules are listed, otherwise falls back to the machine-wide
            // total, so TotalGb is set even when Windows lists no modules.
            r.TotalBytes = modules.Count > 0 ? modules.Sum(m => m.Bytes) : s.Machine.TotalRamBytes;
            // Divides by binary GiB and rounds, so 17179869184 bytes gives 16.
            r.TotalGb = (int)Math.Round(r.TotalBytes / GiB);
            // A slot count smaller than the installed module count can't be right, so it is stored
            // as 0, meaning unknown; later code treats 0 as "no free slots".
            r.Slots = s.Slots >= modules.Count && s.Slots > 0 ? s.Slots : 0;
            r.MaxGb = (int)Math.Round(s.MaxBytes / GiB);
            // A firmware maximum below what is installed, or above 16384 GB, is discarded as 0
            // (unknown), so plans aren't capped by an implausible number.
            if (r.MaxGb < r.TotalGb || r.MaxGb > 16384) r.MaxGb = 0;

            // The first module whose type is recognised sets the type for the whole machine.
            foreach (var m in modules) {
                var type = TypeOf(m);
                if (type != null) { r.Type = type; break; }
            }
            // Highest of rated and configured speed across all modules. It is used both for the
            // type guess below and as the rated speed.
            int maxSpeed = modules.Count > 0 ? modules.Max(m => Math.Max(m.Speed, m.ConfiguredSpeed)) : 0;
            if (r.Type == null && modules.Count > 0) {
                r.TypeGuessed = true;     // clock speed alone can't tell LPDDR3 from DDR3
                // With no type code, 2666 MT/s becomes DDR4. Below 800 the type stays null, but
                // TypeGuessed is still true, which later adds the "check the label" note.
                r.Type = maxSpeed >= 4400 ? "DDR5" : maxSpeed >= 2133 ? "DDR4" : maxSpeed >= 800 ? "DDR3" : null;
            }
            // Any LP type marks every module as soldered, whatever its locator or form factor
            // says.
            bool lp = r.Type != null && r.Type.StartsWith("LP", StringComparison.Ordinal);
            var soldered = modules.Where(m => lp || OnboardLocator(m.Locator) || OnboardLocator(m.Bank) || IsChipForm(m.FormFactor)).ToList();
            // Compares the same module objects, so each module ends up in exactly one of the two
            // lists.
            var removable = modules.Where(m => !soldered.Contains(m)).ToList();
            r.Removable.AddRange(removable);
            r.SolderedModules.AddRange(soldered);
            // All needs at least one module and every module soldered. With no modules the state
            // is None.
            r.Soldered = modules.Count > 0 && soldered.Count == modules.Count ? SolderState.All : soldered.Count > 0 ? SolderState.Some : SolderState.None;
            r.SolderedGb = soldered.Sum(m => m.SizeGb);

            // DIMM and SODIMM are the form-factor codes compared against below.
            const int DIMM = 8, SODIMM = 12;
            // The first removable module reporting either code decides; 0 from FirstOrDefault
            // means none did.
            int fromSlots = removable.Select(m => m.FormFactor).FirstOrDefault(x => x == DIMM || x == SODIMM);
            r.FormGuessed = fromSlots == 0;
            // Without a reported shape, portables, all-in-ones and mini PCs are assumed to use
            // SO-DIMM and everything else DIMM; FormGuessed then adds a note.
            int form = fromSlots != 0 ? fromSlots : (a.IsPortable || a.DeviceKind == "all-in-one" || a.DeviceKind == "mini PC") ? SODIMM : DIMM;
            r.FormName = form == SODIMM ? "SO-DIMM" : "DIMM";
            r.FormParam = form == SODIMM ? "sodimm" : "dimm";

            // Both speeds go through SnapSpeed, so the rated-versus-running comparison isn't
            // thrown off by readings a few MT/s off a grade.
            int rated = SnapSpeed(r.Type, maxSpeed);
            // Per module, a configured speed of 0 falls back to the rated speed.
            int configured = modules.Count > 0 ? modules.Max(m => m.ConfiguredSpeed > 0 ? m.ConfiguredSpeed : m.Speed) : 0;
            int running = SnapSpeed(r.Type, configured);
            int count = modules.Count;
            bool single = count == 1;
            r.SingleChannel = single;
            r.RatedSpeed = rated; r.RunningSpeed = running;
            // Channel wording comes from the module count alone. One module is single-channel; two
            // or more are reported as dual-channel, split by whether sizes match. The all-soldered
            // case overrides both, and zero modules give null.
            r.Channel = r.Soldered == SolderState.All ? "Soldered memory"
                : single ? "Single-channel (one module)"
                : count > 1 ? (modules.Select(m => m.SizeGb).Distinct().Count() == 1 ? "Dual-channel" : "Dual-channel, mixed sizes")
                : null;
            // Unknown slots (0) give no free slots, matching the assumption later noted to the
            // user.
            r.FreeSlots = r.Slots > 0 ? Math.Max(0, r.Slots - count) : 0;

            // Removable modules grouped by maker and part number.
            var groups = removable
                .GroupBy(m => (CleanMemoryMaker(m.Maker) ?? "") + "|" + (m.PartNumber ?? ""))
                .Select(g => new { Key = g.Key, N = g.Count() }).Where(g => g.Key != "|").ToList();
            if (groups.Count > 0)
                r.ModulesText = string.Join(", ", groups.Select(g =>
                    (g.N > 1 ? g.N + " × " : "") + g.Key.Replace("|", " ").Trim()).ToArray());

            // Called last, so the plans can use every field set above, including FreeSlots,
            // SolderedGb, type and speeds.
            BuildRamOptions(s, a, r, removable, soldered);
            return r;
        }

        // Largest single module each memory type uses on real machines.
        static int ModuleLimit(string type) {
            // An unknown type gets the same 32 GB ceiling as DDR4.
            if (type == null) return 32;
            if (type.Contains("DDR5")) return 48;   // 48 GB laptop SO-DIMMs exist
            if (type.Contains("DDR4")) return 32;
            if (type.Contains("DDR3")) return 8;
            if (type.Contains("DDR2")) return 4;
            return 32;
        }

        /// <summary>
        /// One candidate upgrade. Add means fitting Count modules of Size into free slots;
        /// otherwise the removable modules are replaced. Final is the resulting GB, and the lowest
        /// Cost wins.
        /// </summary>
        sealed class Plan { public bool Add; public int Count, Size, Final, Cost; public bool Symmetric; }

        // Best way to reach `target` GB: add modules into the free slots, or
        // replace the removable modules with 1, 2, 4, 6 or 8. Cost is wasted GB plus extra work.
        static Plan FindPlan(int target, int current, List<int> removableSizes, int solderedGb,
                             int slotsForRemovable, int freeSlots, int cap, int limit, int totalSlots) {
            // Every size is tried with both strategies: adding and replacing.
            int[] sizes = { 2, 4, 8, 16, 32, 48 };
            Plan best = null;
            // Strict less-than keeps the first plan found at equal cost. On ties, smaller sizes
            // and fewer modules, which are tried earlier, win, and within one size an Add plan
            // beats a Replace plan.
            Action<Plan> consider = p => { if (best == null || p.Cost < best.Cost) best = p; };
            foreach (int size in sizes) {
                // Sizes above the per-module limit are skipped, and 2 GB is only tried when the
                // limit is 4 or less.
                if (size > limit || (size < 4 && limit > 4)) continue;   // sub-4 only for DDR2-era systems
                // With no free slots there are no Add plans at all.
                for (int added = 1; added <= freeSlots; added++) {
                    int final = current + added * size;
                    // Plans below the target or over a known cap are dropped; cap 0 means unknown
                    // and never blocks.
                    if (final < target || (cap > 0 && final > cap)) continue;
                    var stack = new List<int>(removableSizes);
                    // Soldered memory counts as one extra stack entry when judging symmetry and
                    // even count.
                    if (solderedGb > 0) stack.Add(solderedGb);
                    for (int i = 0; i < added; i++) stack.Add(size);
                    bool symmetric = stack.Distinct().Count() == 1;
                    // Systems with fewer than two slots are never penalised for an odd module
                    // count.
                    bool even = stack.Count % 2 == 0 || totalSlots < 2;
                    // Cost is 2 per surplus GB, 1 per module, 8 if sizes differ and 6 if the count
                    // is odd. Trace: 8 GB in one of two slots, target 16. Adding 1 × 8 gives 16,
                    // stack [8, 8], cost 1. Adding 1 × 16 gives 24, stack [8, 16], cost 16 + 1 + 8
                    // = 25.
                    consider(new Plan { Add = true, Count = added, Size = size, Final = final,
                        Symmetric = symmetric,
                        Cost = (final - target) * 2 + added + (symmetric ? 0 : 8) + (even ? 0 : 6) });
                }
                if (removableSizes.Count == 0) continue;   // only soldered RAM: can't replace modules
                foreach (int count in new[] { 1, 2, 4, 6, 8 }) {
                    // Replacement may use every slot not taken by soldered memory, so the count
                    // can exceed the number of modules taken out.
                    if (count > slotsForRemovable) continue;
                    // Replacement discards every removable module, so the result starts from
                    // soldered memory alone.
                    int final = solderedGb + count * size;
                    if (final < target || (cap > 0 && final > cap)) continue;
                    var stack = new List<int>();
                    if (solderedGb > 0) stack.Add(solderedGb);
                    for (int i = 0; i < count; i++) stack.Add(size);
                    bool symmetric = stack.Distinct().Count() == 1;
                    bool even = stack.Count % 2 == 0 || totalSlots < 2;
                    // The extra 5 makes replacing cost more than adding. In the 8 GB example, 2 ×
                    // 8 replacing the old stick costs 0 + 2 + 5 = 7, so adding one 8 GB module
                    // (cost 1) still wins.
                    consider(new Plan { Add = false, Count = count, Size = size, Final = final,
                        Symmetric = symmetric,
                        Cost = (final - target) * 2 + count + 5 + (symmetric ? 0 : 8) + (even ? 0 : 6) });
                }
            }
            // Null when no size and count reach the target within the limits; the caller turns
            // that into a warning.
            return best;
        }

        /// <summary>
        /// Impact depends on the starting amount. Under 8 GB is always High. From 8 up to 16,
        /// reaching 16 is High with one module now (single-channel) and Medium otherwise. Anything
        /// else under 32 is Medium, and 32 or more is Low. Example: 8 → 16 with one stick gives
        /// High.
        /// </summary>
        static Impact RamImpact(int current, int final, bool singleNow) {
            if (current < 8) return Impact.High;
            if (current < 16 && final >= 16) return singleNow ? Impact.High : Impact.Medium;
            if (current < 32) return Impact.Medium;
            return Impact.Low;
        }

        /// <summary>
        /// Free and High both show as good news; Low and None fall through to neutral.
        /// </summary>
        public static Tone ImpactTone(Impact i) {
            switch (i) { case Impact.High: return Tone.Good; case Impact.Medium: return Tone.Info; case Impact.Free: return Tone.Good; default: return Tone.Neutral; }
        }
        /// <summary>
        /// None gives null, which Summary uses to leave out the bracketed label.
        /// </summary>
        public static string ImpactLabel(Impact i) {
            switch (i) { case Impact.High: return "High impact"; case Impact.Medium: return "Medium impact"; case Impact.Low: return "Low impact"; case Impact.Free: return "Free"; default: return null; }
        }

        /// <summary>
        /// Unknown type, form or speed, and zero size or count, are passed as empty strings, so the
        /// link always carries the same parameter names. Calling with 0, 0 gives a generic link for
        /// the model.
        /// </summary>
        static string RamUrl(Analysis a, RamFacts r, int size, int count) {
            var p = MachineParams(a);
            SiteLinks.With(p, "type", r.Type ?? "", "form", r.FormParam ?? "",
                "speed", r.RatedSpeed > 0 ? r.RatedSpeed.ToString(C) : "",
                "size", size > 0 ? size.ToString(C) : "", "count", count > 0 ? count.ToString(C) : "");
            return SiteLinks.Go("ram", p);
        }

        /// <summary>
        /// Starting parameter set for every shop link, built from the snapshot's machine record.
        /// </summary>
        public static Dictionary<string, string> MachineParams(Analysis a) {
            return SiteLinks.Machine(a.Snap.Machine);
        }

        /// <summary>
        /// Writes r.Options and r.Notes. A virtual machine, a machine with no listed modules, or
        /// fully soldered memory each get one option and return before any planning. The notes at
        /// the end are therefore only added for memory that can be upgraded.
        /// </summary>
        static void BuildRamOptions(Snapshot s, Analysis a, RamFacts r, List<MemoryModule> removable, List<MemoryModule> soldered) {
            string kind = a.DeviceKind;
            if (a.IsVm) {
                r.Options.Add(new Rec { Area = "ram", Tone = Tone.Info, Glyph = UpgradeGlyphs.Ram,
                    Kicker = "Virtual machine · " + Gb(r.TotalGb),
                    Heading = "Memory is set in the virtual machine's settings",
                    Detail = "This Windows runs in a virtual machine, so its memory is assigned by the host. Give the VM more memory in the host's VM settings instead of buying RAM.",
                    Short = "Memory: assigned by the virtual machine host" });
                return;
            }
            // The installed amount comes from the machine record, since there are no modules to
            // sum.
            if (s.Modules.Count == 0) {
                r.Options.Add(new Rec { Area = "ram", Tone = Tone.Warn, Kicker = "Memory",
                    Heading = "Windows didn't list the memory modules",
                    Detail = "This happens on some virtual machines and very old PCs. Installed memory: " + Fmt.Memory(s.Machine.TotalRamBytes) + ". Check the module label or the maker's manual before buying RAM." });
                return;
            }
            if (r.Soldered == SolderState.All) {
                // Only LP types get the firm "can't be upgraded" wording and no link. Other
                // all-soldered results rest on locator text or form codes and get a "check first"
                // link instead.
                bool lp = r.Type != null && r.Type.StartsWith("LP", StringComparison.Ordinal);
                r.Options.Add(new Rec { Area = "ram", Tone = Tone.Warn, Kicker = "Memory · " + Gb(r.TotalGb),
                    Heading = lp ? "Memory is soldered — it can't be upgraded" : "Memory is probably soldered — check before buying",
                    Detail = lp ? r.Type + " memory is soldered to the motherboard, so this " + kind + " stays at " + Gb(r.TotalGb) + ". A faster or bigger SSD and fewer apps at startup are the best ways to speed it up."
                        : "Windows reports the memory as built onto the motherboard. Check your model's service manual for a free slot before you buy RAM.",
                    ActionText = lp ? null : "Check RAM for this model",
                    Url = lp ? null : RamUrl(a, r, 0, 0) });
                return;
            }

            int cap = r.MaxGb;
            int limit = ModuleLimit(r.Type);
            // With slots and a cap both known, one module may not exceed the cap divided by slots,
            // with a floor of 4. For DDR4 with a 16 GB cap and 2 slots, the limit drops from 32 to
            // 8.
            if (r.Slots > 0 && cap > 0) limit = Math.Min(limit, Math.Max(4, cap / r.Slots));
            var sizes = removable.Select(m => m.SizeGb).ToList();
            // Slots not taken by soldered modules, but never fewer than the removable modules
            // already fitted. With slots unknown, only the current removable positions are
            // assumed.
            int slotsForRemovable = r.Slots > 0 ? Math.Max(removable.Count, r.Slots - soldered.Count) : removable.Count;
            int current = r.TotalGb;
            // Targets shrink to a known cap, so a machine capped at 8 GB aims at 8 for both.
            int wantModest = cap > 0 ? Math.Min(16, cap) : 16;
            int wantComfy = cap > 0 ? Math.Min(32, cap) : 32;

            // Each step pairs a label with a target in GB; the loop below plans one option per
            // step.
            var steps = new List<KeyValuePair<string, int>>();
            // The branch depends on the current amount. At or above the comfortable target, only a
            // growth step remains, and none if already at the cap. Between the modest and
            // comfortable targets, only the Heavy step remains. Below modest, both steps are used.
            // Example: 8 GB with no cap gives Everyday 16 and Heavy 32.
            if (current >= wantComfy) {
                var o = new Rec { Area = "ram", Tone = Tone.Good, Glyph = Glyphs.CheckMark, Impact = Impact.None };
                if (cap > 0 && current >= cap) {
                    o.Kicker = "Memory · " + Gb(current);
                    o.Heading = "Already at the maximum (" + Gb(cap) + ")";
                    o.Detail = Gb(cap) + " is the most this " + kind + " supports, according to its firmware. "
                        + (current >= 16 ? "That's enough for everyday and most heavy work."
                                         : "Close apps you don't need to keep it responsive.");
                    o.Short = "Memory: already at the " + Gb(cap) + " maximum";
                } else {
                    o.Kicker = "Everyday and heavy use · " + Gb(wantComfy) + "+";
                    o.Heading = "You already have " + Gb(current);
                    o.Detail = "Plenty for everything from many browser tabs to photo and video editing, virtual machines and games.";
                    o.Short = "Memory: " + Gb(current) + " is plenty";
                    // The growth target is at least double the current amount: 32 GB gives 64, 48
                    // GB gives 96.
                    steps.Add(new KeyValuePair<string, int>("Room to grow", Math.Max(64, current * 2)));
                }
                r.Options.Add(o);
            } else if (current >= wantModest) {
                r.Options.Add(new Rec { Area = "ram", Tone = Tone.Good, Glyph = Glyphs.CheckMark, Impact = Impact.None,
                    Kicker = "Everyday use · " + Gb(wantModest) + "+", Heading = "You already have " + Gb(current),
                    Detail = "Plenty for browsing with many tabs, Office, video calls and light photo editing.",
                    Short = "Memory: " + Gb(current) + " is enough for everyday use" });
                steps.Add(new KeyValuePair<string, int>("Heavy use", 32));
            } else {
                steps.Add(new KeyValuePair<string, int>("Everyday use", 16));
                // Skipped when the cap makes both targets equal, which would repeat the same plan.
                if (wantComfy > wantModest) steps.Add(new KeyValuePair<string, int>("Heavy use", 32));
            }

            foreach (var step in steps) {
                int target = step.Value;
                // A target above a known cap is cut to the cap and labelled as the machine's
                // maximum.
                bool capped = cap > 0 && target > cap;
                if (capped) target = cap;
                // Skips steps that capping has brought down to the current amount or below.
                if (target <= current) continue;
                // wantsAll decides whether a keep-your-modules alternative is offered. It is
                // always set for the Everyday step, and for the Heavy step once memory already
                // meets the modest target.
                bool wantsAll = step.Key == "Everyday use" || (step.Key == "Heavy use" && current >= wantModest);
                // Only the Everyday step is mandatory; MakeVerdict ignores optional options when
                // picking the RAM step.
                var rec = new Rec { Area = "ram", Optional = step.Key != "Everyday use" };
                var plan = FindPlan(target, current, sizes, r.SolderedGb, slotsForRemovable, r.FreeSlots, cap, limit,
                    r.Slots > 0 ? r.Slots : removable.Count);
                rec.Kicker = (capped ? "Most this " + kind + " takes" : step.Key) + " · " + Gb(target);
                if (plan == null) {
                    rec.Tone = Tone.Warn;
                    rec.Heading = "No standard upgrade reaches " + Gb(target);
                    rec.Detail = "The slots and the firmware limit (" + (cap > 0 ? Gb(cap) : "not reported") + ") don't allow it with standard modules.";
                    r.Options.Add(rec);
                    continue;
                }
                string spec = r.Spec(plan.Size);
                // Impact is judged on the plan's actual result, which may exceed the target.
                rec.Impact = RamImpact(current, plan.Final, r.SingleChannel);
                rec.Tone = Tone.Info;
                rec.Glyph = UpgradeGlyphs.Ram;
                // The link carries the chosen plan's size and count.
                rec.ActionText = plan.Count > 1 ? "Find this RAM kit" : "Find this RAM";
                rec.Url = RamUrl(a, r, plan.Size, plan.Count);

                var notes = new List<string>();
                if (plan.Add) {
                    rec.Heading = "Add " + plan.Count + " × " + spec;
                    // Matches only when every current removable module has the plan's size.
                    bool matches = sizes.Count > 0 && sizes.All(x => x == plan.Size);
                    if (matches) rec.Chip(sizes.Count == 1 ? "Matches your module" : "Matches your modules", Tone.Good);
                    string where = plan.Count == 1 ? "the free slot" : plan.Count + " free slots";
                    // The dual-channel sentence needs all sticks, soldered included, to be one
                    // size, and the removable count after adding to be even.
                    if (plan.Symmetric && (sizes.Count + plan.Count) % 2 == 0)
                        notes.Add("Goes into " + where + (matches ? " next to your current " + (sizes.Count == 1 ? "module" : "modules") + ", same size and speed," : "") + " so memory runs in dual-channel mode.");
                    else
                        notes.Add("Goes into " + where + ", keeping your current " + Describe(sizes) + ".");
                } else {
                    rec.Heading = "Replace " + Describe(sizes) + " with " + plan.Count + " × " + spec;
                    // Leftover free slots are mentioned only for plans of two or more modules that
                    // don't fill every available slot.
                    notes.Add("Your current " + Describe(sizes) + (sizes.Count == 1 ? " module comes" : " modules come") + " out." + (plan.Count == 2 && plan.Symmetric ? " A matched pair runs in dual-channel mode." : "") + (plan.Count < slotsForRemovable && plan.Count >= 2 ? " Leaves " + Plural(slotsForRemovable - plan.Count, "slot", "slots") + " free for later." : ""));
                    // Offers the alternative of keeping the old modules and adding one, sized as
                    // the largest current module up to the limit. Example: 8 GB in one of two
                    // slots with limit 32 gives "Adding 1 × 8 GB gives 16 GB".
                    if (wantsAll && r.FreeSlots > 0 && sizes.Count > 0) {
                        int extra = Math.Min(limit, sizes.Max());
                        int withKeep = current + extra;
                        // Left out when a known cap would be exceeded.
                        if (cap == 0 || withKeep <= cap)
                            notes.Add("Prefer to keep it? Adding 1 × " + Gb(extra) + " gives " + Gb(withKeep) + " instead.");
                    }
                }
                if (plan.Symmetric && plan.Count >= 2) rec.Chip("Dual-channel", Tone.Info);
                // Counts removable sticks after the upgrade; soldered memory isn't included.
                int totalSticks = plan.Add ? sizes.Count + plan.Count : plan.Count;
                // The four-module note is only shown for non-portables.
                if (totalSticks >= 4 && !a.IsPortable)
                    notes.Add("With four modules, some PCs run memory a step slower — normal and safe.");
                // Adds exactly one closing note: the cap, the step's purpose, or the caveat used
                // for "Room to grow".
                if (capped) notes.Add(Gb(cap) + " is the most this " + kind + " supports, according to its firmware.");
                else if (step.Key == "Everyday use") notes.Add(Gb(target) + " is comfortable for many browser tabs, Office, video calls and light photo editing.");
                else if (step.Key == "Heavy use") notes.Add(Gb(target) + " suits photo and video editing, big spreadsheets, virtual machines and games.");
                else notes.Add("Only worth it for many virtual machines, large video projects or 3D work.");
                rec.Detail = string.Join(" ", notes.ToArray());
                // Short pairs the heading with the final amount, e.g. "Add 1 × … → 16 GB"; Summary
                // and the verdict steps print it.
                rec.Short = rec.Heading + " → " + Gb(plan.Final);
                r.Options.Add(rec);
            }

            // Only a gap of more than 50 MT/s counts, so small differences between snapped grades
            // never trigger the note.
            if (r.RatedSpeed > 0 && r.RunningSpeed > 0 && r.RunningSpeed < r.RatedSpeed - 50)
                r.Notes.Add("Your memory is rated " + r.RatedSpeed + " MT/s but runs at " + r.RunningSpeed + " MT/s here" + (a.IsPortable ? " (the processor's limit)" : "") + ". " + r.Type + "-" + r.RatedSpeed + " modules match it; faster ones also work but run at the same speed.");
            if (r.Type == "DDR3L") r.Notes.Add("Use DDR3L (1.35 V) modules — standard 1.5 V DDR3 can fail in laptops built for DDR3L.");
            if (r.Soldered == SolderState.Some) r.Notes.Add(Gb(r.SolderedGb) + " of the memory is soldered to the motherboard and stays in place.");
            if (r.TypeGuessed) r.Notes.Add("Windows didn't report the memory type — check the label on your current module before buying.");
            if (r.FormGuessed) r.Notes.Add("The module shape wasn't reported: laptops and mini PCs use SO-DIMM, desktops use DIMM.");
            // Zero covers both unreported and discarded slot counts.
            if (r.Slots == 0) r.Notes.Add("The number of slots wasn't reported, so the plan assumes there are no free ones.");
            // Advises checking specs above the larger of 16 GB and what is installed.
            if (r.MaxGb == 0) r.Notes.Add("The maximum memory wasn't reported — check the maker's specs before going above " + Gb(Math.Max(16, current)) + ".");
            if (a.IsPortable && r.FreeSlots > 0) r.Notes.Add("Check where the free slot is: the service manual for your model shows it (a few laptops hide it under the keyboard).");
        }

        // ------------------------------------------------------------ Storage

        static int Tier(double gb, int min) {
            // Returns the smallest tier that is at least both gb and min, so SsdTiers must stay
            // ascending; anything beyond the largest tier returns that tier. Tier(450, 1000) gives
            // 1000 and Tier(9000, 500) gives 8000.
            foreach (int t in SsdTiers) if (t >= gb && t >= min) return t;
            return SsdTiers[SsdTiers.Length - 1];
        }
        /// <summary>
        /// Uses decimal units: 500 gives "500 GB", 1000 gives "1 TB", 2000 gives "2 TB".
        /// </summary>
        public static string TierText(int gb) { return gb < 1000 ? gb + " GB" : (gb / 1000.0).ToString("0.#", C) + " TB"; }

        public static string BusName(DiskInfo d) {
            if (d == null) return null;
            // The lower-cased name is only a hint for the ambiguous and unmatched cases below.
            string n = (d.Name ?? "").ToLowerInvariant();
            switch (d.BusType) {
                case 17: return "NVMe";
                case 3: case 11: return "SATA";
                case 7: return "USB";
                case 12: case 13: return "eMMC";
                // This code can mean either bus, so a name containing "nvme" decides.
                case 8: return n.Contains("nvme") ? "NVMe" : "RAID";
                case 1: case 10: return "SCSI";
            }
            // Unknown codes fall back to the name hint, otherwise null; callers treat null as an
            // unknown bus.
            return n.Contains("nvme") ? "NVMe" : null;
        }

        /// <summary>
        /// Tests run in order. Media type 3 is a hard drive outright, and media type 4 or bus 17
        /// rules one out. Then SSD words in the name rule it out, a plausible spindle speed rules
        /// it in, and finally a list of model-name prefixes rules it in. Anything left is not a
        /// hard drive.
        /// </summary>
        public static bool IsHdd(DiskInfo d) {
            if (d == null) return false;
            if (d.MediaType == 3) return true;
            if (d.MediaType == 4 || d.BusType == 17) return false;
            string n = (d.Name ?? "").ToLowerInvariant();
            if (n.Contains("ssd") || n.Contains("nvme") || n.Contains("solid")) return false;
            // Spindle speeds from 1 to 29999 count; 0 means not reported.
            if (d.SpindleSpeed > 0 && d.SpindleSpeed < 30000) return true;
            foreach (string h in new[] { "st1000lm", "st500lm", "st2000lm", "wdc wd", "hgst hts", "toshiba mq", "hitachi hts", "st1000dm", "st2000dm", "st500dm" })
                if (n.StartsWith(h)) return true;
            return false;
        }

        public static bool IsSsd(DiskInfo d) {
            // A hard-drive result wins, so a drive flagged by IsHdd is never also an SSD.
            if (d == null || IsHdd(d)) return false;
            string n = (d.Name ?? "").ToLowerInvariant();
            return d.MediaType == 4 || d.BusType == 17 || n.Contains("ssd") || n.Contains("nvme") || n.Contains("solid");
        }

        public static bool IsVirtualDisk(DiskInfo d) {
            if (d == null) return false;
            string n = (d.Name ?? "").ToLowerInvariant();
            // The trailing space in "xen " means those letters must be followed by a space to
            // match.
            return d.BusType == 15 || n.Contains("virtual") || n.Contains("vmware") || n.Contains("qemu") || n.Contains("vbox") || n.Contains("xen ");
        }

        /// <summary>
        /// Output is the formatted size, then a bus prefix for NVMe, SATA, eMMC or USB, then the
        /// media word. Hard drives drop any bus prefix, eMMC of unknown media reads "eMMC storage",
        /// and other buses give a bare "SSD" or "drive".
        /// </summary>
        public static string DiskLabel(DiskInfo d) {
            if (d == null) return "Unknown drive";
            string bus = BusName(d);
            string media = IsHdd(d) ? "hard drive" : IsSsd(d) ? "SSD" : bus == "eMMC" ? "storage" : "drive";
            string prefix = (bus == "NVMe" || bus == "SATA" || bus == "eMMC") ? bus + " " : bus == "USB" ? "USB " : "";
            if (media == "hard drive") prefix = "";
            return Fmt.Bytes(d.Size) + " " + prefix + media;
        }

        /// <summary>
        /// Produces the storage recommendations in f.Recs. A missing system disk, a virtual machine
        /// or virtual disk, and eMMC storage each add one recommendation and return early. Of
        /// these, only the missing-disk case also adds a backup card.
        /// </summary>
        static StorageFacts AnalyzeStorage(Snapshot s, Analysis a) {
            var f = new StorageFacts();
            var sys = s.SystemDisk;
            f.System = sys; f.VolumeSize = s.SystemVolumeSize; f.Free = s.SystemVolumeFree;
            // Fraction of the Windows volume in use, clamped to 0–1; it is 0 when the volume size
            // is unknown.
            f.UsedFraction = f.VolumeSize > 0 ? Math.Max(0, Math.Min(1, 1.0 - (double)f.Free / f.VolumeSize)) : 0;
            string sysDrive = s.SystemDrive;
            // Any other NVMe disk is taken as evidence that the board supports NVMe.
            bool hasNvmeSlot = s.Disks.Any(d => !d.IsSystem && BusName(d) == "NVMe");
            // Decimal GB (1e9), unlike the binary GiB used for RAM.
            double usedGb = Math.Max(0, (f.VolumeSize - f.Free) / 1e9);
            int pct = (int)Math.Round(f.UsedFraction * 100);

            if (sys == null) {
                f.Label = f.VolumeSize > 0 ? Fmt.Bytes(f.VolumeSize) + " drive" : "Unknown drive";
                f.Recs.Add(new Rec { Area = "ssd", Tone = Tone.Warn, Kicker = "Storage", Heading = "Couldn't identify the Windows drive",
                    Detail = "Windows didn't report which physical drive holds " + sysDrive + ". Check the drive type in Settings › System › Storage before buying an SSD." });
                AddBackup(a, f, usedGb, false);
                return f;
            }
            string bus = BusName(sys);
            f.Bus = bus; f.IsHdd = IsHdd(sys); f.IsSsd = IsSsd(sys);
            f.Media = f.IsHdd ? "HDD" : f.IsSsd ? "SSD" : "drive";
            f.Label = DiskLabel(sys);
            // Size of the whole physical disk, not the volume, rounded to decimal GB.
            int currentGb = (int)Math.Round(sys.Size / 1e9);

            if (a.IsVm || IsVirtualDisk(sys)) {
                f.Recs.Add(new Rec { Area = "ssd", Tone = Tone.Info, Glyph = Glyphs.HardDrive, Kicker = "Virtual disk",
                    Heading = "Storage is virtual on this PC",
                    Detail = "Windows runs on a virtual disk, so drive upgrades happen on the host computer." });
                return f;
            }
            if (bus == "eMMC") {
                f.Recs.Add(new Rec { Area = "ssd", Tone = Tone.Warn,
                    Kicker = "Soldered storage · " + pct + "% full", Heading = "eMMC storage can't be replaced — add space instead",
                    Impact = f.UsedFraction >= 0.8 ? Impact.Medium : Impact.Low,
                    Detail = "eMMC is soldered to the motherboard. A small external SSD (or a microSD card, if there's a slot) holds photos, videos and downloads so Windows keeps room for updates.",
                    ActionText = "Find an external SSD",
                    Url = SiteLinks.Go("external-drive", SiteLinks.P("size", Tier(Math.Max(usedGb, 400), 500).ToString(C), "type", "ssd")),
                    Short = "Storage: eMMC is soldered — use an external SSD for files" });
                return f;
            }
            if (f.IsHdd) {
                // Covers half again the used space, never below 1000: 300 GB used gives 450, which
                // gives the 1000 GB tier.
                int tier = Tier(usedGb * 1.5, 1000);
                // Portables never get the NVMe suggestion, even when an NVMe disk is present.
                bool nvme = hasNvmeSlot && !a.IsPortable;
                var rec = new Rec { Area = "ssd", Impact = Impact.High, Tone = Tone.Info, Glyph = Glyphs.HardDrive };
                rec.Kicker = "Biggest speed-up · " + TierText(tier);
                rec.Heading = nvme ? "Move Windows to a " + TierText(tier) + " NVMe SSD"
                    : a.IsPortable ? "Replace the hard drive with a " + TierText(tier) + " 2.5-inch SATA SSD"
                    : "Replace the hard drive with a " + TierText(tier) + " SSD";
                rec.Chip(nvme ? "M.2 NVMe" : "2.5-inch SATA", Tone.Info);
                if (a.IsPortable)
                    rec.Detail = "A hard drive is the slowest part of this laptop: with an SSD, Windows starts and apps open much faster. A 2.5-inch SATA SSD fits the same bay (7 mm drives fit every laptop). If the laptop also has an empty M.2 slot, an NVMe SSD there is faster still. Clone the drive with a USB adapter, or reinstall Windows fresh.";
                else if (nvme)
                    rec.Detail = "Windows runs from a hard drive, but this PC already has an NVMe SSD slot in use — so the motherboard supports NVMe. Moving Windows to an NVMe SSD is the biggest speed-up you can give it.";
                else
                    rec.Detail = "Windows runs from a hard drive — the slowest part of this PC. A 2.5-inch SATA SSD fits any desktop (use a 3.5-inch bracket if needed); if your motherboard has an M.2 slot, an NVMe SSD is faster and needs no cables. Keep the old drive for files.";
                rec.ActionText = "See SSDs that fit";
                rec.Url = SiteLinks.Go("ssd", SiteLinks.With(MachineParams(a), "interface", nvme ? "nvme" : "sata", "form", nvme ? "m2-2280" : "2.5in", "size", tier.ToString(C), "current", currentGb.ToString(C)));
                rec.Short = rec.Heading;
                f.Recs.Add(rec);
            } else {
                double freeGb = f.Free / 1e9;
                // Checked from the top. At least 90% used or under 15 GB free is High. At least
                // 80% used or under 30 GB free is Medium. A drive under 200 GB is Medium even with
                // space left. Anything else is None and gets the "room to spare" card.
                Impact impact = f.UsedFraction >= 0.9 || freeGb < 15 ? Impact.High
                    : f.UsedFraction >= 0.8 || freeGb < 30 ? Impact.Medium
                    : currentGb < 200 ? Impact.Medium
                    : Impact.None;
                // Every bus other than SATA, including an unknown one, is offered NVMe drives.
                string iface = bus == "SATA" ? "sata" : "nvme";
                string form = iface == "sata" ? "2.5in" : "m2-2280";
                bool unknownBus = bus != "SATA" && bus != "NVMe";
                // The next size is at least double the current drive and half again the used
                // space, with a floor of 1000. A 512 GB drive 60% full gives max(1024, about 461),
                // so 2000.
                int tier = Tier(Math.Max(currentGb * 2, usedGb * 1.5), 1000);
                var rec = new Rec { Area = "ssd", Glyph = Glyphs.HardDrive };
                rec.Url = SiteLinks.Go("ssd", SiteLinks.With(MachineParams(a), "interface", iface, "form", form, "size", tier.ToString(C), "current", currentGb.ToString(C)));
                string back = iface == "sata"
                    ? "Your drive uses SATA: pick a 2.5-inch SATA SSD, or an M.2 SATA one if the current drive is an M.2 stick."
                    : (a.IsPortable ? "Most laptops take an M.2 2280 drive; some thin models use 2242 or 2230 — check the slot length before buying."
                                    : "Most motherboards use M.2 2280 drives and many have a second M.2 slot, so you can add a drive instead of replacing this one.");
                // An unknown bus replaces the interface hint entirely.
                if (unknownBus) back = "Windows hides the drive type (Intel RST / RAID mode); most such PCs use an M.2 NVMe SSD — check before buying.";
                if (impact != Impact.None) {
                    rec.Impact = impact; rec.Tone = Tone.Info;
                    // The kicker names the fill level at 80% or more; otherwise the small-drive
                    // label is used.
                    rec.Kicker = f.UsedFraction >= 0.8 ? "More space · " + pct + "% full now" : "More space · small drive";
                    rec.Heading = "Move to a " + TierText(tier) + " " + (iface == "sata" ? "SATA" : "NVMe") + " SSD";
                    rec.Chip(iface == "sata" ? "2.5-inch SATA" : "M.2 2280 NVMe", Tone.Info);
                    rec.Detail = "Your " + f.Label + " is " + pct + "% full (" + Fmt.Bytes(f.Free) + " free). Windows needs free space for updates, and a nearly full SSD slows down. " + back;
                    rec.ActionText = "See SSDs that fit";
                    rec.Short = rec.Heading + " (" + sysDrive + " is " + pct + "% full)";
                } else {
                    // Marked optional with no impact, so MakeVerdict never picks it as the SSD
                    // step and AddBackup doesn't treat it as a swap.
                    rec.Impact = Impact.None; rec.Tone = Tone.Good; rec.Glyph = Glyphs.CheckMark; rec.Optional = true;
                    rec.Kicker = "Storage · " + pct + "% full";
                    rec.Heading = f.IsSsd ? "Your SSD has room to spare" : "Your drive has room to spare";
                    rec.Detail = f.Label + " with " + Fmt.Bytes(f.Free) + " free — no storage upgrade needed. When you need more room, a " + TierText(tier) + " " + (iface == "sata" ? "SATA" : "NVMe") + " SSD is the next step.";
                    rec.ActionText = "See bigger SSDs";
                    rec.Short = "Storage: SSD has room (" + pct + "% full)";
                }
                f.Recs.Add(rec);
            }

            // Only the other volume with the most free space is considered.
            var big = s.OtherVolumes.OrderByDescending(v => v.Free).FirstOrDefault();
            // The tip appears only when that volume has more than 50 GB free and the Windows
            // volume is at least 80% full.
            if (big != null && big.Free > 50e9 && f.UsedFraction >= 0.8)
                f.Recs.Add(new Rec { Area = "tip", Impact = Impact.Free, Tone = Tone.Good, Glyph = Glyphs.Open, Optional = true,
                    Kicker = "Free, right now", Heading = "Move big folders to " + big.Letter,
                    Detail = big.Letter + " has " + Fmt.Bytes(big.Free) + " free. Moving Downloads, videos or game libraries there frees space on " + sysDrive + " today, before any purchase.",
                    Short = "Free: move big folders to " + big.Letter + " (" + Fmt.Bytes(big.Free) + " free)" });
            // The backup switches to "before you swap drives" wording only when an ssd card with
            // an impact and a link exists, i.e. the hard-drive or more-space cards.
            AddBackup(a, f, usedGb, f.Recs.Any(x => x.Area == "ssd" && x.Impact != Impact.None && x.Url != null));
            return f;
        }

        static void AddBackup(Analysis a, StorageFacts f, double usedGb, bool swapping) {
            // Covers 1.3 times the used space with a floor of 400 GB, so at least 500: 600 GB used
            // gives 780, which gives 1000.
            int tier = Tier(Math.Max(usedGb * 1.3, 400), 500);
            var rec = new Rec { Area = "backup", Impact = Impact.Low, Tone = Tone.Info, Glyph = Glyphs.Save, Optional = true };
            rec.Kicker = swapping ? "Before you swap drives" : "Keep a backup";
            rec.Heading = "Back up to a " + TierText(tier) + " external SSD";
            rec.Chip("Recommended", Tone.Info);
            rec.Detail = swapping ? "Copy your files — or clone the whole drive — before you replace it. The same drive keeps you safe before a Windows 11 upgrade."
                : "A copy of your files on an external drive protects you from drive failure and makes a Windows 11 upgrade or reset stress-free.";
            rec.ActionText = "Find an external drive";
            rec.Url = SiteLinks.Go("external-drive", SiteLinks.P("size", tier.ToString(C), "type", "ssd"));
            rec.Short = "Backup: " + TierText(tier) + " external SSD";
            f.Recs.Add(rec);
        }

        /// <summary>
        /// Guide link used by the Windows 11 step.
        /// </summary>
        public static string GuideUrl() { return SiteLinks.Go("guide", SiteLinks.P("topic", GuideTopic)); }

        // --------------------------------------------------------- Windows 11 check

        static Win11Check Check(string name, Tone tone, string value, string detail) {
            return new Win11Check { Name = name, Tone = tone, Value = value, Detail = detail };
        }

        /// <summary>
        /// Each requirement adds exactly one Win11Check. It may also add a name to blockers (can't
        /// be fixed), add text to fixes (a fixable step) or set uncertain. The status is then taken
        /// from blockers, fixes and uncertain, in that order of precedence.
        /// </summary>
        static Win11Facts AnalyzeWin11(Snapshot s, Analysis a) {
            var f = new Win11Facts();
            var m = s.Machine;
            int build = m.OsBuild;
            string caption = m.OsName ?? "";
            // The build number decides the version. A build below 10240 counts as neither, so
            // Win11Step offers nothing.
            f.OnWindows11 = build >= 22000;
            f.OnWindows10 = build >= 10240 && build < 22000;
            // LTSC and LTSB editions are detected from the caption text; Win11Step gives them no
            // upgrade step.
            f.IsLtsc = caption.IndexOf("LTSC", StringComparison.OrdinalIgnoreCase) >= 0 || caption.IndexOf("LTSB", StringComparison.OrdinalIgnoreCase) >= 0;

            var cpu = a.Cpu;
            // Likely counts as supported for the TPM decision below.
            bool cpuOk = cpu.Support == CpuSupport.Yes || cpu.Support == CpuSupport.Likely;
            var blockers = new List<string>();
            var fixes = new List<string>();
            bool uncertain = false;

            Win11Check pc;
            switch (cpu.Support) {
                case CpuSupport.Yes:
                    pc = Check("Processor", Tone.Good, "Supported", cpu.ShortName + " (" + cpu.GenerationText + ") is on Microsoft's supported list."); break;
                case CpuSupport.Likely:
                    pc = Check("Processor", Tone.Good, "Likely", cpu.ShortName + " looks like a supported " + cpu.GenerationText + ". Microsoft's PC Health Check app gives the final answer."); break;
                case CpuSupport.No:
                    pc = Check("Processor", Tone.Bad, "Not supported", cpu.ShortName + " (" + cpu.GenerationText + ") isn't on Microsoft's list. Windows Update won't offer Windows 11, and Microsoft doesn't guarantee updates on unsupported PCs.");
                    blockers.Add("processor"); break;
                // Any other support value is treated as unknown and makes the result uncertain,
                // not blocked.
                default:
                    pc = Check("Processor", Tone.Warn, "Check", "We couldn't match " + cpu.ShortName + " to Microsoft's list. Microsoft's PC Health Check app gives the final answer.");
                    uncertain = true; break;
            }
            f.Checks.Add(pc);

            // When the TPM wasn't queried there is no result, so nothing else about it is judged.
            if (!s.TpmQueried) {
                f.Checks.Add(Check("TPM 2.0", Tone.Warn, "Not checked", "The TPM wasn't checked."));
                uncertain = true;
            } else if (s.TpmResult == 0 && s.TpmVersion >= 2) {
                f.Checks.Add(Check("TPM 2.0", Tone.Good, "TPM 2.0", "Present and turned on."));
            } else if (s.TpmResult == 0) {
                f.Checks.Add(Check("TPM 2.0", Tone.Bad, "TPM 1.2", "Windows 11 needs TPM 2.0. Some business laptops from 2016–2017 can switch to 2.0 with a firmware update from the maker."));
                blockers.Add("TPM");
            } else if (s.TpmResult == 0x8028400F) {
                if (cpuOk) {
                    pc = Check("TPM 2.0", Tone.Bad, "Off", s.TpmDeviceListed
                        ? "A TPM is listed in Device Manager but Windows can't use it. Make sure " + cpu.FirmwareTpmName + " (or the TPM) is enabled in the UEFI/BIOS setup."
                        : "No TPM is turned on, but your processor has one built in (" + cpu.FirmwareTpmName + "). Turn it on in the UEFI/BIOS setup — usually under Security, Advanced or Trusted Computing — then check again.");
                    // Fixable checks get a "Fixable" chip; the first fix text recorded later
                    // becomes the status caption.
                    pc.Fixable = true; pc.Chip = "Fixable"; pc.ChipTone = Tone.Info;
                    f.Checks.Add(pc);
                    fixes.Add("Turn on " + cpu.FirmwareTpmName + " in the UEFI/BIOS setup");
                } else {
                    f.Checks.Add(Check("TPM 2.0", Tone.Bad, "Not found", "No TPM was found. Check the UEFI/BIOS setup for a TPM, PTT or fTPM option — older PCs may not have one."));
                    if (cpu.Support == CpuSupport.No) blockers.Add("TPM"); else uncertain = true;
                }
            } else if (s.TpmResult == 0x80284010 || s.TpmResult == 0x80284008) {
                f.Checks.Add(Check("TPM 2.0", Tone.Warn, "Check", "The TPM Base Services aren't running, so Windows can't read the TPM. Restart the PC and check again."));
                uncertain = true;
            } else {
                f.Checks.Add(Check("TPM 2.0", Tone.Warn, "Unknown",
                    s.TpmResult == uint.MaxValue ? "Windows doesn't offer TPM information on this PC."
                    : "Windows returned an error while reading the TPM (0x" + s.TpmResult.ToString("X8", C) + ")."));
                uncertain = true;
            }

            var os = s.SystemDisk;
            // Firmware type 2 is taken as UEFI and 1 as Legacy BIOS; any other value is unknown.
            if (s.FirmwareType == 2) {
                f.Checks.Add(Check("UEFI firmware", Tone.Good, "UEFI", "The PC starts in UEFI mode."));
            } else if (s.FirmwareType == 1) {
                // Partition style 2 is taken as GPT, so only the boot mode needs switching;
                // otherwise the disk conversion comes first.
                pc = Check("UEFI firmware", Tone.Bad, "Legacy BIOS", os != null && os.PartitionStyle == 2
                    ? "Windows starts in Legacy (CSM) mode. The disk is already GPT, so switch the boot mode to UEFI in the firmware setup."
                    : "Windows starts in Legacy (CSM) mode. Back up, convert the system disk to GPT with Microsoft's MBR2GPT tool, then switch the firmware to UEFI mode.");
                pc.Fixable = true; pc.Chip = "Fixable"; pc.ChipTone = Tone.Info;
                f.Checks.Add(pc);
                fixes.Add("Switch the firmware from Legacy BIOS to UEFI");
            } else {
                f.Checks.Add(Check("UEFI firmware", Tone.Warn, "Unknown", "Windows didn't report the firmware type."));
                uncertain = true;
            }

            // Under Legacy BIOS, Secure Boot is marked bad but fixable and adds no fix of its own,
            // since the UEFI fix covers it.
            if (s.FirmwareType == 1) {
                pc = Check("Secure Boot", Tone.Bad, "Needs UEFI", "Secure Boot works only in UEFI mode — it comes with the UEFI fix above.");
                pc.Fixable = true; f.Checks.Add(pc);
            } else if (s.SecureBoot == 1) {
                f.Checks.Add(Check("Secure Boot", Tone.Good, "On", "Turned on."));
            } else if (s.SecureBoot == 0 && s.FirmwareType == 2) {
                pc = Check("Secure Boot", Tone.Good, "Capable", "Windows 11 only needs a PC that supports Secure Boot. Turning it on in the UEFI setup is still a good idea — some games require it.");
                pc.Chip = "Currently off"; pc.ChipTone = Tone.Warn; f.Checks.Add(pc);
            } else {
                f.Checks.Add(Check("Secure Boot", Tone.Warn, "Unknown", "Couldn't read the Secure Boot state."));
                uncertain = true;
            }

            int ramGb = a.Ram.TotalGb;
            if (ramGb >= 4) {
                f.Checks.Add(Check("Memory (4 GB+)", Tone.Good, Gb(ramGb), "Meets the 4 GB minimum."));
            } else {
                // Under 4 GB is fixable only when modules are listed and not all soldered;
                // otherwise it blocks.
                bool fixableRam = a.Ram.Soldered != SolderState.All && a.Ram.ModuleCount > 0;
                pc = Check("Memory (4 GB+)", Tone.Bad, Gb(ramGb), fixableRam ? "Windows 11 needs 4 GB — the RAM plan shows how to get there." : "Windows 11 needs 4 GB of memory.");
                pc.Fixable = fixableRam;
                f.Checks.Add(pc);
                if (fixableRam) fixes.Add("Add RAM (Windows 11 needs 4 GB)"); else blockers.Add("memory");
            }

            // Uses the whole disk size, falling back to the volume size when no system disk is
            // known.
            long driveBytes = os != null ? os.Size : s.SystemVolumeSize;
            // 64e9 is decimal 64 GB, so a drive of exactly 64,000,000,000 bytes passes.
            if (driveBytes >= 64e9) {
                f.Checks.Add(Check("Storage (64 GB+)", Tone.Good, Fmt.Bytes(driveBytes), "Meets the 64 GB minimum."));
            } else if (driveBytes > 0) {
                // Only eMMC counts as not growable; an unknown bus is assumed replaceable.
                bool growable = a.Storage.Bus != "eMMC";
                pc = Check("Storage (64 GB+)", Tone.Bad, Fmt.Bytes(driveBytes), "Windows 11 needs a 64 GB drive.");
                pc.Fixable = growable;
                f.Checks.Add(pc);
                if (growable) fixes.Add("Move to a bigger SSD"); else blockers.Add("storage");
            } else {
                f.Checks.Add(Check("Storage (64 GB+)", Tone.Warn, "Unknown", "The drive size wasn't reported."));
                uncertain = true;
            }

            // A 64-bit OS also counts as proof of a 64-bit processor. The only blocking case is
            // 32-bit Windows on a CPU reporting neither a 64-bit data width nor either
            // architecture code.
            bool cpu64 = s.CpuDataWidth == 64 || s.CpuArchitecture == 9 || s.CpuArchitecture == 12 || m.Is64BitOs;
            if (cpu64 && m.Is64BitOs) {
                f.Checks.Add(Check("64-bit", Tone.Good, "64-bit", "64-bit processor and 64-bit Windows."));
            } else if (cpu64) {
                pc = Check("64-bit", Tone.Warn, "32-bit Windows", "The processor is 64-bit but Windows is 32-bit. Windows 11 is 64-bit only, so it needs a clean install — back up first.");
                pc.Fixable = true; f.Checks.Add(pc);
                fixes.Add("Clean-install 64-bit Windows 11");
            } else {
                f.Checks.Add(Check("64-bit", Tone.Bad, "32-bit", "Windows 11 needs a 64-bit processor."));
                blockers.Add("64-bit");
            }

            // Any blocker means NotSupported even if fixes exist, and fixes outrank uncertainty.
            // Ready needs every check to be clean.
            if (blockers.Count > 0) f.Status = Win11Status.NotSupported;
            else if (fixes.Count > 0) f.Status = Win11Status.Fixable;
            else if (uncertain) f.Status = Win11Status.Check;
            else f.Status = Win11Status.Ready;

            f.FixShort = fixes.Count > 0 ? fixes[0] : null;
            switch (f.Status) {
                case Win11Status.Ready:
                    // Counts the checks actually added, which is seven on every path above.
                    f.StatusText = "Ready"; f.Tone = Tone.Good; f.Caption = "Meets all " + f.Checks.Count + " requirements we check"; break;
                case Win11Status.Fixable:
                    f.StatusText = "Fixable"; f.Tone = Tone.Warn; f.Caption = f.FixShort; break;
                case Win11Status.Check:
                    f.StatusText = "Probably"; f.Tone = Tone.Warn; f.Caption = "Confirm with Microsoft's PC Health Check"; break;
                default:
                    f.StatusText = "Not supported"; f.Tone = Tone.Bad;
                    // The first blocker recorded names the caption; the processor is checked
                    // first, so it leads whenever it blocks.
                    f.Caption = blockers[0] == "processor" ? "Processor isn't on Microsoft's list" : "Fails the " + blockers[0] + " requirement";
                    break;
            }
            // An installed Windows 11 overrides the status text and caption. The caption strips
            // "Microsoft " and appends the display version when reported; unsupported hardware is
            // still flagged, with a warning tone.
            if (f.OnWindows11) {
                f.Caption = (caption.Length > 0 ? caption.Replace("Microsoft ", "") : "Windows 11")
                    + (m.OsDisplayVersion != null ? " " + m.OsDisplayVersion : "") + " is installed"
                    + (f.Status == Win11Status.NotSupported ? " (unsupported hardware)" : "");
                f.StatusText = "Installed"; f.Tone = f.Status == Win11Status.NotSupported ? Tone.Warn : Tone.Info;
            }
            return f;
        }

        // --------------------------------------------------------------- Verdict

        static Rec Win11Step(Analysis a) {
            var w = a.Win11;
            // Offers a step only on Windows 10 that isn't LTSC/LTSB, with status Ready, Fixable or
            // Check; NotSupported returns null in the switch below.
            if (w.OnWindows11 || !w.OnWindows10 || w.IsLtsc) return null;
            var rec = new Rec { Area = "win11", Impact = Impact.Free, Tone = Tone.Good, Glyph = Glyphs.Shield,
                ActionGlyph = Glyphs.Open, ActionText = "Windows 11 guide", Url = GuideUrl() };
            switch (w.Status) {
                case Win11Status.Ready:
                    rec.Heading = "Upgrade to Windows 11 — this PC is ready"; break;
                case Win11Status.Fixable:
                    // FixShort is the first fix recorded, so a TPM fix comes before the UEFI fix
                    // when both apply.
                    rec.Heading = w.FixShort + ", then upgrade to Windows 11"; break;
                case Win11Status.Check:
                    rec.Heading = "Confirm with PC Health Check, then upgrade to Windows 11"; break;
                default: return null;
            }
            rec.Short = rec.Heading;
            return rec;
        }

        /// <summary>
        /// Picks at most one RAM step and one SSD step, then writes a headline and reason for one
        /// of four cases: virtual machine, consider a new PC, worth upgrading, or already well
        /// equipped.
        /// </summary>
        static VerdictFacts MakeVerdict(Analysis a) {
            var v = new VerdictFacts();
            // The first mandatory RAM option with a link and High or Medium impact; optional steps
            // such as Heavy use are never picked.
            var ram = a.Ram.Options.FirstOrDefault(o => !o.Optional && o.Url != null && (o.Impact == Impact.High || o.Impact == Impact.Medium));
            var ssd = a.Storage.Recs.FirstOrDefault(o => o.Area == "ssd" && !o.Optional && o.Url != null && (o.Impact == Impact.High || o.Impact == Impact.Medium));
            var win = Win11Step(a);
            var upg = new List<Rec>();
            if (ram != null) upg.Add(ram);
            if (ssd != null) upg.Add(ssd);
            // High comes before Medium. OrderByDescending is stable, so at equal impact RAM stays
            // ahead of SSD.
            upg = upg.OrderByDescending(x => x.Impact == Impact.High ? 2 : 1).ToList();

            var cpu = a.Cpu;
            // decent enables the "Windows 10 no longer gets security updates" clause in the
            // reason.
            bool decent = a.Win11.OnWindows10 && !a.Win11.IsLtsc;
            // An unsupported CPU that already runs Windows 11 doesn't push toward a new PC.
            bool cpuTooOld = cpu.Support == CpuSupport.No && !a.Win11.OnWindows11;
            // Only fully soldered memory of 4 GB or less counts as too small.
            bool tooSmall = a.Ram.Soldered == SolderState.All && a.Ram.TotalGb <= 4;
            bool wellRamOnly = a.Ram.TotalGb >= 16 && ram == null;
            bool cpuOk = cpu.Support == CpuSupport.Yes || cpu.Support == CpuSupport.Likely;
            // A still-capable processor is supported or likely supported and has at least four
            // cores.
            bool cpuStill = cpuOk && a.Snap.Machine.CpuCores >= 4;

            string add = null;
            // The wording names a hard-drive swap when Windows is on a hard drive, otherwise a
            // bigger SSD.
            if (ram != null && ssd != null) add = a.Storage.IsHdd ? "More RAM and an SSD" : "More RAM and a bigger SSD";
            else if (ram != null) add = "More RAM";
            else if (ssd != null) add = a.Storage.IsHdd ? "Swapping the hard drive for an SSD" : "A bigger SSD";

            // Virtual machines only ever get the Windows 11 step.
            if (a.IsVm) {
                v.Headline = "Virtual machine"; v.Tone = Tone.Info;
                v.Reason = "Memory and drives are virtual here, so part upgrades don't apply — change them in the host's VM settings. The Windows 11 checks reflect the VM's virtual firmware and TPM. Use Show demo to see advice for a real laptop.";
                if (win != null) v.Steps.Add(win);
                return v;
            }
            if (cpuTooOld || tooSmall) {
                v.Headline = "Consider a new PC"; v.Tone = Tone.Warn; v.ConsiderNew = true;
                string why = cpuTooOld
                    ? "Its " + cpu.ShortName + " (" + cpu.GenerationText + ") isn't supported by Windows 11" + (decent ? ", and Windows 10 no longer gets security updates." : ".")
                    : "It has only " + Gb(a.Ram.TotalGb) + " of soldered memory, which can't be upgraded.";
                v.Reason = why + (add != null ? " " + add + " would make it feel faster for light use, but a newer PC is the safer long-term choice." : " A newer PC is the safer long-term choice.");
                // Hardware steps are still listed, so the light-use improvements stay visible.
                v.Steps.AddRange(upg);
            } else if (upg.Count > 0) {
                v.Headline = "Worth upgrading"; v.Tone = Tone.Info;
                var parts = new List<string>();
                if (cpuStill) parts.Add(cpu.ShortName + " is still a capable processor" + (wellRamOnly ? " and " + Gb(a.Ram.TotalGb) + " of memory is plenty." : "."));
                else if (wellRamOnly) parts.Add(Gb(a.Ram.TotalGb) + " of memory is plenty.");
                // The fill level is only mentioned when the SSD step is for a full SSD, not a
                // hard-drive swap.
                string where = ssd != null && !a.Storage.IsHdd && a.Storage.UsedFraction >= 0.8 ? " — " + a.Snap.SystemDrive + " is " + (int)Math.Round(a.Storage.UsedFraction * 100) + "% full" : "";
                parts.Add(add + " would make the biggest difference" + where + ".");
                if (win != null && a.Win11.Status == Win11Status.Ready) parts.Add("It can also move to Windows 11 for free.");
                else if (win != null && a.Win11.Status == Win11Status.Fixable) parts.Add("Windows 11 is one firmware setting away.");
                v.Reason = string.Join(" ", parts.ToArray());
                v.Steps.AddRange(upg);
            } else {
                v.Headline = "Already well equipped"; v.Tone = Tone.Good;
                var parts = new List<string>();
                // The SSD phrase is added only when the system disk was classed as an SSD.
                bool ssdNoted = a.Storage.IsSsd;
                parts.Add(Gb(a.Ram.TotalGb) + " of memory" + (ssdNoted ? " and an SSD with room to spare" : "") + " — no hardware upgrade needed right now.");
                if (win != null && a.Win11.Status == Win11Status.Ready) parts.Add("It can move to Windows 11 for free.");
                else if (win != null && a.Win11.Status == Win11Status.Fixable) parts.Add("Windows 11 is one firmware setting away.");
                v.Reason = string.Join(" ", parts.ToArray());
            }
            // The Windows 11 step goes last and is left out whenever a new PC is advised.
            if (win != null && !v.ConsiderNew) v.Steps.Add(win);
            // With nothing else to do, the free folder-move tip, if one was made, becomes the only
            // step.
            if (v.Steps.Count == 0) {
                var tip = a.Storage.Recs.FirstOrDefault(o => o.Area == "tip");
                if (tip != null) v.Steps.Add(tip);
            }
            return v;
        }

        // ---------------------------------------------------------------- Copy

        public static string Summary(Analysis a) {
            var sb = new StringBuilder();
            var s = a.Snap; var m = s.Machine;
            // Every line ends with CRLF, whatever the platform.
            Action<string> line = t => sb.Append(t).Append("\r\n");
            line(AppInfo.ProductName + " — summary" + (s.IsDemo ? " (demo data)" : ""));
            line("");
            // The device kind is appended in brackets only when the display name doesn't already
            // contain it.
            line("PC: " + a.DisplayName + (a.DisplayName.IndexOf(a.DeviceKind, StringComparison.Ordinal) >= 0 ? "" : " (" + a.DeviceKind + ")"));
            line("Processor: " + a.Cpu.Name + (a.Cpu.GenerationText != null ? " — " + a.Cpu.GenerationText : ""));
            line("Windows: " + (m.OsName ?? "Windows").Replace("Microsoft ", "") + (m.OsDisplayVersion != null ? " " + m.OsDisplayVersion : "") + " (build " + m.OsBuild + ")");
            line("");
            line("Verdict: " + a.Verdict.Headline + " — " + a.Verdict.Reason);
            // Each step uses its Short text when set, and adds the impact label when ImpactLabel
            // returns one.
            foreach (var r in a.Verdict.Steps) line("  • " + (r.Short ?? r.Heading) + (ImpactLabel(r.Impact) != null ? " [" + ImpactLabel(r.Impact) + "]" : ""));
            line("");
            var ram = a.Ram;
            // Slots, maximum and speed appear only when known (non-zero). The running speed
            // appears only when it is more than 50 below the rated speed, the same test as the RAM
            // note.
            line("Memory: " + Gb(ram.TotalGb) + " " + ram.Type + " " + ram.FormName + (ram.Slots > 0 ? ", " + ram.ModuleCount + " of " + ram.Slots + " slots used" : "") + (ram.MaxGb > 0 ? ", max " + Gb(ram.MaxGb) : "") + (ram.RatedSpeed > 0 ? ", " + ram.RatedSpeed + " MT/s" + (ram.RunningSpeed > 0 && ram.RunningSpeed < ram.RatedSpeed - 50 ? " (runs at " + ram.RunningSpeed + ")" : "") : ""));
            if (ram.ModulesText != null) line("  Modules: " + ram.ModulesText);
            foreach (var r in ram.Options) line("  • " + r.Kicker + ": " + r.Heading);
            line("");
            var st = a.Storage;
            line("Storage: " + st.Label + (st.System != null ? " (" + st.System.Name + ")" : "") + " — " + s.SystemDrive + " " + (int)Math.Round(st.UsedFraction * 100) + "% full, " + Fmt.Bytes(st.Free) + " free");
            // Lists every non-system disk after the Windows drive.
            foreach (var d in s.Disks.Where(x => !x.IsSystem)) line("  Also: " + DiskLabel(d) + " (" + d.Name + ")");
            foreach (var r in st.Recs) line("  • " + r.Heading);
            line("");
            line("Windows 11: " + a.Win11.StatusText + " — " + a.Win11.Caption);
            // Detail text is included only for Bad and Warn checks.
            foreach (var c in a.Win11.Checks) line("  • " + c.Name + ": " + c.Value + (c.Tone == Tone.Bad || c.Tone == Tone.Warn ? " — " + c.Detail : ""));
            line("");
            // Closing credit line with the product name and version.
            line("Made with " + AppInfo.ProductName + " " + AppInfo.Version + " · https://lanmelio.com/apps/upgrade-advisor");
            return sb.ToString();
        }

        /// <summary>
        /// Invariant culture for all number formatting in this class, so the output doesn't depend
        /// on the user's locale. Static initialisers run before any static method, so declaring it
        /// at the end is fine.
        /// </summary>
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
        /// <summary>
        /// Must stay in ascending order, because Tier returns the first entry large enough.
        /// </summary>
        static readonly int[] SsdTiers = { 256, 500, 1000, 2000, 4000, 8000 };
    }
}
