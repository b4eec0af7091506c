/*
 * These xUnit tests drive MainForm on the thread Ui.Sta provides. Start seeds master prices for
 * two Bali regencies. The tests then script each dialog that opens through a Modals handler and
 * afterwards read the captured message texts by position. Expected AHS costs are written as sums
 * of coefficient times the regency's price, so each assertion shows which price was chosen. The
 * last three tests call DatabaseService, PdfExportService and RegionalAhsService directly, with no
 * form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using RABProApp.Forms;
using RABProApp.Models;
using RABProApp.Services;
using Xunit;

namespace RABProApp.Tests
{
    public class AnalisaAndServiceTests
    {
        /// <summary>
        /// The nine ANALISA sheet headings in order. The template test compares row 1 with them,
        /// and the upload tests take the first eight to build a sheet with a wrong column count.
        /// </summary>
        private static readonly string[] Headers = { "Kode AHS", "Item Pekerjaan", "Satuan", "Divisi", "Provinsi", "Kabupaten/Kota", "Kategori", "Nama Komponen", "Koefisien" };

        /// <summary>MainForm on empty data with master prices in two regencies of Bali, on the ANALISA page.</summary>
        private static MainForm Start()
        {
            var main = Ui.StartMain();
            var t = Ui.Tables(main);
            // Each row holds a code built as "K-" plus the name, then name, unit, price, province
            // and regency. Semen and Pekerja Ahli have different prices in Badung and Bangli.
            // Pasir and Tukang Batu are priced only in Badung, which the refusal and lookup tests
            // rely on. No ALAT rows are seeded here.
            foreach (var (table, name, price, kab) in new[] { ("MATERIAL", "Semen 50 Kg", 60000m, "Badung"), ("MATERIAL", "Semen 50 Kg", 65000m, "Bangli"),
                ("MATERIAL", "Pasir", 250000m, "Badung"), ("UPAH", "Pekerja Ahli", 120000m, "Badung"), ("UPAH", "Pekerja Ahli", 110000m, "Bangli"), ("UPAH", "Tukang Batu", 150000m, "Badung") })
                t[table].Rows.Add("K-" + name, name, "unit", price, "Bali", "Kabupaten " + kab);
            Ui.Get<Button>(main, "btnNavAnalisa").PerformClick();
            return main;
        }

        /// <summary>
        /// Copies the rows into an array, so a later change to the table does not alter what an
        /// assertion already read.
        /// </summary>
        private static DataRow[] Analisa(MainForm main) => Ui.Tables(main)["ANALISA"].Rows.Cast<DataRow>().ToArray();

        private static void Pick(Form f, string combo, string text)
        {
            var cb = Ui.Get<ComboBox>(f, combo);
            // Matches an item by its text whichever shape the combo holds: a DataRow's Name
            // column, a DataRowView's second column, or the display text. First throws when
            // nothing matches, which fails the test at the pick rather than later.
            cb.SelectedIndex = Enumerable.Range(0, cb.Items.Count).First(i => (cb.Items[i] is DataRow r ? r["Name"] : cb.Items[i] is DataRowView v ? v.Row[1] : cb.GetItemText(cb.Items[i])).ToString() == text);
        }

        private static string Upload(MainForm main, string path)
        {
            // Answers the file dialog with the path and then presses OK on the result message. The
            // last captured text is that result, which the upload tests assert on.
            using var m = new Modals(Ui.ChooseFile(path), Ui.Press("OK"));
            Ui.Call(main, "UploadAHSFromExcel");
            return m.Texts.Last();
        }

        private static string Book(params string[][] rows)
        {
            // A new GUID name per call keeps workbooks from different tests and runs apart.
            string path = Path.Combine(Path.GetTempPath(), $"ahs_{Guid.NewGuid():N}.xlsx");
            using var wb = new XLWorkbook();
            // InsertData starts at A1, so the first array passed becomes the header row and the
            // rest become data rows.
            wb.Worksheets.Add("ANALISA").Cell(1, 1).InsertData(rows);
            wb.SaveAs(path);
            return path;
        }

        /// <summary>
        /// Unit, division and province are fixed. Only the regency varies, defaulting to Badung,
        /// which has every seeded price.
        /// </summary>
        private static string[] Row(string kode, string item, string kategori, string nama, string koef, string kab = "Badung") =>
            new[] { kode, item, "m²", "PEKERJAAN DINDING", "Bali", "Kabupaten " + kab, kategori, nama, koef };

        /// <summary>
        /// Coefficient "0" is refused. The next three rows are added: Semen 0,11, Semen 0,5 and
        /// Pekerja Ahli 0.1. Removing grid row 1 drops the Semen 0,5 row, so the saved analysis
        /// keeps Semen 0.11 and Pekerja Ahli 0.1. This also shows that a comma and a dot are both
        /// read as the decimal mark.
        /// </summary>
        [Fact]
        public void ManualAhsAddAndEditPriceComponentsAtTheChosenRegency()
        {
            Ui.Sta(() =>
            {
                using var main = Start();
                using (var m = new Modals(f =>
                {
                    Ui.Get<TextBox>(f, "txtKodeAHS").Text = "AHS-01";
                    Pick(f, "cmbProvinsi", "Bali");
                    Ui.Get<ComboBox>(f, "cmbKategori").SelectedItem = "Material";
                    Pick(f, "cmbKabupatenKota", "Kabupaten Bangli");
                    foreach (var (kategori, nama, koef) in new[] { ("Material", "Semen 50 Kg", "0"), ("Material", "Semen 50 Kg", "0,11"), ("Material", "Semen 50 Kg", "0,5"), ("Upah", "Pekerja Ahli", "0.1") })
                    {
                        Ui.Get<ComboBox>(f, "cmbKategori").SelectedItem = kategori;
                        Pick(f, "cmbKomponen", nama);
                        Ui.Get<TextBox>(f, "txtKoefisien").Text = koef;
                        Ui.Click(f, "Tambah");
                    }
                    // A click on a cell of the second component selects its row for removal.
                    var detail = Ui.Get<DataGridView>(f, "dgvDetail");
                    detail.CurrentCell = detail.Rows[1].Cells[1];
                    Ui.Click(f, "Hapus Komponen");
                    Ui.Click(f, "Simpan AHS");
                }, Ui.Press("OK"), Ui.Press("OK")))
                {
                    Ui.Click(main, "AHS Manual");
                    Assert.Contains("Koefisien harus lebih besar dari 0", m.Texts[1]);
                }
                DataRow row = Analisa(main).Single();
                // The dialog chose Bangli, so Bangli prices apply: 0.11 × 65000 = 7150 and 0.1 ×
                // 110000 = 11000, giving 18150.
                Assert.Equal(new object[] { "Kabupaten Bangli", "Semen 50 Kg (0.11) + Pekerja Ahli (0.1)", 0.11m * 65000 + 0.1m * 110000 },
                    new[] { row["Kabupaten/Kota"], row["Koefisien / Komponen"], row["Biaya Satuan AHS (Rp)"] });

                var grid = Ui.Get<DataGridView>(main, "dgvMaster");
                // Selecting a cell of the only master row tells Edit which analysis to open.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                using (new Modals(f =>
                {
                    Ui.Get<TextBox>(f, "txtNamaPekerjaan").Text = "Acian";
                    ((FormAnalisaModal)f).DtDetailTemp!.Rows[0]["Koefisien"] = 0.2;
                    Ui.Click(f, "Simpan AHS");
                }, Ui.Press("OK")))
                    Ui.Click(main, "Edit");
                row = Analisa(main).Single();
                Assert.Equal(new object[] { "Acian", 0.2m * 65000 + 0.1m * 110000 }, new[] { row["Item Pekerjaan"], row["Biaya Satuan AHS (Rp)"] });
            });
        }

        /// <summary>
        /// Tests Generate AHS: a regency missing a component price is refused, a reused code is
        /// refused, an alias finds a master price, and a price with cents survives an Indonesian
        /// culture and a later edit.
        /// </summary>
        [Fact]
        public void GenerateAhsFromATemplatePricesTheChosenRegencyAndRefusesAUsedCode()
        {
            Ui.Sta(() =>
            {
                using var main = Start();
                // Builds a handler that fills code AHS-02 and the template once, then picks and
                // generates for each regency in turn within the same dialog.
                Action<Form> generate(params string[] kabs) => f =>
                {
                    Ui.Get<TextBox>(f, "txtKode").Text = "AHS-02";
                    Pick(f, "cmbProvinsi", "Bali");
                    Pick(f, "cmbTemplate", "Acian Dinding");
                    foreach (string kab in kabs) { Pick(f, "cmbKabupaten", kab); Ui.Click(f, "Generate & Simpan"); }
                };
                using (var m = new Modals(generate("Kabupaten Bangli", "Kabupaten Badung"), Ui.Press("OK"), Ui.Press("OK")))
                {
                    Ui.Click(main, "Generate");
                    // Bangli has no price for Tukang Batu, so that regency is refused before Badung is taken.
                    Assert.Contains("'Tukang Batu' belum tersedia", m.Texts[1]);
                    Assert.Contains("berhasil dibuat", m.Texts[2]);
                }
                DataRow row = Analisa(main).Single();
                // The expected cost implies the template's coefficients: 0.11 × 60000 + 0.1 ×
                // 120000 + 0.2 × 150000 = 6600 + 12000 + 30000 = 48600 at Badung prices.
                Assert.Equal(new object[] { "Kabupaten Badung", 0.11m * 60000 + 0.1m * 120000 + 0.2m * 150000 }, new[] { row["Kabupaten/Kota"], row["Biaya Satuan AHS (Rp)"] });

                using (var m = new Modals(generate("Kabupaten Badung"), Ui.Press("OK")))
                {
                    Ui.Click(main, "Generate");
                    // The same code AHS-02 in the same regency is refused, and the next line
                    // checks that no second row was added.
                    Assert.Contains("sudah ada", m.Texts[1]);
                }
                Assert.Single(Analisa(main));

                // "Excavator" is priced through its alias, and the saved name is the master row's, so an edit prices it again.
                // Under an Indonesian culture a price with cents keeps its value.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("id-ID");
                Ui.Tables(main)["ALAT"].Rows.Add("A-1", "Excavator PC200", "jam", 450000m, "Bali", "Kabupaten Badung");
                Ui.Tables(main)["UPAH"].Rows.Add("K-Kenek", "Kenek", "OH", 90000.25m, "Bali", "Kabupaten Badung");
                using (new Modals(f =>
                {
                    Ui.Get<TextBox>(f, "txtKode").Text = "G-02";
                    Pick(f, "cmbProvinsi", "Bali");
                    Pick(f, "cmbTemplate", "Pekerjaan Galian Tanah");
                    Pick(f, "cmbKabupaten", "Kabupaten Badung");
                    Ui.Click(f, "Generate & Simpan");
                }, Ui.Press("OK")))
                    Ui.Click(main, "Generate");
                // 0.08 × 450000 = 36000, 0.1 × 120000 = 12000 and 0.1 × 90000.25 = 9000.025,
                // giving 57000.025. The cents have to come through the id-ID culture set above
                // unchanged.
                decimal galian = 0.08m * 450000 + 0.1m * 120000 + 0.1m * 90000.25m;
                Assert.Equal(galian, Analisa(main).Single(r => r["Kode AHS"].ToString() == "G-02")["Biaya Satuan AHS (Rp)"]);
                var grid = Ui.Get<DataGridView>(main, "dgvMaster");
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["Kode AHS"].Value.ToString() == "G-02").Cells[0];
                string[] detail = null!;
                using (new Modals(f =>
                {
                    // The :0 format rounds to whole numbers, so the Kenek price 90000.25 appears
                    // as 90000 in the expected strings.
                    detail = ((FormAnalisaModal)f).DtDetailTemp!.Rows.Cast<DataRow>().Select(r => $"{r["Kategori"]} {r["Nama Komponen"]} {r["Harga Satuan (Rp)"]:0}").ToArray();
                    Ui.Click(f, "Simpan AHS");
                }, Ui.Press("OK")))
                    Ui.Click(main, "Edit");
                Assert.Equal(new[] { "Peralatan Excavator PC200 450000", "Upah Pekerja Ahli 120000", "Upah Kenek 90000" }, detail);
                // Generate AHS leaves Divisi empty, so the edit offers the first division instead of the code.
                row = Analisa(main).Single(r => r["Kode AHS"].ToString() == "G-02");
                Assert.Equal(new object[] { "PEKERJAAN PERSIAPAN", galian }, new[] { row["Divisi"], row["Biaya Satuan AHS (Rp)"] });
            });
        }

        [Fact]
        public void AhsTemplateFilledAndUploadedGivesPricedAnalyses()
        {
            Ui.Sta(() =>
            {
                using var main = Start();
                string path = Path.Combine(Path.GetTempPath(), $"Template_AHS_{Guid.NewGuid():N}.xlsx");
                // Three handlers in order: the template dialog picks Bali and Badung and builds
                // the template, the save dialog receives the path, and OK closes the result
                // message.
                using (new Modals(f => { Pick(f, "_cmbProvinsi", "Bali"); Pick(f, "_cmbKabupaten", "Kabupaten Badung"); Ui.Click(f, "Buat Template"); },
                    Ui.ChooseFile(path), Ui.Press("OK")))
                    Ui.Call(main, "DownloadTemplateAHS");

                using (var wb = new XLWorkbook(path))
                {
                    var ws = wb.Worksheet("ANALISA");
                    // Checks the nine headings and that the template prefilled the chosen regency
                    // in F2.
                    Assert.Equal(Headers.Concat(new[] { "Kabupaten Badung" }), Enumerable.Range(1, 9).Select(c => ws.Cell(1, c).GetString()).Concat(new[] { ws.Cell(2, 6).GetString() }));
                    // Fills columns A to D of rows 2 to 4 with the same code and item. Columns E
                    // and F are left as the template wrote them.
                    ws.Cell(2, 1).InsertData(Enumerable.Repeat(new[] { "AHS-10", "Plesteran", "m²", "PEKERJAAN DINDING" }, 3));
                    // Pasir's coefficient is a number cell, as Excel keeps a typed 0.024.
                    ws.Cell(2, 7).InsertData(new[] { new object[] { "Material", "Semen 50 Kg", "0,16" }, new object[] { "Material", "Pasir", 0.024 }, new object[] { "Upah", "Pekerja Ahli", "0,25" } });
                    wb.Save();
                }
                // Three rows sharing code AHS-10 make one analysis. Its cost is 0.16 × 60000 +
                // 0.024 × 250000 + 0.25 × 120000 = 9600 + 6000 + 30000 = 45600.
                Assert.Contains("1 AHS baru", Upload(main, path));
                DataRow row = Analisa(main).Single();
                Assert.Equal(new object[] { "AHS-10", "PEKERJAAN DINDING", "Kabupaten Badung", "Semen 50 Kg (0.16) + Pasir (0.024) + Pekerja Ahli (0.25)", 0.16m * 60000 + 0.024m * 250000 + 0.25m * 120000 },
                    new[] { row["Kode AHS"], row["Divisi"], row["Kabupaten/Kota"], row["Koefisien / Komponen"], row["Biaya Satuan AHS (Rp)"] });
            });
        }

        [Fact]
        public void AhsUploadRefusesABadFileWholeAndLeavesTheTableUnchanged()
        {
            Ui.Sta(() =>
            {
                using var main = Start();
                // Each upload breaks one rule: only eight columns, a zero coefficient, the
                // category "Bahan", or one code with two different item names.
                Assert.Contains("tepat 9 kolom", Upload(main, Book(Headers.Take(8).ToArray(), Row("A-1", "X", "Material", "Pasir", "1"))));
                Assert.Contains("harus angka > 0", Upload(main, Book(Headers, Row("A-1", "X", "Material", "Pasir", "0"))));
                Assert.Contains("Kategori harus", Upload(main, Book(Headers, Row("A-1", "X", "Bahan", "Pasir", "1"))));
                Assert.Contains("Item Pekerjaan berbeda", Upload(main, Book(Headers, Row("A-1", "X", "Material", "Pasir", "1"), Row("A-1", "Y", "Material", "Pasir", "1"))));
                // The first analysis is priced, the second names a component Bangli has no price for.
                string text = Upload(main, Book(Headers, Row("A-1", "X", "Material", "Pasir", "1"), Row("A-2", "Y", "Upah", "Tukang Batu", "1", "Bangli")));
                Assert.Contains("dibatalkan.\n\nKomponen 'Tukang Batu' tidak ditemukan", text);
                // The second analysis fails, so the first, valid one is not kept either.
                Assert.Empty(Analisa(main));
            });
        }

        [Fact]
        public void AhsPriceLookupGivesEachRegencyItsOwnPrice()
        {
            Ui.Sta(() =>
            {
                using var main = Start();
                // Reads the result as a decimal. The assertions below show that -1 stands for a
                // price not found.
                decimal Price(string kat, string nama, string kab) => (decimal)Ui.Call(main, "CariHargaKomponenAHS", kat, nama, "Bali", "Kabupaten " + kab)!;
                // The second lookup shows that category and name match regardless of case and
                // surrounding spaces. Pasir has no Bangli price, and no ALAT row exists for
                // Excavator, so both give -1.
                Assert.Equal(new[] { 60000m, 65000m, 110000m, -1m, -1m },
                    new[] { Price("Material", "Semen 50 Kg", "Badung"), Price("material", " semen 50 kg ", "Bangli"), Price("Upah", "Pekerja Ahli", "Bangli"), Price("Material", "Pasir", "Bangli"), Price("Peralatan", "Excavator", "Badung") });
            });
        }

        [Fact]
        public void DatabaseServiceAddsListsAndDeletesPekerjaanRows()
        {
            var db = new DatabaseService();
            // Counting first keeps the assertions independent of rows already in the database. The
            // new row is expected last in the list.
            int before = db.GetAllPekerjaan().Count;
            db.AddPekerjaan(new Pekerjaan { Kategori = "PEKERJAAN TANAH", NamaPekerjaan = "Galian Tanah", Volume = 12.5m, Satuan = "m³", HargaSatuan = 85000m });
            Pekerjaan added = db.GetAllPekerjaan().Last();
            Assert.Equal(before + 1, db.GetAllPekerjaan().Count);
            // TotalBiaya is 12.5 × 85000 = 1062500.
            Assert.Equal(("Galian Tanah", 12.5m, "m³", 1062500m), (added.NamaPekerjaan, added.Volume, added.Satuan, added.TotalBiaya));
            db.DeletePekerjaan(added.Id);
            Assert.DoesNotContain(db.GetAllPekerjaan(), p => p.Id == added.Id);
        }

        [Fact]
        public void HtmlReportListsTheRowsAndTheirGrandTotal()
        {
            string path = Path.Combine(Path.GetTempPath(), $"rab_{Guid.NewGuid():N}.html");
            PdfExportService.GenerateHtmlReport("RAB-001", "Rumah Contoh", "Bapak Budi", new List<Pekerjaan>
            {
                new Pekerjaan { Kategori = "PEKERJAAN TANAH", NamaPekerjaan = "Galian <Tanah> & Urug", Volume = 10m, Satuan = "m³", HargaSatuan = 85000m },
                new Pekerjaan { Kategori = "PEKERJAAN DINDING", NamaPekerjaan = "Pasangan Bata", Volume = 40m, Satuan = "m²", HargaSatuan = 125000m },
            }, path);
            string html = File.ReadAllText(path);
            // The item name must appear HTML-escaped in its cell.
            Assert.Contains("<td>Galian &lt;Tanah&gt; &amp; Urug</td>", html);
            Assert.Contains("No. Dokumen: RAB-001<br>Proyek: Rumah Contoh<br>Klien: Bapak Budi", html);
            Assert.Contains("<td>Pasangan Bata</td>", html);
            // 10 × 85000 + 40 × 125000 = 850000 + 5000000 = 5850000, formatted with N0 under the
            // current culture, like the report.
            Assert.Contains($"<b>GRAND TOTAL</b></td><td class='text-right'><b>{5850000m:N0}</b>", html);
        }

        [Fact]
        public void RegionCallsKeepRegionsAndPricesApart()
        {
            // The service works on a dictionary that starts empty. Ids come back as ints and are
            // passed to UpdateRegion, DeleteRegion and GetKabupatenKota as strings.
            var t = new Dictionary<string, DataTable>();
            int prov = (int)RegionalAhsService.AddRegion(t, "99", " Provinsi Uji ", "PROVINSI")["Id"];
            int kab1 = (int)RegionalAhsService.AddRegion(t, "9901", "Kota Satu", "KABUPATEN_KOTA", prov)["Id"];
            int kab2 = (int)RegionalAhsService.AddRegion(t, "9902", "Kabupaten Dua", "KABUPATEN_KOTA", prov)["Id"];
            // The province name was given with spaces around it and is read back trimmed.
            Assert.Equal("Provinsi Uji", RegionalAhsService.GetProvinsi(t).Single()["Name"]);
            Assert.True(RegionalAhsService.UpdateRegion(t, kab1.ToString(), "9901", "Kota Satu Baru"));
            Assert.True(RegionalAhsService.DeleteRegion(t, kab2.ToString()));
            Assert.Equal(new[] { "Kota Satu Baru" }, RegionalAhsService.GetKabupatenKota(t, prov.ToString()).Select(r => r["Name"]));

            int period = (int)RegionalAhsService.AddPricePeriod(t, "2026-H1", 2026, 1, new DateTime(2026, 1, 1), new DateTime(2026, 6, 30))["Id"];
            int semen = (int)RegionalAhsService.AddComponent(t, "M-01", "Semen 50 Kg", "BAHAN", "zak")["Id"];
            RegionalAhsService.AddComponentPrice(t, semen, kab1, period, 60000m, "medio");
            RegionalAhsService.AddComponentPrice(t, semen, kab2, period, 65000m, "medio");
            // A second price for kab1 in the same period: the lookup below returns this later
            // 62000, while kab2 keeps 65000.
            RegionalAhsService.AddComponentPrice(t, semen, kab1, period, 62000m, "manual");
            // An unknown regency id such as 12345 gives null rather than a price.
            Assert.Equal(new decimal?[] { 62000m, 65000m, null }, new[] { kab1, kab2, 12345 }.Select(kab => RegionalAhsService.FindComponentPrice(t, semen, kab, period)));
            // A negative price is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => RegionalAhsService.AddComponentPrice(t, semen, kab1, period, -1m));
        }
    }
}
