/*
 * Drives the main window's navigation and master toolbar, and renders the company profile card.
 * ShowDashboard and SwitchMenu store the current menu code in _activeMenu, reset every sidebar
 * button to the idle style, highlight the chosen one, and then show or hide panels and toolbar
 * buttons to suit that code. Toolbar extras (Excel template and upload buttons, the region filter
 * combos) are created on the first SwitchMenu that needs them and are reused on later calls. A
 * change of province refills the regency/city list and reloads the grid. The profile card and its
 * edit dialog both work on row 0 of the PROFIL table, and the data is saved to disk after the
 * dialog is confirmed.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RABProApp.Services;

namespace RABProApp.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Segarkan tampilan ringkasan profil (kartu di halaman Dasboard) dari
    /// baris data PROFIL — dipakai setelah membuka dialog Edit Profil.
    /// </summary>
    private void RefreshProfilSummary()
    {
        // Only the first PROFIL row is read, so the table must hold at least one row or this
        // indexer throws.
        DataRow row = _moduleTables["PROFIL"].Rows[0];
        // Treats both DBNull and null as an empty string, so every label below gets text and never
        // an exception from a blank cell.
        string Get(string kolom) => row[kolom] == DBNull.Value || row[kolom] == null ? "" : row[kolom].ToString()!;

        string namaPerusahaan = Get("Nama Perusahaan");
        lblProfilNama!.Text = string.IsNullOrWhiteSpace(namaPerusahaan) ? "(Nama perusahaan belum diisi)" : namaPerusahaan;
        lblProfilAlamat!.Text = "📍 " + Get("Alamat");
        lblProfilTelepon!.Text = "☎ " + Get("Telepon");
        lblProfilEmail!.Text = "✉ " + Get("Email");

        string namaDrafter = Get("Nama Drafter"), jabDrafter = Get("Jabatan Drafter");
        // A name N with position J shows as "Drafter / Pembuat : N (J)". A blank name shows "-"
        // even when the position is filled, and a name without a position shows "N ()".
        lblProfilDrafter!.Text = "Drafter / Pembuat : " + (string.IsNullOrWhiteSpace(namaDrafter) ? "-" : $"{namaDrafter} ({jabDrafter})");

        string namaPenyetuju = Get("Nama Penyetuju"), jabPenyetuju = Get("Jabatan Penyetuju");
        lblProfilPenyetuju!.Text = "Penyetuju : " + (string.IsNullOrWhiteSpace(namaPenyetuju) ? "-" : $"{namaPenyetuju} ({jabPenyetuju})");

        // A non-null Logo cell must hold a byte array, or the cast throws. The logo shown before
        // is released, and the new one keeps its stream open, as GDI+ reads from it later.
        picProfilLogo!.Image?.Dispose();
        if (row["Logo"] != DBNull.Value && row["Logo"] != null)
        {
            picProfilLogo!.Image = Image.FromStream(new MemoryStream((byte[])row["Logo"]));
        }
        else
        {
            picProfilLogo!.Image = null;
        }
    }

    /// <summary>
    /// Manajemen profil perusahaan dipulihkan ke form edit tunggal berupa dialog
    /// (Logo, Nama, Alamat, Telepon, Email + Drafter + Penyetuju sekaligus).
    /// </summary>
    private void BukaFormEditProfil()
    {
        // The dialog gets row 0 itself. Save, card refresh and message all run only on OK, so
        // Cancel leaves disk and card untouched.
        DataRow targetRow = _moduleTables["PROFIL"].Rows[0];
        using FormProfilPerusahaan formProfil = new(targetRow);
        if (formProfil.ShowDialog(this) == DialogResult.OK)
        {
            // Saving comes first, so if SaveDataToDisk throws, the card refresh and the success
            // message are both skipped.
            SaveDataToDisk();
            RefreshProfilSummary();
            MessageBox.Show("Profil perusahaan berhasil disimpan.", "Profil Perusahaan", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Menampilkan dasbor ringkasan awal aplikasi.
    /// </summary>
    private void ShowDashboard()
    {
        // "DASHBOARD" matches none of the codes SwitchMenu tests, so no toolbar rule treats this
        // state as a module page.
        _activeMenu = "DASHBOARD";
        lblActiveModule!.Text = "🏠 Dashboard";
        lblGrandTotal!.Text = "RAB Pro Enterprise";

        // Resets every Button in the sidebar to the idle colours and regular font, including the
        // account and logout buttons added by BuildUserSessionUI, before the dashboard button is
        // highlighted.
        foreach (Control ctrl in panelSidebar!.Controls)
        {
            if (ctrl is Button btn)
            {
                btn.BackColor = Color.FromArgb(30, 41, 59);
                btn.ForeColor = Color.FromArgb(203, 213, 225);
                btn.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);
            }
        }

        _activeButton = btnNavDashboard;
        btnNavDashboard!.BackColor = Color.FromArgb(79, 70, 229);
        btnNavDashboard.ForeColor = Color.White;
        btnNavDashboard.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);

        dgvMaster!.Visible = false;
        panelAction!.Visible = false;
        panelDynamicInput!.Visible = false;
        panelProfil!.Visible = false;
        panelDashboard!.Visible = true;
        // panelProyekAktif is nullable here, unlike the panels above, so it is hidden only when it
        // exists.
        if (panelProyekAktif != null) panelProyekAktif.Visible = false;
        RefreshDashboard();
    }

    /// <summary>
    /// menuCode drives every visibility rule below. A null clickedButton leaves all sidebar buttons
    /// idle and keeps the previous _activeButton.
    /// </summary>
    private void SwitchMenu(string menuCode, string titleText, Button? clickedButton)
    {
        _activeMenu = menuCode;
        lblActiveModule!.Text = titleText;

        foreach (Control ctrl in panelSidebar!.Controls)
        {
            if (ctrl is Button btn)
            {
                btn.BackColor = Color.FromArgb(30, 41, 59);
                btn.ForeColor = Color.FromArgb(203, 213, 225);
                btn.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);
            }
        }

        if (clickedButton != null)
        {
            _activeButton = clickedButton;
            clickedButton.BackColor = Color.FromArgb(79, 70, 229);
            clickedButton.ForeColor = Color.White;
            clickedButton.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        }

        // The add button is relabelled per module. For example, "JADWAL" shows "🔄 Sinkronkan dari
        // BOQ", any unlisted code shows "➕ Tambah", and "LAPORAN" hides it.
        if (btnTambah != null)
        {
            if (_activeMenu == "BOQ")
            {
                btnTambah.Text = "⚡ Generate BOQ";
                btnTambah.Visible = true;
            }
            else if (_activeMenu == "JADWAL")
            {
                btnTambah.Text = "🔄 Sinkronkan dari BOQ";
                btnTambah.Visible = true;
            }
            else if (_activeMenu == "ANALISA")
            {
                btnTambah.Text = "➕ AHS Manual";
                btnTambah.Visible = true;
            }
            else if (_activeMenu == "RAB")
            {
                btnTambah.Text = "➕ RAB Manual";
                btnTambah.Visible = true;
            }
            else
            {
                btnTambah.Text = "➕ Tambah";
                btnTambah.Visible = _activeMenu != "LAPORAN";
            }
        }

        // On the first switch these buttons may not exist yet, hence the null guards. Their
        // visibility is set again after BuatTombolAHS runs.
        if (btnGenerateAHS != null) btnGenerateAHS.Visible = _activeMenu == "ANALISA";
        if (btnUploadAHS != null) btnUploadAHS.Visible = _activeMenu == "ANALISA";
        if (btnTemplateAHS != null) btnTemplateAHS.Visible = _activeMenu == "ANALISA";
        if (btnGenerateRAB != null) btnGenerateRAB.Visible = _activeMenu == "RAB";
        if (_activeMenu == "RAB") AturLayoutTombolRAB();

        // Edit is hidden on BOQ and LAPORAN, and Delete is hidden on JADWAL and LAPORAN. Every
        // other module shows both.
        if (btnEdit != null) btnEdit.Visible = _activeMenu != "BOQ" && _activeMenu != "LAPORAN";
        if (btnHapus != null) btnHapus.Visible = _activeMenu != "JADWAL" && _activeMenu != "LAPORAN";

        // On JADWAL the export button opens the S-curve view instead of print/export, judging by
        // its label.
        if (btnExport != null)
            btnExport.Text = _activeMenu == "JADWAL" ? "📈 Lihat Kurva-S" : "📄 Cetak / Export";

        panelDashboard!.Visible = false;
        panelProfil!.Visible = false;
        dgvMaster!.Visible = true;
        panelAction!.Visible = true;
        panelDynamicInput!.Visible = true;

        // Each Buat… helper returns at once when its buttons already exist, so calling it on every
        // switch adds no duplicates. The null-forgiving accesses that follow depend on the buttons
        // existing after the call.
        BuatTombolExcelMaterial();
        bool isMaterial = _activeMenu == "MATERIAL";
        btnTemplateMaterial!.Visible = isMaterial;
        btnUploadMaterial!.Visible = isMaterial;

        BuatTombolExcelUpah();
        bool isUpah = _activeMenu == "UPAH";
        btnTemplateUpah!.Visible = isUpah;
        btnUploadUpah!.Visible = isUpah;

        BuatTombolExcelPeralatan();
        bool isAlat = _activeMenu == "ALAT";
        btnTemplatePeralatan!.Visible = isAlat;
        btnUploadPeralatan!.Visible = isAlat;

        BuatTombolAHS();
        bool isAnalisa = _activeMenu == "ANALISA";
        btnGenerateAHS!.Visible = isAnalisa;
        btnUploadAHS!.Visible = isAnalisa;
        btnTemplateAHS!.Visible = isAnalisa;
        panelAction.Height = isAnalisa ? 84 : 50;

        // === FILTER LOKASI (KABUPATEN/KOTA DAN PROVINSI) ===
        BuatFilterLokasiMaster();
        // Only MATERIAL, UPAH, ALAT and ANALISA count as catalog pages with the region filter.
        bool isCatalogPage = isMaterial || isUpah || isAlat || isAnalisa;
        lblFilterLokasi!.Visible = isCatalogPage;
        cmbFilterProvinsi!.Visible = isCatalogPage;
        cmbFilterKabKota!.Visible = isCatalogPage;
        // This is the height the panel ends with. Catalog pages get 90 px, which leaves room below
        // the 36-px button row for the filter combos at Y 44. Every other page gets 50.
        panelAction.Height = isCatalogPage ? 90 : 50;
        AturPosisiFilterLokasi();

        // === PROYEK AKTIF KONTEKS ===
        if (cmbProyekAktif != null)
        {
            // The active-project selector appears only for RAB, BOQ, JADWAL and LAPORAN.
            // BringToFront keeps it above overlapping controls, and the project list is reloaded
            // on each visit.
            cmbProyekAktif.Visible = _activeMenu == "RAB" || _activeMenu == "BOQ" || _activeMenu == "JADWAL" || _activeMenu == "LAPORAN";
            panelProyekAktif!.Visible = _activeMenu == "RAB" || _activeMenu == "BOQ" || _activeMenu == "JADWAL" || _activeMenu == "LAPORAN";
            if (panelProyekAktif.Visible) panelProyekAktif.BringToFront();
            if (cmbProyekAktif.Visible) LoadProyekAktif();
        }

        // Report data is refreshed before the grid load that follows.
        if (_activeMenu == "LAPORAN") RefreshDataLaporan();

        // The grid loads after the filters and the project selector have been created and set for
        // this module.
        LoadDataGrid();
        BuatParameterBOQ();
    }

    /// <summary>
    /// Returns early only when both buttons exist. The template button sits at X 760, and the
    /// upload button is placed 10 px to its right (760 + 135 + 10 = 905) on the same row.
    /// </summary>
    private void BuatTombolExcelMaterial()
    {
        if (btnTemplateMaterial != null && btnUploadMaterial != null)
            return;

        btnTemplateMaterial = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnTemplateMaterial",
            Text = "📥 Template Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(760, 1)
        };

        // The lambdas forward to the material download and upload routines. They are attached
        // once, because the buttons are built only once.
        btnTemplateMaterial.Click += (s, e) => DownloadTemplateMaterial();
        panelAction!.Controls.Add(btnTemplateMaterial);

        btnUploadMaterial = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnUploadMaterial",
            Text = "📤 Upload Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(btnTemplateMaterial!.Right + 10, btnTemplateMaterial.Top)
        };

        btnUploadMaterial.Click += (s, e) => UploadMaterialFromExcel();
        panelAction.Controls.Add(btnUploadMaterial);
    }

    /// <summary>
    /// Same layout and reuse rule as the material buttons, wired to the wage (Upah) routines.
    /// </summary>
    private void BuatTombolExcelUpah()
    {
        if (btnTemplateUpah != null && btnUploadUpah != null)
            return;

        btnTemplateUpah = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnTemplateUpah",
            Text = "📥 Template Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(760, 1)
        };
        btnTemplateUpah.Click += (s, e) => DownloadTemplateUpah();
        panelAction!.Controls.Add(btnTemplateUpah);

        btnUploadUpah = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnUploadUpah",
            Text = "📤 Upload Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(btnTemplateUpah!.Right + 10, btnTemplateUpah.Top)
        };
        btnUploadUpah.Click += (s, e) => UploadUpahFromExcel();
        panelAction.Controls.Add(btnUploadUpah);
    }

    /// <summary>
    /// Same layout and reuse rule as the material buttons, wired to the equipment (Peralatan)
    /// routines.
    /// </summary>
    private void BuatTombolExcelPeralatan()
    {
        if (btnTemplatePeralatan != null && btnUploadPeralatan != null)
            return;

        btnTemplatePeralatan = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnTemplatePeralatan",
            Text = "📥 Template Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(760, 1)
        };
        btnTemplatePeralatan.Click += (s, e) => DownloadTemplatePeralatan();
        panelAction!.Controls.Add(btnTemplatePeralatan);

        btnUploadPeralatan = new Button
        {
            BackColor = Color.FromArgb(71, 85, 105),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            Cursor = Cursors.Hand,
            Name = "btnUploadPeralatan",
            Text = "📤 Upload Excel",
            AutoSize = false,
            Size = new Size(135, 36),
            Location = new Point(btnTemplatePeralatan!.Right + 10, btnTemplatePeralatan.Top)
        };
        btnUploadPeralatan.Click += (s, e) => UploadPeralatanFromExcel();
        panelAction.Controls.Add(btnUploadPeralatan);
    }

    /// <summary>
    /// Membuat dua ComboBox filter lokasi (Provinsi & Kabupaten/Kota) pada toolbar master
    /// material / upah / alat / analisa. Daftar Kabupaten/Kota diisi sesuai Provinsi yang dipilih.
    /// </summary>
    private void BuatFilterLokasiMaster()
    {
        // Both combos already exist, so this only repositions them. The province list is not
        // reloaded.
        if (cmbFilterProvinsi != null && cmbFilterKabKota != null)
        {
            AturPosisiFilterLokasi();
            return; // sudah dibuat, hanya reposisi pada siklus tampilan ulang berikutnya
        }

        lblFilterLokasi = new Label
        {
            Text = "📍 Filter Wilayah:",
            ForeColor = Color.White,
            AutoSize = true,
            Font = new Font("Segoe UI", 8.5f, FontStyle.Bold)
        };

        // The items are FilterSemua plus DataRow objects. DataRow has no Name property, so the
        // Format handler reads the row's "Name" column to supply the shown text.
        cmbFilterProvinsi = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, Width = 155, DisplayMember = "Name" };
        cmbFilterProvinsi.Format += (s, e) =>
        {
            if (e.ListItem is string str) e.Value = str;
            else if (e.ListItem is DataRow row) e.Value = row["Name"]?.ToString() ?? "";
        };

        cmbFilterKabKota = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, Width = 155, DisplayMember = "Name" };
        cmbFilterKabKota.Format += (s, e) =>
        {
            if (e.ListItem is string str) e.Value = str;
            else if (e.ListItem is DataRow row) e.Value = row["Name"]?.ToString() ?? "";
        };

        // A new province refills the regency/city list first, so the grid reload sees a reset city
        // selection. Resetting that list also fires the city handler, which loads the grid again.
        cmbFilterProvinsi.SelectedIndexChanged += (s, e) =>
        {
            MuatFilterKabupatenKota();
            LoadDataGrid();
        };
        cmbFilterKabKota.SelectedIndexChanged += (s, e) => LoadDataGrid();

        panelAction!.Controls.Add(lblFilterLokasi);
        panelAction.Controls.Add(cmbFilterProvinsi);
        panelAction.Controls.Add(cmbFilterKabKota);

        // Muat data Provinsi sekali saat dibuat
        cmbFilterProvinsi.Items.Add(FilterSemua);
        // FilterSemua stays at index 0, ahead of the provinces returned by RegionalAhsService.
        // Setting SelectedIndex to 0 fires the handler attached above, which fills the cities and
        // loads the grid during creation.
        foreach (DataRow provinsi in RegionalAhsService.GetProvinsi(_moduleTables))
            cmbFilterProvinsi.Items.Add(provinsi);
        cmbFilterProvinsi.SelectedIndex = 0;

        // This handler is added once, because the creation path runs only once.
        panelAction.Resize += (s, e) => AturPosisiFilterLokasi();
        AturPosisiFilterLokasi();
    }

    /// <summary>
    /// Menata posisi ketiga kontrol filter lokasi di kiri bawah panel aksi,
    /// berjejer berdampingan (label, Provinsi, baru Kabupaten/Kota).
    /// Dijadwalkan ulang setiap perubahan ukuran panel.
    /// </summary>
    private void AturPosisiFilterLokasi()
    {
        if (panelAction == null || lblFilterLokasi == null || cmbFilterProvinsi == null || cmbFilterKabKota == null) return;

        // The label sits at (10, 50), and the combos at Y 44 so that they line up with it. Each
        // combo starts 8 px after the control on its left, so the city combo's X equals the
        // province combo's X + 155 + 8.
        const int sisiKiri = 10;
        int baris2Y = 47;
        int barisComboY = 44;

        lblFilterLokasi.Location = new Point(sisiKiri, baris2Y + 3);
        cmbFilterProvinsi.Location = new Point(lblFilterLokasi.Right + 8, barisComboY);
        cmbFilterKabKota.Location = new Point(cmbFilterProvinsi.Right + 8, barisComboY);
    }

    private void MuatFilterKabupatenKota()
    {
        if (cmbFilterKabKota == null) return;

        // BeginUpdate holds off redrawing while the list is rebuilt. The finally block makes sure
        // EndUpdate runs even if the service call throws.
        cmbFilterKabKota.BeginUpdate();
        try
        {
            cmbFilterKabKota.Items.Clear();
            cmbFilterKabKota.Items.Add(FilterSemua);

            // When FilterSemua is selected it is not a DataRow, so the list keeps only the
            // all-entry.
            DataRow? selectedProv = cmbFilterProvinsi?.SelectedItem as DataRow;
            if (selectedProv != null)
            {
                // A null Id becomes an empty string, and a DBNull Id also gives "" through
                // ToString.
                string provId = selectedProv["Id"]?.ToString() ?? "";
                foreach (DataRow kabupaten in RegionalAhsService.GetKabupatenKota(_moduleTables, provId))
                    cmbFilterKabKota.Items.Add(kabupaten);
            }

            // Clear leaves no selection, so setting index 0 always raises SelectedIndexChanged and
            // reloads the grid.
            cmbFilterKabKota.SelectedIndex = 0;
        }
        finally
        {
            cmbFilterKabKota.EndUpdate();
        }
    }
    /// <summary>
    /// Menambahkan tombol akun pengguna dan tombol Logout pada Sidebar.
    /// </summary>
    private void BuildUserSessionUI()
    {
        // The Y position is taken from the sidebar height at creation time, and the bottom anchor
        // keeps the button 90 px from the bottom edge when the sidebar resizes.
        btnUserSettings = new Button
        {
            Text = UserSession.IsAdmin ? "⚙ Pengaturan User" : "👤 Akun Pengguna",
            AutoSize = false,
            Size = new Size(200, 36),
            BackColor = Color.FromArgb(51, 65, 85),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            Location = new Point(20, panelSidebar!.Height - 90),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left
        };
        btnUserSettings.FlatAppearance.BorderSize = 0;
        btnUserSettings.Click += (s, e) =>
        {
            // Admin status is checked again at click time: admins get the user-management dialog,
            // and others see only their login name.
            if (UserSession.IsAdmin)
            {
                using var frm = new UserManagementForm();
                frm.ShowDialog(this);
            }
            else
            {
                MessageBox.Show($"Login: {UserSession.Username}", "Akun Pengguna", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        };
        panelSidebar!.Controls.Add(btnUserSettings);

        // The logout button sits 48 px from the bottom, so with both buttons 36 px tall there is a
        // 6 px gap between them.
        btnLogout = new Button
        {
            Text = "↪ Keluar",
            AutoSize = false,
            Size = new Size(200, 36),
            BackColor = Color.FromArgb(100, 116, 139),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            Location = new Point(20, panelSidebar.Height - 48),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left
        };
        btnLogout.FlatAppearance.BorderSize = 0;
        // Closes the main form, not only the session.
        btnLogout.Click += (s, e) => this.Close();
        panelSidebar.Controls.Add(btnLogout);
        // Trial-related UI is added after the session buttons.
        BuildTrialUI();
    }
}
