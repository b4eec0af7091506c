/*
 * Builds the AHS Excel template, imports a filled AHS workbook into the ANALISA table, and sets up
 * the sidebar and the company profile panel of the main form. DownloadTemplateAHS writes a
 * workbook whose ANALISA sheet has exactly the nine headers that UploadAHSFromExcel later
 * requires, with the chosen region pre-filled and locked. The upload reads one component per row
 * and groups rows by code and region. It prices each component through CariHargaKomponenAHS
 * against the MATERIAL, UPAH or ALAT tables in _moduleTables, and only then adds or overwrites
 * rows in the ANALISA table. RegisterEvents wires the sidebar buttons, ShowProfilPerusahaan
 * switches the content area to panelProfil, and BuildProfilPanel with BuatLabelRingkasan creates
 * the controls that panel holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using ClosedXML.Excel;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Asks for a region, then a save path, then writes a workbook with ANALISA, CONTOH and
        /// PETUNJUK sheets; cancelling either dialog returns without writing anything. The header
        /// list and column order here must stay identical to expectedHeaders in UploadAHSFromExcel,
        /// which rejects any other set or order.
        /// </summary>
        private void DownloadTemplateAHS()
        {
            using (var wilayahForm = new FormPilihWilayah(_moduleTables))
            {
                if (wilayahForm.ShowDialog(this) != DialogResult.OK) return;

                // A null selection becomes an empty string, so the check below catches it together
                // with blank selections.
                string provinsi = wilayahForm.ProvinsiTerpilih?.Trim() ?? "";
                string kabupatenKota = wilayahForm.KabupatenTerpilih?.Trim() ?? "";

                if (string.IsNullOrWhiteSpace(provinsi) || string.IsNullOrWhiteSpace(kabupatenKota))
                {
                    MessageBox.Show(
                        "Provinsi dan Kabupaten/Kota wajib dipilih.",
                        "Wilayah AHS",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                using SaveFileDialog sfd = new SaveFileDialog();
                sfd.Title = "Simpan Template AHS Excel";
                sfd.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
                // The trimmed region names go straight into the suggested file name; provinsi "A"
                // and kabupatenKota "B" give Template_AHS_A_B.xlsx.
                sfd.FileName = $"Template_AHS_{provinsi}_{kabupatenKota}.xlsx";

                if (sfd.ShowDialog(this) != DialogResult.OK) return;

                using var workbook = new XLWorkbook();

                // =============================
                // SHEET UTAMA
                // =============================
                var analisaWs = workbook.Worksheets.Add("ANALISA");

                string[] headers =
                {
                    "Kode AHS",
                    "Item Pekerjaan",
                    "Satuan",
                    "Divisi",
                    "Provinsi",
                    "Kabupaten/Kota",
                    "Kategori",
                    "Nama Komponen",
                    "Koefisien"
                };

                // ClosedXML columns are 1-based, so header index c lands in column c + 1, filling
                // A through I.
                for (int c = 0; c < headers.Length; c++)
                {
                    analisaWs.Cell(1, c + 1).Value = headers[c];
                }

                analisaWs.Row(1).Style.Font.Bold = true;
                analisaWs.SheetView.FreezeRows(1);

                // =============================
                // AUTO ISI PROVINSI & KABUPATEN/KOTA
                // =============================
                for (int row = 2; row <= 201; row++)
                {
                    // Rows 2 to 201 get the region in columns E and F, which gives 200 input rows.
                    // The upload skips every row whose Kode AHS cell is blank, so a row holding
                    // only the pre-filled region never becomes data.
                    analisaWs.Cell(row, 5).Value = provinsi;
                    analisaWs.Cell(row, 6).Value = kabupatenKota;
                }

                // Baris utama boleh diisi user
                analisaWs.Range("A2:I201").Style.Protection.Locked = false;

                // Header terkunci
                analisaWs.Range("A1:I1").Style.Protection.Locked = true;

                // Provinsi dan Kabupaten/Kota terkunci, tidak bisa diubah
                analisaWs.Range("E2:F201").Style.Protection.Locked = true;

                analisaWs.Range("A1:I1").Style.Font.Bold = true;

                // =============================
                // SHEET CONTOH
                // =============================
                var contohWs = workbook.Worksheets.Add("CONTOH");

                for (int c = 0; c < headers.Length; c++)
                {
                    contohWs.Cell(1, c + 1).Value = headers[c];
                }

                contohWs.Row(1).Style.Font.Bold = true;

                // The sample rows use the region chosen above and store coefficients as text with
                // a decimal comma, the same form the upload converts, for example "0,043" to
                // 0.043.
                string[,] contohData =
                {
                    { "AHS-001", "Pasangan Bata Merah", "m²", "PEKERJAAN DINDING", provinsi, kabupatenKota, "Material", "Bata Merah", "70" },
                    { "AHS-001", "Pasangan Bata Merah", "m²", "PEKERJAAN DINDING", provinsi, kabupatenKota, "Material", "Pasir", "0,043" },
                    { "AHS-001", "Pasangan Bata Merah", "m²", "PEKERJAAN DINDING", provinsi, kabupatenKota, "Material", "Semen 50 Kg", "0,16" },
                    { "AHS-001", "Pasangan Bata Merah", "m²", "PEKERJAAN DINDING", provinsi, kabupatenKota, "Upah", "Pekerja Ahli", "0,30" },
                    { "AHS-001", "Pasangan Bata Merah", "m²", "PEKERJAAN DINDING", provinsi, kabupatenKota, "Upah", "Tukang Batu", "0,10" }
                };

                // GetLength(0) is 5 rows and GetLength(1) is 9 columns, so the samples fill A2:I6,
                // the range shaded below.
                for (int r = 0; r < contohData.GetLength(0); r++)
                {
                    for (int c = 0; c < contohData.GetLength(1); c++)
                    {
                        contohWs.Cell(r + 2, c + 1).Value = contohData[r, c];
                    }
                }

                contohWs.Range("A2:I6").Style.Fill.BackgroundColor = XLColor.LightYellow;
                contohWs.SheetView.FreezeRows(1);

                // =============================
                // SHEET PETUNJUK
                // =============================
                var helpWs = workbook.Worksheets.Add("PETUNJUK");

                helpWs.Cell(1, 1).Value = "PETUNJUK TEMPLATE / UPLOAD AHS";
                helpWs.Cell(1, 1).Style.Font.Bold = true;

                // These lines restate rules that UploadAHSFromExcel enforces: one component per
                // row, Kode AHS repeated for each component, only three categories, and no prices
                // in the file.
                helpWs.Cell(3, 1).Value = "1. Satu baris Excel = satu komponen AHS, BUKAN satu AHS penuh.";
                helpWs.Cell(4, 1).Value = "2. Kode AHS diulang pada semua baris komponen yang termasuk AHS tersebut.";
                helpWs.Cell(5, 1).Value = "3. Divisi menentukan kelompok pekerjaan AHS.";
                helpWs.Cell(6, 1).Value = "4. Koefisien diisi per komponen, misalnya Bata Merah = 70, Pasir = 0,043.";
                helpWs.Cell(7, 1).Value = "5. Jangan mengisi harga. Harga otomatis dicari dari Master Material / Upah / Peralatan berdasarkan wilayah.";
                helpWs.Cell(8, 1).Value = "6. Kategori hanya: Material, Upah, Peralatan.";
                helpWs.Cell(9, 1).Value = "7. Sheet ANALISA adalah sheet yang diisi untuk upload. Sheet CONTOH hanya sebagai panduan.";
                helpWs.Cell(10, 1).Value = "8. Provinsi dan Kabupaten/Kota otomatis diisi berdasarkan wilayah yang dipilih.";
                helpWs.Cell(11, 1).Value = "9. Kolom Provinsi dan Kabupaten/Kota dikunci dan tidak boleh diubah.";

                analisaWs.Protect();

                // Both sheets use the same widths, so the sample rows line up with the input
                // sheet.
                analisaWs.Column("A").Width = 16;
                analisaWs.Column("B").Width = 38;
                analisaWs.Column("C").Width = 12;
                analisaWs.Column("D").Width = 28;
                analisaWs.Column("E").Width = 24;
                analisaWs.Column("F").Width = 28;
                analisaWs.Column("G").Width = 16;
                analisaWs.Column("H").Width = 38;
                analisaWs.Column("I").Width = 14;

                contohWs.Column("A").Width = 16;
                contohWs.Column("B").Width = 38;
                contohWs.Column("C").Width = 12;
                contohWs.Column("D").Width = 28;
                contohWs.Column("E").Width = 24;
                contohWs.Column("F").Width = 28;
                contohWs.Column("G").Width = 16;
                contohWs.Column("H").Width = 38;
                contohWs.Column("I").Width = 14;

                helpWs.Column("A").Width = 100;

                // Writes to the path chosen in the save dialog. The workbook is disposed when the
                // using scope ends.
                workbook.SaveAs(sfd.FileName);

                MessageBox.Show(
                    "Template AHS berhasil dibuat.\n\n" +
                    $"Wilayah yang digunakan:\n{provinsi} - {kabupatenKota}\n\n" +
                    "Provinsi dan Kabupaten/Kota sudah otomatis diisi dan dikunci.\n" +
                    "Silakan isi Kode AHS, Item Pekerjaan, Satuan, Divisi, Kategori, Nama Komponen, dan Koefisien.\n\n" +
                    "Lihat sheet CONTOH jika masih bingung.",
                    "Template AHS",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Checks the whole file before it touches the ANALISA table. Any failed check or missing
        /// price throws, and the catch shows the message with a cancel notice; in those cases no
        /// row is added or changed. Valid rows are grouped into AHS entries, each entry is priced
        /// from the master tables, and then every entry is merged into the table and saved.
        /// </summary>
        private void UploadAHSFromExcel()
        {
            using OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Pilih File AHS Excel";
            ofd.Filter = "Excel Workbook (*.xlsx)|*.xlsx";

            if (ofd.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                DataTable dt = _moduleTables["ANALISA"];
                // The three names passed here are among the columns written into each target row
                // further down.
                EnsureColumns("ANALISA", new[] { "Divisi", "Provinsi", "Kabupaten/Kota" });

                using XLWorkbook wb = new XLWorkbook(ofd.FileName);

                // A sheet named ANALISA is used if there is one, matched in any case; otherwise
                // the first sheet is used.
                var ws = wb.Worksheets.FirstOrDefault(w =>
                    string.Equals(w.Name, "ANALISA", StringComparison.OrdinalIgnoreCase))
                    ?? wb.Worksheet(1);

                string[] expectedHeaders =
                {
                    "Kode AHS",
                    "Item Pekerjaan",
                    "Satuan",
                    "Divisi",
                    "Provinsi",
                    "Kabupaten/Kota",
                    "Kategori",
                    "Nama Komponen",
                    "Koefisien"
                };

                // This is the column number of the last used cell in row 1. A tenth heading, or an
                // empty header row (0), fails here before any names are compared.
                int actualColumnCount = ws.Row(1).LastCellUsed()?.Address.ColumnNumber ?? 0;

                if (actualColumnCount != expectedHeaders.Length)
                {
                    throw new Exception($"Jumlah kolom harus tepat {expectedHeaders.Length} kolom.");
                }

                // Headers are compared trimmed and ignoring case, in fixed order, so two swapped
                // columns are rejected.
                for (int i = 0; i < expectedHeaders.Length; i++)
                {
                    string actualHeader = ws.Cell(1, i + 1).GetString().Trim();

                    if (!string.Equals(actualHeader, expectedHeaders[i], StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception($"Header kolom {i + 1} harus '{expectedHeaders[i]}'.");
                    }
                }

                // On an empty sheet lastRow stays 1, the loop never runs, and the empty-data check
                // below throws.
                int lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;
                // The key joins Kode AHS, Provinsi and Kabupaten/Kota, so the same code in two
                // regions forms two separate entries. Keys are compared ignoring case.
                var rowsByAHS = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);

                for (int r = 2; r <= lastRow; r++)
                {
                    // Only Kode AHS decides whether a row is read; rows with a blank code are
                    // skipped even if other cells are filled.
                    var cellValue = ws.Cell(r, 1).GetString().Trim();

                    if (string.IsNullOrWhiteSpace(cellValue))
                        continue;

                    string[] row = new string[expectedHeaders.Length];

                    for (int c = 0; c < expectedHeaders.Length; c++)
                    {
                        row[c] = ws.Cell(r, c + 1).GetString().Trim();
                    }

                    // Indexes 0 to 7 cover Kode AHS through Nama Komponen. Koefisien, at index 8,
                    // is checked by the parse below instead.
                    for (int i = 0; i < 8; i++)
                    {
                        if (string.IsNullOrWhiteSpace(row[i]))
                        {
                            throw new Exception($"Baris {r}: '{expectedHeaders[i]}' wajib diisi.");
                        }
                    }

                    string koefisienRaw = ws.Cell(r, 9).GetString().Trim();

                    // A comma is read as a decimal point, as FormAnalisaModal does, so "0,043" and
                    // "0.043" (a number cell read under an English culture) both give 0.043.
                    bool parsed = decimal.TryParse(
                        koefisienRaw.Replace(',', '.'),
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out decimal koefisienValue
                    );

                    // Zero, negative and non-numeric coefficients all stop the upload. "0,5"
                    // passes as 0.5, while "0" or "abc" throws with the sheet row number in the
                    // message.
                    if (!parsed || koefisienValue <= 0)
                    {
                        throw new Exception($"Baris {r}: 'Koefisien' harus angka > 0. Contoh: 0,5");
                    }

                    // The value is stored back in invariant form, for example "0.043", so the
                    // later parse in the pricing loop always succeeds.
                    row[8] = koefisienValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // Category matching ignores case, so "upah" passes; CariHargaKomponenAHS also
                    // compares ignoring case.
                    string[] validCategories = { "Material", "Upah", "Peralatan" };

                    if (!validCategories.Contains(row[6], StringComparer.OrdinalIgnoreCase))
                    {
                        throw new Exception($"Baris {r}: Kategori harus Material, Upah, atau Peralatan.");
                    }

                    string groupKey = $"{row[0]}|{row[4]}|{row[5]}";

                    if (!rowsByAHS.TryGetValue(groupKey, out var rowsList))
                    {
                        rowsList = new List<string[]>();
                        rowsByAHS[groupKey] = rowsList;
                    }

                    rowsList.Add(row);
                }

                if (rowsByAHS.Count == 0)
                {
                    throw new Exception("Tidak ada data AHS yang dapat diimpor.");
                }

                int imported = 0;
                int updated = 0;
                var priced = new List<(string kode, string item, string satuan, string divisi, string prov, string kab, string komponen, decimal biaya)>();

                // In each group the first row supplies item, unit and division, and every row must
                // agree with them, ignoring case. Code and region already agree through the
                // dictionary key.
                foreach (var ahsGroup in rowsByAHS.Values)
                {
                    string kode = ahsGroup[0][0];
                    string item = ahsGroup[0][1];
                    string satuan = ahsGroup[0][2];
                    string divisi = ahsGroup[0][3];
                    string prov = ahsGroup[0][4];
                    string kab = ahsGroup[0][5];

                    foreach (var row in ahsGroup)
                    {
                        if (!string.Equals(row[1], item, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(
                                $"Kode AHS '{kode}' memiliki Item Pekerjaan berbeda dalam file Excel.");
                        }

                        if (!string.Equals(row[2], satuan, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(
                                $"Kode AHS '{kode}' memiliki Satuan berbeda dalam file Excel.");
                        }

                        if (!string.Equals(row[3], divisi, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(
                                $"Kode AHS '{kode}' memiliki Divisi berbeda dalam file Excel.");
                        }
                    }

                    var komponenList = new List<string>();
                    // biaya is the sum of coefficient times price. With prices of 1000 for Bata
                    // Merah and 300000 for Pasir, coefficients 70 and 0.043 give 70 × 1000 + 0.043
                    // × 300000 = 82900. The component text becomes "Bata Merah (70) + Pasir
                    // (0.043)".
                    decimal biaya = 0;

                    foreach (var row in ahsGroup)
                    {
                        string kategori = row[6];
                        string namaKomponen = row[7];

                        // The return value is ignored because row[8] already holds an invariant
                        // decimal string written during validation.
                        decimal.TryParse(
                            row[8],
                            System.Globalization.NumberStyles.Number,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out decimal koef
                        );

                        // -1 means no usable price. A price of 0 is accepted. A throw here comes
                        // before any group is written into dt, so the table stays unchanged.
                        decimal harga = CariHargaKomponenAHS(kategori, namaKomponen, prov, kab);

                        if (harga < 0)
                        {
                            throw new Exception(
                                $"Komponen '{namaKomponen}' tidak ditemukan untuk wilayah {prov} → {kab}.");
                        }

                        biaya += koef * harga;
                        komponenList.Add($"{namaKomponen} ({koef.ToString(System.Globalization.CultureInfo.InvariantCulture)})");
                    }

                    // Each tuple holds everything one ANALISA row needs; components are joined
                    // with " + " into a single text cell.
                    priced.Add((kode, item, satuan, divisi, prov, kab, string.Join(" + ", komponenList), biaya));
                }

                foreach (var (kode, item, satuan, divisi, prov, kab, komponen, biaya) in priced)
                {
                    // An existing row is matched by trimmed code and region, ignoring case. This
                    // is the same identity as the group key, so uploading the same file again
                    // overwrites rows rather than duplicating them. If the table already holds
                    // duplicates, the first one is updated.
                    DataRow existingRow = dt.AsEnumerable()
                        .FirstOrDefault(r =>
                            string.Equals(r["Kode AHS"]?.ToString()?.Trim(), kode, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(r["Provinsi"]?.ToString()?.Trim(), prov, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(r["Kabupaten/Kota"]?.ToString()?.Trim(), kab, StringComparison.OrdinalIgnoreCase));

                    // For an existing row every column listed below is overwritten. A new row is
                    // added to dt only after all its values are filled.
                    DataRow targetRow = existingRow ?? dt.NewRow();

                    targetRow["Kode AHS"] = kode;
                    targetRow["Item Pekerjaan"] = item;
                    targetRow["Satuan"] = satuan;
                    targetRow["Divisi"] = divisi;
                    targetRow["Koefisien / Komponen"] = komponen;
                    // The cost is stored as a decimal value, not as formatted text.
                    targetRow["Biaya Satuan AHS (Rp)"] = biaya;
                    targetRow["Provinsi"] = prov;
                    targetRow["Kabupaten/Kota"] = kab;

                    if (existingRow == null)
                    {
                        dt.Rows.Add(targetRow);
                        imported++;
                    }
                    else
                    {
                        updated++;
                    }
                }

                // Saving and screen refresh run only after every priced entry has been written
                // into dt.
                SaveDataToDisk();
                LoadDataGrid();
                RefreshDashboard();

                MessageBox.Show(
                    "Upload AHS selesai.\n\n" +
                    $"{imported} AHS baru ditambahkan.\n" +
                    $"{updated} AHS diperbarui / ditimpa.\n\n" +
                    "Koefisien dengan format koma Indonesia seperti 0,5 dibaca dengan benar.\n\n" +
                    "Harga komponen dihitung otomatis berdasarkan Master Material / Upah / Peralatan sesuai wilayah.",
                    "Upload AHS",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Errors from file opening, validation and price lookup all end here, and the
                // message follows the cancel notice.
                MessageBox.Show(
                    "Upload AHS dibatalkan.\n\n" + ex.Message,
                    "Validasi AHS Excel",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the price of one component for a region, or -1 when no known name or price
        /// column exists, no row matches, or the price text does not parse. A price of 0 is
        /// returned as 0.
        /// </summary>
        private decimal CariHargaKomponenAHS(string kategori, string nama, string prov, string kab)
        {
            // Any category other than Material or Upah reads ALAT; the upload has already limited
            // kategori to the three allowed names.
            DataTable srcTable = kategori.Equals("Material", StringComparison.OrdinalIgnoreCase) ? _moduleTables["MATERIAL"] :
                                 kategori.Equals("Upah", StringComparison.OrdinalIgnoreCase) ? _moduleTables["UPAH"] :
                                 _moduleTables["ALAT"];

            // Name and price columns are picked by whichever known heading the table has, tried in
            // this order, so the same lookup works on any of the three tables.
            string nameCol = srcTable.Columns.Contains("Nama Material") ? "Nama Material" :
                             srcTable.Columns.Contains("Jenis Pekerja") ? "Jenis Pekerja" :
                             srcTable.Columns.Contains("Nama Peralatan") ? "Nama Peralatan" : "";

            string priceCol = srcTable.Columns.Contains("Harga Satuan (Rp)") ? "Harga Satuan (Rp)" :
                              srcTable.Columns.Contains("Tarif Upah (Rp)") ? "Tarif Upah (Rp)" :
                              srcTable.Columns.Contains("Tarif Sewa (Rp)") ? "Tarif Sewa (Rp)" : "";

            if (string.IsNullOrWhiteSpace(nameCol) || string.IsNullOrWhiteSpace(priceCol))
                return -1;

            // A master row matches when its name equals nama and each region cell equals the
            // requested value or is blank, so a blank-region row prices that component for every
            // region. FirstOrDefault takes the first match in table order. The table must have
            // Provinsi and Kabupaten/Kota columns, or the DataRow indexer throws, and the upload's
            // catch reports that error.
            var match = srcTable.AsEnumerable().FirstOrDefault(r =>
                string.Equals(r[nameCol]?.ToString()?.Trim(), nama?.Trim(), StringComparison.OrdinalIgnoreCase) &&
                (string.Equals(r["Provinsi"]?.ToString()?.Trim(), prov?.Trim(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(r["Provinsi"]?.ToString())) &&
                (string.Equals(r["Kabupaten/Kota"]?.ToString()?.Trim(), kab?.Trim(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(r["Kabupaten/Kota"]?.ToString())));

            // NumberStyles.Any with the invariant culture reads "1,500,000" as 1500000 and
            // "2500.50" as 2500.5. Text that does not parse gives -1, the same result as a missing
            // row.
            return match != null && decimal.TryParse(match[priceCol]?.ToString(),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out decimal harga) ? harga : -1;
        }

        /// <summary>
        /// Each sidebar button except Dashboard and Profil passes a module key and a heading to
        /// SwitchMenu. The keys MATERIAL, UPAH, ALAT and ANALISA are also the _moduleTables keys
        /// this file reads. The sender is cast to Button so SwitchMenu receives the clicked button.
        /// </summary>
        private void RegisterEvents()
        {
            btnNavDashboard.Click += (s, e) => ShowDashboard();
            btnNavProyek.Click += (s, e) => SwitchMenu("PROYEK", "📁 Data Proyek & Klien", (Button)s);
            btnNavMaterial.Click += (s, e) => SwitchMenu("MATERIAL", "📦 Master Data Material / Bahan", (Button)s);
            btnNavUpah.Click += (s, e) => SwitchMenu("UPAH", "👷 Master Data Upah Pekerja", (Button)s);
            btnNavAlat.Click += (s, e) => SwitchMenu("ALAT", "🚜 Master Data Peralatan Proyek", (Button)s);
            btnNavAnalisa.Click += (s, e) => SwitchMenu("ANALISA", "🧮 Analisa Harga Satuan Pekerjaan (AHS)", (Button)s);
            btnNavRAB.Click += (s, e) => SwitchMenu("RAB", "📊 Rencana Anggaran Biaya (RAB)", (Button)s);
            btnNavBOQ.Click += (s, e) => SwitchMenu("BOQ", "📋 Bill of Quantities (BOQ)", (Button)s);
            btnNavLaporan.Click += (s, e) => SwitchMenu("LAPORAN", "📄 Laporan Rekapitulasi & Export", (Button)s);
            btnNavProfil.Click += (s, e) => ShowProfilPerusahaan();
            btnNavJadwal.Click += (s, e) => SwitchMenu("JADWAL", "📅 Time Schedule (Kurva-S)", (Button)s);

            // The action bar buttons are wired to their named handlers rather than to lambdas.
            btnTambah.Click += btnTambah_Click;
            btnEdit.Click += btnEdit_Click;
            btnHapus.Click += btnHapus_Click;
            btnExport.Click += btnExport_Click;
        }

        /// <summary>
        /// Marks PROFIL as the active menu and leaves only panelProfil visible in the content area.
        /// </summary>
        private void ShowProfilPerusahaan()
        {
            _activeMenu = "PROFIL";
            
            lblActiveModule.Text = "🏢 Profil Perusahaan";
            lblGrandTotal.Text = "Profil Perusahaan";

            // Every Button directly inside panelSidebar is reset to the idle colours and regular
            // font before btnNavProfil is highlighted, so the previously active button loses its
            // highlight.
            foreach (Control c in panelSidebar.Controls)
            {
                if (c is Button b) 
                { 
                    b.BackColor = System.Drawing.Color.FromArgb(30, 41, 59); 
                    b.ForeColor = System.Drawing.Color.FromArgb(203, 213, 225); 
                    b.Font = new System.Drawing.Font("Segoe UI", 9.5f, System.Drawing.FontStyle.Regular);
                }
            }

            _activeButton = btnNavProfil;
            btnNavProfil.BackColor = System.Drawing.Color.FromArgb(79, 70, 229);
            btnNavProfil.ForeColor = System.Drawing.Color.White;
            btnNavProfil.Font = new System.Drawing.Font("Segoe UI", 9.5f, System.Drawing.FontStyle.Bold);
            
            dgvMaster.Visible = false;
            panelAction.Visible = false;
            panelDynamicInput.Visible = false;
            panelDashboard.Visible = false;
            panelProfil.Visible = true;
            // These two controls are null-checked; the panels above are not.
            if (panelProyekAktif != null) panelProyekAktif.Visible = false;
            if (cmbProyekAktif != null) cmbProyekAktif.Visible = false;

            RefreshProfilSummary();
        }

        /// <summary>
        /// Creates the profile view inside panelProfil. The logo box and the six info labels are
        /// stored in fields and get no text here. Each call adds a new set of controls and replaces
        /// the field references.
        /// </summary>
        private void BuildProfilPanel()
        {
            Label lblTitle = new Label
            {
                Text = "🏢 Profil Perusahaan",
                Location = new System.Drawing.Point(20, 20),
                AutoSize = true,
                Font = new System.Drawing.Font("Segoe UI", 14f, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.White
            };
            panelProfil.Controls.Add(lblTitle);

            // A fixed 560×320 box at (20, 70). Positions of the controls added to it are relative
            // to this box.
            Panel panelInfo = new Panel
            {
                Location = new System.Drawing.Point(20, 70),
                Size = new System.Drawing.Size(560, 320),
                BackColor = System.Drawing.Color.FromArgb(30, 41, 59)
            };
            panelProfil.Controls.Add(panelInfo);

            picProfilLogo = new PictureBox
            {
                Location = new System.Drawing.Point(20, 20),
                Size = new System.Drawing.Size(150, 100),
                BackColor = System.Drawing.Color.FromArgb(51, 65, 85),
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            panelInfo.Controls.Add(picProfilLogo);

            // Each info label is placed at a fixed y offset inside panelInfo, with the name in a
            // larger bold font and the rest at 9.5 regular.
            lblProfilNama = BuatLabelRingkasan(20, 135, 15f, System.Drawing.FontStyle.Bold);
            panelInfo.Controls.Add(lblProfilNama);

            lblProfilAlamat = BuatLabelRingkasan(20, 165, 9.5f, System.Drawing.FontStyle.Regular);
            panelInfo.Controls.Add(lblProfilAlamat);

            lblProfilTelepon = BuatLabelRingkasan(20, 190, 9.5f, System.Drawing.FontStyle.Regular);
            panelInfo.Controls.Add(lblProfilTelepon);

            lblProfilEmail = BuatLabelRingkasan(20, 215, 9.5f, System.Drawing.FontStyle.Regular);
            panelInfo.Controls.Add(lblProfilEmail);

            // Divider
            Label lblDivider = new Label
            {
                Location = new System.Drawing.Point(20, 245),
                Size = new System.Drawing.Size(520, 1),
                BackColor = System.Drawing.Color.FromArgb(51, 65, 85)
            };
            // This one-pixel-high label draws a line that separates the contact labels from the
            // two labels below it.
            panelInfo.Controls.Add(lblDivider);

            lblProfilDrafter = BuatLabelRingkasan(20, 258, 9.5f, System.Drawing.FontStyle.Regular);
            panelInfo.Controls.Add(lblProfilDrafter);

            lblProfilPenyetuju = BuatLabelRingkasan(20, 283, 9.5f, System.Drawing.FontStyle.Regular);
            panelInfo.Controls.Add(lblProfilPenyetuju);

            // The button sits to the right of the two lower labels, at the same starting height as
            // the first of them.
            Button btnEditProfilAkses = new Button
            {
                Text = "✏\uFE0F Edit Profil",
                Location = new System.Drawing.Point(400, 258),
                Size = new System.Drawing.Size(140, 40),
                BackColor = System.Drawing.Color.FromArgb(79, 70, 229),
                ForeColor = System.Drawing.Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnEditProfilAkses.FlatAppearance.BorderSize = 0;
            // Clicking the button opens BukaFormEditProfil.
            btnEditProfilAkses.Click += (s, e) => BukaFormEditProfil();
            panelInfo.Controls.Add(btnEditProfilAkses);
        }

        /// <summary>
        /// Returns an auto-sized label at (x, y) in Segoe UI with the given size and style, in the
        /// light grey text colour used across the panel. The caller must add it to a container.
        /// </summary>
        private Label BuatLabelRingkasan(int x, int y, float ukuranFont, System.Drawing.FontStyle gayaFont)
        {
            return new Label
            {
                Location = new System.Drawing.Point(x, y),
                AutoSize = true,
                Font = new System.Drawing.Font("Segoe UI", ukuranFont, gayaFont),
                ForeColor = System.Drawing.Color.FromArgb(203, 213, 225)
            };
        }
    }
}
