/*
 * Turns a project's work schedule into a planned S-curve and lets the user enter realised
 * cumulative progress per week beside it. The constructor runs four steps in a fixed order:
 * BuildForm creates the controls, and HitungRencana derives the week count and the planned
 * cumulative series. BuatTabelTampilan then fills the weekly grid from that series and any stored
 * realisation, and PerbaruiGrafik passes both series to the chart. Each refresh also rewrites the
 * active project's rows in the realisation table passed in, while rows of other projects are
 * skipped on reads and kept on writes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// Form standalone Kurva-S (Time Schedule).
    /// Tabel mingguan: Minggu Ke | Rencana Mingguan (%) | Rencana Kumulatif (%) | Realisasi Kumulatif (%)
    /// </summary>
    public class FormKurvaS : Form
    {
        // ─── Warna ──────────────────────────────────────────────────────────
        private static readonly Color WarnaLatar = Color.FromArgb(30, 41, 59);
        private static readonly Color WarnaAksen = Color.FromArgb(79, 70, 229);
        private static readonly Color WarnaAbu   = Color.FromArgb(100, 116, 139);

        // ─── Dependensi ─────────────────────────────────────────────────────
        private readonly DataTable _dtJadwal;           // Jadwal (Minggu Mulai, Durasi, Bobot)
        /// <summary>
        /// Shared with the caller and changed in place: each refresh replaces the active project's
        /// rows.
        /// </summary>
        private readonly DataTable _dtRealisasi;         // Realisasi (Minggu Ke, Realisasi Kumulatif)
        private readonly string    _kodeProyekAktif;

        // ─── Data yang dihitung ──────────────────────────────────────────────
        private int              _totalMinggu;
        /// <summary>
        /// Indexed by week number, with index 0 fixed at 0. Its length is always _totalMinggu + 1.
        /// </summary>
        private decimal[]        _rencanaKumulatif = Array.Empty<decimal>();

        // ─── Controls ────────────────────────────────────────────────────────
        private ChartKurvaSPanel  chartPanel = null!;
        private DataGridView      dgvMingguan = null!;
        /// <summary>
        /// The grid's data source. Only its Realisasi Kumulatif column is editable, and
        /// PerbaruiGrafik reads and clamps that column.
        /// </summary>
        private DataTable         _dtTampilan = null!;

        private System.ComponentModel.IContainer? components = null;

        // ─────────────────────────────────────────────────────────────────────
        public FormKurvaS(DataTable dtJadwal, DataTable dtRealisasi, string kodeProyekAktif)
        {
            _dtJadwal        = dtJadwal;
            _dtRealisasi     = dtRealisasi;
            // A null code becomes empty, so where a Kode Proyek column exists, only rows with an
            // empty or null code count as this project's.
            _kodeProyekAktif = kodeProyekAktif ?? "";

            Text          = "Kurva-S — Time Schedule";
            Size          = new Size(950, 720);
            StartPosition = FormStartPosition.CenterParent;
            BackColor     = WarnaLatar;
            ForeColor     = Color.White;
            Font          = new Font("Segoe UI", 9.5f);
            MinimumSize   = new Size(750, 500);

            BuildForm();
            HitungRencana();
            BuatTabelTampilan();
            PerbaruiGrafik();
        }

        // ─── UI Building ──────────────────────────────────────────────────────
        private void BuildForm()
        {
            // --- Header ---
            var lblHeader = new Label
            {
                Text      = "📈 Kurva-S — Rencana vs Realisasi",
                Dock      = DockStyle.Top,
                Height    = 40,
                Font      = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding   = new Padding(15, 0, 0, 0)
            };

            // --- Toolbar tombol ---
            var pnlToolbar = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = WarnaLatar };

            var btnRefresh = new Button
            {
                Text      = "🔄 Perbarui Grafik dari Realisasi",
                Location  = new Point(15, 10),
                Size      = new Size(230, 36),
                BackColor = WarnaAksen,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor    = Cursors.Hand
            };
            btnRefresh.FlatAppearance.BorderSize = 0;
            // Refresh commits the grid edit, rewrites the realisation rows and redraws. Tutup only
            // closes, so edits made since the last refresh are not written to _dtRealisasi by
            // closing.
            btnRefresh.Click += (s, e) => PerbaruiGrafik();
            pnlToolbar.Controls.Add(btnRefresh);

            var btnTutup = new Button
            {
                Text      = "❌ Tutup",
                Location  = new Point(255, 10),
                Size      = new Size(110, 36),
                BackColor = WarnaAbu,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor    = Cursors.Hand
            };
            btnTutup.FlatAppearance.BorderSize = 0;
            btnTutup.Click += (s, e) => Close();
            pnlToolbar.Controls.Add(btnTutup);

            // --- Chart Panel ---
            chartPanel = new ChartKurvaSPanel
            {
                Dock   = DockStyle.Top,
                Height = 330,
                Margin = new Padding(15)
            };

            // --- Panel label keterangan ---
            var lblKeterangan = new Label
            {
                Text      = "Isi kolom \"Realisasi Kumulatif (%)\" tiap minggu, lalu klik \"Perbarui Grafik\" di bawah.",
                Dock      = DockStyle.Top,
                Height    = 28,
                ForeColor = Color.FromArgb(203, 213, 225),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding   = new Padding(15, 5, 0, 0)
            };

            // --- DataGridView tabel mingguan ---
            dgvMingguan = new DataGridView
            {
                Dock                  = DockStyle.Fill,
                BackgroundColor       = WarnaLatar,
                BorderStyle           = BorderStyle.None,
                AllowUserToAddRows    = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible     = false,
                AutoSizeColumnsMode   = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode         = DataGridViewSelectionMode.FullRowSelect
            };
            dgvMingguan.DefaultCellStyle.BackColor  = Color.FromArgb(51, 65, 85);
            dgvMingguan.DefaultCellStyle.ForeColor  = Color.White;
            dgvMingguan.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(37, 99, 235);
            dgvMingguan.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dgvMingguan.EnableHeadersVisualStyles = false;

            // Susun Docking: Fill harus pertama, lalu item Top/Bottom
            Controls.Add(dgvMingguan);
            Controls.Add(lblKeterangan);
            Controls.Add(chartPanel);
            Controls.Add(lblHeader);
            Controls.Add(pnlToolbar);
        }

        // ─── Hitung Rencana Kumulatif ─────────────────────────────────────────
        private void HitungRencana()
        {
            // The first pass finds the last week any active-project task reaches. The second
            // spreads each task's weight evenly over its weeks and sums these into a running
            // total. Example: task A (week 1, 2 weeks, weight 40) and task B (week 2, 3 weeks,
            // weight 60) give weekly plans 20, 40, 20, 20 and a cumulative curve of 20, 60, 80,
            // 100. Starting at 1 lets an empty schedule still yield one week at 0%.
            _totalMinggu = 1;
            foreach (DataRow r in _dtJadwal.Rows)
            {
                // Only rows of the active project count. The second pass uses the same filter, so
                // both passes see the same rows.
                if (MilikProyekLain(r))
                    continue;

                // Missing or unparsable values parse to 0 and are raised to 1, so such a task
                // counts as starting in week 1 and lasting one week.
                int.TryParse(r["Minggu Mulai"]?.ToString(), out int mulai);
                int.TryParse(r["Durasi (Minggu)"]?.ToString(), out int dur);
                if (mulai < 1) mulai = 1;
                if (dur < 1) dur = 1;
                int akhir = mulai + dur - 1;
                if (akhir > _totalMinggu) _totalMinggu = akhir;
            }

            // Bobot tiap pekerjaan dibagi rata sepanjang durasinya
            var rencanaMingguan = new decimal[_totalMinggu + 1];
            foreach (DataRow r in _dtJadwal.Rows)
            {
                if (MilikProyekLain(r))
                    continue;

                // An unparsable weight counts as 0, so the task can lengthen the schedule but adds
                // nothing to the curve.
                decimal.TryParse(r["Bobot (%)"]?.ToString(), out decimal bobot);
                int.TryParse(r["Minggu Mulai"]?.ToString(), out int mulai);
                int.TryParse(r["Durasi (Minggu)"]?.ToString(), out int dur);
                if (mulai < 1) mulai = 1;
                if (dur < 1) dur = 1;

                decimal bobotPerMinggu = bobot / dur;
                for (int m = mulai; m <= mulai + dur - 1; m++)
                {
                    // Always true: the first pass set _totalMinggu from the same rows with the
                    // same clamping, so this only guards the array bound.
                    if (m <= _totalMinggu)
                    {
                        rencanaMingguan[m] += bobotPerMinggu;
                    }
                }
            }

            // Running sum of the weekly plan. It ends at the total of all weights, which is 100
            // only when the schedule's weights add up to 100.
            _rencanaKumulatif = new decimal[_totalMinggu + 1];
            _rencanaKumulatif[0] = 0;
            for (int m = 1; m <= _totalMinggu; m++)
            {
                _rencanaKumulatif[m] = _rencanaKumulatif[m - 1] + rencanaMingguan[m];
            }

            // Dibulatkan agar tetap presisi 2 desimal
            for (int m = 0; m <= _totalMinggu; m++)
                _rencanaKumulatif[m] = Math.Round(_rencanaKumulatif[m], 2);
        }

        /// <summary>
        /// True when the row's table has a Kode Proyek column and the row belongs to another
        /// project. A null code compares as "" and case is ignored.
        /// </summary>
        private bool MilikProyekLain(DataRow r) =>
            r.Table.Columns.Contains("Kode Proyek") &&
            !string.Equals(r["Kode Proyek"] != DBNull.Value ? r["Kode Proyek"]?.ToString() ?? "" : "",
                           _kodeProyekAktif, StringComparison.OrdinalIgnoreCase);

        // ─── Isi Tabel Mingguan ───────────────────────────────────────────────
        private void BuatTabelTampilan()
        {
            _dtTampilan = new DataTable();
            _dtTampilan.Columns.Add("Minggu Ke", typeof(int));
            _dtTampilan.Columns.Add("Rencana Mingguan (%)", typeof(decimal));
            _dtTampilan.Columns.Add("Rencana Kumulatif (%)", typeof(decimal));
            _dtTampilan.Columns.Add("Realisasi Kumulatif (%)", typeof(decimal));

            for (int m = 1; m <= _totalMinggu; m++)
            {
                // The weekly figure is the difference of the rounded cumulative values, not the
                // raw weekly share, so the weekly column adds up exactly to the cumulative one.
                // Example: weight 10 over 3 weeks gives cumulative 3.33, 6.67, 10.00 and weekly
                // 3.33, 3.34, 3.33.
                decimal rencMingguan   = Math.Round(_rencanaKumulatif[m] - _rencanaKumulatif[m - 1], 2);
                decimal realisasi      = 0;

                // Cari nilai realisasi existing
                foreach (DataRow rr in _dtRealisasi.Rows)
                {
                    // The first row of the active project with a matching week wins. Weeks with
                    // no row, or with only unparsable values, show 0.
                    if (MilikProyekLain(rr)) continue;
                    // An unparsable week number becomes 0 and matches no week.
                    int.TryParse(rr["Minggu Ke"]?.ToString(), out int mkRr);
                    if (mkRr == m)
                    {
                        decimal.TryParse(rr["Realisasi Kumulatif (%)"]?.ToString(), out realisasi);
                        break;
                    }
                }

                _dtTampilan.Rows.Add(m, rencMingguan, Math.Round(_rencanaKumulatif[m], 2), realisasi);
            }

            // Binding generates the grid columns from _dtTampilan, and the lines below look them
            // up by name; Realisasi Kumulatif stays editable.
            dgvMingguan.DataSource = _dtTampilan;

            // Kolom Rencana read-only, Realisasi bisa diedit
            dgvMingguan.Columns["Minggu Ke"]!.ReadOnly             = true;
            dgvMingguan.Columns["Rencana Mingguan (%)"]!.ReadOnly  = true;
            dgvMingguan.Columns["Rencana Kumulatif (%)"]!.ReadOnly = true;
        }

        // ─── Ambil Data Tabel Tampilan ────────────────────────────────────────
        public DataTable GetDataTampilan()
        {
            // Commits any cell still in edit and runs a refresh, so the returned values are
            // clamped and _dtRealisasi matches them. The copy keeps later grid edits from changing
            // what the caller received.
            dgvMingguan.EndEdit();
            PerbaruiGrafik();
            return _dtTampilan.Copy();
        }

        // ─── Perbarui Grafik ──────────────────────────────────────────────────
        private void PerbaruiGrafik()
        {
            // Commits a cell still in edit mode so the value just typed is included.
            dgvMingguan.EndEdit();

            // Indexed like _rencanaKumulatif, with week 0 left at 0. The removal loop below
            // iterates Select(), an array of the rows, so rows can be removed from the table
            // during the loop.
            var realisasiList = new decimal[_totalMinggu + 1];
            realisasiList[0]  = 0;

            // Sync tabel tampilan → _dtRealisasi (untuk penyimpanan DB)
            foreach (DataRow lama in _dtRealisasi.Select())
                if (!MilikProyekLain(lama)) _dtRealisasi.Rows.Remove(lama);
            // The active project's rows were removed above and it now gets exactly one row per
            // shown week; rows of other projects stay.
            foreach (DataRow dr in _dtTampilan.Rows)
            {
                // Weeks come from the grid's read-only column, so mk stays within 1.._totalMinggu
                // and fits realisasiList.
                int mk = Convert.ToInt32(dr["Minggu Ke"]);
                // A cleared cell holds DBNull, which fails to parse and is stored as 0.
                decimal.TryParse(dr["Realisasi Kumulatif (%)"]?.ToString(), out decimal rk);
                
                // Batasi ke 0-100%
                if (rk < 0) rk = 0;
                if (rk > 100) rk = 100;
                
                // Example: 120 is stored as 100, -5 as 0, and 45.678 is rounded to 45.68. The cell
                // is overwritten with this value so the grid shows what was stored.
                rk = Math.Round(rk, 2);
                dr["Realisasi Kumulatif (%)"] = rk;
                realisasiList[mk] = rk;

                var drNew = _dtRealisasi.NewRow();
                drNew["Minggu Ke"] = mk;
                drNew["Realisasi Kumulatif (%)"] = rk;
                // The project code is set only when the realisation table has that column,
                // matching the filter in MilikProyekLain.
                if (_dtRealisasi.Columns.Contains("Kode Proyek"))
                    drNew["Kode Proyek"] = _kodeProyekAktif;
                _dtRealisasi.Rows.Add(drNew);
            }

            chartPanel.SetData(_rencanaKumulatif, realisasiList);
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
            ClientSize = new Size(900, 700);
            Text = "FormKurvaS";
        }
    }
}
