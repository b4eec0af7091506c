/*
 * Runs the trial-licence UI, the active-project selector, the master grid, the dashboard and the
 * Add button for the main form. All of it reads and writes the shared `_moduleTables` dictionary,
 * keyed by module codes such as "PROYEK", "RAB" and "BOQ". `_activeMenu` and `_kodeProyekAktif`
 * decide which table is shown and how it is filtered. Choosing a project in the selector parses
 * its code into `_kodeProyekAktif`, rebuilds the report list when on LAPORAN, then calls
 * `LoadDataGrid`. The trial path polls a timer and either refreshes the remaining days, switches
 * to the activated state, or closes the form when the trial has ended.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Adds the trial button to the sidebar, shows the current trial days in the button and
        /// window title, and starts a polling timer. Nothing is built when a licence is already
        /// active.
        /// </summary>
        private void BuildTrialUI()
        {
            // With an active licence, `btnTrial` and `timerTrial` are not created here. The null
            // checks in `UpdateTrialTexts` and `ApplyActivatedState` cover that case.
            if (LicenseHelper.IsLicenseActivated()) return;

            btnTrial = new System.Windows.Forms.Button();
            btnTrial.AutoSize = false;
            btnTrial.Size = new System.Drawing.Size(200, 36);
            btnTrial.BackColor = System.Drawing.Color.FromArgb(217, 119, 6);
            btnTrial.ForeColor = System.Drawing.Color.White;
            btnTrial.FlatStyle = FlatStyle.Flat;
            btnTrial.Cursor = System.Windows.Forms.Cursors.Hand;
            // Placed 132 px above the sidebar's bottom edge as measured now. The Bottom anchor
            // keeps that gap when the sidebar is resized.
            btnTrial.Location = new System.Drawing.Point(20, panelSidebar.Height - 132);
            btnTrial.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom;
            btnTrial.FlatAppearance.BorderSize = 0;
            // Only an OK result from the registration dialog removes the trial UI; any other
            // result leaves the button and timer running.
            btnTrial.Click += (s, e) =>
            {
                using (var reg = new RegistrationForm())
                {
                    if (reg.ShowDialog(this) == DialogResult.OK)
                    {
                        ApplyActivatedState();
                    }
                }
            };

            panelSidebar.Controls.Add(btnTrial);
            // Brings the button to the top of the z-order so other sidebar controls that overlap
            // it do not draw over it.
            btnTrial.BringToFront();

            UpdateTrialTexts(TrialHelper.GetStatus());

            timerTrial = new System.Windows.Forms.Timer();
            // 10 × 60 × 1000 = 600,000 ms, so while the app runs, an expired trial is noticed up
            // to ten minutes late.
            timerTrial.Interval = 10 * 60 * 1000;
            timerTrial.Tick += (s, e) => CheckTrialWhileRunning();
            timerTrial.Start();
        }

        /// <summary>
        /// The early return makes this a no-op once `ApplyActivatedState` has nulled the button, so
        /// the title is not put back into trial text after activation.
        /// </summary>
        private void UpdateTrialTexts(TrialStatus status)
        {
            if (btnTrial == null) return;
            btnTrial.Text = $"🔑 Trial: {status.DaysLeft} hari - Aktivasi";
            Text = $"{JudulAplikasi}  [TRIAL - sisa {status.DaysLeft} hari]";
        }

        /// <summary>
        /// Each timer tick checks in this order: licence first, so an activation made through any
        /// path clears the trial UI; then a still-active trial only refreshes its texts; otherwise
        /// the form is closed.
        /// </summary>
        private void CheckTrialWhileRunning()
        {
            if (LicenseHelper.IsLicenseActivated())
            {
                ApplyActivatedState();
                return;
            }

            TrialStatus status = TrialHelper.GetStatus();
            if (status.IsActive)
            {
                UpdateTrialTexts(status);
                return;
            }

            // The timer is stopped before the modal message box. WinForms timers keep ticking
            // while a modal box pumps messages, so otherwise further ticks could open more boxes.
            timerTrial?.Stop();

            MessageBox.Show(
                "Masa trial sudah habis. " + status.Message +
                "\n\nData Anda sudah aman tersimpan. Buka kembali aplikasi dan masukkan Kode Lisensi untuk melanjutkan.",
                "Trial Berakhir", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Closing the main form ends the session after the user confirms the message.
            Close();
        }

        /// <summary>
        /// Safe to call more than once: the timer stop is null-conditional, and the button is
        /// removed, disposed and nulled only if it still exists.
        /// </summary>
        private void ApplyActivatedState()
        {
            timerTrial?.Stop();

            if (btnTrial != null)
            {
                panelSidebar.Controls.Remove(btnTrial);
                btnTrial.Dispose();
                btnTrial = null;
            }

            // Restores the plain application title without the "[TRIAL ...]" suffix that
            // `UpdateTrialTexts` added.
            Text = JudulAplikasi;
        }

        
        // ---- PANEL PROYEK AKTIF ----
        private void BuildProyekAktifUI()
        {
            // The guard makes the panel build only once, so repeated calls do not stack duplicate
            // selectors.
            if (panelProyekAktif != null) return;

            panelProyekAktif = new System.Windows.Forms.Panel();
            panelProyekAktif.Height = 52;
            panelProyekAktif.Dock = DockStyle.None;
            panelProyekAktif.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            panelProyekAktif.Width = 390;
            // X is 400 px from the parent's right edge and the panel is 390 px wide, leaving a 10
            // px margin. For example, a client width of 1200 gives x = 800 and a right edge at
            // 1190. The Right anchor keeps it there on resize.
            panelProyekAktif.Location = new System.Drawing.Point(panelAction.Parent.ClientSize.Width - 400, 5);
            panelProyekAktif.BackColor = System.Drawing.Color.FromArgb(15, 23, 42);

            lblProyekAktif = new System.Windows.Forms.Label();
            lblProyekAktif.Text = "Proyek Aktif";
            lblProyekAktif.AutoSize = true;
            lblProyekAktif.ForeColor = System.Drawing.Color.White;
            lblProyekAktif.Font = new System.Drawing.Font("Segoe UI", 9.5f, System.Drawing.FontStyle.Bold);
            lblProyekAktif.Location = new System.Drawing.Point(10, 15);

            cmbProyekAktif = new System.Windows.Forms.ComboBox();
            // `DropDownList` blocks free typing, so every selected item is one built by
            // `LoadProyekAktif` in the "kode - nama" form.
            cmbProyekAktif.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbProyekAktif.Font = new System.Drawing.Font("Segoe UI", 9.5f);
            cmbProyekAktif.Width = 280;
            cmbProyekAktif.Height = 25;
            cmbProyekAktif.Location = new System.Drawing.Point(105, 11);

            // The project code is the text before the first " - ". For example, "PRJ-01 - Gedung
            // A" gives index 6 and so "PRJ-01"; a hyphen without surrounding spaces stays part of
            // the code.
            cmbProyekAktif.SelectedIndexChanged += (s, e) =>
            {
                if (cmbProyekAktif.SelectedItem == null) return;
                string item = cmbProyekAktif.SelectedItem.ToString();
                int sepIdx = item.IndexOf(" - ");
                _kodeProyekAktif = sepIdx > 0 ? item.Substring(0, sepIdx) : item;
                
                // The report rows are rebuilt before `LoadDataGrid` so the grid binds to statuses
                // computed for the newly chosen project.
                if (_activeMenu == "LAPORAN")
                {
                    RefreshDataLaporan();
                }

                // Reloaded on every menu, because RAB, BOQ and JADWAL grids filter by
                // `_kodeProyekAktif`.
                LoadDataGrid();
            };

            panelProyekAktif.Controls.Add(lblProyekAktif);
            panelProyekAktif.Controls.Add(cmbProyekAktif);
            panelAction.Parent.Controls.Add(panelProyekAktif);
            panelProyekAktif.BringToFront();

            // Setting `SelectedIndex` inside `LoadProyekAktif` raises the handler above, so the
            // first load also sets `_kodeProyekAktif` and fills the grid.
            LoadProyekAktif();
        }

        /// <summary>
        /// Rebuilds the selector from PROYEK rows. It reselects the current project when its code
        /// is still listed, and otherwise falls back to the first item.
        /// </summary>
        private void LoadProyekAktif()
        {
            if (cmbProyekAktif == null) return;
            // If PROYEK is missing or has no coded rows, the list stays empty and
            // `_kodeProyekAktif` keeps whatever value it had.
            cmbProyekAktif.Items.Clear();

            if (!_moduleTables.ContainsKey("PROYEK")) return;

            foreach (DataRow row in _moduleTables["PROYEK"].Rows)
            {
                string kode = row["Kode Proyek"]?.ToString() ?? "";
                string nama = row["Nama Proyek"]?.ToString() ?? "";
                // Rows with a blank code are skipped, so each item has a non-blank code before " -
                // ".
                if (!string.IsNullOrWhiteSpace(kode))
                {
                    cmbProyekAktif.Items.Add(kode + " - " + nama);
                }
            }

            if (cmbProyekAktif.Items.Count == 0) return;

            for (int i = 0; i < cmbProyekAktif.Items.Count; i++)
            {
                // The prefix includes " -" so that code "A1" matches "A1 - X" but not "A10 - Y".
                if (cmbProyekAktif.Items[i].ToString().StartsWith(_kodeProyekAktif + " -"))
                {
                    // After `Items.Clear` the index is -1, so this assignment always counts as a
                    // change and fires `SelectedIndexChanged`.
                    cmbProyekAktif.SelectedIndex = i;
                    return;
                }
            }

            // Fallback when the previous code is no longer listed. The handler fires here too, and
            // the lines below set `_kodeProyekAktif` to the same parsed code directly.
            cmbProyekAktif.SelectedIndex = 0;

            string selected = cmbProyekAktif.SelectedItem?.ToString() ?? "";
            int sepIdx = selected.IndexOf(" - ");
            _kodeProyekAktif = sepIdx > 0 ? selected.Substring(0, sepIdx) : selected;
        }

        /// <summary>
        /// Fills the LAPORAN table with three fixed report rows. A report is "READY" when its
        /// source table has at least one row whose trimmed "Kode Proyek" equals the active code,
        /// ignoring case.
        /// </summary>
        private void RefreshDataLaporan()
        {
            if (!_moduleTables.ContainsKey("LAPORAN")) return;
            DataTable dt = _moduleTables["LAPORAN"];
            // Cleared first, so a blank active project leaves an empty report list rather than
            // statuses from an earlier project.
            dt.Rows.Clear();

            string kodeProyekAktif = _kodeProyekAktif?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(kodeProyekAktif))
            {
                return;
            }

            bool rabReady = false;
            if (_moduleTables.ContainsKey("RAB") && _moduleTables["RAB"] != null)
            {
                var dtRAB = _moduleTables["RAB"];
                if (dtRAB.Columns.Contains("Kode Proyek"))
                {
                    // `Any` stops at the first matching row. A table without a "Kode Proyek"
                    // column counts as not ready.
                    rabReady = dtRAB.AsEnumerable().Any(r =>
                        string.Equals(
                            r["Kode Proyek"]?.ToString()?.Trim(),
                            kodeProyekAktif,
                            StringComparison.OrdinalIgnoreCase));
                }
            }

            bool boqReady = false;
            if (_moduleTables.ContainsKey("BOQ") && _moduleTables["BOQ"] != null)
            {
                var dtBOQ = _moduleTables["BOQ"];
                if (dtBOQ.Columns.Contains("Kode Proyek"))
                {
                    boqReady = dtBOQ.AsEnumerable().Any(r =>
                        string.Equals(
                            r["Kode Proyek"]?.ToString()?.Trim(),
                            kodeProyekAktif,
                            StringComparison.OrdinalIgnoreCase));
                }
            }

            bool jadwalReady = false;
            if (_moduleTables.ContainsKey("JADWAL") && _moduleTables["JADWAL"] != null)
            {
                var dtJadwal = _moduleTables["JADWAL"];
                if (dtJadwal.Columns.Contains("Kode Proyek"))
                {
                    jadwalReady = dtJadwal.AsEnumerable().Any(r =>
                        string.Equals(
                            r["Kode Proyek"]?.ToString()?.Trim(),
                            kodeProyekAktif,
                            StringComparison.OrdinalIgnoreCase));
                }
            }

            // Values are placed by column position, so the LAPORAN table's column order must be
            // name, description, status.
            dt.Rows.Add("Laporan RAB", "Rencana Anggaran Biaya — Format PDF", rabReady ? "READY" : "BELUM SIAP");
            dt.Rows.Add("Laporan BOQ", "Bill of Quantities — Format PDF", boqReady ? "READY" : "BELUM SIAP");
            dt.Rows.Add("Kurva-S", "Time Schedule / Kurva-S — Format PDF", jadwalReady ? "READY" : "BELUM SIAP");
        }

        /// <summary>
        /// Picks the grid source. RAB, BOQ and JADWAL are filtered by the active project; MATERIAL,
        /// UPAH, ALAT and ANALISA by the region selectors; anything else, or a case where no filter
        /// applied, binds the whole table.
        /// </summary>
        private void LoadDataGrid()
        {
            if (!_moduleTables.ContainsKey(_activeMenu)) return;
            var originalDt = _moduleTables[_activeMenu];
            bool sumberSudahDiset = false;

            if (originalDt.Columns.Contains("Kode Proyek"))
            {
                if (_activeMenu == "RAB" || _activeMenu == "BOQ" || _activeMenu == "JADWAL")
                {
                    if (!string.IsNullOrWhiteSpace(_kodeProyekAktif))
                    {
                        // `DefaultView` is a single view per table, so this `RowFilter` stays on
                        // it and is seen by anything else bound to that view.
                        DataView view = originalDt.DefaultView;
                        // Single quotes are doubled to escape them inside the filter literal; for
                        // example, O'Brien becomes 'O''Brien'.
                        view.RowFilter = $"[Kode Proyek] = '{_kodeProyekAktif.Replace("'", "''")}'";
                        dgvMaster.DataSource = view;
                        sumberSudahDiset = true;
                    }
                }
            }

            if (!sumberSudahDiset && (_activeMenu == "MATERIAL" || _activeMenu == "UPAH" || _activeMenu == "ALAT" || _activeMenu == "ANALISA"))
            {
                if (originalDt.Columns.Contains("Provinsi") && originalDt.Columns.Contains("Kabupaten/Kota"))
                {
                    // The region combo items are read as `DataRow`s with a "Name" column. Any
                    // other item type yields null through `as`, and no filter is added for it.
                    string provinsi = (cmbFilterProvinsi?.SelectedItem as DataRow)?["Name"]?.ToString();
                    string kabKota = (cmbFilterKabKota?.SelectedItem as DataRow)?["Name"]?.ToString();

                    List<string> filters = new List<string>();
                    if (!string.IsNullOrWhiteSpace(provinsi)) filters.Add($"[Provinsi] = '{provinsi.Replace("'", "''")}'");
                    if (!string.IsNullOrWhiteSpace(kabKota)) filters.Add($"[Kabupaten/Kota] = '{kabKota.Replace("'", "''")}'");

                    DataView view = originalDt.DefaultView;
                    // Filters are joined with AND. For example, province "Jawa Barat" with no
                    // regency gives "[Provinsi] = 'Jawa Barat'". An empty string clears any
                    // earlier filter on the shared view.
                    view.RowFilter = filters.Count > 0 ? string.Join(" AND ", filters) : "";
                    dgvMaster.DataSource = view;
                    sumberSudahDiset = true;
                }
            }

            if (!sumberSudahDiset)
            {
                dgvMaster.DataSource = originalDt;
            }

            // The grid is view-only; adding goes through the modal forms launched by
            // `btnTambah_Click`.
            dgvMaster.ReadOnly = true;
            dgvMaster.EditMode = DataGridViewEditMode.EditProgrammatically;
            foreach (DataGridViewColumn col in dgvMaster.Columns)
            {
                // Columns with a decimal value type, or whose name contains "Rp", get "N0"
                // formatting (group separators, no decimal places) and right alignment.
                if (col.ValueType == typeof(decimal) || col.Name.Contains("Rp"))
                {
                    col.DefaultCellStyle.Format = "N0";
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
            }

            // Counts the grid rows after filtering, not the rows in the underlying table.
            lblGrandTotal.Text = $"Total Data: {dgvMaster.Rows.Count} Item";
        }

        /// <summary>
        /// Renumbers the RAB "No" column separately for each project, in table row order, starting
        /// at 1. For example, rows for P1, P2, P1 become 1, 1, 2. Rows with a DBNull code share the
        /// "" counter, and numbers are stored as strings.
        /// </summary>
        private void RapikanNomorRAB()
        {
            if (!_moduleTables.ContainsKey("RAB")) return;
            DataTable dt = _moduleTables["RAB"];

            if (!dt.Columns.Contains("No") || !dt.Columns.Contains("Kode Proyek")) return;

            Dictionary<string, int> counters = new Dictionary<string, int>();

            foreach (DataRow row in dt.Rows)
            {
                string kode = row["Kode Proyek"] != DBNull.Value ? (row["Kode Proyek"]?.ToString() ?? "") : "";
                if (!counters.ContainsKey(kode)) counters[kode] = 1;

                row["No"] = counters[kode].ToString();
                counters[kode]++;
            }
        }

        private void RefreshDashboard()
        {
            // A missing module table is treated as null and counted as zero below.
            DataTable dtProyek = _moduleTables.ContainsKey("PROYEK") ? _moduleTables["PROYEK"] : null;
            DataTable dtRAB = _moduleTables.ContainsKey("RAB") ? _moduleTables["RAB"] : null;
            DataTable dtBOQ = _moduleTables.ContainsKey("BOQ") ? _moduleTables["BOQ"] : null;
            DataTable dtMaterial = _moduleTables.ContainsKey("MATERIAL") ? _moduleTables["MATERIAL"] : null;
            DataTable dtUpah = _moduleTables.ContainsKey("UPAH") ? _moduleTables["UPAH"] : null;
            DataTable dtAlat = _moduleTables.ContainsKey("ALAT") ? _moduleTables["ALAT"] : null;

            int jumlahProyek = dtProyek?.Rows.Count ?? 0;
            int jumlahMaterial = dtMaterial?.Rows.Count ?? 0;
            int jumlahUpah = dtUpah?.Rows.Count ?? 0;
            int jumlahAlat = dtAlat?.Rows.Count ?? 0;

            // Both totals cover every project in the table, not just the active one.
            decimal totalRAB = CalculateTableTotal(dtRAB, "Total Biaya (Rp)");
            decimal totalBOQ = CalculateTableTotal(dtBOQ, "Total Biaya (Rp)");

            decimal persenPPN = _gunakanPPN ? _persenPPN : 0;
            HitungRekapBiaya(
                totalBOQ,
                _persenProfit,
                _persenContingency,
                persenPPN,
                out _,
                out _,
                out _,
                out _,
                out _);

            lblDashProyekValue.Text = jumlahProyek.ToString("N0");
            lblDashRABValue.Text = FormatRupiahSingkat(totalRAB);
            lblDashBOQValue.Text = FormatRupiahSingkat(totalBOQ);
            lblDashMaterialValue.Text = jumlahMaterial.ToString("N0");
            lblDashUpahValue.Text = jumlahUpah.ToString("N0");
            lblDashAlatValue.Text = jumlahAlat.ToString("N0");
            
            // The division summary, like the totals above, is built from the whole RAB table.
            RefreshRABByDivisi(dtRAB);
            RefreshRecentProjects(dtProyek);

            lblDashInfo.Text =
                $"Sistem memiliki {jumlahProyek:N0} proyek, " +
                $"{dtRAB?.Rows.Count ?? 0:N0} item RAB, " +
                $"{dtBOQ?.Rows.Count ?? 0:N0} item BOQ, " +
                $"{jumlahMaterial:N0} material, " +
                $"{jumlahUpah:N0} data upah, dan " +
                $"{jumlahAlat:N0} data peralatan.";
        }

        /// <summary>
        /// Sums a column by parsing each cell's text with `decimal.TryParse` under the current
        /// culture. DBNull and unparseable cells are skipped, and a null table or missing column
        /// returns 0.
        /// </summary>
        private decimal CalculateTableTotal(DataTable dt, string columnName)
        {
            if (dt == null || !dt.Columns.Contains(columnName)) return 0;

            decimal total = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (row[columnName] != DBNull.Value && decimal.TryParse(row[columnName].ToString(), out decimal val))
                {
                    total += val;
                }
            }
            return total;
        }

        /// <summary>
        /// Profit and contingency are both percentages of the base work total, and PPN is applied
        /// to their sum. For example, 100,000,000 with 10% profit, 5% contingency and 11% PPN gives
        /// 10,000,000 + 5,000,000, a subtotal of 115,000,000, PPN of 12,650,000 and a grand total
        /// of 127,650,000.
        /// </summary>
        private void HitungRekapBiaya(
            decimal totalPekerjaan,
            decimal persenProfit,
            decimal persenContingency,
            decimal persenPPN,
            out decimal nilaiProfit,
            out decimal nilaiContingency,
            out decimal subtotalSebelumPPN,
            out decimal nilaiPPN,
            out decimal grandTotal)
        {
            nilaiProfit = totalPekerjaan * persenProfit / 100m;
            nilaiContingency = totalPekerjaan * persenContingency / 100m;

            subtotalSebelumPPN =
                totalPekerjaan +
                nilaiProfit +
                nilaiContingency;

            nilaiPPN = subtotalSebelumPPN * persenPPN / 100m;

            grandTotal = subtotalSebelumPPN + nilaiPPN;
        }

        /// <summary>
        /// Abbreviates to billions ("M"), millions ("Jt") or thousands ("Rb") with up to two
        /// decimals. For example, 2,345,678 becomes "Rp 2.35 Jt" in a culture that uses a dot.
        /// Values under 1000, including negatives, fall through to plain "N0".
        /// </summary>
        private string FormatRupiahSingkat(decimal value)
        {
            if (value >= 1000000000) return "Rp " + (value / 1000000000m).ToString("0.##") + " M";
            if (value >= 1000000) return "Rp " + (value / 1000000m).ToString("0.##") + " Jt";
            if (value >= 1000) return "Rp " + (value / 1000m).ToString("0.##") + " Rb";
            return "Rp " + value.ToString("N0");
        }

        /// <summary>
        /// Prompts for profit, contingency and PPN in turn, each pre-filled with its current value.
        /// A blank answer (which is also what Cancel returns) or an invalid or out-of-range value
        /// returns false before any field changes. The three fields are assigned together only
        /// after all pass.
        /// </summary>
        private bool AturPersentaseBOQ()
        {
            string inputProfit = Microsoft.VisualBasic.Interaction.InputBox(
                "Masukkan persentase Profit (%):",
                "Pengaturan BOQ - Profit",
                _persenProfit.ToString("0.##"));

            if (string.IsNullOrWhiteSpace(inputProfit))
                return false;

            if (!decimal.TryParse(inputProfit, out decimal profit))
            {
                MessageBox.Show(
                    "Nilai Profit tidak valid.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            // Bounds are inclusive, so 0 and 100 are both accepted.
            if (profit < 0m || profit > 100m)
            {
                MessageBox.Show(
                    "Profit harus berada antara 0% sampai 100%.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            string inputContingency = Microsoft.VisualBasic.Interaction.InputBox(
                "Masukkan persentase Contingency (%):",
                "Pengaturan BOQ - Contingency",
                _persenContingency.ToString("0.##"));

            if (string.IsNullOrWhiteSpace(inputContingency))
                return false;

            if (!decimal.TryParse(inputContingency, out decimal contingency))
            {
                MessageBox.Show(
                    "Nilai Contingency tidak valid.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            if (contingency < 0m || contingency > 100m)
            {
                MessageBox.Show(
                    "Contingency harus berada antara 0% sampai 100%.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            string inputPPN = Microsoft.VisualBasic.Interaction.InputBox(
                "Masukkan persentase PPN (%):",
                "Pengaturan BOQ - PPN",
                _persenPPN.ToString("0.##"));

            if (string.IsNullOrWhiteSpace(inputPPN))
                return false;

            if (!decimal.TryParse(inputPPN, out decimal ppn))
            {
                MessageBox.Show(
                    "Nilai PPN tidak valid.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            if (ppn < 0m || ppn > 100m)
            {
                MessageBox.Show(
                    "PPN harus berada antara 0% sampai 100%.",
                    "Peringatan",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return false;
            }

            _persenProfit = profit;
            _persenContingency = contingency;
            _persenPPN = ppn;
            // Called after the fields are updated, so it runs with the new percentages.
            BuatParameterBOQ();

            MessageBox.Show(
                $"Pengaturan BOQ berhasil disimpan.\n\n" +
                $"Profit       : {_persenProfit:0.##}%\n" +
                $"Contingency  : {_persenContingency:0.##}%\n" +
                $"PPN          : {(_gunakanPPN ? _persenPPN : 0):0.##}%",
                "Pengaturan BOQ",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return true;
        }

        /// <summary>
        /// Groups RAB rows by "Divisi", sorted by name. A DBNull or non-string division falls under
        /// "Tanpa Divisi", because `as string` yields null. A total that fails to parse adds 0,
        /// since `TryParse` sets its out value to 0 on failure.
        /// </summary>
        private void RefreshRABByDivisi(DataTable dtRAB)
        {
            lvRABDivisi.Items.Clear();
            if (dtRAB == null || !dtRAB.Columns.Contains("Divisi") || !dtRAB.Columns.Contains("Total Biaya (Rp)")) return;

            foreach (var group in dtRAB.AsEnumerable().GroupBy(row => row["Divisi"] as string ?? "Tanpa Divisi").OrderBy(g => g.Key))
            {
                decimal totalDivisi = 0;
                foreach (var row in group)
                {
                    decimal.TryParse(row["Total Biaya (Rp)"]?.ToString(), out decimal val);
                    totalDivisi += val;
                }

                ListViewItem item = new ListViewItem(group.Key);
                item.SubItems.Add(group.Count().ToString("N0"));
                item.SubItems.Add(totalDivisi.ToString("N0"));
                lvRABDivisi.Items.Add(item);
            }
        }

        /// <summary>
        /// Lists every PROYEK row in table order. Any of the three columns missing from the table
        /// shows as empty text.
        /// </summary>
        private void RefreshRecentProjects(DataTable dtProyek)
        {
            lvRecentProject.Items.Clear();
            if (dtProyek == null) return;

            foreach (DataRow row in dtProyek.Rows)
            {
                string kode = row.Table.Columns.Contains("Kode Proyek") ? row["Kode Proyek"]?.ToString() : "";
                string nama = row.Table.Columns.Contains("Nama Proyek") ? row["Nama Proyek"]?.ToString() : "";
                string lokasi = row.Table.Columns.Contains("Lokasi") ? row["Lokasi"]?.ToString() : "";

                ListViewItem item = new ListViewItem(kode);
                item.SubItems.Add(nama);
                item.SubItems.Add(lokasi);
                lvRecentProject.Items.Add(item);
            }
        }

        /// <summary>
        /// Handles Add according to the active menu. BOQ and JADWAL call their generators. ANALISA,
        /// RAB and the other menus open a modal and, on OK, add its row, save and reload. LAPORAN
        /// and the RAB precondition failures return early; every other path refreshes the
        /// dashboard, and only modal adds show the success message.
        /// </summary>
        private void btnTambah_Click(object sender, EventArgs e)
        {
            if (!_moduleTables.ContainsKey(_activeMenu)) return;
            var dt = _moduleTables[_activeMenu];
            bool berhasilTambah = false;

            if (_activeMenu == "BOQ")
            {
                GenerateBOQFromRAB();
            }
            else if (_activeMenu == "JADWAL")
            {
                SinkronkanJadwalDariBOQ();
            }
            else if (_activeMenu == "ANALISA")
            {
                // The MATERIAL, UPAH and ALAT entries are read with the indexer, so each must
                // exist or a `KeyNotFoundException` is thrown. REGIONS is optional and passed as
                // null.
                using (var f = new FormAnalisaModal(dt, _moduleTables["MATERIAL"], _moduleTables["UPAH"], _moduleTables["ALAT"], _moduleTables.ContainsKey("REGIONS") ? _moduleTables["REGIONS"] : null!))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        // `Rows.Add(DataRow)` accepts only a row that belongs to this table and
                        // has not already been added.
                        dt.Rows.Add(f.ResultRow);
                        SaveDataToDisk();
                        LoadDataGrid();
                        berhasilTambah = true;
                    }
                }
            }
            else if (_activeMenu == "RAB")
            {
                // The RAB checks run in order (a project exists, an active code is set, the
                // project region is complete) and each failure stops with a message before any
                // modal opens.
                if (!_moduleTables.ContainsKey("PROYEK") || _moduleTables["PROYEK"].Rows.Count == 0)
                {
                    MessageBox.Show(
                        "Belum ada data proyek.\n\nSilakan buat proyek terlebih dahulu.",
                        "RAB",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    return;
                }

                string kodeProyekAktif = _kodeProyekAktif;
                if (string.IsNullOrWhiteSpace(kodeProyekAktif))
                {
                    MessageBox.Show(
                        "Kode proyek aktif belum tersedia.",
                        "RAB",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                // When the region lookup returns false, nothing is added and the user is told to
                // fill in the province and regency of the project.
                if (!AmbilWilayahProyekAktif(out string provinsiProyek, out string kabkotaProyek))
                {
                    MessageBox.Show(
                        "Wilayah proyek aktif belum lengkap.\n\n" +
                        "Silakan buka Data Proyek → Edit, lalu isi Provinsi dan Kabupaten/Kota proyek terlebih dahulu.",
                        "Wilayah Proyek RAB",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                using (var f = new FormRABModal(
                    dt,
                    _moduleTables["ANALISA"],
                    provinsiProyek,
                    kabkotaProyek))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        // Adds the column at runtime if this table lacks it, so the code
                        // assignment just below has a target.
                        if (!dt.Columns.Contains("Kode Proyek"))
                        {
                            dt.Columns.Add("Kode Proyek", typeof(string));
                        }

                        DataRow newRow = dt.NewRow();
                        newRow["Kode Proyek"] = kodeProyekAktif;

                        // Copies the modal's values by column name into a row of this table.
                        // Columns this table lacks are dropped, and "Kode Proyek" is skipped so
                        // the active project code is kept.
                        foreach (DataColumn col in f.ResultRow.Table.Columns)
                        {
                            if (col.ColumnName == "Kode Proyek")
                                continue;

                            if (dt.Columns.Contains(col.ColumnName))
                            {
                                newRow[col.ColumnName] = f.ResultRow[col.ColumnName];
                            }
                        }

                        newRow["Kode Proyek"] = kodeProyekAktif;

                        dt.Rows.Add(newRow);

                        // The new row is appended last, so renumbering gives it the next number in
                        // its project; this runs before saving so the saved "No" values are
                        // already sequential.
                        RapikanNomorRAB();
                        SaveDataToDisk();
                        LoadDataGrid();
                        berhasilTambah = true;
                    }
                }
            }
            else
            {
                // LAPORAN rows come from `RefreshDataLaporan`, so adding is blocked there, and
                // this return also skips the dashboard refresh.
                if (_activeMenu == "LAPORAN") return;
                using (var f = new FormInputModal(dt, "Tambah Data " + _activeMenu, null, _moduleTables.ContainsKey("REGIONS") ? _moduleTables["REGIONS"] : null))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        dt.Rows.Add(f.ResultRow);
                        SaveDataToDisk();
                        LoadDataGrid();
                        berhasilTambah = true;
                    }
                }
            }

            // Also runs after a cancelled dialog, so the dashboard reflects the tables either way.
            RefreshDashboard();

            if (berhasilTambah)
            {
                string namaMenu = _activeMenu;

                // Codes without a case here keep the raw code as the display name in the message.
                switch (_activeMenu)
                {
                    case "PROYEK":
                        namaMenu = "Data Proyek";
                        break;
                    case "MATERIAL":
                        namaMenu = "Data Material";
                        break;
                    case "UPAH":
                        namaMenu = "Data Upah Pekerja";
                        break;
                    case "ALAT":
                        namaMenu = "Data Peralatan";
                        break;
                    case "ANALISA":
                        namaMenu = "Data Analisa AHS";
                        break;
                    case "RAB":
                        namaMenu = "Data RAB";
                        break;
                }
                MessageBox.Show(
                    $"{namaMenu} berhasil ditambahkan dan disimpan.",
                    "Berhasil",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }
    }
}
