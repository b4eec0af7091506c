/*
 * Drives the main window through its RAB, Bill of Quantities and Time Schedule pages on one UI
 * thread per test, then checks the data tables, the message texts and the exported workbook. Each
 * test starts a fresh MainForm with two projects in different regions, so region filtering and
 * per-project scoping can be checked. Modal dialogs are answered in the order they open: the first
 * handler drives the form itself and later handlers press the message boxes. Because of that
 * order, Texts[n] is the nth dialog to open and the recap message falls at a fixed index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    /// <summary>
    /// RAB manual items (FormRABModal), Generate BOQ with its prompts, parameter panel and Excel
    /// export, and the time schedule synced from the BOQ.
    /// </summary>
    public class RabBoqScheduleTests
    {
        /// <summary>
        /// Province and regency of P-01, shared by the projects, the AHS rows and the seeded RAB
        /// data so that region matching lines up.
        /// </summary>
        private const string Diy = "Daerah Istimewa Yogyakarta", Sleman = "Kabupaten Sleman";

        /// <summary>MainForm on empty data with P-01 (Sleman) and P-02 (Denpasar), P-01 active.</summary>
        private static MainForm Start(out Dictionary<string, DataTable> t)
        {
            // Every test begins from empty tables, so the only rows are the ones each test adds.
            var main = Ui.StartMain();
            t = Ui.Tables(main);
            foreach (var (kode, prov, kab) in new[] { ("P-01", Diy, Sleman), ("P-02", "Bali", "Kota Denpasar") })
            {
                // The constructor values fill the first four PROYEK columns in table order;
                // province and regency are then set by name.
                var p = t["PROYEK"].Rows.Add(kode, "Proyek " + kode, "PT Klien", kab);
                p["Provinsi"] = prov;
                p["Kabupaten/Kota"] = kab;
            }
            // LoadProyekAktif runs again so the active-project combo picks up the rows just added,
            // with P-01 at index 0.
            Ui.Call(main, "LoadProyekAktif");
            return main;
        }

        /// <summary>
        /// Seeds RAB or BOQ rows for a project, with No always "9", so any later renumbering by the
        /// app can be seen.
        /// </summary>
        private static void Rows(DataTable dt, string kode, params (string divisi, string uraian, decimal vol, decimal harga)[] items)
        {
            foreach (var (divisi, uraian, vol, harga) in items)
            {
                var r = dt.NewRow();
                r["Kode Proyek"] = kode; r["No"] = "9"; r["Divisi"] = divisi; r["Uraian Pekerjaan"] = uraian;
                r["Volume"] = vol; r["Satuan"] = "m3"; r["Harga Satuan (Rp)"] = harga;
                // The total is filled by hand only when the column is not computed; otherwise the
                // table derives it from volume and price.
                if (dt.Columns["Total Biaya (Rp)"].Expression == "") r["Total Biaya (Rp)"] = vol * harga;
                dt.Rows.Add(r);
            }
        }

        /// <summary>
        /// Totals are 1,062,500, 10,000,000 and 6,000,000, which gives a project total of
        /// 17,062,500 used by the BOQ and schedule tests.
        /// </summary>
        private static readonly (string, string, decimal, decimal)[] P01 =
        {
            ("PEKERJAAN PERSIAPAN", "Galian tanah", 12.5m, 85000m),
            ("PEKERJAAN STRUKTUR", "Beton fc 20", 8m, 1250000m),
            ("PEKERJAAN ARSITEKTUR", "Pasangan bata", 40m, 150000m),
        };

        /// <summary>
        /// Switching the combo index changes the active project that new RAB items and BOQ
        /// generation use.
        /// </summary>
        private static void Project(MainForm main, int index) => Ui.Get<ComboBox>(main, "cmbProyekAktif").SelectedIndex = index;

        /// <summary>
        /// Answers a one-field prompt by filling its first text box and pressing OK.
        /// </summary>
        private static Action<Form> Input(string value) => f => { Ui.All(f).OfType<TextBox>().First().Text = value; Ui.Press("OK")(f); };

        /// <summary>
        /// Fills the RAB item form with an AHS chosen by its index in the region-filtered list,
        /// then saves.
        /// </summary>
        private static Action<Form> RabItem(int ahs, decimal volume) => f =>
        {
            Ui.Get<ComboBox>(f, "cmbDivisi").Text = "PEKERJAAN PERSIAPAN";
            Ui.Get<ComboBox>(f, "cmbAHS").SelectedIndex = ahs;
            Ui.Get<TextBox>(f, "txtVolume").Text = volume.ToString();
            Ui.Click(f, "Simpan");
        };

        /// <summary>The FormInputModal text box beside the label of a column.</summary>
        private static TextBox Field(Form f, string column)
        {
            var label = Ui.All(f).OfType<Label>().First(l => l.Text == column);
            // The text box sits 3 pixels above its label, so it is matched by that offset, not by
            // its name.
            return Ui.All(f).OfType<TextBox>().First(b => b.Top == label.Top - 3);
        }

        [Fact]
        public void ManualRabItemsOfferTheRegionsAhsAndAreNumberedPerProject()
        {
            Ui.Sta(() =>
            {
                using var main = Start(out var t);
                // Two AHS rows match P-01's region and one matches P-02's, so each project should
                // be offered only its own region's codes.
                foreach (var (kode, harga, prov, kab) in new[] { ("A.01", 85000m, Diy, Sleman), ("A.02", 1250000m, Diy, Sleman), ("B.01", 40000m, "Bali", "Kota Denpasar") })
                    t["ANALISA"].Rows.Add(kode, "Item " + kode, "m3", "PEKERJAAN PERSIAPAN", "-", harga, prov, kab);
                Ui.Click(main, "Rencana Anggaran");

                object[] offered = null!;
                // The form is saved three times: with no division (Texts[1]), with volume 0
                // (Texts[2]), then valid (the OK in Texts[3]).
                using (var m = new Modals(f =>
                {
                    offered = Ui.Get<ComboBox>(f, "cmbAHS").Items.Cast<DataRowView>().Select(r => r["Kode AHS"]).ToArray();
                    Ui.Click(f, "Simpan");
                    Ui.Get<ComboBox>(f, "cmbDivisi").Text = "PEKERJAAN PERSIAPAN";
                    Ui.Get<TextBox>(f, "txtVolume").Text = "0";
                    Ui.Click(f, "Simpan");
                    RabItem(0, 12.5m)(f);
                }, Ui.Press("OK"), Ui.Press("OK"), Ui.Press("OK")))
                {
                    Ui.Click(main, "RAB Manual");
                    Assert.Contains("Divisi Pekerjaan belum dipilih", m.Texts[1]);
                    Assert.Contains("harus lebih besar dari 0", m.Texts[2]);
                }
                // B.01 belongs to Bali, so it is missing from P-01's list.
                Assert.Equal(new object[] { "A.01", "A.02" }, offered);

                Project(main, 1);
                // For P-02, index 0 is B.01: 100 × 40,000 = 4,000,000.
                using (new Modals(RabItem(0, 100m), Ui.Press("OK"))) Ui.Click(main, "RAB Manual");
                Project(main, 0);
                // For P-01, index 1 is A.02: 8 × 1,250,000 = 10,000,000. It is numbered 2 because
                // numbering counts only P-01's rows, not P-02's row in between.
                using (new Modals(RabItem(1, 8m), Ui.Press("OK"))) Ui.Click(main, "RAB Manual");

                var rab = t["RAB"].AsEnumerable().Select(r => ($"{r["Kode Proyek"]} {r["No"]} {r["Uraian Pekerjaan"]}", (decimal)r["Total Biaya (Rp)"]));
                // Rows keep insertion order, and the first item is 12.5 × 85,000 = 1,062,500.
                Assert.Equal(new[] { ("P-01 1 Item A.01", 1062500m), ("P-02 1 Item B.01", 4000000m), ("P-01 2 Item A.02", 10000000m) }, rab);

                var grid = Ui.Get<DataGridView>(main, "dgvMaster");
                grid.CurrentCell = grid.Rows[0].Cells[0];
                using (new Modals(f => { Ui.Get<TextBox>(f, "txtVolume").Text = "20"; Ui.Click(f, "Simpan"); }, Ui.Press("OK")))
                    Ui.Click(main, "Edit");
                // Editing the volume to 20 gives 20 × 85,000 = 1,700,000, and the item keeps its
                // No "1".
                Assert.Equal(("1", 1700000m), ((string)t["RAB"].Rows[0]["No"], (decimal)t["RAB"].Rows[0]["Total Biaya (Rp)"]));
            });
        }

        [Fact]
        public void GenerateBoqTakesTheActiveProjectsRabShowsTheRecapAndExportsIt()
        {
            // A unique temp file stops runs from clashing; the workbook is read after the UI
            // thread has finished.
            string path = Path.Combine(Path.GetTempPath(), $"boq_{Guid.NewGuid():N}.xlsx");
            Ui.Sta(() =>
            {
                using var main = Start(out var t);
                Rows(t["RAB"], "P-01", P01);
                Rows(t["RAB"], "P-02", ("PEKERJAAN FINISHING", "Cat tembok", 100m, 40000m));
                // P-02 already has a BOQ row, so generating P-01's BOQ must add rows without
                // replacing another project's.
                Rows(t["BOQ"], "P-02", ("PEKERJAAN FINISHING", "Cat tembok", 100m, 40000m));
                Ui.Click(main, "Bill of Quantities");

                // Prompts for profit, contingency and VAT come first, then two OK boxes; the recap
                // is the fifth dialog, Texts[4].
                using (var m = new Modals(Input("12.5"), Input("5"), Input("11"), Ui.Press("OK"), Ui.Press("OK")))
                {
                    Ui.Click(main, "Generate BOQ");
                    // Worked chain: 17,062,500 + 12.5% profit 2,132,812.5 + 5% contingency 853,125
                    // = 20,048,437.5; 11% VAT on that is 2,205,328.125, giving a grand total of
                    // 22,253,765.625.
                    foreach (var line in new[] { $"Total Pekerjaan : Rp {17062500m:N0}", $"Profit ({12.5m:0.##}%) : Rp {2132812.5m:N0}",
                        $"Contingency (5%) : Rp {853125m:N0}", $"Subtotal Sebelum PPN : Rp {20048437.5m:N0}", $"PPN (11%) : Rp {2205328.125m:N0}", $"Grand Total : Rp {22253765.625m:N0}" })
                        Assert.Contains(line, m.Texts[4]);
                }
                // P-02's old row stays first, and P-01's three RAB items are appended in order.
                Assert.Equal(new[] { "P-02", "P-01", "P-01", "P-01" }, t["BOQ"].AsEnumerable().Select(r => (string)r["Kode Proyek"]));
                Assert.Equal(22253765.625m, Ui.Get<decimal>(main, "_boqGrandTotal"));
                // The parameter panel shows the rates just entered.
                Assert.Equal(12.5m, Ui.Find<NumericUpDown>(main, n => n.Name == "numProfit").Value);

                using (new Modals(Ui.ChooseFile(path), Ui.Press("OK")))
                    Ui.Click(main, "Cetak / Export");
            });

            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet("BOQ");
                // The sheet header names the active project, and P-02's item is absent from it.
                Assert.Equal("P-01", ws.Cell("B3").GetString());
                // Finds the row of a recap label and reads the amount in column 7.
                decimal Line(string label) => ws.CellsUsed().First(c => c.GetString() == label).WorksheetRow().Cell(7).GetValue<decimal>();
                Assert.DoesNotContain(ws.CellsUsed(), c => c.GetString() == "Cat tembok");
                Assert.Equal(17062500m, Line("TOTAL PEKERJAAN"));
                // The sheet label shows the rate with no decimals, while the dialog shows it with
                // up to two.
                Assert.Equal(2132812.5m, Line($"PROFIT ({12.5m:0}%)"));
                Assert.Equal(22253765.625m, Line("GRAND TOTAL"));
            }
            File.Delete(path);
        }

        [Fact]
        public void ScheduleIsSyncedFromTheBoqEditedAndKeptAfterRestart()
        {
            Ui.Sta(() =>
            {
                string xml;
                using (var main = Start(out var t))
                {
                    // The schedule is built from the BOQ table, not the RAB: weights 1,062,500,
                    // 10,000,000 and 6,000,000 out of 17,062,500.
                    Rows(t["BOQ"], "P-01", P01);
                    Ui.Click(main, "Time Schedule");
                    using (new Modals(Ui.Press("OK"))) Ui.Click(main, "Sinkronkan");
                    // The shares 6.227%, 58.608% and 35.165% are rounded to two decimals.
                    Assert.Equal(new[] { 6.23m, 58.61m, 35.16m }, t["JADWAL"].AsEnumerable().Select(r => (decimal)r["Bobot (%)"]));

                    var grid = Ui.Get<DataGridView>(main, "dgvMaster");
                    // Row 1 is "Beton fc 20".
                    grid.CurrentCell = grid.Rows[1].Cells[0];
                    using (var m = new Modals(f =>
                    {
                        // A non-numeric week must be refused with a message (Texts[1]) before
                        // valid values are saved (Texts[2]).
                        Field(f, "Minggu Mulai").Text = "dua";
                        // A throw here would end the whole run, so it ends only the dialog.
                        try { Ui.Click(f, "Simpan"); } catch { f.Close(); return; }
                        Field(f, "Minggu Mulai").Text = "2";
                        Field(f, "Durasi (Minggu)").Text = "4";
                        Ui.Click(f, "Simpan");
                    }, Ui.Press("OK"), Ui.Press("OK")))
                    {
                        Ui.Click(main, "Edit");
                        Assert.Contains("Minggu Mulai harus berupa angka", m.Texts[1]);
                    }
                    // A second sync keeps the weeks the user set.
                    using (new Modals(Ui.Press("OK"))) Ui.Click(main, "Sinkronkan");
                    // Closing the window saves the data to RAB_Data.xml beside the executable, and
                    // the restart reads that file back.
                    main.Close();
                    xml = File.ReadAllText(Path.Combine(Application.StartupPath, "RAB_Data.xml"));
                }

                using var again = Ui.StartMain(xml: xml);
                var row = Ui.Tables(again)["JADWAL"].Select("[Uraian Pekerjaan] = 'Beton fc 20'").Single();
                // The weight from the sync and the weeks set by hand all survive both the second
                // sync and the restart.
                Assert.Equal((58.61m, 2, 4), ((decimal)row["Bobot (%)"], (int)row["Minggu Mulai"], (int)row["Durasi (Minggu)"]));
            });
        }

        [Fact]
        public void RecapAddsProfitAndContingencyOnTheBaseAndVatOnTheSubtotalAndRefusesABadRate()
        {
            Ui.Sta(() =>
            {
                using var main = Start(out var t);
                // The last five slots receive profit, contingency, subtotal, VAT and grand total,
                // written back by reflection.
                var args = new object[] { 100000000m, 10m, 5m, 11m, 0m, 0m, 0m, 0m, 0m };
                Ui.Call(main, "HitungRekapBiaya", args);
                // 10% and 5% of 100,000,000 give 110,000,000 + ... = 115,000,000; 11% VAT gives
                // 12,650,000, and 127,650,000 in total.
                Assert.Equal(new object[] { 10000000m, 5000000m, 115000000m, 12650000m, 127650000m }, args.Skip(4));

                Rows(t["RAB"], "P-01", ("PEKERJAAN PERSIAPAN", "Galian", 10m, 1000000m));
                Ui.Click(main, "Bill of Quantities");
                // The first prompt gets 150%, which is out of range, so generation stops after the
                // error box.
                using (var m = new Modals(Input("150"), Ui.Press("OK")))
                {
                    Ui.Click(main, "Generate BOQ");
                    Assert.Contains("antara 0% sampai 100%", m.Texts[1]);
                }
                // A refused rate leaves the BOQ empty.
                Assert.Empty(t["BOQ"].Rows);

                // With VAT switched off the grand total is the subtotal.
                Ui.Find<CheckBox>(main, c => c.Name == "chkPPN").Checked = false;
                // All three prompts are still answered; the 10,000,000 base gives 1,000,000 profit
                // and 500,000 contingency.
                using (new Modals(Input("10"), Input("5"), Input("11"), Ui.Press("OK"), Ui.Press("OK"))) Ui.Click(main, "Generate BOQ");
                // VAT is 0, so the grand total equals the 11,500,000 subtotal.
                Assert.Equal((0m, 11500000m), (Ui.Get<decimal>(main, "_boqPPN"), Ui.Get<decimal>(main, "_boqGrandTotal")));
            });
        }

        [Fact]
        public void WeightsAreEachItemsShareOfTheProjectsBoqAndOtherProjectsScheduleStays()
        {
            Ui.Sta(() =>
            {
                using var main = Start(out var t);
                // Totals of 1, 2 and 0 make a base of 3, so the weights are 33.33, 66.67 and 0.
                Rows(t["BOQ"], "P-01", ("A", "Satu", 1m, 1m), ("A", "Dua", 1m, 2m), ("B", "Nol", 1m, 0m));
                // P-02 has a schedule row but no BOQ, so syncing P-01 must leave it alone.
                t["JADWAL"].Rows.Add("P-02", "X", "Lain", 100m, 3, 2);
                Ui.Click(main, "Time Schedule");
                using (new Modals(Ui.Press("OK"))) Ui.Click(main, "Sinkronkan");
                // New rows start at week 1 with a duration of 1, and a zero-cost item still gets a
                // row with weight 0.
                Assert.Equal(new[] { ("P-02", "Lain", 100m, 3, 2), ("P-01", "Satu", 33.33m, 1, 1), ("P-01", "Dua", 66.67m, 1, 1), ("P-01", "Nol", 0m, 1, 1) },
                    t["JADWAL"].AsEnumerable().Select(r => ((string)r[0], (string)r[2], (decimal)r[3], (int)r[4], (int)r[5])));

                // A project whose BOQ is gone loses its schedule; the other project keeps its own.
                foreach (var r in t["BOQ"].Select("[Kode Proyek] = 'P-01'")) r.Delete();
                // With P-01's BOQ deleted, the sync reports it as empty and drops its schedule
                // rows.
                using (var m = new Modals(Ui.Press("OK")))
                {
                    Ui.Click(main, "Sinkronkan");
                    Assert.Contains("BOQ proyek P-01 kosong", m.Texts[0]);
                }
                // Only P-02's row remains.
                Assert.Equal("P-02", (string)t["JADWAL"].AsEnumerable().Single()["Kode Proyek"]);
            });
        }
    }
}
