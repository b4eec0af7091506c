/*
 * A modal dialog that builds or edits one unit-price analysis row. The user picks a province and a
 * kabupaten/kota, and that choice filters the material, labour and equipment tables offered as
 * components. Each component added with a coefficient becomes a row in a temporary detail table,
 * whose subtotal column is computed by a DataColumn expression and summed into the total label. On
 * save, the components are joined into a "Name (coef) + Name (coef)" string and written, with the
 * total and the region names, into either the row being edited or a new row from the analysis
 * table. LoadEditData parses that same string back into detail rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// The caller reads ResultRow after the dialog closes with DialogResult.OK; Cancel leaves
    /// ResultRow null.
    /// </summary>
    public class FormAnalisaModal : Form
    {
        /// <summary>
        /// The regions table must supply Level, Name, Id, ParentId and IsActive columns. Each
        /// component table is read by column index 1 for the component name, and optionally by
        /// Provinsi and Kabupaten/Kota.
        /// </summary>
        private readonly DataTable _dtAnalisa, _dtMaterial, _dtUpah, _dtPeralatan, _dtRegions;
        /// <summary>
        /// Stays null until Save. In edit mode it is the same DataRow that was passed in, changed
        /// in place.
        /// </summary>
        public DataRow? ResultRow { get; private set; }
        public DataTable? DtDetailTemp { get; private set; }
        /// <summary>
        /// A null value means create mode; LoadEditData then does nothing and Kode AHS stays
        /// editable.
        /// </summary>
        private readonly DataRow? _editRow;
        private TextBox txtKodeAHS, txtNamaPekerjaan, txtKoefisien;
        private ComboBox cmbSatuan, cmbProvinsi, cmbKabupatenKota, cmbKategori, cmbKomponen, cmbDivisi;
        private DataGridView dgvDetail;
        private Label lblTotalBiaya;
        private Button btnSimpan;
        private IContainer? components;

        public FormAnalisaModal(DataTable analisa, DataTable material, DataTable upah, DataTable peralatan, DataTable regions, DataRow? editRow = null)
        {
            _dtAnalisa = analisa; _dtMaterial = material; _dtUpah = upah; _dtPeralatan = peralatan; _dtRegions = regions; _editRow = editRow;
            // The order matters: the grid built in Build binds to DtDetailTemp, and LoadEditData
            // fills controls that Build creates.
            InitDetailTable(); Build(); LoadEditData();
        }
        private void InitDetailTable()
        {
            DtDetailTemp = new DataTable();
            DtDetailTemp.Columns.Add("Kategori"); DtDetailTemp.Columns.Add("Nama Komponen");
            DtDetailTemp.Columns.Add("Koefisien", typeof(double));
            DtDetailTemp.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
            // The DataTable evaluates the subtotal itself. Koefisien is a double, so it is
            // converted to decimal before being multiplied by the decimal price, e.g. 0.25 ×
            // 120000 = 30000.
            DtDetailTemp.Columns.Add("Subtotal (Rp)", typeof(decimal), "Convert(Koefisien, 'System.Decimal') * [Harga Satuan (Rp)]");
        }

        /// <summary>
        /// DropDownList blocks free typing, so any value to be shown must first be present in
        /// Items; LoadEditData appends unknown units and divisions for this reason.
        /// </summary>
        private ComboBox Cb(int x, int y, int w) => new ComboBox { Left = x, Top = y, Width = w, DropDownStyle = ComboBoxStyle.DropDownList };

        private void Build()
        {
            Text = _editRow == null ? "Form Analisa Harga Satuan (AHS) Detail" : "Edit Analisa Harga Satuan (AHS)";
            ClientSize = new Size(860, 560); StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            BackColor = Color.FromArgb(15, 23, 42); ForeColor = Color.White;

            txtKodeAHS = new TextBox { Left = 95, Top = 17, Width = 100, BackColor = Color.FromArgb(30, 41, 59), ForeColor = Color.White };
            txtNamaPekerjaan = new TextBox { Left = 320, Top = 17, Width = 270, BackColor = Color.FromArgb(30, 41, 59), ForeColor = Color.White };
            cmbSatuan = Cb(670, 17, 140); cmbSatuan.Items.AddRange(new object[] { "m²", "m³", "m¹", "kg", "ton", "ls", "bh", "unit", "set", "titik", "batang", "lembar", "paket" });

            Add("Kode AHS:", 20, 20, txtKodeAHS); Add("Nama Pekerjaan:", 210, 20, txtNamaPekerjaan); Add("Satuan:", 615, 20, cmbSatuan);

            cmbProvinsi = Cb(95, 45, 230); cmbKabupatenKota = Cb(455, 45, 220); cmbDivisi = Cb(670, 45, 140);
            cmbDivisi.Items.AddRange(new object[] { "PEKERJAAN PERSIAPAN", "PEKERJAAN TANAH", "PEKERJAAN PONDASI", "PEKERJAAN STRUKTUR", "PEKERJAAN DINDING", "PEKERJAAN LANTAI", "PEKERJAAN PLAFON", "PEKERJAAN ATAP", "PEKERJAAN PINTU & JENDELA", "PEKERJAAN FINISHING", "PEKERJAAN MEP", "PEKERJAAN LAINNYA" });
            cmbDivisi.SelectedIndex = 0; cmbProvinsi.FormattingEnabled = true; cmbKabupatenKota.FormattingEnabled = true;
            // The province and kabupaten items are plain DataRow objects, so the Format handlers
            // below supply each row's Name cell as the display text.
            cmbProvinsi.DisplayMember = "Name"; cmbKabupatenKota.DisplayMember = "Name";
            cmbProvinsi.Format += (s, e) => { if (e.ListItem is DataRow r) e.Value = r["Name"]?.ToString() ?? ""; };
            cmbKabupatenKota.Format += (s, e) => { if (e.ListItem is DataRow r) e.Value = r["Name"]?.ToString() ?? ""; };

            Add("Provinsi:", 20, 45, cmbProvinsi); Add("Kabupaten/Kota:", 345, 45, cmbKabupatenKota); Add("Divisi:", 615, 45, cmbDivisi);

            // Only active provinces are listed, sorted by name. Rows whose IsActive is DBNull are
            // excluded, and a null regions table leaves the list empty.
            foreach (var r in _dtRegions?.AsEnumerable().Where(r => r["Level"]?.ToString() == "PROVINSI" && r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"])).OrderBy(r => r["Name"].ToString()) ?? Enumerable.Empty<DataRow>()) cmbProvinsi.Items.Add(r);
            // Changing the province reloads the kabupaten list, which in turn reloads the
            // components.
            cmbProvinsi.SelectedIndexChanged += (s, e) => LoadKab();
            cmbKabupatenKota.SelectedIndexChanged += (s, e) => LoadComponents();
            
            var grpKomponen = new GroupBox { Text = "Tambah Komponen AHS (Material / Upah / Alat)", Left = 20, Top = 75, Width = 800, Height = 82, ForeColor = Color.FromArgb(148, 163, 184) };
            cmbKategori = Cb(15, 42, 110); cmbKategori.Items.AddRange(new object[] { "Material", "Upah", "Peralatan" });
            cmbKategori.SelectedIndexChanged += (s, e) => LoadComponents();
            cmbKomponen = Cb(140, 42, 300);
            txtKoefisien = new TextBox { Left = 455, Top = 42, Width = 80 };
            var btnTambah = new Button { Text = "+ Tambah", Left = 550, Top = 40, Width = 110, Height = 28, BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnTambah.Click += AddComponent;
            grpKomponen.Controls.AddRange(new Control[] { new Label { Text = "Kategori", Left = 15, Top = 22, AutoSize = true, ForeColor = Color.White }, cmbKategori, new Label { Text = "Pilih Komponen", Left = 140, Top = 22, AutoSize = true, ForeColor = Color.White }, cmbKomponen, new Label { Text = "Koefisien", Left = 455, Top = 22, AutoSize = true, ForeColor = Color.White }, txtKoefisien, btnTambah });
            Controls.Add(grpKomponen);

            // AllowUserToAddRows is false, so detail rows come only from AddComponent or
            // LoadEditData.
            dgvDetail = new DataGridView { Left = 20, Top = 165, Width = 800, Height = 230, DataSource = DtDetailTemp, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.FromArgb(30, 41, 59), ForeColor = Color.Black, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            Controls.Add(dgvDetail);

            var btnHapus = new Button { Text = "🗑 Hapus Komponen Terpilih", Left = 20, Top = 405, Width = 190, Height = 35, BackColor = Color.FromArgb(225, 29, 72), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // The selected row's bound DtDetailTemp row is removed (under Mono the grid's own
            // RemoveAt drops only the grid row and leaves the data), and the total is recalculated.
            btnHapus.Click += (s, e) => { if (dgvDetail.SelectedRows.Count > 0) { DtDetailTemp.Rows.Remove(((DataRowView)dgvDetail.SelectedRows[0].DataBoundItem).Row); Hitung(); } };
            Controls.Add(btnHapus);

            Controls.Add(new Label { Text = "Biaya Satuan AHS Total (Rp):", Left = 430, Top = 410, AutoSize = true, Font = new Font("Segoe UI", 10, FontStyle.Bold) });
            lblTotalBiaya = new Label { Text = "0", Left = 640, Top = 410, AutoSize = true, Font = new Font("Segoe UI", 11, FontStyle.Bold), ForeColor = Color.FromArgb(52, 211, 153) }; Controls.Add(lblTotalBiaya);

            btnSimpan = new Button { Text = "💾 Simpan AHS", Left = 570, Top = 460, Width = 120, Height = 40, BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnSimpan.Click += Save; Controls.Add(btnSimpan);

            var btnBatal = new Button { Text = "❌ Batal", Left = 700, Top = 460, Width = 120, Height = 40, BackColor = Color.FromArgb(100, 116, 139), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnBatal.Click += (s, e) => DialogResult = DialogResult.Cancel; Controls.Add(btnBatal);
        }

        /// <summary>
        /// Places a label at the given position and then adds the control, which carries its own
        /// coordinates, to the form.
        /// </summary>
        private void Add(string text, int x, int y, Control c) { Controls.Add(new Label { Text = text, Left = x, Top = y, AutoSize = true }); Controls.Add(c); }

        private void LoadKab()
        {
            // Kabupaten rows are matched by their ParentId against the selected province's Id, and
            // inactive or null-flagged rows are skipped.
            cmbKabupatenKota.Items.Clear(); if (!(cmbProvinsi.SelectedItem is DataRow provinsiRow)) return; int provinsiId = Convert.ToInt32(provinsiRow["Id"]);
            foreach (var r in _dtRegions.AsEnumerable().Where(r => r["Level"]?.ToString() == "KABUPATEN_KOTA" && r["ParentId"] != DBNull.Value && Convert.ToInt32(r["ParentId"]) == provinsiId && r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"])).OrderBy(r => r["Name"].ToString())) cmbKabupatenKota.Items.Add(r);
            // Selecting the first kabupaten reloads the components through its change handler.
            if (cmbKabupatenKota.Items.Count > 0) cmbKabupatenKota.SelectedIndex = 0; else LoadComponents();
        }

        /// <summary>
        /// Any text other than Material or Upah, including an empty string, maps to the equipment
        /// table.
        /// </summary>
        private DataTable? Source(string kat) => kat switch { "Material" => _dtMaterial, "Upah" => _dtUpah, _ => _dtPeralatan };

        private void LoadComponents()
        {
            // The old list is cleared first so it does not linger when one of the early returns
            // below is taken.
            cmbKomponen.DataSource = null;
            if (cmbKategori.SelectedItem == null || !(cmbProvinsi.SelectedItem is DataRow provinsiRow) || !(cmbKabupatenKota.SelectedItem is DataRow kabupatenRow)) return;
            var dt = Source(cmbKategori.Text);
            if (dt == null) return;
            string prov = provinsiRow["Name"].ToString()!, kab = kabupatenRow["Name"].ToString()!;
            // A row qualifies if its Provinsi equals the selected name or is blank, and the same
            // holds for Kabupaten/Kota, so rows without a region appear under every region. The
            // comparison here is case-sensitive, whereas Find ignores case.
            var komponenRows = dt.AsEnumerable().Where(r => (r["Provinsi"]?.ToString() == prov || string.IsNullOrWhiteSpace(r["Provinsi"]?.ToString())) && (r["Kabupaten/Kota"]?.ToString() == kab || string.IsNullOrWhiteSpace(r["Kabupaten/Kota"]?.ToString()))).ToList();
            // When nothing matches, a message is shown and the component combo stays unbound.
            if (komponenRows.Count == 0) { MessageBox.Show("Tidak ada data komponen pada wilayah terpilih.", "Filter AHS", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Copying the matches into a new table gives a view that holds only the filtered rows.
            // AddComponent relies on the combo items being DataRowViews over these copies.
            var komponenView = komponenRows.CopyToDataTable().DefaultView;
            // The display column is the first of the three known name columns present, or
            // otherwise column index 1.
            cmbKomponen.DisplayMember = dt.Columns.Contains("Nama Material") ? "Nama Material" : dt.Columns.Contains("Jenis Pekerja") ? "Jenis Pekerja" : dt.Columns.Contains("Nama Peralatan") ? "Nama Peralatan" : dt.Columns[1].ColumnName;
            cmbKomponen.DataSource = komponenView;
        }
        /// <summary>
        /// Takes only the first column whose name contains "Harga" or "Tarif", ignoring case, and
        /// parses it with the current culture. An unparsable value, or a table with no such column,
        /// yields 0.
        /// </summary>
        private decimal Price(DataRow r) => r.Table.Columns.Cast<DataColumn>().Where(c => c.ColumnName.Contains("Harga", StringComparison.OrdinalIgnoreCase) || c.ColumnName.Contains("Tarif", StringComparison.OrdinalIgnoreCase)).Select(c => decimal.TryParse(r[c]?.ToString(), out var d) ? d : 0).FirstOrDefault();
        private void AddComponent(object? s, EventArgs e)
        {
            if (!(cmbKomponen.SelectedItem is DataRowView v)) return;
            // Commas become dots before an invariant-culture parse, so "0,25" and "0.25" both give
            // 0.25. A zero or negative value is rejected. Adding the same component twice creates
            // two separate rows.
            if (!double.TryParse(txtKoefisien.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double koef) || koef <= 0) { MessageBox.Show("Koefisien harus lebih besar dari 0."); return; }
            // The component name is always read from column index 1, whatever column the combo
            // displays.
            var row = DtDetailTemp.NewRow(); row["Kategori"] = cmbKategori.Text; row["Nama Komponen"] = v.Row[1].ToString(); row["Koefisien"] = koef; row["Harga Satuan (Rp)"] = Price(v.Row); DtDetailTemp.Rows.Add(row); Hitung();
        }
        /// <summary>
        /// Sums every subtotal and formats it with the current culture without decimals, e.g. 30000
        /// displays as "30,000" or "30.000".
        /// </summary>
        private void Hitung() { lblTotalBiaya.Text = DtDetailTemp.AsEnumerable().Sum(r => r.Field<decimal>("Subtotal (Rp)")).ToString("N0"); }

        private void LoadEditData()
        {
            if (_editRow == null) return;
            // Val tries each named column first and falls back to the given index.
            txtKodeAHS.Text = Val(0, "Kode AHS", "Kode Analisa", "Kode"); txtNamaPekerjaan.Text = Val(1, "Item Pekerjaan", "Nama Pekerjaan");
            string div = Val(3, "Divisi"); if (!string.IsNullOrWhiteSpace(div)) { if (!cmbDivisi.Items.Contains(div)) cmbDivisi.Items.Add(div); cmbDivisi.SelectedItem = div; }
            // Selecting a province already triggers LoadKab through its event. The explicit call
            // also clears the kabupaten list when no province name matched.
            string prov = Val(0, "Provinsi"); for (int i = 0; i < cmbProvinsi.Items.Count; i++) { if (((DataRow)cmbProvinsi.Items[i])["Name"].ToString().Equals(prov, StringComparison.OrdinalIgnoreCase)) { cmbProvinsi.SelectedIndex = i; break; } } LoadKab();
            string kab = Val(0, "Kabupaten/Kota"); for (int i = 0; i < cmbKabupatenKota.Items.Count; i++) { if (((DataRow)cmbKabupatenKota.Items[i])["Name"].ToString().Equals(kab, StringComparison.OrdinalIgnoreCase)) { cmbKabupatenKota.SelectedIndex = i; break; } }
            string sat = Val(2, "Satuan"); if (!string.IsNullOrWhiteSpace(sat)) { if (!cmbSatuan.Items.Contains(sat)) cmbSatuan.Items.Add(sat); cmbSatuan.SelectedItem = sat; }
            // Kode AHS becomes read-only once an existing row is loaded.
            txtKodeAHS.ReadOnly = true;
            // Each " + " piece is split at its last brackets, so "Semen (0,25)" gives the name
            // "Semen" and a coefficient of 0.25. Pieces with no name before the bracket, with
            // missing brackets or with an unparsable coefficient are skipped. Find runs after the
            // region is restored because it filters by the current selection. An unmatched name
            // keeps the "Material" category and a price of 0.
            foreach (var p in Val(3, "Koefisien / Komponen", "Komponen").Split(new[] { " + " }, StringSplitOptions.RemoveEmptyEntries))
            { int kurungBuka = p.LastIndexOf('('), kurungTutup = p.LastIndexOf(')'); if (kurungBuka > 0 && kurungTutup > kurungBuka) { string nama = p[..kurungBuka].Trim(); string koefText = p[(kurungBuka + 1)..kurungTutup]; if (double.TryParse(koefText.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var koef)) { string kat = "Material"; decimal price = Find(nama, ref kat); var detailRow = DtDetailTemp.NewRow(); detailRow["Kategori"] = kat; detailRow["Nama Komponen"] = nama; detailRow["Koefisien"] = koef; detailRow["Harga Satuan (Rp)"] = price; DtDetailTemp.Rows.Add(detailRow); } } }
            Hitung();
        }
        private string Val(int idx, params string[] names)
        {
            // A named column that exists but holds DBNull is passed over, not returned.
            foreach (string n in names) if (_editRow.Table.Columns.Contains(n) && _editRow[n] != DBNull.Value) return _editRow[n].ToString()!;
            // Returns an empty string when the row has fewer columns than idx + 1.
            return _editRow.Table.Columns.Count > idx ? _editRow[idx]?.ToString() ?? "" : "";
        }
        /// <summary>
        /// Searches the material, labour and equipment tables in that order. The first row whose
        /// column index 1 equals the name (ignoring case) and whose region matches, or is blank,
        /// sets kat and supplies the price. If none is found, it returns 0 and leaves kat
        /// unchanged.
        /// </summary>
        private decimal Find(string name, ref string kat)
        {
            string prov = (cmbProvinsi?.SelectedItem as DataRow)?["Name"]?.ToString() ?? ""; string kab = (cmbKabupatenKota?.SelectedItem as DataRow)?["Name"]?.ToString() ?? "";
            foreach (var (k, dt) in new[] { ("Material", _dtMaterial), ("Upah", _dtUpah), ("Peralatan", _dtPeralatan) })
            { if (dt == null || dt.Rows.Count == 0) continue; var r = dt.AsEnumerable().FirstOrDefault(x => string.Equals(x[1]?.ToString(), name, StringComparison.OrdinalIgnoreCase) && (string.Equals(x["Provinsi"]?.ToString(), prov, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(x["Provinsi"]?.ToString())) && (string.Equals(x["Kabupaten/Kota"]?.ToString(), kab, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(x["Kabupaten/Kota"]?.ToString()))); if (r != null) { kat = k; return Price(r); } }
            return 0;
        }
        private void Save(object? s, EventArgs e)
        {
            // Only the two region selections are checked; the code, name and detail rows are
            // written as they stand, so an empty component list gives a total of 0.
            if (!(cmbProvinsi.SelectedItem is DataRow provinsiRow) || !(cmbKabupatenKota.SelectedItem is DataRow kabupatenRow)) { MessageBox.Show("Provinsi dan Kabupaten/Kota wajib dipilih."); return; }
            decimal total = DtDetailTemp.AsEnumerable().Sum(r => r.Field<decimal>("Subtotal (Rp)")); StringBuilder comp = new();
            // This is the format LoadEditData parses. The coefficient is written with default
            // formatting, and the comma-to-dot replacement there reads back either decimal
            // separator.
            foreach (DataRow r in DtDetailTemp.Rows) { if (comp.Length > 0) comp.Append(" + "); comp.Append($"{r["Nama Komponen"]} ({r["Koefisien"]})"); }
            // A new row comes from NewRow and is not added to _dtAnalisa by this form.
            ResultRow = _editRow ?? _dtAnalisa.NewRow(); Set(ResultRow, comp.ToString(), total, provinsiRow["Name"].ToString()!, kabupatenRow["Name"].ToString()!); DialogResult = DialogResult.OK;
        }
        private void Set(DataRow r, string comp, decimal total, string prov, string kab)
        {
            // Each value is written only if its target column exists. Kode is the exception: it
            // falls back to column index 0 when neither code column is found.
            if (r.Table.Columns.Contains("Kode AHS")) r["Kode AHS"] = txtKodeAHS.Text; else if (r.Table.Columns.Contains("Kode Analisa")) r["Kode Analisa"] = txtKodeAHS.Text; else r[0] = txtKodeAHS.Text;
            if (r.Table.Columns.Contains("Item Pekerjaan")) r["Item Pekerjaan"] = txtNamaPekerjaan.Text; else if (r.Table.Columns.Contains("Nama Pekerjaan")) r["Nama Pekerjaan"] = txtNamaPekerjaan.Text;
            if (r.Table.Columns.Contains("Satuan")) r["Satuan"] = cmbSatuan.Text; if (r.Table.Columns.Contains("Divisi")) r["Divisi"] = cmbDivisi.Text;
            if (r.Table.Columns.Contains("Koefisien / Komponen")) r["Koefisien / Komponen"] = comp; if (r.Table.Columns.Contains("Biaya Satuan AHS (Rp)")) r["Biaya Satuan AHS (Rp)"] = total;
            if (r.Table.Columns.Contains("Provinsi")) r["Provinsi"] = prov; if (r.Table.Columns.Contains("Kabupaten/Kota")) r["Kabupaten/Kota"] = kab;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the component container only when disposing and only if it was created,
            // then lets the base Form dispose its controls.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "FormAnalisaModal";
        }
    }
}
