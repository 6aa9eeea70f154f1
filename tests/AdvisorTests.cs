using System.Linq;
using Xunit;

namespace LanmeLio.Upgrade.Tests
{
    /// <summary>
    /// The analysis rules, on the demo PCs with a field or two changed: 1 is a 2019 laptop (8 GB in
    /// one of two slots, a 91% full SSD), 2 a 2017 laptop with a 7th-gen processor and a hard drive,
    /// 3 a desktop with its firmware TPM off.
    /// </summary>
    public class AdvisorTests
    {
        [Theory]
        [InlineData(1, 2, "Add 1 × 8 GB DDR4-2666 SO-DIMM")]
        [InlineData(1, 1, "Replace 1 × 8 GB with 1 × 16 GB DDR4-2666 SO-DIMM")]
        [InlineData(2, 2, "Replace 1 × 4 GB with 2 × 8 GB DDR4-2133 SO-DIMM")]
        public void EverydayPlanAddsAMatchingModuleToAFreeSlotBeforeASwap(int profile, int slots, string heading)
        {
            Snapshot s = DemoData.Create(profile);
            s.Slots = slots;
            Rec everyday = Advisor.Analyze(s).Ram.Options.First(o => !o.Optional);
            Assert.Equal(heading, everyday.Heading);
            Assert.Equal(Impact.High, everyday.Impact);
        }

        [Fact]
        public void LpddrIsSolderedAndGetsNoPlan()
        {
            Snapshot s = DemoData.Create(1);
            s.Modules[0].SmbiosType = 30;
            RamFacts ram = Advisor.Analyze(s).Ram;
            Assert.Equal(SolderState.All, ram.Soldered);
            Rec only = Assert.Single(ram.Options);
            Assert.Equal("Memory is soldered — it can't be upgraded", only.Heading);
            Assert.Null(only.Url);
        }

        [Theory]
        [InlineData(1000e9, 100e9, "High")]
        [InlineData(100e9, 14e9, "High")]
        [InlineData(1000e9, 200e9, "Medium")]
        [InlineData(128e9, 100e9, "Medium")]
        [InlineData(1000e9, 500e9, "None")]
        public void SsdImpactFollowsFreeSpaceAndSize(double size, double free, string expected)
        {
            Snapshot s = DemoData.Create(1);
            s.Disks[0].Size = s.SystemVolumeSize = (long)size;
            s.SystemVolumeFree = (long)free;
            Rec ssd = Advisor.Analyze(s).Storage.Recs.First(r => r.Area == "ssd");
            Assert.Equal(expected, ssd.Impact.ToString());
            Assert.Equal(expected == "None", ssd.Optional);
        }

        [Theory]
        [InlineData(1, 2, 1, "Ready", "Ready")]
        [InlineData(1, 2, -1, "Check", "Probably")]
        [InlineData(3, 2, -1, "Fixable", "Fixable")]
        [InlineData(2, 1, 1, "NotSupported", "Not supported")]
        public void Windows11StatusPutsBlockersOverFixesOverDoubt(int profile, int firmware, int secureBoot, string status, string text)
        {
            Snapshot s = DemoData.Create(profile);
            s.FirmwareType = firmware;
            s.SecureBoot = secureBoot;
            Win11Facts w = Advisor.Analyze(s).Win11;
            Assert.Equal(status, w.Status.ToString());
            Assert.Equal(text, w.StatusText);
        }

        [Fact]
        public void OnWindows11TheStatusDescribesTheInstalledWindows()
        {
            Snapshot s = DemoData.Create(2);
            s.Machine.OsBuild = 22631;
            s.Machine.OsName = "Microsoft Windows 11 Home";
            Win11Facts w = Advisor.Analyze(s).Win11;
            Assert.Equal(Win11Status.NotSupported, w.Status);
            Assert.Equal("Installed", w.StatusText);
            Assert.Equal("Windows 11 Home 22H2 is installed (unsupported hardware)", w.Caption);
        }

        [Theory]
        [InlineData(2, "", "Consider a new PC")]
        [InlineData(2, "windows 11", "Worth upgrading")]
        [InlineData(1, "4 GB soldered", "Consider a new PC")]
        [InlineData(1, "", "Worth upgrading")]
        [InlineData(3, "", "Already well equipped")]
        [InlineData(1, "vm", "Virtual machine")]
        public void VerdictHeadline(int profile, string change, string headline)
        {
            Snapshot s = DemoData.Create(profile);
            if (change == "windows 11") s.Machine.OsBuild = 22631;
            if (change == "vm") s.Machine.Manufacturer = "VMware, Inc.";
            if (change == "4 GB soldered") { s.Modules[0].SmbiosType = 30; s.Modules[0].Bytes = 4L << 30; }
            VerdictFacts v = Advisor.Analyze(s).Verdict;
            Assert.Equal(headline, v.Headline);
            Assert.Equal(headline == "Consider a new PC", v.ConsiderNew);
        }

        [Fact]
        public void AnUnsupportedProcessorOnWindows10GetsNoWindows11Step()
        {
            VerdictFacts v = Advisor.Analyze(DemoData.Create(2)).Verdict;
            Assert.Contains("Windows 10 no longer gets security updates", v.Reason);
            Assert.DoesNotContain(v.Steps, r => r.Area == "win11");
            Assert.Contains(v.Steps, r => r.Area == "ram");
        }

        [Theory]
        [InlineData("Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz", 9, "Intel", 8, "Yes")]
        [InlineData("Intel(R) Core(TM) i7-7700 CPU @ 3.60GHz", 9, "Intel", 7, "No")]
        [InlineData("Intel(R) Core(TM) i7-7800X CPU @ 3.50GHz", 9, "Intel", 7, "Yes")]
        [InlineData("Intel(R) Core(TM) i7-7740X CPU @ 4.30GHz", 9, "Intel", 7, "No")]
        [InlineData("Intel(R) Core(TM) i7-7820HQ CPU @ 2.90GHz", 9, "Intel", 7, "Unclear")]
        [InlineData("12th Gen Intel(R) Core(TM) i7-12700", 9, "Intel", 12, "Yes")]
        [InlineData("11th Gen Intel(R) Core(TM) i7-1165G7 @ 2.80GHz", 9, "Intel", 11, "Yes")]
        [InlineData("Intel(R) Core(TM) i7 CPU 920 @ 2.67GHz", 9, "Intel", 1, "No")]
        [InlineData("Intel(R) Core(TM) Ultra 7 155H", 9, "Intel", 0, "Yes")]
        [InlineData("Intel(R) Core(TM) 7 150U", 9, "Intel", 0, "Yes")]
        [InlineData("Intel(R) Core(TM) m7-6Y75 CPU @ 1.20GHz", 9, "Intel", 6, "No")]
        [InlineData("Intel(R) Core(TM)2 Duo CPU E8400 @ 3.00GHz", 9, "Intel", 0, "No")]
        [InlineData("Intel(R) Xeon(R) Gold 6130 CPU @ 2.10GHz", 9, "Intel", 0, "Likely")]
        [InlineData("Intel(R) Pentium(R) CPU G4560 @ 3.50GHz", 9, "Intel", 0, "No")]
        [InlineData("Intel(R) Celeron(R) CPU 4205U @ 1.80GHz", 9, "Intel", 0, "Yes")]
        [InlineData("AMD Ryzen 5 2600 Six-Core Processor", 9, "AMD", 2, "Yes")]
        [InlineData("AMD Ryzen Threadripper 1950X 16-Core Processor", 9, "AMD", 1, "No")]
        [InlineData("AMD Ryzen 7 PRO 4750U with Radeon Graphics", 9, "AMD", 4, "Yes")]
        [InlineData("AMD A10-9600P RADEON R5, 10 COMPUTE CORES 4C+6G", 9, "AMD", 0, "No")]
        [InlineData("Snapdragon (TM) 8cx @ 3.0 GHz", 12, "Qualcomm", 0, "Likely")]
        [InlineData(null, 5, "Qualcomm", 0, "No")]
        [InlineData(null, 9, null, 0, "Unclear")]
        public void ParseReadsVendorGenerationAndSupport(string name, int arch, string vendor, int generation, string support)
        {
            CpuFacts f = Cpus.Parse(name, arch);
            Assert.Equal(vendor, f.Vendor);
            Assert.Equal(generation, f.Generation);
            Assert.Equal(support, f.Support.ToString());
        }

        [Theory]
        [InlineData("DDR4", 2660, 2666)]
        [InlineData("DDR4", 3000, 3000)]
        [InlineData("LPDDR4", 2400, 2400)]
        [InlineData("DDR5", 4790, 4800)]
        [InlineData("DDR3", 1330, 1333)]
        [InlineData(null, 1234, 1234)]
        [InlineData("DDR4", 0, 0)]
        public void SnapSpeedSnapsToANearGrade(string type, int mts, int expected)
        {
            Assert.Equal(expected, Advisor.SnapSpeed(type, mts));
        }

        [Theory]
        [InlineData(26, 24, 1200, "DDR4")]
        [InlineData(30, 0, 0, "LPDDR4")]
        [InlineData(24, 0, 1350, "DDR3L")]
        [InlineData(24, 0, 1500, "DDR3")]
        [InlineData(24, 0, 0, "DDR3")]
        [InlineData(0, 21, 0, "DDR2")]
        [InlineData(0, 0, 1200, null)]
        public void TypeOfReadsSmbiosThenLegacyType(int smbios, int legacy, int mv, string expected)
        {
            Assert.Equal(expected, Advisor.TypeOf(new MemoryModule { SmbiosType = smbios, LegacyType = legacy, VoltageMv = mv }));
        }

        [Theory]
        [InlineData("80AD000080AD", "SK hynix")]
        [InlineData("Kingston", "Kingston")]
        [InlineData("Manufacturer0", null)]
        [InlineData("0x00000000", null)]
        [InlineData(" Team Group ", "Team Group")]
        public void CleanMemoryMakerNamesKnownMakersAndDropsCodes(string raw, string expected)
        {
            Assert.Equal(expected, Advisor.CleanMemoryMaker(raw));
        }
    }
}
