/*
 * Builds a styled HTML budget report from document details and a list of work items, then writes
 * it to disk as one string.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using RABProApp.Models;

namespace RABProApp.Services
{
    public class PdfExportService
    {
        public static void GenerateHtmlReport(string noDokumen, string namaProyek, string klien, List<Pekerjaan> items, string outputPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<!DOCTYPE html><html><head><meta charset='UTF-8'>
            <style>
                body { font-family: Arial, sans-serif; font-size: 9.5pt; color: #2c3e50; }
                .kop { border-bottom: 3px double #1a365d; padding-bottom: 10px; margin-bottom: 20px; }
                .title { font-size: 16pt; font-weight: bold; color: #1a365d; }
                table { width: 100%; border-collapse: collapse; margin-bottom: 20px; }
                th { background-color: #1a365d; color: white; padding: 8px; border: 1px solid #1a365d; }
                td { padding: 7px; border: 1px solid #cbd5e0; }
                .text-center { text-align: center; } .text-right { text-align: right; }
            </style></head><body>
            <div class='kop'><div class='title'>CV KARYA CONTOH SEJAHTERA</div></div>
            <h2>RENCANA ANGGARAN BIAYA (RAB) - .NET 10</h2>");
            // Header values are HTML-encoded so characters like < or & in user text show as text
            // instead of breaking the markup.
            sb.Append($"<p>No. Dokumen: {WebUtility.HtmlEncode(noDokumen)}<br>Proyek: {WebUtility.HtmlEncode(namaProyek)}<br>Klien: {WebUtility.HtmlEncode(klien)}</p>");
            sb.Append(@"<table><thead><tr><th>NO</th><th>KATEGORI</th><th>PEKERJAAN</th><th>VOL</th><th>SAT</th><th>HARGA</th><th>TOTAL</th></tr></thead><tbody>");

            decimal grandTotal = 0;
            int no = 1;
            foreach (var item in items)
            {
                // The grand total adds up each item's stored TotalBiaya and does not recompute
                // Volume times HargaSatuan. An empty list gives a table with only a zero total
                // row.
                grandTotal += item.TotalBiaya;
                // Interpolated N2/N0 formats use the current culture, so thousands and decimal
                // separators change with the machine's locale.
                sb.Append($"<tr><td class='text-center'>{no++}</td><td>{WebUtility.HtmlEncode(item.Kategori)}</td><td>{WebUtility.HtmlEncode(item.NamaPekerjaan)}</td><td class='text-center'>{item.Volume:N2}</td><td class='text-center'>{WebUtility.HtmlEncode(item.Satuan)}</td><td class='text-right'>{item.HargaSatuan:N0}</td><td class='text-right'>{item.TotalBiaya:N0}</td></tr>");
            }
            // colspan='6' covers the first six columns so the total sits under TOTAL.
            sb.Append($"<tr><td colspan='6' class='text-right'><b>GRAND TOTAL</b></td><td class='text-right'><b>{grandTotal:N0}</b></td></tr></tbody></table></body></html>");
            // Overwrites any existing file at outputPath.
            File.WriteAllText(outputPath, sb.ToString());
        }
    }
}
