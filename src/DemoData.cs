/*
 * Builds fictional Snapshot objects for demo mode, so the rest of the program can run without
 * reading a real machine. Create picks a profile by number. Each profile method fills a new
 * Snapshot with related values: machine, RAM modules, disks, volumes, GPU, CPU and TPM state. The
 * Machine, Module and Disk helpers fix the fields that every profile shares, such as a 1200 mV
 * module voltage, partition style 2 on every disk and BIOS version "1.21.0".
 */
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    /// <summary>
    /// Fictional machines for the demo mode.
    ///
    /// Profiles differ in several fields at once, because real machines do
    /// too -- a 2017 laptop is slow AND small AND old together.
    /// </summary>
    internal static class DemoData
    {
        /// <summary>How many profiles exist.</summary>
        public const int Profiles = 3;
        /// <summary>
        /// 2^30 bytes. Because it is a long, gb * GiB in Module is computed in long and cannot
        /// overflow int; for example 8 * GiB = 8589934592.
        /// </summary>
        private const long GiB = 1073741824L;

        public static Snapshot Create(int profile)
        {
            // Only 2 and 3 have their own cases. Any other value, including 0, negatives and
            // values above Profiles, falls through to the 2019 laptop, which stamps itself as
            // profile 1.
            switch (profile)
            {
                case 2:  return OldLaptop();
                case 3:  return Desktop();
                default: return Laptop2019();
            }
        }

        private static MachineInfo Machine(string maker, string model, string code, bool laptop,
            string cpu, int cores, int threads, string os, string display, int build)
        {
            // HasBattery mirrors the laptop flag, and OsVersion is derived from the build, so
            // 19045 gives "10.0.19045".
            return new MachineInfo
            {
                Manufacturer = maker, Model = model, ProductCode = code, IsLaptop = laptop,
                HasBattery = laptop, CpuName = cpu, CpuCores = cores, CpuThreads = threads,
                OsName = os, OsDisplayVersion = display, OsBuild = build,
                OsVersion = "10.0." + build, Is64BitOs = true, BiosVersion = "1.21.0"
            };
        }

        private static MemoryModule Module(int gb, int type, int form, int speed, int running,
            string locator, string maker, string part)
        {
            return new MemoryModule
            {
                Bytes = gb * GiB, SmbiosType = type, FormFactor = form, Speed = speed,
                ConfiguredSpeed = running, VoltageMv = 1200, Locator = locator, Maker = maker,
                PartNumber = part
            };
        }

        private static DiskInfo Disk(int number, string name, int media, int bus, long size, bool system)
        {
            return new DiskInfo
            {
                Number = number, Name = name, MediaType = media, BusType = bus, Size = size,
                IsSystem = system, PartitionStyle = 2
            };
        }

        /// <summary>2019 Dell Latitude with 8 GB of DDR4, a near-full SSD and a supported Core i5 8th gen.</summary>
        private static Snapshot Laptop2019()
        {
            Snapshot d = new Snapshot();
            // The CPU name below, passed through Cpus.Parse, matches i5-8365 as gen 8, which gives
            // CpuSupport.Yes.
            d.DemoProfile = 1;
            d.DemoText = "Demo data — a 2019 Dell Latitude 5500 laptop with 8 GB of RAM and a nearly full 256 GB SSD.";
            d.Machine = Machine("Dell Inc.", "Latitude 5500", "Latitude 5500", true,
                "Intel Core i5-8365U @ 1.60GHz", 4, 8, "Microsoft Windows 10 Pro", "22H2", 19045);
            // The 180 MiB taken off 8 GiB leaves 8401190912 bytes, so the installed module total
            // is larger than TotalRamBytes.
            d.Machine.TotalRamBytes = 8589934592L - 188743680L;     // ~7.85 GB usable after hardware reservation
            d.Chassis = new long[] { 10 };                          // Notebook
            d.BoardMaker = "Dell";
            // One 8 GB module in a machine that reports two slots, so one slot is left empty.
            d.Modules.Add(Module(8, 26, 12, 2667, 2400, "DIMM A", "80AD000080AD", "HMA81GS6CJR8N-VK"));
            d.Slots = 2;
            d.MaxBytes = 32 * GiB;
            d.Disks.Add(Disk(0, "PC601 NVMe SK hynix 256GB", 4, 17, 256060514304L, true));
            d.SystemVolumeSize = 255331758080L;
            d.SystemVolumeFree = 22980000000L;                      // 9% free -- nearly full
            d.Gpus.Add("Intel UHD Graphics 620");
            d.CpuDataWidth = 64;
            d.CpuArchitecture = 9;
            d.TpmQueried = true;
            d.TpmVersion = 2;
            d.TpmDeviceListed = true;
            d.FirmwareType = 2;
            d.SecureBoot = 1;
            return d;
        }

        /// <summary>2017 HP with 4 GB of DDR4, a spindle drive and a 7th-gen processor.</summary>
        private static Snapshot OldLaptop()
        {
            Snapshot d = new Snapshot();
            // In Cpus.Parse, i5-7200U reads as gen 7 with suffix "u". That is neither the X-series
            // case nor the 7820HQ case, so Support is No.
            d.DemoProfile = 2;
            d.DemoText = "Demo data — a 2017 HP ProBook 450 G4 with 4 GB of RAM, a hard drive and a 7th-gen processor.";
            d.Machine = Machine("HP", "HP ProBook 450 G4", "HP ProBook 450 G4", true,
                "Intel Core i5-7200U @ 2.50GHz", 2, 4, "Microsoft Windows 10 Home", "22H2", 19045);
            // 4 GiB less 160 MiB gives 4127195136 bytes.
            d.Machine.TotalRamBytes = 4294967296L - 167772160L;
            d.Chassis = new long[] { 10 };
            d.BoardMaker = "HP";
            d.Modules.Add(Module(4, 26, 12, 2133, 2133, "Bottom-Slot 1(left)", "Samsung", "M471A5143EB0-CPB"));
            d.Slots = 2;
            d.MaxBytes = 32 * GiB;
            d.Disks.Add(Disk(0, "ST500LM030-1RK17D", 3, 11, 500107862016L, true));
            // Disk has no parameter for spindle speed, so it is set on the disk just added at
            // index 0.
            d.Disks[0].SpindleSpeed = 5400;
            d.SystemVolumeSize = 499065712640L;
            d.SystemVolumeFree = 141200000000L;
            d.Gpus.Add("Intel HD Graphics 620");
            d.CpuDataWidth = 64;
            d.CpuArchitecture = 9;
            d.TpmQueried = true;
            d.TpmVersion = 2;
            d.TpmDeviceListed = true;
            d.FirmwareType = 2;
            d.SecureBoot = 1;
            return d;
        }

        /// <summary>
        /// A self-built desktop: Ryzen 5 2600, 16 GB DDR4, an SSD AND a separate
        /// D: data drive. The firmware TPM is switched off, so this exercises
        /// the "fixable setting" path rather than the clean machines above.
        /// </summary>
        private static Snapshot Desktop()
        {
            Snapshot d = new Snapshot();
            d.DemoProfile = 3;
            d.DemoText = "Demo data — a self-built desktop (Ryzen 5 2600, 16 GB DDR4, SATA SSD + hard drive) with the firmware TPM switched off.";
            // ProductCode is null here, whereas the laptops repeat the model name. In Cpus.Parse,
            // "Ryzen 5 2600" gives series 2 and Support Yes.
            d.Machine = Machine("Micro-Star International Co., Ltd.", "MS-7C02", null, false,
                "AMD Ryzen 5 2600 Six-Core Processor", 6, 12, "Microsoft Windows 10 Home", "22H2", 19045);
            // 16 GiB less 300 MiB gives 16865296384 bytes.
            d.Machine.TotalRamBytes = 17179869184L - 314572800L;
            d.Chassis = new long[] { 3 };                  // Desktop
            d.BoardMaker = "MSI";
            d.BoardProduct = "B450 TOMAHAWK MAX (MS-7C02)";
            // The two identical modules fill two of the four slots. Their ConfiguredSpeed of 3000
            // is higher than their Speed of 2133.
            d.Modules.Add(Module(8, 26, 8, 2133, 3000, "DIMMA2", "Corsair", "CMK16GX4M2D3000C16"));
            d.Modules.Add(Module(8, 26, 8, 2133, 3000, "DIMMB2", "Corsair", "CMK16GX4M2D3000C16"));
            d.Slots = 4;
            d.MaxBytes = 64 * GiB;
            d.Disks.Add(Disk(0, "Samsung SSD 860 EVO 500GB", 4, 11, 500107862016L, true));
            d.Disks.Add(Disk(1, "ST2000DM008-2FR102", 3, 11, 2000398934016L, false));
            d.SystemVolumeSize = 499570991104L;
            d.SystemVolumeFree = 268300000000L;
            // The second disk's space appears only as this extra volume. The system volume figures
            // describe the SSD.
            d.OtherVolumes.Add(new VolumeInfo { Letter = "D:", Size = 2000396746752L, Free = 1210000000000L });
            d.Gpus.Add("NVIDIA GeForce GTX 1660 SUPER");
            d.CpuDataWidth = 64;
            d.CpuArchitecture = 9;
            d.TpmQueried = true;
            // Only TpmResult is set on this profile; TpmVersion and TpmDeviceListed keep their
            // defaults, unlike the two laptops.
            d.TpmResult = 0x8028400F;       // no TPM found: not enabled in firmware
            d.FirmwareType = 2;
            // 0 here against 1 on both laptops, so this profile differs in Secure Boot as well as
            // TPM.
            d.SecureBoot = 0;
            return d;
        }
    }
}
