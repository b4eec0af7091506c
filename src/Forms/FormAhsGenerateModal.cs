/*
 * Builds one unit-price analysis row from a fixed list of work templates. The user picks a
 * province, a regency and a template; ApplyTemplate then fills the grid-bound dtDetail with that
 * template's components. LookupPrice prices each component from the material, labour or equipment
 * master table, matched by name and region. Hitung sums coefficient times price into the total
 * label, and Save validates the rows before Set copies them into a new detached row of the
 * analysis table, exposed as ResultRow. The constructor must run InitDetail, Build and LoadRegions
 * in that order, because the grid binds to dtDetail and the region loading fills combos that Build
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    public class FormAhsGenerateModal : Form
    {
        /// <summary>
        /// Stays null until Save passes every check. It is created with NewRow on the analysis
        /// table, so it has that table's columns but is never added to the table by this class.
        /// </summary>
        public DataRow ResultRow { get; private set; }

        /// <summary>
        /// Used only for its schema: Save calls NewRow on it, and Set fills whichever known columns
        /// it has.
        /// </summary>
        private readonly DataTable _dtAnalisa;
        /// <summary>
        /// Source picks one of these three master tables by component category. LookupPrice needs
        /// each of them to have "Provinsi" and "Kabupaten/Kota" columns.
        /// </summary>
        private readonly DataTable _dtMaterial;
        private readonly DataTable _dtUpah;
        private readonly DataTable _dtPeralatan;
        /// <summary>
        /// Region rows read through the columns Level, Name, Id, ParentId and IsActive. A regency's
        /// ParentId points at its province's Id.
        /// </summary>
        private readonly DataTable _dtRegions;
        /// <summary>
        /// The regency row FindRegion resolves from the default names, or null when either name is
        /// blank or nothing matches.
        /// </summary>
        private readonly DataRow _defaultRegionRow;

        private TextBox txtKode = null!;
        private TextBox txtNama = null!;
        private ComboBox cmbSatuan = null!;
        private ComboBox cmbProvinsi = null!;
        private ComboBox cmbKabupaten = null!;
        private ComboBox cmbTemplate = null!;
        private DataGridView dgv = null!;
        private Label lblTotal = null!;
        private Button btnGenerate = null!;
        /// <summary>
        /// One row per template component. The grid edits it, and Hitung and Save read it back.
        /// </summary>
        private DataTable dtDetail = null!;

        /// <summary>
        /// A template shows in cmbTemplate by Name through DisplayMember. Unit is selected in
        /// cmbSatuan by string, so it has to equal one of that combo's items.
        /// </summary>
        private class AhsTemplate
        {
            public string Name { get; set; }
            public string Unit { get; set; }
            public List<TemplateComponent> Components { get; set; }
        }

        /// <summary>
        /// Category decides the master table searched: "Material", "Upah", or anything else for
        /// equipment.
        /// </summary>
        private class TemplateComponent
        {
            public string Category { get; set; }
            public string Name { get; set; }
            public double Coefficient { get; set; }
        }

        /// <summary>
        /// Returns a new list on each call, and Build calls it once. Component names are matched
        /// after NormalisasiNamaKomponen, so "Excavator" here looks for a master row named
        /// "Excavator PC200" ignoring case.
        /// </summary>
        private List<AhsTemplate> Templates() => new()
        {
            new AhsTemplate { Name="Pasangan Batu Kali", Unit="m³", Components=new(){
                new TemplateComponent{Category="Material",Name="Batu Kali",Coefficient=1.2},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.52},
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=2.6},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=1.5},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.75}} },

            new AhsTemplate { Name="Pasangan Bata Merah", Unit="m²", Components=new(){
                new TemplateComponent{Category="Material",Name="Bata Merah",Coefficient=70},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.043},
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=0.16},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.30},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.10}} },

            new AhsTemplate { Name="Plesteran Dinding", Unit="m²", Components=new(){
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=0.16},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.024},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.25},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.15}} },

            new AhsTemplate { Name="Acian Dinding", Unit="m²", Components=new(){
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=0.11},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.10},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.20}} },

            new AhsTemplate { Name="Beton Bertulang", Unit="m³", Components=new(){
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=8.4},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.50},
                new TemplateComponent{Category="Material",Name="Batu Split",Coefficient=0.78},
                new TemplateComponent{Category="Material",Name="Besi 13",Coefficient=80},
                new TemplateComponent{Category="Material",Name="Besi 10",Coefficient=25},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=1.65},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.55}} },

            new AhsTemplate { Name="Sloof Beton Bertulang", Unit="m¹", Components=new(){
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=0.85},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.05},
                new TemplateComponent{Category="Material",Name="Batu Split",Coefficient=0.08},
                new TemplateComponent{Category="Material",Name="Besi 13",Coefficient=7.5},
                new TemplateComponent{Category="Material",Name="Besi 10",Coefficient=2.5},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.18},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.06}} },

            new AhsTemplate { Name="Rabat Beton", Unit="m²", Components=new(){
                new TemplateComponent{Category="Material",Name="Semen 50 Kg",Coefficient=0.28},
                new TemplateComponent{Category="Material",Name="Pasir",Coefficient=0.05},
                new TemplateComponent{Category="Material",Name="Batu Split",Coefficient=0.07},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.30},
                new TemplateComponent{Category="Upah",Name="Tukang Batu",Coefficient=0.10}} },

            new AhsTemplate { Name="Bekisting Sederhana", Unit="m²", Components=new(){
                new TemplateComponent{Category="Material",Name="Papan Cor",Coefficient=0.40},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.25},
                new TemplateComponent{Category="Upah",Name="Tukang Kayu",Coefficient=0.25}} },

            new AhsTemplate { Name="Pekerjaan Galian Tanah", Unit="m³", Components=new(){
                new TemplateComponent{Category="Peralatan",Name="Excavator",Coefficient=0.08},
                new TemplateComponent{Category="Upah",Name="Pekerja Ahli",Coefficient=0.10},
                new TemplateComponent{Category="Upah",Name="Kenek",Coefficient=0.10}} },
        };

        public FormAhsGenerateModal(DataTable analisa, DataTable material, DataTable upah, DataTable peralatan, DataTable regions, string? defaultProvinsi = null, string? defaultKabupaten = null)
        {
            _dtAnalisa = analisa;
            _dtMaterial = material;
            _dtUpah = upah;
            _dtPeralatan = peralatan;
            _dtRegions = regions;
            // FindRegion reads only _dtRegions, so it can run before any control exists.
            _defaultRegionRow = FindRegion(defaultProvinsi, defaultKabupaten);

            // InitDetail must come first because Build binds the grid to dtDetail. LoadRegions
            // comes last because it fills combos that Build creates, and its selections fire the
            // handlers Build attaches.
            InitDetail();
            Build();
            LoadRegions(defaultProvinsi, defaultKabupaten);
        }

        private void InitDetail()
        {
            dtDetail = new DataTable();
            dtDetail.Columns.Add("Kategori");
            dtDetail.Columns.Add("Nama Komponen");
            dtDetail.Columns.Add("Koefisien", typeof(double));
            dtDetail.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
            // An expression column that the DataTable computes itself. Koefisien is converted to
            // decimal so both operands are decimal, so coefficient 1.2 at price 250000 gives
            // 300000.
            dtDetail.Columns.Add("Subtotal (Rp)", typeof(decimal), "Convert(Koefisien, 'System.Decimal') * [Harga Satuan (Rp)]");
        }

        /// <summary>
        /// DropDownList limits the user to listed items. FormattingEnabled is required for the
        /// Format handlers in LoadRegions to be raised, and those handlers supply the region names.
        /// </summary>
        private ComboBox Cb(int x, int y, int w) => new ComboBox { Left = x, Top = y, Width = w, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };

        private void Build()
        {
            Text = "Generate Analisa Harga Satuan (AHS)";
            ClientSize = new Size(930, 650);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.FromArgb(15, 23, 42);
            ForeColor = Color.White;

            // AHS Info Row
            txtKode = Box(105, 18, 125);
            txtNama = Box(345, 18, 300);
            cmbSatuan = Cb(740, 18, 145);
            cmbSatuan.Items.AddRange(new object[] { "m²", "m³", "m¹", "kg", "ton", "ls", "bh", "unit", "set", "titik", "batang", "lembar", "paket" });
            AddLabel("Kode AHS:", 20, 21);
            AddLabel("Nama Pekerjaan:", 250, 21);
            AddLabel("Satuan:", 690, 21);
            Controls.AddRange(new Control[] { txtKode, txtNama, cmbSatuan });

            // Region Row
            cmbProvinsi = Cb(105, 55, 280);
            cmbKabupaten = Cb(505, 55, 300);
            AddLabel("Provinsi:", 20, 58);
            AddLabel("Kabupaten/Kota:", 400, 58);
            Controls.AddRange(new Control[] { cmbProvinsi, cmbKabupaten });

            // Template Row
            cmbTemplate = Cb(105, 92, 700);
            // The items are AhsTemplate objects and DisplayMember shows their Name. Nothing is
            // selected at first, so the grid stays empty until the user picks a template.
            foreach (var t in Templates()) cmbTemplate.Items.Add(t);
            cmbTemplate.DisplayMember = "Name";
            cmbTemplate.SelectedIndexChanged += (s, e) => ApplyTemplate();
            AddLabel("Template AHS:", 20, 95);
            Controls.Add(cmbTemplate);

            // Composition Data Grid
            var gbKomposisi = new GroupBox
            {
                Text = "Komponen AHS — koefisien dapat diedit",
                Left = 20,
                Top = 130,
                Width = 885,
                Height = 320,
                ForeColor = Color.FromArgb(148, 163, 184)
            };

            dgv = new DataGridView
            {
                Left = 12,
                Top = 25,
                Width = 860,
                Height = 280,
                DataSource = dtDetail,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                AllowUserToAddRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                BackgroundColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.Black,
                RowHeadersVisible = false
            };

            // Each committed cell change recomputes the displayed total.
            dgv.CellValueChanged += (s, e) => Hitung();
            // Commits as soon as the cell turns dirty, so CellValueChanged and with it Hitung run
            // without waiting for the user to leave the cell.
            dgv.CurrentCellDirtyStateChanged += (s, e) => 
            {
                if (dgv.IsCurrentCellDirty) dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };

            gbKomposisi.Controls.Add(dgv);
            Controls.Add(gbKomposisi);

            // Note label
            var lblNote = new Label
            {
                Text = "Harga satuan komponen diambil otomatis dari Master Material / Upah / Peralatan sesuai wilayah.",
                Left = 20,
                Top = 465,
                AutoSize = true,
                ForeColor = Color.FromArgb(148, 163, 184)
            };
            Controls.Add(lblNote);

            // Total cost
            Controls.Add(new Label { Text = "Biaya Satuan AHS Total (Rp):", Left = 545, Top = 500, AutoSize = true, Font = new Font("Segoe UI", 10f, FontStyle.Bold) });
            lblTotal = new Label { Text = "0", Left = 770, Top = 500, AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold), ForeColor = ColorTranslator.FromHtml("#34D399") };
            Controls.Add(lblTotal);

            // Save / Cancel
            btnGenerate = new Button { Text = "💾 Generate & Simpan", Left = 610, Top = 550, Width = 155, Height = 40, BackColor = ColorTranslator.FromHtml("#4F46E5"), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // Save keeps the dialog open on any failed check and sets DialogResult only on
            // success.
            btnGenerate.Click += Save;
            Controls.Add(btnGenerate);

            var btnCancel = new Button { Text = "❌ Batal", Left = 775, Top = 550, Width = 130, Height = 40, BackColor = ColorTranslator.FromHtml("#64748B"), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // Setting DialogResult closes the modal form, and ResultRow stays null.
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; };
            Controls.Add(btnCancel);

            // Attached only after every control exists. A regency change reruns ApplyTemplate,
            // which rebuilds all rows from the template, so edited coefficients and the edited job
            // name are reset to the template values.
            cmbProvinsi.SelectedIndexChanged += (s, e) => LoadKabupaten();
            cmbKabupaten.SelectedIndexChanged += (s, e) => ApplyTemplate();
        }

        private TextBox Box(int x, int y, int w) => new TextBox { Left = x, Top = y, Width = w, BackColor = Color.FromArgb(30, 41, 59), ForeColor = Color.White };

        private void AddLabel(string text, int x, int y) => Controls.Add(new Label { Text = text, Left = x, Top = y, AutoSize = true });

        /// <summary>
        /// Offers only active provinces, sorted by name. The default province is matched ignoring
        /// case, otherwise the first province is selected, and the default regency is then looked
        /// up inside the chosen province's list.
        /// </summary>
        private void LoadRegions(string? defaultProvinsi, string? defaultKabupaten)
        {
            var provinsiRows = _dtRegions.AsEnumerable()
                .Where(r => r["Level"]?.ToString() == "PROVINSI" && IsActive(r))
                .OrderBy(r => r["Name"].ToString())
                .ToList();

            foreach (var row in provinsiRows)
                cmbProvinsi.Items.Add(row);

            // The items are DataRow objects, so without these handlers the combos would show
            // DataRow.ToString() instead of the Name column.
            cmbProvinsi.Format += (s, e) => {
                if (e.ListItem is DataRow row) e.Value = row["Name"]?.ToString() ?? "";
            };

            cmbKabupaten.Format += (s, e) => {
                if (e.ListItem is DataRow row) e.Value = row["Name"]?.ToString() ?? "";
            };

            int provinsiIndex = -1;
            for (int i = 0; i < cmbProvinsi.Items.Count; i++)
            {
                var row = (DataRow)cmbProvinsi.Items[i];
                if (!string.IsNullOrWhiteSpace(defaultProvinsi) && string.Equals(row["Name"]?.ToString(), defaultProvinsi, StringComparison.OrdinalIgnoreCase))
                {
                    provinsiIndex = i;
                    break;
                }
            }

            // For example, with three provinces and no match, index 0 is selected; with no
            // provinces it stays -1.
            cmbProvinsi.SelectedIndex = provinsiIndex >= 0 ? provinsiIndex : (cmbProvinsi.Items.Count > 0 ? 0 : -1);
            // Changing SelectedIndex already runs LoadKabupaten through its handler. This direct
            // call also covers the case where the index stays -1 and no event fires.
            LoadKabupaten();

            // When the default regency is not in the list, the first regency chosen by
            // LoadKabupaten stays selected.
            if (!string.IsNullOrWhiteSpace(defaultKabupaten))
            {
                for (int i = 0; i < cmbKabupaten.Items.Count; i++)
                {
                    if (string.Equals(((DataRow)cmbKabupaten.Items[i])["Name"]?.ToString(), defaultKabupaten, StringComparison.OrdinalIgnoreCase))
                    {
                        cmbKabupaten.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears first so regencies of the previous province never remain. With no province
        /// selected it returns and leaves the list empty.
        /// </summary>
        private void LoadKabupaten()
        {
            cmbKabupaten.Items.Clear();
            if (cmbProvinsi.SelectedItem is not DataRow provinsiRow) return;
            int provinsiId = Convert.ToInt32(provinsiRow["Id"]);

            // ParentId is checked for DBNull before Convert.ToInt32, which throws
            // InvalidCastException on DBNull. Only active regencies of the selected province are
            // kept, sorted by name.
            var kabupatenRows = _dtRegions.AsEnumerable()
                .Where(r => r["Level"]?.ToString() == "KABUPATEN_KOTA" && 
                            r["ParentId"] != DBNull.Value && 
                            Convert.ToInt32(r["ParentId"]) == provinsiId && 
                            IsActive(r))
                .OrderBy(r => r["Name"].ToString())
                .ToList();

            foreach (var row in kabupatenRows)
                cmbKabupaten.Items.Add(row);

            // Selecting index 0 fires ApplyTemplate through the handler. The call after this still
            // runs when the list is empty, and the components are then priced 0.
            if (cmbKabupaten.Items.Count > 0)
                cmbKabupaten.SelectedIndex = 0;

            ApplyTemplate();
        }

        /// <summary>
        /// Numeric values convert as nonzero for true. Any failure, such as a missing column,
        /// DBNull or text other than "True" or "False", counts as active.
        /// </summary>
        private bool IsActive(DataRow r)
        {
            try { return Convert.ToBoolean(r["IsActive"]); } catch { return true; }
        }

        /// <summary>
        /// Both names are required and matched ignoring case but without trimming. IsActive is not
        /// checked. It returns null when the province or its regency is not found.
        /// </summary>
        private DataRow? FindRegion(string? provinsi, string? kabupaten)
        {
            if (string.IsNullOrWhiteSpace(provinsi) || string.IsNullOrWhiteSpace(kabupaten) || _dtRegions == null) return null;

            var provinsiRow = _dtRegions.AsEnumerable()
                .FirstOrDefault(r => r["Level"]?.ToString() == "PROVINSI" && 
                                     string.Equals(r["Name"]?.ToString(), provinsi, StringComparison.OrdinalIgnoreCase));

            if (provinsiRow == null) return null;
            int provinsiId = Convert.ToInt32(provinsiRow["Id"]);

            var kabupatenRow = _dtRegions.AsEnumerable()
                .FirstOrDefault(r => r["Level"]?.ToString() == "KABUPATEN_KOTA" && 
                                     r["ParentId"] != DBNull.Value && 
                                     Convert.ToInt32(r["ParentId"]) == provinsiId &&
                                     string.Equals(r["Name"]?.ToString(), kabupaten, StringComparison.OrdinalIgnoreCase));

            return kabupatenRow;
        }

        /// <summary>
        /// Returns without change when no template is picked. Otherwise it overwrites the job name
        /// and unit and rebuilds every row, repricing for the current region.
        /// </summary>
        private void ApplyTemplate()
        {
            if (cmbTemplate?.SelectedItem is not AhsTemplate template) return;
            txtNama.Text = template.Name;
            cmbSatuan.SelectedItem = template.Unit;
            dtDetail.Rows.Clear();

            foreach (var item in template.Components)
            {
                var row = dtDetail.NewRow();
                row["Kategori"] = item.Category;
                // A property cannot be passed by ref, so the name goes through a local.
                // LookupPrice may replace it with the master row's spelling before it is stored.
                string nama = item.Name;
                row["Harga Satuan (Rp)"] = LookupPrice(item.Category, ref nama);
                row["Nama Komponen"] = nama;
                row["Koefisien"] = item.Coefficient;
                dtDetail.Rows.Add(row);
            }

            Hitung();
        }

        /// <summary>
        /// Any category other than "Material" or "Upah", including unknown text, falls through to
        /// the equipment table.
        /// </summary>
        private DataTable? Source(string category) => category switch
        {
            "Material" => _dtMaterial,
            "Upah" => _dtUpah,
            _ => _dtPeralatan
        };

        /// <summary>
        /// Tries the three known name headers in order, then falls back to the second column. For
        /// example, a table with columns Id and Kode gives "Kode"; a single-column table gives "",
        /// and LookupPrice then returns 0.
        /// </summary>
        private string NameColumn(DataTable dt) =>
            dt.Columns.Contains("Nama Material") ? "Nama Material" :
            dt.Columns.Contains("Jenis Pekerja") ? "Jenis Pekerja" :
            dt.Columns.Contains("Nama Peralatan") ? "Nama Peralatan" :
            dt.Columns.Count > 1 ? dt.Columns[1].ColumnName : "";

        /// <summary>
        /// There is no positional fallback here: a table without one of these headers gives "", so
        /// every price from it is 0.
        /// </summary>
        private string PriceColumn(DataTable dt) =>
            dt.Columns.Contains("Harga Satuan (Rp)") ? "Harga Satuan (Rp)" :
            dt.Columns.Contains("Tarif Upah (Rp)") ? "Tarif Upah (Rp)" :
            dt.Columns.Contains("Tarif Sewa (Rp)") ? "Tarif Sewa (Rp)" : "";

        /// <summary>
        /// When a master row is found, name becomes that row's name, so the saved component
        /// names the row its price came from.
        /// </summary>
        private decimal LookupPrice(string category, ref string name)
        {
            // Without both a province and a regency chosen, every component is priced 0.
            if (cmbProvinsi?.SelectedItem is not DataRow provinsiRow || cmbKabupaten?.SelectedItem is not DataRow kabupatenRow)
                return 0;

            var dt = Source(category);
            if (dt == null || dt.Rows.Count == 0) return 0;

            string prov = provinsiRow["Name"]?.ToString() ?? "";
            string kab = kabupatenRow["Name"]?.ToString() ?? "";
            string nameCol = NameColumn(dt);
            string priceCol = PriceColumn(dt);

            if (string.IsNullOrWhiteSpace(nameCol) || string.IsNullOrWhiteSpace(priceCol)) return 0;

            // Both sides are normalized, so "Semen" in a master row matches the template's "Semen
            // 50 Kg".
            string targetName = NormalisasiNamaKomponen(name);

            // The first row in table order wins. A row whose Provinsi or Kabupaten/Kota cell is
            // blank matches any region, so a blank-region row listed before a region-specific one
            // is the one used. Only the cells are trimmed, not the selected names.
            var row = dt.AsEnumerable()
                .FirstOrDefault(r =>
                    string.Equals(NormalisasiNamaKomponen(r[nameCol]?.ToString()), targetName, StringComparison.OrdinalIgnoreCase) &&
                    (string.Equals(r["Provinsi"]?.ToString()?.Trim(), prov, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(r["Provinsi"]?.ToString())) &&
                    (string.Equals(r["Kabupaten/Kota"]?.ToString()?.Trim(), kab, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(r["Kabupaten/Kota"]?.ToString()))
                );

            if (row is null) return 0;
            name = row[nameCol]?.ToString() ?? name;
            // A decimal cell is taken as it is; text that cannot be parsed gives 0, which Save later
            // reports as a missing price.
            return ToDecimal(row[priceCol]);
        }

        /// <summary>
        /// Native numeric types convert directly. Text tries the invariant culture first and then
        /// id-ID, so "1.250,5" fails invariant parsing and becomes 1250.5 under id-ID. Null,
        /// DBNull, blank or unparsable text give 0.
        /// </summary>
        private double ToDouble(object? value)
        {
            if (value == null || value == DBNull.Value)
                return 0;

            if (value is double d) return d;
            if (value is float f) return f;
            if (value is decimal dec) return (double)dec;
            if (value is int i) return i;
            if (value is long l) return l;

            string text = value.ToString()?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            if (double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;

            if (double.TryParse(text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("id-ID"), out d))
                return d;

            return 0;
        }

        private decimal ToDecimal(object? value)
        {
            if (value == null || value == DBNull.Value)
                return decimal.Zero;

            if (value is decimal d) return d;
            if (value is double db) return (decimal)db;
            if (value is float f) return (decimal)f;
            if (value is int i) return i;
            if (value is long l) return l;

            string text = value.ToString()?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(text))
                return decimal.Zero;

            if (decimal.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;

            if (decimal.TryParse(text, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("id-ID"), out d))
                return d;

            return decimal.Zero;
        }

        /// <summary>
        /// Trims, lowercases and replaces double spaces in a single pass, so three spaces become
        /// two. Then three aliases map to the master spellings: "excavator" to "excavator pc200",
        /// and "semen" or "semen portland" to "semen 50 kg". Null becomes "".
        /// </summary>
        private string NormalisasiNamaKomponen(string name)
        {
            string value = (name ?? "").Trim().ToLowerInvariant();
            value = value.Replace("  ", " ");
            if (value == "excavator") return "excavator pc200";
            if (value == "semen") return "semen 50 kg";
            if (value == "semen portland") return "semen 50 kg";
            return value;
        }

        /// <summary>
        /// Recomputes from every row on each call rather than adjusting a running value. For
        /// example, coefficients 0.11, 0.10 and 0.20 at prices 80000, 150000 and 120000 give 8800 +
        /// 15000 + 24000 = 47800, shown as "47.800". N0 rounds to whole rupiah, so 1234567.8 shows
        /// "1.234.568".
        /// </summary>
        private void Hitung()
        {
            decimal total = 0;
            foreach (DataRow row in dtDetail.Rows)
            {
                double koef = ToDouble(row["Koefisien"]);
                decimal harga = ToDecimal(row["Harga Satuan (Rp)"]);
                total += (decimal)koef * harga;
            }
            lblTotal.Text = total.ToString("N0", new System.Globalization.CultureInfo("id-ID"));
        }

        /// <summary>
        /// Checks run in order: code and name, region, at least one row, then each row's
        /// coefficient before its price. The first failure shows a warning and returns. The total
        /// is recomputed here because the label holds only rounded text.
        /// </summary>
        private void Save(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtKode.Text) || string.IsNullOrWhiteSpace(txtNama.Text))
            {
                MessageBox.Show("Kode AHS dan Nama Pekerjaan wajib diisi.", "Generate AHS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (cmbProvinsi.SelectedItem is not DataRow provinsiRow || cmbKabupaten.SelectedItem is not DataRow kabupatenRow)
            {
                MessageBox.Show("Provinsi dan Kabupaten/Kota wajib dipilih.", "Generate AHS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (dtDetail.Rows.Count == 0)
            {
                MessageBox.Show("Komponen AHS belum tersedia.", "Generate AHS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            decimal total = 0;
            foreach (DataRow row in dtDetail.Rows)
            {
                double koef = ToDouble(row["Koefisien"]);
                decimal harga = ToDecimal(row["Harga Satuan (Rp)"]);

                // Blank or unparsable coefficients convert to 0 and are caught here as well.
                if (koef <= 0)
                {
                    MessageBox.Show("Semua koefisien harus lebih besar dari 0.", "Generate AHS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (harga <= decimal.Zero)
                {
                    MessageBox.Show($"Harga komponen '{row["Nama Komponen"]}' belum tersedia untuk wilayah terpilih.\n\nSilakan isi Master Material / Upah / Peralatan terlebih dahulu.", "Generate AHS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                total += (decimal)koef * harga;
            }

            // Only reached when every row has a positive coefficient and price. Setting OK then
            // closes the dialog.
            ResultRow = _dtAnalisa.NewRow();
            Set(ResultRow, total, provinsiRow["Name"].ToString(), kabupatenRow["Name"].ToString());
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Writes only the columns the analysis table has, so any other columns keep their
        /// defaults. The component text uses invariant "0.###", so 0.10 becomes "0.1", 0.043 stays
        /// "0.043" and 70 stays "70", giving for example "Semen 50 Kg (0.11) + Pekerja Ahli (0.1)".
        /// Satuan takes the combo's text, which is empty when no unit is selected.
        /// </summary>
        private void Set(DataRow row, decimal total, string prov, string kab)
        {
            string koefText = string.Join(" + ", dtDetail.Rows.Cast<DataRow>().Select(r => $"{r["Nama Komponen"]} ({ToDouble(r["Koefisien"]).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)})"));
            if (row.Table.Columns.Contains("Kode AHS")) row["Kode AHS"] = txtKode.Text.Trim();
            if (row.Table.Columns.Contains("Item Pekerjaan")) row["Item Pekerjaan"] = txtNama.Text.Trim();
            if (row.Table.Columns.Contains("Satuan")) row["Satuan"] = cmbSatuan.Text;
            if (row.Table.Columns.Contains("Koefisien / Komponen")) row["Koefisien / Komponen"] = koefText;
            if (row.Table.Columns.Contains("Biaya Satuan AHS (Rp)")) row["Biaya Satuan AHS (Rp)"] = total;
            if (row.Table.Columns.Contains("Provinsi")) row["Provinsi"] = prov;
            if (row.Table.Columns.Contains("Kabupaten/Kota")) row["Kabupaten/Kota"] = kab;
        }
    }
}
