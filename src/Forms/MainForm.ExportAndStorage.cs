/*
 * Produces a Kurva-S PDF report, a BOQ Excel workbook, a generic DataTable-to-Excel export, and an
 * XML save and load of all module tables. All of them read the form's shared `_moduleTables`
 * dictionary, keyed by module name such as "BOQ", "JADWAL", "PROYEK" and "PROFIL". The PDF and BOQ
 * exports first narrow rows to the active project through FilterDataProyekAktif. Both BOQ recaps
 * go through HitungRekapBiaya with the form's profit and contingency rates, and treat PPN as 0%
 * when `_gunakanPPN` is off. The PDF, BOQ, save and load methods catch exceptions and report them
 * in a message box, while ExportDataTableToExcel lets them reach its caller.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Diagnostics;

namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the report in a fixed order: active-project schedule rows, then FormKurvaS's
        /// display table, then project and company details, then a file path. Only after that does
        /// LaporanPdfService write the PDF. FormKurvaS is never displayed by this method; it is
        /// created only to compute GetDataTampilan and is disposed at the end of the using block.
        /// </summary>
        private void CetakLaporanKurvaSPdf()
        {
            try
            {
                // A missing JADWAL entry is passed on as null. When no schedule rows remain for
                // the active project, the method stops with an information message before any
                // dialog opens.
                DataTable jadwalItemProyekAktif = FilterDataProyekAktif(
                    _moduleTables.ContainsKey("JADWAL") ? _moduleTables["JADWAL"] : null);
                if (jadwalItemProyekAktif.Rows.Count == 0)
                {
                    MessageBox.Show(
                        "Data Time Schedule masih kosong. Silakan sinkronkan jadwal terlebih dahulu.",
                        "Cetak Kurva-S",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    return;
                }

                // Realisation data is optional. Without a JADWAL_REALISASI entry, FormKurvaS
                // receives an empty table and the report still proceeds.
                DataTable realisasiItemProyekAktif = _moduleTables.ContainsKey("JADWAL_REALISASI")
                    ? FilterDataProyekAktif(_moduleTables["JADWAL_REALISASI"])
                    : new DataTable();

                using (FormKurvaS form = new FormKurvaS(
                    jadwalItemProyekAktif,
                    realisasiItemProyekAktif,
                    _kodeProyekAktif))
                {
                    // The curve data is taken while the form is still alive inside the using
                    // block, because the form is disposed when the block ends.
                    DataTable dataKurvaS = form.GetDataTampilan();

                    // The null-conditional reads below turn a missing active project into empty
                    // strings rather than an exception.
                    DataRow proyekAktif = AmbilProyekAktif();

                    string namaProyek = proyekAktif?["Nama Proyek"]?.ToString() ?? "";
                    string klienProyek = proyekAktif?["Klien / Pemilik"]?.ToString() ?? "";
                    string lokasiProyek = proyekAktif?["Lokasi"]?.ToString() ?? "";

                    string namaPerusahaan = "";
                    byte[] logoPerusahaan = null;

                    // Company name and logo come only from the first PROFIL row. The logo stays
                    // null unless a "Logo" column exists and holds a value, and that value is cast
                    // directly to a byte array.
                    if (_moduleTables.ContainsKey("PROFIL") &&
                        _moduleTables["PROFIL"].Rows.Count > 0)
                    {
                        DataRow profil = _moduleTables["PROFIL"].Rows[0];

                        namaPerusahaan = profil["Nama Perusahaan"]?.ToString() ?? "";

                        if (profil.Table.Columns.Contains("Logo") &&
                            profil["Logo"] != DBNull.Value)
                        {
                            logoPerusahaan = (byte[])profil["Logo"];
                        }
                    }

                    RABProApp.Models.LaporanKurvaSData dataLaporan = new RABProApp.Models.LaporanKurvaSData
                    {
                        KodeProyek = _kodeProyekAktif,
                        NamaProyek = namaProyek,
                        KlienProyek = klienProyek,
                        LokasiProyek = lokasiProyek,
                        NamaPerusahaan = namaPerusahaan,
                        LogoPerusahaan = logoPerusahaan,
                        DataKurvaS = dataKurvaS
                    };

                    using (SaveFileDialog sfd = new SaveFileDialog())
                    {
                        sfd.Title = "Simpan Laporan Kurva-S PDF";
                        sfd.Filter = "PDF Document (*.pdf)|*.pdf";
                        // The suggested name joins the project code and the current local time,
                        // giving Kurva-S_<kode>_yyyyMMdd_HHmmss.pdf.
                        sfd.FileName = "Kurva-S_"
                            + _kodeProyekAktif
                            + "_"
                            + DateTime.Now.ToString("yyyyMMdd_HHmmss")
                            + ".pdf";
                        sfd.DefaultExt = "pdf";
                        sfd.AddExtension = true;

                        // Cancelling the dialog returns without writing anything.
                        if (sfd.ShowDialog(this) != DialogResult.OK)
                        {
                            return;
                        }

                        // Any exception from PDF generation, such as a locked target file, skips
                        // the open prompt and lands in the catch below.
                        RABProApp.Services.LaporanPdfService.BuatLaporanKurvaS(
                            sfd.FileName,
                            dataLaporan
                        );

                        DialogResult bukaFile = MessageBox.Show(
                            "Laporan Kurva-S PDF berhasil dibuat.\n\n" +
                            "Buka file sekarang?",
                            "Cetak Kurva-S",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information
                        );

                        if (bukaFile == DialogResult.Yes)
                        {
                            // UseShellExecute must be true so the path opens in the system's
                            // associated PDF viewer instead of being started as an executable.
                            Process.Start(new ProcessStartInfo(sfd.FileName)
                            {
                                UseShellExecute = true
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal membuat laporan Kurva-S PDF.\n\n" + ex.Message,
                    "Cetak Kurva-S",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Writes the active project's BOQ rows to a single sheet with a fixed layout. Row 1 holds
        /// the title, rows 3–6 the project details and row 8 the headers. Items follow, grouped by
        /// division, each group with a subtotal, and the cost recap and grand total come last.
        /// </summary>
        private void ExportBOQToExcel()
        {
            try
            {
                if (!_moduleTables.ContainsKey("BOQ"))
                {
                    MessageBox.Show(
                        "Data BOQ tidak ditemukan.",
                        "Export BOQ",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                // An empty result after filtering gives an information message, distinct from the
                // warning shown when there is no BOQ table at all.
                DataTable data = FilterDataProyekAktif(_moduleTables["BOQ"]);

                if (data == null || data.Rows.Count == 0)
                {
                    MessageBox.Show(
                        "Data BOQ masih kosong.",
                        "Export BOQ",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    return;
                }

                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    sfd.Title = "Simpan BOQ Excel";
                    sfd.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
                    sfd.FileName = "BOQ_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                    sfd.DefaultExt = "xlsx";
                    sfd.AddExtension = true;

                    if (sfd.ShowDialog(this) != DialogResult.OK)
                        return;

                    using (XLWorkbook workbook = new XLWorkbook())
                    {
                        IXLWorksheet ws = workbook.Worksheets.Add("BOQ");

                        // Project details are optional; each field stays empty when PROYEK is
                        // missing, has no rows, or lacks that column.
                        DataTable dtProyek =
                            _moduleTables.ContainsKey("PROYEK")
                                ? _moduleTables["PROYEK"]
                                : null;

                        string kodeProyek = "";
                        string namaProyek = "";
                        string klien = "";
                        string lokasi = "";

                        if (dtProyek != null && dtProyek.Rows.Count > 0)
                        {
                            // Project details come from the active project's row, or the first row when none matches.
                            DataRow proyekAktif = AmbilProyekAktif() ?? dtProyek.Rows[0];

                            if (dtProyek.Columns.Contains("Kode Proyek"))
                                kodeProyek = proyekAktif["Kode Proyek"]?.ToString();

                            if (dtProyek.Columns.Contains("Nama Proyek"))
                                namaProyek = proyekAktif["Nama Proyek"]?.ToString();

                            if (dtProyek.Columns.Contains("Klien / Pemilik"))
                                klien = proyekAktif["Klien / Pemilik"]?.ToString();

                            if (dtProyek.Columns.Contains("Lokasi"))
                                lokasi = proyekAktif["Lokasi"]?.ToString();
                        }

                        // The title spans A:G to match the seven data columns written from row 8
                        // onward.
                        ws.Range("A1:G1").Merge();
                        ws.Cell("A1").Value = "BILL OF QUANTITIES (BOQ)";
                        ws.Cell("A1").Style.Font.Bold = true;
                        ws.Cell("A1").Style.Font.FontSize = 16;
                        ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                        ws.Row(1).Height = 28;

                        ws.Cell("A3").Value = "Kode Proyek";
                        ws.Cell("B3").Value = kodeProyek;

                        ws.Cell("A4").Value = "Nama Proyek";
                        ws.Cell("B4").Value = namaProyek;

                        ws.Cell("A5").Value = "Klien / Pemilik";
                        ws.Cell("B5").Value = klien;

                        ws.Cell("A6").Value = "Lokasi";
                        ws.Cell("B6").Value = lokasi;

                        ws.Range("A3:A6").Style.Font.Bold = true;

                        // Row 7 is left blank as a gap between the project block (rows 3–6) and
                        // the column headers.
                        int headerRow = 8;

                        ws.Cell(headerRow, 1).Value = "NO";
                        ws.Cell(headerRow, 2).Value = "DIVISI";
                        ws.Cell(headerRow, 3).Value = "URAIAN PEKERJAAN";
                        ws.Cell(headerRow, 4).Value = "VOLUME";
                        ws.Cell(headerRow, 5).Value = "SATUAN";
                        ws.Cell(headerRow, 6).Value = "HARGA SATUAN (Rp)";
                        ws.Cell(headerRow, 7).Value = "TOTAL BIAYA (Rp)";

                        IXLRange headerRange = ws.Range(headerRow, 1, headerRow, 7);

                        headerRange.Style.Font.Bold = true;
                        headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        headerRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                        headerRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        headerRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;

                        int row = headerRow + 1;
                        int no = 1;

                        decimal total = 0;

                        // Rows whose "Divisi" is DBNull or not a string fall into "Tanpa Divisi".
                        // LINQ GroupBy keeps groups in the order their first row appears. The item
                        // number `no` runs on across groups instead of restarting.
                        foreach (var grupDivisi in data.AsEnumerable().GroupBy(r => r["Divisi"] as string ?? "Tanpa Divisi"))
                        {
                            // Each group opens with a merged, bold, centred heading row carrying
                            // the division name.
                            ws.Range(row, 1, row, 7).Merge();
                            ws.Cell(row, 1).Value = grupDivisi.Key;
                            ws.Cell(row, 1).Style.Font.Bold = true;
                            ws.Cell(row, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                            row++;

                            decimal subtotalDivisi = 0;

                            foreach (DataRow item in grupDivisi)
                            {
                                decimal volume = 0;
                                decimal harga = 0;
                                decimal totalItem = 0;

                                // A failed parse leaves the value at 0, and parsing follows the
                                // current culture's number format.
                                decimal.TryParse(item["Volume"]?.ToString(), out volume);
                                decimal.TryParse(item["Harga Satuan (Rp)"]?.ToString(), out harga);
                                decimal.TryParse(item["Total Biaya (Rp)"]?.ToString(), out totalItem);

                                // When the stored total is 0 or unreadable, it is rebuilt from
                                // volume and unit price. For example, volume 2.5 at 100000 gives
                                // 250000, and that figure feeds both the subtotal and the grand
                                // total.
                                if (totalItem == 0)
                                {
                                    totalItem = volume * harga;
                                }

                                ws.Cell(row, 1).Value = no++;
                                ws.Cell(row, 2).Value = grupDivisi.Key;
                                ws.Cell(row, 3).Value = item["Uraian Pekerjaan"]?.ToString();
                                ws.Cell(row, 4).Value = volume;
                                ws.Cell(row, 5).Value = item["Satuan"]?.ToString();
                                ws.Cell(row, 6).Value = harga;
                                ws.Cell(row, 7).Value = totalItem;

                                subtotalDivisi += totalItem;
                                total += totalItem;

                                row++;
                            }

                            // The subtotal label spans A:F so its amount lines up under the total
                            // column G.
                            ws.Range(row, 1, row, 6).Merge();

                            ws.Cell(row, 1).Value = "SUBTOTAL " + grupDivisi.Key;
                            ws.Cell(row, 1).Style.Font.Bold = true;

                            ws.Cell(row, 7).Value = subtotalDivisi;
                            ws.Cell(row, 7).Style.Font.Bold = true;

                            row++;
                        }
                        // ==========================
                        // RINCIAN BIAYA
                        // ==========================

                        decimal persenProfitExport = _persenProfit;
                        // PPN is exported as 0% when the form's PPN switch is off, so the PPN line
                        // reads 0 and the grand total carries no tax.
                        decimal persenContingencyExport = _persenContingency;
                        decimal persenPPNExport = _gunakanPPN
                            ? _persenPPN
                            : 0;

                        decimal profitExport;
                        decimal contingencyExport;
                        decimal subtotalSebelumPPNExport;
                        decimal ppnExport;
                        decimal grandTotalExport;

                        // The recap figures come entirely from HitungRekapBiaya, using the summed
                        // item totals and the three rates.
                        HitungRekapBiaya(
                            total,
                            persenProfitExport,
                            persenContingencyExport,
                            persenPPNExport,
                            out profitExport,
                            out contingencyExport,
                            out subtotalSebelumPPNExport,
                            out ppnExport,
                            out grandTotalExport
                        );

                        // Skipping a row leaves one blank line between the last division subtotal
                        // and the recap block.
                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        ws.Cell(row, 1).Value = "TOTAL PEKERJAAN";
                        ws.Cell(row, 7).Value = total;
                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        // The label shows the rate rounded to a whole number, while the amount is
                        // computed with the unrounded rate. ExportDataTableToExcel formats the
                        // same labels with "0.##" instead.
                        ws.Cell(row, 1).Value =
                            $"PROFIT ({persenProfitExport:0}%)";
                        ws.Cell(row, 7).Value = profitExport;
                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        ws.Cell(row, 1).Value =
                            $"CONTINGENCY ({persenContingencyExport:0}%)";
                        ws.Cell(row, 7).Value = contingencyExport;
                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        ws.Cell(row, 1).Value = "SUBTOTAL SEBELUM PPN";
                        ws.Cell(row, 7).Value = subtotalSebelumPPNExport;

                        // Only the subtotal-before-PPN and grand total rows are bolded in the
                        // recap.
                        ws.Range(row, 1, row, 7)
                            .Style.Font.Bold = true;

                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        ws.Cell(row, 1).Value =
                            $"PPN ({persenPPNExport:0}%)";
                        ws.Cell(row, 7).Value = ppnExport;
                        row++;

                        ws.Range(row, 1, row, 6).Merge();
                        ws.Cell(row, 1).Value = "GRAND TOTAL";
                        ws.Cell(row, 7).Value = grandTotalExport;

                        ws.Range(row, 1, row, 7)
                            .Style.Font.Bold = true;

                        // Format Rupiah tanpa desimal
                        ws.Range(headerRow + 1, 6, row, 7)
                            .Style.NumberFormat.Format = "#,##0";

                        // Columns F:G, from the first data row to the grand total row, are
                        // right-aligned to sit with the "#,##0" money format applied just above.
                        ws.Range(headerRow + 1, 6, row, 7)
                            .Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                        // RangeUsed is the bounding box from A1 to the grand total row, so borders
                        // also cover the title, the project block and the blank rows 2 and 7.
                        IXLRange usedRange = ws.RangeUsed();

                        if (usedRange != null)
                        {
                            usedRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                            usedRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                        }

                        ws.Column(1).Width = 7;
                        ws.Column(2).Width = 25;
                        ws.Column(3).Width = 40;
                        ws.Column(4).Width = 14;
                        ws.Column(5).Width = 12;
                        ws.Column(6).Width = 20;
                        ws.Column(7).Width = 22;

                        ws.PageSetup.PageOrientation = XLPageOrientation.Landscape;
                        ws.PageSetup.PaperSize = XLPaperSize.A4Paper;

                        ws.PageSetup.Margins.Left = 0.3;
                        ws.PageSetup.Margins.Right = 0.3;
                        ws.PageSetup.Margins.Top = 0.5;
                        ws.PageSetup.Margins.Bottom = 0.5;

                        // FitToPages(1, 0) scales the sheet to one page wide with no limit on page
                        // count vertically.
                        ws.PageSetup.FitToPages(1, 0);

                        usedRange = ws.RangeUsed();

                        if (usedRange != null)
                        {
                            // The print area is set to the whole used range, including the title
                            // and project details.
                            ws.PageSetup.PrintAreas.Add(
                                usedRange.RangeAddress.ToString()
                            );
                        }

                        // Freezing through the header row keeps the title, project details and
                        // column headers visible while scrolling.
                        ws.SheetView.FreezeRows(headerRow);

                        // Saving fails if the target file is open elsewhere; the catch reports
                        // that, and the success message is shown only when the save completes.
                        workbook.SaveAs(sfd.FileName);
                    }

                    MessageBox.Show(
                        "BOQ berhasil diekspor ke Excel.\n\n" + sfd.FileName,
                        "Export BOQ Berhasil",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal export BOQ:\n\n" + ex.Message,
                    "Export BOQ",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }
        /// <summary>
        /// Dumps any DataTable to one sheet, with column names in row 1 and data from row 2. Sheets
        /// named "BOQ" also get a cost recap and update the form's stored BOQ totals. There is no
        /// try/catch here, so callers handle failures, and the success message appears only after
        /// SaveAs returns.
        /// </summary>
        private void ExportDataTableToExcel(DataTable dt, string filePath, string sheetName)
        {

            using (XLWorkbook workbook = new XLWorkbook())
            {

                var ws = workbook.Worksheets.Add(sheetName);

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    ws.Cell(1, i + 1).Value = dt.Columns[i].ColumnName;
                }

                for (int row = 0; row < dt.Rows.Count; row++)
                {

                    for (int col = 0; col < dt.Columns.Count; col++)
                    {

                        object value = dt.Rows[row][col];

                        // DBNull becomes an empty cell.
                        if (value == DBNull.Value)
                        {
                            ws.Cell(row + 2, col + 1).Value = "";
                        }
                        else if (value is decimal ||
                                 value is int ||
                                 value is long ||
                                 value is double ||
                                 value is float)
                        {
                            // Numeric values are stored as numbers so the formats below apply.
                            // Convert.ToDecimal throws OverflowException for a double or float
                            // outside decimal's range, including infinity and NaN, and that
                            // exception leaves this method.
                            ws.Cell(row + 2, col + 1).Value =
                                Convert.ToDecimal(value);
                        }
                        else
                        {
                            // Every other type, including dates and booleans, is written as its
                            // ToString text, not as a typed Excel value.
                            ws.Cell(row + 2, col + 1).Value =
                                value.ToString();
                        }
                    }
                }

                var headerRange = ws.Range(1, 1, 1, dt.Columns.Count);

                headerRange.Style.Font.Bold = true;

                headerRange.Style.Alignment.Horizontal =
                    XLAlignmentHorizontalValues.Center;

                headerRange.Style.Alignment.Vertical =
                    XLAlignmentVerticalValues.Center;

                // FORMAT NUMBER
                for (int col = 0; col < dt.Columns.Count; col++)
                {

                    // Formats are chosen by case-insensitive substring match on the column name.
                    // "Harga Satuan (Rp)" gets "#,##0". A name such as "Total Volume" matches both
                    // tests, and the later volume format wins for that column.
                    string columnName =
                        dt.Columns[col].ColumnName.ToLower();

                    if (
                        columnName.Contains("harga") ||
                        columnName.Contains("biaya") ||
                        columnName.Contains("total") ||
                        columnName.Contains("rp")
                    )
                    {
                        ws.Column(col + 1)
                          .Style
                          .NumberFormat
                          .Format = "#,##0";
                    }

                    if (columnName.Contains("volume"))
                    {
                        ws.Column(col + 1)
                          .Style
                          .NumberFormat
                          .Format = "#,##0.##";
                    }
                }

                // The recap is added only when the sheet is named exactly "BOQ" and has a "Total
                // Biaya (Rp)" column.
                if (sheetName == "BOQ" &&
                    dt.Columns.Contains("Total Biaya (Rp)"))
                {
                    decimal totalBOQ = 0;

                    foreach (DataRow boqRow in dt.Rows)
                    {
                        decimal nilaiTotalBoq = 0;

                        // DBNull and unparseable totals add 0. Unlike ExportBOQToExcel, a zero
                        // total is not rebuilt from volume and price here.
                        if (boqRow["Total Biaya (Rp)"] != DBNull.Value)
                        {
                            decimal.TryParse(
                                boqRow["Total Biaya (Rp)"]?.ToString(),
                                out nilaiTotalBoq
                            );
                        }

                        totalBOQ += nilaiTotalBoq;
                    }

                    // The recap uses the rates set for the BOQ, as ExportBOQToExcel does; PPN off
                    // gives 0%.
                    decimal persenProfitExport = _persenProfit;
                    decimal persenContingencyExport = _persenContingency;
                    decimal persenPPNExport = _gunakanPPN ? _persenPPN : 0m;

                    decimal profitExport;
                    decimal contingencyExport;
                    decimal subtotalSebelumPPNExport;
                    decimal ppnExport;
                    decimal grandTotalExport;

                    HitungRekapBiaya(
                        totalBOQ,
                        persenProfitExport,
                        persenContingencyExport,
                        persenPPNExport,
                        out profitExport,
                        out contingencyExport,
                        out subtotalSebelumPPNExport,
                        out ppnExport,
                        out grandTotalExport
                    );

                    // These totals are written back to the form's BOQ fields on every export whose
                    // sheetName is "BOQ", so exporting a BOQ table replaces the stored totals with
                    // those computed from this table at the rates above.
                    _boqTotalPekerjaan = totalBOQ;
                    _boqProfit = profitExport;
                    _boqContingency = contingencyExport;
                    _boqSubtotalSebelumPPN = subtotalSebelumPPNExport;
                    _boqPPN = ppnExport;
                    _boqGrandTotal = grandTotalExport;

                    // Row 1 is the header and data fills rows 2 through Count+1, so Count+4 leaves
                    // two blank rows before the recap. With 10 data rows, data ends at row 11,
                    // rows 12–13 stay blank and the recap fills rows 14–19. Labels go in column F
                    // and amounts in G whatever the table's width.
                    int rekapStartRow = dt.Rows.Count + 4;

                    ws.Cell(rekapStartRow, 6).Value = "TOTAL PEKERJAAN";
                    ws.Cell(rekapStartRow, 7).Value = totalBOQ;

                    ws.Cell(rekapStartRow + 1, 6).Value =
                        $"PROFIT ({persenProfitExport:0.##}%)";

                    ws.Cell(rekapStartRow + 1, 7).Value =
                        profitExport;

                    ws.Cell(rekapStartRow + 2, 6).Value =
                        $"CONTINGENCY ({persenContingencyExport:0.##}%)";

                    ws.Cell(rekapStartRow + 2, 7).Value =
                        contingencyExport;

                    ws.Cell(rekapStartRow + 3, 6).Value = "SUBTOTAL SEBELUM PPN";
                    ws.Cell(rekapStartRow + 3, 7).Value =
                        subtotalSebelumPPNExport;

                    ws.Cell(rekapStartRow + 4, 6).Value =
                        $"PPN ({persenPPNExport:0.##}%)";

                    ws.Cell(rekapStartRow + 4, 7).Value =
                        ppnExport;

                    ws.Cell(rekapStartRow + 5, 6).Value = "GRAND TOTAL";
                    ws.Cell(rekapStartRow + 5, 7).Value =
                        grandTotalExport;

                    ws.Range(
                        rekapStartRow,
                        7,
                        rekapStartRow + 5,
                        7
                    ).Style.NumberFormat.Format = "#,##0";

                    ws.Range(
                        rekapStartRow,
                        6,
                        rekapStartRow + 5,
                        7
                    ).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                    ws.Range(
                        rekapStartRow,
                        6,
                        rekapStartRow + 5,
                        7
                    ).Style.Border.InsideBorder = XLBorderStyleValues.Thin;

                    // The labels column is bolded, and the grand total row is bolded across both
                    // columns.
                    ws.Range(
                        rekapStartRow,
                        6,
                        rekapStartRow + 5,
                        6
                    ).Style.Font.Bold = true;

                    ws.Range(
                        rekapStartRow + 5,
                        6,
                        rekapStartRow + 5,
                        7
                    ).Style.Font.Bold = true;

                    ws.Range(
                        rekapStartRow,
                        7,
                        rekapStartRow + 5,
                        7
                    ).Style.Alignment.Horizontal =
                        XLAlignmentHorizontalValues.Right;
                }

                // In a BOQ sheet the used range now reaches the recap, so the borders also cover
                // the blank gap rows and the cells beside the recap.
                var usedRange = ws.RangeUsed();

                if (usedRange != null)
                {
                    usedRange.Style.Border.OutsideBorder =
                        XLBorderStyleValues.Thin;

                    usedRange.Style.Border.InsideBorder =
                        XLBorderStyleValues.Thin;
                }

                // Columns are sized to fit their content and then capped at 45 so long text does
                // not produce very wide columns.
                ws.Columns().AdjustToContents();

                foreach (var column in ws.Columns())
                {
                    if (column.Width > 45)
                        column.Width = 45;
                }

                ws.SheetView.FreezeRows(1);

                // The filter is applied only when there is data. In a BOQ sheet the filtered range
                // extends down through the recap rows.
                if (dt.Columns.Count > 0 && dt.Rows.Count > 0)
                {
                    ws.RangeUsed().SetAutoFilter();
                }

                usedRange = ws.RangeUsed();

                if (usedRange != null)
                {
                    // Existing print areas are cleared first so the sheet ends with exactly one
                    // area covering the current used range.
                    ws.PageSetup.PrintAreas.Clear();
                    ws.PageSetup.PrintAreas.Add(
                       usedRange.RangeAddress.ToString()
                    );
                }

                // PagesWide 1 with PagesTall 0 scales to a single page width and lets the height
                // run over as many pages as needed.
                ws.PageSetup.PagesWide = 1;
                ws.PageSetup.PagesTall = 0;

                ws.PageSetup.PageOrientation =
                    XLPageOrientation.Landscape;

                ws.PageSetup.PaperSize =
                    XLPaperSize.A4Paper;

                workbook.SaveAs(filePath);
            }

            MessageBox.Show(
                "Data berhasil diekspor ke Excel.\n\n" + filePath,
                "Export Berhasil",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }
        /// <summary>
        /// Writes every module table into one XML file. Each table is copied because a DataTable
        /// can belong to only one DataSet, and the live tables stay with the form. Each copy is
        /// renamed to its dictionary key, which is the name LoadDataFromDisk matches on.
        /// </summary>
        private void SaveDataToDisk()
        {
            try
            {
                DataSet ds = new DataSet("RABDatabase");
                foreach (var pair in _moduleTables)
                {
                    DataTable dt = pair.Value.Copy();
                    dt.TableName = pair.Key;
                    ds.Tables.Add(dt);
                }
                // WriteSchema embeds column types in the file so ReadXml can restore them. The
                // file at `_dataPath` is overwritten on each save.
                ds.WriteXml(_dataPath, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Gagal menyimpan data: {ex.Message}", "Error Storage", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Replaces module tables with those saved in `_dataPath`. A missing file changes nothing.
        /// File tables with no matching key are ignored, and keys absent from the file keep their
        /// current tables.
        /// </summary>
        private void LoadDataFromDisk()
        {
            try
            {
                if (File.Exists(_dataPath))
                {
                    DataSet ds = new DataSet();
                    // ReadXml picks up the schema written inline by SaveDataToDisk, so columns
                    // come back with their saved types.
                    ds.ReadXml(_dataPath);
                    foreach (DataTable dt in ds.Tables)
                    {
                        if (_moduleTables.ContainsKey(dt.TableName))
                        {
                            // BOQ and realisation tables saved without a "Kode Proyek" column
                            // gain it here; existing rows get DBNull in that column.
                            if ((dt.TableName == "BOQ" || dt.TableName == "JADWAL_REALISASI") &&
                            !dt.Columns.Contains("Kode Proyek"))
                            {
                                dt.Columns.Add(
                                    "Kode Proyek",
                                    typeof(string)
                                );
                            }

                            // The loaded table replaces the dictionary entry outright instead of
                            // being merged into the existing table.
                            _moduleTables[dt.TableName] = dt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure is shown as a warning and the load stops. If ReadXml itself
                // throws, every module table stays as it was.
                MessageBox.Show($"Gagal memuat data tersimpan: {ex.Message}", "Error Storage", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
