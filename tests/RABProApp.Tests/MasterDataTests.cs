/*
 * Drives the master pages (Material, Upah, Peralatan) through the main toolbar. Rows are entered
 * in FormInputModal, which stays open while a region or a numeric price is missing, and can be
 * filtered by province and kabupaten, edited and deleted, with the delete reaching the saved XML.
 * The Excel side is checked too: a protected template with region columns pre-filled and locked,
 * and an upload that adds or updates by code plus region. That upload is all-or-nothing, so any
 * bad header or row cancels it and leaves the table untouched. The helpers fill dialogs by control
 * order and build temporary workbooks, and each modal is answered through a `Modals` queue whose
 * `Texts` list is read afterwards.
 */
using System;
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
    /// Master Material / Upah / Peralatan: add, edit, delete and the region filter through the
    /// toolbar and FormInputModal; the Excel template (FormPilihWilayah) and the Excel upload.
    /// </summary>
    public class MasterDataTests
    {
        private const string Jabar = "Jawa Barat", KabBandung = "Kabupaten Bandung";
        private const string Dki = "Daerah Khusus Ibukota Jakarta", JakSel = "Kota Administrasi Jakarta Selatan";
        /// <summary>
        /// These six headers are exactly what the ALAT upload expects, in this order; the refusal
        /// cases each change one of them.
        /// </summary>
        private static readonly string[] AlatHeaders = { "Kode Alat", "Nama Peralatan", "Satuan Sewa", "Tarif Sewa (Rp)", "Provinsi", "Kabupaten/Kota" };

        [Fact]
        public void MasterRowsAreAddedInTwoRegionsFilteredEditedAndDeleted()
        {
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                foreach (var (menu, code) in new[] { ("Data Material", "M-01"), ("Data Upah", "L-01"), ("Data Peralatan", "E-01") })
                {
                    Ui.Click(main, menu);
                    // The first entry misses its region, then has a price that is no number.
                    using var modals = new Modals(
                        f =>
                        {
                            // A single dialog is refused twice, then accepted. Each `Fill` passes
                            // null for the fields it leaves as they are, so the earlier values
                            // stay in the boxes.
                            Fill(f, code, "Barang", "unit", "abc", null, null);
                            Ui.Click(f, "Simpan");
                            Fill(f, null, null, null, null, Jabar, KabBandung);
                            Ui.Click(f, "Simpan");
                            Fill(f, null, null, null, "1000", null, null);
                            Ui.Click(f, "Simpan");
                        },
                        Ui.Press("OK"), Ui.Press("OK"), Ui.Press("OK"),
                        f => { Fill(f, code, "Barang", "unit", "1200", Dki, JakSel); Ui.Click(f, "Simpan"); }, Ui.Press("OK"));
                    // The second `Tambah` adds the same code in another region, which is accepted
                    // as a separate row.
                    Ui.Click(main, "Tambah");
                    Ui.Click(main, "Tambah");
                    Assert.Contains("wajib dipilih", modals.Texts[1]);
                    Assert.Contains("harus berupa angka", modals.Texts[2]);
                    Assert.Contains("berhasil ditambahkan", modals.Texts[3]);
                    // No filter is set yet, so the grid shows both regions' rows.
                    Assert.Equal(2, Ui.Get<DataGridView>(main, "dgvMaster").Rows.Count);
                }

                Ui.Click(main, "Data Material");
                var grid = Ui.Get<DataGridView>(main, "dgvMaster");
                Ui.PickRegion(Ui.Get<ComboBox>(main, "cmbFilterProvinsi"), Jabar);
                // The province filter alone leaves only the Kabupaten Bandung row, because the
                // other row is in DKI Jakarta.
                Assert.Equal(KabBandung, Assert.Single(grid.Rows.Cast<DataGridViewRow>()).Cells["Kabupaten/Kota"].Value);
                Ui.PickRegion(Ui.Get<ComboBox>(main, "cmbFilterKabKota"), "Kabupaten Bekasi");
                Assert.Empty(grid.Rows);
                Ui.PickRegion(Ui.Get<ComboBox>(main, "cmbFilterKabKota"), KabBandung);

                grid.CurrentCell = grid.Rows[0].Cells[0];
                // The edit dialog opens pre-filled, so only the price is changed and the code and
                // region stay.
                using (var m = new Modals(f => { Fill(f, null, null, null, "1500", null, null); Ui.Click(f, "Simpan"); }, Ui.Press("OK")))
                    Ui.Click(main, "Edit");
                DataTable material = Ui.Tables(main)["MATERIAL"];
                // The new price lands only on the Jawa Barat row, and the DKI row keeps 1200.
                Assert.Equal(1500m, material.Select($"[Provinsi] = '{Jabar}'").Single()["Harga Satuan (Rp)"]);

                grid.CurrentCell = grid.Rows[0].Cells[0];
                // Yes answers the delete confirmation and OK dismisses the result message.
                using (var m = new Modals(Ui.Press("Yes"), Ui.Press("OK")))
                    Ui.Click(main, "Hapus");
                Assert.Equal(Dki, material.AsEnumerable().Single()["Provinsi"]);
                var saved = new DataSet();
                // The file is read straight from disk to show that the delete was saved at once,
                // not only kept in memory.
                saved.ReadXml(Path.Combine(Application.StartupPath, "RAB_Data.xml"));
                Assert.Equal(Dki, saved.Tables["MATERIAL"].AsEnumerable().Single()["Provinsi"]);
            });
        }

        [Fact]
        public void TemplateIsWrittenForTheChosenRegionWithItsColumnsLocked()
        {
            string path = Path.Combine(Path.GetTempPath(), $"tpl_{Guid.NewGuid():N}.xlsx");
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                Ui.Click(main, "Data Upah");
                using var modals = new Modals(
                    f => { Ui.Click(f, "Buat Template"); PickAll(f, Jabar, KabBandung); Ui.Click(f, "Buat Template"); },
                    Ui.Press("OK"), Ui.ChooseFile(path), Ui.Press("OK"));
                // The first "Buat Template" press has no region and is refused, and the dialog
                // stays open for the second press. Its file dialog is answered with `path`.
                Ui.Click(main, "Template Excel");
                Assert.Contains("wajib dipilih", modals.Texts[1]);
                Assert.Contains($"\"{Jabar} - {KabBandung}\" berhasil dibuat", modals.Texts[3]);
            });

            using var wb = new XLWorkbook(path);
            var ws = wb.Worksheet("UPAH");
            Assert.True(ws.IsProtected);
            Assert.Equal(new[] { "Kode Worker", "Jenis Pekerja", "Satuan", "Tarif Upah (Rp)", "Provinsi", "Kabupaten/Kota" },
                ws.Row(1).Cells(1, 6).Select(c => c.GetString()));
            // Rows 2 and 201 are the first and last pre-filled rows, and row 202 is empty, so the
            // template carries exactly 200 data rows.
            foreach (int r in new[] { 2, 201 })
            {
                Assert.Equal(Jabar, ws.Cell(r, 5).GetString());
                Assert.Equal(KabBandung, ws.Cell(r, 6).GetString());
                Assert.True(ws.Cell(r, 5).Style.Protection.Locked && ws.Cell(r, 6).Style.Protection.Locked);
                // Code and price cells stay unlocked so they can be typed into while the sheet is
                // protected.
                Assert.False(ws.Cell(r, 1).Style.Protection.Locked || ws.Cell(r, 4).Style.Protection.Locked);
            }
            Assert.True(ws.Cell(202, 5).IsEmpty());
            File.Delete(path);
        }

        [Fact]
        public void UploadAddsNewRowsAndUpdatesTheRowOfTheSameCodeAndRegion()
        {
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                Ui.Click(main, "Data Peralatan");
                // The first upload into an empty ALAT table adds its only row.
                Assert.Contains("1 data baru", Upload(main,
                    new[] { "E-01", "Mixer", "hari", "300000", Jabar, KabBandung }));
                // The same code and region updates the existing row, the same code in DKI adds a
                // new one, and a row with a blank code is skipped without an error.
                string text = Upload(main,
                    new[] { "E-01", "Mixer", "hari", "335000", Jabar, KabBandung },
                    new[] { "E-01", "Mixer", "hari", "350000", Dki, JakSel },
                    new[] { "", "ignored", "", "", Jabar, KabBandung });
                Assert.Contains("1 data baru ditambahkan", text);
                Assert.Contains("1 data diperbarui", text);

                var alat = Ui.Tables(main)["ALAT"].AsEnumerable().ToList();
                Assert.Equal(2, alat.Count);
                // 335,000 replaced the earlier 300,000 on the matching row and did not add a
                // second Jawa Barat row.
                Assert.Equal(335000m, alat.Single(r => (string)r["Provinsi"] == Jabar)["Tarif Sewa (Rp)"]);
                Assert.Equal(350000m, alat.Single(r => (string)r["Provinsi"] == Dki)["Tarif Sewa (Rp)"]);
                Assert.Equal(2, Ui.Get<DataGridView>(main, "dgvMaster").Rows.Count);
            });
        }

        [Fact]
        public void UploadRefusesAWrongHeaderOrAnyBadRowAndKeepsTheTable()
        {
            var good = new[] { "E-02", "Stamper", "hari", "150000", Jabar, KabBandung };
            // Each case has a valid row 2 followed by the bad row 3, so the test shows that one
            // bad row also throws away the good one.
            var cases = new (string expected, string[] headers, string[] bad)[]
            {
                ("Header kolom 4 harus 'Tarif Sewa (Rp)', ditemukan 'Harga Sewa'", AlatHeaders.Select(h => h == "Tarif Sewa (Rp)" ? "Harga Sewa" : h).ToArray(), good),
                ("Jumlah kolom harus tepat 6", AlatHeaders.Concat(new[] { "Catatan" }).ToArray(), good),
                ("Baris 3: 'Tarif Sewa (Rp)' harus angka >= 0", AlatHeaders, new[] { "E-03", "Vibrator", "hari", "-1000", Jabar, KabBandung }),
                ("Baris 3: 'Tarif Sewa (Rp)' harus angka >= 0", AlatHeaders, new[] { "E-03", "Vibrator", "hari", "murah", Jabar, KabBandung }),
                ("Baris 3: 'Nama Peralatan' wajib diisi", AlatHeaders, new[] { "E-03", "", "hari", "90000", Jabar, KabBandung }),
                ("Baris 3: 'Provinsi' wajib diisi", AlatHeaders, new[] { "E-03", "Vibrator", "hari", "90000", "", KabBandung }),
                ("Baris 3: 'Kabupaten/Kota' wajib diisi", AlatHeaders, new[] { "E-03", "Vibrator", "hari", "90000", Jabar, "" }),
                ($"Baris 3: kode 'e-02' untuk lokasi 'JAWA BARAT - {KabBandung}' duplikat", AlatHeaders, new[] { "e-02", "Stamper", "hari", "1", Jabar.ToUpper(), KabBandung }),
            };

            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                Ui.Click(main, "Data Peralatan");
                foreach (var (expected, headers, bad) in cases)
                {
                    string text = UploadFile(main, Workbook(headers, good, bad));
                    Assert.Contains("Upload dibatalkan", text);
                    Assert.Contains(expected, text);
                }
                // A header-only sheet is refused with a different message from a sheet whose rows
                // all have a blank code.
                Assert.Contains("tidak memiliki data", UploadFile(main, Workbook(AlatHeaders)));
                Assert.Contains("Tidak ada data", UploadFile(main, Workbook(AlatHeaders, new[] { "", "x", "", "", Jabar, KabBandung })));
                // ALAT is still empty after every refusal, because none of the good rows was
                // added.
                Assert.Empty(Ui.Tables(main)["ALAT"].Rows);
            });
        }

        // ---- helpers ----

        /// <summary>Fills FormInputModal: its text boxes in column order, then the region pickers.</summary>
        private static void Fill(Form f, string? code, string? name, string? unit, string? price, string? prov, string? kab)
        {
            // The first four text boxes are taken as code, name, unit and price, in that order.
            var boxes = Ui.All(f).OfType<TextBox>().ToList();
            string?[] values = { code, name, unit, price };
            for (int i = 0; i < 4; i++)
                if (values[i] != null) boxes[i].Text = values[i];
            // `kab` must be given whenever `prov` is, because both pickers are set together.
            if (prov != null) PickAll(f, prov, kab!);
        }

        private static void PickAll(Form f, string prov, string kab)
        {
            // The first combo box is the province and the second is the kabupaten/kota, and the
            // province is picked first.
            var combos = Ui.All(f).OfType<ComboBox>().ToList();
            Ui.PickRegion(combos[0], prov);
            Ui.PickRegion(combos[1], kab);
        }

        private static string Workbook(string[] headers, params string[][] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), $"up_{Guid.NewGuid():N}.xlsx");
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("ALAT");
            for (int c = 0; c < headers.Length; c++) ws.Cell(1, c + 1).Value = headers[c];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Text that parses as a decimal is written as a number, so "-1000" is a
                    // numeric cell and reaches the `>= 0` check, while "murah" stays text.
                    if (decimal.TryParse(rows[r][c], out decimal d)) ws.Cell(r + 2, c + 1).Value = d;
                    else ws.Cell(r + 2, c + 1).Value = rows[r][c];
                }
            // The workbook goes to a new temporary file, and `UploadFile` deletes it after use.
            wb.SaveAs(path);
            return path;
        }

        private static string Upload(MainForm main, params string[][] rows) =>
            UploadFile(main, Workbook(AlatHeaders, rows));

        /// <summary>Clicks the page's upload button, picks the file and returns the message shown.</summary>
        private static string UploadFile(MainForm main, string path)
        {
            using var modals = new Modals(Ui.ChooseFile(path), Ui.Press("OK"));
            Ui.Click(main, "Upload Excel");
            // `Texts[1]` is the message box after the file dialog, which holds the upload summary
            // or the reason it was refused.
            File.Delete(path);
            return modals.Texts[1];
        }
    }
}
