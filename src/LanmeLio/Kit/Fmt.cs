using System;
using System.Globalization;

namespace LanmeLio.Kit
{
    /// <summary>Sizes as people read them.</summary>
    internal static class Fmt
    {
        /// <summary>
        /// Drive sizes in decimal units, as drive makers count: 256060514304 gives "256 GB".
        /// </summary>
        public static string Bytes(long bytes) { return Scaled(bytes, 1000.0); }

        /// <summary>
        /// Memory in binary units, as Windows counts it: 8401190912 gives "7.8 GB".
        /// </summary>
        public static string Memory(long bytes) { return Scaled(bytes, 1024.0); }

        /// <summary>One decimal under 10 of a unit, none above.</summary>
        private static string Scaled(long bytes, double step)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double v = bytes;
            int u = 0;
            // Rounding can reach the next unit: 999.6 GB shows as 1 TB.
            while (Math.Abs(Math.Round(v, Math.Abs(v) < 10 ? 1 : 0)) >= step && u < units.Length - 1) { v /= step; u++; }
            return v.ToString(Math.Abs(v) < 10 ? "0.#" : "0", CultureInfo.InvariantCulture) + " " + units[u];
        }
    }
}
