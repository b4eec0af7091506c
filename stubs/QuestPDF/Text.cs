// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    /// <summary>Builds a text block of several spans, including page-number placeholders.</summary>
    public sealed class TextDescriptor
    {
        internal readonly Elements.TextElement Element = new Elements.TextElement();

        public TextSpanDescriptor Span(string? text) => Element.Add(new TextSpanDescriptor(text ?? "", Elements.SpanKind.Plain));
        public TextSpanDescriptor CurrentPageNumber() => Element.Add(new TextSpanDescriptor("", Elements.SpanKind.PageNumber));
        public TextSpanDescriptor TotalPages() => Element.Add(new TextSpanDescriptor("", Elements.SpanKind.TotalPages));
    }

    /// <summary>One run of text and its own style, which overrides the inherited default style.</summary>
    public sealed class TextSpanDescriptor
    {
        internal readonly string Content;
        internal readonly Elements.SpanKind Kind;
        internal TextStyle Style = TextStyle.Empty;

        internal TextSpanDescriptor(string content, Elements.SpanKind kind)
        {
            Content = content;
            Kind = kind;
        }

        public TextSpanDescriptor FontSize(float size) { Style = Style.FontSize(size); return this; }
        public TextSpanDescriptor FontFamily(string family) { Style = Style.FontFamily(family); return this; }
        public TextSpanDescriptor FontColor(string color) { Style = Style.FontColor(color); return this; }
        public TextSpanDescriptor Bold() { Style = Style.Bold(); return this; }
        public TextSpanDescriptor SemiBold() { Style = Style.SemiBold(); return this; }
    }
}

namespace QuestPDF.Elements
{
    internal enum SpanKind { Plain, PageNumber, TotalPages }

    /// <summary>Spans word-wrapped to the width; a text taller than the space splits between lines.</summary>
    internal sealed class TextElement : Element
    {
        private static readonly Regex Words = new Regex(@"\S*\s*", RegexOptions.Compiled);
        private readonly List<Fluent.TextSpanDescriptor> _spans = new List<Fluent.TextSpanDescriptor>();
        private int _firstLine;

        private sealed class Piece
        {
            public string Text = "";
            public XFont Font = null!;
            public XBrush Brush = null!;
            public float Width, TrimmedWidth;
        }

        private sealed class Line
        {
            public readonly List<Piece> Pieces = new List<Piece>();
            public float Width, Height, Ascent;

            /// <summary>The width without the trailing spaces of the last word.</summary>
            public float VisibleWidth => Pieces.Count == 0 ? 0 : Width - Pieces[Pieces.Count - 1].Width + Pieces[Pieces.Count - 1].TrimmedWidth;

            public void Fit(XFont font)
            {
                Height = Math.Max(Height, (float)font.GetHeight());
                Ascent = Math.Max(Ascent, (float)(font.Metrics.Ascent * font.Size / font.Metrics.UnitsPerEm));
            }
        }

        public Fluent.TextSpanDescriptor Add(Fluent.TextSpanDescriptor span)
        {
            _spans.Add(span);
            return span;
        }

        private List<Line> Lines(RenderContext ctx, float maxWidth)
        {
            var g = ctx.Graphics;
            var lines = new List<Line> { new Line() };
            foreach (var span in _spans)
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
                        var piece = new Piece
                        {
                            Text = word.Value,
                            Font = font,
                            Brush = brush,
                            Width = (float)g.MeasureString(word.Value, font).Width,
                            TrimmedWidth = (float)g.MeasureString(word.Value.TrimEnd(), font).Width,
                        };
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

        /// <summary>How many lines from the first undrawn one fit, with their width and height.</summary>
        private (int Count, float Width, float Height, List<Line> Lines) Fitting(RenderContext ctx, float width, float height)
        {
            var lines = Lines(ctx, width);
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
                float cx = x, baseline = y + lines[i].Ascent;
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
}
