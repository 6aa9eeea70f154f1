using System;
using System.Drawing;
using System.Drawing.Text;

namespace LanmeLio.Kit
{
    /// <summary>The window's scale and fonts. Sizes are written in units at 96 DPI; S and F scale
    /// them to device pixels.</summary>
    internal sealed class Theme
    {
        public Theme(float dpi)
        {
            Scale = dpi / 96f;
            string face = "Segoe UI";
            Body = new Font(face, 9.75f);
            BodyBold = new Font(face, 9.75f, FontStyle.Bold);
            Small = new Font(face, 8.25f);
            SmallBold = new Font(face, 8.25f, FontStyle.Bold);
            Label = new Font(face, 7.5f, FontStyle.Bold);
            Big = new Font(face, 15.75f, FontStyle.Bold);
            Icons = IconFont(12f);
        }

        /// <summary>Device DPI / 96.</summary>
        public float Scale { get; private set; }
        public Font Body { get; private set; }
        public Font BodyBold { get; private set; }
        public Font Small { get; private set; }
        public Font SmallBold { get; private set; }
        /// <summary>Small capitals-style labels above values and headings.</summary>
        public Font Label { get; private set; }
        public Font Big { get; private set; }
        /// <summary>The icon font that Glyphs' code points need, or null where none is installed.</summary>
        public Font Icons { get; private set; }

        public int S(int units) { return (int)Math.Round(units * Scale); }
        public float F(double units) { return (float)(units * Scale); }

        static Font IconFont(float size)
        {
            using (InstalledFontCollection installed = new InstalledFontCollection())
                foreach (string face in new[] { "Segoe Fluent Icons", "Segoe MDL2 Assets" })
                    foreach (FontFamily f in installed.Families)
                        if (f.Name == face) return new Font(face, size);
            return null;
        }
    }

    /// <summary>The colours every card paints with.</summary>
    internal static class Palette
    {
        public static readonly Color Text = Color.FromArgb(28, 30, 38);
        public static readonly Color Muted = Color.FromArgb(98, 104, 120);
        public static readonly Color Faint = Color.FromArgb(160, 166, 180);
        public static readonly Color Border = Color.FromArgb(222, 225, 232);
        public static readonly Color Track = Color.FromArgb(234, 236, 241);
        public static readonly Color GreySoft = Color.FromArgb(245, 246, 249);
        public static readonly Color Indigo = Color.FromArgb(79, 70, 229);
        public static readonly Color IndigoSoft = Color.FromArgb(238, 240, 255);
        public static readonly Color IndigoLine = Color.FromArgb(196, 200, 246);
        public static readonly Color Window = Color.FromArgb(243, 244, 247);
        public static readonly Color Surface = Color.White;

        /// <summary>The tone's main colour, for dots, bars and icons.</summary>
        public static Color Of(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Color.FromArgb(22, 163, 74);
                case Tone.Warn: return Color.FromArgb(217, 119, 6);
                case Tone.Bad: return Color.FromArgb(220, 38, 38);
                case Tone.Info: return Indigo;
                default: return Faint;
            }
        }

        /// <summary>A light tint of the tone, for backgrounds.</summary>
        public static Color Soft(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Color.FromArgb(220, 245, 228);
                case Tone.Warn: return Color.FromArgb(254, 240, 212);
                case Tone.Bad: return Color.FromArgb(254, 226, 226);
                case Tone.Info: return IndigoSoft;
                default: return GreySoft;
            }
        }

        /// <summary>A dark shade of the tone that reads as text on white and on Soft.</summary>
        public static Color Ink(Tone tone)
        {
            switch (tone)
            {
                case Tone.Good: return Color.FromArgb(21, 118, 56);
                case Tone.Warn: return Color.FromArgb(168, 83, 8);
                case Tone.Bad: return Color.FromArgb(185, 28, 28);
                case Tone.Info: return Color.FromArgb(67, 56, 202);
                default: return Muted;
            }
        }
    }
}
