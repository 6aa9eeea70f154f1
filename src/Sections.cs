/*
 * Lays out a topic card that combines a Section with a plan and a notes box. A Section is any
 * block that can measure and paint itself at a given width. The plan is a list of Rec findings,
 * each with an icon, text, chips and an optional action button, and the notes box is shaded. The
 * card shows two columns, section on the left and plan on the right, or stacks the plan under the
 * section. Geometry, PlanTop and Block are the only sources of positions, and MeasureHeight,
 * LayoutChildren and PaintContent all go through them, so the reserved height, the placed buttons
 * and the painted text line up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanmeLio.Kit;

namespace LanmeLio.Upgrade
{
    /// <summary>
    /// The card reserves the height Measure returns and later calls Paint at the same width, so the
    /// two have to agree.
    /// </summary>
    internal abstract class Section
    {
        public abstract int Measure(Theme t, int width);
        public abstract void Paint(Graphics g, Theme t, int x, int y, int width);
    }

    // SetContent hands the section, the findings and the notes over as one
    // unit - the three are never set apart from each other.
    internal sealed class TopicCard : CardBase
    {
        /// <summary>
        /// Given in unscaled units and always passed through T.S before use.
        /// </summary>
        const int BlockGap = 22;
        Section section;
        /// <summary>
        /// buttons runs parallel to recs: index i holds the button for recs[i], or null when that
        /// rec has no action, so Block and LayoutChildren can look up a button by rec index.
        /// </summary>
        readonly List<Rec> recs = new List<Rec>();
        readonly List<FlatButton> buttons = new List<FlatButton>();
        readonly List<string> notes = new List<string>();

        public TopicCard(Theme t, string title) : base(t)
        {
            Title = title;
            Span = 12;
        }

        public Action<Rec> OnAction { get; set; }
        public string NotesTitle { get; set; }

        public void SetContent(Section newSection, IEnumerable<Rec> list, IEnumerable<string> notesList)
        {
            section = newSection;
            recs.Clear();
            if (list != null) recs.AddRange(list);
            notes.Clear();
            if (notesList != null) notes.AddRange(notesList);
            // Old buttons are removed from Controls and disposed before new ones are built, so
            // repeated SetContent calls do not pile up controls.
            foreach (FlatButton b in buttons)
            {
                if (b != null)
                {
                    Controls.Remove(b);
                    b.Dispose();
                }
            }
            buttons.Clear();
            bool primary = false;
            foreach (Rec r in recs)
            {
                // A rec gets a button only when it has both ActionText and Url; otherwise a null
                // placeholder keeps the indexes aligned.
                if (String.IsNullOrEmpty(r.ActionText) || String.IsNullOrEmpty(r.Url))
                {
                    buttons.Add(null);
                    continue;
                }
                // Among recs that have a button, only the first non-optional one with High or
                // Medium impact gets the primary style, and all others are secondary: buttons for
                // Low, High, High come out secondary, primary, secondary.
                bool strong = !primary && !r.Optional
                    && (r.Impact == Impact.High || r.Impact == Impact.Medium);
                if (strong) primary = true;
                FlatButton b = new FlatButton(T, r.ActionText,
                    strong ? ButtonKind.Primary : ButtonKind.Secondary, r.ActionGlyph);
                b.Compact = true;
                Rec captured = r;
                // OnAction is read when the button is clicked, so it can be set or changed after
                // SetContent.
                b.Click += delegate { if (OnAction != null) OnAction(captured); };
                AddButton(b);
                buttons.Add(b);
            }
            // The new buttons are placed and the card repainted at once, because block heights and
            // positions depend on the new recs.
            LayoutChildren();
            Invalidate();
        }

        // Under ~900pt the section stacks above the plan instead of sitting
        // beside it.
        bool TwoColumns(int width)
        {
            // Notes alone never give two columns; a section that has only notes beside it stacks.
            return section != null && recs.Count > 0 && width >= T.S(900);
        }

        void Geometry(int width, out int sx, out int sw, out int px, out int pw)
        {
            int content = Math.Max(10, width - Pad * 2);
            sx = Pad;
            if (TwoColumns(width))
            {
                // The section takes 40% of the content width, an S(44) gutter follows, and the
                // plan gets the rest but at least S(120). If Pad were 20 and S(n) returned n,
                // width 1040 would give content 1000, sw 400, px 464 and pw 556.
                sw = (int)(content * 0.40);
                px = Pad + sw + T.S(44);
                pw = Math.Max(T.S(120), (width - Pad) - px);
            }
            else
            {
                // When stacked, the section and the plan both span the full content width from the
                // left padding.
                sw = content;
                px = Pad;
                pw = content;
            }
        }

        int SectionHeight(int sw)
        {
            return section == null ? 0 : section.Measure(T, sw);
        }

        // The plan's first row: beside the section when there is one, below
        // it when the two have to stack. Everything that places a plan block
        // asks here, so clicks and paint can never disagree.
        int PlanTop(int width)
        {
            int sx, sw, px, pw;
            Geometry(width, out sx, out sw, out px, out pw);
            int y = Pad + TitleHeight;
            if (section != null && !TwoColumns(width) && (recs.Count > 0 || notes.Count > 0))
            {
                // Leaves an S(44) gap under the section; PaintContent draws the horizontal rule
                // S(22) into it, halfway down.
                y += SectionHeight(sw) + T.S(44);
            }
            return y;
        }

        int IconSize { get { return T.S(28); } }
        int TextOffset { get { return IconSize + T.S(14); } }

        List<KeyValuePair<string, Tone>> ChipsOf(Rec r)
        {
            List<KeyValuePair<string, Tone>> chips = new List<KeyValuePair<string, Tone>>();
            // The impact label comes first when ImpactLabel returns one. A fresh list is built
            // each call, so the rec's own Chips stay unchanged.
            string prefix = Advisor.ImpactLabel(r.Impact);
            if (prefix != null) chips.Add(new KeyValuePair<string, Tone>(prefix, Advisor.ImpactTone(r.Impact)));
            chips.AddRange(r.Chips);
            return chips;
        }

        /// <summary>
        /// Adds up the kicker line, heading, chips, detail and button in the same order and with
        /// the same gaps that PaintContent draws them. buttonTop is the button's offset from the
        /// block top, or -1 when there is no button. The result is at least IconSize, so the icon
        /// never overflows a short block.
        /// </summary>
        int Block(int i, int pw, out int buttonTop)
        {
            Rec r = recs[i];
            int textW = Math.Max(T.S(100), pw - TextOffset);
            int h = 0;
            if (!String.IsNullOrEmpty(r.Kicker)) h += Ui.Measure("A", T.Label).Height + T.S(4);
            h += Ui.WrappedHeight(r.Heading, T.BodyBold, textW);
            List<KeyValuePair<string, Tone>> chips = ChipsOf(r);
            if (chips.Count > 0) h += T.S(7) + ChipFlow.Height(T, chips, textW);
            if (!String.IsNullOrEmpty(r.Detail)) h += T.S(6) + Ui.WrappedHeight(r.Detail, T.Small, textW);
            buttonTop = -1;
            FlatButton b = i < buttons.Count ? buttons[i] : null;
            if (b != null)
            {
                h += T.S(10);
                buttonTop = h;
                h += b.Height;
            }
            return Math.Max(h, IconSize);
        }

        int NotesHeight(int pw)
        {
            if (notes.Count == 0) return 0;
            int w = pw - T.S(28);
            // S(12) of top padding, the title line, S(6), each note plus S(5), then S(8) at the
            // bottom. Text width leaves S(14) on each side, matching tcX and tcW in PaintContent.
            int h = T.S(12) + Ui.Measure("A", T.Label).Height + T.S(6);
            foreach (string n in notes) h += Ui.WrappedHeight(n, T.Small, w) + T.S(5);
            return h + T.S(8);
        }

        int PlanHeight(int pw)
        {
            int h = 0;
            for (int i = 0; i < recs.Count; i++)
            {
                int ignored;
                // Gaps go only between blocks, not after the last one.
                h += Block(i, pw, out ignored) + (i < recs.Count - 1 ? T.S(BlockGap) : 0);
            }
            // S(18) separates the notes from the blocks only when there are recs above them.
            if (notes.Count > 0) h += (recs.Count > 0 ? T.S(18) : 0) + NotesHeight(pw);
            return h;
        }

        public override int MeasureHeight(int width)
        {
            int sx, sw, px, pw;
            Geometry(width, out sx, out sw, out px, out pw);
            int plan = PlanHeight(pw);
            if (TwoColumns(width))
            {
                // In two columns the section and the plan sit side by side under the title, so the
                // taller one sets the height.
                return Pad + TitleHeight + Math.Max(SectionHeight(sw), plan) + Pad;
            }
            // With no recs and no notes there is no plan, so the height is just the full-width
            // section.
            if (recs.Count == 0 && notes.Count == 0)
            {
                return Pad + TitleHeight + SectionHeight(sw) + Pad;
            }
            return PlanTop(width) + plan + Pad;
        }

        protected override void LayoutChildren()
        {
            int sx, sw, px, pw;
            Geometry(Width, out sx, out sw, out px, out pw);
            int y = PlanTop(Width);
            for (int i = 0; i < recs.Count; i++)
            {
                // Walks the blocks with the same heights and gaps that PaintContent uses, so each
                // button lands at its block's buttonTop, aligned with the text column.
                int buttonTop, h = Block(i, pw, out buttonTop);
                FlatButton b = i < buttons.Count ? buttons[i] : null;
                if (b != null)
                {
                    // Theme, compact mode and background are reapplied on every layout, so the
                    // buttons pick up the card's current theme and surface colour.
                    b.SetTheme(T);
                    b.Compact = true;
                    b.BackColor = Surface;
                    b.Location = new Point(px + TextOffset, y + buttonTop);
                }
                y += h + T.S(BlockGap);
            }
        }

        protected override void PaintContent(Graphics g)
        {
            int sx, sw, px, pw;
            Geometry(Width, out sx, out sw, out px, out pw);
            int top = Pad + TitleHeight;
            if (section != null)
            {
                section.Paint(g, T, sx, top, sw);
                using (Pen rule = new Pen(Palette.Track, 1))
                {
                    if (TwoColumns(Width))
                    {
                        // The vertical rule sits in the middle of the S(44) gutter and runs down
                        // to the bottom padding.
                        g.DrawLine(rule, px - T.S(22), top, px - T.S(22), Height - Pad);
                    }
                    else if (recs.Count > 0 || notes.Count > 0)
                    {
                        // When stacked, the rule is drawn only if a plan follows the section.
                        int ruleY = top + SectionHeight(sw) + T.S(22);
                        g.DrawLine(rule, Pad, ruleY, Width - Pad, ruleY);
                    }
                }
            }
            int y = PlanTop(Width);
            int textW = Math.Max(T.S(100), pw - TextOffset);
            for (int i = 0; i < recs.Count; i++)
            {
                Rec r = recs[i];
                int buttonTop, h = Block(i, pw, out buttonTop);
                Draw.GlyphIcon(g, T, r.Glyph, r.Tone,
                    new RectangleF(px, y + T.F(1), IconSize, IconSize));
                int textX = px + TextOffset;
                int curY = y;
                if (!String.IsNullOrEmpty(r.Kicker))
                {
                    // The kicker is drawn upper-case and fitted to one line of textW, then
                    // advances by the same line height that Block counts.
                    Ui.TextFit(g, r.Kicker.ToUpperInvariant(), T.Label, Palette.Muted, textX, curY, textW);
                    curY += Ui.Measure("A", T.Label).Height + T.S(4);
                }
                int hh = Ui.WrappedHeight(r.Heading, T.BodyBold, textW);
                Ui.Wrapped(g, r.Heading, T.BodyBold, Palette.Text,
                    new Rectangle(textX, curY, textW, hh));
                curY += hh;
                List<KeyValuePair<string, Tone>> chips = ChipsOf(r);
                if (chips.Count > 0)
                {
                    curY += T.S(7);
                    ChipFlow.Paint(g, T, chips, textX, curY, textW);
                    curY += ChipFlow.Height(T, chips, textW);
                }
                if (!String.IsNullOrEmpty(r.Detail))
                {
                    curY += T.S(6);
                    int dh = Ui.WrappedHeight(r.Detail, T.Small, textW);
                    Ui.Wrapped(g, r.Detail, T.Small, Palette.Muted,
                        new Rectangle(textX, curY, textW, dh));
                }
                y += h;
                if (i < recs.Count - 1)
                {
                    using (Pen tick = new Pen(Palette.Track, 1))
                    {
                        // The separator sits halfway through the gap between blocks and starts at
                        // the text column, so it does not cross the icons.
                        g.DrawLine(tick, textX, y + T.S(BlockGap) / 2, px + pw, y + T.S(BlockGap) / 2);
                    }
                    y += T.S(BlockGap);
                }
            }
            if (notes.Count > 0)
            {
                if (recs.Count > 0) y += T.S(18);
                int nh = NotesHeight(pw);
                // Shaded box across the plan width, as tall as NotesHeight computed.
                Ui.Fill(g, Palette.GreySoft, new RectangleF(px, y, pw, nh), T.F(8));
                int tcX = px + T.S(14);
                int tcW = pw - T.S(28);
                int curY = y + T.S(12);
                // Without a NotesTitle the heading reads "Before you buy", in upper case like the
                // kickers.
                Ui.TextFit(g, (NotesTitle ?? "Before you buy").ToUpperInvariant(), T.Label, Palette.Muted, tcX, curY, tcW);
                curY += Ui.Measure("A", T.Label).Height + T.S(6);
                foreach (string n in notes)
                {
                    int hh = Ui.WrappedHeight(n, T.Small, tcW);
                    Ui.Wrapped(g, n, T.Small, Palette.Text,
                        new Rectangle(tcX, curY, tcW, hh));
                    curY += hh + T.S(5);
                }
            }
        }
    }

    /// <summary>
    /// Holds a SlotKind and three text lines for one tile; nothing in this class lays the tile out
    /// or paints it.
    /// </summary>
    internal sealed class SlotTile
    {
        public SlotKind Kind { get; set; }
        public string Top { get; set; }
        public string Big { get; set; }
        public string Line { get; set; }
    }
}
