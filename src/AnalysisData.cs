/*
 * Plain data types for one advisor run. Snapshot holds the raw readings: memory modules, disks and
 * volumes, GPUs, and CPU, TPM and firmware signals. CpuFacts, RamFacts, StorageFacts, Win11Facts
 * and VerdictFacts hold the findings derived from them, and Analysis bundles the snapshot with all
 * of those groups. A finding that suggests an action is a Rec, which carries text, tone, impact,
 * an optional link and a list of chips. Every list-valued property is created in its constructor
 * and has a private setter, so callers add to it but never see null or get a different list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    // ----------------------------------------------------- data
    internal sealed class MemoryModule
    {
        public long Bytes { get; set; }
        public int SmbiosType { get; set; }
        public int LegacyType { get; set; }
        public int FormFactor { get; set; }
        public int Speed { get; set; }
        public int ConfiguredSpeed { get; set; }
        public int VoltageMv { get; set; }
        public string Locator { get; set; }
        public string Bank { get; set; }
        public string Maker { get; set; }
        public string PartNumber { get; set; }

        /// <summary>
        /// Divides Bytes by 1024³ and rounds with Math.Round's default banker's rounding, so
        /// 8589934592 bytes gives 8 and exactly 2.5 GiB gives 2.
        /// </summary>
        public int SizeGb { get { return (int)Math.Round(Bytes / (1024.0 * 1024.0 * 1024.0)); } }
    }

    internal sealed class DiskInfo
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public int MediaType { get; set; }
        public int BusType { get; set; }
        public long Size { get; set; }
        public long SpindleSpeed { get; set; }
        public bool IsSystem { get; set; }
        public int PartitionStyle { get; set; }
        /// <summary>
        /// True only when BusType equals 7; every other bus value reads as not USB.
        /// </summary>
        public bool IsUsb { get { return BusType == 7; } }
    }

    internal sealed class VolumeInfo
    {
        public string Letter { get; set; }
        public long Size { get; set; }
        public long Free { get; set; }
    }

    internal sealed class Snapshot
    {
        public Snapshot()
        {
            Modules = new List<MemoryModule>();
            Disks = new List<DiskInfo>();
            Gpus = new List<string>();
            OtherVolumes = new List<VolumeInfo>();
            // Starts as an empty array rather than null, so readers can enumerate Chassis without
            // a null check.
            Chassis = new long[0];
            // Starts at -1, apart from 0 and 1, so a snapshot whose SecureBoot is never assigned
            // keeps -1 instead of looking like a real 0 reading.
            SecureBoot = -1;
            SystemDrive = "C:";
        }

        public MachineInfo Machine { get; set; }
        public string BoardMaker { get; set; }
        public string BoardProduct { get; set; }
        public long[] Chassis { get; set; }
        public int DemoProfile { get; set; }
        public string DemoText { get; set; }

        // Memory
        public List<MemoryModule> Modules { get; private set; }
        public int Slots { get; set; }
        public long MaxBytes { get; set; }
        public bool MemoryQueryFailed { get; set; }

        // Storage
        public List<DiskInfo> Disks { get; private set; }
        public string SystemDrive { get; set; }
        public long SystemVolumeSize { get; set; }
        public long SystemVolumeFree { get; set; }
        public List<VolumeInfo> OtherVolumes { get; private set; }
        public bool StorageQueryFailed { get; set; }

        // Video
        public List<string> Gpus { get; private set; }

        // CPU safety signals
        public int CpuDataWidth { get; set; }
        public int CpuArchitecture { get; set; }
        public uint TpmResult { get; set; }
        public bool TpmQueried { get; set; }
        public int TpmVersion { get; set; }
        public bool TpmDeviceListed { get; set; }
        public int FirmwareType { get; set; }
        public int SecureBoot { get; set; }

        /// <summary>
        /// Any positive DemoProfile marks the snapshot as demo data; 0 and negative values do not.
        /// </summary>
        public bool IsDemo { get { return DemoProfile > 0; } }

        public DiskInfo SystemDisk
        {
            // Scans Disks in list order and returns the first disk flagged IsSystem, so the
            // earliest one wins if several are flagged; returns null when none is, and callers
            // must handle that.
            get { foreach (DiskInfo d in Disks) if (d.IsSystem) return d; return null; }
        }
    }

    internal sealed class Rec
    {
        public Rec()
        {
            // Every Rec starts with an empty chip list, the cart glyph for its action and Info
            // tone, so builders set only what differs.
            Chips = new List<KeyValuePair<string, Tone>>();
            ActionGlyph = Glyphs.Cart;
            Tone = Tone.Info;
        }

        public string Area { get; set; }
        public Impact Impact { get; set; }
        public Tone Tone { get; set; }
        public string Glyph { get; set; }
        public string Kicker { get; set; }
        public string Heading { get; set; }
        public string Detail { get; set; }
        public string ActionText { get; set; }
        public string ActionGlyph { get; set; }
        public string Url { get; set; }
        public string Short { get; set; }
        public bool Optional { get; set; }

        public List<KeyValuePair<string, Tone>> Chips { get; private set; }
        /// <summary>
        /// Appends one chip and returns the same Rec so calls can chain: r.Chip("a",
        /// Tone.Info).Chip("b", Tone.Neutral) adds two chips in that order.
        /// </summary>
        public Rec Chip(string text, Tone tone)
        {
            Chips.Add(new KeyValuePair<string, Tone>(text, tone));
            return this;
        }
    }

    internal sealed class CpuFacts
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Vendor { get; set; }
        public int Generation { get; set; }
        public string GenerationText { get; set; }
        public CpuSupport Support { get; set; }
        public string FirmwareTpmName { get; set; }
    }

    internal sealed class RamFacts
    {
        public RamFacts()
        {
            Options = new List<Rec>();
            Notes = new List<string>();
            Removable = new List<MemoryModule>();
            SolderedModules = new List<MemoryModule>();
        }

        public List<MemoryModule> Removable { get; private set; }
        public List<MemoryModule> SolderedModules { get; private set; }
        public long TotalBytes { get; set; }
        public int TotalGb { get; set; }
        public int ModuleCount { get; set; }
        public int Slots { get; set; }
        public int FreeSlots { get; set; }
        public int MaxGb { get; set; }

        public string Type { get; set; }
        public bool TypeGuessed { get; set; }
        public string FormName { get; set; }
        public string FormParam { get; set; }
        public bool FormGuessed { get; set; }
        public int RatedSpeed { get; set; }
        public int RunningSpeed { get; set; }
        public SolderState Soldered { get; set; }
        public int SolderedGb { get; set; }
        public string Channel { get; set; }
        public bool SingleChannel { get; set; }
        public string ModulesText { get; set; }

        public List<Rec> Options { get; private set; }
        public List<string> Notes { get; private set; }

        /// <summary>
        /// A null Type falls back to "DDR4" and a zero RatedSpeed drops the speed suffix. With
        /// sizeGb 16, RatedSpeed 3200 and Type and FormName null, the rate part "DDR4-3200 " is
        /// trimmed and the result is "16 GB DDR4-3200". A sizeGb of 0 leaves out the size prefix.
        /// </summary>
        public string Spec(int sizeGb)
        {
            string rate = (Type ?? "DDR4") + (RatedSpeed > 0 ? "-" + RatedSpeed : "");
            return (sizeGb > 0 ? sizeGb + " GB " : "") + (rate + " " + (FormName ?? "")).Trim();
        }
    }

    internal sealed class StorageFacts
    {
        public StorageFacts() { Recs = new List<Rec>(); }
        public DiskInfo System { get; set; }
        public string Media { get; set; }
        public string Bus { get; set; }
        public bool IsHdd { get; set; }
        public bool IsSsd { get; set; }
        public double UsedFraction { get; set; }
        public long Free { get; set; }
        public long VolumeSize { get; set; }
        public string Label { get; set; }
        public List<Rec> Recs { get; private set; }
    }

    internal sealed class Win11Check
    {
        public string Name { get; set; }
        public Tone Tone { get; set; }
        public string Value { get; set; }
        public string Detail { get; set; }
        public string Chip { get; set; }
        public Tone ChipTone { get; set; }
        public bool Fixable { get; set; }
    }

    internal sealed class Win11Facts
    {
        public Win11Facts() { Checks = new List<Win11Check>(); }
        public List<Win11Check> Checks { get; private set; }
        public Win11Status Status { get; set; }
        public bool OnWindows11 { get; set; }
        public bool OnWindows10 { get; set; }
        public bool IsLtsc { get; set; }
        public string StatusText { get; set; }
        public string Caption { get; set; }
        public string FixShort { get; set; }
        public Tone Tone { get; set; }
    }

    internal sealed class VerdictFacts
    {
        public VerdictFacts() { Steps = new List<Rec>(); }
        public string Headline { get; set; }
        public string Reason { get; set; }
        public Tone Tone { get; set; }
        public bool ConsiderNew { get; set; }
        public List<Rec> Steps { get; private set; }
    }

    internal sealed class Analysis
    {
        public Snapshot Snap { get; set; }
        public CpuFacts Cpu { get; set; }
        public RamFacts Ram { get; set; }
        public StorageFacts Storage { get; set; }
        public Win11Facts Win11 { get; set; }
        public VerdictFacts Verdict { get; set; }
        public string DeviceKind { get; set; }
        public bool IsPortable { get; set; }
        public bool IsVm { get; set; }
        public string DisplayName { get; set; }
    }
}
