/*
 * Pins the kit's pure rules with inline cases: how MachineInfo cleans and shortens maker and model
 * text, how SiteLinks builds query links, how Fmt scales sizes, and how KitProgram reads flags and
 * options. No test touches shared state, so each case stands alone.
 */
using LanmeLio.Kit;
using Xunit;

namespace LanmeLio.Upgrade.Tests
{
    /// <summary>The kit's rules: machine names, site links, sizes and the command line.</summary>
    public class KitTests
    {
        [Theory]
        [InlineData("   ", null)]
        [InlineData(" To Be Filled By O.E.M. ", null)]
        [InlineData(" Latitude 5500 ", "Latitude 5500")]
        public void UsefulDropsBlanksAndPlaceholdersAndTrims(string text, string expected)
        {
            // Placeholders are recognised after trimming, and text that is empty after trimming
            // becomes null as well.
            Assert.Equal(expected, MachineInfo.Useful(text));
        }

        [Theory]
        [InlineData("Dell Inc.", "Dell")]
        [InlineData("Micro-Star International Co., Ltd.", "MSI")]
        [InlineData("Hewlett-Packard", "HP")]
        [InlineData("hp", "HP")]
        [InlineData("Framework Computer Inc.", "Framework Computer")]
        [InlineData("Default string", null)]
        public void MakerIsTheShortName(string manufacturer, string expected)
        {
            // Known makers map to short names whatever their case, an unknown maker only loses its
            // company suffix, and a placeholder gives null.
            Assert.Equal(expected, new MachineInfo { Manufacturer = manufacturer }.Maker);
        }

        [Theory]
        [InlineData("HP", "HP ProBook 450 G4", "ProBook 450 G4")]
        [InlineData("Micro-Star International Co., Ltd.", "Micro-Star International Co., Ltd. MS-7C02", "MS-7C02")]
        [InlineData("Dell Inc.", "Latitude 5500", "Latitude 5500")]
        [InlineData("Dell Inc.", "System Product Name", null)]
        public void FriendlyModelLosesALeadingMaker(string manufacturer, string model, string expected)
        {
            // A leading maker is removed whether the model repeats the short name or the full
            // manufacturer string. A placeholder model gives null.
            Assert.Equal(expected, new MachineInfo { Manufacturer = manufacturer, Model = model }.FriendlyModel);
        }

        [Theory]
        [InlineData("Dell Inc.", "Latitude 5500", "Dell Latitude 5500")]
        [InlineData("Hewlett-Packard", "HP EliteBook 840 G3", "HP EliteBook 840 G3")]
        [InlineData("Dell Inc.", "Dell Inc. OptiPlex 7050", "Dell OptiPlex 7050")]
        [InlineData("HP", "HP", "HP")]
        [InlineData("LENOVO", "To be filled by O.E.M.", "Lenovo")]
        [InlineData("System manufacturer", "Surface Pro", "Surface Pro")]
        public void DisplayNameNamesTheMakerOnce(string manufacturer, string model, string expected)
        {
            // The short maker is prefixed only when the model does not already start with it, so
            // "HP" with "HP" stays "HP". A placeholder model leaves just the maker in title case,
            // and a placeholder maker leaves just the model.
            Assert.Equal(expected, new MachineInfo { Manufacturer = manufacturer, Model = model }.DisplayName);
        }

        [Theory]
        [InlineData("Microsoft Corporation", "Virtual Machine", true)]
        [InlineData("Microsoft Corporation", "Surface Laptop 4", false)]
        [InlineData(null, null, false)]
        public void VirtualMachineFromMakerOrModel(string manufacturer, string model, bool expected)
        {
            Assert.Equal(expected, new MachineInfo { Manufacturer = manufacturer, Model = model }.IsVirtualMachine);
        }

        [Fact]
        public void GoEscapesValuesAndLeavesEmptyOnesOut()
        {
            // P takes alternating keys and values. The empty size and the null speed are dropped,
            // spaces become %20, and "&" becomes %26. The leading slash on the path is optional,
            // as "ssd" in the next test shows.
            string url = SiteLinks.Go("/ram", SiteLinks.P("size", "", "model", "Latitude 5500 & co", "type", "DDR4", "speed", null));
            Assert.Equal("https://lanmelio.com/ram?model=Latitude%205500%20%26%20co&type=DDR4", url);
        }

        [Fact]
        public void MachineLinkCarriesMakerModelAndProductOnly()
        {
            MachineInfo m = new MachineInfo
            {
                Manufacturer = "HP", Model = "HP ProBook 450 G4", ProductCode = "Default string",
                CpuName = "Intel Core i5-7200U", OsName = "Microsoft Windows 10 Home", BiosVersion = "P85"
            };
            // Keys come in maker, model, product order, and the CPU, OS and BIOS fields never
            // reach the link. The product key is present, yet Go leaves its placeholder out of the
            // URL, just as the maker prefix is cut from the model.
            Assert.Equal(new[] { "maker", "model", "product" }, SiteLinks.Machine(m).Keys);
            Assert.Equal("https://lanmelio.com/ssd?maker=HP&model=ProBook%20450%20G4", SiteLinks.Go("ssd", SiteLinks.Machine(m)));
            Assert.Empty(SiteLinks.Machine(null));
        }

        [Theory]
        [InlineData(256060514304L, false, "256 GB")]
        [InlineData(8401190912L, true, "7.8 GB")]
        [InlineData(2000000000000L, false, "2 TB")]
        [InlineData(999L, false, "999 B")]
        [InlineData(999999999999L, false, "1 TB")]
        public void SizesScaleWithOneDecimalUnderTen(long bytes, bool memory, string expected)
        {
            // Disk sizes use powers of 1000 and memory uses powers of 1024. For memory, 8401190912
            // / 2^30 ≈ 7.82 gives "7.8 GB", while 256 needs no decimal. 999999999999 rounds to
            // 1000 GB and so is shown as "1 TB".
            Assert.Equal(expected, memory ? Fmt.Memory(bytes) : Fmt.Bytes(bytes));
        }

        [Theory]
        [InlineData(new[] { "--demo" }, true)]
        [InlineData(new[] { "--demo-profile", "2" }, false)]
        public void HasFlagNeedsTheExactFlag(string[] args, bool expected)
        {
            // "--demo-profile" must not count as "--demo", so matching is by the whole argument.
            Assert.Equal(expected, KitProgram.HasFlag(args, "--demo"));
        }

        [Theory]
        [InlineData(new[] { "--demo", "--summary-out", "out.txt" }, "out.txt")]
        [InlineData(new[] { "--demo", "--summary-out" }, null)]
        [InlineData(new[] { "--demo" }, null)]
        public void OptionGivesTheNextArgument(string[] args, string expected)
        {
            // An option given last with no value after it returns null, as does an absent option.
            Assert.Equal(expected, KitProgram.Option(args, "--summary-out"));
        }
    }
}
