/*
 * Writes each PDF report from a seeded project through the Laporan page and FormPilihLaporan,
 * saves it via the file dialog, and reads its text back with the `pdftotext` tool. The assertions
 * then match layout text with regular expressions: paging and repeated headers, a row's figures,
 * and the recap computed from the RAB totals. The Kurva-S report is also opened with PdfSharp to
 * check that its page is landscape and that it holds an image. A project with no rows of its own
 * is refused before any file dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    /// <summary>
    /// Each report is written from Laporan → "Cetak / Export" → FormPilihLaporan, saved through the
    /// file dialog and read back with pdftotext.
    /// </summary>
    public class PdfReportTests
    {
        /// <summary>
        /// The caller owns and disposes the returned form. `LoadProyekAktif` has to run after the
        /// rows are added so that P-01 becomes the active project.
        /// </summary>
        private static MainForm StartWithProject(int rabRows, out Dictionary<string, DataTable> tables)
        {
            var main = Ui.StartMain();
            tables = Ui.Tables(main);
            tables["PROYEK"].Rows.Add("P-01", "Gedung Kantor Dinas", "Dinas PU", "Jl. Asia Afrika, Bandung");
            // The PROFIL row already exists after `StartMain`, so it is filled in rather than
            // added.
            var profil = tables["PROFIL"].Rows[0];
            profil["Nama Perusahaan"] = "CV Karya Bangun";
            profil["Alamat"] = "Jl. Merdeka 10";
            profil["Telepon"] = "022-7654321";
            profil["Nama Drafter"] = "Rina Lestari";
            profil["Nama Penyetuju"] = "Bambang Sutrisno";
            // Row i has volume 2.5 and unit price 1000 × i, and odd and even rows alternate
            // between two divisions.
            for (int i = 1; i <= rabRows; i++)
                tables["RAB"].Rows.Add("P-01", i.ToString(), i % 2 == 0 ? "PEKERJAAN STRUKTUR" : "PEKERJAAN PERSIAPAN", $"Pekerjaan nomor {i}", 2.5m, "m3", 1000m * i);
            Ui.Call(main, "LoadProyekAktif");
            return main;
        }

        /// <summary>Chooses a report in FormPilihLaporan and saves it to a new file; returns its text.</summary>
        private static string Cetak(MainForm main, string report, out List<string> messages)
        {
            string path = Path.Combine(Path.GetTempPath(), $"laporan_{Guid.NewGuid():N}.pdf");
            Ui.Click(main, "Laporan");
            // The picker handler clicks the report button and closes the picker. The file dialog
            // gets the new path, and the question asked after saving is answered No.
            using (var modals = new Modals(f => { Ui.Click(f, report); f.Close(); }, Ui.ChooseFile(path), Ui.Press("No")))
            {
                Ui.Click(main, "Cetak / Export");
                messages = modals.Texts;
            }
            // On failure the collected dialog texts are shown, so a refusal message explains why
            // no file was written.
            Assert.True(File.Exists(path), string.Join(" | ", messages));
            // `-layout` keeps the columns on one line, which the regexes below depend on, and "-"
            // sends the text to standard output. `pdftotext` must be on the PATH.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true, UseShellExecute = false })!;
            // Standard output is read to the end before waiting for exit, so a full pipe cannot
            // block the child process.
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text;
        }

        [Fact]
        public void RabReportRunsOverPagesWithItsHeaderRecapAndSignatures()
        {
            Ui.Sta(() =>
            {
                using var main = StartWithProject(65, out _);
                string text = Cetak(main, "Laporan RAB", out _);

                // The page count is taken from the first page's footer.
                int pages = int.Parse(Regex.Match(text, @"Halaman 1 dari (\d+)").Groups[1].Value);
                Assert.True(pages >= 2);
                // The column header appears once per page, so it is repeated on every page.
                Assert.Equal(pages, Regex.Matches(text, @"Uraian Pekerjaan\s+Volume").Count);
                Assert.Contains("CV Karya Bangun", text);
                Assert.Contains(": Gedung Kantor Dinas", text);
                // Row 65: unit price 65 × 1000 = 65,000 and total 2.5 × 65,000 = 162,500.
                Assert.Matches(@"\d+\s+Pekerjaan nomor 65\s+2\.50\s+m3\s+65,000\s+162,500", text);
                // 2.5 × 1000 × (1 + … + 65) = 5,362,500; profit 10 %, contingency 5 %, PPN 11 %.
                foreach (var line in new[] { @"Total Pekerjaan\s+Rp 5,362,500", @"Profit \(10%\)\s+Rp 536,250", @"Contingency \(5%\)\s+Rp 268,125",
                                              @"Subtotal Sebelum PPN\s+Rp 6,166,875", @"PPN \(11%\)\s+Rp 678,356", @"GRAND TOTAL\s+Rp 6,845,231" })
                    Assert.Matches(line, text);
                // The drafter and approver names from PROFIL appear in the signature block.
                Assert.Contains("Rina Lestari", text);
                Assert.Contains("Bambang Sutrisno", text);
            });
        }

        [Fact]
        public void BoqReportPrintsItsRowsAndTheRecap()
        {
            Ui.Sta(() =>
            {
                using var main = StartWithProject(0, out var tables);
                tables["BOQ"].Rows.Add("P-01", "1", "PEKERJAAN PERSIAPAN", "Galian tanah", 10m, "m3", 95500m, 955000m);
                tables["BOQ"].Rows.Add("P-01", "2", "PEKERJAAN STRUKTUR", "Beton fc 20 MPa", 4m, "m3", 1250000m, 5000000m);
                string text = Cetak(main, "Laporan BOQ", out _);

                Assert.Matches(@"2\s+Beton fc 20 MPa\s+4\.00\s+m3\s+1,250,000\s+5,000,000", text);
                Assert.Matches(@"Total Pekerjaan\s+Rp 5,955,000", text);
                // 5,955,000 × 1.15 = 6,848,250, and × 1.11 = 7,601,557.5, which prints rounded to
                // 7,601,558.
                Assert.Matches(@"GRAND TOTAL\s+Rp 7,601,558", text);
                Assert.Contains("Halaman 1 dari 1", text);
            });
        }

        [Fact]
        public void KurvaSReportIsLandscapeWithTheChartAndTheWeeklyTable()
        {
            Ui.Sta(() =>
            {
                using var main = StartWithProject(0, out var tables);
                tables["JADWAL"].Rows.Add("P-01", "PEKERJAAN PERSIAPAN", "Galian", 60m, 1, 2);
                tables["JADWAL"].Rows.Add("P-01", "PEKERJAAN STRUKTUR", "Beton", 40m, 2, 3);
                // The P-02 row shows that realisation is taken only from the active project.
                tables["JADWAL_REALISASI"].Rows.Add("P-02", 1, 50m);
                tables["JADWAL_REALISASI"].Rows.Add("P-01", 1, 20m);
                string text = Cetak(main, "Kurva-S", out _);

                // Week 1: 30 planned that week, 30 cumulative, and realisation 20 from P-01 (not
                // P-02's 50).
                Assert.Matches(@"1\s+30\.00\s+30\.00\s+20\.00", text);
                // Week 4 carries only the second item's 40 / 3 = 13.33 and reaches 100 cumulative.
                // It has no realisation row, so it shows 0.
                Assert.Matches(@"4\s+13\.33\s+100\.00\s+0\.00", text);
                Assert.Contains("KURVA-S", text);
                // `Cetak` does not return its path, so the newest `laporan_*.pdf` in the temp
                // folder is taken as the one just written.
                string pdf = Directory.GetFiles(Path.GetTempPath(), "laporan_*.pdf").OrderBy(File.GetLastWriteTimeUtc).Last();
                var page = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Pages[0];
                // A page wider than it is tall means landscape.
                Assert.True(page.Width.Point > page.Height.Point);
                // An "/Image" object in the raw PDF shows that the chart was embedded as a
                // picture.
                Assert.Contains("/Image", File.ReadAllText(pdf));
            });
        }

        [Fact]
        public void AProjectWithNoRabOrScheduleRowsIsRefusedWithAMessage()
        {
            Ui.Sta(() =>
            {
                using var main = StartWithProject(0, out var tables);
                // Rows exist only for P-02, so the active P-01 has nothing to print.
                tables["RAB"].Rows.Add("P-02", "1", "PEKERJAAN PERSIAPAN", "Galian proyek lain", 1m, "m3", 1000m);
                tables["JADWAL"].Rows.Add("P-02", "PEKERJAAN PERSIAPAN", "Galian proyek lain", 100m, 1, 1);
                Ui.Click(main, "Laporan");
                foreach (var (report, message) in new[] { ("Laporan RAB", "RAB untuk proyek aktif masih kosong."), ("Kurva-S", "Data Time Schedule masih kosong.") })
                {
                    using var modals = new Modals(f => { Ui.Click(f, report); f.Close(); }, Ui.Press("OK"));
                    Ui.Click(main, "Cetak / Export");
                    // The refusal is the first message after the picker, and no file dialog is
                    // answered.
                    Assert.Contains(message, modals.Texts[1]);
                }
            });
        }
    }
}
