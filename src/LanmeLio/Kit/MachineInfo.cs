using System;
using System.Text.RegularExpressions;

namespace LanmeLio.Kit
{
    /// <summary>What Windows reports about the PC itself, with the names as people say them.</summary>
    internal sealed class MachineInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ProductCode { get; set; }
        public bool IsLaptop { get; set; }
        public bool HasBattery { get; set; }
        public string CpuName { get; set; }
        public int CpuCores { get; set; }
        public int CpuThreads { get; set; }
        public string OsName { get; set; }
        public string OsDisplayVersion { get; set; }
        public int OsBuild { get; set; }
        public string OsVersion { get; set; }
        public bool Is64BitOs { get; set; }
        public string BiosVersion { get; set; }
        public long TotalRamBytes { get; set; }

        /// <summary>Text that firmware leaves in a field nobody filled in.</summary>
        static readonly string[] Placeholders = {
            "system product name", "system manufacturer", "system version", "to be filled by o.e.m.",
            "default string", "not applicable", "not specified", "o.e.m.", "oem", "none", "unknown",
            "invalid", "undefined", "type1productconfigid", "base board product name"
        };

        /// <summary>Manufacturer names as people say them; the first match wins.</summary>
        static readonly string[][] Makers = {
            new[] { "micro-star", "MSI" }, new[] { "hewlett", "HP" }, new[] { "lenovo", "Lenovo" },
            new[] { "asustek", "ASUS" }, new[] { "gigabyte", "Gigabyte" }, new[] { "toshiba", "Toshiba" },
            new[] { "fujitsu", "Fujitsu" }, new[] { "samsung", "Samsung" }, new[] { "acer", "Acer" },
            new[] { "dell", "Dell" }, new[] { "apple", "Apple" }, new[] { "microsoft", "Microsoft" }
        };

        /// <summary>Maker and model names that common hypervisors report.</summary>
        static readonly string[] Hypervisors = {
            "vmware", "virtualbox", "innotek", "qemu", "kvm", "xen", "parallels", "bochs",
            "virtual machine", "hyper-v", "bhyve"
        };

        /// <summary>Null for empty text and the placeholders that firmware leaves, else the text
        /// trimmed.</summary>
        public static string Useful(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            string t = s.Trim();
            return Array.IndexOf(Placeholders, t.ToLowerInvariant()) >= 0 ? null : t;
        }

        public bool IsVirtualMachine
        {
            get
            {
                string both = ((Manufacturer ?? "") + " " + (Model ?? "")).ToLowerInvariant();
                foreach (string h in Hypervisors) if (both.Contains(h)) return true;
                return false;
            }
        }

        /// <summary>
        /// The manufacturer as people say it: "Dell Inc." gives "Dell", "Micro-Star International
        /// Co., Ltd." gives "MSI". An unknown maker loses its company suffix.
        /// </summary>
        public string Maker
        {
            get
            {
                string m = Useful(Manufacturer);
                if (m == null) return null;
                string l = m.ToLowerInvariant();
                foreach (string[] k in Makers) if (l.StartsWith(k[0], StringComparison.Ordinal)) return k[1];
                if (l == "hp") return "HP";
                return Useful(Regex.Replace(m, @"[\s,]+(inc|corp|corporation|co|ltd|limited|gmbh|llc|s\.?a)\.?(?=[\s,.]|$).*$", "", RegexOptions.IgnoreCase));
            }
        }

        /// <summary>The model without a leading maker name: "HP ProBook 450 G4" gives "ProBook 450
        /// G4".</summary>
        public string FriendlyModel
        {
            get
            {
                string model = Useful(Model);
                if (model == null) return null;
                foreach (string name in new[] { Useful(Manufacturer), Maker })
                    if (name != null && model.Length > name.Length + 1
                        && model.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase))
                        return model.Substring(name.Length + 1).Trim();
                return model;
            }
        }

        /// <summary>Maker and friendly model, never the maker twice: "Dell Latitude 5500".</summary>
        public string DisplayName
        {
            get
            {
                string maker = Maker, model = FriendlyModel;
                if (model == null || string.Equals(model, maker, StringComparison.OrdinalIgnoreCase)) return maker;
                return maker != null ? maker + " " + model : model;
            }
        }
    }
}
