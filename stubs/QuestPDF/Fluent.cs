// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Element = new();

    public void Spacing(float value) => Element.Spacing = value;
    public IContainer Item() => new Slot().With(Element.Items.Add);
}

public sealed class RowDescriptor
{
    internal readonly RowElement Element = new();

    public IContainer RelativeItem(float size = 1) => new Slot().With(s => Element.Items.Add((s, size, true)));
    public IContainer ConstantItem(float size) => new Slot().With(s => Element.Items.Add((s, size, false)));
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly TableElement Table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

    public void ConstantColumn(float width) => Table.Columns.Add((width, false));
    public void RelativeColumn(float width = 1) => Table.Columns.Add((width, true));
}

// Receives the header cells, which repeat at the top of every page the table spans.
public sealed class TableCellDescriptor
{
    internal readonly TableElement Table;

    internal TableCellDescriptor(TableElement table) => Table = table;

    public ITableCellContainer Cell() => new TableCell().With(Table.HeaderCells.Add);
}

public sealed class TableDescriptor
{
    internal readonly TableElement Element = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Element));
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element));
    public ITableCellContainer Cell() => new TableCell().With(Element.Cells.Add);
}

public sealed class LineDescriptor
{
    internal readonly LineElement Element;

    internal LineDescriptor(LineElement element) => Element = element;

    public LineDescriptor LineColor(string color) => this.With(_ => Element.Color = color);
}

public sealed class ImageDescriptor
{
    internal readonly ImageElement Element;

    internal ImageDescriptor(ImageElement element) => Element = element;

    // Scales the image to fit both the width and the height of its space.
    public ImageDescriptor FitArea() => this.With(_ => Element.FitArea = true);
}

// Builds a text block of several spans, including page-number placeholders.
public sealed class TextDescriptor
{
    internal readonly TextElement Element = new();

    public TextSpanDescriptor Span(string? text) => new TextSpanDescriptor(text ?? "", SpanKind.Plain).With(Element.Spans.Add);
    public TextSpanDescriptor CurrentPageNumber() => new TextSpanDescriptor("", SpanKind.PageNumber).With(Element.Spans.Add);
    public TextSpanDescriptor TotalPages() => new TextSpanDescriptor("", SpanKind.TotalPages).With(Element.Spans.Add);
}

// One run of text with its own style, which overrides the inherited default style.
public sealed class TextSpanDescriptor
{
    internal readonly string Content;
    internal readonly SpanKind Kind;
    internal TextStyle Style = TextStyle.Empty;

    internal TextSpanDescriptor(string content, SpanKind kind)
    {
        Content = content;
        Kind = kind;
    }

    public TextSpanDescriptor FontSize(float size) => this.With(s => s.Style = Style.FontSize(size));
    public TextSpanDescriptor FontFamily(string family) => this.With(s => s.Style = Style.FontFamily(family));
    public TextSpanDescriptor FontColor(string color) => this.With(s => s.Style = Style.FontColor(color));
    public TextSpanDescriptor Bold() => this.With(s => s.Style = Style.Bold());
    public TextSpanDescriptor SemiBold() => this.With(s => s.Style = Style.SemiBold());
}

public static class ContainerExtensions
{
    // Applies a change to a value and returns it, for one-line builders.
    internal static T With<T>(this T value, Action<T> change)
    {
        change(value);
        return value;
    }

    private static T Add<T>(IContainer container, T element) where T : Element =>
        element.With(e => ((Slot)container).Child = e);

    // Chained calls of one kind, e.g. PaddingTop().PaddingBottom(), share one element.
    private static T Reuse<T>(IContainer container) where T : Slot, new() =>
        container is T same && same.Child == null ? same : Add(container, new T());

    // Structure

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler) => Add(c, new ColumnDescriptor().With(handler).Element);
    public static void Row(this IContainer c, Action<RowDescriptor> handler) => Add(c, new RowDescriptor().With(handler).Element);
    public static void Table(this IContainer c, Action<TableDescriptor> handler) => Add(c, new TableDescriptor().With(handler).Element);
    public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);
    public static IContainer Element(this IContainer c, Func<IContainer, IContainer> handler) => handler(c);

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, int columns) =>
        cell.With(_ => ((TableCell)cell).Span = columns);

    // Spacing, size and alignment

    private static IContainer Pad(IContainer c, float left, float top, float right, float bottom) =>
        Reuse<PaddingElement>(c).With(p => { p.Left += left; p.Top += top; p.Right += right; p.Bottom += bottom; });

    public static IContainer Padding(this IContainer c, float value) => Pad(c, value, value, value, value);
    public static IContainer PaddingVertical(this IContainer c, float value) => Pad(c, 0, value, 0, value);
    public static IContainer PaddingHorizontal(this IContainer c, float value) => Pad(c, value, 0, value, 0);
    public static IContainer PaddingTop(this IContainer c, float value) => Pad(c, 0, value, 0, 0);
    public static IContainer PaddingBottom(this IContainer c, float value) => Pad(c, 0, 0, 0, value);
    public static IContainer PaddingLeft(this IContainer c, float value) => Pad(c, value, 0, 0, 0);
    public static IContainer PaddingRight(this IContainer c, float value) => Pad(c, 0, 0, value, 0);

    public static IContainer Width(this IContainer c, float value) => Reuse<SizeElement>(c).With(s => s.FixedWidth = value);
    public static IContainer Height(this IContainer c, float value) => Reuse<SizeElement>(c).With(s => s.FixedHeight = value);

    public static IContainer AlignCenter(this IContainer c) => Reuse<AlignElement>(c).With(a => a.Horizontal = 0.5f);
    public static IContainer AlignRight(this IContainer c) => Reuse<AlignElement>(c).With(a => a.Horizontal = 1);
    public static IContainer AlignMiddle(this IContainer c) => Reuse<AlignElement>(c).With(a => a.Vertical = 0.5f);

    // Decoration

    private static IContainer Border(IContainer c, float left, float top, float right, float bottom) =>
        Reuse<BorderElement>(c).With(b =>
        {
            b.Left = Math.Max(b.Left, left);
            b.Top = Math.Max(b.Top, top);
            b.Right = Math.Max(b.Right, right);
            b.Bottom = Math.Max(b.Bottom, bottom);
        });

    public static IContainer Border(this IContainer c, float value) => Border(c, value, value, value, value);
    public static IContainer BorderTop(this IContainer c, float value) => Border(c, 0, value, 0, 0);
    public static IContainer BorderBottom(this IContainer c, float value) => Border(c, 0, 0, 0, value);

    // Colours the border set just before it.
    public static IContainer BorderColor(this IContainer c, string color) => Reuse<BorderElement>(c).With(b => b.Color = color);

    public static IContainer Background(this IContainer c, string color) => Add(c, new BackgroundElement { Color = color });

    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> handler) =>
        Add(c, new StyleElement { Change = handler });

    // Content

    public static LineDescriptor LineHorizontal(this IContainer c, float thickness) =>
        new(Add(c, new LineElement { Thickness = thickness }));

    public static ImageDescriptor Image(this IContainer c, byte[] imageData) => new(Add(c, new ImageElement(imageData)));

    public static TextSpanDescriptor Text(this IContainer c, string? text) => new TextDescriptor().With(t => Add(c, t.Element)).Span(text);

    public static void Text(this IContainer c, Action<TextDescriptor> handler) => Add(c, new TextDescriptor().With(handler).Element);
}
