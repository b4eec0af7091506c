/*
 * Keeps every module's data as a named DataTable in one dictionary, builds the form around it, and
 * reads and saves it to an XML file next to the executable. The constructor runs in a fixed order:
 * it creates empty schemas, loads saved data over them, then adds regional columns and region
 * tables. Next it fills missing project regions by matching each project's free-text location
 * against kabupaten/kota names, and only then builds the UI. Region matching rests on one name
 * normaliser, used for both location text and region names. Master-data Excel templates are
 * written with ClosedXML, with their region columns prefilled and locked to one chosen
 * kabupaten/kota.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using RABProApp.Services;

namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        private Button _activeButton = null!;

        private const string JudulAplikasi = "RAB Pro Enterprise - Management System";

        private bool _suppressProjectComboEvents = false;

        private ComboBox cmbRegionalProvinsi = null!;
        private ComboBox cmbRegionalKabupatenKota = null!;

        private Button btnUserSettings = null!;
        private Button btnLogout = null!;
        private Button btnTrial = null!;
        private System.Windows.Forms.Timer timerTrial = null!;
        private ComboBox cmbProyekAktif = null!;
        private Label lblProyekAktif = null!;
        private Panel panelProyekAktif = null!;
        private Button btnTemplateMaterial = null!;
        private Button btnUploadMaterial = null!;

        private Button btnTemplateUpah = null!;
        private Button btnUploadUpah = null!;

        private Button btnTemplatePeralatan = null!;
        private Button btnUploadPeralatan = null!;
        private Button btnGenerateAHS = null!;

        private Button btnGenerateRAB = null!;
        private Button btnUploadAHS = null!;
        private Button btnTemplateAHS = null!;

        private Label lblFilterLokasi = null!;
        private ComboBox cmbFilterProvinsi = null!;
        private ComboBox cmbFilterKabKota = null!;

        private const string FilterSemua = "-- Semua --";

        private decimal _boqTotalPekerjaan = 0;
        private decimal _boqProfit = 0;
        private decimal _boqContingency = 0;
        private decimal _boqSubtotalSebelumPPN = 0;
        private decimal _boqPPN = 0;
        private decimal _boqGrandTotal = 0;

        private PictureBox picProfilLogo = null!;
        private Label lblProfilNama = null!;
        private Label lblProfilAlamat = null!;
        private Label lblProfilTelepon = null!;
        private Label lblProfilEmail = null!;
        private Label lblProfilDrafter = null!;
        private Label lblProfilPenyetuju = null!;

        private System.ComponentModel.IContainer? components = null;
        private Panel panelSidebar = null!;
        private Panel panelHeader = null!;
        private Panel panelMain = null!;
        private Panel panelAction = null!;
        private Label lblLogo = null!;
        private Label lblActiveModule = null!;
        private Label lblGrandTotal = null!;
        private Button btnNavDashboard = null!;
        private Button btnNavProyek = null!;
        private Button btnNavMaterial = null!;
        private Button btnNavUpah = null!;
        private Button btnNavAlat = null!;
        private Button btnNavAnalisa = null!;
        private Button btnNavRAB = null!;
        private Button btnNavBOQ = null!;
        private Button btnNavLaporan = null!;
        private Button btnNavProfil = null!;
        private Button btnNavJadwal = null!;
        private DataGridView dgvMaster = null!;
        private FlowLayoutPanel panelDynamicInput = null!;
        private Button btnTambah = null!;
        private Button btnEdit = null!;
        private Button btnHapus = null!;
        private Button btnExport = null!;
        private Panel panelDashboard = null!;
        private Panel panelProfil = null!;
        private Label lblDashTitle = null!;
        private Label lblDashSubtitle = null!;
        private Panel cardProyek = null!;
        private Panel cardRAB = null!;
        private Panel cardBOQ = null!;
        private Panel cardMaterial = null!;
        private Panel cardUpah = null!;
        private Panel cardAlat = null!;
        private Label lblDashProyek = null!;
        private Label lblDashRAB = null!;
        private Label lblDashBOQ = null!;
        private Label lblDashMaterial = null!;
        private Label lblDashUpah = null!;
        private Label lblDashAlat = null!;
        private Label lblDashProyekValue = null!;
        private Label lblDashRABValue = null!;
        private Label lblDashBOQValue = null!;
        private Label lblDashMaterialValue = null!;
        private Label lblDashUpahValue = null!;
        private Label lblDashAlatValue = null!;
        private Panel panelDashRABDivisi = null!;
        private Panel panelDashRecentProject = null!;
        private Label lblDashRABDivisiTitle = null!;
        private Label lblDashRecentTitle = null!;
        private ListView lvRABDivisi = null!;
        private ListView lvRecentProject = null!;
        private Panel panelDashInfo = null!;
        private Label lblDashInfoTitle = null!;
        private Label lblDashInfo = null!;
        private Label lblCopyright = null!;

        /// <summary>
        /// Starts on the dashboard, matching the ShowDashboard call that ends the constructor.
        /// </summary>
        private string _activeMenu = "DASHBOARD";
        /// <summary>
        /// Keys are module names such as PROYEK, MATERIAL, UPAH, ALAT, ANALISA, RAB, BOQ, LAPORAN,
        /// PROFIL, JADWAL and JADWAL_REALISASI, plus REGIONS, which is read here but created
        /// elsewhere. Lookups use the default case-sensitive comparer, so keys must be written in
        /// upper case exactly as here.
        /// </summary>
        private Dictionary<string, DataTable> _moduleTables = new Dictionary<string, DataTable>();

        /// <summary>
        /// Empty when no project is active; AmbilWilayahProyekAktif compares it trimmed and
        /// case-insensitively against each project's code.
        /// </summary>
        private string _kodeProyekAktif = "";

        /// <summary>
        /// Defaults are whole percentages, so 10.00m means ten percent, not a fraction.
        /// </summary>
        private decimal _persenProfit = 10.00m;
        private decimal _persenContingency = 5.00m;
        private decimal _persenPPN = 11.00m;
        private bool _gunakanPPN = true;

        /// <summary>
        /// Application.StartupPath makes the data file sit beside the executable rather than in the
        /// working directory.
        /// </summary>
        private string _dataPath = Path.Combine(Application.StartupPath, "RAB_Data.xml");

        public MainForm()
        {
            // InitDataTables must run before LoadDataFromDisk so the tables and their typed
            // columns exist before saved data is loaded into them.
            InitializeComponent();
            InitDataTables();
            LoadDataFromDisk();

            // The region tables are set up before EnsureRegionalAndMasterDataSchema, because its
            // project migration returns early unless a REGIONS table is present.
            RegionalAhsService.EnsureSchema(_moduleTables);
            RegionalAhsService.EnsureOfflineRegions(_moduleTables);
            EnsureRegionalAndMasterDataSchema();
            BuildRegionalAhsUI();
            LoadProyekAktif();
            RegisterEvents();
            BuildProfilPanel();
            BuildProyekAktifUI();
            BuildUserSessionUI();

            // Saving on close is the only save in the constructor path, so edits made during the
            // session are written when the window closes.
            this.FormClosing += (s, e) =>
            {
                SaveDataToDisk();
            };

            this.Shown += MainForm_Shown;
            ShowDashboard();
        }

        /// <summary>
        /// Runs once the window first appears. It normalises regions again and saves straight away,
        /// so normalised data is on disk even if the app later exits abnormally. It then reloads
        /// the province combo. Any exception only shows a warning, and the form stays open.
        /// </summary>
        private void MainForm_Shown(object? sender, EventArgs e)
        {
            try
            {
                RegionalAhsService.NormalizeRegions(_moduleTables);
                SaveDataToDisk();
                RefreshRegionalControls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal memuat data wilayah lokal:\n\n" + ex.Message,
                    "Regional AHS",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            _ = UserSession.IsAdmin;
        }

        /// <summary>
        /// New columns are added as strings and only where missing, so loaded files from any schema
        /// end up with the region columns. The project migration runs last, after region
        /// normalisation, so it matches against cleaned region names.
        /// </summary>
        private void EnsureRegionalAndMasterDataSchema()
        {
            EnsureColumns("MATERIAL", new[] { "Provinsi", "Kabupaten/Kota" });
            EnsureColumns("UPAH", new[] { "Provinsi", "Kabupaten/Kota" });
            EnsureColumns("ALAT", new[] { "Provinsi", "Kabupaten/Kota" });
            EnsureColumns("ANALISA", new[] { "Divisi", "Provinsi", "Kabupaten/Kota" });
            EnsureColumns("PROYEK", new[] { "Provinsi", "Kabupaten/Kota" });

            RegionalAhsService.EnsureOfflineRegions(_moduleTables);
            RegionalAhsService.NormalizeRegions(_moduleTables);
            MigrasikanWilayahProyek();
        }

        /// <summary>
        /// Fills Provinsi and Kabupaten/Kota for each project that lacks either one, using its
        /// Lokasi text. Rows with both already set are left alone. When only one is set and a match
        /// is found, both are overwritten. A row is written only when both the kabupaten/kota and
        /// its parent province are found. Otherwise the row stays unchanged.
        /// </summary>
        private void MigrasikanWilayahProyek()
        {
            if (!_moduleTables.ContainsKey("PROYEK") || !_moduleTables.ContainsKey("REGIONS"))
                return;

            var dtProyek = _moduleTables["PROYEK"];
            var dtRegions = _moduleTables["REGIONS"];

            // These checks let the migration work even on a PROYEK table that never went through
            // EnsureColumns.
            if (!dtProyek.Columns.Contains("Provinsi"))
                dtProyek.Columns.Add("Provinsi", typeof(string));

            if (!dtProyek.Columns.Contains("Kabupaten/Kota"))
                dtProyek.Columns.Add("Kabupaten/Kota", typeof(string));

            foreach (DataRow row in dtProyek.Rows)
            {
                // DBNull and whitespace are both treated as an empty value, so either one counts
                // as missing.
                string provinsi = row["Provinsi"] == DBNull.Value
                    ? ""
                    : row["Provinsi"]?.ToString()?.Trim() ?? "";

                string kabupatenKota = row["Kabupaten/Kota"] == DBNull.Value
                    ? ""
                    : row["Kabupaten/Kota"]?.ToString()?.Trim() ?? "";

                if (!string.IsNullOrWhiteSpace(provinsi) && !string.IsNullOrWhiteSpace(kabupatenKota))
                    continue;

                // Without a Lokasi column or text there is nothing to match, so the row is
                // skipped.
                string lokasi = dtProyek.Columns.Contains("Lokasi")
                    ? row["Lokasi"]?.ToString()?.Trim() ?? ""
                    : "";

                if (string.IsNullOrWhiteSpace(lokasi))
                    continue;

                var kabRow = CariKabupatenDariLokasi(dtRegions, lokasi);

                if (kabRow == null)
                    continue;

                // The province is found by string-comparing its Id with the kabupaten/kota's
                // ParentId. Province rows with a DBNull Id are never matched.
                string parentId = kabRow["ParentId"]?.ToString() ?? "";

                var provRow = dtRegions.AsEnumerable().FirstOrDefault(r =>
                    r["Level"]?.ToString() == "PROVINSI" &&
                    r["Id"] != DBNull.Value &&
                    r["Id"].ToString() == parentId);

                if (provRow != null)
                {
                    row["Provinsi"] = provRow["Name"]?.ToString() ?? "";
                    row["Kabupaten/Kota"] = kabRow["Name"]?.ToString() ?? "";
                }
            }
        }

        /// <summary>
        /// Returns the first active kabupaten/kota row whose normalised name matches the location,
        /// or null when the location normalises to empty or nothing matches. Convert.ToBoolean
        /// reads IsActive. A DBNull value excludes the row, and a string it cannot parse throws.
        /// </summary>
        private DataRow? CariKabupatenDariLokasi(DataTable dtRegions, string lokasi)
        {
            string normLokasi = NormalisasiNamaWilayah(lokasi);

            if (string.IsNullOrWhiteSpace(normLokasi))
                return null;

            // Candidates are only active kabupaten/kota rows with a non-empty normalized name. A
            // name equal to the location comes first, then longer names. When one name contains
            // another, the more specific one wins. For example, "jl merdeka bandung barat"
            // contains both "bandung barat" and "bandung", and the longer name is tried first.
            // "Kota Bandung" and "Kabupaten Bandung" both normalize to "bandung"; the one whose
            // full name is written in the location comes first.
            var candidates = dtRegions.AsEnumerable()
                .Where(r =>
                    r["Level"]?.ToString() == "KABUPATEN_KOTA" &&
                    r["IsActive"] != DBNull.Value &&
                    Convert.ToBoolean(r["IsActive"]))
                .Select(r => new
                {
                    Row = r,
                    Nama = NormalisasiNamaWilayah(r["Name"]?.ToString() ?? "")
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.Nama))
                .OrderByDescending(x => x.Nama == normLokasi)
                .ThenByDescending(x => x.Nama.Length)
                .ThenByDescending(x => lokasi.ToLowerInvariant().Contains(x.Row["Name"]?.ToString()?.ToLowerInvariant() ?? ""));

            foreach (var item in candidates)
            {
                // Matching runs both ways: the location may contain a region name, or a short
                // location may be part of one. Among names still tied, the earlier row in the
                // table wins.
                if (normLokasi.Equals(item.Nama, StringComparison.OrdinalIgnoreCase) ||
                    normLokasi.Contains(item.Nama, StringComparison.OrdinalIgnoreCase) ||
                    item.Nama.Contains(normLokasi, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Row;
                }
            }

            // Reached when the location shares no text with any active kabupaten/kota name, for
            // example a location holding only a street name.
            return null;
        }

        /// <summary>
        /// Lowercases and trims, strips at most one leading administrative prefix, removes some
        /// designation phrases anywhere in the text, and collapses punctuation and whitespace. For
        /// example, "Kab. Bogor" becomes "bogor". "Provinsi Daerah Khusus Ibukota Jakarta" loses
        /// "provinsi " and then "daerah khusus ibukota ", leaving "jakarta". Blank input gives "".
        /// </summary>
        private string NormalisasiNamaWilayah(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            string x = value.Trim().ToLowerInvariant();

            // Longer prefixes come before their shorter forms, because the loop stops at the first
            // hit. "Kabupaten Administrasi Kepulauan Seribu" therefore becomes "kepulauan seribu"
            // and not "administrasi kepulauan seribu".
            var prefixes = new[]
            {
                "kabupaten administrasi ",
                "kabupaten ",
                "kota administrasi ",
                "kota ",
                "kab. ",
                "kab ",
                "kota. ",
                "provinsi ",
                "prov. "
            };

            foreach (var p in prefixes)
            {
                if (x.StartsWith(p))
                {
                    x = x.Substring(p.Length);
                    break;
                }
            }

            // Unlike the prefixes, these phrases are removed wherever they occur. Commas and dots
            // become spaces, so "jl. merdeka, bandung" reads as separate words once the split
            // below drops the empty parts.
            x = x
                .Replace("daerah khusus ibukota ", "")
                .Replace("daerah istimewa ", "")
                .Replace("kabupaten/kota ", "")
                .Replace(",", " ")
                .Replace(".", " ");

            // Splitting with RemoveEmptyEntries and joining with single spaces turns any run of
            // spaces, tabs or line breaks into one space.
            return string.Join(" ",
                x.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Looks up the first project whose trimmed code equals the active code, ignoring case. It
        /// returns true only when both region values are non-blank. On false, the out values may
        /// still hold a province with an empty kabupaten/kota, or both may be "" when no project
        /// matches.
        /// </summary>
        private bool AmbilWilayahProyekAktif(out string provinsi, out string kabupatenKota)
        {
            provinsi = "";
            kabupatenKota = "";

            if (!_moduleTables.ContainsKey("PROYEK"))
                return false;

            var dt = _moduleTables["PROYEK"];

            var row = dt.AsEnumerable().FirstOrDefault(r =>
                string.Equals(
                    r["Kode Proyek"]?.ToString()?.Trim(),
                    _kodeProyekAktif?.Trim(),
                    StringComparison.OrdinalIgnoreCase));

            if (row == null)
                return false;

            provinsi = dt.Columns.Contains("Provinsi")
                ? row["Provinsi"]?.ToString()?.Trim() ?? ""
                : "";

            kabupatenKota = dt.Columns.Contains("Kabupaten/Kota")
                ? row["Kabupaten/Kota"]?.ToString()?.Trim() ?? ""
                : "";

            return !string.IsNullOrWhiteSpace(provinsi) && !string.IsNullOrWhiteSpace(kabupatenKota);
        }

        /// <summary>
        /// Does nothing for a missing or null table. Existing columns keep their type; only absent
        /// ones are added, typed as string.
        /// </summary>
        private void EnsureColumns(string tableName, string[] columns)
        {
            if (!_moduleTables.ContainsKey(tableName) || _moduleTables[tableName] == null)
                return;

            DataTable dt = _moduleTables[tableName];

            foreach (string column in columns)
            {
                if (!dt.Columns.Contains(column))
                    dt.Columns.Add(column, typeof(string));
            }
        }

        /// <summary>
        /// Rebuilds the province combo from RegionalAhsService.GetProvinsi and restores the
        /// previous choice by matching Code rather than by index. Items are DataRow objects, so the
        /// Code is read from the row itself. If the old code is gone or nothing was chosen, the
        /// combo is left with no selection after Items.Clear.
        /// </summary>
        private void RefreshRegionalControls()
        {
            // The combo may not exist yet when this is called, so the method simply returns.
            if (cmbRegionalProvinsi == null)
                return;

            string currentProv = (cmbRegionalProvinsi.SelectedItem as DataRow)?["Code"]?.ToString() ?? "";

            // BeginUpdate and EndUpdate stop the combo repainting for each added item while it is
            // refilled.
            cmbRegionalProvinsi.BeginUpdate();
            cmbRegionalProvinsi.Items.Clear();

            foreach (DataRow row in RegionalAhsService.GetProvinsi(_moduleTables))
                cmbRegionalProvinsi.Items.Add(row);

            cmbRegionalProvinsi.EndUpdate();

            if (!string.IsNullOrWhiteSpace(currentProv))
            {
                for (int i = 0; i < cmbRegionalProvinsi.Items.Count; i++)
                {
                    if ((cmbRegionalProvinsi.Items[i] as DataRow)?["Code"]?.ToString() == currentProv)
                    {
                        // Setting SelectedIndex raises the combo's selection-changed event, just
                        // as a user pick would, so dependent controls follow the restored
                        // province.
                        cmbRegionalProvinsi.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Columns added without a type hold strings. Only the money, volume, week and percent
        /// columns are typed as decimal or int. The LAPORAN and PROFIL tables get their default
        /// rows here, and the other tables start empty.
        /// </summary>
        private void InitDataTables()
        {
            DataTable dtProyek = new DataTable();
            dtProyek.Columns.Add("Kode Proyek");
            dtProyek.Columns.Add("Nama Proyek");
            dtProyek.Columns.Add("Klien / Pemilik");
            dtProyek.Columns.Add("Lokasi");
            _moduleTables["PROYEK"] = dtProyek;

            DataTable dtMaterial = new DataTable();
            dtMaterial.Columns.Add("Kode Material");
            dtMaterial.Columns.Add("Nama Material");
            dtMaterial.Columns.Add("Satuan");
            dtMaterial.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
            _moduleTables["MATERIAL"] = dtMaterial;

            DataTable dtUpah = new DataTable();
            dtUpah.Columns.Add("Kode Worker");
            dtUpah.Columns.Add("Jenis Pekerja");
            dtUpah.Columns.Add("Satuan");
            dtUpah.Columns.Add("Tarif Upah (Rp)", typeof(decimal));
            _moduleTables["UPAH"] = dtUpah;

            DataTable dtAlat = new DataTable();
            dtAlat.Columns.Add("Kode Alat");
            dtAlat.Columns.Add("Nama Peralatan");
            dtAlat.Columns.Add("Satuan Sewa");
            dtAlat.Columns.Add("Tarif Sewa (Rp)", typeof(decimal));
            _moduleTables["ALAT"] = dtAlat;

            DataTable dtAnalisa = new DataTable();
            dtAnalisa.Columns.Add("Kode AHS");
            dtAnalisa.Columns.Add("Item Pekerjaan");
            dtAnalisa.Columns.Add("Satuan");
            dtAnalisa.Columns.Add("Divisi");
            dtAnalisa.Columns.Add("Koefisien / Komponen");
            dtAnalisa.Columns.Add("Biaya Satuan AHS (Rp)", typeof(decimal));
            dtAnalisa.Columns.Add("Provinsi");
            dtAnalisa.Columns.Add("Kabupaten/Kota");
            _moduleTables["ANALISA"] = dtAnalisa;

            DataTable dtRab = new DataTable();
            dtRab.Columns.Add("Kode Proyek");
            dtRab.Columns.Add("No");
            dtRab.Columns.Add("Divisi");
            dtRab.Columns.Add("Uraian Pekerjaan");
            dtRab.Columns.Add("Volume", typeof(decimal));
            dtRab.Columns.Add("Satuan");
            dtRab.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
            // An expression column computed by the DataTable itself, so it cannot be set directly.
            // For example, Volume 12.5 with Harga Satuan 80000 gives 1000000. The BOQ table below
            // has a plain Total column, which must be filled in explicitly.
            dtRab.Columns.Add("Total Biaya (Rp)", typeof(decimal), "Volume * [Harga Satuan (Rp)]");
            _moduleTables["RAB"] = dtRab;

            DataTable dtBoq = new DataTable();
            dtBoq.Columns.Add("Kode Proyek", typeof(string));
            dtBoq.Columns.Add("No");
            dtBoq.Columns.Add("Divisi");
            dtBoq.Columns.Add("Uraian Pekerjaan");
            dtBoq.Columns.Add("Volume", typeof(decimal));
            dtBoq.Columns.Add("Satuan");
            dtBoq.Columns.Add("Harga Satuan (Rp)", typeof(decimal));
            dtBoq.Columns.Add("Total Biaya (Rp)", typeof(decimal));
            if (!dtBoq.Columns.Contains("Kode Proyek"))
                dtBoq.Columns.Add("Kode Proyek", typeof(string));
            _moduleTables["BOQ"] = dtBoq;

            DataTable dtLaporan = new DataTable();
            dtLaporan.Columns.Add("Kategori Laporan");
            dtLaporan.Columns.Add("Deskripsi File");
            dtLaporan.Columns.Add("Status Ready");
            _moduleTables["LAPORAN"] = dtLaporan;

            string statusRab = _moduleTables.ContainsKey("RAB") && _moduleTables["RAB"].Rows.Count > 0 ? "READY" : "BELUM SIAP";
            string statusBoq = _moduleTables.ContainsKey("BOQ") && _moduleTables["BOQ"].Rows.Count > 0 ? "READY" : "BELUM SIAP";
            string statusJadwal = _moduleTables.ContainsKey("JADWAL") && _moduleTables["JADWAL"].Rows.Count > 0 ? "READY" : "BELUM SIAP";

            dtLaporan.Rows.Add("Laporan RAB", "Rencana Anggaran Biaya — Format PDF", statusRab);
            dtLaporan.Rows.Add("Laporan BOQ", "Bill of Quantities — Format PDF", statusBoq);
            dtLaporan.Rows.Add("Kurva-S", "Time Schedule / Kurva-S — Format PDF", statusJadwal);

            DataTable dtProfil = new DataTable();
            dtProfil.Columns.Add("Nama Perusahaan");
            dtProfil.Columns.Add("Alamat");
            dtProfil.Columns.Add("Telepon");
            dtProfil.Columns.Add("Email");
            dtProfil.Columns.Add("Logo", typeof(byte[]));
            dtProfil.Columns.Add("Nama Drafter");
            dtProfil.Columns.Add("Jabatan Drafter");
            dtProfil.Columns.Add("Nama Penyetuju");
            dtProfil.Columns.Add("Jabatan Penyetuju");
            // PROFIL always starts with exactly one row, holding empty company fields, no logo,
            // and default titles for the drafter and approver.
            dtProfil.Rows.Add("", "", "", "", null, "", "Drafter", "", "Direktur");
            _moduleTables["PROFIL"] = dtProfil;

            // --- MODUL JADWAL ---
            DataTable dtJadwal = new DataTable();
            // Unlike most tables, every JADWAL column is typed, so weights are decimals and week
            // numbers are integers.
            dtJadwal.Columns.Add("Kode Proyek", typeof(string));
            dtJadwal.Columns.Add("Divisi", typeof(string));
            dtJadwal.Columns.Add("Uraian Pekerjaan", typeof(string));
            dtJadwal.Columns.Add("Bobot (%)", typeof(decimal));
            dtJadwal.Columns.Add("Minggu Mulai", typeof(int));
            dtJadwal.Columns.Add("Durasi (Minggu)", typeof(int));
            _moduleTables["JADWAL"] = dtJadwal;

            // --- REALISASI MINGGUAN BASELINE ---
            DataTable dtRealisasi = new DataTable();
            // Each row holds one week's cumulative realised percentage for one project.
            dtRealisasi.Columns.Add("Kode Proyek", typeof(string));
            dtRealisasi.Columns.Add("Minggu Ke", typeof(int));
            dtRealisasi.Columns.Add("Realisasi Kumulatif (%)", typeof(decimal));
            _moduleTables["JADWAL_REALISASI"] = dtRealisasi;

            if (_moduleTables.ContainsKey("PROYEK") && _moduleTables["PROYEK"].Rows.Count > 0)
            {
                _kodeProyekAktif = _moduleTables["PROYEK"].Rows[0]["Kode Proyek"]?.ToString() ?? "";
            }
        }

        // ======================================================================
        // MESIN TEMPLATE EXCEL MASTER DATA (+ PROVINSI & KABUPATEN/KOTA)
        // ======================================================================
        private void SaveMasterTemplate(string tableName, string fileName, string[] headers)
        {
            string provinsi;
            string kabupatenKota;

            using (FormPilihWilayah frm = new FormPilihWilayah(_moduleTables))
            {
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return;

                provinsi = frm.ProvinsiTerpilih;
                kabupatenKota = frm.KabupatenTerpilih;
            }

            using (SaveFileDialog sfd = new SaveFileDialog { Title = "Simpan Template Excel", Filter = "Excel Workbook (*.xlsx)|*.xlsx", FileName = fileName })
            {
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                    {
                        var ws = wb.Worksheets.Add(tableName);

                        for (int i = 0; i < headers.Length; i++)
                            ws.Cell(1, i + 1).Value = headers[i];

                        ws.Row(1).Style.Font.Bold = true;
                        ws.SheetView.FreezeRows(1);

                        // Array.IndexOf gives -1 for a missing header, so adding 1 turns it into 0
                        // and the check below sees it as absent. Otherwise the result is the
                        // 1-based Excel column. For headers { "Kode", "Nama", "Satuan", "Harga",
                        // "Provinsi", "Kabupaten/Kota" } this gives 5 and 6.
                        int provIndex = Array.IndexOf(headers, "Provinsi") + 1;
                        int kabIndex = Array.IndexOf(headers, "Kabupaten/Kota") + 1;

                        if (provIndex > 0 && kabIndex > 0)
                        {
                            // Rows 2 to 201 give room for 200 data rows with the region already
                            // filled in.
                            const int maxRow = 201;

                            for (int r = 2; r <= maxRow; r++)
                            {
                                ws.Cell(r, provIndex).Value = provinsi;
                                ws.Cell(r, kabIndex).Value = kabupatenKota;
                            }

                            var provCol = ws.Column(provIndex);
                            var kabCol = ws.Column(kabIndex);

                            // The whole region columns get a grey fill, so users can see which
                            // columns they cannot edit.
                            provCol.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromArgb(226, 232, 240);
                            kabCol.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromArgb(226, 232, 240);

                            // Every cell in the header columns up to row 201 is unlocked first,
                            // and then the two region ranges are locked again. Under protection
                            // only those region cells are blocked. Cells outside this range keep
                            // Excel's default locked style, so they cannot be edited once the
                            // sheet is protected.
                            ws.Range(1, 1, maxRow, headers.Length).Style.Protection.Locked = false;
                            ws.Range(2, provIndex, maxRow, provIndex).Style.Protection.Locked = true;
                            ws.Range(2, kabIndex, maxRow, kabIndex).Style.Protection.Locked = true;

                            // No password is passed, so protection stops accidental edits in
                            // Excel.
                            ws.Protect(ClosedXML.Excel.XLProtectionAlgorithm.Algorithm.SimpleHash);

                            // The note sits on the Provinsi header cell and names the locked
                            // region and why it cannot be changed.
                            ws.Cell(1, provIndex).CreateComment().AddText(
                                $"Wilayah template ini sudah dikunci ke: {provinsi} - {kabupatenKota}. " +
                                $"Kolom ini tidak bisa diubah agar upload tidak ditolak karena salah ketik.");
                        }

                        // Column widths are fitted after the region values are written, so long
                        // region names are not cut off.
                        ws.Columns().AdjustToContents();
                        wb.SaveAs(sfd.FileName);

                        // Shown only after SaveAs returns. Exceptions from writing the file are
                        // not caught in this method.
                        MessageBox.Show(
                            $"Template Excel untuk wilayah \"{provinsi} - {kabupatenKota}\" berhasil dibuat.\n\n" +
                            $"Kolom Provinsi & Kabupaten/Kota sudah otomatis terisi dan dikunci supaya tidak salah ketik.",
                            "Template Excel",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                }
            }
        }
    }
}
