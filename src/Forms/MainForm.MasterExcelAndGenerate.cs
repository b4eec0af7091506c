/*
 * Loads master price lists (material, wages, equipment) from Excel into the in-memory tables held
 * in _moduleTables, and runs AHS and RAB generation from the action toolbar. An upload first
 * checks the header row and every data row into a list, then matches each row by code, province
 * and regency to update or add it. After the table changes, SaveDataToDisk, LoadDataGrid and
 * RefreshDashboard run in that order. The template and upload wrappers pass the same column lists,
 * and toolbar visibility and placement depend on _activeMenu and the shared button fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace RABProApp.Forms;

public partial class MainForm : Form
{
    // ==========================================================
    // TEMPLATE MASTER: GENERATE & UPLOAD EXCEL
    // ==========================================================

    private void UploadMasterFromExcel(
        string tableName,
        string[] headers)
    {
        using var openDialog = new OpenFileDialog();

        openDialog.Title = "Pilih File Excel";
        openDialog.Filter = "Excel Workbook (*.xlsx)|*.xlsx";

        // Cancelling the dialog returns before any table is read or changed.
        if (openDialog.ShowDialog(this) != DialogResult.OK)
            return;

        // Every validation error is thrown before the upsert loop starts, so a file rejected here
        // leaves the table as it was; the catch below shows the message with a cancellation
        // prefix.
        try
        {
            var dt = _moduleTables[tableName];

            // The province and regency columns must exist, because the matching loop reads
            // "Provinsi" and "Kabupaten/Kota" by name on rows already in the table.
            EnsureColumns(tableName, new[] { "Provinsi", "Kabupaten/Kota" });

            using var wb = new XLWorkbook(openDialog.FileName);

            // A sheet whose name matches the table name ignoring case is preferred (e.g. a sheet
            // "material" for table "MATERIAL"). Otherwise the first sheet is used.
            var ws = wb.Worksheets.FirstOrDefault(w => string.Equals(w.Name, tableName, StringComparison.OrdinalIgnoreCase))
                ?? wb.Worksheet(1);

            // The column count is the position of the last used cell in row 1, so an empty header
            // row gives 0 and fails the count check.
            int actualCol = ws.Row(1).LastCellUsed()?.Address.ColumnNumber ?? 0;

            // The count must match exactly. For the six-column templates, a file with a seventh
            // header column is rejected rather than having the extra column ignored.
            if (actualCol != headers.Length)
                throw new Exception($"Jumlah kolom harus tepat {headers.Length} kolom.");

            // Headers are compared by position, trimmed and ignoring case. "kode material" passes
            // for "Kode Material", but two swapped columns fail.
            for (int c = 0; c < headers.Length; c++)
            {
                string actual = ws.Cell(1, c + 1).GetString().Trim();

                if (!string.Equals(actual, headers[c], StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception($"Header kolom {c + 1} harus '{headers[c]}', ditemukan '{actual}'.");
                }
            }

            // On an empty sheet LastRowUsed gives null, which falls back to 1; a sheet with only
            // the header row is also rejected.
            int lastRow = ws.LastRowUsed()?.RowNumber() ?? 1;

            if (lastRow < 2)
                throw new Exception("File Excel tidak memiliki data.");

            // Province and regency are taken to be the last two headers, which is how every
            // wrapper below orders them.
            int idxProv = headers.Length - 2;
            int idxKab = headers.Length - 1;

            // Holds one code|province|regency key per accepted row, so repeats inside the same
            // file are caught before anything is written.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var rows = new List<string[]>();

            for (int r = 2; r <= lastRow; r++)
            {
                // A row whose first cell is blank is skipped without error, so blank lines between
                // or after the data are tolerated.
                if (string.IsNullOrWhiteSpace(ws.Cell(r, 1).GetString()))
                    continue;

                string[] values = new string[headers.Length];

                for (int c = 0; c < headers.Length; c++)
                    values[c] = ws.Cell(r, c + 1).GetString().Trim();

                if (string.IsNullOrWhiteSpace(values[0]))
                    throw new Exception($"Baris {r}: kode wajib diisi.");

                // The c < 4 limit makes columns 2 to 4 (name, unit, price) required. Province and
                // regency at indexes 4 and 5 get their own messages just below.
                for (int c = 1; c < headers.Length; c++)
                {
                    if (string.IsNullOrWhiteSpace(values[c]) && c < 4)
                        throw new Exception($"Baris {r}: '{headers[c]}' wajib diisi.");
                }

                if (string.IsNullOrWhiteSpace(values[idxProv]))
                    throw new Exception($"Baris {r}: 'Provinsi' wajib diisi.");

                if (string.IsNullOrWhiteSpace(values[idxKab]))
                    throw new Exception($"Baris {r}: 'Kabupaten/Kota' wajib diisi.");

                // Only columns whose DataTable type is decimal get a numeric check. Text columns
                // accept any value, and the two region columns are skipped.
                for (int c = 1; c < headers.Length; c++)
                {
                    if (c == idxProv || c == idxKab)
                        continue;

                    if (dt.Columns[headers[c]].DataType == typeof(decimal))
                    {
                        // Parsing uses the current culture. "0" is accepted, while "-5" or "abc"
                        // stop the whole upload with the row number.
                        if (!decimal.TryParse(values[c], out decimal _) || decimal.Parse(values[c]) < 0)
                            throw new Exception($"Baris {r}: '{headers[c]}' harus angka >= 0.");
                    }
                }

                // For code "M-01" in Jawa Barat, Bandung, the key is "M-01|JAWA BARAT|BANDUNG".
                string key = $"{values[0]}|{values[idxProv]}|{values[idxKab]}".ToUpperInvariant();

                // HashSet.Add returns false for a key already present, so the second occurrence
                // aborts the upload and names that row.
                if (!seen.Add(key))
                    throw new Exception($"Baris {r}: kode '{values[0]}' untuk lokasi '{values[idxProv]} - {values[idxKab]}' duplikat di dalam file.");

                rows.Add(values);
            }

            // Reached when every data row had a blank first cell.
            if (rows.Count == 0)
                throw new Exception("Tidak ada data yang dapat diimpor.");

            int added = 0;
            int updated = 0;

            // From here the table is changed. Each incoming row updates the first live row with
            // the same code and region, or is appended.
            foreach (string[] incoming in rows)
            {
                DataRow? existingRow = null;

                // A linear scan of the whole table for each incoming row, so the cost grows with
                // file rows times table rows.
                foreach (DataRow row in dt.Rows)
                {
                    // Deleted rows are skipped because reading their current values throws in
                    // ADO.NET.
                    if (row.RowState == DataRowState.Deleted) continue;

                    // Stored values are trimmed and compared ignoring case, the same rule used for
                    // duplicates inside the file.
                    string rowCode = row[headers[0]]?.ToString()?.Trim() ?? "";
                    string rowProv = row["Provinsi"]?.ToString()?.Trim() ?? "";
                    string rowKab = row["Kabupaten/Kota"]?.ToString()?.Trim() ?? "";

                    if (string.Equals(rowCode, incoming[0], StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(rowProv, incoming[idxProv], StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(rowKab, incoming[idxKab], StringComparison.OrdinalIgnoreCase))
                    {
                        existingRow = row;
                        break;
                    }
                }

                // A row with the same code and region is overwritten with the file's values.
                if (existingRow != null)
                {
                    for (int c = 0; c < headers.Length; c++)
                    {
                        // Every column is overwritten, including code and region, so their stored
                        // letter case follows the file. Decimal columns are converted with the
                        // same culture that validated them.
                        existingRow[headers[c]] = dt.Columns[headers[c]].DataType == typeof(decimal)
                            ? Convert.ToDecimal(incoming[c])
                            : incoming[c];
                    }

                    updated++;
                    continue;
                }

                // No match was found, so the row is appended with all template columns set.
                DataRow newRow = dt.NewRow();

                for (int c = 0; c < headers.Length; c++)
                {
                    newRow[headers[c]] = dt.Columns[headers[c]].DataType == typeof(decimal)
                        ? Convert.ToDecimal(incoming[c])
                        : incoming[c];
                }

                dt.Rows.Add(newRow);
                added++;
            }

            // The table is saved first, then the grid and dashboard are reloaded so they show the
            // saved state.
            SaveDataToDisk();
            LoadDataGrid();
            RefreshDashboard();

            // The counts separate new rows from rows replaced because code and location matched.
            MessageBox.Show(
                $"Upload selesai.\n\n{added} data baru ditambahkan.\n{updated} data diperbarui (kode & lokasi sama).",
                "Upload Excel",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Covers both validation messages and errors from opening the workbook, shown as a
            // cancelled upload.
            MessageBox.Show(
                "Upload dibatalkan.\n\n" + ex.Message,
                "Validasi Excel",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
    /// <summary>
    /// Each template wrapper passes table name, file name and header list. The headers must stay
    /// identical to the matching upload wrapper, because upload requires the exact count and text.
    /// </summary>
    private void DownloadTemplateMaterial()
    {
        SaveMasterTemplate(
            "MATERIAL",
            "Template_Data_Material.xlsx",
            new[]
            {
                "Kode Material",
                "Nama Material",
                "Satuan",
                "Harga Satuan (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    /// <summary>
    /// Uses the same six headers as UploadUpahFromExcel.
    /// </summary>
    private void DownloadTemplateUpah()
    {
        SaveMasterTemplate(
            "UPAH",
            "Template_Data_Upah_Pekerja.xlsx",
            new[]
            {
                "Kode Worker",
                "Jenis Pekerja",
                "Satuan",
                "Tarif Upah (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    /// <summary>
    /// Uses the same six headers as UploadPeralatanFromExcel.
    /// </summary>
    private void DownloadTemplatePeralatan()
    {
        SaveMasterTemplate(
            "ALAT",
            "Template_Data_Peralatan.xlsx",
            new[]
            {
                "Kode Alat",
                "Nama Peralatan",
                "Satuan Sewa",
                "Tarif Sewa (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    // ==========================================================
    // UPLOAD EXCEL MATERIAL
    // ==========================================================
    private void UploadMaterialFromExcel()
    {
        // The header order here sets the validation order, and the last two entries are read as
        // province and regency.
        UploadMasterFromExcel(
            "MATERIAL",
            new[]
            {
                "Kode Material",
                "Nama Material",
                "Satuan",
                "Harga Satuan (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    // ==========================================================
    // UPLOAD EXCEL UPAH PEKERJA
    // ==========================================================
    private void UploadUpahFromExcel()
    {
        // Column 4 is the decimal-checked wage rate when the UPAH table types it as decimal.
        UploadMasterFromExcel(
            "UPAH",
            new[]
            {
                "Kode Worker",
                "Jenis Pekerja",
                "Satuan",
                "Tarif Upah (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    // ==========================================================
    // UPLOAD EXCEL PERALATAN
    // ==========================================================
    private void UploadPeralatanFromExcel()
    {
        // Same layout as material: code, name, rental unit, rate, then the region pair.
        UploadMasterFromExcel(
            "ALAT",
            new[]
            {
                "Kode Alat",
                "Nama Peralatan",
                "Satuan Sewa",
                "Tarif Sewa (Rp)",
                "Provinsi",
                "Kabupaten/Kota"
            });
    }

    // ==========================================================
    // CONTEXTUAL ACTION TOOLBAR HELPERS
    // ==========================================================

    private void BuatTombolAHS()
    {
        // Each button is created and wired only while its field is null, so repeated calls on menu
        // changes do not add duplicate controls or Click handlers.
        if (btnGenerateAHS == null)
        {
            btnGenerateAHS = BuatButtonAHS(
                "✨ Generate AHS",
                Color.FromArgb(16, 185, 129)
            );

            btnGenerateAHS.Click += (s, e) => GenerateAHS();
            panelAction.Controls.Add(btnGenerateAHS);
        }

        if (btnUploadAHS == null)
        {
            btnUploadAHS = BuatButtonAHS(
                "📤 Upload AHS",
                Color.FromArgb(59, 130, 246)
            );

            btnUploadAHS.Click += (s, e) => UploadAHSFromExcel();
            panelAction.Controls.Add(btnUploadAHS);
        }

        if (btnTemplateAHS == null)
        {
            btnTemplateAHS = BuatButtonAHS(
                "📥 Template AHS",
                Color.FromArgb(100, 116, 139)
            );

            btnTemplateAHS.Click += (s, e) => DownloadTemplateAHS();
            panelAction.Controls.Add(btnTemplateAHS);
        }

        if (btnGenerateRAB == null)
        {
            btnGenerateRAB = BuatButtonAHS(
                "⚡ Generate RAB",
                Color.FromArgb(245, 158, 11)
            );

            btnGenerateRAB.Click += (s, e) => GenerateRAB();
            panelAction.Controls.Add(btnGenerateRAB);
        }

        // Sizes are set again on every call, replacing the 115x32 default from BuatButtonAHS.
        btnGenerateAHS.Size = new Size(115, 36);
        btnUploadAHS.Size = new Size(115, 36);
        btnTemplateAHS.Size = new Size(115, 36);
        btnGenerateRAB.Size = new Size(130, 36);

        // The three AHS buttons sit 125 px apart, which is the 115 px width plus a 10 px gap.
        // Generate RAB is positioned later in AturLayoutTombolRAB.
        btnGenerateAHS.Location = new Point(500, 42);
        btnUploadAHS.Location = new Point(625, 42);
        btnTemplateAHS.Location = new Point(750, 42);

        // The AHS buttons show only on the ANALISA menu and Generate RAB only on the RAB menu.
        btnGenerateRAB.Visible = _activeMenu == "RAB";
        btnGenerateAHS.Visible = _activeMenu == "ANALISA";
        btnUploadAHS.Visible = _activeMenu == "ANALISA";
        btnTemplateAHS.Visible = _activeMenu == "ANALISA";

        // Runs last so it can hide Generate RAB or place it beside btnTambah after the visibility
        // set above.
        AturLayoutTombolRAB();
    }

    private Button BuatButtonAHS(string text, Color backColor)
    {
        // The flat style with zero border lets the back color fill the button.
        return new Button
        {
            Text = text,
            Size = new Size(115, 32),
            BackColor = backColor,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            FlatAppearance = { BorderSize = 0 }
        };
    }

    private void GenerateAHS()
    {
        // Returns silently when the ANALISA table is not loaded.
        if (!_moduleTables.ContainsKey("ANALISA"))
            return;

        string? provinsi = null;
        string? kab = null;

        // The filter combos hold DataRow items whose "Name" column is the region name. With no
        // selection, null is passed and the modal receives no preset region.
        if (cmbFilterProvinsi?.SelectedItem is DataRow rowProv)
        {
            provinsi = rowProv["Name"]?.ToString();
        }

        if (cmbFilterKabKota?.SelectedItem is DataRow rowKab)
        {
            kab = rowKab["Name"]?.ToString();
        }

        using FormAhsGenerateModal frm = new(
            _moduleTables["ANALISA"],
            _moduleTables["MATERIAL"],
            _moduleTables["UPAH"],
            _moduleTables["ALAT"],
            _moduleTables["REGIONS"],
            provinsi,
            kab);

        // Nothing is added when the dialog is cancelled or produces no row.
        if (frm.ShowDialog(this) != DialogResult.OK || frm.ResultRow == null)
            return;

        // If the result row has no such column, an empty string is used. AhsCodeRegionExists
        // returns false for an empty code, so that row skips the duplicate check.
        string kodeBaru =
            frm.ResultRow.Table.Columns.Contains("Kode AHS")
            ? frm.ResultRow["Kode AHS"]?.ToString()?.Trim() ?? ""
            : "";

        string provinsiBaru =
            frm.ResultRow.Table.Columns.Contains("Provinsi")
            ? frm.ResultRow["Provinsi"]?.ToString()?.Trim() ?? ""
            : "";

        string kabBaru =
            frm.ResultRow.Table.Columns.Contains("Kabupaten/Kota")
            ? frm.ResultRow["Kabupaten/Kota"]?.ToString()?.Trim() ?? ""
            : "";

        // The same code is allowed in another province or regency; only the exact code plus region
        // pair is refused.
        if (AhsCodeRegionExists(_moduleTables["ANALISA"], kodeBaru, provinsiBaru, kabBaru))
        {
            MessageBox.Show(
                $"Kode AHS '{kodeBaru}' sudah ada untuk wilayah:\n{provinsiBaru} → {kabBaru}.\n\nGunakan kode lain agar data AHS tidak tertukar.",
                "Generate AHS",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        // Added only after the duplicate check, then saved and redisplayed in the same order as an
        // upload.
        _moduleTables["ANALISA"].Rows.Add(frm.ResultRow);
        SaveDataToDisk();
        LoadDataGrid();
        RefreshDashboard();

        MessageBox.Show(
            "AHS berhasil dibuat dan disimpan.",
            "Generate AHS",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }

    private void GenerateRAB()
    {
        if (!_moduleTables.ContainsKey("ANALISA") || !_moduleTables.ContainsKey("RAB"))
            return;

        // Gunakan kembali kode proyek aktif yang diset saat pilih/buka proyek.
        // Tidak perlu memilih proyek lagi di modal Generate RAB.
        string kodeProyek = _kodeProyekAktif;

        // The project code comes from _kodeProyekAktif, so no project is chosen inside the RAB
        // modal.
        if (string.IsNullOrWhiteSpace(kodeProyek))
        {
            MessageBox.Show(
                "Kode proyek aktif belum tersedia.\n\nSilakan pilih atau buka proyek aktif terlebih dahulu.",
                "Generate RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        // Ambil Provinsi & Kabupaten/Kota langsung dari proyek aktif,
        // supaya hanya AHS yang sesuai wilayah proyek yang akan ditampilkan/dimasukkan ke RAB.
        if (!AmbilWilayahProyekAktif(out string provinsiProyek, out string kabProyek))
        {
            MessageBox.Show(
                "Wilayah proyek aktif belum lengkap.\n\nSilakan buka Data Proyek → Edit, lalu isi Provinsi dan Kabupaten/Kota proyek terlebih dahulu.",
                "Generate RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        if (string.IsNullOrWhiteSpace(provinsiProyek) || string.IsNullOrWhiteSpace(kabProyek))
        {
            MessageBox.Show(
                "Provinsi dan Kabupaten/Kota proyek aktif belum diisi.",
                "Generate RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        using FormGenerateRABModal frm = new(
            _moduleTables["ANALISA"],
            _moduleTables["RAB"],
            provinsiProyek,
            kabProyek,
            kodeProyek);

        if (frm.ShowDialog(this) != DialogResult.OK)
            return;

        // A null selection is treated as an empty list, which still clears this project's RAB rows
        // after confirmation.
        var items = frm.ItemsTerpilih ?? new List<FormGenerateRABModal.RabItem>();
        DataTable dtRab = _moduleTables["RAB"];

        // Pastikan struktur kolom RAB memiliki kolom Kode Proyek + kolom item pekerjaan
        if (!dtRab.Columns.Contains("Kode Proyek"))
            dtRab.Columns.Add("Kode Proyek");
        if (!dtRab.Columns.Contains("No"))
            dtRab.Columns.Add("No");
        if (!dtRab.Columns.Contains("Divisi"))
            dtRab.Columns.Add("Divisi");
        if (!dtRab.Columns.Contains("Uraian Pekerjaan"))
            dtRab.Columns.Add("Uraian Pekerjaan");
        if (!dtRab.Columns.Contains("Volume"))
            dtRab.Columns.Add("Volume", typeof(decimal));
        if (!dtRab.Columns.Contains("Satuan"))
            dtRab.Columns.Add("Satuan");
        if (!dtRab.Columns.Contains("Harga Satuan (Rp)"))
            dtRab.Columns.Add("Harga Satuan (Rp)", typeof(decimal));

        // Hapus dulu seluruh data RAB lama proyek ini agar tidak duplikat
        var lama = dtRab.Columns.Contains("Kode Proyek")
            ? dtRab.AsEnumerable()
                .Where(r => string.Equals(
                    r["Kode Proyek"]?.ToString(),
                    kodeProyek,
                    StringComparison.OrdinalIgnoreCase))
                .ToList()
            : new List<DataRow>();

        // Confirmation is asked only when old rows exist. Answering No returns before anything is
        // removed.
        if (lama.Count > 0)
        {
            var konfirmasi = MessageBox.Show(
                $"Proyek '{kodeProyek}' sudah memiliki {lama.Count} baris data RAB.\n\n" +
                "Generate RAB akan MENGGANTIKAN (menimpa) seluruh data RAB lama proyek ini " +
                "dengan hasil pilihan AHS sekarang. Data lama tidak bisa dikembalikan.\n\n" +
                "Lanjutkan?",
                "Konfirmasi Timpa Data RAB",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (konfirmasi != DialogResult.Yes)
                return;
        }

        // Old rows are removed from the collection before the new items are added, so the project
        // ends up with only the newly selected items.
        foreach (var row in lama)
        {
            dtRab.Rows.Remove(row);
        }

        // Items are numbered 1, 2, 3 in the order the modal returned them, before RapikanNomorRAB
        // is called.
        int nomor = 1;

        foreach (var item in items)
        {
            var workRow = dtRab.NewRow();

            workRow["Kode Proyek"] = kodeProyek;
            workRow["No"] = nomor++;
            workRow["Divisi"] = item.Divisi ?? "";
            workRow["Uraian Pekerjaan"] = item.ItemPekerjaan ?? "";
            workRow["Volume"] = item.Volume;
            workRow["Satuan"] = item.Satuan ?? "";
            workRow["Harga Satuan (Rp)"] = item.HargaSatuan;

            dtRab.Rows.Add(workRow);
        }

        RapikanNomorRAB();
        SaveDataToDisk();
        LoadDataGrid();
        RefreshDashboard();

        // With zero items the project's RAB was only cleared, so a different message reports that.
        if (items.Count > 0)
        {
            MessageBox.Show(
                $"{items.Count} item AHS berhasil dimasukkan ke RAB " +
                $"(data RAB lama proyek ini sudah diganti).\n\nProyek : {kodeProyek}\nWilayah : {provinsiProyek} → {kabProyek}",
                "Generate RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        else
        {
            MessageBox.Show(
                $"RAB proyek '{kodeProyek}' berhasil dikosongkan karena tidak ada AHS yang dipilih.",
                "Generate RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }

    private void AturLayoutTombolRAB()
    {
        // Both buttons must exist; otherwise the layout is left unchanged.
        if (btnTambah == null || btnGenerateRAB == null)
            return;

        // Outside the RAB menu only Generate RAB is hidden, and btnTambah keeps whatever text it
        // already has.
        if (_activeMenu != "RAB")
        {
            btnGenerateRAB.Visible = false;
            return;
        }

        // Di menu RAB, ganti teks tombol "Tambah" menjadi "+ RAB Manual"
        // agar jelas tombol ini untuk tambah manual, bukan Generate RAB.
        btnTambah.Text = "➕ RAB Manual";

        btnTambah.Visible = true;
        btnGenerateRAB.Visible = true;

        btnGenerateRAB.Size = new Size(130, 36);
        // Buttons are chained left to right with 8 px gaps at the same Top. If btnTambah has Left
        // 10 and Width 100, Generate RAB goes at 118 and Edit at 256 (118 + 130 + 8).
        btnGenerateRAB.Location = new Point(
            btnTambah.Left + btnTambah.Width + 8,
            btnTambah.Top);

        // Taruh Edit, Hapus, Export sejajar di sebelah kanan Generate RAB
        if (btnEdit != null)
        {
            btnEdit.Visible = true;
            btnEdit.Location = new Point(
                btnGenerateRAB.Left + btnGenerateRAB.Width + 8,
                btnGenerateRAB.Top);
        }

        if (btnHapus != null)
        {
            btnHapus.Visible = true;
            // If Edit is absent, Hapus takes its slot directly after Generate RAB.
            btnHapus.Location = new Point(
                btnEdit != null ? btnEdit.Left + btnEdit.Width + 8 : btnGenerateRAB.Left + btnGenerateRAB.Width + 8,
                btnGenerateRAB.Top);
        }

        if (btnExport != null)
        {
            btnExport.Visible = true;
            // If Hapus is absent, Export falls back to the slot after Generate RAB, not after
            // Edit.
            btnExport.Location = new Point(
                btnHapus != null ? btnHapus.Left + btnHapus.Width + 8 : btnGenerateRAB.Left + btnGenerateRAB.Width + 8,
                btnGenerateRAB.Top);
        }

        // Pastikan tombol tampak paling depan sehingga tidak tertutup
        // saat SyncMenuFilter() dipanggil.
        btnTambah.BringToFront();
        // Called in left-to-right order, so each later button ends up above the ones before it.
        btnGenerateRAB.BringToFront();
        if (btnEdit != null) btnEdit.BringToFront();
        if (btnHapus != null) btnHapus.BringToFront();
        if (btnExport != null) btnExport.BringToFront();
    }

    /// <summary>True jika pasangan Kode AHS + Provinsi + Kabupaten/Kota sudah ada (blok impor / generate).</summary>
    private bool AhsCodeRegionExists(DataTable? dt, string kode, string prov, string kab)
    {
        // A null table or blank code never counts as existing. Stored values are trimmed but the
        // arguments are not, so callers pass trimmed strings, as GenerateAHS does.
        if (dt == null || string.IsNullOrWhiteSpace(kode))
            return false;

        return dt.AsEnumerable().Any(r =>
            string.Equals(r["Kode AHS"]?.ToString()?.Trim(), kode, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(r["Provinsi"]?.ToString()?.Trim(), prov, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(r["Kabupaten/Kota"]?.ToString()?.Trim(), kab, StringComparison.OrdinalIgnoreCase));
    }

}
