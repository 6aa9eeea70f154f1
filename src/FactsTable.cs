/*
 * Lays out and paints a two-column table of KvRow labels and values within a given width. Measure
 * and Paint share LabelW and RowH, so the height Measure reports matches what Paint fills, row for
 * row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    internal static class FactsTable
    {
        /// <summary>
        /// The label column is the widest label plus S(18) of gap, capped at 42% of the width: at
        /// width 1000, a label measuring 500 is capped at 420.
        /// </summary>
        static int LabelW(Theme t, IList<KvRow> facts, int width)
        {
            int w = 0;
            foreach (KvRow r in facts) w = Math.Max(w, Ui.Measure(r.Label, t.Body).Width);
            return Math.Min(w + t.S(18), (int)(width * 0.42));
        }

        static int RowH(Theme t, KvRow r, int width, int lw)
        {
            // Each row is as tall as whichever wraps taller, the label or the value, plus S(9) of
            // spacing.
            return Math.Max(Ui.WrappedHeight(r.Label, t.Body, lw - t.S(10)),
                            Ui.WrappedHeight(r.Value, t.BodyBold, width - lw)) + t.S(9);
        }

        public static int Measure(Theme t, IList<KvRow> facts, int width)
        {
            if (facts.Count == 0) return 0;
            int lw = LabelW(t, facts, width);
            int h = 0;
            foreach (KvRow r in facts) h += RowH(t, r, width, lw);
            // Removes the spacing after the last row because nothing follows it; an empty list
            // measures 0.
            return h - t.S(9);
        }

        public static void Paint(Graphics g, Theme t, IList<KvRow> facts, int x, int y, int width)
        {
            int lw = LabelW(t, facts, width);
            foreach (KvRow r in facts)
            {
                int h = RowH(t, r, width, lw);
                Ui.Wrapped(g, r.Label, t.Body, Palette.Muted,
                    new Rectangle(x, y, lw - t.S(10), h));
                // Neutral rows use the plain text colour and get no dot; any other tone tints the
                // value and marks it with a dot just left of the value column.
                Color ink = r.Tone == Tone.Neutral ? Palette.Text : Palette.Ink(r.Tone);
                if (r.Tone != Tone.Neutral)
                {
                    Ui.Dot(g, Palette.Of(r.Tone), x + lw - t.F(7), y + t.F(9), t.F(3.5));
                }
                Ui.Wrapped(g, r.Value, t.BodyBold, ink,
                    new Rectangle(x + lw, y, width - lw, h));
                y += h;
            }
        }
    }
}
