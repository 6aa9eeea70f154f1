/*
 * Checks the Snapshot that Collector.Collect builds from hand-written WMI text: failed queries,
 * summed memory arrays, disk joins and fallbacks, volumes, laptop detection, board names, and the
 * defaults left when nothing answers. Every test goes through Scan, which writes the text into a
 * per-instance temp directory and points LANMELIO_WMI_FILE at it. The constructor and Dispose
 * bracket each test, so the environment is restored and the directory is removed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using Xunit;

namespace LanmeLio.Upgrade.Tests
{
    /// <summary>
    /// The scanner against the WMI stand-in: each test writes a small WMI file and points
    /// LANMELIO_WMI_FILE at it; the variables are put back afterwards.
    /// </summary>
    public class CollectorTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "collector-" + Guid.NewGuid().ToString("N"));
        readonly string oldFile = Environment.GetEnvironmentVariable("LANMELIO_WMI_FILE");
        /// <summary>
        /// SystemDrive is saved here and then cleared by the constructor, so only the volume test,
        /// which sets it, sees a drive letter.
        /// </summary>
        readonly string oldDrive = Environment.GetEnvironmentVariable("SystemDrive");

        public CollectorTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("SystemDrive", null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LANMELIO_WMI_FILE", oldFile);
            Environment.SetEnvironmentVariable("SystemDrive", oldDrive);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Every file opens with a Win32_ComputerSystem instance carrying PCSystemType. Each
        /// bracketed header then starts a new instance, so a repeated header adds another one.
        /// </summary>
        Snapshot Scan(string wmi, string systemType = "1")
        {
            string path = Path.Combine(dir, "wmi.txt");
            File.WriteAllText(path, "[Win32_ComputerSystem]\nManufacturer = Dell Inc.\nPCSystemType = " + systemType + "\n" + wmi);
            Environment.SetEnvironmentVariable("LANMELIO_WMI_FILE", path);
            return Collector.Collect();
        }

        [Fact]
        public void AFailingMemoryQueryLeavesNoModules()
        {
            // The second capacity is not a number, so the whole memory query fails and even the
            // valid first module is dropped.
            Snapshot s = Scan("[Win32_PhysicalMemory]\nCapacity = 8589934592\n[Win32_PhysicalMemory]\nCapacity = 8 GB\n");
            Assert.True(s.MemoryQueryFailed);
            Assert.Empty(s.Modules);
        }

        [Fact]
        public void SlotsAndMaximumAddUpOverMemoryArrays()
        {
            // Capacities are in KB. The first array's MaxCapacityEx (16 GB) wins over its
            // MaxCapacity (4 GB), and the second array gives 16 GB, so the maximum is 32L << 30
            // bytes. The slots add up as 2 + 2.
            Snapshot s = Scan("[Win32_PhysicalMemory]\nCapacity = 8589934592\nSMBIOSMemoryType = 26\n"
                + "[Win32_PhysicalMemoryArray]\nMemoryDevices = 2\nMaxCapacity = 4194304\nMaxCapacityEx = 16777216\n"
                + "[Win32_PhysicalMemoryArray]\nMemoryDevices = 2\nMaxCapacity = 16777216\n");
            Assert.False(s.MemoryQueryFailed);
            Assert.Equal(8589934592L, s.Modules.Single().Bytes);
            Assert.Equal(4, s.Slots);
            Assert.Equal(32L << 30, s.MaxBytes);
        }

        [Fact]
        public void StorageJoinsPhysicalDisksToDisksByNumber()
        {
            // The two classes list the disks in different orders, so the join must go by DeviceId
            // = Number. Boot disk 1 takes BusType 17 from its physical disk and PartitionStyle 2
            // from MSFT_Disk.
            Snapshot s = Scan("[MSFT_PhysicalDisk]\nDeviceId = 0\nBusType = 7\n[MSFT_PhysicalDisk]\nDeviceId = 1\nBusType = 17\n"
                + "[MSFT_Disk]\nNumber = 1\nIsBoot = True\nPartitionStyle = 2\n[MSFT_Disk]\nNumber = 0\nIsBoot = False\nPartitionStyle = 1\n");
            Assert.False(s.StorageQueryFailed);
            Assert.Equal(1, s.SystemDisk.Number);
            Assert.Equal(17, s.SystemDisk.BusType);
            Assert.Equal(2, s.SystemDisk.PartitionStyle);
        }

        [Fact]
        public void WithoutTheStorageClassesDiskDrivesStandIn()
        {
            // Without the MSFT classes the storage query is marked failed, but Win32_DiskDrive
            // still fills Disks. The bus types 7, 11 and 0 are derived from InterfaceType and
            // model. With no boot flag, Index 0 becomes the system disk and keeps its Size.
            Snapshot s = Scan("[Win32_DiskDrive]\nIndex = 1\nModel = USB Stick\nInterfaceType = USB\n"
                + "[Win32_DiskDrive]\nIndex = 0\nModel = ST1000DM010\nInterfaceType = IDE\nSize = 1000204886016\n"
                + "[Win32_DiskDrive]\nIndex = 2\nModel = NVMe disk\nInterfaceType = SCSI\n");
            Assert.True(s.StorageQueryFailed);
            Assert.Equal(new[] { 7, 11, 0 }, s.Disks.Select(d => d.BusType));
            Assert.Equal(0, s.SystemDisk.Number);
            Assert.Equal(1000204886016L, s.SystemDisk.Size);
        }

        [Fact]
        public void TheSystemDriveIsTheSystemVolumeAndOtherLocalDisksAreListed()
        {
            // "d:" matches the D: system drive regardless of case. Of the rest, only C:, with the
            // same DriveType 3, is listed, while E: and F: are left out.
            Environment.SetEnvironmentVariable("SystemDrive", "D:");
            Snapshot s = Scan("[Win32_LogicalDisk]\nDeviceID = C:\nDriveType = 3\nSize = 500\nFreeSpace = 100\n"
                + "[Win32_LogicalDisk]\nDeviceID = d:\nDriveType = 3\nSize = 900\nFreeSpace = 300\n"
                + "[Win32_LogicalDisk]\nDeviceID = E:\nDriveType = 5\nSize = 700\n"
                + "[Win32_LogicalDisk]\nDeviceID = F:\nDriveType = 2\nSize = 64\n");
            Assert.Equal("D:", s.SystemDrive);
            Assert.Equal(900, s.SystemVolumeSize);
            Assert.Equal(300, s.SystemVolumeFree);
            VolumeInfo other = Assert.Single(s.OtherVolumes);
            Assert.Equal("C:", other.Letter);
            Assert.Equal(100, other.Free);
        }

        [Theory]
        [InlineData("2", "{3}", true)]
        [InlineData("1", "{3, 9}", true)]
        [InlineData("1", "31", true)]
        [InlineData("1", "{3}", false)]
        public void LaptopFromSystemTypeOrChassis(string systemType, string chassis, bool expected)
        {
            // PCSystemType 2 alone makes a laptop. Otherwise the chassis list, written braced or
            // bare, must hold a type such as 9 or 31.
            Snapshot s = Scan("[Win32_SystemEnclosure]\nChassisTypes = " + chassis + "\n", systemType);
            Assert.Equal(expected, s.Machine.IsLaptop);
        }

        [Fact]
        public void BoardNamesAreShortenedAndPlaceholdersDropped()
        {
            // The long maker name is shortened, "Default string" yields no product, and a PnP
            // device named as a Trusted Platform Module sets TpmDeviceListed.
            Snapshot s = Scan("[Win32_BaseBoard]\nManufacturer = Micro-Star International Co., Ltd.\nProduct = Default string\n"
                + "[Win32_PnPEntity]\nName = USB Root Hub\n[Win32_PnPEntity]\nName = Trusted Platform Module 2.0\n");
            Assert.Equal("MSI", s.BoardMaker);
            Assert.Null(s.BoardProduct);
            Assert.True(s.TpmDeviceListed);
        }

        [Fact]
        public void WithoutTheWindowsApisTheReadingsAreThoseOfAnOlderWindows()
        {
            // With nothing beyond the computer system, the TPM still counts as queried. Each
            // reading falls to its default: uint.MaxValue, 0, 0, -1 and null.
            Snapshot s = Scan("");
            Assert.True(s.TpmQueried);
            Assert.Equal(uint.MaxValue, s.TpmResult);
            Assert.Equal(0, s.TpmVersion);
            Assert.Equal(0, s.FirmwareType);
            Assert.Equal(-1, s.SecureBoot);
            Assert.Null(s.Machine.OsDisplayVersion);
        }

        [Fact]
        public void WithoutWmiTheScanFails()
        {
            // A missing WMI file throws ManagementException out of Collect rather than setting the
            // failure flags.
            Environment.SetEnvironmentVariable("LANMELIO_WMI_FILE", Path.Combine(dir, "missing.txt"));
            Assert.Throws<ManagementException>(() => Collector.Collect());
        }
    }
}
