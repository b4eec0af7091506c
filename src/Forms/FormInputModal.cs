/*
 * Builds a modal add/edit dialog from a DataTable's schema. Each column without an Expression gets
 * a label and a TextBox. Regional tables instead get two dependent ComboBoxes for Provinsi and
 * Kabupaten/Kota, filled from a regions table. Every input is registered in _inputControls under
 * its column name, and the Simpan handler walks that map to fill a row, parsing decimal and int
 * columns. When an existing row is passed, the inputs start from its values and saving copies the
 * new values back into it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    public class FormInputModal : Form
    {
        private readonly DataTable _sourceTable;
        private readonly DataRow? _existingRow;
        private readonly DataTable? _regions;
        /// <summary>
        /// Maps each column name to its input control, a TextBox or one of the two ComboBoxes. The
        /// save handler reads only this map, so a column with no entry here gets no value.
        /// </summary>
        private readonly Dictionary<string, Control> _inputControls = new();

        // Controls
        private ComboBox? _cmbProvinsi;
        private ComboBox? _cmbKabupaten;

        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// Set by the save handler. When adding, it is a new row from NewRow; when editing, it is
        /// the existing row itself after its values were overwritten. Read it only after the dialog
        /// returns DialogResult.OK.
        /// </summary>
        public DataRow? ResultRow { get; private set; }

        /// <summary>
        /// The regions table is read through its Id, ParentId, Level, Name and IsActive columns;
        /// without it both combo boxes stay empty, so a table that gets them fails validation on
        /// save. The controls are built here, so all arguments must be final at construction.
        /// </summary>
        public FormInputModal(DataTable table, string title, DataRow? existingRow = null, DataTable? regions = null)
        {
            _sourceTable = table;
            _existingRow = existingRow;
            _regions     = regions;
            this.Text    = title;
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle  = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            BackColor  = Color.FromArgb(30, 41, 59);
            ForeColor  = Color.White;
            Font       = new Font("Segoe UI", 9.5f);
            BuildForm();
        }

        /// <summary>Deteksi apakah tabel ini punya field wilayah</summary>
        private bool IsRegionalTable =>
            _sourceTable.TableName is "MATERIAL" or "UPAH" or "ALAT"
            || _sourceTable.Columns.Contains("Provinsi");

        /// <summary>
        /// Lays out one row per column, top to bottom in column order, moving y down 40 pixels per
        /// field. y is passed by reference to AddRegionFields so the two combo rows take the
        /// Provinsi column's place. The final y sets the dialog height below the buttons; for
        /// example, three text fields end at y = 140 and give a 205-pixel client height.
        /// </summary>
        private void BuildForm()
        {
            int y = 20;

            foreach (DataColumn col in _sourceTable.Columns)
            {
                // Expression columns are computed by the DataTable, so they get no input.
                if (col.Expression.Length > 0) continue;

                // --- Field Provinsi / Kabupaten dihandle terpisah oleh ComboBox ---
                if (IsRegionalTable && col.ColumnName == "Provinsi")
                {
                    AddRegionFields(ref y);
                    continue;
                }
                if (IsRegionalTable && col.ColumnName == "Kabupaten/Kota")
                    continue; // dilewati, sudah ditambah di AddRegionFields

                Controls.Add(new Label { Text = col.ColumnName, Location = new Point(20, y), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
                var txt = new TextBox { Location = new Point(190, y - 3), Width = 300, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
                // When editing, Kode Proyek is shown but can't be edited, and its text is still
                // written back on save. A new row takes the code typed in.
                if (col.ColumnName == "Kode Proyek" && _existingRow != null) { txt.ReadOnly = true; txt.BackColor = Color.FromArgb(71, 85, 105); }

                // Prefills only when the existing row has this column and a non-null value.
                // Otherwise the box starts empty, which a decimal or int column rejects on save.
                if (_existingRow != null && _existingRow.Table.Columns.Contains(col.ColumnName) && _existingRow[col.ColumnName] != DBNull.Value)
                    txt.Text = _existingRow[col.ColumnName].ToString();

                Controls.Add(txt);
                _inputControls[col.ColumnName] = txt;
                y += 40;
            }

            // Tombol Simpan & Batal
            var btnSimpan = new Button { Text = "💾 Simpan", Location = new Point(190, y + 10), Size = new Size(130, 38), BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnSimpan.FlatAppearance.BorderSize = 0;
            btnSimpan.Click += BtnSimpan_Click;

            var btnBatal = new Button { Text = "❌ Batal", Location = new Point(330, y + 10), Size = new Size(130, 38), BackColor = Color.FromArgb(100, 116, 139), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnBatal.FlatAppearance.BorderSize = 0;
            btnBatal.Click += (s, e) => { DialogResult = DialogResult.Cancel; };

            Controls.Add(btnSimpan);
            Controls.Add(btnBatal);
            ClientSize = new Size(530, y + 65);
        }

        /// <summary>
        /// Adds the Provinsi and Kabupaten/Kota combo boxes as two layout rows, fills the province
        /// list and wires province selection to reload the regency list. The items are DataRow
        /// objects from the regions table, and the Format handlers show each row's Name as its
        /// text.
        /// </summary>
        private void AddRegionFields(ref int y)
        {
            // Label Provinsi
            Controls.Add(new Label { Text = "Provinsi", Location = new Point(20, y), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            _cmbProvinsi = new ComboBox { Location = new Point(190, y - 3), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White };
            _cmbProvinsi.DisplayMember = "Name";
            _cmbProvinsi.Format += (s, e) => { if (e.ListItem is DataRow r) e.Value = r["Name"]?.ToString() ?? ""; };
            Controls.Add(_cmbProvinsi);
            _inputControls["Provinsi"] = _cmbProvinsi;
            y += 40;

            // Label Kabupaten/Kota
            Controls.Add(new Label { Text = "Kabupaten/Kota", Location = new Point(20, y), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            _cmbKabupaten = new ComboBox { Location = new Point(190, y - 3), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White };
            _cmbKabupaten.DisplayMember = "Name";
            _cmbKabupaten.Format += (s, e) => { if (e.ListItem is DataRow r) e.Value = r["Name"]?.ToString() ?? ""; };
            Controls.Add(_cmbKabupaten);
            _inputControls["Kabupaten/Kota"] = _cmbKabupaten;
            y += 40;

            // Populate provinsi
            foreach (var prov in GetProvinsi()) _cmbProvinsi.Items.Add(prov);
            // The handler is attached before the pre-selection below, so selecting the old
            // province already fills the regency list that the second loop then searches.
            _cmbProvinsi.SelectedIndexChanged += (s, e) => LoadKabupaten();

            // Pre-select nilai lama (jika edit)
            if (_existingRow != null)
            {
                // Old values are matched by Name, trimmed and ignoring case. If no province
                // matches, nothing is selected, the regency list stays empty and the user must
                // choose again.
                string oldProv = _existingRow["Provinsi"]?.ToString() ?? "";
                for (int i = 0; i < _cmbProvinsi.Items.Count; i++)
                {
                    if (string.Equals(((DataRow)_cmbProvinsi.Items[i]!)["Name"]?.ToString()?.Trim(), oldProv.Trim(), StringComparison.OrdinalIgnoreCase))
                    { _cmbProvinsi.SelectedIndex = i; break; }
                }
                string oldKab = _existingRow["Kabupaten/Kota"]?.ToString() ?? "";
                for (int i = 0; i < _cmbKabupaten.Items.Count; i++)
                {
                    if (string.Equals(((DataRow)_cmbKabupaten.Items[i]!)["Name"]?.ToString()?.Trim(), oldKab.Trim(), StringComparison.OrdinalIgnoreCase))
                    { _cmbKabupaten.SelectedIndex = i; break; }
                }
            }
        }

        /// <summary>
        /// Returns active province rows sorted by name. A null IsActive counts as inactive, and a
        /// missing regions table yields an empty list.
        /// </summary>
        private IEnumerable<DataRow> GetProvinsi() =>
            _regions?.AsEnumerable()
                .Where(r => r["Level"]?.ToString() == "PROVINSI" && r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"]))
                .OrderBy(r => r["Name"].ToString()) ?? Enumerable.Empty<DataRow>();

        /// <summary>
        /// Refills the regency box with active KABUPATEN_KOTA rows whose ParentId equals the
        /// selected province's Id, sorted by name. Clearing the items also drops the previous
        /// regency selection, so every province change forces a new regency choice.
        /// </summary>
        private void LoadKabupaten()
        {
            _cmbKabupaten!.Items.Clear();
            if (_cmbProvinsi?.SelectedItem is not DataRow prov) return;
            int parentId = Convert.ToInt32(prov["Id"]);
            foreach (var r in (_regions ?? new DataTable()).AsEnumerable()
                .Where(r => r["Level"]?.ToString() == "KABUPATEN_KOTA" && r["ParentId"] != DBNull.Value && Convert.ToInt32(r["ParentId"]) == parentId && r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"]))
                .OrderBy(r => r["Name"].ToString())) _cmbKabupaten.Items.Add(r);
        }

        /// <summary>
        /// Checks the regional choice, then turns every registered input into a column value; combo
        /// boxes give the selected row's Name text. Decimal and int columns go through TryParse. An
        /// empty box, or text like 12.5 in an int column, stops the save with a message and leaves
        /// the dialog open; other column types take the raw text.
        /// </summary>
        private void BtnSimpan_Click(object? sender, EventArgs e)
        {
            // Validasi wilayah
            if (IsRegionalTable && _cmbProvinsi != null)
            {
                if (_cmbProvinsi.SelectedItem == null || _cmbKabupaten?.SelectedItem == null)
                {
                    MessageBox.Show("Provinsi dan Kabupaten/Kota wajib dipilih.", "Validasi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // NewRow gives a row with the table's schema and defaults that is not yet added to the
            // table.
            ResultRow = _sourceTable.NewRow();

            foreach (var kvp in _inputControls)
            {
                string? val;
                if (kvp.Value is ComboBox cb)
                {
                    val = (cb.SelectedItem as DataRow)?["Name"]?.ToString() ?? "";
                }
                else
                {
                    val = kvp.Value.Text;
                }

                var col = _sourceTable.Columns[kvp.Key]!;
                if (col.DataType == typeof(decimal))
                {
                    if (!decimal.TryParse(val, out var num)) { MessageBox.Show($"{col.ColumnName} harus berupa angka."); return; }
                    ResultRow[kvp.Key] = num;
                }
                else if (col.DataType == typeof(int))
                {
                    if (!int.TryParse(val, out var whole)) { MessageBox.Show($"{col.ColumnName} harus berupa angka."); return; }
                    ResultRow[kvp.Key] = whole;
                }
                else
                {
                    ResultRow[kvp.Key] = val;
                }
            }

            // Editing copies values into the existing row instead of returning the new one, so the
            // caller's row changes in place and the temporary row is dropped. Values still DBNull
            // in the temporary row leave the old value untouched.
            if (_existingRow != null)
            {
                // Expression columns have no input and are computed by the table itself.
                foreach (DataColumn col in _sourceTable.Columns)
                    if (col.Expression.Length == 0 && ResultRow[col] != DBNull.Value) _existingRow[col] = ResultRow[col];
                ResultRow = _existingRow;
            }

            // Setting DialogResult closes the modal dialog. Batal closes with Cancel and never
            // runs this handler.
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "FormInputModal";
        }
    }
}
