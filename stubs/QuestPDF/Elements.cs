// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    /// <summary>Drawing state of one page, shared by all elements while a page is laid out.</summary>
    internal sealed class RenderContext
    {
        private readonly Dictionary<string, XFont> _fonts = new Dictionary<string, XFont>();
        private readonly Dictionary<string, XBrush> _brushes = new Dictionary<string, XBrush>();

        public XGraphics Graphics = null!;
        public int PageNumber;
        public int TotalPages;
        /// <summary>The default text style in effect for the element being laid out.</summary>
        public TextStyle Style = TextStyle.Empty;
        /// <summary>Set when the first thing on a page does not fit: it is then cut instead of wrapped.</summary>
        public bool Force;

        public XFont Font(TextStyle style)
        {
            string family = style.Family ?? "Arial";
            string key = family + "|" + style.ResolvedSize.ToString(CultureInfo.InvariantCulture) + "|" + style.IsBold;
            if (!_fonts.TryGetValue(key, out var font))
                _fonts[key] = font = new XFont(family, style.ResolvedSize, style.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            return font;
        }

        /// <summary>A solid brush for "#RRGGBB" or "#AARRGGBB".</summary>
        public XBrush Brush(string? hex)
        {
            hex ??= "#000000";
            if (!_brushes.TryGetValue(hex, out var brush))
            {
                uint v = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (hex.TrimStart('#').Length <= 6) v |= 0xFF000000;
                _brushes[hex] = brush = new XSolidBrush(XColor.FromArgb((int)(v >> 24), (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255));
            }
            return brush;
        }
    }

    internal enum Fit { Wrap, Partial, Full }

    /// <summary>What an element would draw in the offered space: nothing, a part, or all of it.</summary>
    internal readonly struct Plan
    {
        public readonly Fit Kind;
        public readonly float Width;
        public readonly float Height;

        public Plan(Fit kind, float width, float height)
        {
            Kind = kind;
            Width = width;
            Height = height;
        }

        public static readonly Plan Wrap = new Plan(Fit.Wrap, 0, 0);
    }

    /// <summary>
    /// A layout node. Measure must not change state; Draw draws what fits in the same space and
    /// remembers where to continue on the next page. A fully drawn element starts over, so header
    /// and footer can be drawn on every page.
    /// </summary>
    internal abstract class Element
    {
        protected const float Eps = 0.01f;

        public abstract Plan Measure(RenderContext ctx, float width, float height);
        public abstract void Draw(RenderContext ctx, float x, float y, float width, float height);
    }

    /// <summary>An element with one child; plain slots pass layout through, subclasses decorate it.</summary>
    internal class Slot : Element, IContainer
    {
        private Element? _child;

        public Element? Child
        {
            get => _child;
            set => _child = _child == null ? value : throw new InvalidOperationException("A container takes only one child.");
        }

        public override Plan Measure(RenderContext ctx, float width, float height) =>
            Child?.Measure(ctx, width, height) ?? new Plan(Fit.Full, 0, 0);

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
            Child?.Draw(ctx, x, y, width, height);
    }

    internal sealed class TableCell : Slot, ITableCellContainer
    {
        public int Span = 1;
    }

    internal sealed class PaddingElement : Slot
    {
        public float Left, Top, Right, Bottom;

        public override Plan Measure(RenderContext ctx, float width, float height)
        {
            float inner = height - Top - Bottom;
            if (inner < 0 && !ctx.Force)
                return Plan.Wrap;
            var p = base.Measure(ctx, Math.Max(0, width - Left - Right), Math.Max(0, inner));
            return p.Kind == Fit.Wrap ? p : new Plan(p.Kind, p.Width + Left + Right, p.Height + Top + Bottom);
        }

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
            base.Draw(ctx, x + Left, y + Top, Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
    }

    /// <summary>Places the child at its measured size; 0 = left/top, 0.5 = centre, 1 = right/bottom.</summary>
    internal sealed class AlignElement : Slot
    {
        public float? Horizontal, Vertical;

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            var p = base.Measure(ctx, width, height);
            float w = Horizontal == null ? width : Math.Min(width, p.Width);
            float h = Vertical == null ? height : Math.Min(height, p.Height);
            base.Draw(ctx, x + (width - w) * (Horizontal ?? 0), y + (height - h) * (Vertical ?? 0), w, h);
        }
    }

    /// <summary>A fixed width and/or height. Content larger than a fixed height is cut.</summary>
    internal sealed class SizeElement : Slot
    {
        public float? FixedWidth, FixedHeight;

        public override Plan Measure(RenderContext ctx, float width, float height)
        {
            if (FixedHeight > height + Eps && !ctx.Force)
                return Plan.Wrap;
            float w = Math.Min(FixedWidth ?? width, width), h = Math.Min(FixedHeight ?? height, height);
            var p = base.Measure(ctx, w, h);
            if (FixedHeight != null)
                return new Plan(Fit.Full, FixedWidth != null ? w : p.Width, h);
            return p.Kind == Fit.Wrap ? p : new Plan(p.Kind, FixedWidth != null ? w : p.Width, p.Height);
        }

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
            base.Draw(ctx, x, y, Math.Min(FixedWidth ?? width, width), Math.Min(FixedHeight ?? height, height));
    }

    /// <summary>Border lines centred on the edges of the space; they take no layout space.</summary>
    internal sealed class BorderElement : Slot
    {
        public float Left, Top, Right, Bottom;
        public string Color = "#000000";

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            base.Draw(ctx, x, y, width, height);
            var g = ctx.Graphics;
            var brush = ctx.Brush(Color);
            float x0 = x - Left / 2, w = width + (Left + Right) / 2;
            if (Top > 0) g.DrawRectangle(brush, x0, y - Top / 2, w, Top);
            if (Bottom > 0) g.DrawRectangle(brush, x0, y + height - Bottom / 2, w, Bottom);
            if (Left > 0) g.DrawRectangle(brush, x - Left / 2, y, Left, height);
            if (Right > 0) g.DrawRectangle(brush, x + width - Right / 2, y, Right, height);
        }
    }

    internal sealed class BackgroundElement : Slot
    {
        public string Color = "#FFFFFF";

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            ctx.Graphics.DrawRectangle(ctx.Brush(Color), x, y, width, height);
            base.Draw(ctx, x, y, width, height);
        }
    }

    /// <summary>Applies a change to the default text style for everything below it.</summary>
    internal sealed class StyleElement : Slot
    {
        public Func<TextStyle, TextStyle> Change = s => s;

        public override Plan Measure(RenderContext ctx, float width, float height)
        {
            var saved = ctx.Style;
            ctx.Style = Change(saved);
            try { return base.Measure(ctx, width, height); }
            finally { ctx.Style = saved; }
        }

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            var saved = ctx.Style;
            ctx.Style = Change(saved);
            try { base.Draw(ctx, x, y, width, height); }
            finally { ctx.Style = saved; }
        }
    }

    internal sealed class LineElement : Element
    {
        public float Thickness;
        public string Color = "#000000";

        public override Plan Measure(RenderContext ctx, float width, float height) =>
            Thickness > height + Eps && !ctx.Force ? Plan.Wrap : new Plan(Fit.Full, width, Thickness);

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
            ctx.Graphics.DrawRectangle(ctx.Brush(Color), x, y, width, Thickness);
    }

    /// <summary>An image scaled to the width, or with FitArea to fit both width and height.</summary>
    internal sealed class ImageElement : Element
    {
        private readonly byte[] _data;
        private XImage? _image;
        public bool FitArea;

        public ImageElement(byte[] data) => _data = data;

        private XImage Image => _image ??= XImage.FromStream(new MemoryStream(_data));

        private (float Width, float Height) Size(RenderContext ctx, float width, float height)
        {
            float ratio = (float)Image.PixelHeight / Math.Max(1, Image.PixelWidth);
            float w = width, h = width * ratio;
            if ((FitArea || ctx.Force) && h > height)
            {
                h = Math.Max(0, height);
                w = h / ratio;
            }
            return (w, h);
        }

        public override Plan Measure(RenderContext ctx, float width, float height)
        {
            var (w, h) = Size(ctx, width, height);
            return h > height + Eps ? Plan.Wrap : new Plan(Fit.Full, w, h);
        }

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            var (w, h) = Size(ctx, width, height);
            ctx.Graphics.DrawImage(Image, x, y, w, h);
        }
    }

    /// <summary>Items stacked vertically with spacing; the page breaks between items or inside one that can split.</summary>
    internal sealed class ColumnElement : Element
    {
        public readonly List<Slot> Items = new List<Slot>();
        public float Spacing;
        private int _next;

        public override Plan Measure(RenderContext ctx, float width, float height) => Layout(ctx, false, 0, 0, width, height);

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) => Layout(ctx, true, x, y, width, height);

        private Plan Layout(RenderContext ctx, bool draw, float x, float y, float width, float height)
        {
            bool force = ctx.Force;
            float used = 0, maxWidth = 0;
            int i = _next;
            var kind = Fit.Full;
            for (; i < Items.Count; i++)
            {
                float top = i == _next ? 0 : used + Spacing;
                ctx.Force = force && i == _next;   // only the first item on a page may be forced
                var p = Items[i].Measure(ctx, width, Math.Max(0, height - top));
                if (p.Kind == Fit.Wrap)
                {
                    kind = i == _next ? Fit.Wrap : Fit.Partial;
                    break;
                }
                // A split item gets the rest of the page, so it measures the same while drawing.
                if (draw)
                    Items[i].Draw(ctx, x, y + top, width, p.Kind == Fit.Full ? p.Height : Math.Max(0, height - top));
                used = top + p.Height;
                maxWidth = Math.Max(maxWidth, p.Width);
                if (p.Kind == Fit.Partial)
                {
                    kind = Fit.Partial;
                    break;
                }
            }
            ctx.Force = force;
            if (draw)
                _next = kind == Fit.Full ? 0 : i;
            return kind == Fit.Wrap ? Plan.Wrap : new Plan(kind, maxWidth, used);
        }
    }

    /// <summary>Items side by side, constant or relative widths, all stretched to the row height.</summary>
    internal sealed class RowElement : Element
    {
        public readonly List<(Slot Slot, float Size, bool Relative)> Items = new List<(Slot, float, bool)>();
        private bool[] _done = new bool[0];

        private float[] Widths(float width)
        {
            float constant = Items.Where(i => !i.Relative).Sum(i => i.Size);
            float relative = Items.Where(i => i.Relative).Sum(i => i.Size);
            float unit = relative > 0 ? Math.Max(0, width - constant) / relative : 0;
            return Items.Select(i => i.Relative ? i.Size * unit : i.Size).ToArray();
        }

        public override Plan Measure(RenderContext ctx, float width, float height)
        {
            if (_done.Length != Items.Count)
                _done = new bool[Items.Count];
            var widths = Widths(width);
            float h = 0;
            var kind = Fit.Full;
            for (int i = 0; i < Items.Count; i++)
            {
                if (_done[i]) continue;
                var p = Items[i].Slot.Measure(ctx, widths[i], height);
                if (p.Kind == Fit.Wrap) return Plan.Wrap;
                if (p.Kind == Fit.Partial) kind = Fit.Partial;
                h = Math.Max(h, p.Height);
            }
            float w = Items.Any(i => i.Relative) ? width : Math.Min(width, widths.Sum());
            return new Plan(kind, w, h);
        }

        public override void Draw(RenderContext ctx, float x, float y, float width, float height)
        {
            if (_done.Length != Items.Count)
                _done = new bool[Items.Count];
            var widths = Widths(width);
            for (int i = 0; i < Items.Count; i++)
            {
                if (!_done[i])
                {
                    // An item that finishes here is not drawn again on the next page.
                    _done[i] = Items[i].Slot.Measure(ctx, widths[i], height).Kind == Fit.Full;
                    Items[i].Slot.Draw(ctx, x, y, widths[i], height);
                }
                x += widths[i];
            }
            if (_done.All(d => d))
                _done = new bool[Items.Count];
        }
    }

    /// <summary>
    /// Cells placed left to right into rows of the defined columns. Rows never split; the page
    /// breaks between rows and the header rows repeat at the top of each page.
    /// </summary>
    internal sealed class TableElement : Element
    {
        public readonly List<(float Size, bool Relative)> Columns = new List<(float, bool)>();
        public readonly List<TableCell> HeaderCells = new List<TableCell>();
        public readonly List<TableCell> Cells = new List<TableCell>();
        private List<List<(TableCell Cell, int Column)>>? _headerRows, _rows;
        private int _next;

        private List<List<(TableCell, int)>> Place(List<TableCell> cells)
        {
            var rows = new List<List<(TableCell, int)>>();
            int column = Columns.Count;
            foreach (var cell in cells)
            {
                cell.Span = Math.Max(1, Math.Min(cell.Span, Columns.Count));
                if (column + cell.Span > Columns.Count)
                {
                    rows.Add(new List<(TableCell, int)>());
                    column = 0;
                }
                rows[rows.Count - 1].Add((cell, column));
                column += cell.Span;
            }
            return rows;
        }

        /// <summary>Left edges of the columns plus the right edge of the last one.</summary>
        private float[] Edges(float width)
        {
            float constant = Columns.Where(c => !c.Relative).Sum(c => c.Size);
            float relative = Columns.Where(c => c.Relative).Sum(c => c.Size);
            float unit = relative > 0 ? Math.Max(0, width - constant) / relative : 0;
            var edges = new float[Columns.Count + 1];
            for (int i = 0; i < Columns.Count; i++)
                edges[i + 1] = edges[i] + (Columns[i].Relative ? Columns[i].Size * unit : Columns[i].Size);
            return edges;
        }

        /// <summary>The row height, or -1 when a cell does not fit whole.</summary>
        private static float RowHeight(RenderContext ctx, List<(TableCell Cell, int Column)> row, float[] edges, float height)
        {
            float h = 0;
            foreach (var (cell, column) in row)
            {
                var p = cell.Measure(ctx, edges[column + cell.Span] - edges[column], Math.Max(0, height));
                if (p.Kind != Fit.Full && !ctx.Force) return -1;
                h = Math.Max(h, p.Height);
            }
            return h;
        }

        public override Plan Measure(RenderContext ctx, float width, float height) => Layout(ctx, false, 0, 0, width, height);

        public override void Draw(RenderContext ctx, float x, float y, float width, float height) => Layout(ctx, true, x, y, width, height);

        private Plan Layout(RenderContext ctx, bool draw, float x, float y, float width, float height)
        {
            _headerRows ??= Place(HeaderCells);
            _rows ??= Place(Cells);
            var edges = Edges(width);
            var placed = new List<(List<(TableCell Cell, int Column)> Row, float Height)>();
            float used = 0;
            bool force = ctx.Force;

            foreach (var row in _headerRows)
            {
                float h = RowHeight(ctx, row, edges, height - used);
                if (h < 0) return Plan.Wrap;
                placed.Add((row, h));
                used += h;
            }
            int i = _next;
            for (; i < _rows.Count; i++)
            {
                ctx.Force = force && i == _next;   // only the first row on a page may be forced
                float h = RowHeight(ctx, _rows[i], edges, height - used);
                if (h < 0 || (used + h > height + Eps && !ctx.Force)) break;
                placed.Add((_rows[i], h));
                used += h;
            }
            ctx.Force = force;
            if (i == _next && _rows.Count > 0)
                return Plan.Wrap;

            var kind = i == _rows.Count ? Fit.Full : Fit.Partial;
            if (draw)
            {
                foreach (var (row, h) in placed)
                {
                    foreach (var (cell, column) in row)
                        cell.Draw(ctx, x + edges[column], y, edges[column + cell.Span] - edges[column], h);
                    y += h;
                }
                _next = kind == Fit.Full ? 0 : i;
            }
            return new Plan(kind, width, used);
        }
    }
}
