/*
 * Checks the Kurva-S window reached from Time Schedule. The plan curve is built from the JADWAL
 * weights spread evenly over each item's weeks and accumulated to 100 %. Typed cumulative
 * realisation is capped, drawn and kept per project. The chart's private arrays are read directly,
 * and the rendered bitmap is scanned for its two line colours. A second project then checks that
 * its realisation is stored apart from the first, and that both survive a restart from the saved
 * XML.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    public class KurvaSTests
    {
        [Fact]
        public void KurvaSDrawsThePlanToHundredAndTheTypedRealisation()
        {
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                var tables = Ui.Tables(main);
                tables["PROYEK"].Rows.Add("P-01", "Gedung Kantor", "PT Klien", "Bandung");
                // 60 % over weeks 1-2 and 40 % over weeks 2-4 overlap in week 2.
                tables["JADWAL"].Rows.Add("P-01", "PEKERJAAN PERSIAPAN", "Galian", 60m, 1, 2);
                // The last two values are the start week and the number of weeks, so 60 % over 2
                // weeks gives 30 a week and 40 % over 3 weeks gives 13.33 a week.
                tables["JADWAL"].Rows.Add("P-01", "PEKERJAAN STRUKTUR", "Beton", 40m, 2, 3);
                Ui.Call(main, "LoadProyekAktif");
                Ui.Click(main, "Time Schedule");

                decimal[] rencana = null!, realisasi = null!;
                int rencanaPixels = 0, realisasiPixels = 0;
                using (new Modals(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, g => g.Columns.Contains("Realisasi Kumulatif (%)"));
                    grid.Rows[0].Cells["Realisasi Kumulatif (%)"].Value = 25m;
                    // 120 is typed on purpose to show that a realisation above 100 is stored as
                    // 100.
                    grid.Rows[1].Cells["Realisasi Kumulatif (%)"].Value = 120m;
                    Ui.Click(f, "Perbarui Grafik");
                    var chart = Ui.Find<ChartKurvaSPanel>(f, c => true);
                    // Both arrays start at week 0, so each has one more entry than the four
                    // scheduled weeks.
                    rencana = Ui.Get<decimal[]>(chart, "_rencana");
                    realisasi = Ui.Get<decimal[]>(chart, "_realisasi");
                    using var bitmap = new Bitmap(chart.Width, chart.Height);
                    chart.DrawToBitmap(bitmap, new Rectangle(Point.Empty, chart.Size));
                    // Each curve is counted by its exact RGB value. Over 100 matching pixels means
                    // the line was actually painted, not just computed.
                    for (int x = 0; x < bitmap.Width; x++)
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            var c = bitmap.GetPixel(x, y);
                            if (c.R == 79 && c.G == 70 && c.B == 229) rencanaPixels++;
                            if (c.R == 52 && c.G == 211 && c.B == 153) realisasiPixels++;
                        }
                    Ui.Click(f, "Tutup");
                }))
                    Ui.Click(main, "Lihat Kurva-S");

                // Cumulative plan: week 1 = 30, week 2 = 30 + 30 + 13.33 = 73.33, week 3 = 86.67,
                // week 4 = 100.
                Assert.Equal(new[] { 0m, 30m, 73.33m, 86.67m, 100m }, rencana);
                // Weeks 3 and 4 were left untyped and come out as 0. They are not carried forward
                // from week 2.
                Assert.Equal(new[] { 0m, 25m, 100m, 0m, 0m }, realisasi);
                Assert.True(rencanaPixels > 100 && realisasiPixels > 100, $"{rencanaPixels} / {realisasiPixels}");

                // P-02's window shows none of P-01's realisation, and typing P-02's keeps P-01's, also after a restart.
                tables["PROYEK"].Rows.Add("P-02", "Gudang", "PT Lain", "Bogor");
                tables["JADWAL"].Rows.Add("P-02", "PEKERJAAN PERSIAPAN", "Urugan", 100m, 1, 1);
                Ui.Call(main, "LoadProyekAktif");
                // Index 1 is P-02, since `LoadProyekAktif` was called again after P-02 was added.
                Ui.Get<ComboBox>(main, "cmbProyekAktif").SelectedIndex = 1;
                object shown = null!;
                using (new Modals(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, g => g.Columns.Contains("Realisasi Kumulatif (%)"));
                    shown = grid.Rows[0].Cells["Realisasi Kumulatif (%)"].Value;
                    grid.Rows[0].Cells["Realisasi Kumulatif (%)"].Value = 10m;
                    Ui.Click(f, "Perbarui Grafik");
                    Ui.Click(f, "Tutup");
                }))
                    Ui.Click(main, "Lihat Kurva-S");
                // P-02's first week starts at 0 even though P-01 has 25 in its week 1.
                Assert.Equal(0m, shown);
                using var restarted = Ui.StartMain(xml: File.ReadAllText(Path.Combine(Application.StartupPath, "RAB_Data.xml")));
                // `0.##` drops trailing zeros so 25.00 prints as "25". Sorting makes the check
                // independent of row order in the reloaded table.
                Assert.Equal(new[] { "P-01 1 25", "P-01 2 100", "P-01 3 0", "P-01 4 0", "P-02 1 10" }, Ui.Tables(restarted)["JADWAL_REALISASI"].Rows.Cast<DataRow>()
                    .Select(r => $"{r["Kode Proyek"]} {r["Minggu Ke"]} {(decimal)r["Realisasi Kumulatif (%)"]:0.##}").OrderBy(t => t));
            });
        }
    }
}
