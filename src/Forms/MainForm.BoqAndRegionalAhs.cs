/*
 * Builds a bill of quantities (BOQ) for the active project by copying its RAB rows, computing a
 * cost recap, saving it and refreshing the views. It also builds the BOQ parameter panel and the
 * province and regency pickers. The panel's controls write straight into _persenProfit,
 * _persenContingency, _persenPPN and _gunakanPPN, which GenerateBOQFromRAB reads when it computes
 * the recap. The pickers hold DataRow items taken from _moduleTables through RegionalAhsService,
 * and choosing a province reloads the regency list.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using RABProApp.Services;

namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Replaces the active project's BOQ rows instead of appending to them, so running it again
        /// gives no duplicates. BOQ rows of other projects stay untouched. It stops with a message,
        /// before changing any data, when AturPersentaseBOQ returns false, a table is missing or
        /// null, or no project is active.
        /// </summary>
        private void GenerateBOQFromRAB()
        {
            if (!AturPersentaseBOQ())
                return;

            if (!_moduleTables.ContainsKey("RAB") || !_moduleTables.ContainsKey("BOQ"))
            {
                MessageBox.Show("Data RAB atau BOQ belum tersedia.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var dtRAB = _moduleTables["RAB"];
            var dtBOQ = _moduleTables["BOQ"];

            if (dtRAB == null || dtBOQ == null)
            {
                MessageBox.Show("Data RAB atau BOQ tidak valid.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A null project code becomes an empty string, so the whitespace check below rejects
            // it instead of throwing.
            string kodeAktif = (_kodeProyekAktif ?? "").Trim();

            if (string.IsNullOrWhiteSpace(kodeAktif))
            {
                MessageBox.Show("Silakan pilih Proyek Aktif terlebih dahulu.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Columns are created only for an empty schema. A table that already has columns is
            // used as it is, and the row assignments below expect each of these names.
            if (dtBOQ.Columns.Count == 0)
            {
                dtBOQ.Columns.Add("Kode Proyek", typeof(string));
                dtBOQ.Columns.Add("No", typeof(string));
                dtBOQ.Columns.Add("Divisi", typeof(string));
                dtBOQ.Columns.Add("Uraian Pekerjaan", typeof(string));
                dtBOQ.Columns.Add("Volume", typeof(decimal));
                dtBOQ.Columns.Add("Satuan", typeof(string));
                dtBOQ.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
                dtBOQ.Columns.Add("Total Biaya (Rp)", typeof(decimal));
            }

            if (dtBOQ.Columns.Contains("Kode Proyek"))
            {
                // The loop walks backwards so that RemoveAt does not shift the rows still to be
                // visited. Codes are trimmed and compared ignoring case, so a stored " p01 "
                // matches an active "P01".
                for (int i = dtBOQ.Rows.Count - 1; i >= 0; i--)
                {
                    string kode = dtBOQ.Rows[i]["Kode Proyek"] == DBNull.Value
                        ? ""
                        : dtBOQ.Rows[i]["Kode Proyek"]?.ToString()?.Trim() ?? "";

                    if (string.Equals(kode, kodeAktif, StringComparison.OrdinalIgnoreCase))
                        dtBOQ.Rows.RemoveAt(i);
                }
            }

            decimal totalPekerjaan = 0;
            int counter = 1;

            foreach (DataRow dr in dtRAB.Rows)
            {
                // Without a "Kode Proyek" column in RAB, no filtering happens and every RAB row is
                // copied into the active project.
                if (dtRAB.Columns.Contains("Kode Proyek"))
                {
                    string kodeProyekRAB = dr["Kode Proyek"] == DBNull.Value
                        ? ""
                        : dr["Kode Proyek"]?.ToString()?.Trim() ?? "";

                    if (!string.Equals(kodeProyekRAB, kodeAktif, StringComparison.OrdinalIgnoreCase))
                        continue;
                }

                string divisi = dr["Divisi"] == DBNull.Value ? "" : dr["Divisi"]?.ToString() ?? "";
                string uraian = dr["Uraian Pekerjaan"] == DBNull.Value ? "" : dr["Uraian Pekerjaan"]?.ToString() ?? "";
                string satuan = dr["Satuan"] == DBNull.Value ? "" : dr["Satuan"]?.ToString() ?? "";

                // A value that fails to parse, including DBNull, which gives an empty string,
                // leaves 0. For example, Volume 12.5 and Harga Satuan 200000 give a Total Biaya of
                // 2500000, while an unparsable volume gives 0.
                decimal volume = 0m;
                decimal.TryParse(dr["Volume"]?.ToString(), out volume);

                decimal hargaSatuan = 0m;
                decimal.TryParse(dr["Harga Satuan (Rp)"]?.ToString(), out hargaSatuan);

                decimal totalBiaya = volume * hargaSatuan;

                DataRow newRow = dtBOQ.NewRow();
                newRow["Kode Proyek"] = kodeAktif;
                // "No" is a running number over the copied rows only. It restarts at 1 on each run
                // and is stored as text.
                newRow["No"] = counter.ToString();
                newRow["Divisi"] = divisi;
                newRow["Uraian Pekerjaan"] = uraian;
                newRow["Volume"] = volume;
                newRow["Satuan"] = satuan;
                newRow["Harga Satuan (Rp)"] = hargaSatuan;
                newRow["Total Biaya (Rp)"] = totalBiaya;

                dtBOQ.Rows.Add(newRow);
                totalPekerjaan += totalBiaya;
                counter++;
            }

            decimal persenProfitAktif = _persenProfit;
            decimal persenContingencyAktif = _persenContingency;
            // With PPN switched off, a 0% rate goes to HitungRekapBiaya and the recap message
            // shows "PPN (0%)", whatever rate the PPN field holds.
            decimal persenPpnAktif = _gunakanPPN ? _persenPPN : 0m;

            HitungRekapBiaya(
                totalPekerjaan,
                persenProfitAktif,
                persenContingencyAktif,
                persenPpnAktif,
                out decimal profitAktif,
                out decimal contingencyAktif,
                out decimal subtotalAktif,
                out decimal ppnAktif,
                out decimal grandTotalAktif
            );

            // The totals are kept in form fields, and the recap message below reads these fields
            // rather than the locals.
            _boqTotalPekerjaan = totalPekerjaan;
            _boqProfit = profitAktif;
            _boqContingency = contingencyAktif;
            _boqSubtotalSebelumPPN = subtotalAktif;
            _boqPPN = ppnAktif;
            _boqGrandTotal = grandTotalAktif;

            // Data is saved first, then the grid reloads and the dashboard refreshes, all after
            // the totals above are set.
            SaveDataToDisk();
            LoadDataGrid();
            RefreshDashboard();

            // N0 shows whole rupiah with the current culture's group separators and changes only
            // the display. "0.##" prints 10 as "10" and 10.5 as "10.5".
            string rekap =
                "BOQ berhasil dibuat dari data RAB.\n\n" +
                "Proyek : " + kodeAktif + "\n\n" +
                "Total Pekerjaan : Rp " + _boqTotalPekerjaan.ToString("N0") + "\n" +
                $"Profit ({persenProfitAktif:0.##}%) : Rp " + _boqProfit.ToString("N0") + "\n" +
                $"Contingency ({persenContingencyAktif:0.##}%) : Rp " + _boqContingency.ToString("N0") + "\n" +
                "Subtotal Sebelum PPN : Rp " + _boqSubtotalSebelumPPN.ToString("N0") + "\n" +
                $"PPN ({persenPpnAktif:0.##}%) : Rp " + _boqPPN.ToString("N0") + "\n" +
                "Grand Total : Rp " + _boqGrandTotal.ToString("N0");

            MessageBox.Show(rekap, "BOQ Berhasil Dibuat", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The button only delegates, so the whole flow, checks included, lives in
        /// GenerateBOQFromRAB.
        /// </summary>
        private void btnGenerateBOQ_Click(object sender, EventArgs e)
        {
            GenerateBOQFromRAB();
        }

        /// <summary>
        /// Rebuilds panelDynamicInput with editors for profit, contingency and PPN percentages.
        /// Each editor updates its form field at once, so no separate save step exists before
        /// GenerateBOQFromRAB.
        /// </summary>
        private void BuatParameterBOQ()
        {
            // The panel is cleared even when the active menu is not BOQ, so other menus see it
            // empty. The old controls are disposed, which also takes them off the panel.
            for (int i = panelDynamicInput.Controls.Count - 1; i >= 0; i--) panelDynamicInput.Controls[i].Dispose();
            panelDynamicInput.Controls.Clear();
            if (_activeMenu != "BOQ") return;

            Label lblTitle = new Label();
            lblTitle.Text = "Parameter Biaya BOQ";
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            lblTitle.Location = new Point(10, 10);
            panelDynamicInput.Controls.Add(lblTitle);

            Label lblProfit = new Label();
            lblProfit.Text = "Profit (%)";
            lblProfit.AutoSize = true;
            lblProfit.Location = new Point(180, 45);
            panelDynamicInput.Controls.Add(lblProfit);

            NumericUpDown numProfit = new NumericUpDown();
            numProfit.Name = "numProfit";
            numProfit.DecimalPlaces = 2;
            numProfit.Minimum = 0;
            numProfit.Maximum = 100;
            // NumericUpDown throws ArgumentOutOfRangeException when Value falls outside Minimum
            // and Maximum, so _persenProfit must lie between 0 and 100 here. The same holds for
            // the contingency and PPN values below.
            numProfit.Value = _persenProfit;
            numProfit.Width = 60;
            numProfit.Height = 23;
            numProfit.Location = new Point(250, 42);
            panelDynamicInput.Controls.Add(numProfit);

            Label lblCont = new Label();
            lblCont.Text = "Contingency (%)";
            lblCont.AutoSize = true;
            lblCont.Location = new Point(320, 45);
            panelDynamicInput.Controls.Add(lblCont);

            NumericUpDown numContingency = new NumericUpDown();
            numContingency.Name = "numContingency";
            numContingency.DecimalPlaces = 2;
            numContingency.Minimum = 0;
            numContingency.Maximum = 100;
            numContingency.Value = _persenContingency;
            numContingency.Width = 60;
            numContingency.Height = 23;
            numContingency.Location = new Point(420, 42);
            panelDynamicInput.Controls.Add(numContingency);

            Label lblPPN = new Label();
            lblPPN.Name = "lblPPN";
            lblPPN.Text = "PPN (%)";
            lblPPN.AutoSize = true;
            lblPPN.Location = new Point(570, 45);
            panelDynamicInput.Controls.Add(lblPPN);

            NumericUpDown numPPN = new NumericUpDown();
            numPPN.Name = "numPPN";
            numPPN.DecimalPlaces = 2;
            numPPN.Minimum = 0;
            numPPN.Maximum = 100;
            // The PPN spinner steps by 0.5, while the other two use the default step of 1. All
            // three keep two decimals.
            numPPN.Increment = 0.5M;
            numPPN.Value = _persenPPN;
            numPPN.Width = 70;
            numPPN.Height = 23;
            numPPN.TextAlign = HorizontalAlignment.Right;
            numPPN.Location = new Point(630, 42);
            panelDynamicInput.Controls.Add(numPPN);

            CheckBox chkPPN = new CheckBox();
            chkPPN.Name = "chkPPN";
            chkPPN.Text = "Gunakan";
            chkPPN.AutoSize = true;
            chkPPN.Checked = _gunakanPPN;
            chkPPN.Location = new Point(490, 45);
            panelDynamicInput.Controls.Add(chkPPN);

            // Handlers are attached after the initial values are set, so filling the controls does
            // not write back into the fields.
            numProfit.ValueChanged += (s, e) => { _persenProfit = numProfit.Value; };
            numContingency.ValueChanged += (s, e) => { _persenContingency = numContingency.Value; };
            numPPN.ValueChanged += (s, e) => { _persenPPN = numPPN.Value; };
            chkPPN.CheckedChanged += (s, e) =>
            {
                _gunakanPPN = chkPPN.Checked;
                numPPN.Enabled = chkPPN.Checked;
            };

            // CheckedChanged has not fired yet, so the PPN spinner's starting enabled state is set
            // here from the checkbox.
            numPPN.Enabled = chkPPN.Checked;
        }
        /// <summary>
        /// Creates the province and regency drop-downs and fills the province list. The items are
        /// DataRow objects, not strings, and the Format handlers turn each one into its "Name"
        /// text. The combos are only created here, not added to any container.
        /// </summary>
        private void BuildRegionalAhsUI()
        {
            cmbRegionalProvinsi = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 220,
                FormattingEnabled = true
            };

            cmbRegionalKabupatenKota = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 220,
                FormattingEnabled = true
            };

            // Rows without a "Name" column are not handled here and fall back to the ComboBox's
            // default formatting.
            cmbRegionalProvinsi.Format += (s, e) =>
            {
                if (e.ListItem is DataRow row && row.Table.Columns.Contains("Name"))
                {
                    e.Value = row["Name"]?.ToString() ?? "";
                }
            };

            cmbRegionalKabupatenKota.Format += (s, e) =>
            {
                if (e.ListItem is DataRow row && row.Table.Columns.Contains("Name"))
                {
                    e.Value = row["Name"]?.ToString() ?? "";
                }
            };

            cmbRegionalProvinsi.SelectedIndexChanged += (s, e) =>
            {
                if (cmbRegionalProvinsi.SelectedItem == null) return;

                // Only DataRow items take part. Any other item type leaves the regency list
                // unchanged.
                if (cmbRegionalProvinsi.SelectedItem is not DataRow row)
                    return;

                // The "Id" column of the chosen province is the key passed to GetKabupatenKota.
                string provinceId = row["Id"].ToString();

                // The regency list is emptied first so that entries from the previously chosen
                // province do not remain, and this also drops the previous regency selection.
                cmbRegionalKabupatenKota.Items.Clear();

                var kabupatenRows = RegionalAhsService.GetKabupatenKota(_moduleTables, provinceId);
                foreach (DataRow kab in kabupatenRows)
                {
                    cmbRegionalKabupatenKota.Items.Add(kab);
                }

                // Beri tahu ComboBox cara membaca display name
                cmbRegionalKabupatenKota.DisplayMember = "Name";
            };

            // Load data provinsi awal
            var provinsiRows = RegionalAhsService.GetProvinsi(_moduleTables);
            foreach (DataRow prov in provinsiRows)
            {
                cmbRegionalProvinsi.Items.Add(prov);
            }

            // Beri tahu ComboBox cara membaca display name
            cmbRegionalProvinsi.DisplayMember = "Name";
        }
        /// <summary>
        /// Releases the designer's components container, when there is one, before the base Form
        /// disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
