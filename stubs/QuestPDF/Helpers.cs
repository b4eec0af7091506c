// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;

namespace QuestPDF.Helpers;

// A page size in points (1/72 inch).
public sealed class PageSize
{
    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }
    public float Height { get; }

    // The same size with the long side horizontal.
    public PageSize Landscape() => new PageSize(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize A4 => new PageSize(595.28f, 841.89f);
}

// Hex colours from the Material palette, named as the reports use them.
public static class Colors
{
    public const string White = "#FFFFFF";

    public static class Blue
    {
        public const string Darken3 = "#1565C0";
    }

    public static class Grey
    {
        public const string Lighten5 = "#FAFAFA";
        public const string Lighten3 = "#EEEEEE";
        public const string Lighten2 = "#E0E0E0";
        public const string Darken1 = "#757575";
        public const string Darken2 = "#616161";
    }
}
