/*
 * Builds three PDF reports with QuestPDF and writes each one straight to the given file path. The
 * BOQ and RAB reports share one layout, in this order: a company header, a project info box, an
 * item table grouped by "Divisi" with a subtotal per group, a recap of totals, and two signature
 * blocks. The Kurva-S report is an A4 landscape page: System.Drawing draws a PNG chart of planned
 * and actual cumulative percentages, and the chart sits above a weekly table. Each public entry
 * point calls Document.Create and then GeneratePdf, and the private Compose methods fill the page
 * regions. Recap figures are printed as supplied by the data objects; table rows are read from
 * DataTables by column name.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RABProApp.Models;
using System;
using System.Data;
using System.Linq;

namespace RABProApp.Services
{
    public static class LaporanPdfService
    {
        /// <summary>
        /// Primary colour for the company name, the thick header rule, and the RAB and Kurva-S
        /// table headers. HeaderCellStyle for the BOQ table writes Colors.Blue.Darken3 directly, so
        /// changing this value does not recolour the BOQ table header.
        /// </summary>
        private static readonly string WarnaUtama = Colors.Blue.Darken3;

        // ============================================================
        // 1. LAPORAN BOQ
        // ============================================================
        public static void BuatLaporanBoq(string filePath, LaporanBoqData data)
        {
            // Document.Create only describes the document; layout and rendering happen when
            // GeneratePdf runs and writes filePath. Nothing here catches exceptions, so errors
            // such as an unwritable path reach the caller.
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    // A margin of 30 points on every side leaves a content width of about 535
                    // points on A4 portrait (595.28 - 60), which the table column ratios below
                    // share.
                    page.Margin(30);
                    page.DefaultTextStyle(x => x.FontSize(9).FontFamily("Segoe UI"));

                    // QuestPDF repeats the Header region on every page, while Content flows on and
                    // breaks across as many pages as the table needs.
                    page.Header().Element(c => ComposeHeader(c, data));
                    page.Content().Element(c => ComposeContent(c, data));

                    // The footer reads "Halaman X dari Y". TotalPages is filled in after layout,
                    // so it shows the final page count.
                    page.Footer().AlignCenter().Text(t =>
                    {
                        t.Span("Halaman ");
                        t.CurrentPageNumber();
                        t.Span(" dari ");
                        t.TotalPages();
                    });
                });
            }).GeneratePdf(filePath);
        }

        // ============================================================
        // 2. LAPORAN RAB
        // ============================================================
        public static void BuatLaporanRab(string filePath, LaporanRabData data)
        {
            // Same page setup as BuatLaporanBoq, but it composes from LaporanRabData through the
            // Rab variants. Page size, margin, font and footer changes have to be made in both
            // methods.
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(30);
                    page.DefaultTextStyle(x => x.FontSize(9).FontFamily("Segoe UI"));

                    page.Header().Element(c => ComposeHeaderRab(c, data));
                    page.Content().Element(c => ComposeContentRab(c, data));

                    page.Footer().AlignCenter().Text(t =>
                    {
                        t.Span("Halaman ");
                        t.CurrentPageNumber();
                        t.Span(" dari ");
                        t.TotalPages();
                    });
                });
            }).GeneratePdf(filePath);
        }

        // ============================================================
        // KOMPONEN RAB
        // ============================================================
        private static void ComposeHeaderRab(IContainer container, LaporanRabData data)
        {
            container.Column(column =>
            {
                // A fixed 92-point band. The left part gets 7/10 of the width and the contact
                // block on the right gets 3/10.
                column.Item().Height(92).Row(row =>
                {
                    row.RelativeItem(7).Row(left =>
                    {
                        // The logo is optional. A null or zero-length array skips the image cell
                        // entirely, and the name and address column then starts at the left edge.
                        if (data.LogoPerusahaan != null && data.LogoPerusahaan.Length > 0)
                        {
                            // FitArea scales the image to fit inside the 92 x 92 square while
                            // keeping its aspect ratio.
                            left.ConstantItem(92).Height(92).Image(data.LogoPerusahaan).FitArea();
                        }

                        left.RelativeItem().PaddingLeft(14).AlignMiddle().Column(col =>
                        {
                            // A blank or whitespace company name prints the placeholder text, so
                            // the header never shows an empty title.
                            string namaPrs = string.IsNullOrWhiteSpace(data.NamaPerusahaan) ? "Nama Perusahaan" : data.NamaPerusahaan;
                            col.Item().Text(namaPrs).FontSize(19).Bold().FontColor(WarnaUtama);
                            if (!string.IsNullOrWhiteSpace(data.AlamatPerusahaan))
                                col.Item().PaddingTop(6).Text(data.AlamatPerusahaan).FontSize(8);
                        });
                    });

                    // Each contact pair (label plus value) appears only when its value is
                    // non-blank. With both blank, the right column stays empty but still takes its
                    // 3/10 share.
                    row.RelativeItem(3).AlignMiddle().AlignRight().PaddingTop(8).Column(right =>
                    {
                        if (!string.IsNullOrWhiteSpace(data.TeleponPerusahaan))
                        {
                            right.Item().AlignRight().Text("WHATSAPP / TELEPON").FontSize(7).SemiBold().FontColor(Colors.Grey.Darken1);
                            right.Item().PaddingTop(1).AlignRight().Text(data.TeleponPerusahaan).Bold().FontSize(9);
                        }
                        if (!string.IsNullOrWhiteSpace(data.EmailPerusahaan))
                        {
                            right.Item().PaddingTop(7).AlignRight().Text("EMAIL").FontSize(7).SemiBold().FontColor(Colors.Grey.Darken1);
                            right.Item().PaddingTop(1).AlignRight().Text(data.EmailPerusahaan).FontSize(8.5f);
                        }
                    });
                });

                column.Item().PaddingTop(4).LineHorizontal(2).LineColor(WarnaUtama);
                column.Item().PaddingTop(2).LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten2);
            });
        }

        private static void ComposeContentRab(IContainer container, LaporanRabData data)
        {
            // Spacing(10) puts 10 points between consecutive column items. The empty
            // PaddingBottom(10) item further down therefore adds its own 10 points on top of two
            // spacings.
            container.PaddingTop(15).Column(column =>
            {
                column.Spacing(10);

                column.Item().AlignCenter().PaddingTop(8).Text("RENCANA ANGGARAN BIAYA").FontSize(18).Bold();
                column.Item().AlignCenter().Text("(RAB)").FontSize(10).SemiBold().FontColor(Colors.Grey.Darken2);

                column.Item().PaddingTop(5).PaddingBottom(8).LineHorizontal(1.5f);

                // A two-column grid with a 110-point label column and values in the rest. Cells
                // fill row by row, so each label/value pair forms one row. A null project field
                // concatenates to just ": ".
                column.Item().Border(1).BorderColor(Colors.Grey.Lighten2).Background(Colors.Grey.Lighten5).Padding(8).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(110);
                        columns.RelativeColumn();
                    });

                    table.Cell().PaddingVertical(3).Text("Kode Proyek").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.KodeProyek);

                    table.Cell().PaddingVertical(3).Text("Nama Proyek").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.NamaProyek);

                    table.Cell().PaddingVertical(3).Text("Klien / Pemilik").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.KlienProyek);

                    table.Cell().PaddingVertical(3).Text("Lokasi").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.LokasiProyek);
                });

                column.Item().PaddingBottom(10);

                // Order matters here: item table, then recap, then signatures, each as one column
                // item. The 30-point padding leaves room above the signature blocks.
                column.Item().Element(c => ComposeTabelRab(c, data));

                // REKAP
                column.Item().PaddingTop(8).Element(c => ComposeRekapRab(c, data));

                // TANDA TANGAN
                column.Item().PaddingTop(30).Element(c => ComposeTandaTanganRab(c, data));
            });
        }

        private static void ComposeTabelRab(IContainer container, LaporanRabData data)
        {
            container.Table(table =>
            {
                // The first column is fixed at 28 points. The other five share the remaining width
                // in the ratio 4 : 1.3 : 1 : 1.8 : 1.8 (9.9 parts). On A4 portrait that is about
                // 507 points, so Uraian gets about 205 and each price column about 92.
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(28);   // No
                    columns.RelativeColumn(4);    // Uraian Pekerjaan
                    columns.RelativeColumn(1.3f); // Volume
                    columns.RelativeColumn(1);    // Satuan
                    columns.RelativeColumn(1.8f); // Harga Satuan
                    columns.RelativeColumn(1.8f); // Total Biaya
                });

                // Cells inside table.Header repeat at the top of every page the table spans.
                // TableHeaderStyle gives them bold white text on the primary colour.
                table.Header(header =>
                {
                    header.Cell().Element(TableHeaderStyle).AlignCenter().Text("No");
                    header.Cell().Element(TableHeaderStyle).Text("Uraian Pekerjaan");
                    header.Cell().Element(TableHeaderStyle).AlignRight().Text("Volume");
                    header.Cell().Element(TableHeaderStyle).AlignCenter().Text("Satuan");
                    header.Cell().Element(TableHeaderStyle).AlignRight().Text("Harga Satuan (Rp)");
                    header.Cell().Element(TableHeaderStyle).AlignRight().Text("Total Biaya (Rp)");
                });

                // Rows are grouped by the "Divisi" column. Because of `as string`, DBNull or a
                // non-string value goes to the "Tanpa Divisi" group. GroupBy orders groups by
                // first appearance and keeps row order within each group, so rows of one divisi
                // that are not adjacent are gathered together.
                var groups = data.DataRab.Rows.Cast<DataRow>().GroupBy(r => r["Divisi"] as string ?? "Tanpa Divisi");
                // One counter for the whole table, so numbering continues across divisi groups
                // instead of restarting at 1.
                int no = 1;

                foreach (var group in groups)
                {
                    // The group title row spans all six columns on a light grey background and
                    // starts each divisi block.
                    table.Cell().ColumnSpan(6).Element(c => c.Background(Colors.Grey.Lighten3).Padding(4)).Text(group.Key).Bold();

                    decimal subtotal = 0;

                    foreach (var row in group)
                    {
                        // Each value is turned to text with ToString and parsed back with
                        // decimal.TryParse in the current culture. An empty cell (DBNull gives "")
                        // or unparseable text leaves the variable at 0 instead of throwing. A
                        // column name that does not exist makes the DataRow indexer throw.
                        decimal.TryParse(row["Volume"]?.ToString(), out decimal vol);
                        decimal.TryParse(row["Harga Satuan (Rp)"]?.ToString(), out decimal harga);
                        decimal.TryParse(row["Total Biaya (Rp)"]?.ToString(), out decimal total);

                        // A zero total, whether missing, unparseable or truly 0, is replaced by
                        // volume times unit price. Example: volume 12.5, price 80000, empty total
                        // gives 1000000.
                        if (total == 0) total = vol * harga;
                        // The subtotal adds the unrounded totals shown in the rows, including
                        // recomputed ones. It is computed independently of data.TotalPekerjaan,
                        // which the recap prints as supplied.
                        subtotal += total;

                        table.Cell().Element(CellStyle).AlignCenter().Text((no++).ToString());
                        table.Cell().Element(CellStyle).Text(row["Uraian Pekerjaan"]?.ToString() ?? "");
                        // N2 and N0 only round for display. Two totals of 1.4 each display as "1"
                        // and "1", while the subtotal 2.8 displays as "3".
                        table.Cell().Element(CellStyle).AlignRight().Text(vol.ToString("N2"));
                        table.Cell().Element(CellStyle).AlignCenter().Text(row["Satuan"]?.ToString() ?? "");
                        table.Cell().Element(CellStyle).AlignRight().Text(harga.ToString("N0"));
                        table.Cell().Element(CellStyle).AlignRight().Text(total.ToString("N0"));
                    }

                    // Subtotal per divisi
                    table.Cell().ColumnSpan(5).AlignRight().PaddingRight(4).Text("SUBTOTAL " + group.Key).Bold();
                    // The subtotal row has a five-column label cell plus the value cell, filling
                    // exactly six columns. It uses no CellStyle, so it has no bottom border.
                    table.Cell().AlignRight().PaddingRight(4).Text(subtotal.ToString("N0")).Bold();
                }
            });
        }

        private static void ComposeRekapRab(IContainer container, LaporanRabData data)
        {
            // A 280-point block pushed to the right edge, split 2 : 1.4 between label and amount
            // (about 165 and 115 points).
            container.AlignRight().Width(280).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(1.4f);
                });

                table.Cell().Text("Total Pekerjaan");
                table.Cell().AlignRight().Text("Rp " + data.TotalPekerjaan.ToString("N0"));

                // The "0.##" format drops trailing zeros: 11 prints "11" and 2.5 prints "2.5" with
                // the culture's decimal separator. Every amount in this recap is printed as
                // supplied, and nothing here checks it against the percentages.
                table.Cell().Text($"Profit ({data.PersenProfit:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiProfit.ToString("N0"));

                table.Cell().Text($"Contingency ({data.PersenContingency:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiContingency.ToString("N0"));

                table.Cell().Text("Subtotal Sebelum PPN");
                table.Cell().AlignRight().Text("Rp " + data.SubtotalSebelumPPN.ToString("N0"));

                table.Cell().Text($"PPN ({data.PersenPPN:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiPPN.ToString("N0"));

                // The top border plus the extra padding separate GRAND TOTAL from the lines above,
                // in bold 11 point text.
                table.Cell().PaddingTop(5).BorderTop(1).Text("GRAND TOTAL").Bold().FontSize(11);
                table.Cell().PaddingTop(5).BorderTop(1).AlignRight().Text("Rp " + data.GrandTotal.ToString("N0")).Bold().FontSize(11);
            });
        }

        private static void ComposeTandaTanganRab(IContainer container, LaporanRabData data)
        {
            // Two equal halves: the drafter on the left, left-aligned, and the approver on the
            // right, right-aligned.
            container.Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("Dibuat oleh,");
                    // The 45-point gap leaves room for a handwritten signature. A blank name
                    // prints a dotted placeholder to sign over.
                    col.Item().PaddingTop(45).Text(string.IsNullOrWhiteSpace(data.NamaDrafter) ? "( ......................... )" : data.NamaDrafter).Bold();
                    col.Item().Text(data.JabatanDrafter);
                });

                row.RelativeItem().Column(col =>
                {
                    col.Item().AlignRight().Text("Disetujui oleh,");
                    col.Item().PaddingTop(45).AlignRight().Text(string.IsNullOrWhiteSpace(data.NamaPenyetuju) ? "( ......................... )" : data.NamaPenyetuju).Bold();
                    col.Item().AlignRight().Text(data.JabatanPenyetuju);
                });
            });
        }

        // ============================================================
        // KOMPONEN BOQ
        // ============================================================
        private static void ComposeHeader(IContainer container, LaporanBoqData data)
        {
            // Identical in layout to ComposeHeaderRab but reads LaporanBoqData. The two copies
            // must be kept in step by hand.
            container.Column(column =>
            {
                column.Item().Height(92).Row(row =>
                {
                    row.RelativeItem(7).Row(left =>
                    {
                        if (data.LogoPerusahaan != null && data.LogoPerusahaan.Length > 0)
                        {
                            left.ConstantItem(92).Height(92).Image(data.LogoPerusahaan).FitArea();
                        }

                        left.RelativeItem().PaddingLeft(14).AlignMiddle().Column(col =>
                        {
                            string namaPrs = string.IsNullOrWhiteSpace(data.NamaPerusahaan) ? "Nama Perusahaan" : data.NamaPerusahaan;
                            col.Item().Text(namaPrs).FontSize(19).Bold().FontColor(WarnaUtama);
                            if (!string.IsNullOrWhiteSpace(data.AlamatPerusahaan))
                                col.Item().PaddingTop(6).Text(data.AlamatPerusahaan).FontSize(8);
                        });
                    });

                    row.RelativeItem(3).AlignMiddle().AlignRight().PaddingTop(8).Column(right =>
                    {
                        if (!string.IsNullOrWhiteSpace(data.TeleponPerusahaan))
                        {
                            right.Item().AlignRight().Text("WHATSAPP / TELEPON").FontSize(7).SemiBold().FontColor(Colors.Grey.Darken1);
                            right.Item().PaddingTop(1).AlignRight().Text(data.TeleponPerusahaan).Bold().FontSize(9);
                        }

                        if (!string.IsNullOrWhiteSpace(data.EmailPerusahaan))
                        {
                            right.Item().PaddingTop(7).AlignRight().Text("EMAIL").FontSize(7).SemiBold().FontColor(Colors.Grey.Darken1);
                            right.Item().PaddingTop(1).AlignRight().Text(data.EmailPerusahaan).FontSize(8.5f);
                        }
                    });
                });

                column.Item().PaddingTop(4).LineHorizontal(2).LineColor(WarnaUtama);
                column.Item().PaddingTop(2).LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten2);
            });
        }

        /// <summary>
        /// Same sequence and spacing as ComposeContentRab, with the BOQ title and DataBoq as the
        /// row source.
        /// </summary>
        private static void ComposeContent(IContainer container, LaporanBoqData data)
        {
            container.PaddingTop(15).Column(column =>
            {
                column.Spacing(10);

                column.Item().AlignCenter().PaddingTop(8).Text("BILL OF QUANTITIES").FontSize(18).Bold();
                column.Item().AlignCenter().Text("(BOQ)").FontSize(10).SemiBold().FontColor(Colors.Grey.Darken2);

                column.Item().PaddingTop(5).PaddingBottom(8).LineHorizontal(1.5f);

                column.Item().Border(1).BorderColor(Colors.Grey.Lighten2).Background(Colors.Grey.Lighten5).Padding(8).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(110);
                        columns.RelativeColumn();
                    });

                    table.Cell().PaddingVertical(3).Text("Kode Proyek").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.KodeProyek);

                    table.Cell().PaddingVertical(3).Text("Nama Proyek").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.NamaProyek);

                    table.Cell().PaddingVertical(3).Text("Klien / Pemilik").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.KlienProyek);

                    table.Cell().PaddingVertical(3).Text("Lokasi").Bold();
                    table.Cell().PaddingVertical(3).Text(": " + data.LokasiProyek);
                });

                column.Item().PaddingBottom(10);

                column.Item().Element(c => ComposeTabelBoq(c, data));

                // REKAP
                column.Item().PaddingTop(8).Element(c => ComposeRekap(c, data));

                // TANDA TANGAN
                column.Item().PaddingTop(30).Element(c => ComposeTandaTangan(c, data));
            });
        }

        /// <summary>
        /// Same grouping, fallback total and subtotal logic as ComposeTabelRab. It uses
        /// HeaderCellStyle and CellStyleBoq, and its "No" header and number cells are left-aligned
        /// instead of centered.
        /// </summary>
        private static void ComposeTabelBoq(IContainer container, LaporanBoqData data)
        {
            container.Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(28);   // No
                    columns.RelativeColumn(4);    // Uraian Pekerjaan
                    columns.RelativeColumn(1.3f); // Volume
                    columns.RelativeColumn(1);    // Satuan
                    columns.RelativeColumn(1.8f); // Harga Satuan
                    columns.RelativeColumn(1.8f); // Total Biaya
                });

                table.Header(header =>
                {
                    header.Cell().Element(HeaderCellStyle).Text("No");
                    header.Cell().Element(HeaderCellStyle).Text("Uraian Pekerjaan");
                    header.Cell().Element(HeaderCellStyle).AlignRight().Text("Volume");
                    header.Cell().Element(HeaderCellStyle).AlignCenter().Text("Satuan");
                    header.Cell().Element(HeaderCellStyle).AlignRight().Text("Harga Satuan (Rp)");
                    header.Cell().Element(HeaderCellStyle).AlignRight().Text("Total Biaya (Rp)");
                });

                // Grouping works as in the RAB table, so DBNull or non-string divisi values land
                // in "Tanpa Divisi".
                var groups = data.DataBoq.Rows.Cast<DataRow>().GroupBy(r => r["Divisi"] as string ?? "Tanpa Divisi");
                int no = 1;

                foreach (var group in groups)
                {
                    table.Cell().ColumnSpan(6).Element(c => c.Background(Colors.Grey.Lighten3).Padding(4)).Text(group.Key).Bold();

                    decimal subtotal = 0;

                    foreach (var row in group)
                    {
                        decimal.TryParse(row["Volume"]?.ToString(), out decimal vol);
                        decimal.TryParse(row["Harga Satuan (Rp)"]?.ToString(), out decimal harga);
                        decimal.TryParse(row["Total Biaya (Rp)"]?.ToString(), out decimal total);

                        // As in the RAB table, a zero or unparseable total falls back to volume
                        // times price before it enters the subtotal.
                        if (total == 0) total = vol * harga;
                        subtotal += total;

                        // The running number is printed without alignment, unlike the centered
                        // numbers in the RAB table.
                        table.Cell().Element(CellStyleBoq).Text((no++).ToString());
                        table.Cell().Element(CellStyleBoq).Text(row["Uraian Pekerjaan"]?.ToString() ?? "");
                        table.Cell().Element(CellStyleBoq).AlignRight().Text(vol.ToString("N2"));
                        table.Cell().Element(CellStyleBoq).AlignCenter().Text(row["Satuan"]?.ToString() ?? "");
                        table.Cell().Element(CellStyleBoq).AlignRight().Text(harga.ToString("N0"));
                        table.Cell().Element(CellStyleBoq).AlignRight().Text(total.ToString("N0"));
                    }

                    table.Cell().ColumnSpan(5).AlignRight().PaddingRight(4).Text("SUBTOTAL " + group.Key).Bold();
                    table.Cell().AlignRight().PaddingRight(4).Text(subtotal.ToString("N0")).Bold();
                }
            });
        }

        /// <summary>
        /// Matches ComposeRekapRab except for 4 points of padding above GRAND TOTAL instead of 5.
        /// </summary>
        private static void ComposeRekap(IContainer container, LaporanBoqData data)
        {
            container.AlignRight().Width(280).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(1.4f);
                });

                table.Cell().Text("Total Pekerjaan");
                table.Cell().AlignRight().Text("Rp " + data.TotalPekerjaan.ToString("N0"));

                table.Cell().Text($"Profit ({data.PersenProfit:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiProfit.ToString("N0"));

                table.Cell().Text($"Contingency ({data.PersenContingency:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiContingency.ToString("N0"));

                table.Cell().Text("Subtotal Sebelum PPN");
                table.Cell().AlignRight().Text("Rp " + data.SubtotalSebelumPPN.ToString("N0"));

                table.Cell().Text($"PPN ({data.PersenPPN:0.##}%)");
                table.Cell().AlignRight().Text("Rp " + data.NilaiPPN.ToString("N0"));

                table.Cell().PaddingTop(4).BorderTop(1).Text("GRAND TOTAL").Bold().FontSize(11);
                table.Cell().PaddingTop(4).BorderTop(1).AlignRight().Text("Rp " + data.GrandTotal.ToString("N0")).Bold().FontSize(11);
            });
        }

        /// <summary>
        /// Same two-sided signature layout as ComposeTandaTanganRab, reading the drafter and
        /// approver fields from LaporanBoqData.
        /// </summary>
        private static void ComposeTandaTangan(IContainer container, LaporanBoqData data)
        {
            container.Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("Dibuat oleh,");
                    col.Item().PaddingTop(45).Text(string.IsNullOrWhiteSpace(data.NamaDrafter) ? "( ......................... )" : data.NamaDrafter).Bold();
                    col.Item().Text(data.JabatanDrafter);
                });

                row.RelativeItem().Column(col =>
                {
                    col.Item().AlignRight().Text("Disetujui oleh,");
                    col.Item().PaddingTop(45).AlignRight().Text(string.IsNullOrWhiteSpace(data.NamaPenyetuju) ? "( ......................... )" : data.NamaPenyetuju).Bold();
                    col.Item().AlignRight().Text(data.JabatanPenyetuju);
                });
            });
        }

        // ============================================================
        // 3. LAPORAN KURVA-S
        // ============================================================
        public static void BuatLaporanKurvaS(string filePath, LaporanKurvaSData data)
        {
            // The chart is drawn once, to PNG bytes, before the document is described, and the
            // page content embeds those bytes.
            byte[] grafik = BuatGrafikKurvaS(data.DataKurvaS);

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    // A4 landscape is 841.89 x 595.28 points, so after the 30-point margins the
                    // chart and table get about 782 points of width.
                    page.Size(QuestPDF.Helpers.PageSizes.A4.Landscape());
                    page.Margin(30);
                    page.DefaultTextStyle(x => x.FontSize(9).FontFamily("Segoe UI"));

                    // Unlike the BOQ and RAB headers, this one has no logo, address or contacts. A
                    // blank company name falls back to the report title, and the header repeats on
                    // every page.
                    page.Header().Column(column =>
                    {
                        column.Item().Text(string.IsNullOrWhiteSpace(data.NamaPerusahaan) ? "LAPORAN KURVA-S" : data.NamaPerusahaan).FontSize(16).Bold();
                        column.Item().Text("KURVA-S — RENCANA VS REALISASI").FontSize(12).Bold();
                        column.Item().PaddingTop(6).Row(row =>
                        {
                            row.RelativeItem().Text("Kode Proyek : " + data.KodeProyek);
                            row.RelativeItem().Text("Nama Proyek : " + data.NamaProyek);
                        });
                        column.Item().Row(row =>
                        {
                            row.RelativeItem().Text("Klien / Pemilik : " + data.KlienProyek);
                            row.RelativeItem().Text("Lokasi : " + data.LokasiProyek);
                        });
                    });

                    page.Content().PaddingTop(12).Column(column =>
                    {
                        // The bordered chart image is followed by the weekly table, which
                        // continues onto later pages if it is long.
                        column.Item().Border(1).Padding(8).Image(grafik);
                        column.Item().PaddingTop(10).Element(c => ComposeTabelKurvaS(c, data.DataKurvaS));
                    });

                    page.Footer().AlignCenter().Text(x =>
                    {
                        x.Span("Halaman ");
                        x.CurrentPageNumber();
                        x.Span(" dari ");
                        x.TotalPages();
                    });
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// The four heading cells are ordinary cells, not table.Header, so the column titles appear
        /// only once, at the start of the table, and do not repeat after a page break.
        /// </summary>
        private static void ComposeTabelKurvaS(IContainer container, DataTable data)
        {
            container.Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(70);
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                });

                // A local helper that adds one bold white cell on the primary colour, capturing
                // the table from the enclosing lambda.
                void Header(string text)
                {
                    table.Cell().Background(WarnaUtama).Padding(5).Text(text).Bold().FontColor(Colors.White);
                }

                Header("Minggu Ke");
                Header("Rencana Mingguan (%)");
                Header("Rencana Kumulatif (%)");
                Header("Realisasi Kumulatif (%)");

                foreach (DataRow row in data.Rows)
                {
                    // The week value is printed as text as-is, and the three percentage columns go
                    // through FormNumber.
                    table.Cell().BorderBottom(0.5f).Padding(4).Text(row["Minggu Ke"]?.ToString() ?? "");
                    table.Cell().BorderBottom(0.5f).Padding(4).Text(FormNumber(row["Rencana Mingguan (%)"]));
                    table.Cell().BorderBottom(0.5f).Padding(4).Text(FormNumber(row["Rencana Kumulatif (%)"]));
                    table.Cell().BorderBottom(0.5f).Padding(4).Text(FormNumber(row["Realisasi Kumulatif (%)"]));
                }
            });
        }

        /// <summary>
        /// Parses the value's text in the current culture and formats it with N2. Null, DBNull
        /// (empty text) or unparseable text returns the fixed "0,00", which keeps a comma separator
        /// whatever the culture is.
        /// </summary>
        private static string FormNumber(object? value)
        {
            return decimal.TryParse(value?.ToString(), out decimal num)
                ? num.ToString("N2")
                : "0,00";
        }

        /// <summary>
        /// Draws on a 1100 x 430 pixel bitmap. The plot area runs from x = 70 to 1070 (width 1000)
        /// and from y = 35 for 100% down to y = 375 for 0% (height 340). The using declarations
        /// dispose the GDI objects when the method returns, after BitmapToBytes has read the
        /// bitmap.
        /// </summary>
        private static byte[] BuatGrafikKurvaS(DataTable data)
        {
            using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1100, 430);
            using System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            using System.Drawing.Pen gridPen = new System.Drawing.Pen(System.Drawing.Color.LightGray, 1f);
            using System.Drawing.Pen rencanaPen = new System.Drawing.Pen(System.Drawing.Color.RoyalBlue, 3f);
            using System.Drawing.Pen realisasiPen = new System.Drawing.Pen(System.Drawing.Color.OrangeRed, 3f);
            using System.Drawing.Font titleFont = new System.Drawing.Font("Segoe UI", 11, System.Drawing.FontStyle.Bold);
            using System.Drawing.Font smallFont = new System.Drawing.Font("Segoe UI", 8);

            // Clears to white first, since the PNG would otherwise keep the bitmap's transparent
            // pixels.
            g.Clear(System.Drawing.Color.White);
            g.DrawString("Kurva-S — Rencana vs Realisasi", titleFont, System.Drawing.Brushes.Black, 70, 8);

            const int width = 1000;
            const int height = 340;

            // Gridlines every 20 percent. For example, 0% sits at y = 375, 20% at 35 + 340 - 68 =
            // 307, and 100% at 35. Labels are drawn at x = 20, shifted up 7 pixels to line up with
            // their line.
            for (int i = 0; i <= 100; i += 20)
            {
                float y = 35 + height - (i / 100f * height);
                g.DrawLine(gridPen, 70, y, 70 + width, y);
                g.DrawString($"{i}%", smallFont, System.Drawing.Brushes.Black, 20, y - 7);
            }

            int count = data.Rows.Count;
            // An empty table returns a chart with only the title and the grid. The early return
            // also skips the legend.
            if (count == 0)
            {
                return BitmapToBytes(bmp);
            }

            System.Drawing.PointF[] rencana = new System.Drawing.PointF[count];
            System.Drawing.PointF[] realisasi = new System.Drawing.PointF[count];

            for (int i = 0; i < count; i++)
            {
                DataRow row = data.Rows[i];
                // An unparseable or empty percentage becomes 0, so that point is drawn on the 0%
                // line.
                decimal.TryParse(row["Rencana Kumulatif (%)"]?.ToString(), out decimal rencanaPersen);
                decimal.TryParse(row["Realisasi Kumulatif (%)"]?.ToString(), out decimal realisasiPersen);

                // Points are spread evenly across the width by row index. With 5 rows, row 2 lands
                // at 70 + 0.5 x 1000 = 570. A single row is placed at the right edge, x = 1070.
                float x = count == 1 ? 70 + width : 70f + (i / (float)(count - 1)) * width;
                // Values are clamped to 0-100 before scaling. 45% maps to 375 - 153 = 222, while
                // 120% maps to 35 and -5% to 375.
                float yRencana = 35 + height - (float)Math.Max(0, Math.Min(100, rencanaPersen)) / 100f * height;
                float yRealisasi = 35 + height - (float)Math.Max(0, Math.Min(100, realisasiPersen)) / 100f * height;

                rencana[i] = new System.Drawing.PointF(x, yRencana);
                realisasi[i] = new System.Drawing.PointF(x, yRealisasi);
            }

            // Polylines need at least two points to form a segment, so a single row falls through
            // to the small circles below.
            if (count > 1)
            {
                // The plan line is drawn first and the actual line second, so where they overlap
                // the orange actual line shows on top.
                g.DrawLines(rencanaPen, rencana);
                g.DrawLines(realisasiPen, realisasi);
            }
            else
            {
                // gambar titik tunggal agar tidak nol panjang
                g.DrawEllipse(rencanaPen, rencana[0].X - 2, rencana[0].Y - 2, 4, 4);
                g.DrawEllipse(realisasiPen, realisasi[0].X - 2, realisasi[0].Y - 2, 4, 4);
            }

            // The legend sits at y = 400, below the plot's bottom at 375, with the two entries 100
            // pixels apart.
            g.DrawString("■ Rencana", smallFont, System.Drawing.Brushes.RoyalBlue, 70, 400);
            g.DrawString("■ Realisasi", smallFont, System.Drawing.Brushes.OrangeRed, 170, 400);

            return BitmapToBytes(bmp);
        }

        /// <summary>
        /// Encodes the bitmap as PNG into memory and returns the stream's bytes for QuestPDF's
        /// Image call.
        /// </summary>
        private static byte[] BitmapToBytes(System.Drawing.Bitmap bitmap)
        {
            using System.IO.MemoryStream ms = new System.IO.MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return ms.ToArray();
        }

        // ============================================================
        // HELPER STYLE METHODS
        // ============================================================
        private static IContainer TableHeaderStyle(IContainer c) =>
            c.DefaultTextStyle(x => x.Bold().FontColor(Colors.White)).Background(WarnaUtama).Padding(4);

        /// <summary>
        /// CellStyle and CellStyleBoq apply the same chain: a 0.5-point light grey bottom border, 3
        /// points vertical and 4 points horizontal padding. Each returns the inner container, so
        /// the caller's alignment and Text apply inside the padding.
        /// </summary>
        private static IContainer CellStyle(IContainer c) =>
            c.BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).PaddingHorizontal(4);

        /// <summary>
        /// Matches TableHeaderStyle except that the background colour is written literally rather
        /// than taken from WarnaUtama. DefaultTextStyle makes every header text bold white without
        /// styling each Text call.
        /// </summary>
        private static IContainer HeaderCellStyle(IContainer c) =>
            c.DefaultTextStyle(x => x.Bold().FontColor(Colors.White)).Background(Colors.Blue.Darken3).Padding(4);

        /// <summary>
        /// Kept separate from CellStyle, so a BOQ cell style change affects only the BOQ table.
        /// </summary>
        private static IContainer CellStyleBoq(IContainer c) =>
            c.BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).PaddingHorizontal(4);
    }
}
