using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using LanmeLio.Kit;
using Microsoft.Win32;

namespace LanmeLio.Upgrade
{
    /// <summary>
    /// Reads this PC: the hardware and Windows from WMI, the TPM from TPM Base Services, the
    /// firmware type from kernel32, and Secure Boot and the Windows version name from the registry.
    /// </summary>
    internal static class Collector
    {
        private const string Cimv2 = @"root\cimv2";
        private const string StorageScope = @"root\Microsoft\Windows\Storage";
        /// <summary>Notebook, laptop, sub-notebook, portable, tablet, convertible and detachable.</summary>
        private static readonly long[] LaptopChassis = { 8, 9, 10, 14, 30, 31, 32 };
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>TPM_DEVICE_INFO from tbs.h; TpmVersion 1 is TPM 1.2 and 2 is TPM 2.0.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TpmDeviceInfo
        {
            public uint StructVersion;
            public uint TpmVersion;
            public uint TpmInterfaceType;
            public uint TpmImpRevision;
        }

        [DllImport("tbs.dll")]
        private static extern uint Tbsi_GetDeviceInfo(uint size, out TpmDeviceInfo info);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetFirmwareType(out int firmwareType);

        /// <summary>
        /// Only Win32_ComputerSystem is required: when WMI can't answer it, its exception ends the
        /// scan. Any other reading that fails leaves its fields at their defaults.
        /// </summary>
        public static Snapshot Collect()
        {
            Snapshot s = new Snapshot();
            MachineInfo m = new MachineInfo();
            s.Machine = m;

            ManagementBaseObject cs = Query(Cimv2, "SELECT Manufacturer, Model, TotalPhysicalMemory, PCSystemType FROM Win32_ComputerSystem").FirstOrDefault();
            m.Manufacturer = Text(cs, "Manufacturer");
            m.Model = Text(cs, "Model");
            m.TotalRamBytes = Number(cs, "TotalPhysicalMemory");
            m.IsLaptop = Number(cs, "PCSystemType") == 2;

            Optional(() => m.ProductCode = Text(Query(Cimv2, "SELECT Name FROM Win32_ComputerSystemProduct").FirstOrDefault(), "Name"));
            Optional(() =>
            {
                s.Chassis = Numbers(Query(Cimv2, "SELECT ChassisTypes FROM Win32_SystemEnclosure").FirstOrDefault(), "ChassisTypes");
                if (s.Chassis.Any(c => LaptopChassis.Contains(c))) m.IsLaptop = true;
            });
            Optional(() =>
            {
                ManagementBaseObject board = Query(Cimv2, "SELECT Manufacturer, Product FROM Win32_BaseBoard").FirstOrDefault();
                // Maker shortens the name as for the PC itself and drops placeholders through Useful.
                s.BoardMaker = new MachineInfo { Manufacturer = Text(board, "Manufacturer") }.Maker;
                s.BoardProduct = MachineInfo.Useful(Text(board, "Product"));
            });
            Optional(() =>
            {
                ManagementBaseObject cpu = Query(Cimv2, "SELECT Name, NumberOfCores, NumberOfLogicalProcessors, DataWidth, Architecture FROM Win32_Processor").FirstOrDefault();
                m.CpuName = Text(cpu, "Name");
                m.CpuCores = (int)Number(cpu, "NumberOfCores");
                m.CpuThreads = (int)Number(cpu, "NumberOfLogicalProcessors");
                s.CpuDataWidth = (int)Number(cpu, "DataWidth");
                s.CpuArchitecture = (int)Number(cpu, "Architecture");
            });
            Optional(() =>
            {
                ManagementBaseObject os = Query(Cimv2, "SELECT Caption, BuildNumber, Version, OSArchitecture FROM Win32_OperatingSystem").FirstOrDefault();
                m.OsName = Text(os, "Caption");
                m.OsBuild = (int)Number(os, "BuildNumber");
                m.OsVersion = Text(os, "Version");
                m.Is64BitOs = (Text(os, "OSArchitecture") ?? "").Contains("64");
            });
            Optional(() => m.OsDisplayVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", null) as string);
            Optional(() => m.BiosVersion = Text(Query(Cimv2, "SELECT SMBIOSBIOSVersion FROM Win32_BIOS").FirstOrDefault(), "SMBIOSBIOSVersion"));
            Optional(() => m.HasBattery = Query(Cimv2, "SELECT Name FROM Win32_Battery").Count > 0);

            if (!Optional(() => ReadMemory(s)))
            {
                s.Modules.Clear();
                s.MemoryQueryFailed = true;
            }

            // Windows before 8 has no storage namespace; Win32_DiskDrive tells less but is always there.
            if (!Optional(() => ReadDisks(s)) || s.Disks.Count == 0)
            {
                s.Disks.Clear();
                s.StorageQueryFailed = true;
                Optional(() => ReadDiskDrives(s));
            }
            string drive = Environment.GetEnvironmentVariable("SystemDrive");
            if (!string.IsNullOrEmpty(drive)) s.SystemDrive = drive;
            Optional(() => ReadVolumes(s));

            Optional(() =>
            {
                foreach (ManagementBaseObject o in Query(Cimv2, "SELECT Name FROM Win32_VideoController"))
                {
                    string name = Text(o, "Name");
                    if (name != null) s.Gpus.Add(name);
                }
            });
            Optional(() => s.TpmDeviceListed = Query(Cimv2, "SELECT Name FROM Win32_PnPEntity")
                .Any(o => (Text(o, "Name") ?? "").IndexOf("Trusted Platform Module", StringComparison.OrdinalIgnoreCase) >= 0));

            ReadTpm(s);
            try
            {
                int type;
                if (GetFirmwareType(out type)) s.FirmwareType = type;
            }
            catch (TypeLoadException)
            {
                // DllNotFoundException or EntryPointNotFoundException: no GetFirmwareType before
                // Windows 8, so FirmwareType stays 0.
            }
            Optional(() =>
            {
                object secureBoot = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled", null);
                if (secureBoot != null) s.SecureBoot = Convert.ToInt32(secureBoot, C);
            });
            return s;
        }

        /// <summary>
        /// SELECT * because older Windows lacks some of these properties, and naming one it lacks
        /// would fail the whole query.
        /// </summary>
        private static void ReadMemory(Snapshot s)
        {
            foreach (ManagementBaseObject o in Query(Cimv2, "SELECT * FROM Win32_PhysicalMemory"))
            {
                s.Modules.Add(new MemoryModule
                {
                    Bytes = Number(o, "Capacity"), SmbiosType = (int)Number(o, "SMBIOSMemoryType"),
                    LegacyType = (int)Number(o, "MemoryType"), FormFactor = (int)Number(o, "FormFactor"),
                    Speed = (int)Number(o, "Speed"), ConfiguredSpeed = (int)Number(o, "ConfiguredClockSpeed"),
                    VoltageMv = (int)Number(o, "ConfiguredVoltage"), Locator = Text(o, "DeviceLocator"),
                    Bank = Text(o, "BankLabel"), Maker = Text(o, "Manufacturer"), PartNumber = Text(o, "PartNumber")
                });
            }
            // Both capacities count in KB; some boards split their slots over several arrays.
            foreach (ManagementBaseObject o in Query(Cimv2, "SELECT * FROM Win32_PhysicalMemoryArray"))
            {
                long kb = Number(o, "MaxCapacityEx");
                s.Slots += (int)Number(o, "MemoryDevices");
                s.MaxBytes += (kb > 0 ? kb : Number(o, "MaxCapacity")) * 1024;
            }
        }

        /// <summary>
        /// Each physical disk joined to its disk by number. Windows calls the volume holding the
        /// Windows folder the boot volume, so the disk MSFT_Disk marks IsBoot is the Windows disk.
        /// </summary>
        private static void ReadDisks(Snapshot s)
        {
            List<ManagementBaseObject> disks = Query(StorageScope, "SELECT Number, IsBoot, PartitionStyle FROM MSFT_Disk");
            foreach (ManagementBaseObject p in Query(StorageScope, "SELECT DeviceId, FriendlyName, MediaType, BusType, Size, SpindleSpeed FROM MSFT_PhysicalDisk"))
            {
                string id = Text(p, "DeviceId");
                ManagementBaseObject disk = disks.FirstOrDefault(d => Text(d, "Number") == id);
                s.Disks.Add(new DiskInfo
                {
                    Number = (int)Number(p, "DeviceId"), Name = Text(p, "FriendlyName"),
                    MediaType = (int)Number(p, "MediaType"), BusType = (int)Number(p, "BusType"),
                    Size = Number(p, "Size"), SpindleSpeed = Number(p, "SpindleSpeed"),
                    IsSystem = Flag(disk, "IsBoot"), PartitionStyle = (int)Number(disk, "PartitionStyle")
                });
            }
        }

        /// <summary>
        /// Win32_DiskDrive reports no media type, so the advice goes by the model name. SATA disks
        /// report the IDE interface. Disk 0 is taken to hold Windows.
        /// </summary>
        private static void ReadDiskDrives(Snapshot s)
        {
            foreach (ManagementBaseObject o in Query(Cimv2, "SELECT Index, Model, Size, InterfaceType FROM Win32_DiskDrive"))
            {
                string bus = Text(o, "InterfaceType");
                int number = (int)Number(o, "Index");
                s.Disks.Add(new DiskInfo
                {
                    Number = number, Name = Text(o, "Model"), Size = Number(o, "Size"),
                    BusType = bus == "USB" ? 7 : bus == "IDE" ? 11 : 0, IsSystem = number == 0
                });
            }
        }

        /// <summary>The system drive's size and free space, and every other local disk (drive
        /// type 3).</summary>
        private static void ReadVolumes(Snapshot s)
        {
            foreach (ManagementBaseObject o in Query(Cimv2, "SELECT DeviceID, DriveType, Size, FreeSpace FROM Win32_LogicalDisk"))
            {
                string letter = Text(o, "DeviceID");
                if (string.Equals(letter, s.SystemDrive, StringComparison.OrdinalIgnoreCase))
                {
                    s.SystemVolumeSize = Number(o, "Size");
                    s.SystemVolumeFree = Number(o, "FreeSpace");
                }
                else if (Number(o, "DriveType") == 3)
                {
                    s.OtherVolumes.Add(new VolumeInfo { Letter = letter, Size = Number(o, "Size"), Free = Number(o, "FreeSpace") });
                }
            }
        }

        /// <summary>
        /// Windows before 8 lacks Tbsi_GetDeviceInfo, and elsewhere there is no tbs.dll at all;
        /// TpmResult uint.MaxValue then says there is no TPM API.
        /// </summary>
        private static void ReadTpm(Snapshot s)
        {
            s.TpmQueried = true;
            try
            {
                TpmDeviceInfo info;
                s.TpmResult = Tbsi_GetDeviceInfo((uint)Marshal.SizeOf(typeof(TpmDeviceInfo)), out info);
                if (s.TpmResult == 0) s.TpmVersion = (int)info.TpmVersion;
            }
            catch (TypeLoadException)
            {
                // DllNotFoundException or EntryPointNotFoundException.
                s.TpmResult = uint.MaxValue;
            }
        }

        /// <summary>Runs one optional reading; false when Windows couldn't answer it.</summary>
        private static bool Optional(Action read)
        {
            try
            {
                read();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Runs a WQL query in a WMI namespace and returns every instance it finds.</summary>
        private static List<ManagementBaseObject> Query(string scope, string wql)
        {
            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, wql))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject o in results) found.Add(o);
            }
            return found;
        }

        /// <summary>Null for a missing instance, and for a property older Windows doesn't
        /// have.</summary>
        private static object Value(ManagementBaseObject o, string name)
        {
            if (o == null) return null;
            try
            {
                return o[name];
            }
            catch (ManagementException)
            {
                return null;
            }
        }

        /// <summary>Trimmed text, or null when there is none.</summary>
        private static string Text(ManagementBaseObject o, string name)
        {
            object v = Value(o, name);
            string t = v == null ? null : Convert.ToString(v, C).Trim();
            return string.IsNullOrEmpty(t) ? null : t;
        }

        /// <summary>Any WMI integer, or its text; 0 when missing.</summary>
        private static long Number(ManagementBaseObject o, string name)
        {
            object v = Value(o, name);
            return v == null ? 0 : Convert.ToInt64(v, C);
        }

        /// <summary>A WMI bool, or its text; false when missing.</summary>
        private static bool Flag(ManagementBaseObject o, string name)
        {
            object v = Value(o, name);
            return v != null && Convert.ToBoolean(v, C);
        }

        /// <summary>Every element of an array of any type, such as UInt16[] or string[]; a single
        /// value gives one element.</summary>
        private static long[] Numbers(ManagementBaseObject o, string name)
        {
            object v = Value(o, name);
            Array array = v as Array;
            if (array == null) return v == null ? new long[0] : new[] { Convert.ToInt64(v, C) };
            return array.Cast<object>().Select(x => Convert.ToInt64(x, C)).ToArray();
        }
    }
}
