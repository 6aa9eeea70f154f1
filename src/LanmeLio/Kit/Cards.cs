using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanmeLio.Upgrade;

namespace LanmeLio.Kit
{
    /// <summary>One label and value of a facts table; a tone other than Neutral colours the value.</summary>
    internal sealed class KvRow
    {
        public KvRow(string label, string value, Tone tone)
        {
            Label = label;
            Value = value;
            Tone = tone;
        }

        public string Label { get; private set; }
        public string Value { get; private set; }
        public Tone Tone { get; private set; }
    }

    /// <summary>A tinted one-line notice with a status icon and an optional action button on the right.</summary>
    internal sealed class NoticeCard : CardBase
    {
        Tone tone = Tone.Info;
        string text;
        FlatButton button;

        public NoticeCard(Theme t) : base(t) { }

        public void Set(Tone newTone, string newText, string actionText, Action action)
        {
            tone = newTone;
            text = newText;
            Surface = Palette.Soft(tone);
            if (button != null) { Controls.Remove(button); button.Dispose(); button = null; }
            if (actionText != null)
            {
                button = new FlatButton(T, actionText, ButtonKind.Secondary, null) { Compact = true };
                button.Click += delegate { if (action != null) action(); };
                AddButton(button);
            }
            LayoutChildren();
            Invalidate();
        }

        int IconSize { get { return T.S(22); } }
        int TextX { get { return Pad + IconSize + T.S(12); } }
        int TextW(int width) { return width - TextX - Pad - (button != null ? button.Width + T.S(16) : 0); }

        public override int MeasureHeight(int width)
        {
            int h = Math.Max(IconSize, Ui.WrappedHeight(text, T.Body, TextW(width)));
            if (button != null) h = Math.Max(h, button.Height);
            return T.S(14) * 2 + h;
        }

        protected override void LayoutChildren()
        {
            if (button != null) button.Location = new Point(Width - Pad - button.Width, (Height - button.Height) / 2);
        }

        protected override void PaintContent(Graphics g)
        {
            Ui.StatusIcon(g, tone, new RectangleF(Pad, (Height - IconSize) / 2f, IconSize, IconSize));
            int h = Ui.WrappedHeight(text, T.Body, TextW(Width));
            Ui.Wrapped(g, text, T.Body, Palette.Text, new Rectangle(TextX, (Height - h) / 2, TextW(Width), h));
        }
    }

    /// <summary>One figure with its label, unit and caption, and a bar when Fraction is set.</summary>
    internal sealed class StatCard : CardBase
    {
        string label, value, unit, caption;
        Tone tone;
        double? fraction;

        public StatCard(Theme t, string label) : base(t)
        {
            this.label = label;
            Span = 3;
        }

        public string Label { get { return label; } set { label = value; Invalidate(); } }
        public double? Fraction { get { return fraction; } set { fraction = value; Invalidate(); } }

        public void Set(string newValue, string newUnit, string newCaption, Tone newTone)
        {
            value = newValue; unit = newUnit; caption = newCaption; tone = newTone;
            Invalidate();
        }

        int Inner(int width) { return width - Pad * 2; }
        int UnitW { get { return string.IsNullOrEmpty(unit) ? 0 : Ui.Measure(unit, T.Body).Width + T.S(6); } }
        int ValueH(int width) { return Math.Max(Ui.Measure("A", T.Big).Height, Ui.WrappedHeight(value, T.Big, Inner(width) - UnitW)); }

        public override int MeasureHeight(int width)
        {
            int h = Ui.Measure("A", T.Label).Height + T.S(6) + ValueH(width);
            if (fraction.HasValue) h += T.S(10) + T.S(6);
            if (!string.IsNullOrEmpty(caption)) h += T.S(8) + Ui.WrappedHeight(caption, T.Small, Inner(width));
            return Pad * 2 + h;
        }

        protected override void PaintContent(Graphics g)
        {
            int x = Pad, y = Pad, inner = Inner(Width);
            Ui.TextFit(g, (label ?? "").ToUpperInvariant(), T.Label, Palette.Muted, x, y, inner);
            y += Ui.Measure("A", T.Label).Height + T.S(6);
            int vh = ValueH(Width);
            Ui.Wrapped(g, value, T.Big, tone == Tone.Neutral ? Palette.Text : Palette.Ink(tone), new Rectangle(x, y, inner - UnitW, vh));
            if (UnitW > 0)
            {
                int vw = Math.Min(Ui.Measure(value, T.Big).Width, inner - UnitW);
                int bigH = Ui.Measure("A", T.Big).Height, unitH = Ui.Measure("A", T.Body).Height;
                Ui.TextAt(g, unit, T.Body, Palette.Muted, x + vw + T.S(6), y + bigH - unitH - T.S(3));
            }
            y += vh;
            if (fraction.HasValue)
            {
                y += T.S(10);
                Ui.Bar(g, new RectangleF(x, y, inner, T.F(6)), fraction.Value, tone == Tone.Neutral ? Palette.Indigo : Palette.Of(tone), Palette.Track);
                y += T.S(6);
            }
            if (!string.IsNullOrEmpty(caption))
            {
                y += T.S(8);
                Ui.Wrapped(g, caption, T.Small, Palette.Muted, new Rectangle(x, y, inner, Ui.WrappedHeight(caption, T.Small, inner)));
            }
        }
    }

    /// <summary>One row of a check list: a status, a name with its value, chips, a detail and an
    /// optional action.</summary>
    internal sealed class Item
    {
        public Item(Tone tone, string name, string detail)
        {
            Tone = tone;
            Name = name;
            Detail = detail;
            Chips = new List<KeyValuePair<string, Tone>>();
        }

        public Tone Tone { get; private set; }
        public string Name { get; private set; }
        public string Detail { get; private set; }
        public string Value { get; set; }
        public List<KeyValuePair<string, Tone>> Chips { get; private set; }
        public string ActionText { get; private set; }
        public string ActionGlyph { get; private set; }
        public Action Action { get; private set; }

        public Item Chip(string text, Tone tone)
        {
            Chips.Add(new KeyValuePair<string, Tone>(text, tone));
            return this;
        }

        /// <summary>Puts a button on this row.</summary>
        public Item WithAction(string text, string glyph, Action action)
        {
            ActionText = text;
            ActionGlyph = glyph;
            Action = action;
            return this;
        }
    }

    /// <summary>A titled list of checks, one ruled row per item.</summary>
    internal sealed class CheckListCard : CardBase
    {
        readonly List<Item> items = new List<Item>();
        readonly List<FlatButton> buttons = new List<FlatButton>();

        public CheckListCard(Theme t, string title) : base(t) { Title = title; }

        public void SetItems(IEnumerable<Item> newItems)
        {
            items.Clear();
            items.AddRange(newItems);
            // Buttons stay index-aligned with the items: a row without an action holds null.
            foreach (FlatButton b in buttons) if (b != null) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            foreach (Item it in items)
            {
                FlatButton b = null;
                if (it.ActionText != null)
                {
                    b = new FlatButton(T, it.ActionText, ButtonKind.Link, it.ActionGlyph) { Compact = true };
                    Action action = it.Action;
                    b.Click += delegate { if (action != null) action(); };
                    AddButton(b);
                }
                buttons.Add(b);
            }
            LayoutChildren();
            Invalidate();
        }

        int IconSize { get { return T.S(22); } }
        int TextX { get { return Pad + IconSize + T.S(12); } }
        int Inner(int width) { return Math.Max(T.S(80), width - TextX - Pad); }

        /// <summary>The row's height; buttonTop is where its button sits below the row's top, or -1.</summary>
        int RowH(int i, int width, out int buttonTop)
        {
            Item it = items[i];
            int inner = Inner(width);
            int h = Ui.Measure("Ag", T.BodyBold).Height;
            if (it.Chips.Count > 0) h += T.S(6) + ChipFlow.Height(T, it.Chips, inner);
            if (!string.IsNullOrEmpty(it.Detail)) h += T.S(4) + Ui.WrappedHeight(it.Detail, T.Small, inner);
            buttonTop = -1;
            if (buttons[i] != null)
            {
                h += T.S(6);
                buttonTop = h;
                h += buttons[i].Height;
            }
            return Math.Max(h, IconSize);
        }

        public override int MeasureHeight(int width)
        {
            int h = Pad + TitleHeight, top;
            for (int i = 0; i < items.Count; i++) h += RowH(i, width, out top) + (i < items.Count - 1 ? T.S(24) : 0);
            return h + Pad;
        }

        protected override void LayoutChildren()
        {
            int y = Pad + TitleHeight, top;
            for (int i = 0; i < items.Count; i++)
            {
                int h = RowH(i, Width, out top);
                if (buttons[i] != null)
                {
                    buttons[i].BackColor = Surface;
                    // Link buttons carry their own padding, so they are pulled left to line up with the text.
                    buttons[i].Location = new Point(TextX - T.S(12), y + top);
                }
                y += h + T.S(24);
            }
        }

        protected override void PaintContent(Graphics g)
        {
            int y = Pad + TitleHeight, inner = Inner(Width), top;
            for (int i = 0; i < items.Count; i++)
            {
                Item it = items[i];
                int h = RowH(i, Width, out top);
                Ui.StatusIcon(g, it.Tone, new RectangleF(Pad, y, IconSize, IconSize));
                int ty = y;
                int valW = string.IsNullOrEmpty(it.Value) ? 0 : Ui.Measure(it.Value, T.BodyBold).Width;
                Ui.TextFit(g, it.Name, T.BodyBold, Palette.Text, TextX, ty, inner - (valW > 0 ? valW + T.S(12) : 0));
                if (valW > 0)
                    Ui.TextAt(g, it.Value, T.BodyBold, it.Tone == Tone.Neutral ? Palette.Text : Palette.Ink(it.Tone), TextX + inner - valW, ty);
                ty += Ui.Measure("Ag", T.BodyBold).Height;
                if (it.Chips.Count > 0)
                {
                    ty += T.S(6);
                    ChipFlow.Paint(g, T, it.Chips, TextX, ty, inner);
                    ty += ChipFlow.Height(T, it.Chips, inner);
                }
                if (!string.IsNullOrEmpty(it.Detail))
                {
                    ty += T.S(4);
                    Ui.Wrapped(g, it.Detail, T.Small, Palette.Muted, new Rectangle(TextX, ty, inner, Ui.WrappedHeight(it.Detail, T.Small, inner)));
                }
                y += h;
                if (i < items.Count - 1)
                {
                    using (Pen rule = new Pen(Palette.Track, 1)) g.DrawLine(rule, TextX, y + T.S(12), Width - Pad, y + T.S(12));
                    y += T.S(24);
                }
            }
        }
    }

    /// <summary>A titled facts table, split over two columns when allowed and wide enough.</summary>
    internal sealed class KeyValueCard : CardBase
    {
        readonly List<KvRow> rows = new List<KvRow>();

        public KeyValueCard(Theme t, string title) : base(t)
        {
            Title = title;
            AllowTwoColumns = true;
        }

        public bool AllowTwoColumns { get; set; }

        public void Clear() { rows.Clear(); Invalidate(); }

        /// <summary>A row with a null value is left out.</summary>
        public void Add(string label, string value) { Add(label, value, Tone.Neutral); }

        public void Add(string label, string value, Tone tone)
        {
            if (value == null) return;
            rows.Add(new KvRow(label, value, tone));
            Invalidate();
        }

        bool TwoColumns(int width) { return AllowTwoColumns && rows.Count > 1 && width >= T.S(700); }

        /// <summary>The column tables and their width: the first half of the rows on the left.</summary>
        List<List<KvRow>> Columns(int width, out int colW)
        {
            int inner = width - Pad * 2;
            if (!TwoColumns(width)) { colW = inner; return new List<List<KvRow>> { rows }; }
            colW = (inner - T.S(40)) / 2;
            int half = (rows.Count + 1) / 2;
            return new List<List<KvRow>> { rows.GetRange(0, half), rows.GetRange(half, rows.Count - half) };
        }

        public override int MeasureHeight(int width)
        {
            int colW, h = 0;
            foreach (List<KvRow> col in Columns(width, out colW)) h = Math.Max(h, FactsTable.Measure(T, col, colW));
            return Pad + TitleHeight + h + Pad;
        }

        protected override void PaintContent(Graphics g)
        {
            int colW, x = Pad;
            foreach (List<KvRow> col in Columns(Width, out colW))
            {
                FactsTable.Paint(g, T, col, x, Pad + TitleHeight, colW);
                x += colW + T.S(40);
            }
        }
    }

    /// <summary>A call to action: a title and text with one primary button on the right, which runs
    /// PrimaryAction.</summary>
    internal class CtaCard : CardBase
    {
        string text;
        FlatButton button;

        public CtaCard(Theme t) : base(t) { }

        public Action PrimaryAction { get; set; }

        /// <summary>A null glyph gives the shopping cart.</summary>
        public void Set(string title, string newText, string buttonText, string glyph)
        {
            Title = title;
            text = newText;
            if (button != null) { Controls.Remove(button); button.Dispose(); }
            button = new FlatButton(T, buttonText, ButtonKind.Primary, glyph ?? Glyphs.Cart);
            button.Click += delegate { if (PrimaryAction != null) PrimaryAction(); };
            AddButton(button);
            LayoutChildren();
            Invalidate();
        }

        int TextW(int width) { return width - Pad * 2 - (button != null ? button.Width + T.S(24) : 0); }

        public override int MeasureHeight(int width)
        {
            int h = TitleHeight + Ui.WrappedHeight(text, T.Body, TextW(width));
            return Pad * 2 + Math.Max(h, button != null ? button.Height : 0);
        }

        protected override void LayoutChildren()
        {
            if (button != null) button.Location = new Point(Width - Pad - button.Width, (Height - button.Height) / 2);
        }

        protected override void PaintContent(Graphics g)
        {
            int w = TextW(Width);
            Ui.Wrapped(g, text, T.Body, Palette.Muted, new Rectangle(Pad, Pad + TitleHeight, w, Ui.WrappedHeight(text, T.Body, w)));
        }
    }

    /// <summary>The closing card: the maker's other free tools, and a button that opens their page.</summary>
    internal sealed class ToolsCard : CtaCard
    {
        public ToolsCard(Theme t, IWin32Window owner) : base(t)
        {
            Set("More free tools from LanmeLio", "Small, free apps that check and explain other parts of your PC. No account, no ads.",
                "See all tools", Glyphs.Globe);
            PrimaryAction = () => Links.Open(owner, SiteLinks.Go("apps", null));
        }
    }

    /// <summary>A card that stands alone in the window: a status icon beside a title and a text,
    /// and its actions below.</summary>
    internal sealed class MessageCard : CardBase
    {
        readonly Tone tone;
        readonly string title, text;
        readonly List<FlatButton> buttons = new List<FlatButton>();

        public MessageCard(Theme t, Tone tone, string title, string text) : base(t)
        {
            this.tone = tone;
            this.title = title;
            this.text = text;
        }

        public FlatButton AddAction(string actionText, ButtonKind kind, string glyph, Action action)
        {
            FlatButton b = new FlatButton(T, actionText, kind, glyph);
            b.Click += delegate { if (action != null) action(); };
            AddButton(b);
            buttons.Add(b);
            // A card already on show grows to hold its buttons.
            if (Parent != null) Height = MeasureHeight(Width);
            LayoutChildren();
            return b;
        }

        int IconSize { get { return T.S(28); } }
        int TextX { get { return Pad + IconSize + T.S(14); } }
        int TextW(int width) { return width - TextX - Pad; }
        int TextTop { get { return Pad + Ui.Measure("A", T.BodyBold).Height + T.S(6); } }
        int TextBottom(int width) { return TextTop + Ui.WrappedHeight(text, T.Body, TextW(width)); }

        public override int MeasureHeight(int width)
        {
            int actions = Draw.FlowButtons(buttons, 0, 0, TextW(width), T.S(8), false);
            return Math.Max(TextBottom(width), Pad + IconSize) + (actions > 0 ? T.S(18) + actions : 0) + Pad;
        }

        protected override void LayoutChildren()
        {
            Draw.FlowButtons(buttons, TextX, TextBottom(Width) + T.S(18), TextW(Width), T.S(8), true);
        }

        protected override void PaintContent(Graphics g)
        {
            int w = TextW(Width);
            Ui.StatusIcon(g, tone, new RectangleF(Pad, Pad - T.F(3), IconSize, IconSize));
            Ui.TextFit(g, title, T.BodyBold, Palette.Text, TextX, Pad, w);
            Ui.Wrapped(g, text, T.Body, Palette.Muted, new Rectangle(TextX, TextTop, w, Ui.WrappedHeight(text, T.Body, w)));
        }
    }
}
