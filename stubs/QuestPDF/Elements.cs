// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;
using TableRow = System.Collections.Generic.List<(QuestPDF.Elements.TableCell Cell, int Column)>;

namespace QuestPDF.Elements;

// Drawing state of one page, shared by all elements while the page is laid out.
internal sealed class RenderContext
{
    private readonly Dictionary<(string, float, bool), XFont> _fonts = new();
    private readonly Dictionary<string, XBrush> _brushes = new();

    public XGraphics Graphics = null!;
    public int PageNumber, TotalPages;
    // The default text style in effect below the current element.
    public TextStyle Style = TextStyle.Empty;
    // Where text lines sit inside their block: 0 left, 0.5 centre, 1 right.
    public float TextAlign;
    // Set when the first thing on a page does not fit: it is then cut instead of moved on.
    public bool Force;

    public XFont Font(TextStyle style)
    {
        var key = (style.Family ?? "Arial", style.ResolvedSize, style.IsBold);
        if (!_fonts.TryGetValue(key, out var font))
            _fonts[key] = font = new XFont(key.Item1, key.Item2, style.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        return font;
    }

    // A solid brush for "#RRGGBB".
    public XBrush Brush(string? hex)
    {
        hex ??= "#000000";
        if (!_brushes.TryGetValue(hex, out var brush))
        {
            int v = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            _brushes[hex] = brush = new XSolidBrush(XColor.FromArgb((v >> 16) & 255, (v >> 8) & 255, v & 255));
        }
        return brush;
    }
}

internal enum Fit { Wrap, Partial, Full }

// What an element would draw in the offered space: nothing, a part, or all of it.
internal readonly struct Plan
{
    public readonly Fit Kind;
    public readonly float Width, Height;

    public Plan(Fit kind, float width, float height) => (Kind, Width, Height) = (kind, width, height);

    public static readonly Plan Wrap = new(Fit.Wrap, 0, 0);
}

// A layout node. Measure does not change state; Draw draws what fits in the same space and
// remembers where to go on next page. A fully drawn element starts over, so header and
// footer can be drawn on every page.
internal abstract class Element
{
    protected const float Eps = 0.01f;

    public abstract Plan Measure(RenderContext ctx, float width, float height);
    public abstract void Draw(RenderContext ctx, float x, float y, float width, float height);

    // Left edges of constant and relative tracks, plus the right edge of the last one.
    protected static float[] Edges(IList<(float Size, bool Relative)> tracks, float width)
    {
        float constant = tracks.Where(t => !t.Relative).Sum(t => t.Size);
        float relative = tracks.Where(t => t.Relative).Sum(t => t.Size);
        float unit = relative > 0 ? Math.Max(0, width - constant) / relative : 0;
        var edges = new float[tracks.Count + 1];
        for (int i = 0; i < tracks.Count; i++)
            edges[i + 1] = edges[i] + (tracks[i].Relative ? tracks[i].Size * unit : tracks[i].Size);
        return edges;
    }
}

// An element with one child; plain slots pass layout through, subclasses decorate it.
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

// Places the child at its measured size; 0 = left/top, 0.5 = centre, 1 = right/bottom.
internal sealed class AlignElement : Slot
{
    public float? Horizontal, Vertical;

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var p = base.Measure(ctx, width, height);
        float w = Horizontal == null ? width : Math.Min(width, p.Width);
        float h = Vertical == null ? height : Math.Min(height, p.Height);
        float align = ctx.TextAlign;
        ctx.TextAlign = Horizontal ?? align;
        base.Draw(ctx, x + (width - w) * (Horizontal ?? 0), y + (height - h) * (Vertical ?? 0), w, h);
        ctx.TextAlign = align;
    }
}

// A fixed width and/or height. Content taller than a fixed height is cut.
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
        return p.Kind == Fit.Wrap ? p : new Plan(p.Kind, w, p.Height);
    }

    public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
        base.Draw(ctx, x, y, Math.Min(FixedWidth ?? width, width), Math.Min(FixedHeight ?? height, height));
}

// Border lines centred on the edges of the space; they take no layout space.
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

// Applies a change to the default text style for everything below it.
internal sealed class StyleElement : Slot
{
    public Func<TextStyle, TextStyle> Change = s => s;

    private T Styled<T>(RenderContext ctx, Func<T> action)
    {
        var saved = ctx.Style;
        ctx.Style = Change(saved);
        try { return action(); }
        finally { ctx.Style = saved; }
    }

    public override Plan Measure(RenderContext ctx, float width, float height) =>
        Styled(ctx, () => base.Measure(ctx, width, height));

    public override void Draw(RenderContext ctx, float x, float y, float width, float height) =>
        Styled(ctx, () => { base.Draw(ctx, x, y, width, height); return 0; });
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

// An image scaled to the width, or with FitArea to both width and height.
internal sealed class ImageElement : Element
{
    private readonly byte[] _data;
    private XImage? _image;
    public bool FitArea;

    public ImageElement(byte[] data) => _data = data;

    private XImage Image => _image ??= XImage.FromStream(new MemoryStream(_data));

    private (float W, float H) Size(RenderContext ctx, float width, float height)
    {
        float ratio = (float)Image.PixelHeight / Math.Max(1, Image.PixelWidth);
        return (FitArea || ctx.Force) && width * ratio > height
            ? (Math.Max(0, height) / ratio, Math.Max(0, height))
            : (width, width * ratio);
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

// Items stacked with spacing; the page breaks between items or inside one that splits.
internal sealed class ColumnElement : Element
{
    public readonly List<Slot> Items = new();
    public float Spacing;
    private int _next;

    public override Plan Measure(RenderContext ctx, float width, float height) => Layout(ctx, false, 0, 0, width, height);

    public override void Draw(RenderContext ctx, float x, float y, float width, float height) => Layout(ctx, true, x, y, width, height);

    private Plan Layout(RenderContext ctx, bool draw, float x, float y, float width, float height)
    {
        bool force = ctx.Force;
        float used = 0, maxWidth = 0;
        var kind = Fit.Full;
        int i = _next;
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

// Items side by side, stretched to the row height. A row never splits between pages.
internal sealed class RowElement : Element
{
    public readonly List<(Slot Slot, float Size, bool Relative)> Items = new();

    private float[] ItemEdges(float width) => Edges(Items.Select(i => (i.Size, i.Relative)).ToList(), width);

    public override Plan Measure(RenderContext ctx, float width, float height)
    {
        var edges = ItemEdges(width);
        float h = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var p = Items[i].Slot.Measure(ctx, edges[i + 1] - edges[i], height);
            if (p.Kind != Fit.Full && !ctx.Force) return Plan.Wrap;
            h = Math.Max(h, p.Height);
        }
        return new Plan(Fit.Full, Items.Any(i => i.Relative) ? width : Math.Min(width, edges[Items.Count]), Math.Min(h, height));
    }

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var edges = ItemEdges(width);
        for (int i = 0; i < Items.Count; i++)
            Items[i].Slot.Draw(ctx, x + edges[i], y, edges[i + 1] - edges[i], height);
    }
}

// Cells placed left to right into rows of the defined columns. Rows never split; the page
// breaks between rows and the header rows repeat at the top of each page.
internal sealed class TableElement : Element
{
    public readonly List<(float Size, bool Relative)> Columns = new();
    public readonly List<TableCell> HeaderCells = new();
    public readonly List<TableCell> Cells = new();
    private List<TableRow>? _headerRows, _rows;
    private int _next;

    private List<TableRow> Place(List<TableCell> cells)
    {
        var rows = new List<TableRow>();
        int column = Columns.Count;
        foreach (var cell in cells)
        {
            cell.Span = Math.Max(1, Math.Min(cell.Span, Columns.Count));
            if (column + cell.Span > Columns.Count)
            {
                rows.Add(new TableRow());
                column = 0;
            }
            rows[rows.Count - 1].Add((cell, column));
            column += cell.Span;
        }
        return rows;
    }

    // The row height, or -1 when a cell does not fit whole.
    private static float RowHeight(RenderContext ctx, TableRow row, float[] edges, float height)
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
        var edges = Edges(Columns, width);
        var placed = new List<(TableRow Row, float Height)>();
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
            if (h < 0) break;
            placed.Add((_rows[i], h));
            used += h;
        }
        ctx.Force = force;
        if (i == _next && _rows.Count > 0)
            return Plan.Wrap;

        var kind = i == _rows.Count ? Fit.Full : Fit.Partial;
        if (draw)
        {
            float align = ctx.TextAlign;
            ctx.TextAlign = 0;
            foreach (var (row, h) in placed)
            {
                foreach (var (cell, column) in row)
                    cell.Draw(ctx, x + edges[column], y, edges[column + cell.Span] - edges[column], h);
                y += h;
            }
            ctx.TextAlign = align;
            _next = kind == Fit.Full ? 0 : i;
        }
        return new Plan(kind, width, used);
    }
}
