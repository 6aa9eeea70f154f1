using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    /// <summary>Whether the processor supports a given upgrade.</summary>
    internal enum CpuSupport { Yes, Likely, Unclear, No }

    /// <summary>How much a recommendation asks of the user.</summary>
    internal enum Impact { None, Low, Medium, High, Free }

    /// <summary>What sits in a memory slot.</summary>
    internal enum SlotKind { Module, Empty, Soldered }

    /// <summary>How much of the memory is soldered.</summary>
    internal enum SolderState { None, Some, All }

    /// <summary>Windows 11 readiness.</summary>
    internal enum Win11Status { Ready, Fixable, Check, NotSupported }

    /// <summary>Memory glyph code point.</summary>
    internal static class UpgradeGlyphs
    {
        /// <summary>
        /// Same code point as Glyphs.Memory. Memory icons stay consistent only if both are changed
        /// together.
        /// </summary>
        public const string Ram = "\uE964";
    }
}
