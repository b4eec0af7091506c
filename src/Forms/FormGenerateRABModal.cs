/*
 * Shows the AHS rows whose region matches the project, lets the user tick rows and type a volume,
 * and turns the ticked rows into RabItem objects on confirm. The constructor trims its inputs,
 * builds the layout, then calls PopulateGrid. PopulateGrid filters _dtAHS and pre-ticks rows
 * already in _dtRAB for this project with their stored volume. It also keeps a RabItem template in
 * each row's Tag. BtnGenerate_Click reads only ticked rows, checks each volume with
 * TryParseVolume, and sets ItemsTerpilih and OK only when all pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// Modal dialog that picks AHS rows of the project's region, each with a volume, for the RAB.
    /// ItemsTerpilih is filled only when OK passes validation, in the order of the list.
    /// </summary>
    public class FormGenerateRABModal : Form
    {
        /// <summary>One ticked AHS row as it goes into the RAB.</summary>
        public class RabItem
        {
            public string Divisi { get; set; } = "";
            public string ItemPekerjaan { get; set; } = "";
            public decimal Volume { get; set; }
            public string Satuan { get; set; } = "";
            public decimal HargaSatuan { get; set; }
        }

        /// <summary>
        /// Stays an empty list unless BtnGenerate_Click completes, so a cancelled dialog returns no
        /// items.
        /// </summary>
        public List<RabItem> ItemsTerpilih { get; private set; } = new();

        /// <summary>
        /// Both tables are only read here. A null table is treated as having no rows.
        /// </summary>
        private readonly DataTable _dtAHS;
        private readonly DataTable _dtRAB;
        private readonly string _provinsiProyek;
        private readonly string _kabupatenProyek;
        private readonly string _kodeProyek;

        private DataGridView dgv = null!;
        private Button btnGenerate = null!;

        // Design System Warna Gelap Tema Perusahaan (same palette as FormRABModal)
        private readonly Color ColorBackground = Color.FromArgb(15, 23, 42);     // Slate 900
        private readonly Color ColorPanel = Color.FromArgb(30, 41, 59);          // Slate 800
        private readonly Color ColorInput = Color.FromArgb(51, 65, 85);          // Slate 700
        private readonly Color ColorBorder = Color.FromArgb(71, 85, 105);        // Slate 600
        private readonly Color ColorText = Color.FromArgb(226, 232, 240);        // Slate 200
        private readonly Color ColorTextMuted = Color.FromArgb(148, 163, 184);   // Slate 400
        private readonly Color ColorPrimary = Color.FromArgb(79, 70, 229);       // Indigo 600

        public FormGenerateRABModal(DataTable dtAHS, DataTable dtRAB, string provinsiProyek, string kabupatenProyek, string kodeProyek)
        {
            _dtAHS = dtAHS;
            _dtRAB = dtRAB;
            // Trimmed because PopulateGrid compares these against trimmed cell text; null becomes
            // an empty string.
            _provinsiProyek = provinsiProyek?.Trim() ?? "";
            _kabupatenProyek = kabupatenProyek?.Trim() ?? "";
            _kodeProyek = kodeProyek?.Trim() ?? "";

            // Order matters: PopulateGrid adds rows to dgv, which exists only after
            // InitializeCustomComponents.
            InitializeCustomComponents();
            PopulateGrid();
        }

        private void InitializeCustomComponents()
        {
            Text = "Generate RAB dari AHS";
            Size = new Size(920, 620);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            BackColor = ColorBackground;
            ForeColor = ColorText;
            Font = new Font("Segoe UI", 9.5f, FontStyle.Regular, GraphicsUnit.Point);

            var lblTitle = new Label
            {
                Text = "⚡ Generate RAB dari AHS",
                Left = 20, Top = 15, Width = 860, Height = 30,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent
            };

            var lblInfo = new Label
            {
                Text = $"Proyek: {_kodeProyek}    |    Wilayah: {_provinsiProyek} → {_kabupatenProyek}",
                Left = 20, Top = 50, Width = 860, Height = 22,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = ColorText,
                BackColor = Color.Transparent
            };

            var lblHint = new Label
            {
                Text = "Centang kolom \"Pilih\" pada item AHS, lalu isi Volume tiap item yang dipilih (contoh: 2,5 atau 2.5).",
                Left = 20, Top = 74, Width = 860, Height = 22,
                ForeColor = ColorTextMuted,
                BackColor = Color.Transparent
            };

            dgv = new DataGridView
            {
                Left = 20, Top = 102, Width = 865, Height = 390,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = ColorPanel,
                BorderStyle = BorderStyle.FixedSingle,
                GridColor = ColorBorder,
                EnableHeadersVisualStyles = false,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                ColumnHeadersHeight = 32
            };
            dgv.RowTemplate.Height = 28;
            dgv.DefaultCellStyle.BackColor = ColorInput;
            dgv.DefaultCellStyle.ForeColor = Color.White;
            dgv.DefaultCellStyle.SelectionBackColor = ColorPrimary;
            dgv.DefaultCellStyle.SelectionForeColor = Color.White;
            dgv.ColumnHeadersDefaultCellStyle.BackColor = ColorPanel;
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dgv.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);

            // Column names double as keys. BtnGenerate_Click reads cells by "Pilih" and "Volume",
            // and the Rows.Add call in PopulateGrid passes values in exactly this column order.
            dgv.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Pilih", HeaderText = "Pilih", FillWeight = 8 });
            AddTextColumn("Kode AHS", 14, true);
            AddTextColumn("Item Pekerjaan", 36, true);
            AddTextColumn("Satuan", 9, true);
            AddTextColumn("Divisi", 22, true);
            AddTextColumn("Harga Satuan (Rp)", 16, true).DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            var colVolume = AddTextColumn("Volume", 11, false);
            colVolume.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            colVolume.DefaultCellStyle.BackColor = ColorBorder; // editable column stands out
            // The returned list follows the list order, so the order must not change by sorting.
            foreach (DataGridViewColumn c in dgv.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;

            // A checkbox click is committed at once, so the tick is stored without leaving the cell.
            dgv.CurrentCellDirtyStateChanged += (s, e) =>
            {
                // Without this commit, a clicked checkbox stays in edit mode and its Value is not
                // updated until focus leaves the cell.
                if (dgv.IsCurrentCellDirty && dgv.CurrentCell is DataGridViewCheckBoxCell)
                    dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };

            var panelSeparator = new Panel { Left = 20, Top = 507, Width = 865, Height = 1, BackColor = ColorBorder };

            // DialogResult.None keeps a click from closing the form by itself, so a failed check
            // in BtnGenerate_Click can keep the dialog open.
            btnGenerate = new Button
            {
                Text = "⚡  Generate RAB",
                Left = 605, Top = 522, Width = 155, Height = 40,
                BackColor = ColorPrimary,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.None
            };
            btnGenerate.FlatAppearance.BorderSize = 0;
            btnGenerate.MouseEnter += (s, e) => btnGenerate.BackColor = Color.FromArgb(99, 102, 241); // Indigo 500 on hover
            btnGenerate.MouseLeave += (s, e) => btnGenerate.BackColor = ColorPrimary;
            btnGenerate.Click += BtnGenerate_Click;

            // Closing with Cancel leaves ItemsTerpilih as the empty list.
            var btnBatal = new Button
            {
                Text = "✕  Batal",
                Left = 770, Top = 522, Width = 115, Height = 40,
                BackColor = ColorBorder,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.Cancel
            };
            btnBatal.FlatAppearance.BorderSize = 0;
            btnBatal.MouseEnter += (s, e) => btnBatal.BackColor = Color.FromArgb(100, 116, 139);
            btnBatal.MouseLeave += (s, e) => btnBatal.BackColor = ColorBorder;

            Controls.AddRange(new Control[] { lblTitle, lblInfo, lblHint, dgv, panelSeparator, btnGenerate, btnBatal });
            // No AcceptButton: Enter inside the grid moves between cells instead of closing.
            CancelButton = btnBatal;
        }

        /// <summary>
        /// Returns the added column so callers can adjust its style; readOnly false is used only
        /// for Volume.
        /// </summary>
        private DataGridViewTextBoxColumn AddTextColumn(string name, float weight, bool readOnly)
        {
            var col = new DataGridViewTextBoxColumn { Name = name, HeaderText = name, FillWeight = weight, ReadOnly = readOnly };
            dgv.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// Yields an empty string when the column is missing or the cell is DBNull, whose ToString
        /// is empty, so callers never get null.
        /// </summary>
        private static string Str(DataRow r, string col) =>
            r.Table.Columns.Contains(col) ? (r[col]?.ToString()?.Trim() ?? "") : "";

        private void PopulateGrid()
        {
            // Same region match as FormRABModal.PopulateDropdowns: a blank AHS region matches every
            // project, otherwise a trimmed, case-insensitive compare.
            var filteredRows = (_dtAHS?.AsEnumerable() ?? Enumerable.Empty<DataRow>())
                .Where(r =>
                {
                    // E.g. a row with a blank Provinsi and a Kabupaten/Kota equal to the project's
                    // in another case matches; a different non-blank province does not.
                    string pAHS = Str(r, "Provinsi");
                    string kAHS = Str(r, "Kabupaten/Kota");
                    bool matchP = string.IsNullOrWhiteSpace(pAHS) || pAHS.Equals(_provinsiProyek, StringComparison.OrdinalIgnoreCase);
                    bool matchK = string.IsNullOrWhiteSpace(kAHS) || kAHS.Equals(_kabupatenProyek, StringComparison.OrdinalIgnoreCase);
                    return matchP && matchK;
                })
                .ToList();

            // This runs from the constructor, so the message appears before the dialog is shown
            // and the grid stays empty.
            if (filteredRows.Count == 0)
            {
                MessageBox.Show(
                    $"Belum ada AHS untuk wilayah:\n{_provinsiProyek} → {_kabupatenProyek}.\n\n" +
                    $"Silakan tambahkan/import data Analisa AHS untuk wilayah tersebut.",
                    "AHS Sesuai Wilayah",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            // RAB rows of this project (Kode Proyek compared as MainForm.GenerateRAB does). Each one
            // pre-ticks at most one AHS row, matched on the exact description text like
            // FormRABModal.LoadEditData, so duplicate AHS names don't produce duplicate RAB rows.
            var rabProyek = (_dtRAB != null && _dtRAB.Columns.Contains("Kode Proyek") && _dtRAB.Columns.Contains("Uraian Pekerjaan"))
                ? _dtRAB.AsEnumerable()
                    .Where(r => r.RowState != DataRowState.Deleted &&
                                string.Equals(r["Kode Proyek"]?.ToString()?.Trim(), _kodeProyek, StringComparison.OrdinalIgnoreCase))
                    .ToList()
                : new List<DataRow>();

            foreach (var ahs in filteredRows)
            {
                // Left untrimmed, unlike the Str columns, because it is compared exactly with the
                // RAB description below.
                string item = ahs.Table.Columns.Contains("Item Pekerjaan") ? ahs["Item Pekerjaan"]?.ToString() ?? "" : "";
                // Price read as FormRABModal reads it from the AHS row.
                decimal.TryParse(ahs.Table.Columns.Contains("Biaya Satuan AHS (Rp)") ? ahs["Biaya Satuan AHS (Rp)"]?.ToString() : "", out decimal harga);

                // harga is 0 when the parse fails. The first remaining RAB row with an identical
                // description, case included, is taken.
                var rab = rabProyek.FirstOrDefault(r => r["Uraian Pekerjaan"]?.ToString() == item);
                string volumeText = "";
                if (rab != null)
                {
                    // Removing the match means a second AHS row with the same description finds
                    // nothing and stays unticked.
                    rabProyek.Remove(rab);
                    // _dtRAB is non-null here because rabProyek has rows only when it exists.
                    // "0.##########" keeps up to ten decimals without trailing zeros, so 2.50
                    // shows as 2.5 in the current culture.
                    if (_dtRAB!.Columns.Contains("Volume") && decimal.TryParse(rab["Volume"]?.ToString(), out decimal vol))
                        volumeText = vol.ToString("0.##########");
                }

                // The checkbox starts ticked only when a RAB row matched. The price cell is N0
                // display text with no decimals; the exact value travels in the Tag.
                int i = dgv.Rows.Add(rab != null, Str(ahs, "Kode AHS"), item, Str(ahs, "Satuan"), Str(ahs, "Divisi"), harga.ToString("N0"), volumeText);
                dgv.Rows[i].Tag = new RabItem
                {
                    Divisi = Str(ahs, "Divisi"),
                    ItemPekerjaan = item,
                    Satuan = Str(ahs, "Satuan"),
                    HargaSatuan = harga
                };
            }
        }

        /// <summary>
        /// Accepts both "2,5" and "2.5" (comma turned into a point, invariant parse), as
        /// FormAnalisaModal parses its coefficients.
        /// </summary>
        private static bool TryParseVolume(object? value, out decimal volume) =>
            decimal.TryParse((value?.ToString() ?? "").Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out volume);

        /// <summary>
        /// Walks the rows in list order and stops at the first ticked row with a bad volume, moving
        /// the current cell to it. Nothing is returned until every ticked row passes; e.g. volumes
        /// "2,5" and "0" stop at the second row.
        /// </summary>
        private void BtnGenerate_Click(object? sender, EventArgs e)
        {
            // Commits a volume still being typed.
            dgv.EndEdit();

            var hasil = new List<RabItem>();
            foreach (DataGridViewRow row in dgv.Rows)
            {
                // A row counts only when its checkbox Value is the boolean true and its Tag holds
                // a RabItem.
                if (!(row.Cells["Pilih"].Value is bool pilih && pilih) || !(row.Tag is RabItem src))
                    continue;

                // Zero, negative and unparsable volumes are all rejected, so an empty Volume cell
                // on a ticked row blocks the result.
                if (!TryParseVolume(row.Cells["Volume"].Value, out decimal vol) || vol <= 0)
                {
                    MessageBox.Show(
                        $"Volume untuk item \"{src.ItemPekerjaan}\" harus berupa angka lebih besar dari 0.",
                        "Peringatan",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    dgv.CurrentCell = row.Cells["Volume"];
                    dgv.Focus();
                    return;
                }

                // A fresh RabItem per result leaves the Tag templates unchanged, so a second
                // attempt starts from the same data.
                hasil.Add(new RabItem { Divisi = src.Divisi, ItemPekerjaan = src.ItemPekerjaan, Volume = vol, Satuan = src.Satuan, HargaSatuan = src.HargaSatuan });
            }

            // Assigned only after every ticked row passed; with no ticked rows the dialog still
            // closes with OK and an empty list.
            ItemsTerpilih = hasil;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
