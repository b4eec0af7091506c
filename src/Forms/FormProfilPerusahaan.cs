/*
 * A modal dialog that edits one company profile DataRow in place: company name, address, phone,
 * email, a logo kept as raw bytes, and the names and job titles of the document drafter and
 * approver. The constructor builds the controls and then copies the row's columns into them. The
 * logo lives in _logoBytes, which loading, picking, clearing and saving all read or replace. Only
 * a successful Save writes every column back and returns OK; Cancel returns without touching the
 * row. The row must contain every column named in IsiFormDariData and BtnSimpan_Click, including
 * "Logo".
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace RABProApp.Forms
{
    public class FormProfilPerusahaan : Form
    {
        /// <summary>
        /// The caller's row is edited directly, so after an OK result the caller reads the new
        /// values from the same row it passed in.
        /// </summary>
        private readonly DataRow _row;

        /// <summary>
        /// Shared palette: WarnaInput fills the inputs and logo box, WarnaAksen the primary
        /// buttons, WarnaAbu the secondary ones.
        /// </summary>
        private static readonly Color WarnaLatar   = Color.FromArgb(30, 41, 59);
        private static readonly Color WarnaInput   = Color.FromArgb(51, 65, 85);
        private static readonly Color WarnaLabel   = Color.FromArgb(203, 213, 225);
        private static readonly Color WarnaAksen   = Color.FromArgb(79, 70, 229);
        private static readonly Color WarnaAbu     = Color.FromArgb(100, 116, 139);

        private TextBox txtNamaPerusahaan, txtAlamat, txtTelepon, txtEmail;
        private PictureBox picLogo;
        /// <summary>
        /// The logo as raw file bytes, null meaning no logo; this array, not the picture box image,
        /// is what Save writes to the row.
        /// </summary>
        private byte[] _logoBytes;

        // Penanggung Jawab Dokumen
        private TextBox txtNamaDrafter, txtJabatanDrafter;
        private TextBox txtNamaPenyetuju, txtJabatanPenyetuju;

        /// <summary>
        /// Stays null unless InitializeComponent runs, which is why Dispose checks it before use.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// BuildForm must run before IsiFormDariData, because filling writes into text boxes that
        /// only exist once BuildForm has created them.
        /// </summary>
        public FormProfilPerusahaan(DataRow row)
        {
            _row = row;
            Text = "Profil Perusahaan";
            Size = new Size(600, 650);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = WarnaLatar;
            ForeColor = Color.White;
            Font = new Font("Segoe UI", 9.5f);
            BuildForm();
            IsiFormDariData();
        }

        private void BuildForm()
        {
            Label lblJudul = new Label
            {
                Text = "🏢 Profil Perusahaan",
                Location = new Point(20, 15),
                AutoSize = true,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.White
            };
            Controls.Add(lblJudul);

            // ── Identitas perusahaan ──
            txtNamaPerusahaan = TambahField("Nama Perusahaan", 60, 20, 530);

            Controls.Add(BuatLabel("Alamat", 110, 20));
            // Built by hand because it is multiline and 50 pixels tall; y 133 keeps the same
            // 23-pixel gap below its label at 110.
            txtAlamat = new TextBox
            {
                Location = new Point(20, 133), Width = 530, Height = 50,
                Multiline = true, BackColor = WarnaInput,
                ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle
            };
            Controls.Add(txtAlamat);

            // Two 250-wide fields at x 20 and x 300 span 20 to 270 and 300 to 550, so the pair
            // ends at the same edge as the 530-wide fields above.
            txtTelepon = TambahField("Telepon", 195, 20, 250);
            txtEmail = TambahField("Email", 195, 300, 250);

            // ── Logo ──
            Controls.Add(BuatLabel("Logo Perusahaan", 245, 20));

            picLogo = new PictureBox
            {
                Location = new Point(20, 268),
                Size = new Size(150, 100),
                BackColor = WarnaInput,
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            Controls.Add(picLogo);

            Button btnPilihLogo = new Button
            {
                Text = "🖼 Pilih Logo...",
                Location = new Point(185, 268),
                Size = new Size(150, 35),
                BackColor = WarnaAksen, ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
            };
            btnPilihLogo.FlatAppearance.BorderSize = 0;
            btnPilihLogo.Click += BtnPilihLogo_Click;
            Controls.Add(btnPilihLogo);

            Button btnHapusLogo = new Button
            {
                Text = "🗑 Hapus Logo",
                Location = new Point(185, 310),
                Size = new Size(150, 30),
                BackColor = WarnaAbu, ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
            };
            btnHapusLogo.FlatAppearance.BorderSize = 0;
            // Clearing sets the bytes to null and redisplays, which disposes the shown image and
            // blanks the box; a later Save then stores DBNull.
            btnHapusLogo.Click += (s, e) => { _logoBytes = null; TampilkanLogo(); };
            Controls.Add(btnHapusLogo);

            // ── Penanggung Jawab Dokumen ──
            Label lblPJSection = new Label
            {
                Text = "Penanggung Jawab Dokumen (untuk laporan)",
                Location = new Point(20, 390), AutoSize = true,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(129, 140, 248)
            };
            Controls.Add(lblPJSection);

            // Drafter
            txtNamaDrafter = TambahField("Nama Drafter / Pembuat", 425, 20, 250);
            txtJabatanDrafter = TambahField("Jabatan Drafter",          425, 300, 250);

            // Penyetuju
            txtNamaPenyetuju = TambahField("Nama Penyetuju",   480, 20, 250);
            txtJabatanPenyetuju = TambahField("Jabatan Penyetuju", 480, 300, 250);

            // ── Tombol Simpan / Batal ──
            Button btnSimpan = new Button
            {
                Text = "💾 Simpan",
                Location = new Point(300, 550), Size = new Size(120, 38),
                BackColor = WarnaAksen, ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
            };
            btnSimpan.FlatAppearance.BorderSize = 0;
            btnSimpan.Click += BtnSimpan_Click;
            Controls.Add(btnSimpan);

            Button btnBatal = new Button
            {
                Text = "❌ Batal",
                Location = new Point(430, 550), Size = new Size(120, 38),
                BackColor = WarnaAbu, ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
            };
            btnBatal.FlatAppearance.BorderSize = 0;
            // Setting DialogResult closes the modal dialog; nothing has been written to the row,
            // so it keeps its loaded values.
            btnBatal.Click += (s, e) => { DialogResult = DialogResult.Cancel; };
            Controls.Add(btnBatal);
        }

        /// <summary>
        /// Takes y before x, the reverse of Point, and every caller passes its arguments in that
        /// order.
        /// </summary>
        private Label BuatLabel(string teks, int y, int x)
        {
            return new Label
            {
                Text      = teks,
                Location  = new Point(x, y),
                AutoSize  = true,
                Font      = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = WarnaLabel
            };
        }

        /// <summary>
        /// Adds both the label and the text box to the form and returns the box so the caller can
        /// keep a field reference for loading and saving.
        /// </summary>
        private TextBox TambahField(string label, int y, int x, int width)
        {
            Controls.Add(BuatLabel(label, y, x));
            var txt = new TextBox
            {
                Location    = new Point(x, y + 23),
                Width       = width,
                BackColor   = WarnaInput,
                ForeColor   = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            Controls.Add(txt);
            return txt;
        }

        private void IsiFormDariData()
        {
            txtNamaPerusahaan.Text = AmbilTeks("Nama Perusahaan");
            txtAlamat.Text = AmbilTeks("Alamat");
            txtTelepon.Text = AmbilTeks("Telepon");
            txtEmail.Text = AmbilTeks("Email");

            // Penanggung Jawab Dokumen
            txtNamaDrafter.Text = AmbilTeks("Nama Drafter");
            txtJabatanDrafter.Text = AmbilTeks("Jabatan Drafter");
            txtNamaPenyetuju.Text = AmbilTeks("Nama Penyetuju");
            txtJabatanPenyetuju.Text = AmbilTeks("Jabatan Penyetuju");

            // The logo is loaded only when the column holds a value; the cast expects that value
            // to be a byte array.
            if (_row["Logo"] != DBNull.Value && _row["Logo"] != null)
            {
                _logoBytes = (byte[])_row["Logo"];
                TampilkanLogo();
            }
        }

        private string AmbilTeks(string namaKolom)
        {
            // DBNull and null both become an empty string, so a Telepon column holding DBNull
            // shows as an empty box; any other value goes through ToString.
            return _row[namaKolom] == DBNull.Value || _row[namaKolom] == null ? "" : _row[namaKolom].ToString();
        }

        private void TampilkanLogo()
        {
            // The image shown before is released; the picture box never disposes it.
            picLogo.Image?.Dispose();
            // An empty array is treated like null and shows no image, though Save stores an empty
            // array as it is and not as DBNull.
            if (_logoBytes == null || _logoBytes.Length == 0)
            {
                picLogo.Image = null;
                return;
            }
            // This is the only place logo bytes are decoded; bytes that are no image throw
            // ArgumentException. The stream stays open, because GDI+ reads the image from it
            // for as long as the image lives. Oversized files are rejected earlier.
            picLogo.Image = Image.FromStream(new System.IO.MemoryStream(_logoBytes));
        }

        private void BtnPilihLogo_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Title = "Pilih Logo Perusahaan", Filter = "Gambar (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp" })
            {
                // Cancelling the file dialog leaves the bytes and the shown image unchanged.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var bytes = System.IO.File.ReadAllBytes(dlg.FileName);
                // The limit is 2 × 1024 × 1024 = 2,097,152 bytes, checked after the whole file is
                // read and before any decoding; a file of exactly that size is accepted.
                if (bytes.Length > 2 * 1024 * 1024)
                {
                    MessageBox.Show("Ukuran logo terlalu besar. Maksimal 2 MB.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // A file that is no image is refused with a message, and the previous logo stays.
                var logoLama = _logoBytes;
                _logoBytes = bytes;
                try { TampilkanLogo(); }
                catch (ArgumentException)
                {
                    // The failed TampilkanLogo call has already disposed the previous image, so
                    // the old bytes must be decoded again to refill the box.
                    _logoBytes = logoLama;
                    TampilkanLogo();
                    MessageBox.Show("File yang dipilih bukan gambar yang valid.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void BtnSimpan_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name stops the save before any column is written, and the
            // dialog stays open.
            if (string.IsNullOrWhiteSpace(txtNamaPerusahaan.Text))
            {
                MessageBox.Show("Nama Perusahaan wajib diisi.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Every text value is trimmed before it is stored, so "  PT Maju " is saved as "PT
            // Maju".
            _row["Nama Perusahaan"] = txtNamaPerusahaan.Text.Trim();
            _row["Alamat"] = txtAlamat.Text.Trim();
            _row["Telepon"] = txtTelepon.Text.Trim();
            _row["Email"] = txtEmail.Text.Trim();
            _row["Nama Drafter"] = txtNamaDrafter.Text.Trim();
            _row["Jabatan Drafter"] = txtJabatanDrafter.Text.Trim();
            _row["Nama Penyetuju"] = txtNamaPenyetuju.Text.Trim();
            _row["Jabatan Penyetuju"] = txtJabatanPenyetuju.Text.Trim();
            // A missing logo is stored as DBNull; the cast to object lets both branches of the
            // conditional share one type.
            _row["Logo"] = _logoBytes == null ? (object)DBNull.Value : _logoBytes;

            // Setting OK closes the modal dialog only after all nine columns have been written.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Only the components container is disposed here; the form's child controls are disposed
        /// by the base Form.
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
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "FormProfilPerusahaan";
        }
    }
}
