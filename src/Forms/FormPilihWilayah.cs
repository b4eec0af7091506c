/*
 * Shows a modal dialog that asks for a province and a regency/city, so the names written into an
 * Excel template match the regional data. Provinces come from RegionalAhsService.GetProvinsi once,
 * while the form is built, and are stored as DataRow items. Choosing a province refills the second
 * list from GetKabupatenKota, using that province's "Id". On OK, both lists must have a selection;
 * their "Name" values are copied into ProvinsiTerpilih and KabupatenTerpilih, and the dialog
 * closes with DialogResult.OK, so callers should read those properties only after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using RABProApp.Services;

namespace RABProApp.Forms
{
    public class FormPilihWilayah : Form
    {
        private readonly Dictionary<string, DataTable> _moduleTables;
        /// <summary>
        /// Both combo boxes hold whole DataRow objects rather than strings, so each selected row's
        /// "Id" and "Name" columns stay available.
        /// </summary>
        private ComboBox _cmbProvinsi, _cmbKabupaten;
        private Button _btnOk;

        /// <summary>
        /// These are assigned only in BtnOk_Click, so they keep their default value when the dialog
        /// is cancelled.
        /// </summary>
        public string ProvinsiTerpilih { get; private set; }
        public string KabupatenTerpilih { get; private set; }

        public FormPilihWilayah(Dictionary<string, DataTable> moduleTables)
        {
            _moduleTables = moduleTables;
            Text = "Pilih Wilayah untuk Template Excel";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.FromArgb(30, 41, 59);
            ForeColor = Color.White;
            Font = new Font("Segoe UI", 9.5f);
            BuildForm();
        }

        private void BuildForm()
        {
            // This is a running vertical position; each block adds its own height, so later
            // controls and the final ClientSize are placed from it.
            int y = 15;

            Label lblInfo = new Label
            {
                Text = "Pilih Provinsi & Kabupaten/Kota untuk template ini.\nKolom \"Provinsi\" dan \"Kabupaten/Kota\" pada Excel akan\notomatis terisi sesuai pilihan Anda, sehingga saat diupload\nkembali tidak ditolak karena salah ketik nama wilayah.",
                Location = new Point(20, y),
                AutoSize = true,
                ForeColor = Color.FromArgb(203, 213, 225)
            };
            Controls.Add(lblInfo);
            // The 90 px step leaves room for the four-line auto-sized info label above.
            y += 90;

            // Provinsi
            Controls.Add(new Label { Text = "Provinsi", Location = new Point(20, y), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            _cmbProvinsi = new ComboBox { Location = new Point(170, y - 3), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White };
            _cmbProvinsi.DisplayMember = "Name";
            // The Format handler turns each DataRow item into its "Name" cell for display, or an
            // empty string when that cell is null.
            _cmbProvinsi.Format += (s, e) =>
            {
                if (e.ListItem is DataRow dr) e.Value = dr["Name"]?.ToString() ?? "";
            };
            Controls.Add(_cmbProvinsi);
            y += 45;

            // Kabupaten
            Controls.Add(new Label { Text = "Kabupaten/Kota", Location = new Point(20, y), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            _cmbKabupaten = new ComboBox { Location = new Point(170, y - 3), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White };
            _cmbKabupaten.DisplayMember = "Name";
            _cmbKabupaten.Format += (s, e) =>
            {
                if (e.ListItem is DataRow dr) e.Value = dr["Name"]?.ToString() ?? "";
            };
            Controls.Add(_cmbKabupaten);
            y += 60;

            _btnOk = new Button { Text = "✅ Buat Template", Location = new Point(170, y), Size = new Size(150, 38), BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            _btnOk.FlatAppearance.BorderSize = 0;
            _btnOk.Click += BtnOk_Click;
            Controls.Add(_btnOk);

            var btnBatal = new Button { Text = "❌ Batal", Location = new Point(330, y), Size = new Size(140, 38), BackColor = Color.FromArgb(100, 116, 139), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnBatal.FlatAppearance.BorderSize = 0;
            // DialogResult is set before Close so ShowDialog returns Cancel and the selection
            // properties stay unset.
            btnBatal.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(btnBatal);

            // The height comes from y: 15 + 90 + 45 + 60 = 210, and adding 65 gives 275, which
            // leaves room below the 38 px buttons.
            ClientSize = new Size(500, y + 65);

            // Load provinsi
            foreach (DataRow r in RegionalAhsService.GetProvinsi(_moduleTables))
                _cmbProvinsi.Items.Add(r);

            // This handler is attached after the province list is filled, and the kabupaten list
            // stays empty until a province is selected.
            _cmbProvinsi.SelectedIndexChanged += (s, e) => LoadKabupaten();
        }

        private void LoadKabupaten()
        {
            // Clearing first drops the previous list and its selection, so a kabupaten from
            // another province cannot stay selected.
            _cmbKabupaten.Items.Clear();
            if (_cmbProvinsi.SelectedItem is not DataRow prov) return;
            // The province's "Id" is passed as a string to look up its regencies and cities.
            string provId = prov["Id"].ToString()!;
            foreach (DataRow r in RegionalAhsService.GetKabupatenKota(_moduleTables, provId))
                _cmbKabupaten.Items.Add(r);
        }

        private void BtnOk_Click(object? sender, EventArgs e)
        {
            // Both combo boxes use DropDownList, so SelectedItem is either a listed DataRow or
            // null, and null on either side keeps the dialog open.
            if (_cmbProvinsi.SelectedItem is not DataRow prov || _cmbKabupaten.SelectedItem is not DataRow kab)
            {
                MessageBox.Show("Provinsi dan Kabupaten/Kota wajib dipilih.", "Validasi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only the names are returned, not the ids, and a null cell becomes an empty string.
            ProvinsiTerpilih = prov["Name"]?.ToString() ?? "";
            KabupatenTerpilih = kab["Name"]?.ToString() ?? "";
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
