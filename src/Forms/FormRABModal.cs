/*
 * A modal dialog that adds one cost line to a RAB table or edits an existing one, pricing it from
 * AHS analysis rows filtered to the project's province and regency. The constructor builds the
 * controls, binds the AHS dropdown, then loads the edit row if one was passed, and later steps
 * rely on that order. Choosing an AHS code fills the description, unit and unit price, and each
 * change of volume recomputes the total. On save, the input is validated and written to a new
 * detached row or to the edited row, which callers read through ResultRow once the dialog returns
 * OK.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;

namespace RABProApp.Forms
{
    public class FormRABModal : Form
    {
        /// <summary>
        /// Target table; a new row is created from it but never added to it here.
        /// </summary>
        private DataTable _dtRAB;
        /// <summary>
        /// Full AHS table; the dropdown is bound to a filtered copy, while the edit lookup scans
        /// this whole table.
        /// </summary>
        private DataTable _dtAHS;
        /// <summary>
        /// Null means add mode; otherwise this row is changed in place on save.
        /// </summary>
        private DataRow _editRow;
        /// <summary>
        /// Trimmed and never null, so the case-insensitive region match in PopulateDropdowns can
        /// compare it directly.
        /// </summary>
        private readonly string _provinsiProyek;
        private readonly string _kabupatenProyek;

        /// <summary>
        /// Stays null when the dialog is cancelled or closed without saving.
        /// </summary>
        public DataRow ResultRow { get; private set; }

        private ComboBox cmbDivisi;
        private ComboBox cmbAHS;
        private TextBox txtUraian;
        private TextBox txtSatuan;
        private TextBox txtHargaSatuan;
        private TextBox txtVolume;
        private TextBox txtTotalBiaya;
        private Button btnSimpan;
        private Button btnBatal;
        private IContainer components;

        // Design System Warna Gelap Tema Perusahaan
        private readonly Color ColorBackground = Color.FromArgb(15, 23, 42);     // Slate 900
        private readonly Color ColorPanel = Color.FromArgb(30, 41, 59);          // Slate 800
        private readonly Color ColorInput = Color.FromArgb(51, 65, 85);          // Slate 700
        private readonly Color ColorBorder = Color.FromArgb(71, 85, 105);        // Slate 600
        private readonly Color ColorText = Color.FromArgb(226, 232, 240);        // Slate 200
        private readonly Color ColorTextMuted = Color.FromArgb(148, 163, 184);   // Slate 400
        private readonly Color ColorPrimary = Color.FromArgb(79, 70, 229);       // Indigo 600

        /// <summary>
        /// Empty region arguments match only AHS rows whose own region fields are blank or missing.
        /// </summary>
        public FormRABModal(DataTable dtRAB, DataTable dtAHS, string provinsiProyek = "", string kabupatenProyek = "", DataRow editRow = null)
        {
            _dtRAB = dtRAB;
            _dtAHS = dtAHS;
            _provinsiProyek = provinsiProyek?.Trim() ?? "";
            _kabupatenProyek = kabupatenProyek?.Trim() ?? "";
            _editRow = editRow;

            // Must run first: PopulateDropdowns needs cmbAHS to exist, and LoadEditData writes
            // into the text boxes created here.
            InitializeCustomComponents();
            // Binding the data source can raise SelectedIndexChanged, which fills the description,
            // unit and price from the first AHS row before any edit data is loaded.
            PopulateDropdowns();

            if (_editRow != null)
            {
                // Runs after binding, so its values overwrite those filled from the first AHS row,
                // and its SelectedValue can match the bound codes.
                LoadEditData();
            }
        }

        private void InitializeCustomComponents()
        {
            // Reads _editRow, which the constructor assigns before calling this method.
            this.Text = _editRow == null ? "Tambah Item RAB" : "Edit Item RAB";
            this.Size = new Size(460, 590);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.BackColor = ColorBackground;
            this.ForeColor = ColorText;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular, GraphicsUnit.Point);

            // Judul Form
            Label lblTitle = new Label
            {
                Text = _editRow == null ? "Tambah Item RAB" : "Edit Item RAB",
                Left = 20,
                Top = 15,
                Width = 400,
                Height = 30,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent
            };

            // Pilihan Nama Divisi
            Label lblDivisi = CreateLabel("Nama Divisi Pekerjaan:", 20, 55);
            // DropDown style lets the user type a division that is not in the list; saving only
            // checks that the text is not blank.
            cmbDivisi = new ComboBox
            {
                Left = 20,
                Top = 77,
                Width = 400,
                Height = 32,
                DropDownStyle = ComboBoxStyle.DropDown,
                BackColor = ColorInput,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            cmbDivisi.Items.AddRange(new string[] {
                "PEKERJAAN PERSIAPAN",
                "PEKERJAAN STRUKTUR",
                "PEKERJAAN ARSITEKTUR",
                "PEKERJAAN MEKANIKAL & ELEKTRIKAL",
                "PEKERJAAN FINISHING"
            });

            // Label & TextBox untuk Wilayah Proyek
            Label lblProyekLoc = CreateLabel("Wilayah Proyek (Otomatis):", 20, 120);
            TextBox txtProyekLoc = CreateTextBox(20, 142, 400, true);
            // With province "Jawa Barat" and a blank regency this shows just "Jawa Barat"; with
            // both it shows "Jawa Barat → Bandung".
            txtProyekLoc.Text = string.IsNullOrWhiteSpace(_kabupatenProyek) ? _provinsiProyek : $"{_provinsiProyek} → {_kabupatenProyek}";
            txtProyekLoc.ForeColor = Color.FromArgb(203, 213, 225);
            txtProyekLoc.BackColor = ColorBorder;

            // Pilihan Kode AHS (Filter Otomatis Provinsi & Kabupaten/Kota)
            Label lblAHS = CreateLabel("Pilih Kode AHS (sesuai wilayah):", 20, 185);
            // DropDownList style restricts input to codes from the bound table, so the description
            // can only come from an AHS row.
            cmbAHS = new ComboBox
            {
                Left = 20,
                Top = 207,
                Width = 400,
                Height = 32,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = ColorInput,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };

            // Uraian Pekerjaan
            Label lblUraian = CreateLabel("Uraian Pekerjaan (Otomatis AHS):", 20, 250);
            // Read-only, so a description reaches the RAB only through an AHS selection or from
            // the edit row.
            txtUraian = CreateTextBox(20, 272, 400, true);

            // Satuan & Harga Satuan
            Label lblSatuan = CreateLabel("Satuan AHS:", 20, 315);
            txtSatuan = CreateTextBox(20, 337, 190, true);

            Label lblHarga = CreateLabel("Harga Satuan AHS (Rp):", 230, 315);
            // Holds the price formatted with N0, and HitungTotal and BtnSimpan_Click parse this
            // text back, so the stored price is the rounded whole number shown.
            txtHargaSatuan = CreateTextBox(230, 337, 190, true);
            txtHargaSatuan.TextAlign = HorizontalAlignment.Right;

            // Volume
            Label lblVol = CreateLabel("Jumlah Volume Pekerjaan:", 20, 380);
            // The only editable numeric input; it starts at "1" so a freshly picked AHS item
            // totals its unit price.
            txtVolume = CreateTextBox(20, 402, 190, false);
            txtVolume.Text = "1";
            txtVolume.TextAlign = HorizontalAlignment.Right;

            // Total Biaya
            Label lblTotal = CreateLabel("Total Biaya (Rp):", 230, 380);
            txtTotalBiaya = CreateTextBox(230, 402, 190, true);
            txtTotalBiaya.TextAlign = HorizontalAlignment.Right;

            // Pemisah
            Panel panelSeparator = new Panel
            {
                Left = 20,
                Top = 455,
                Width = 400,
                Height = 1,
                BackColor = ColorBorder
            };

            // Tombol Simpan
            btnSimpan = new Button
            {
                Text = "💾  Simpan ke RAB",
                Left = 95,
                Top = 480,
                Width = 145,
                Height = 40,
                BackColor = ColorPrimary,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.None
            };
            btnSimpan.FlatAppearance.BorderSize = 0;
            btnSimpan.MouseEnter += (s, e) => btnSimpan.BackColor = Color.FromArgb(99, 102, 241); // Indigo 500 on hover
            btnSimpan.MouseLeave += (s, e) => btnSimpan.BackColor = ColorPrimary;

            // Tombol Batal
            btnBatal = new Button
            {
                Text = "✕  Batal",
                Left = 250,
                Top = 480,
                Width = 115,
                Height = 40,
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

            // Events
            cmbAHS.SelectedIndexChanged += CmbAHS_SelectedIndexChanged;
            // Each keystroke recomputes the total; text that does not parse counts as 0.
            txtVolume.TextChanged += (s, e) => HitungTotal();
            btnSimpan.Click += BtnSimpan_Click;

            // Tambahkan kontrol
            this.Controls.Add(lblTitle);
            this.Controls.Add(lblDivisi);
            this.Controls.Add(cmbDivisi);
            this.Controls.Add(lblProyekLoc);
            this.Controls.Add(txtProyekLoc);
            this.Controls.Add(lblAHS);
            this.Controls.Add(cmbAHS);
            this.Controls.Add(lblUraian);
            this.Controls.Add(txtUraian);
            this.Controls.Add(lblSatuan);
            this.Controls.Add(txtSatuan);
            this.Controls.Add(lblHarga);
            this.Controls.Add(txtHargaSatuan);
            this.Controls.Add(lblVol);
            this.Controls.Add(txtVolume);
            this.Controls.Add(lblTotal);
            this.Controls.Add(txtTotalBiaya);
            this.Controls.Add(panelSeparator);
            this.Controls.Add(btnSimpan);
            this.Controls.Add(btnBatal);

            // Enter runs the same validated save as a click; Escape maps to Batal.
            this.AcceptButton = btnSimpan;
            this.CancelButton = btnBatal;
        }

        private Label CreateLabel(string text, int left, int top)
        {
            return new Label
            {
                Text = text,
                Left = left,
                Top = top,
                AutoSize = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = ColorText,
                BackColor = Color.Transparent
            };
        }

        private TextBox CreateTextBox(int left, int top, int width, bool readOnly)
        {
            return new TextBox
            {
                Left = left,
                Top = top,
                Width = width,
                Height = 30,
                ReadOnly = readOnly,
                BackColor = ColorInput,
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular)
            };
        }

        /// <summary>
        /// Keeps AHS rows whose province and regency each match the project, ignoring case and
        /// trimmed whitespace, and treats a blank value or a missing column as a wildcard. For
        /// project "Jawa Barat"/"Bandung", a row "jawa barat"/"" matches, but a row "Jawa
        /// Barat"/"Bogor" does not.
        /// </summary>
        private void PopulateDropdowns()
        {
            // Muat Dropdown Daftar AHS secara otomatis menyaring SEMUA data analisa AHS sesuai 'Provinsi' & 'Kabupaten/Kota' secara presisi
            if (_dtAHS != null && cmbAHS != null)
            {
                // Filter otomatis semua baris Analisa AHS yang sesuai dengan Provinsi dan Kabupaten/Kota proyek aktif
                var filteredRows = _dtAHS.AsEnumerable()
                    .Where(r => {
                        string pAHS = r.Table.Columns.Contains("Provinsi") ? (r["Provinsi"]?.ToString()?.Trim() ?? "") : "";
                        string kAHS = r.Table.Columns.Contains("Kabupaten/Kota") ? (r["Kabupaten/Kota"]?.ToString()?.Trim() ?? "") : "";
                        
                        // Khusus AHS nasional yang dikosongkan wilayahnya, tampilkan di semua wilayah sebagai referensi dasar
                        bool matchP = string.IsNullOrWhiteSpace(pAHS) || pAHS.Equals(_provinsiProyek, StringComparison.OrdinalIgnoreCase);
                        bool matchK = string.IsNullOrWhiteSpace(kAHS) || kAHS.Equals(_kabupatenProyek, StringComparison.OrdinalIgnoreCase);
                        
                        // Both conditions must hold; a row that is blank in both fields appears
                        // for every project.
                        return matchP && matchK;
                    })
                    .ToList();

                if (filteredRows.Count == 0)
                {
                    // Clears the binding so no stale codes remain; the message appears during
                    // construction, before the dialog is shown.
                    cmbAHS.DataSource = null;
                    MessageBox.Show(
                        $"Belum ada AHS untuk wilayah:\n{_provinsiProyek} → {_kabupatenProyek}.\n\n" +
                        $"Silakan tambahkan/import data Analisa AHS untuk wilayah tersebut.",
                        "AHS Sesuai Wilayah",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    // Binds to a new table copied from the matches, so later changes to _dtAHS are
                    // not reflected in the list.
                    var filteredTable = filteredRows.CopyToDataTable();
                    cmbAHS.DataSource = filteredTable;
                    cmbAHS.DisplayMember = "Kode AHS";
                    cmbAHS.ValueMember = "Kode AHS";
                }
            }
        }

        /// <summary>
        /// Copies the chosen AHS row's fields into the read-only boxes and recomputes the total.
        /// </summary>
        private void CmbAHS_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbAHS.SelectedItem is DataRowView drv)
            {
                txtUraian.Text = drv["Item Pekerjaan"]?.ToString();
                txtSatuan.Text = drv["Satuan"]?.ToString();
                
                decimal harga = 0;
                // A missing or DBNull cost gives an empty string, which fails to parse and leaves
                // the price at 0.
                decimal.TryParse(drv["Biaya Satuan AHS (Rp)"]?.ToString(), out harga);
                txtHargaSatuan.Text = harga.ToString("N0");
                HitungTotal();
            }
        }

        /// <summary>
        /// Total = volume × displayed unit price, both parsed with the current culture, which
        /// accepts the thousands separators N0 adds. Example: volume 2.5 and price "1,250,000" give
        /// "3,125,000". If either value fails to parse, the total is 0.
        /// </summary>
        private void HitungTotal()
        {
            decimal vol = 0;
            decimal harga = 0;
            decimal.TryParse(txtVolume.Text, out vol);
            decimal.TryParse(txtHargaSatuan.Text, out harga);
            txtTotalBiaya.Text = (vol * harga).ToString("N0");
        }

        /// <summary>
        /// Fills the fields from the existing RAB row, then tries to select the AHS code whose item
        /// text equals the row's description.
        /// </summary>
        private void LoadEditData()
        {
            if (_editRow != null)
            {
                if (_editRow.Table.Columns.Contains("Divisi"))
                {
                    cmbDivisi.Text = _editRow["Divisi"]?.ToString();
                }
                txtUraian.Text = _editRow["Uraian Pekerjaan"]?.ToString();
                txtSatuan.Text = _editRow["Satuan"]?.ToString();
                
                decimal vol = 0, harga = 0;
                decimal.TryParse(_editRow["Volume"]?.ToString(), out vol);
                decimal.TryParse(_editRow["Harga Satuan (Rp)"]?.ToString(), out harga);
                
                // Uses no format string, so a fractional volume such as 2.5 is kept; setting the
                // text also triggers HitungTotal through TextChanged.
                txtVolume.Text = vol.ToString();
                txtHargaSatuan.Text = harga.ToString("N0");
                HitungTotal();

                // Pilih di dropdown AHS
                if (_dtAHS != null && _dtAHS.Columns.Contains("Item Pekerjaan") && _dtAHS.Columns.Contains("Kode AHS"))
                {
                    string uraian = _editRow["Uraian Pekerjaan"]?.ToString();
                    // The first AHS row with the same description wins; if none match, the
                    // selection stays as binding left it.
                    foreach (DataRow row in _dtAHS.Rows)
                    {
                        if (row["Item Pekerjaan"]?.ToString() == uraian)
                        {
                            // If this changes the selected index, the handler refills the
                            // description, unit and price from that AHS row, replacing the values
                            // loaded from the edit row.
                            cmbAHS.SelectedValue = row["Kode AHS"]?.ToString();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks division, description and volume in that order, focusing the first failing field
        /// and returning without closing. Only when all three pass does it write the row and close
        /// with OK.
        /// </summary>
        private void BtnSimpan_Click(object sender, EventArgs e)
        {
            decimal vol = 0, harga = 0;
            decimal.TryParse(txtVolume.Text, out vol);
            decimal.TryParse(txtHargaSatuan.Text, out harga);

            if (string.IsNullOrWhiteSpace(cmbDivisi.Text))
            {
                MessageBox.Show("Nama Divisi Pekerjaan belum dipilih.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbDivisi.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtUraian.Text))
            {
                MessageBox.Show("Pilih Kode AHS terlebih dahulu.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cmbAHS.Focus();
                return;
            }
            // A volume that failed to parse is 0 here, so empty or non-numeric input is rejected
            // as well.
            if (vol <= 0)
            {
                MessageBox.Show("Volume pekerjaan harus lebih besar dari 0.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtVolume.Focus();
                return;
            }

            if (_editRow == null)
            {
                // Tambah Baru
                ResultRow = _dtRAB.NewRow();
                // Numbers the row by the current row count, so a table with 4 rows yields "5";
                // this does not renumber existing rows.
                ResultRow["No"] = (_dtRAB.Rows.Count + 1).ToString();
                if (_dtRAB.Columns.Contains("Divisi")) ResultRow["Divisi"] = cmbDivisi.Text;
                ResultRow["Uraian Pekerjaan"] = txtUraian.Text;
                // Stored as a decimal; the price below is the rounded value shown in the dialog.
                ResultRow["Volume"] = vol;
                ResultRow["Satuan"] = txtSatuan.Text;
                ResultRow["Harga Satuan (Rp)"] = harga;
            }
            else
            {
                // Edit
                _editRow.BeginEdit();
                if (_dtRAB.Columns.Contains("Divisi")) _editRow["Divisi"] = cmbDivisi.Text;
                _editRow["Uraian Pekerjaan"] = txtUraian.Text;
                _editRow["Volume"] = vol;
                _editRow["Satuan"] = txtSatuan.Text;
                _editRow["Harga Satuan (Rp)"] = harga;
                _editRow.EndEdit();
                ResultRow = _editRow;
            }

            // Setting OK before Close lets ShowDialog callers tell a save from a cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Disposes the container field when it was created, then lets the base Form dispose the
        /// controls it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "FormRABModal";
        }
    }
}
