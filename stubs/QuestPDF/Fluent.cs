// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class ColumnDescriptor
    {
        internal readonly ColumnElement Element = new ColumnElement();

        public void Spacing(float value) => Element.Spacing = value;

        public IContainer Item()
        {
            var slot = new Slot();
            Element.Items.Add(slot);
            return slot;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly RowElement Element = new RowElement();

        public IContainer RelativeItem(float size = 1) => Add(size, true);
        public IContainer ConstantItem(float size) => Add(size, false);

        private IContainer Add(float size, bool relative)
        {
            var slot = new Slot();
            Element.Items.Add((slot, size, relative));
            return slot;
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly TableElement Table;

        internal TableColumnsDefinitionDescriptor(TableElement table) => Table = table;

        public void ConstantColumn(float width) => Table.Columns.Add((width, false));
        public void RelativeColumn(float width = 1) => Table.Columns.Add((width, true));
    }

    /// <summary>Receives the cells of the table header.</summary>
    public sealed class TableCellDescriptor
    {
        internal readonly TableElement Table;

        internal TableCellDescriptor(TableElement table) => Table = table;

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            Table.HeaderCells.Add(cell);
            return cell;
        }
    }

    public sealed class TableDescriptor
    {
        internal readonly TableElement Element = new TableElement();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
            handler(new TableColumnsDefinitionDescriptor(Element));

        /// <summary>Cells added here repeat at the top of every page the table spans.</summary>
        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element));

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            Element.Cells.Add(cell);
            return cell;
        }
    }

    public sealed class LineDescriptor
    {
        internal readonly LineElement Element;

        internal LineDescriptor(LineElement element) => Element = element;

        public LineDescriptor LineColor(string color)
        {
            Element.Color = color;
            return this;
        }
    }

    public sealed class ImageDescriptor
    {
        internal readonly ImageElement Element;

        internal ImageDescriptor(ImageElement element) => Element = element;

        /// <summary>Scales the image to fit both the width and the height of its space.</summary>
        public ImageDescriptor FitArea()
        {
            Element.FitArea = true;
            return this;
        }
    }

    public static class ContainerExtensions
    {
        private static T Add<T>(IContainer container, T element) where T : Element
        {
            ((Slot)container).Child = element;
            return element;
        }

        /// <summary>Chained calls of one kind (PaddingTop().PaddingBottom()) share one element.</summary>
        private static T Reuse<T>(IContainer container) where T : Slot, new() =>
            container is T same && same.Child == null ? same : Add(container, new T());

        // Structure

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var column = new ColumnDescriptor();
            handler(column);
            Add(container, column.Element);
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var row = new RowDescriptor();
            handler(row);
            Add(container, row.Element);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            Add(container, table.Element);
        }

        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, int columns)
        {
            ((TableCell)cell).Span = columns;
            return cell;
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        // Spacing and size

        private static IContainer Pad(IContainer container, float left, float top, float right, float bottom)
        {
            var p = Reuse<PaddingElement>(container);
            p.Left += left;
            p.Top += top;
            p.Right += right;
            p.Bottom += bottom;
            return p;
        }

        public static IContainer Padding(this IContainer c, float value) => Pad(c, value, value, value, value);
        public static IContainer PaddingVertical(this IContainer c, float value) => Pad(c, 0, value, 0, value);
        public static IContainer PaddingHorizontal(this IContainer c, float value) => Pad(c, value, 0, value, 0);
        public static IContainer PaddingTop(this IContainer c, float value) => Pad(c, 0, value, 0, 0);
        public static IContainer PaddingBottom(this IContainer c, float value) => Pad(c, 0, 0, 0, value);
        public static IContainer PaddingLeft(this IContainer c, float value) => Pad(c, value, 0, 0, 0);
        public static IContainer PaddingRight(this IContainer c, float value) => Pad(c, 0, 0, value, 0);

        public static IContainer Width(this IContainer c, float value)
        {
            var s = Reuse<SizeElement>(c);
            s.FixedWidth = value;
            return s;
        }

        public static IContainer Height(this IContainer c, float value)
        {
            var s = Reuse<SizeElement>(c);
            s.FixedHeight = value;
            return s;
        }

        // Alignment

        private static IContainer Align(IContainer container, float? horizontal, float? vertical)
        {
            var a = Reuse<AlignElement>(container);
            a.Horizontal = horizontal ?? a.Horizontal;
            a.Vertical = vertical ?? a.Vertical;
            return a;
        }

        public static IContainer AlignLeft(this IContainer c) => Align(c, 0f, null);
        public static IContainer AlignCenter(this IContainer c) => Align(c, 0.5f, null);
        public static IContainer AlignRight(this IContainer c) => Align(c, 1f, null);
        public static IContainer AlignMiddle(this IContainer c) => Align(c, null, 0.5f);

        // Decoration

        private static IContainer Border(IContainer container, float left, float top, float right, float bottom)
        {
            var b = Reuse<BorderElement>(container);
            b.Left = Math.Max(b.Left, left);
            b.Top = Math.Max(b.Top, top);
            b.Right = Math.Max(b.Right, right);
            b.Bottom = Math.Max(b.Bottom, bottom);
            return b;
        }

        public static IContainer Border(this IContainer c, float value) => Border(c, value, value, value, value);
        public static IContainer BorderTop(this IContainer c, float value) => Border(c, 0, value, 0, 0);
        public static IContainer BorderBottom(this IContainer c, float value) => Border(c, 0, 0, 0, value);

        /// <summary>Colours the border set just before it.</summary>
        public static IContainer BorderColor(this IContainer c, string color)
        {
            var b = Reuse<BorderElement>(c);
            b.Color = color;
            return b;
        }

        public static IContainer Background(this IContainer c, string color) =>
            Add(c, new BackgroundElement { Color = color });

        public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> handler) =>
            Add(c, new StyleElement { Change = handler });

        // Content

        public static LineDescriptor LineHorizontal(this IContainer c, float thickness) =>
            new LineDescriptor(Add(c, new LineElement { Thickness = thickness }));

        public static ImageDescriptor Image(this IContainer c, byte[] imageData) =>
            new ImageDescriptor(Add(c, new ImageElement(imageData)));

        public static TextSpanDescriptor Text(this IContainer c, string? text)
        {
            var descriptor = new TextDescriptor();
            Add(c, descriptor.Element);
            return descriptor.Span(text);
        }

        public static void Text(this IContainer c, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            Add(c, descriptor.Element);
        }
    }
}
