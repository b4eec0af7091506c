// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

// A document description. GeneratePdf builds the layout tree from the compose action and
// renders it twice: the first pass counts the pages, the second draws with the total known.
public sealed class Document
{
    private readonly Action<IDocumentContainer> _compose;

    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new Document(handler);

    public void GeneratePdf(string filePath)
    {
        SystemFontResolver.EnsureInstalled();
        int totalPages;
        using (var firstPass = Render(0))
            totalPages = firstPass.PageCount;
        using var pdf = Render(totalPages);
        pdf.Save(filePath);
    }

    private PdfDocument Render(int totalPages)
    {
        // Elements keep their pagination state, so each pass works on a freshly built tree.
        var container = new DocumentContainer();
        _compose(container);
        var pdf = new PdfDocument();
        var ctx = new RenderContext { TotalPages = totalPages };
        foreach (var page in container.Pages)
            page.Render(pdf, ctx);
        return pdf;
    }

    private sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new();

        public void Page(Action<PageDescriptor> handler) => Pages.Add(new PageDescriptor().With(handler));
    }
}

// One page set: its size, margin, default text style and the three page slots.
public sealed class PageDescriptor
{
    private const int MaxPages = 10000;

    private PageSize _size = PageSizes.A4;
    private float _margin;
    private Func<TextStyle, TextStyle>? _style;
    private readonly Slot _header = new();
    private readonly Slot _content = new();
    private readonly Slot _footer = new();

    public void Size(PageSize size) => _size = size;
    public void Margin(float value) => _margin = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => _style = handler;

    public IContainer Header() => _header;
    public IContainer Content() => _content;
    public IContainer Footer() => _footer;

    // Adds pages until the content is fully drawn. Header and footer are drawn whole on every
    // page, and the content gets the height between them.
    internal void Render(PdfDocument pdf, RenderContext ctx)
    {
        TextStyle style = _style?.Invoke(TextStyle.Empty) ?? TextStyle.Empty;
        float width = _size.Width - 2 * _margin, height = _size.Height - 2 * _margin;

        for (int count = 0; count < MaxPages; count++)
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(_size.Width);
            page.Height = XUnit.FromPoint(_size.Height);
            using var g = XGraphics.FromPdfPage(page);
            ctx.Graphics = g;
            ctx.PageNumber = pdf.PageCount;
            ctx.Style = style;

            // Header and footer are never split: what does not fit is cut.
            ctx.Force = true;
            float headerHeight = Math.Min(height, _header.Measure(ctx, width, height).Height);
            float footerHeight = Math.Min(height - headerHeight, _footer.Measure(ctx, width, height).Height);
            _header.Draw(ctx, _margin, _margin, width, headerHeight);
            _footer.Draw(ctx, _margin, _margin + height - footerHeight, width, footerHeight);

            // The content is forced only when nothing of it would fit on an empty page, so
            // every page makes progress.
            float contentHeight = height - headerHeight - footerHeight;
            ctx.Force = false;
            var plan = _content.Measure(ctx, width, contentHeight);
            if (plan.Kind == Fit.Wrap)
            {
                ctx.Force = true;
                plan = _content.Measure(ctx, width, contentHeight);
            }
            _content.Draw(ctx, _margin, _margin + headerHeight, width, contentHeight);
            if (plan.Kind == Fit.Full)
                return;
        }
        throw new InvalidOperationException("The document content does not end after " + MaxPages + " pages.");
    }
}
