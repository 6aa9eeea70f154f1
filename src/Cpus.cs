using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeLio.Upgrade
{
    /// <summary>
    /// Turns a raw processor name into something a person recognises, and works
    /// out whether it is new enough for Windows 11.
    ///
    /// Windows 11 refuses to install on processors that are too old, and the name
    /// alone decides it. Intel Core i7-8700 and Intel Core i7-7700 are both "Intel
    /// Core i7", yet one installs and the other does not. So we do not stop at a
    /// vendor and a product line; we read the generation out of the model number.
    /// </summary>
    internal static class Cpus
    {
        private const RegexOptions IgnoreCaseInvariant = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>Parses one processor. name may be null; arch is the CPU ARCHITECTURE code.</summary>
        public static CpuFacts Parse(string name, int arch)
        {
            // Support starts as Unclear, and every branch below that returns without setting it
            // relies on that default.
            CpuFacts f = new CpuFacts();
            f.Name = string.IsNullOrWhiteSpace(name) ? "Unknown processor" : name.Trim();
            f.Support = CpuSupport.Unclear;

            // Lowercased once here, so every pattern in ParseIntel and ParseAmd is written in
            // lowercase and needs no IgnoreCase. A null name becomes an empty string, which only
            // the arch test can still place.
            string n = (name ?? string.Empty).ToLowerInvariant();

            // The order of these tests matters: AMD names such as "AMD Ryzen 5 2600 Six-Core
            // Processor" contain "core", so the AMD test must run before the Intel one. Arch 5
            // gives No; arch 12 or a Qualcomm/Snapdragon name gives Likely.
            if (n.Contains("snapdragon") || n.Contains("qualcomm") || arch == 12 || arch == 5)
            {
                // Arm64 parts such as Snapdragon are likely fine; 32-bit Arm is not.
                f.Vendor = "Qualcomm";
                f.GenerationText = "Arm processor (Snapdragon)";
                f.Support = arch == 5 ? CpuSupport.No : CpuSupport.Likely;
                f.FirmwareTpmName = "the firmware TPM";
            }
            else if (n.Contains("amd") || n.Contains("ryzen") || n.Contains("athlon")
                    || n.Contains("epyc") || n.Contains("phenom"))
            {
                f.Vendor = "AMD";
                f.FirmwareTpmName = "AMD fTPM";
                ParseAmd(n, f);
            }
            else if (n.Contains("intel") || n.Contains("core") || n.Contains("pentium")
                    || n.Contains("celeron") || n.Contains("xeon") || n.Contains("atom"))
            {
                f.Vendor = "Intel";
                f.FirmwareTpmName = "Intel PTT";
                ParseIntel(n, f);
            }
            else
            {
                f.GenerationText = "processor";
            }

            // Short gets the raw name, not the lowercased copy, so the display keeps its original
            // case.
            f.ShortName = Short(name, f.Vendor);
            return f;
        }

        /// <summary>
        /// Intel. Windows 11 support is keyed to the model number.
        ///
        /// Core 8th gen and newer is in. 7th gen is out, except the X-series
        /// from 7800 up.
        /// </summary>
        private static void ParseIntel(string n, CpuFacts f)
        {
            // Core Ultra keeps the three-digit suffix (Ultra 7 155H, Ultra 5 125U),
            // so it is told apart from classic Core before the model match runs. Windows writes
            // "Core(TM) Ultra", so the "(tm)" may stand between the two words.
            Match m = Regex.Match(n, @"core(?:\(tm\))?\s+ultra\s+[3579]\s+(\d)\d{2}");
            if (m.Success)
            {
                // Group 1 is the first digit of the model: "core ultra 7 155h" gives Series 1.
                f.GenerationText = "Intel Core Ultra (Series " + m.Groups[1].Value + ")";
                f.Support = CpuSupport.Yes;
                return;
            }

            // Intel N-series such as N100, N200 and i3-N305.
            if (Regex.IsMatch(n, @"\bi3-n\d{3}\b") || Regex.IsMatch(n, @"\bn(50|95|97|100|150|200|250|300|305|350|355)\b"))
            {
                f.GenerationText = "Intel N-series (2023 or newer)";
                f.Support = CpuSupport.Yes;
                return;
            }

            m = Regex.Match(n, @"\bi([3579])-(\d{3,5})([a-z]*)");
            if (m.Success)
            {
                string digits = m.Groups[2].Value;
                string suffix = m.Groups[3].Value;
                // Generation from the model digits: three digits means 1st gen (i7-920 gives 1);
                // five digits, or four starting with 1, take the first two (12700 gives 12, 1165
                // from i7-1165G7 gives 11); otherwise the first digit (8700 gives 8, 7700 gives
                // 7).
                int gen = (digits.Length == 3) ? 1
                       : (digits.Length == 5 || digits[0] == '1') ? int.Parse(digits.Substring(0, 2), CultureInfo.InvariantCulture)
                       : digits[0] - '0';
                // The full model number drives the X-series cut-off: i7-7800X (7800) is in,
                // i7-7740X (7740) is not.
                int model = int.Parse(digits, CultureInfo.InvariantCulture);

                f.Generation = gen;
                f.GenerationText = Ordinal(gen) + " gen Intel Core";

                if (gen >= 8) { f.Support = CpuSupport.Yes; return; }
                if (gen == 7 && suffix.StartsWith("x", StringComparison.Ordinal) && model >= 7800)
                {
                    f.Support = CpuSupport.Yes;
                    f.GenerationText = "Intel Core X-series (7th gen)";
                    return;
                }
                // Only the exact suffix "hq" on model 7820 takes this path; it returns before the
                // No below.
                if (gen == 7 && model == 7820 && suffix == "hq")
                {
                    // The 7820HQ is left unclear.
                    f.Support = CpuSupport.Unclear;
                    return;
                }
                // Everything else from 1st to 7th gen lands here.
                f.Support = CpuSupport.No;
                return;
            }

            // "Core 3 100U" / "Core 7 150U" style names.
            m = Regex.Match(n, @"\bcore(?:\(tm\))?\s+([357])\s+(\d)\d{2}[a-z]*\b");
            if (m.Success)
            {
                // Group 2 is the first digit of the model: "core 7 150u" gives Series 1.
                f.GenerationText = "Intel Core (Series " + m.Groups[2].Value + ")";
                f.Support = CpuSupport.Yes;
                return;
            }

            // Core m3/m5/m7 for laptops, e.g. "m7-6Y75".
            m = Regex.Match(n, @"\bm[357]-(\d)\d{3}y");
            if (m.Success)
            {
                // The digit after the dash is the generation: "m3-8100y" gives 8 and Yes.
                int gen = m.Groups[1].Value[0] - '0';
                f.Generation = gen;
                f.GenerationText = Ordinal(gen) + " gen Intel Core m";
                f.Support = gen >= 8 ? CpuSupport.Yes : CpuSupport.No;
                return;
            }
            // In this form the Y follows the generation digit: "m7-6y75" gives 6. The dash and the
            // m-digit are optional, so "m-5y10" matches too. This form is always No.
            m = Regex.Match(n, @"\bm[357]?-?(\d)y\d{2}");
            if (m.Success)
            {
                int gen = m.Groups[1].Value[0] - '0';
                f.Generation = gen;
                f.GenerationText = Ordinal(gen) + " gen Intel Core m";
                f.Support = CpuSupport.No;
                return;
            }

            // Bare "Core i7 160" style names that omit the dash, also as Windows writes them:
            // "Core(TM) i7 CPU 920".
            if (Regex.IsMatch(n, @"\bi[3579]\s+(?:cpu\s+)?[a-z]?\s*\d{3}\b"))
            {
                // A three-digit model with no dash is treated as 1st gen.
                f.Generation = 1;
                f.GenerationText = "1st gen Intel Core";
                f.Support = CpuSupport.No;
                return;
            }

            // n still carries "(tm)", so "Core(TM)2" is matched in its raw form.
            if (n.Contains("core2") || n.Contains("core 2") || n.Contains("core(tm)2"))
            {
                f.GenerationText = "Intel Core 2";
                f.Support = CpuSupport.No;
                return;
            }

            if (n.Contains("xeon"))
            {
                // There are enormously many Xeon SKUs and the generation is hidden
                // inside the model code, so anything we cannot classify is left
                // Unclear rather than guessed.
                f.GenerationText = "Intel Xeon";
                // E-2000 matches names like "e-2176g"; W matches a five-digit W-1 model
                // ("w-11855m") or a four-digit W-2/W-3 one ("w-2245"). A Xeon matching none of the
                // three groups keeps Unclear, and Generation is never set.
                if (Regex.IsMatch(n, @"\be-2\d{3}") || Regex.IsMatch(n, @"\bw-(1\d{4}|[23]\d{3})"))
                {
                    f.Support = CpuSupport.Yes;          // E-2000 and W-1000/2000/3000
                }
                else if (Regex.IsMatch(n, @"(bronze|silver|gold|platinum)\s+\d{4}"))
                {
                    f.Support = CpuSupport.Likely;       // Scalable
                }
                else if (Regex.IsMatch(n, @"\be[357]-\d{4}") || Regex.IsMatch(n, @"\b[xlew]\d{4}\b"))
                {
                    f.Support = CpuSupport.No;           // E3/E5/E7 and classic X/L/W
                }
                return;
            }

            if (n.Contains("atom"))
            {
                // Only the x6000 family (e.g. "x6413e") counts; every other Atom is No.
                bool x6 = Regex.IsMatch(n, @"\bx6\d{3}");
                f.GenerationText = x6 ? "Intel Atom x6000" : "Intel Atom";
                f.Support = x6 ? CpuSupport.Yes : CpuSupport.No;
                return;
            }

            if (n.Contains("pentium") || n.Contains("celeron"))
            {
                f.GenerationText = n.Contains("pentium") ? "Intel Pentium" : "Intel Celeron";
                m = Regex.Match(n, @"\b([njg])(\d{4})[a-z]*\b");
                if (m.Success)
                {
                    char prefix = m.Groups[1].Value[0];
                    int d = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    // Lettered models: G needs 4900 or higher (G4900 in, G4560 out); N and J need
                    // 4000 or higher (N4000 in, J3455 out).
                    bool ok = prefix == 'g' ? d >= 4900 : d >= 4000;
                    f.Support = ok ? CpuSupport.Yes : CpuSupport.No;
                    return;
                }
                // Bare four-digit models with an optional u/y/e suffix are checked against
                // PentiumCeleronOk: 4205U is Yes, 4415U falls in 4400-4419 and is No, 6600 is
                // neither and stays Unclear.
                m = Regex.Match(n, @"\b(\d{4})([uye]{0,2})\b");
                if (m.Success)
                {
                    int d = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    if (PentiumCeleronOk.Contains(d)) { f.Support = CpuSupport.Yes; return; }
                    if (d < 4205 || (d >= 4400 && d < 4420))
                        f.Support = CpuSupport.No;
                    // Other 4-digit SKUs are left Unclear rather than No.
                    return;
                }
                // Names without a model number: dual-core and Pentium 4 parts are No, anything
                // else keeps Unclear.
                if (n.Contains("dual") || n.Contains(" 4 ") || n.Contains("pentium 4") || n.Contains("pentium(r) 4"))
                    f.Support = CpuSupport.No;
                return;
            }

            // Support keeps the Unclear set in Parse.
            f.GenerationText = "Intel processor";
        }

        /// <summary>
        /// AMD. Ryzen 1000 and first-gen Threadripper are out, every Ryzen 2000
        /// and above is in. Zen-based Athlons are in too.
        /// </summary>
        private static void ParseAmd(string n, CpuFacts f)
        {
            if (n.Contains("ryzen"))
            {
                // Ryzen AI and Z names carry no four-digit model, so without these checks they
                // would drop to the Likely fallback below.
                if (Regex.IsMatch(n, @"ryzen\s+ai\b"))
                {
                    f.GenerationText = "AMD Ryzen AI";
                    f.Support = CpuSupport.Yes;
                    return;
                }
                if (Regex.IsMatch(n, @"ryzen\s+z\d"))
                {
                    // Handheld chips such as the Z1 and Z2.
                    f.GenerationText = "AMD Ryzen Z-series";
                    f.Support = CpuSupport.Yes;
                    return;
                }
                Match m = Regex.Match(n, @"ryzen\s+(threadripper\s+)?(?:pro\s+)?(?:[3579]\s+)?(?:pro\s+)?(\d)(\d{3})");
                if (m.Success)
                {
                    // Series is the first digit of the four-digit model: "ryzen 5 2600" gives 2
                    // and Yes, "ryzen threadripper 1950x" gives 1 and No, "ryzen 7 pro 4750u"
                    // gives 4.
                    int series = m.Groups[2].Value[0] - '0';
                    f.Generation = series;
                    f.GenerationText = "AMD Ryzen " + (m.Groups[1].Success ? "Threadripper " : "") + series + "000 series";
                    f.Support = series >= 2 ? CpuSupport.Yes : CpuSupport.No;
                    return;
                }
                f.GenerationText = "AMD Ryzen";
                f.Support = CpuSupport.Likely;
                return;
            }

            if (n.Contains("athlon"))
            {
                f.GenerationText = "AMD Athlon";
                if (Regex.IsMatch(n, @"athlon\s+(gold|silver)") || Regex.IsMatch(n, @"athlon\s+(pro\s+)?3\d{3}"))
                {
                    // Athlon Gold/Silver and the 3xxx names are Zen-based.
                    f.Support = CpuSupport.Yes;
                    return;
                }
                // Three digits plus a letter, e.g. "athlon 300u", is only Likely; any other Athlon
                // is No.
                if (Regex.IsMatch(n, @"athlon\s+(pro\s+)?3\d{2}[a-z]"))
                {
                    f.Support = CpuSupport.Likely;
                    return;
                }
                f.Support = CpuSupport.No;
                return;
            }

            if (n.Contains("epyc"))
            {
                // Server silicon.
                f.GenerationText = "AMD EPYC";
                f.Support = CpuSupport.Likely;
                return;
            }

            // Pre-Zen AMD: A-series APUs, Phenom, Turion, FX, E-series.
            if (Regex.IsMatch(n, @"\b(a4|a6|a8|a9|a10|a12|e1|e2|fx)-\d") || n.Contains("phenom") || n.Contains("sempron") || n.Contains("turion") || n.Contains("opteron"))
            {
                f.GenerationText = "AMD processor from before Ryzen";
                f.Support = CpuSupport.No;
                return;
            }

            // Support keeps the Unclear set in Parse.
            f.GenerationText = "AMD processor";
        }

        // ------------------------------------------------------------------
        // Display name shaping
        // ------------------------------------------------------------------

        /// <summary>
        /// Trims a registry name to something that fits a window.
        ///
        /// The registry carries the box contents -- "@ 3.60GHz", "with Radeon
        /// Graphics", "w/ Radeon Vega 8 Graphics", "12th Gen Intel" -- none of
        /// which helps anyone deciding about an upgrade, so it is cleaned here.
        /// </summary>
        public static string Short(string name, string vendor)
        {
            // Blank input gives "Unknown", not Parse's "Unknown processor".
            if (string.IsNullOrWhiteSpace(name)) return "Unknown";

            string s = name;
            // Trademark marks go first so later patterns see "Core" and "CPU" as plain words.
            // Worked: "Intel(R) Core(TM) i5-8365U CPU @ 1.60GHz" ends as "Core i5-8365U".
            s = Regex.Replace(s, @"\((R|TM)\)", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s*@.*$", "");                     // "@ 3.60GHz"
            s = Regex.Replace(s, @"\s+(with|w/)\s+Radeon.*$", "", IgnoreCaseInvariant);
            // Must run before the bare "Processor" strip, or "Six-Core" would be left behind: "AMD
            // Ryzen 5 2600 Six-Core Processor" becomes "AMD Ryzen 5 2600" here.
            s = Regex.Replace(s, @"\s+\S+-Core\s+Processor.*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s+Processor\s*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s*,.*$", "");                     // "Intel Atom®, x5..."
            // Runs after the comma cut, so "A10-9600P RADEON R5, 10 COMPUTE CORES" loses both
            // tails.
            s = Regex.Replace(s, @"\s+RADEON\s+R\d.*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\bCPU\b", "", IgnoreCaseInvariant);
            // The gen prefix is stripped before the vendor, since the vendor follows it: "12th Gen
            // Intel Core i7-12700" ends as "Core i7-12700".
            s = Regex.Replace(s, @"^\d{1,2}th\s+Gen\s+", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"^(Intel|AMD|Qualcomm)\s+", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"^Processor\s+", "", IgnoreCaseInvariant);
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            s = s.Trim();

            // Very short leftovers get the vendor back: "Intel Atom" is cut to "Atom" and restored
            // to "Intel Atom".
            if (s.Length < 6 && !string.IsNullOrEmpty(vendor)) s = vendor + " " + s;
            // If every part was stripped, the trimmed raw name is returned instead of an empty
            // string.
            return s.Length == 0 ? name.Trim() : s;
        }

        public static string Ordinal(int n)
        {
            // 11, 12 and 13 (also 111 and so on) take "th" despite their last digit: 1st, 2nd,
            // 3rd, 11th, 12th, 21st, 22nd.
            int n100 = n % 100;
            string suffix = (n100 >= 11 && n100 <= 13) ? "th"
                          : (n % 10 == 1) ? "st"
                          : (n % 10 == 2) ? "nd"
                          : (n % 10 == 3) ? "rd" : "th";
            return n.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        // Pentium/Celeron SKUs validated with Windows 11.
        private static readonly int[] PentiumCeleronOk = { 4205, 4305, 4425, 5205, 5305, 5405,
                                                           6305, 6405, 6500, 7300, 7305, 7505,
                                                           8500, 8505 };
    }
}
