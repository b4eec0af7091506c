// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

// A slot in the layout tree that takes one child; the Fluent extension methods fill it.
public interface IContainer { }

// A table cell slot; ColumnSpan applies to it.
public interface ITableCellContainer : IContainer { }

// Receives the page sets of a document.
public interface IDocumentContainer
{
    void Page(Action<PageDescriptor> handler);
}

// An immutable set of text properties. Unset properties are taken from the enclosing default
// style when the text is laid out.
public sealed class TextStyle
{
    internal static readonly TextStyle Empty = new();

    internal float? Size;
    internal string? Family;
    internal int? Weight;
    internal string? Color;

    internal float ResolvedSize => Size ?? 12;
    internal bool IsBold => (Weight ?? 400) >= 600;

    private TextStyle Change(Action<TextStyle> change)
    {
        var copy = (TextStyle)MemberwiseClone();
        change(copy);
        return copy;
    }

    public TextStyle FontSize(float size) => Change(s => s.Size = size);
    public TextStyle FontFamily(string family) => Change(s => s.Family = family);
    public TextStyle FontColor(string color) => Change(s => s.Color = color);
    public TextStyle Bold() => Change(s => s.Weight = 700);
    public TextStyle SemiBold() => Change(s => s.Weight = 600);

    // This style with its unset properties filled from the parent.
    internal TextStyle Over(TextStyle parent) => new TextStyle
    {
        Size = Size ?? parent.Size,
        Family = Family ?? parent.Family,
        Weight = Weight ?? parent.Weight,
        Color = Color ?? parent.Color,
    };
}
