/*
 * Handles the main form's edit and delete buttons for the active module, its export button,
 * rebuilding the project schedule from the BOQ, showing the Kurva-S, and building BOQ and RAB PDF
 * reports. All of it shares three pieces of form state: `_moduleTables`, which maps module keys
 * such as "BOQ" or "JADWAL" to their DataTables; `_activeMenu`, which picks the module being
 * worked on; and `_kodeProyekAktif`, which limits schedule and report work to one project. Edits
 * are copied into the grid's bound DataRow by ApplyEditedRow and then saved by SimpanHasilEdit.
 * Deleting, schedule sync and closing the Kurva-S all call SaveDataToDisk. The reports filter rows
 * to the active project, sum a work total, pass it through HitungRekapBiaya, and hand a filled
 * data object to LaporanPdfService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using RABProApp.Models;
using RABProApp.Services;
using Microsoft.Data.Sqlite;

namespace RABProApp.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Opens the edit dialog that fits the active module: an analysis form for ANALISA, a RAB form
    /// for RAB, and a generic input form for every other key. Each dialog returns its values in
    /// ResultRow. Those values are copied into the selected row only when the dialog ends with OK,
    /// so cancelling leaves both the table and the file on disk unchanged.
    /// </summary>
    private void btnEdit_Click(object? sender, EventArgs e)
    {
        if (dgvMaster.CurrentRow == null)
        {
            MessageBox.Show("Pilih baris data yang ingin diubah terlebih dahulu!",
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        // The grid is bound through a DataView, so a bound row's DataBoundItem is a DataRowView.
        // The code edits the DataRow behind it so the change lands in the table held in
        // `_moduleTables`, not only in the grid.
        if (dgvMaster.CurrentRow.DataBoundItem is not DataRowView drv)
        {
            MessageBox.Show("Data yang dipilih tidak valid.",
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        DataRow selectedRow = drv.Row;

        // `_activeMenu` is the key used to look up the table in `_moduleTables`. Without it there
        // is no table to pass to a dialog.
        if (string.IsNullOrWhiteSpace(_activeMenu))
        {
            MessageBox.Show("Modul aktif tidak ditemukan.",
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        if (!_moduleTables.ContainsKey(_activeMenu))
        {
            MessageBox.Show("Data modul tidak ditemukan.",
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        DataTable currentTable = _moduleTables[_activeMenu];
        // Set only when a dialog returns OK. It decides whether SimpanHasilEdit runs, so a
        // cancelled dialog never triggers a save.
        bool berubah = false;

        // Editing an ANALISA row needs the MATERIAL, UPAH and ALAT tables as lookup sources.
        // REGIONS is optional and is passed as null when absent; the `null!` only silences the
        // nullable warning.
        if (_activeMenu == "ANALISA")
        {
            if (!_moduleTables.ContainsKey("MATERIAL") ||
                !_moduleTables.ContainsKey("UPAH") ||
                !_moduleTables.ContainsKey("ALAT"))
            {
                MessageBox.Show("Data Material, Upah, atau Alat belum tersedia.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // ResultRow is read while the dialog is still inside the using block, before the
            // dialog is disposed.
            using (FormAnalisaModal frmAnalisa = new FormAnalisaModal(
                currentTable,
                _moduleTables["MATERIAL"],
                _moduleTables["UPAH"],
                _moduleTables["ALAT"],
                _moduleTables.ContainsKey("REGIONS") ? _moduleTables["REGIONS"] : null!,
                selectedRow))
            {
                if (frmAnalisa.ShowDialog() == DialogResult.OK)
                {
                    ApplyEditedRow(selectedRow, frmAnalisa.ResultRow);
                    berubah = true;
                }
            }

            if (berubah)
            {
                SimpanHasilEdit("Data Analisa AHS berhasil diperbarui dan disimpan.");
            }

            return;
        }

        if (_activeMenu == "RAB")
        {
            if (!_moduleTables.ContainsKey("ANALISA"))
            {
                MessageBox.Show("Data Analisa AHS belum tersedia.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            string provinsiProyek;
            string kabkotaProyek;

            // RAB items are edited against the active project's province and regency or city. When
            // AmbilWilayahProyekAktif reports that either value is missing, the edit is blocked
            // and the user is told where to fill them in.
            bool wilayahAktifValid = AmbilWilayahProyekAktif(
                out provinsiProyek,
                out kabkotaProyek);

            if (!wilayahAktifValid)
            {
                MessageBox.Show(
                    "Wilayah proyek aktif belum lengkap.\n\n" +
                    "Silakan buka Data Proyek → Edit, lalu isi Provinsi dan Kabupaten/Kota proyek terlebih dahulu.",
                    "Wilayah Proyek RAB",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // The RAB dialog receives the RAB table, the ANALISA table and the two region strings
            // found above, along with the row being edited.
            using (FormRABModal frmRAB = new FormRABModal(
                currentTable,
                _moduleTables["ANALISA"],
                provinsiProyek,
                kabkotaProyek,
                selectedRow))
            {
                if (frmRAB.ShowDialog() == DialogResult.OK)
                {
                    ApplyEditedRow(selectedRow, frmRAB.ResultRow);
                    berubah = true;
                }
            }

            if (berubah)
            {
                SimpanHasilEdit("Data RAB berhasil diperbarui dan disimpan.");
            }

            return;
        }

        // The fallback covers PROYEK, MATERIAL, UPAH, ALAT and any other module key. The dialog
        // title is the raw key, and REGIONS is passed only when it exists.
        using (FormInputModal dlg = new FormInputModal(
            currentTable,
            "Edit Data " + _activeMenu,
            selectedRow,
            _moduleTables.ContainsKey("REGIONS") ? _moduleTables["REGIONS"] : null))
        {
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ApplyEditedRow(selectedRow, dlg.ResultRow);
                berubah = true;
            }
        }

        if (berubah)
        {
            string namaTampilanEdit = _activeMenu;

            // Turns the module key into a readable name for the success message. Keys without a
            // case keep the raw key, so JADWAL would show "JADWAL berhasil diperbarui dan
            // disimpan."
            switch (_activeMenu)
            {
                case "PROYEK":
                    namaTampilanEdit = "Data Proyek";
                    break;
                case "MATERIAL":
                    namaTampilanEdit = "Data Material";
                    break;
                case "UPAH":
                    namaTampilanEdit = "Data Upah Pekerja";
                    break;
                case "ALAT":
                    namaTampilanEdit = "Data Peralatan";
                    break;
            }

            SimpanHasilEdit(namaTampilanEdit + " berhasil diperbarui dan disimpan.");
        }
    }


    /// <summary>
    /// Copies values from the dialog's result row into the row that lives in the module table,
    /// matching columns by name. The method returns without changes when either row is null or when
    /// both are the same object, since the dialog then already edited the row in place. Target
    /// columns with no same-named column in the result are left as they are.
    /// </summary>
    private void ApplyEditedRow(DataRow targetRow, DataRow resultRow)
    {
        if (targetRow == null)
        {
            return;
        }

        if (resultRow == null)
        {
            return;
        }

        if (ReferenceEquals(targetRow, resultRow))
        {
            return;
        }

        // BeginEdit holds the new values as a proposed version, and EndEdit below commits them
        // together once every column has been assigned.
        targetRow.BeginEdit();

        foreach (DataColumn column in targetRow.Table.Columns)
        {
            string columnName = column.ColumnName;

            if (!resultRow.Table.Columns.Contains(columnName))
            {
                continue;
            }

            // Kolom ID/AutoIncrement dan kolom read-only tidak boleh diubah langsung.
            // Identitas data lama tetap dipertahankan oleh targetRow.
            if (column.AutoIncrement || column.ReadOnly)
            {
                continue;
            }

            // Each column is assigned inside its own try, so a value that the target column
            // rejects, for example text going into a decimal column, skips only that column and
            // the rest are still copied.
            try
            {
                object? nilaiBaru = resultRow[columnName];

                // Null and DBNull are both stored as DBNull.Value, which gives an empty cell one
                // uniform value no matter how the dialog produced it.
                if (nilaiBaru == null || nilaiBaru == DBNull.Value)
                {
                    targetRow[columnName] = DBNull.Value;
                }
                else
                {
                    targetRow[columnName] = nilaiBaru;
                }
            }
            catch
            {
                // Abaikan kolom yang memang tidak kompatibel antar tabel hasil modal.
            }
        }

        targetRow.EndEdit();
    }


    /// <summary>
    /// Writes every table to disk, reloads the grid and refreshes the dashboard, in that order, and
    /// shows the given success text at the end. The edit is already applied in memory before this
    /// runs, so a failure here leaves the change in memory and only reports the save problem as a
    /// warning.
    /// </summary>
    private void SimpanHasilEdit(string pesanBerhasil)
    {
        try
        {
            SaveDataToDisk();
            LoadDataGrid();
            RefreshDashboard();

            MessageBox.Show(
                pesanBerhasil,
                "Berhasil",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Data berhasil diedit, tetapi terjadi masalah saat penyimpanan:\n\n" +
                ex.Message,
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }
    }


    private void btnHapus_Click(object? sender, EventArgs e)
    {
        // Gathers the grid indexes of the selected rows. IsNewRow drops the empty placeholder row
        // used for adding data, and Distinct keeps each index once.
        List<int> rowIndexes = dgvMaster.SelectedRows
            .Cast<DataGridViewRow>()
            .Where(r => !r.IsNewRow)
            .Select(r => r.Index)
            .Distinct()
            .ToList();

        // Fallback kalau user belum benar-benar select row tapi ada current cell.
        if (rowIndexes.Count == 0 &&
            dgvMaster.CurrentRow != null &&
            !dgvMaster.CurrentRow.IsNewRow)
        {
            rowIndexes.Add(dgvMaster.CurrentRow.Index);
        }

        if (rowIndexes.Count == 0)
        {
            MessageBox.Show(
                "Pilih data yang ingin dihapus terlebih dahulu.",
                "Peringatan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        // Picks a singular or plural prompt. For example, three selected rows give "Apakah Anda
        // yakin ingin menghapus 3 data yang dipilih?".
        string confirmMessage = rowIndexes.Count == 1
            ? "Apakah Anda yakin ingin menghapus data yang dipilih?"
            : $"Apakah Anda yakin ingin menghapus {rowIndexes.Count} data yang dipilih?";

        if (MessageBox.Show(
            confirmMessage,
            "Konfirmasi Hapus",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        // Rows are removed from the highest index down, so each removal leaves the indexes still
        // queued unchanged. Removing in ascending order would shift later rows up and delete the
        // wrong rows or run past the end. The bound DataRow is removed from its table (under Mono
        // the grid's own RemoveAt drops only the grid row and leaves the data).
        foreach (int rowIndex in rowIndexes.OrderByDescending(i => i))
        {
            // Every grid row is expected to be bound to a DataRowView at this point. Rows.Remove
            // takes the DataRow out of its table entirely rather than marking it Deleted, so the
            // next save no longer contains it.
            DataRow row = ((DataRowView)dgvMaster.Rows[rowIndex].DataBoundItem).Row;
            row.Table.Rows.Remove(row);
        }

        // Saving, reloading and refreshing run once, after all the removals, rather than once for
        // each row.
        SaveDataToDisk();
        LoadDataGrid();
        RefreshDashboard();

        MessageBox.Show(
            rowIndexes.Count == 1
                ? "Data berhasil dihapus dan disimpan."
                : $"{rowIndexes.Count} data berhasil dihapus dan disimpan.",
            "Berhasil",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }


    /// <summary>
    /// Exports the active module. BOQ has its own exporter, LAPORAN opens a report picker, and
    /// JADWAL shows the Kurva-S window instead of writing a file. Every other module passes its
    /// whole table, across all projects, to ExportDataTableToExcel. Any exception from any branch
    /// ends in the error message at the bottom.
    /// </summary>
    private void btnExport_Click(object? sender, EventArgs e)
    {
        try
        {
            if (_activeMenu == "BOQ")
            {
                ExportBOQToExcel();
                return;
            }

            if (_activeMenu == "LAPORAN")
            {
                // The report picker receives the full table dictionary and this form, and it is
                // shown modally with this form as its owner.
                using (FormPilihLaporan frmLaporan = new FormPilihLaporan(_moduleTables, this))
                {
                    frmLaporan.ShowDialog(this);
                }

                return;
            }

            if (_activeMenu == "JADWAL")
            {
                TampilkanKurvaS();
                return;
            }

            // A module key with no table behind it, and a table with no rows, both end the export
            // with a message before any save dialog opens.
            if (!_moduleTables.ContainsKey(_activeMenu))
            {
                MessageBox.Show(
                    "Data modul tidak ditemukan.",
                    "Export Excel",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            DataTable source = _moduleTables[_activeMenu];

            if (source == null || source.Rows.Count == 0)
            {
                MessageBox.Show(
                    "Tidak ada data yang dapat diekspor.",
                    "Export Excel",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Simpan Data Excel";
                sfd.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
                // The suggested file name is the module key followed by a yyyyMMdd_HHmmss
                // timestamp, so each export proposes a new name.
                sfd.FileName = $"{_activeMenu}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";
                sfd.DefaultExt = "xlsx";
                sfd.AddExtension = true;

                if (sfd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // The file is written only after the user confirms a path. Cancelling the save
                // dialog returns without writing anything.
                ExportDataTableToExcel(source, sfd.FileName, _activeMenu);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Gagal melakukan export Excel:\n\n" + ex.Message,
                "Export Excel",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Rebuilds the active project's rows in the JADWAL table from its BOQ rows. In order, it makes
    /// sure the table and its project column exist, remembers the start week and duration the user
    /// entered for each item, deletes the project's old rows, computes each item's weight as its
    /// share of the project's BOQ cost, and adds fresh rows that carry the remembered weeks. Rows
    /// belonging to other projects are read only to be skipped.
    /// </summary>
    private void SinkronkanJadwalDariBOQ()
    {
        // The code is trimmed, and every comparison below ignores case, so a row coded "p-01"
        // belongs to project "P-01".
        string kodeProyek = _kodeProyekAktif?.Trim() ?? "";

        if (string.IsNullOrWhiteSpace(kodeProyek))
        {
            MessageBox.Show(
                "Silakan pilih Proyek Aktif terlebih dahulu.",
                "Sinkronkan Jadwal",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            return;
        }

        // Pastikan tabel jadwal punya kolom Kode Proyek
        DataTable scheduleTable;
        if (!_moduleTables.ContainsKey("JADWAL") || _moduleTables["JADWAL"] == null)
        {
            // When no JADWAL table exists yet, a new one is built with the six columns this method
            // writes and registered under "JADWAL", so later code finds it there.
            scheduleTable = new DataTable();
            scheduleTable.Columns.Add("Kode Proyek", typeof(string));
            scheduleTable.Columns.Add("Divisi", typeof(string));
            scheduleTable.Columns.Add("Uraian Pekerjaan", typeof(string));
            scheduleTable.Columns.Add("Bobot (%)", typeof(decimal));
            scheduleTable.Columns.Add("Minggu Mulai", typeof(int));
            scheduleTable.Columns.Add("Durasi (Minggu)", typeof(int));
            _moduleTables["JADWAL"] = scheduleTable;
        }
        else
        {
            scheduleTable = _moduleTables["JADWAL"];
        }

        // Pastikan kolom "Kode Proyek" ada (untuk data lama tanpa kolom ini)
        if (!scheduleTable.Columns.Contains("Kode Proyek"))
        {
            // Rows that were already in the table get DBNull in the new column. They read as an
            // empty code, never match a project, and therefore survive every sync.
            scheduleTable.Columns.Add("Kode Proyek", typeof(string));
        }

        // Simpan nilai Minggu Mulai dan Durasi yang sudah ada (user input) — HANYA untuk proyek ini
        Dictionary<string, (int MingguMulai, int DurasiMinggu)> existingScheduleValues = new();
        foreach (DataRow row in scheduleTable.Rows)
        {
            string rowKodeProyek = row["Kode Proyek"] != DBNull.Value
                ? row["Kode Proyek"]?.ToString()?.Trim() ?? ""
                : "";

            if (!string.Equals(rowKodeProyek, kodeProyek, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string divisi = row["Divisi"]?.ToString() ?? "";
            string uraian = row["Uraian Pekerjaan"]?.ToString() ?? "";
            // The item key joins division and description, for example "Struktur||Pondasi". Two
            // rows with the same pair share one key, and the one read last wins.
            string key = divisi + "||" + uraian;

            int mingguMulai;
            int durasi;

            // A failed parse, such as DBNull read as "", leaves 0. The tuple below then raises any
            // value of 0 or less to 1, so each remembered item starts no earlier than week 1 and
            // lasts at least one week.
            int.TryParse(row["Minggu Mulai"]?.ToString(), out mingguMulai);
            int.TryParse(row["Durasi (Minggu)"]?.ToString(), out durasi);

            existingScheduleValues[key] = (
                mingguMulai <= 0 ? 1 : mingguMulai,
                durasi <= 0 ? 1 : durasi
            );
        }

        // Hapus hanya row jadwal milik proyek aktif.
        // Data jadwal proyek lain harus tetap aman.
        for (int i = scheduleTable.Rows.Count - 1; i >= 0; i--)
        {
            // Iterating from the last index down means each RemoveAt shifts only rows that were
            // already visited.
            string rowKodeProyek = scheduleTable.Rows[i]["Kode Proyek"] != DBNull.Value
                ? scheduleTable.Rows[i]["Kode Proyek"]?.ToString()?.Trim() ?? ""
                : "";

            if (string.Equals(rowKodeProyek, kodeProyek, StringComparison.OrdinalIgnoreCase))
            {
                scheduleTable.Rows.RemoveAt(i);
            }
        }

        // Cek apakah BOQ tersedia
        if (!_moduleTables.ContainsKey("BOQ") || _moduleTables["BOQ"] == null)
        {
            // The project's old rows were already removed above, so saving here writes an emptied
            // schedule for this project. The message says so.
            SaveDataToDisk();
            LoadDataGrid();

            MessageBox.Show(
                "Data BOQ belum tersedia.\n\nJadwal proyek aktif telah dikosongkan.",
                "Sinkronkan Jadwal",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return;
        }

        DataTable boqTable = _moduleTables["BOQ"];

        // Hitung total biaya seluruh BOQ untuk proyek aktif (sebagai dasar bobot)
        decimal totalProyekBOQ = 0m;

        // The project's total BOQ cost is the base for the weights below. A cost that fails to
        // parse counts as 0.
        foreach (DataRow row in boqTable.Rows)
        {
            string rowKodeProyek = row["Kode Proyek"] != DBNull.Value
                ? row["Kode Proyek"]?.ToString()?.Trim() ?? ""
                : "";

            if (!string.Equals(rowKodeProyek, kodeProyek, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            decimal biayaItem;
            decimal.TryParse(row["Total Biaya (Rp)"]?.ToString(), out biayaItem);
            totalProyekBOQ += biayaItem;
        }

        // A total of zero or less gives no weights to compute, so the project's schedule is saved
        // empty and the method stops.
        if (totalProyekBOQ <= 0m)
        {
            SaveDataToDisk();
            LoadDataGrid();

            MessageBox.Show(
                $"BOQ proyek {kodeProyek} kosong.\n\nData Jadwal / Kurva-S proyek aktif telah dikosongkan.\n\nData proyek lain tetap dipertahankan.",
                "Sinkronkan Jadwal",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return;
        }

        int syncedCount = 0;

        // Pindahkan setiap item BOQ ke jadwal
        foreach (DataRow rowBoq in boqTable.Rows)
        {
            string rowKodeProyek = rowBoq["Kode Proyek"] != DBNull.Value
                ? rowBoq["Kode Proyek"]?.ToString()?.Trim() ?? ""
                : "";

            if (!string.Equals(rowKodeProyek, kodeProyek, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string divisi = rowBoq["Divisi"]?.ToString() ?? "";
            string uraian = rowBoq["Uraian Pekerjaan"]?.ToString() ?? "";

            decimal biayaItem;
            decimal.TryParse(rowBoq["Total Biaya (Rp)"]?.ToString(), out biayaItem);

            // Weight is the item's share of the total as a percentage. For example, 2,500,000 of
            // 10,000,000 gives 25.00. Rounding to two decimals means three equal items get 33.33
            // each and add up to 99.99.
            decimal bobot = totalProyekBOQ > 0m
                ? (biayaItem / totalProyekBOQ) * 100m
                : 0m;

            bobot = Math.Round(bobot, 2);

            // Cari nilai Minggu Mulai dan Durasi yang sudah diatur user (jika ada)
            string key = divisi + "||" + uraian;
            int mingguMulai = 1;
            int durasiMinggu = 1;

            // Items not seen before, such as ones newly added to the BOQ, start at week 1 with a
            // one-week duration.
            if (existingScheduleValues.TryGetValue(key, out var existing))
            {
                mingguMulai = existing.MingguMulai;
                durasiMinggu = existing.DurasiMinggu;
            }

            DataRow newRow = scheduleTable.NewRow();
            newRow["Kode Proyek"] = kodeProyek;
            newRow["Divisi"] = divisi;
            newRow["Uraian Pekerjaan"] = uraian;
            newRow["Bobot (%)"] = bobot;
            newRow["Minggu Mulai"] = mingguMulai;
            newRow["Durasi (Minggu)"] = durasiMinggu;

            scheduleTable.Rows.Add(newRow);
            syncedCount++;
        }

        // Simpan & refresh
        SaveDataToDisk();
        LoadDataGrid();

        // syncedCount counts every BOQ row of the project that was copied, including rows whose
        // cost is 0 and which therefore get a weight of 0.
        MessageBox.Show(
            $"Sinkronisasi proyek {kodeProyek} selesai.\n\n" +
            $"{syncedCount} item pekerjaan berhasil disinkronkan.\n\n" +
            $"Data proyek lain tetap dipertahankan.",
            "Sinkronkan Jadwal",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }

    /// <summary>
    /// Shows the Kurva-S window for the active project. The check counts JADWAL rows across all
    /// projects. The dialog receives the schedule and realisation tables themselves, and
    /// SaveDataToDisk runs after it closes however it was closed, so any change made to those
    /// tables while the window was open gets written.
    /// </summary>
    private void TampilkanKurvaS()
    {
        if (!_moduleTables.ContainsKey("JADWAL") || _moduleTables["JADWAL"].Rows.Count == 0)
        {
            MessageBox.Show("Data Time Schedule masih kosong. Klik tombol \"🔄 Sinkronkan dari BOQ\" terlebih dahulu.",
                "Kurva-S",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        using (Forms.FormKurvaS frmKurva = new Forms.FormKurvaS(
            _moduleTables["JADWAL"],
            _moduleTables["JADWAL_REALISASI"],
            _kodeProyekAktif))
        {
            frmKurva.ShowDialog(this);
            SaveDataToDisk();
        }
    }


    /// <summary>
    /// Returns a copy of the source with only the active project's rows. Clone copies the schema
    /// without rows, and ImportRow copies each kept row, so changes to the result do not reach the
    /// module table. A null source gives an empty table with no columns. A table without a project
    /// column, or no active project, gives a copy of every row.
    /// </summary>
    private DataTable FilterDataProyekAktif(DataTable source)
    {
        if (source == null)
        {
            return new DataTable();
        }

        DataTable result = source.Clone();

        if (!source.Columns.Contains("Kode Proyek") ||
            string.IsNullOrWhiteSpace(_kodeProyekAktif))
        {
            foreach (DataRow row in source.Rows)
            {
                result.ImportRow(row);
            }

            return result;
        }

        foreach (DataRow row in source.Rows)
        {
            // Codes are compared untrimmed and ignore case. An empty cell reads as an empty string
            // and matches no non-empty code.
            string kodeRow = row["Kode Proyek"]?.ToString();

            if (string.Equals(
                kodeRow,
                _kodeProyekAktif,
                StringComparison.OrdinalIgnoreCase))
            {
                result.ImportRow(row);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first PROYEK row whose code equals the active code, ignoring case. It returns
    /// null when there is no PROYEK table or no row matches.
    /// </summary>
    private DataRow? AmbilProyekAktif()
    {
        if (!_moduleTables.ContainsKey("PROYEK"))
        {
            return null;
        }

        foreach (DataRow row in _moduleTables["PROYEK"].Rows)
        {
            string kodeRow = row["Kode Proyek"]?.ToString();

            if (string.Equals(
                kodeRow,
                _kodeProyekAktif,
                StringComparison.OrdinalIgnoreCase))
            {
                return row;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the BOQ PDF for the active project. It needs BOQ rows both overall and after
    /// filtering to the project, sums the work total, derives the cost summary, collects company
    /// and project details, asks for a path and calls LaporanPdfService. Any exception along the
    /// way ends in the error box at the bottom.
    /// </summary>
    private void CetakLaporanBoqPdf()
    {
        try
        {
            if (!_moduleTables.ContainsKey("BOQ") ||
                _moduleTables["BOQ"].Rows.Count == 0)
            {
                MessageBox.Show(
                    "Data BOQ masih kosong. Silakan buat BOQ terlebih dahulu di menu \"Bill of Quantities (BOQ)\".",
                    "Cetak Laporan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            DataTable dataBoq = FilterDataProyekAktif(_moduleTables["BOQ"]);

            if (dataBoq.Rows.Count == 0)
            {
                MessageBox.Show(
                    "BOQ untuk proyek aktif masih kosong.",
                    "Cetak Laporan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            decimal totalPekerjaan = 0;

            foreach (DataRow row in dataBoq.Rows)
            {
                decimal total;

                decimal.TryParse(
                    row["Total Biaya (Rp)"]?.ToString(),
                    out total);

                // A zero total, whether it was stored as 0 or failed to parse, falls back to
                // Volume times Harga Satuan. For example, volume 12.5 at 200,000 gives 2,500,000.
                if (total == 0)
                {
                    decimal volume;
                    decimal hargaSatuan;

                    decimal.TryParse(
                        row["Volume"]?.ToString(),
                        out volume);

                    decimal.TryParse(
                        row["Harga Satuan (Rp)"]?.ToString(),
                        out hargaSatuan);

                    total = volume * hargaSatuan;
                }

                totalPekerjaan += total;
            }

            decimal persenProfit = _persenProfit;
            decimal persenContingency = _persenContingency;
            // When `_gunakanPPN` is false, the PPN percentage handed to the summary and to the
            // report is 0.
            decimal persenPPN = _gunakanPPN ? _persenPPN : 0;

            // HitungRekapBiaya turns the work total and the three percentages into profit,
            // contingency, the subtotal before PPN, PPN and the grand total. Those values go into
            // the report unchanged.
            HitungRekapBiaya(
                totalPekerjaan,
                persenProfit,
                persenContingency,
                persenPPN,
                out decimal nilaiProfit,
                out decimal nilaiContingency,
                out decimal subtotalSebelumPPN,
                out decimal nilaiPPN,
                out decimal grandTotal);

            // The first PROFIL row is the company profile. Here each named column must exist; a
            // missing one throws, which the outer catch reports as a failed PDF.
            DataRow rowProfil = _moduleTables["PROFIL"].Rows[0];

            string AmbilProfil(string kolom)
            {
                return rowProfil[kolom] != DBNull.Value && rowProfil[kolom] != null
                    ? rowProfil[kolom].ToString()!
                    : "";
            }

            // The logo is stored as raw bytes and is cast straight to byte[]. An empty cell gives
            // a null logo.
            byte[]? logo =
                rowProfil["Logo"] != DBNull.Value && rowProfil["Logo"] != null
                    ? (byte[])rowProfil["Logo"]
                    : null;

            string kodeProyek = "";
            string namaProyek = "";
            string klien = "";
            string lokasi = "";

            // When PROYEK is missing or empty, the project fields stay empty and the report is
            // still produced. When it has rows but none matches the active code, the report is
            // cancelled.
            if (_moduleTables.ContainsKey("PROYEK") &&
                _moduleTables["PROYEK"].Rows.Count > 0)
            {
                DataRow? proyek = AmbilProyekAktif();

                // The local function reads `proyek` and is called only after the null check below.
                // A column missing from PROYEK gives an empty string.
                string AmbilProyek(string kolom)
                {
                    return proyek.Table.Columns.Contains(kolom) &&
                           proyek[kolom] != DBNull.Value &&
                           proyek[kolom] != null
                        ? proyek[kolom].ToString()!
                        : "";
                }

                if (proyek == null)
                {
                    MessageBox.Show(
                        "Data proyek aktif tidak ditemukan.",
                        "Cetak Laporan",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                kodeProyek = AmbilProyek("Kode Proyek");
                namaProyek = AmbilProyek("Nama Proyek");
                klien = AmbilProyek("Klien / Pemilik");
                lokasi = AmbilProyek("Lokasi");
            }

            // Gathers everything the PDF service needs. DataBoq is the filtered copy, so the
            // report lists only the active project's items.
            LaporanBoqData laporan = new LaporanBoqData
            {
                NamaPerusahaan = AmbilProfil("Nama Perusahaan"),
                AlamatPerusahaan = AmbilProfil("Alamat"),
                TeleponPerusahaan = AmbilProfil("Telepon"),
                EmailPerusahaan = AmbilProfil("Email"),
                LogoPerusahaan = logo,

                NamaDrafter = AmbilProfil("Nama Drafter"),
                JabatanDrafter = AmbilProfil("Jabatan Drafter"),

                NamaPenyetuju = AmbilProfil("Nama Penyetuju"),
                JabatanPenyetuju = AmbilProfil("Jabatan Penyetuju"),

                KodeProyek = kodeProyek,

                NamaProyek = namaProyek,
                KlienProyek = klien,
                LokasiProyek = lokasi,

                DataBoq = dataBoq,

                TotalPekerjaan = totalPekerjaan,
                PersenProfit = persenProfit,
                NilaiProfit = nilaiProfit,
                PersenContingency = persenContingency,
                NilaiContingency = nilaiContingency,
                SubtotalSebelumPPN = subtotalSebelumPPN,
                PersenPPN = persenPPN,
                NilaiPPN = nilaiPPN,
                GrandTotal = grandTotal
            };

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Simpan Laporan PDF";
                sfd.Filter = "PDF Document (*.pdf)|*.pdf";
                sfd.FileName = $"Laporan_BOQ_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                sfd.DefaultExt = "pdf";
                sfd.AddExtension = true;

                if (sfd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Writes the PDF to the chosen path. The open prompt below appears only if this
                // call returns without an exception.
                LaporanPdfService.BuatLaporanBoq(
                    sfd.FileName,
                    laporan);

                DialogResult hasil = MessageBox.Show(
                    "Laporan PDF berhasil dibuat.\n\nBuka file sekarang?",
                    "Cetak Laporan",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);

                if (hasil == DialogResult.Yes)
                {
                    // UseShellExecute lets the operating system open the file with the program
                    // associated with PDF files. Starting a document path directly needs this on
                    // .NET, where the default is false.
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(sfd.FileName)
                        {
                            UseShellExecute = true
                        });
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Gagal membuat laporan PDF.\n\n" + ex.Message,
                "Cetak Laporan",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Public entry points that let code outside this form start the report methods, which are
    /// private.
    /// </summary>
    public void CetakLaporanBoqPdfDariMenu()
    {
        CetakLaporanBoqPdf();
    }

    public void CetakLaporanRabPdfDariMenu()
    {
        CetakLaporanRabPdf();
    }

    /// <summary>
    /// Builds the RAB PDF in the same steps as the BOQ report, but reads the RAB table. It also
    /// tolerates PROFIL columns that are missing, returning an empty string or a null logo for them
    /// instead of throwing.
    /// </summary>
    private void CetakLaporanRabPdf()
    {
        try
        {
            if (!_moduleTables.ContainsKey("RAB") ||
                _moduleTables["RAB"].Rows.Count == 0)
            {
                MessageBox.Show(
                    "Data RAB masih kosong. Silakan buat RAB terlebih dahulu di menu \"RAB\".",
                    "Cetak Laporan RAB",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            DataTable dataRab = FilterDataProyekAktif(_moduleTables["RAB"]);

            if (dataRab.Rows.Count == 0)
            {
                MessageBox.Show(
                    "RAB untuk proyek aktif masih kosong.",
                    "Cetak Laporan RAB",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return;
            }

            decimal totalPekerjaan = 0;

            foreach (DataRow row in dataRab.Rows)
            {
                decimal total;

                decimal.TryParse(
                    row["Total Biaya (Rp)"]?.ToString(),
                    out total);

                if (total == 0)
                {
                    decimal volume;
                    decimal hargaSatuan;

                    decimal.TryParse(
                        row["Volume"]?.ToString(),
                        out volume);

                    decimal.TryParse(
                        row["Harga Satuan (Rp)"]?.ToString(),
                        out hargaSatuan);

                    total = volume * hargaSatuan;
                }

                totalPekerjaan += total;
            }

            decimal persenProfit = _persenProfit;
            decimal persenContingency = _persenContingency;
            decimal persenPPN = _gunakanPPN ? _persenPPN : 0;

            HitungRekapBiaya(
                totalPekerjaan,
                persenProfit,
                persenContingency,
                persenPPN,
                out decimal nilaiProfit,
                out decimal nilaiContingency,
                out decimal subtotalSebelumPPN,
                out decimal nilaiPPN,
                out decimal grandTotal);

            DataRow rowProfil = _moduleTables["PROFIL"].Rows[0];

            string AmbilProfil(string kolom)
            {
                // A profile column that does not exist reads as an empty string, so a PROFIL table
                // with fewer columns still produces a report.
                if (!rowProfil.Table.Columns.Contains(kolom))
                {
                    return "";
                }

                return rowProfil[kolom] != DBNull.Value && rowProfil[kolom] != null
                    ? rowProfil[kolom].ToString()!
                    : "";
            }

            byte[]? logo =
                rowProfil.Table.Columns.Contains("Logo") &&
                rowProfil["Logo"] != DBNull.Value &&
                rowProfil["Logo"] != null
                    ? (byte[])rowProfil["Logo"]
                    : null;

            string kodeProyek = "";
            string namaProyek = "";
            string klien = "";
            string lokasi = "";

            if (_moduleTables.ContainsKey("PROYEK") &&
                _moduleTables["PROYEK"].Rows.Count > 0)
            {
                DataRow? proyek = AmbilProyekAktif();

                string AmbilProyek(string kolom)
                {
                    return proyek.Table.Columns.Contains(kolom) &&
                           proyek[kolom] != DBNull.Value &&
                           proyek[kolom] != null
                        ? proyek[kolom].ToString()!
                        : "";
                }

                if (proyek == null)
                {
                    MessageBox.Show(
                        "Data proyek aktif tidak ditemukan.",
                        "Cetak Laporan RAB",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                kodeProyek = AmbilProyek("Kode Proyek");
                namaProyek = AmbilProyek("Nama Proyek");
                klien = AmbilProyek("Klien / Pemilik");
                lokasi = AmbilProyek("Lokasi");
            }

            // DataRab is the filtered copy, so the RAB report lists only the active project's
            // rows, with the same summary figures as the BOQ report.
            LaporanRabData laporan = new LaporanRabData
            {
                NamaPerusahaan = AmbilProfil("Nama Perusahaan"),
                AlamatPerusahaan = AmbilProfil("Alamat"),
                TeleponPerusahaan = AmbilProfil("Telepon"),
                EmailPerusahaan = AmbilProfil("Email"),
                LogoPerusahaan = logo,

                NamaDrafter = AmbilProfil("Nama Drafter"),
                JabatanDrafter = AmbilProfil("Jabatan Drafter"),

                NamaPenyetuju = AmbilProfil("Nama Penyetuju"),
                JabatanPenyetuju = AmbilProfil("Jabatan Penyetuju"),

                KodeProyek = kodeProyek,

                NamaProyek = namaProyek,
                KlienProyek = klien,
                LokasiProyek = lokasi,

                DataRab = dataRab,

                TotalPekerjaan = totalPekerjaan,
                PersenProfit = persenProfit,
                NilaiProfit = nilaiProfit,
                PersenContingency = persenContingency,
                NilaiContingency = nilaiContingency,
                SubtotalSebelumPPN = subtotalSebelumPPN,
                PersenPPN = persenPPN,
                NilaiPPN = nilaiPPN,
                GrandTotal = grandTotal
            };

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Simpan Laporan RAB PDF";
                sfd.Filter = "PDF Document (*.pdf)|*.pdf";
                sfd.FileName = $"Laporan_RAB_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                sfd.DefaultExt = "pdf";
                sfd.AddExtension = true;

                if (sfd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                LaporanPdfService.BuatLaporanRab(
                    sfd.FileName,
                    laporan);

                DialogResult hasil = MessageBox.Show(
                    "Laporan RAB PDF berhasil dibuat.\n\nBuka file sekarang?",
                    "Cetak Laporan RAB",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information);

                if (hasil == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(sfd.FileName)
                        {
                            UseShellExecute = true
                        });
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Gagal membuat laporan RAB PDF.\n\n" + ex.Message,
                "Cetak Laporan RAB",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Public entry point for the Kurva-S PDF report, matching the BOQ and RAB wrappers above.
    /// </summary>
    public void CetakLaporanKurvaSPdfDariMenu()
    {
        CetakLaporanKurvaSPdf();
    }

}
