/*
 * Lays out and paints the upgrade screen's memory slots, drive list and verdict card. Each section
 * has a Measure method and a Paint method that use the same arithmetic, so the painted content
 * fills exactly the height that was measured. ChipFlow and Draw.FlowButtons share a greedy
 * wrapping rule, which is used both to measure and to place. VerdictCard owns its action buttons.
 * Set clears them, so AddAction calls must follow each Set, and every change to content or size
 * goes through LayoutChildren, which mirrors MeasureHeight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    /// <summary>The memory slots as one tile each, wrapping to as many rows as the width needs,
    /// followed by an optional facts table.</summary>
    internal sealed class SlotsSection : Section
    {
        /// <summary>
        /// Copied from the constructor argument; a null argument gives an empty list, so no method
        /// has to test for null.
        /// </summary>
        private readonly List<SlotTile> tiles;
        private readonly List<KvRow> facts;

        /// <summary>
        /// ToList takes a snapshot, so later changes to the caller's sequences do not change what
        /// is measured or painted.
        /// </summary>
        public SlotsSection(IEnumerable<SlotTile> tiles, IEnumerable<KvRow> facts)
        {
            this.tiles = tiles == null ? new List<SlotTile>() : tiles.ToList();
            this.facts = facts == null ? new List<KvRow>() : facts.ToList();
        }

        /// <summary>How many tiles fit per row, and how wide each one is. A tile never grows past
        /// a comfortable ceiling.</summary>
        private static void Grid(Theme t, int count, int inner, out int cols, out int tileW)
        {
            // Columns are as many wanted-width tiles plus gaps as fit, capped at the tile count
            // and kept at one or more; the width is then split evenly and capped at the ceiling.
            // For example, with inner 500, gap 10, wanted 100 and ceiling 150: (510)/(110) gives
            // 4; with 3 tiles, cols is 3 and tileW is min(150, 480/3 = 160), which is 150. Taking
            // n as at least 1 keeps cols above zero when there are no tiles.
            int n = Math.Max(1, count);
            int gap = t.S(10), wanted = t.S(100), ceiling = t.S(150);
            cols = Math.Max(1, Math.Min(n, (inner + gap) / (wanted + gap)));
            tileW = Math.Min(ceiling, (inner - gap * (cols - 1)) / cols);
        }

        private int TilesHeight(Theme t, int inner)
        {
            // Returning zero here also makes Measure and Paint leave out the gap before the facts.
            if (tiles.Count == 0) return 0;
            int cols, tileW;
            Grid(t, tiles.Count, inner, out cols, out tileW);
            // Rounds up: 5 tiles in 2 columns gives 3 rows, so the height is 3×104 + 2×10 = 332,
            // with a gap only between rows.
            int rows = (tiles.Count + cols - 1) / cols;
            return rows * t.S(104) + (rows - 1) * t.S(10);
        }

        public override int Measure(Theme t, int width)
        {
            int h = TilesHeight(t, width);
            // The 18 gap is added only when tiles precede the facts; Paint uses the same
            // condition, tiles.Count > 0, to place the facts.
            if (facts.Count > 0) h += (h > 0 ? t.S(18) : 0) + FactsTable.Measure(t, facts, width);
            return h;
        }

        public override void Paint(Graphics g, Theme t, int x, int y, int width)
        {
            int cols, tileW;
            // Calls Grid with the same width as Measure, so the tiles land where they were
            // counted.
            Grid(t, tiles.Count, width, out cols, out tileW);
            for (int i = 0; i < tiles.Count; i++)
            {
                // Row-major order: with 3 columns, tile 4 goes to row 1, column 1.
                int r = i / cols, c = i % cols;
                PaintTile(g, t, tiles[i], new Rectangle(x + c * (tileW + t.S(10)),
                                                        y + r * (t.S(104) + t.S(10)), tileW, t.S(104)));
            }
            if (facts.Count == 0) return;
            // The facts start below the full tile block, whose height comes from TilesHeight and
            // not from the loop above.
            FactsTable.Paint(g, t, facts, x, y + TilesHeight(t, width) + (tiles.Count > 0 ? t.S(18) : 0), width);
        }

        private static void PaintTile(Graphics g, Theme t, SlotTile s, Rectangle r)
        {
            // Inset by half a pixel and shrunk by one, so a one-pixel outline stays inside r.
            RectangleF box = new RectangleF(r.X + 0.5f, r.Y + 0.5f, r.Width - 1, r.Height - 1);
            float rad = t.F(10);
            int inset = r.X + t.S(12), inner = r.Width - t.S(24);

            // An empty slot is only a dashed outline with a centred label: no fill, no pins.
            if (s.Kind == SlotKind.Empty)
            {
                using (Pen pen = new Pen(Palette.Faint, Math.Max(1f, t.F(1.2))))
                using (var path = Ui.Rounded(box, rad)) { pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash; g.DrawPath(pen, path); }
                Size hb = Ui.Measure(s.Big ?? "Empty", t.BodyBold), hl = Ui.Measure(s.Line ?? "", t.Small);
                // Centres the two label lines as one block; the label defaults to "Empty" when Big
                // is null.
                int labelY = r.Y + (r.Height - hb.Height - hl.Height - t.S(2)) / 2;
                Ui.TextCentered(g, s.Big ?? "Empty", t.BodyBold, Palette.Muted, r.X + t.S(6), labelY, r.Width - t.S(12));
                Ui.TextCentered(g, s.Line, t.Small, Palette.Faint, r.X + t.S(6), labelY + hb.Height + t.S(2), r.Width - t.S(12));
                return;
            }

            // Soldered memory is drawn grey and a fitted module indigo, in both the fill and the
            // pins.
            bool soldered = s.Kind == SlotKind.Soldered;
            Ui.Fill(g, soldered ? Palette.GreySoft : Palette.IndigoSoft, box, rad);
            Ui.Stroke(g, soldered ? Palette.Border : Palette.IndigoLine, 1f, box, rad);

            // The pins: a painted edge-connector, so the tile reads as a stick of memory and not a
            // rectangle.
            float pinY = r.Bottom - t.F(13), pinH = t.F(6);
            float left = r.X + t.F(12), right = r.Right - t.F(12);
            // The key notch sits at 42% of the pin span, and pins within 4 of it on either side
            // are skipped. Pins are 2.5 wide every 5, and the loop stops before a pin would pass
            // the right edge.
            float notchX = left + (right - left) * 0.42f;
            using (SolidBrush pin = new SolidBrush(soldered ? Palette.Border : Palette.IndigoLine))
                for (float x = left; x + t.F(2.5) <= right; x += t.F(5))
                    if (!(x > notchX - t.F(4) && x < notchX + t.F(4))) g.FillRectangle(pin, x, pinY, t.F(2.5), pinH);

            // Three stacked lines: Top, then Big, then Line. Each step down is the line height of
            // the font above, less a small overlap.
            int ty = r.Y + t.S(9);
            Ui.TextFit(g, s.Top, t.Small, soldered ? Palette.Muted : Palette.Ink(Tone.Info), inset, ty, inner);
            ty += Ui.Measure("A", t.Small).Height - t.S(1);
            Ui.TextFit(g, s.Big, t.Big, Palette.Text, inset, ty, inner);
            ty += Ui.Measure("A", t.Big).Height - t.S(4);
            Ui.TextFit(g, s.Line, t.Small, Palette.Muted, inset, ty, inner);
        }
    }

    /// <summary>One drive: a tinted glyph icon, a bold name with a right-aligned value, optional wrap
    /// chips, detail and a load bar.</summary>
    internal sealed class DriveRow
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Detail { get; set; }
        public Tone Tone { get; set; }
        /// <summary>
        /// Null means no load bar and no room kept for one; RowH and Paint both test HasValue.
        /// </summary>
        public double? Fraction { get; set; }
        /// <summary>
        /// Created in the constructor with a private setter, so it is never null. Chip returns the
        /// row, so calls can be chained.
        /// </summary>
        public List<KeyValuePair<string, Tone>> Chips { get; private set; }

        public DriveRow()
        {
            Chips = new List<KeyValuePair<string, Tone>>();
        }

        public DriveRow Chip(string text, Tone tone)
        {
            Chips.Add(new KeyValuePair<string, Tone>(text, tone));
            return this;
        }
    }

    /// <summary>The drives as ruled rows, followed by an optional facts table.</summary>
    internal sealed class DrivesSection : Section
    {
        private readonly List<DriveRow> rows;
        private readonly List<KvRow> facts;
        /// <summary>
        /// Shown when there are no rows; null falls back to "No drives reported.".
        /// </summary>
        private readonly string emptyText;

        public DrivesSection(IEnumerable<DriveRow> rows, IEnumerable<KvRow> facts, string emptyText)
        {
            this.rows = rows == null ? new List<DriveRow>() : rows.ToList();
            this.facts = facts == null ? new List<KvRow>() : facts.ToList();
            this.emptyText = emptyText;
        }

        /// <summary>
        /// Paint draws the separating rule 12 above the facts, in the middle of this 24 gap.
        /// </summary>
        private int FactsGap(Theme t) { return facts.Count > 0 ? t.S(24) : 0; }

        private static int RowH(Theme t, DriveRow r, int width)
        {
            // Text starts 42 in, past the 28-wide icon, and keeps a width of at least 80. The
            // height adds the title line, chips (6 gap), bar (10 gap plus 6 bar) and wrapped
            // detail (6 gap). The minimum of 28 keeps the icon inside the row. Paint advances by
            // the same amounts.
            int inner = Math.Max(t.S(80), width - t.S(42)), h = Ui.Measure("Ag", t.BodyBold).Height;
            if (r.Chips.Count > 0) h += t.S(6) + ChipFlow.Height(t, r.Chips, inner);
            if (r.Fraction.HasValue) h += t.S(10) + t.S(6);
            if (!string.IsNullOrEmpty(r.Detail)) h += t.S(6) + Ui.WrappedHeight(r.Detail, t.Small, inner);
            return Math.Max(h, t.S(28));
        }

        private int RowsHeight(Theme t, int width)
        {
            // With no rows, room for one body line plus 10 is kept for the empty message.
            if (rows.Count == 0) return Ui.Measure("Ag", t.Body).Height + t.S(10);
            int total = 0;
            for (int i = 0; i < rows.Count; i++)
                total += RowH(t, rows[i], width) + (i < rows.Count - 1 ? t.S(22) : 0);
            return total;
        }

        public override int Measure(Theme t, int width)
        {
            return RowsHeight(t, width) + FactsGap(t) + FactsTable.Measure(t, facts, width);
        }

        public override void Paint(Graphics g, Theme t, int x, int y, int width)
        {
            // Facts are painted first because their position comes from RowsHeight, while the row
            // loop below moves y.
            if (facts.Count > 0)
            {
                // A rule separates the drive rows from the facts below them.
                int factsY = y + RowsHeight(t, width) + FactsGap(t);
                using (Pen rule = new Pen(Palette.Track, 1)) g.DrawLine(rule, x, factsY - t.S(12), x + width, factsY - t.S(12));
                FactsTable.Paint(g, t, facts, x, factsY, width);
            }
            // The empty message is drawn only after the facts, so the facts still appear when
            // there are no drives.
            if (rows.Count == 0) { Ui.TextFit(g, emptyText ?? "No drives reported.", t.Body, Palette.Muted, x, y + t.S(4), width); return; }

            int textX = x + t.S(42), inner = Math.Max(t.S(80), width - t.S(42));
            for (int i = 0; i < rows.Count; i++)
            {
                DriveRow row = rows[i];
                int rowH = RowH(t, row, width);

                Draw.GlyphIcon(g, t, Glyphs.HardDrive, row.Tone, new RectangleF(x, y + t.F(1), t.F(28), t.F(28)));
                int ty = y + t.S(3);
                // The value is measured first so the name can be fitted into what is left, minus a
                // 12 gap. The value is then right-aligned on the inner edge.
                int valW = string.IsNullOrEmpty(row.Value) ? 0 : Ui.Measure(row.Value, t.BodyBold).Width;
                Ui.TextFit(g, row.Name, t.BodyBold, Palette.Text, textX, ty, inner - (valW > 0 ? valW + t.S(12) : 0));
                if (valW > 0)
                    Ui.TextAt(g, row.Value, t.BodyBold,
                        (row.Tone == Tone.Bad || row.Tone == Tone.Warn) ? Palette.Ink(row.Tone) : Palette.Text,
                        textX + inner - valW, ty);
                ty += Ui.Measure("Ag", t.BodyBold).Height;

                if (row.Chips.Count > 0) { ty += t.S(6); ChipFlow.Paint(g, t, row.Chips, textX, ty, inner); ty += ChipFlow.Height(t, row.Chips, inner); }
                if (row.Fraction.HasValue)
                {
                    ty += t.S(10);
                    // A neutral row's bar is indigo rather than the neutral palette colour.
                    Color fill = row.Tone == Tone.Neutral ? Palette.Indigo : Palette.Of(row.Tone);
                    Ui.Bar(g, new RectangleF(textX, ty, inner, t.F(6)), row.Fraction.Value, fill, Palette.Track);
                    ty += t.S(6);
                }

                if (!string.IsNullOrEmpty(row.Detail))
                {
                    ty += t.S(6);
                    int detailH = Ui.WrappedHeight(row.Detail, t.Small, inner);
                    Ui.Wrapped(g, row.Detail, t.Small, Palette.Muted, new Rectangle(textX, ty, inner, detailH));
                }

                // Advances by RowH, not by ty, so a row raised to the 28 minimum takes the same
                // space it was measured with.
                y += rowH;
                if (i < rows.Count - 1)
                {
                    using (Pen rule = new Pen(Palette.Track, 1)) g.DrawLine(rule, textX, y + t.S(11), x + width, y + t.S(11));
                    y += t.S(22);
                }
            }
        }
    }

    /// <summary>Wraps chips across rows so they never widen the panel.</summary>
    internal static class ChipFlow
    {
        /// <summary>
        /// Greedy wrap: a chip starts a new row when it would pass the width and the row already
        /// holds a chip, so an over-wide chip sits alone on its own row. used counts the gap after
        /// each chip. For width 100, gap 6 and three 40-wide chips, used goes 46, then 92, then
        /// 92+40 &gt; 100 wraps, giving two rows: 2 chip heights + 6.
        /// </summary>
        public static int Height(Theme t, IList<KeyValuePair<string, Tone>> chips, int width)
        {
            if (chips.Count == 0) return 0;
            int rows = 1, used = 0, gap = t.S(6);
            foreach (var c in chips)
            {
                int w = Ui.ChipWidth(t, c.Key);
                if (used > 0 && used + w > width) { rows++; used = 0; }
                used += w + gap;
            }
            return rows * Ui.ChipHeight(t) + (rows - 1) * gap;
        }

        /// <summary>
        /// Applies the same wrap test as Height, so the painted rows match the measured ones; x is
        /// relative to left.
        /// </summary>
        public static void Paint(Graphics g, Theme t, IList<KeyValuePair<string, Tone>> chips, int left, int top, int width)
        {
            int x = 0, cy = top, gap = t.S(6);
            foreach (var c in chips)
            {
                int w = Ui.ChipWidth(t, c.Key);
                if (x > 0 && x + w > width) { x = 0; cy += Ui.ChipHeight(t) + gap; }
                Ui.Chip(g, t, c.Key, c.Value, left + x, cy);
                x += w + gap;
            }
        }
    }

    /// <summary>Glyph icons on a tinted disc; inline button-row flow layout.</summary>
    internal static class Draw
    {
        public static void GlyphIcon(Graphics g, Theme t, string glyph, Tone tone, RectangleF icon)
        {
            // Neutral is shown as Info for the disc and the glyph. The fallback status icon, used
            // when there is no glyph or no icon font, gets the original tone.
            Tone shownTone = tone == Tone.Neutral ? Tone.Info : tone;
            if (string.IsNullOrEmpty(glyph) || t.Icons == null) { Ui.StatusIcon(g, tone, icon); return; }

            Ui.Dot(g, Palette.Soft(shownTone), icon.X + icon.Width / 2f, icon.Y + icon.Height / 2f, icon.Width / 2f);
            Size s = Ui.Measure(glyph, t.Icons);
            // The glyph is centred on the disc from its measured size, then nudged down by 1.
            Ui.TextAt(g, glyph, t.Icons, Palette.Ink(shownTone),
                      (int)(icon.X + (icon.Width - s.Width) / 2f),
                      (int)(icon.Y + (icon.Height - s.Height) / 2f + t.F(1)));
        }

        /// <summary>Flow-layout buttons, wrapping to a new row when the panel is narrow; pass
        /// <c>apply=false</c> to only measure. Uses each button's actual Width.</summary>
        public static int FlowButtons(IList<FlatButton> buttons, int left, int top, int width, int gap, bool apply)
        {
            // Returns the height used from top. A button wraps when it is not first on its line
            // and would pass the right edge, and a line is as tall as its tallest button. For
            // width 200, gap 8 and two 32-tall buttons 120 and 100 wide, the second wraps to top +
            // 40, so the result is 72.
            if (buttons.Count == 0) return 0;
            int x = left, y = top, lineH = 0;
            foreach (FlatButton b in buttons)
            {
                if (x > left && x + b.Width > left + width) { x = left; y += lineH + gap; lineH = 0; }
                if (apply) b.Location = new Point(x, y);
                x += b.Width + gap;
                lineH = Math.Max(lineH, b.Height);
            }
            return y + lineH - top;
        }
    }

    /// <summary>The verdict card: the answer with its reason and actions on the left, the numbered
    /// steps on the right, divided by a rule; stacked when the card is narrow.</summary>
    internal sealed class VerdictCard : CardBase
    {
        /// <summary>
        /// Replaced together by Set; Accent follows tone, with Neutral shown as Info.
        /// </summary>
        private string headline, reason;
        private Tone tone = Tone.Info;
        private readonly List<FlatButton> buttons = new List<FlatButton>();
        private readonly List<Rec> steps = new List<Rec>();

        public string StepsTitle { get; set; }

        public VerdictCard(Theme t) : base(t) { }

        /// <summary>
        /// Replaces the content and removes and disposes every action button, so actions for the
        /// new verdict must be added after this call.
        /// </summary>
        public void Set(Tone newTone, string newHeadline, string newReason, IEnumerable<Rec> newSteps)
        {
            tone = newTone; headline = newHeadline; reason = newReason;
            steps.Clear();
            if (newSteps != null) steps.AddRange(newSteps);
            Accent = Palette.Of(tone == Tone.Neutral ? Tone.Info : tone);
            foreach (FlatButton b in buttons) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            LayoutChildren();
            Invalidate();
        }

        public FlatButton AddAction(string text, ButtonKind kind, string glyph, Action onClick)
        {
            FlatButton b = new FlatButton(T, text, kind, glyph);
            // A null onClick is allowed; the click then does nothing.
            b.Click += (sender, e) => { if (onClick != null) onClick(); };
            AddButton(b);
            buttons.Add(b);
            // Re-lays out after each add so the new button is placed at once.
            LayoutChildren();
            return b;
        }

        /// <summary>Two columns only when there are steps and the card is wide enough; otherwise
        /// the layout falls back to stacked.</summary>
        private bool TwoColumns(int width) { return steps.Count > 0 && width >= T.S(860); }

        private int LeftX { get { return Pad + T.S(8); } }

        private void Columns(int width, out int leftW, out int rightX, out int rightW)
        {
            // Two columns give the left 45% of the inner width and a 36 gutter, with the right
            // taking the rest. For example, with Pad 20 and width 1000: LeftX 28, inner 952, leftW
            // 428, rightX 492, rightW 488. Stacked, both columns share the same origin and width.
            int inner = width - LeftX - Pad;
            if (TwoColumns(width))
            {
                leftW = (int)(inner * 0.45);
                rightX = LeftX + leftW + T.S(36);
                rightW = width - Pad - rightX;
            }
            else { leftW = inner; rightX = LeftX; rightW = inner; }
        }

        private int IconSize { get { return T.S(46); } }

        // The headline wraps beside the badge; the header is as tall as the taller of the two.
        private int HeaderHeight(int leftW)
        {
            // Headline text sits beside the badge with a 14 gap; its height is the label line,
            // plus 2, plus the wrapped headline.
            int textW = leftW - IconSize - T.S(14);
            int textH = Ui.Measure("A", T.Label).Height + T.S(2) + Ui.WrappedHeight(headline, T.Big, textW);
            return Math.Max(IconSize, textH);
        }

        private int LeftTextHeight(int leftW)
        {
            int h = HeaderHeight(leftW);
            if (!string.IsNullOrEmpty(reason)) h += T.S(12) + Ui.WrappedHeight(reason, T.Body, leftW);
            return h;
        }

        private int StepTextW(int rightW) { return rightW - T.S(36); }

        /// <summary>One step is its headline plus its impact tag.</summary>
        private int StepHeight(Rec r, int rightW)
        {
            int inner = StepTextW(rightW);
            int h = Ui.WrappedHeight(r.Short ?? r.Heading, T.BodyBold, inner);
            // The chip's height is added only when the impact has a label; PaintContent uses the
            // same null test.
            if (Advisor.ImpactLabel(r.Impact) != null) h += T.S(5) + Ui.ChipHeight(T);
            return Math.Max(T.S(26), h);
        }

        private int StepsHeight(int rightW)
        {
            if (steps.Count == 0) return 0;
            // Room for the title line plus 10 before the first step.
            int total = Ui.Measure("A", T.Label).Height + T.S(10);
            for (int i = 0; i < steps.Count; i++) total += StepHeight(steps[i], rightW) + (i < steps.Count - 1 ? T.S(14) : 0);
            return total;
        }

        public override int MeasureHeight(int width)
        {
            int leftW, rightX, rightW;
            Columns(width, out leftW, out rightX, out rightW);
            int left = LeftTextHeight(leftW);
            // Measure-only pass with the left-column width; the origin does not matter because
            // only the height is returned.
            int actions = Draw.FlowButtons(buttons, 0, 0, leftW, T.S(8), false);

            if (TwoColumns(width))
            {
                int leftStack = left + (actions > 0 ? T.S(18) + actions : 0);
                int rightStack = StepsHeight(rightW);
                // The taller column decides; Pad above and below, plus 2.
                return Pad + Math.Max(leftStack, rightStack) + Pad + T.S(2);
            }

            // Stacked: the steps come before the actions.
            int h = left;
            if (steps.Count > 0) h += T.S(20) + StepsHeight(rightW);
            if (actions > 0) h += T.S(18) + actions;
            return Pad + h + Pad + T.S(2);
        }

        /// <summary>Share the button-flow arithmetic between measure and layout, so a wrapped row is
        /// measured to exactly where it is placed.</summary>
        protected override void LayoutChildren()
        {
            int leftW, rightX, rightW;
            Columns(Width, out leftW, out rightX, out rightW);
            // Buttons take the card's theme and surface colour again on every layout.
            foreach (FlatButton b in buttons) { b.SetTheme(T); b.BackColor = Surface; }
            // Mirrors MeasureHeight: left text plus 18, and in stacked mode the steps block plus
            // 20 before the buttons.
            int actionsY = Pad + LeftTextHeight(leftW) + T.S(18);
            if (!TwoColumns(Width) && steps.Count > 0) actionsY += T.S(20) + StepsHeight(rightW);
            Draw.FlowButtons(buttons, LeftX, actionsY, leftW, T.S(8), true);
        }

        protected override void PaintContent(Graphics g)
        {
            int leftW, rightX, rightW;
            Columns(Width, out leftW, out rightX, out rightW);
            Color ink = Palette.Ink(tone == Tone.Neutral ? Tone.Info : tone);

            // Left column: the disc sits on the same top as the headline it answers, and the
            // headline wraps within its own column.
            int x = LeftX, y = Pad;
            RectangleF icon = new RectangleF(x, y + T.F(2), IconSize, IconSize);
            Ui.Dot(g, Palette.Soft(tone == Tone.Neutral ? Tone.Info : tone), icon.X + icon.Width / 2f, icon.Y + icon.Height / 2f, icon.Width / 2f);
            // The status icon is inset 9 from each side of the 46 disc.
            Ui.StatusIcon(g, tone == Tone.Neutral ? Tone.Info : tone, new RectangleF(icon.X + T.F(9), icon.Y + T.F(9), icon.Width - T.F(18), icon.Height - T.F(18)));

            int textX = x + IconSize + T.S(14), textW = leftW - IconSize - T.S(14);
            Ui.TextFit(g, "OUR VERDICT", T.Label, Palette.Muted, textX, y, textW);
            int headlineY = y + Ui.Measure("A", T.Label).Height + T.S(2);
            int hH = Ui.WrappedHeight(headline, T.Big, textW);
            Ui.Wrapped(g, headline, T.Big, ink, new Rectangle(textX, headlineY, textW, hH));

            y += HeaderHeight(leftW);
            if (!string.IsNullOrEmpty(reason))
            {
                y += T.S(12);
                int rH = Ui.WrappedHeight(reason, T.Body, leftW);
                Ui.Wrapped(g, reason, T.Body, Palette.Text, new Rectangle(x, y, leftW, rH));
                y += rH;
            }
            // With no steps, TwoColumns is false, so nothing is drawn on the right.
            if (steps.Count == 0) return;

            int ry;
            if (TwoColumns(Width))
            {
                // In two columns, the steps start at the card top and the divider runs through the
                // middle of the 36 gutter.
                ry = Pad;
                using (Pen divider = new Pen(Palette.Track, 1))
                    g.DrawLine(divider, rightX - T.S(18), Pad, rightX - T.S(18), Height - Pad);
            }
            else ry = y + T.S(20);

            Ui.TextFit(g, (StepsTitle ?? "What to do").ToUpperInvariant(), T.Label, Palette.Muted, rightX, ry, rightW);
            ry += Ui.Measure("A", T.Label).Height + T.S(10);
            for (int i = 0; i < steps.Count; i++)
            {
                Rec r = steps[i];
                int sH = StepHeight(r, rightW);
                RectangleF badge = new RectangleF(rightX, ry, T.F(24), T.F(24));
                // The badge colour comes from the impact's tone, with Neutral shown as Info.
                Tone it = Advisor.ImpactTone(r.Impact);
                if (it == Tone.Neutral) it = Tone.Info;
                Ui.Dot(g, Palette.Soft(it), badge.X + badge.Width / 2f, badge.Y + badge.Height / 2f, badge.Width / 2f);
                string num = (i + 1).ToString();
                Size ns = Ui.Measure(num, T.SmallBold);
                Ui.TextAt(g, num, T.SmallBold, Palette.Ink(it), (int)(badge.X + (badge.Width - ns.Width) / 2), (int)(badge.Y + (badge.Height - ns.Height) / 2));

                int tx = rightX + T.S(36), inner = StepTextW(rightW);
                string head = r.Short ?? r.Heading;
                int hh = Ui.WrappedHeight(head, T.BodyBold, inner);
                Ui.Wrapped(g, head, T.BodyBold, Palette.Text, new Rectangle(tx, ry + T.S(2), inner, hh));
                string impact = Advisor.ImpactLabel(r.Impact);
                // The chip goes 5 below the wrapped headline, the same spacing StepHeight allows
                // for.
                if (impact != null) Ui.Chip(g, T, impact, Advisor.ImpactTone(r.Impact), tx, ry + T.S(2) + hh + T.S(5));
                // Advances by StepHeight, so the 26 minimum holds, plus the same 14 gap that
                // StepsHeight counts.
                ry += sH + T.S(14);
            }
        }
    }
}
