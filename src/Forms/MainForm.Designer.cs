using RABProApp.Models;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms;

public partial class MainForm : Form
{
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        panelSidebar = new System.Windows.Forms.Panel();
        panelHeader = new System.Windows.Forms.Panel();
        panelMain = new System.Windows.Forms.Panel();
        panelAction = new System.Windows.Forms.Panel();

        lblLogo = new System.Windows.Forms.Label();
        lblActiveModule = new System.Windows.Forms.Label();
        lblGrandTotal = new System.Windows.Forms.Label();

        btnNavDashboard = new System.Windows.Forms.Button();
        btnNavProyek = new System.Windows.Forms.Button();
        btnNavMaterial = new System.Windows.Forms.Button();
        btnNavUpah = new System.Windows.Forms.Button();
        btnNavAlat = new System.Windows.Forms.Button();
        btnNavAnalisa = new System.Windows.Forms.Button();
        btnNavRAB = new System.Windows.Forms.Button();
        btnNavBOQ = new System.Windows.Forms.Button();
        btnNavLaporan = new System.Windows.Forms.Button();
        btnNavProfil = new System.Windows.Forms.Button();
        btnNavJadwal = new System.Windows.Forms.Button();

        dgvMaster = new System.Windows.Forms.DataGridView();
        panelDynamicInput = new System.Windows.Forms.FlowLayoutPanel();

        btnTambah = new System.Windows.Forms.Button();
        btnEdit = new System.Windows.Forms.Button();
        btnHapus = new System.Windows.Forms.Button();
        btnExport = new System.Windows.Forms.Button();

        panelDashboard = new System.Windows.Forms.Panel();

        panelProfil = new System.Windows.Forms.Panel();

        lblDashTitle = new System.Windows.Forms.Label();
        lblDashSubtitle = new System.Windows.Forms.Label();

        cardProyek = new System.Windows.Forms.Panel();
        cardRAB = new System.Windows.Forms.Panel();
        cardBOQ = new System.Windows.Forms.Panel();
        cardMaterial = new System.Windows.Forms.Panel();
        cardUpah = new System.Windows.Forms.Panel();
        cardAlat = new System.Windows.Forms.Panel();

        lblDashProyek = new System.Windows.Forms.Label();
        lblDashRAB = new System.Windows.Forms.Label();
        lblDashBOQ = new System.Windows.Forms.Label();
        lblDashMaterial = new System.Windows.Forms.Label();
        lblDashUpah = new System.Windows.Forms.Label();
        lblDashAlat = new System.Windows.Forms.Label();

        lblDashProyekValue = new System.Windows.Forms.Label();
        lblDashRABValue = new System.Windows.Forms.Label();
        lblDashBOQValue = new System.Windows.Forms.Label();
        lblDashMaterialValue = new System.Windows.Forms.Label();
        lblDashUpahValue = new System.Windows.Forms.Label();
        lblDashAlatValue = new System.Windows.Forms.Label();

        panelDashRABDivisi = new System.Windows.Forms.Panel();
        panelDashRecentProject = new System.Windows.Forms.Panel();

        lblDashRABDivisiTitle = new System.Windows.Forms.Label();
        lblDashRecentTitle = new System.Windows.Forms.Label();

        lvRABDivisi = new System.Windows.Forms.ListView();
        lvRecentProject = new System.Windows.Forms.ListView();

        panelDashInfo = new System.Windows.Forms.Panel();

        lblDashInfoTitle = new System.Windows.Forms.Label();
        lblDashInfo = new System.Windows.Forms.Label();

        lblCopyright = new System.Windows.Forms.Label();

        this.Text = JudulAplikasi;
        this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
        this.BackColor = Color.FromArgb(15, 23, 42);
        this.ForeColor = Color.White;
        this.Font = new Font("Segoe UI", 9.5f);

        panelSidebar.Dock = System.Windows.Forms.DockStyle.Left;
        panelSidebar.Width = 240;
        panelSidebar.BackColor = Color.FromArgb(30, 41, 59);

        lblLogo.Text = "🏗️ RAB PRO ENTERPRISE";
        lblLogo.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
        lblLogo.ForeColor = Color.FromArgb(129, 140, 248);
        lblLogo.Dock = System.Windows.Forms.DockStyle.Top;
        lblLogo.Height = 60;
        lblLogo.TextAlign = ContentAlignment.MiddleCenter;

        StyleNavigationButton(btnNavDashboard, "🏠  Dashboard");
        StyleNavigationButton(btnNavProyek, "📁  Data Proyek");
        StyleNavigationButton(btnNavMaterial, "📦  Data Material");
        StyleNavigationButton(btnNavUpah, "👷  Data Upah Pekerja");
        StyleNavigationButton(btnNavAlat, "🚜  Data Peralatan");
        StyleNavigationButton(btnNavAnalisa, "🧮  Analisa AHS");
        StyleNavigationButton(btnNavRAB, "📊  Rencana Anggaran (RAB)");
        StyleNavigationButton(btnNavBOQ, "📋  Bill of Quantities (BOQ)");
        StyleNavigationButton(btnNavLaporan, "📄  Laporan & Export");
        StyleNavigationButton(btnNavProfil, "🏢  Profil Perusahaan");
        StyleNavigationButton(btnNavJadwal, "📅  Time Schedule (Kurva-S)");

        panelSidebar.Controls.Add(btnNavProfil);
        panelSidebar.Controls.Add(btnNavLaporan);
        panelSidebar.Controls.Add(btnNavJadwal);
        panelSidebar.Controls.Add(btnNavBOQ);
        panelSidebar.Controls.Add(btnNavRAB);
        panelSidebar.Controls.Add(btnNavAnalisa);
        panelSidebar.Controls.Add(btnNavAlat);
        panelSidebar.Controls.Add(btnNavUpah);
        panelSidebar.Controls.Add(btnNavMaterial);
        panelSidebar.Controls.Add(btnNavProyek);
        panelSidebar.Controls.Add(btnNavDashboard);
        panelSidebar.Controls.Add(lblLogo);

        panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
        panelHeader.Height = 60;
        panelHeader.BackColor = Color.FromArgb(30, 41, 59);
        panelHeader.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);

        lblActiveModule.Text = "🏠 Dashboard";
        lblActiveModule.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
        lblActiveModule.ForeColor = Color.White;
        lblActiveModule.AutoSize = false;
        lblActiveModule.Dock = System.Windows.Forms.DockStyle.Fill;
        lblActiveModule.TextAlign = ContentAlignment.MiddleLeft;

        lblGrandTotal.Text = "RAB Pro Enterprise";
        lblGrandTotal.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
        lblGrandTotal.ForeColor = Color.FromArgb(52, 211, 153);
        lblGrandTotal.Dock = System.Windows.Forms.DockStyle.Right;
        lblGrandTotal.TextAlign = ContentAlignment.MiddleRight;

        panelHeader.Controls.Add(lblGrandTotal);
        panelHeader.Controls.Add(lblActiveModule);

        panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        panelMain.Padding = new System.Windows.Forms.Padding(20);
        panelMain.BackColor = Color.FromArgb(15, 23, 42);

        panelDynamicInput.Dock = System.Windows.Forms.DockStyle.Top;
        panelDynamicInput.AutoSize = true;
        panelDynamicInput.Padding = new System.Windows.Forms.Padding(0, 0, 0, 15);

        panelAction.Dock = System.Windows.Forms.DockStyle.Top;
        panelAction.Height = 50;

        StyleActionButton(btnTambah, "➕ Tambah", Color.FromArgb(79, 70, 229), 0);
        StyleActionButton(btnEdit, "✏️ Edit", Color.FromArgb(59, 130, 246), 120);
        StyleActionButton(btnHapus, "🗑️ Hapus", Color.FromArgb(225, 29, 72), 240);

        StyleActionButton(btnExport, "📄 Cetak / Export", Color.FromArgb(16, 185, 129), 360);
        btnExport.Size = new Size(130, 36);

        panelAction.Controls.Add(btnTambah);
        panelAction.Controls.Add(btnEdit);
        panelAction.Controls.Add(btnHapus);
        panelAction.Controls.Add(btnExport);

        dgvMaster.Dock = System.Windows.Forms.DockStyle.Fill;
        dgvMaster.BackgroundColor = Color.FromArgb(30, 41, 59);
        dgvMaster.BorderStyle = BorderStyle.None;
        dgvMaster.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        dgvMaster.GridColor = Color.FromArgb(51, 65, 85);
        dgvMaster.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgvMaster.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgvMaster.RowHeadersVisible = false;
        dgvMaster.AllowUserToAddRows = false;
        dgvMaster.EnableHeadersVisualStyles = false;
        dgvMaster.ColumnHeadersHeight = 40;

        dgvMaster.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(51, 65, 85);
        dgvMaster.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(226, 232, 240);
        dgvMaster.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);

        dgvMaster.DefaultCellStyle.BackColor = Color.FromArgb(30, 41, 59);
        dgvMaster.DefaultCellStyle.ForeColor = Color.White;
        dgvMaster.DefaultCellStyle.SelectionBackColor = Color.FromArgb(79, 70, 229);
        dgvMaster.DefaultCellStyle.SelectionForeColor = Color.White;
        dgvMaster.RowTemplate.Height = 35;

        panelDashboard.Dock = DockStyle.Fill;
        panelDashboard.BackColor = Color.FromArgb(15, 23, 42);

        // ====================================================
        // Jika panelDashboard punya AutoScroll = true,
        // maka absolute positioning dengan Top besar bisa terasa membrojol.
        // Area dashboard dibuat rapi/frozen tanpa isi bergerak.
        // ====================================================
        panelDashboard.AutoScroll = false;
        panelDashboard.HorizontalScroll.Enabled = false;
        panelDashboard.HorizontalScroll.Visible = false;
        panelDashboard.HorizontalScroll.Maximum = 0;

        panelProfil.Dock = DockStyle.Fill;
        panelProfil.BackColor = Color.FromArgb(15, 23, 42);
        panelProfil.Visible = false;

        lblDashTitle.Text = "Dashboard";
        lblDashTitle.Left = 0;
        lblDashTitle.Top = 0;
        lblDashTitle.Width = 700;
        lblDashTitle.Height = 40;
        lblDashTitle.Font = new Font("Segoe UI", 20f, FontStyle.Bold);
        lblDashTitle.ForeColor = Color.White;

        lblDashSubtitle.Text = "Ringkasan informasi RAB Pro Enterprise";
        lblDashSubtitle.Left = 0;
        lblDashSubtitle.Top = 40;
        lblDashSubtitle.Width = 700;
        lblDashSubtitle.Height = 28;
        lblDashSubtitle.Font = new Font("Segoe UI", 10f);
        lblDashSubtitle.ForeColor = Color.FromArgb(148, 163, 184);

        panelDashboard.Controls.Add(lblDashTitle);
        panelDashboard.Controls.Add(lblDashSubtitle);

        CreateDashboardCard(cardProyek, lblDashProyek, lblDashProyekValue, "📁  TOTAL PROYEK", 0, 85);
        CreateDashboardCard(cardRAB, lblDashRAB, lblDashRABValue, "📊  NILAI RAB", 210, 85);
        CreateDashboardCard(cardBOQ, lblDashBOQ, lblDashBOQValue, "📋  NILAI BOQ", 420, 85);
        CreateDashboardCard(cardMaterial, lblDashMaterial, lblDashMaterialValue, "📦  MATERIAL", 630, 85);
        CreateDashboardCard(cardUpah, lblDashUpah, lblDashUpahValue, "👷  DATA UPAH", 840, 85);
        CreateDashboardCard(cardAlat, lblDashAlat, lblDashAlatValue, "🚜  PERALATAN", 1050, 85);

        panelDashRABDivisi.Left = 0;
        panelDashRABDivisi.Top = 245;
        panelDashRABDivisi.Width = (panelDashboard.ClientSize.Width - 30) / 2;
        panelDashRABDivisi.Height = 330;
        panelDashRABDivisi.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        panelDashRABDivisi.BackColor = Color.FromArgb(30, 41, 59);

        lblDashRABDivisiTitle.Text = "📊 Ringkasan RAB Berdasarkan Divisi";
        lblDashRABDivisiTitle.Left = 20;
        lblDashRABDivisiTitle.Top = 15;
        lblDashRABDivisiTitle.Width = 580;
        lblDashRABDivisiTitle.Height = 30;
        lblDashRABDivisiTitle.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
        lblDashRABDivisiTitle.ForeColor = Color.White;

        lvRABDivisi.Left = 20;
        lvRABDivisi.Top = 55;
        lvRABDivisi.Width = 610;
        lvRABDivisi.Height = 250;
        lvRABDivisi.View = View.Details;
        lvRABDivisi.FullRowSelect = true;
        lvRABDivisi.GridLines = false;
        lvRABDivisi.BorderStyle = BorderStyle.None;
        lvRABDivisi.BackColor = Color.FromArgb(30, 41, 59);
        lvRABDivisi.ForeColor = Color.FromArgb(226, 232, 240);
        lvRABDivisi.Columns.Add("Divisi", 320);
        lvRABDivisi.Columns.Add("Item", 80);
        lvRABDivisi.Columns.Add("Total", 190, HorizontalAlignment.Right);

        panelDashRABDivisi.Controls.Add(lblDashRABDivisiTitle);
        panelDashRABDivisi.Controls.Add(lvRABDivisi);

        panelDashRecentProject.Left = panelDashboard.ClientSize.Width / 2 + 10;
        panelDashRecentProject.Top = 245;
        panelDashRecentProject.Width = (panelDashboard.ClientSize.Width - 30) / 2;
        panelDashRecentProject.Height = 330;
        panelDashRecentProject.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        panelDashRecentProject.BackColor = Color.FromArgb(30, 41, 59);

        lblDashRecentTitle.Text = "📁 Proyek Terbaru";
        lblDashRecentTitle.Left = 20;
        lblDashRecentTitle.Top = 15;
        lblDashRecentTitle.Width = 580;
        lblDashRecentTitle.Height = 30;
        lblDashRecentTitle.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
        lblDashRecentTitle.ForeColor = Color.White;

        lvRecentProject.Left = 20;
        lvRecentProject.Top = 55;
        lvRecentProject.Width = 610;
        lvRecentProject.Height = 250;
        lvRecentProject.View = View.Details;
        lvRecentProject.FullRowSelect = true;
        lvRecentProject.GridLines = false;
        lvRecentProject.BorderStyle = BorderStyle.None;
        lvRecentProject.BackColor = Color.FromArgb(30, 41, 59);
        lvRecentProject.ForeColor = Color.FromArgb(226, 232, 240);
        lvRecentProject.Columns.Add("Kode", 100);
        lvRecentProject.Columns.Add("Nama Proyek", 260);
        lvRecentProject.Columns.Add("Lokasi", 230);

        panelDashRecentProject.Controls.Add(lblDashRecentTitle);
        panelDashRecentProject.Controls.Add(lvRecentProject);

        panelDashInfo.Left = 0;
        panelDashInfo.Top = 595;
        panelDashInfo.Width = panelDashboard.ClientSize.Width - 20;
        panelDashInfo.Height = 70;
        panelDashInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        panelDashInfo.BackColor = Color.FromArgb(30, 41, 59);

        lblDashInfoTitle.Text = "💡 Informasi Sistem";
        lblDashInfoTitle.Left = 20;
        lblDashInfoTitle.Top = 15;
        lblDashInfoTitle.Width = 400;
        lblDashInfoTitle.Height = 25;
        lblDashInfoTitle.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
        lblDashInfoTitle.ForeColor = Color.FromArgb(129, 140, 248);

        lblDashInfo.Text =
            "Dashboard menampilkan ringkasan data proyek, RAB, BOQ, material, upah, dan peralatan secara otomatis.";
        lblDashInfo.Left = 20;
        lblDashInfo.Top = 45;
        lblDashInfo.Width = 1250;
        lblDashInfo.Height = 45;
        lblDashInfo.Font = new Font("Segoe UI", 9.5f);
        lblDashInfo.ForeColor = Color.FromArgb(203, 213, 225);

        panelDashInfo.Controls.Add(lblDashInfoTitle);
        panelDashInfo.Controls.Add(lblDashInfo);

        lblCopyright.Text = "© 2026 Talrevel Arsitektur. All Rights Reserved.";
        lblCopyright.Dock = DockStyle.Bottom;
        lblCopyright.Height = 16;
        lblCopyright.TextAlign = ContentAlignment.MiddleRight;
        lblCopyright.Font = new Font("Segoe UI", 9f);
        lblCopyright.ForeColor = Color.FromArgb(148, 163, 184);
        lblCopyright.BackColor = Color.Transparent;
        panelDashboard.Controls.Add(panelDashRABDivisi);
        panelDashboard.Controls.Add(panelDashRecentProject);
        panelDashboard.Controls.Add(panelDashInfo);
        panelDashboard.Controls.Add(cardAlat);
        panelDashboard.Controls.Add(cardUpah);
        panelDashboard.Controls.Add(cardMaterial);
        panelDashboard.Controls.Add(cardBOQ);
        panelDashboard.Controls.Add(cardRAB);
        panelDashboard.Controls.Add(cardProyek);
        panelDashboard.Controls.Add(lblCopyright);

        panelDashboard.Resize += (s, e) =>
        {
            int clientWidth = panelDashboard.ClientSize.Width;
            int h = panelDashboard.ClientSize.Height;

            int pad = 16;
            int gap = 16;
            int contentWidth = clientWidth - pad * 2;

            // Safety minimum. Jika form terlalu kecil, card tetap tidak dipaksa terlalu sempit.
            if (contentWidth < 500)
                contentWidth = 500;

            // ====================================================
            // BARIS ATAS: 6 CARD UTAMA
            // ====================================================
            int cardCount = 6;
            int cardW = (contentWidth - gap * (cardCount - 1)) / cardCount;
            int cardH = 120;
            int row1Top = 105;

            cardProyek.Left = pad;
            cardProyek.Top = row1Top;
            cardProyek.Width = cardW;
            cardProyek.Height = cardH;

            cardRAB.Left = pad + (cardW + gap) * 1;
            cardRAB.Top = row1Top;
            cardRAB.Width = cardW;
            cardRAB.Height = cardH;

            cardBOQ.Left = pad + (cardW + gap) * 2;
            cardBOQ.Top = row1Top;
            cardBOQ.Width = cardW;
            cardBOQ.Height = cardH;

            cardMaterial.Left = pad + (cardW + gap) * 3;
            cardMaterial.Top = row1Top;
            cardMaterial.Width = cardW;
            cardMaterial.Height = cardH;

            cardUpah.Left = pad + (cardW + gap) * 4;
            cardUpah.Top = row1Top;
            cardUpah.Width = cardW;
            cardUpah.Height = cardH;

            cardAlat.Left = pad + (cardW + gap) * 5;
            cardAlat.Top = row1Top;
            cardAlat.Width = cardW;
            cardAlat.Height = cardH;

            // ====================================================
            // BARIS TENGAH: RAB PER DIVISI DAN PROYEK TERBARU
            // Tinggi dibuat lebih kompak agar Informasi Sistem tetap muat.
            // ====================================================
            int row2Top = row1Top + cardH + 16;
            int panelW = (contentWidth - gap) / 2;
            int panelH = 250;

            panelDashRABDivisi.Left = pad;
            panelDashRABDivisi.Top = row2Top;
            panelDashRABDivisi.Width = panelW;
            panelDashRABDivisi.Height = panelH;

            panelDashRecentProject.Left = pad + panelW + gap;
            panelDashRecentProject.Top = row2Top;
            panelDashRecentProject.Width = panelW;
            panelDashRecentProject.Height = panelH;

            // ====================================================
            // BAWAH: INFORMASI SISTEM
            // Dibuat menyesuaikan sisa tinggi form agar tidak keluar area maksimal.
            // ====================================================
            int row3Top = row2Top + panelH + 16;

            panelDashInfo.Left = pad;
            panelDashInfo.Top = row3Top;
            panelDashInfo.Width = contentWidth;

            int remainingH = h - row3Top - pad - 30;
            if (remainingH < 70)
                remainingH = 70;

            panelDashInfo.Height = remainingH;
        };

        panelMain.Controls.Add(dgvMaster);
        panelMain.Controls.Add(panelAction);
        panelMain.Controls.Add(panelDynamicInput);
        panelMain.Controls.Add(panelDashboard);
        panelMain.Controls.Add(panelProfil);

        Controls.Add(panelMain);
        Controls.Add(panelHeader);
        Controls.Add(panelSidebar);
    }

    private void StyleNavigationButton(Button btn, string text)
    {
        btn.Text = text;
        btn.Dock = DockStyle.Top;
        btn.Height = 48;
        btn.FlatStyle = FlatStyle.Flat;
        btn.FlatAppearance.BorderSize = 0;
        btn.BackColor = Color.FromArgb(30, 41, 59);
        btn.ForeColor = Color.FromArgb(203, 213, 225);
        btn.Font = new Font("Segoe UI", 9.5f);
        btn.TextAlign = ContentAlignment.MiddleLeft;
        btn.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
        btn.Cursor = Cursors.Hand;
    }
}
