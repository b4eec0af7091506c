// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;
using Piece = (string Text, PdfSharp.Drawing.XFont Font, PdfSharp.Drawing.XBrush Brush, float Width, float TrimmedWidth);

namespace QuestPDF.Elements;

internal enum SpanKind { Plain, PageNumber, TotalPages }

// Spans word-wrapped to the width; a text taller than the space splits between lines.
internal sealed class TextElement : Element
{
    private static readonly Regex Words = new(@"\S*\s*", RegexOptions.Compiled);
    public readonly List<Fluent.TextSpanDescriptor> Spans = new();
    private int _firstLine;

    private sealed class Line
    {
        public readonly List<Piece> Pieces = new();
        public float Width, Height, Ascent;

        // The width without the trailing spaces of the last word.
        public float VisibleWidth => Pieces.Count == 0 ? 0 : Width - Pieces[Pieces.Count - 1].Width + Pieces[Pieces.Count - 1].TrimmedWidth;

        public void Fit(XFont font)
        {
            Height = Math.Max(Height, (float)font.GetHeight());
            Ascent = Math.Max(Ascent, (float)(font.Metrics.Ascent * font.Size / font.Metrics.UnitsPerEm));
        }
    }

    private List<Line> Lines(RenderContext ctx, float maxWidth)
    {
        var g = ctx.Graphics;
        var lines = new List<Line> { new Line() };
        foreach (var span in Spans)
        {
            var style = span.Style.Over(ctx.Style);
            var font = ctx.Font(style);
            var brush = ctx.Brush(style.Color);
            string text = span.Kind == SpanKind.PageNumber ? ctx.PageNumber.ToString()
                : span.Kind == SpanKind.TotalPages ? ctx.TotalPages.ToString()
                : span.Content;
            string[] paragraphs = text.Replace("\r\n", "\n").Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0) lines.Add(new Line());
                lines[lines.Count - 1].Fit(font);
                foreach (Match word in Words.Matches(paragraphs[p]))
                {
                    if (word.Length == 0) continue;
                    Piece piece = (word.Value, font, brush, (float)g.MeasureString(word.Value, font).Width,
                        (float)g.MeasureString(word.Value.TrimEnd(), font).Width);
                    var line = lines[lines.Count - 1];
                    if (line.Pieces.Count > 0 && line.Width + piece.TrimmedWidth > maxWidth + Eps)
                    {
                        lines.Add(line = new Line());
                        line.Fit(font);
                    }
                    line.Pieces.Add(piece);
                    line.Width += piece.Width;
                }
            }
        }
        return lines;
    }

    // How many lines from the first undrawn one fit, with their width and height.
    private (int Count, float Width, float Height, List<Line> Lines) Fitting(RenderContext ctx, float width, float height)
    {
        var lines = Lines(ctx, width);
        if (_firstLine >= lines.Count) _firstLine = 0;
        int count = 0;
        float w = 0, h = 0;
        for (int i = _firstLine; i < lines.Count; i++)
        {
            if (h + lines[i].Height > height + Eps && !(ctx.Force && count == 0)) break;
            h += lines[i].Height;
            w = Math.Max(w, lines[i].VisibleWidth);
            count++;
        }
        return (count, w, h, lines);
    }

    public override Plan Measure(RenderContext ctx, float width, float height)
    {
        var (count, w, h, lines) = Fitting(ctx, width, height);
        if (count == 0) return Plan.Wrap;
        return new Plan(_firstLine + count == lines.Count ? Fit.Full : Fit.Partial, w, h);
    }

    public override void Draw(RenderContext ctx, float x, float y, float width, float height)
    {
        var (count, _, _, lines) = Fitting(ctx, width, height);
        for (int i = _firstLine; i < _firstLine + count; i++)
        {
            float cx = x + Math.Max(0, width - lines[i].VisibleWidth) * ctx.TextAlign, baseline = y + lines[i].Ascent;
            foreach (var piece in lines[i].Pieces)
            {
                ctx.Graphics.DrawString(piece.Text, piece.Font, piece.Brush, cx, baseline);
                cx += piece.Width;
            }
            y += lines[i].Height;
        }
        _firstLine = _firstLine + count >= lines.Count ? 0 : _firstLine + count;
    }
}
