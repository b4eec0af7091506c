/*
 * Shows a dark-themed fixed dialog with three report choices: RAB, BOQ and Kurva-S. Each choice
 * first checks that its table in the shared module-table dictionary exists and has rows. If the
 * table is missing or empty, it shows an information message and stops. Otherwise it passes the
 * work to a method on the parent form, but only when that parent is a MainForm. The constructor
 * stores the dictionary and the parent and builds every control once. The Batal button is the
 * form's CancelButton and carries DialogResult.Cancel, so Escape or a click on it closes the
 * dialog.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    public class FormPilihLaporan : Form
    {
        /// <summary>
        /// This palette is shared by InitializeForm and CreateReportButton, and the hover handlers
        /// switch between ColorBackground and ColorPrimary, so changing a value here changes both
        /// the resting and the hover look.
        /// </summary>
        private readonly Color ColorBackground = Color.FromArgb(15, 23, 42);
        private readonly Color ColorPanel = Color.FromArgb(30, 41, 59);
        private readonly Color ColorBorder = Color.FromArgb(71, 85, 105);
        private readonly Color ColorText = Color.FromArgb(226, 232, 240);
        private readonly Color ColorTextMuted = Color.FromArgb(148, 163, 184);
        private readonly Color ColorPrimary = Color.FromArgb(79, 70, 229);

        /// <summary>
        /// Only the keys "RAB", "BOQ" and "JADWAL" are read here, and the dictionary is kept by
        /// reference, so rows added after the dialog opens count on the next click.
        /// </summary>
        private readonly Dictionary<string, DataTable> _moduleTables;
        /// <summary>
        /// It is used only when it is a MainForm; with any other form type, the report buttons do
        /// nothing once their data check passes.
        /// </summary>
        private readonly Form _parentForm;
        private IContainer? components = null;

        public FormPilihLaporan(Dictionary<string, DataTable> moduleTables, Form parentForm)
        {
            _moduleTables = moduleTables;
            _parentForm = parentForm;
            InitializeForm();
        }

        private void InitializeForm()
        {
            this.Text = "Laporan";
            // The absolute Left/Top values below assume this fixed outer size; for example, Batal
            // sits at Top 350, just below the panel, which ends at 90 + 245 = 335.
            this.Size = new Size(430, 430);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.BackColor = ColorBackground;
            this.ForeColor = ColorText;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            // ===== HEADER =====
            Label lblTitle = new Label
            {
                Text = "LAPORAN",
                Left = 25,
                Top = 20,
                Width = 360,
                Height = 32,
                Font = new Font("Segoe UI", 15f, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent
            };

            Label lblSubtitle = new Label
            {
                Text = "Pilih jenis laporan yang ingin dibuat",
                Left = 25,
                Top = 53,
                Width = 360,
                Height = 25,
                Font = new Font("Segoe UI", 9f, FontStyle.Regular),
                ForeColor = ColorTextMuted,
                BackColor = Color.Transparent
            };

            // ===== PANEL PEMILIHAN TIPE =====
            Panel panelButtons = new Panel
            {
                Left = 20,
                Top = 90,
                Width = 375,
                Height = 245,
                BackColor = ColorPanel
            };

            // The buttons are placed 65 px apart (20, 85, 150) with height 50, leaving 15 px gaps;
            // the last one ends at 200, inside the 245 px panel.
            Button btnRAB = CreateReportButton("📑   Laporan RAB", 20, 20);
            // Report buttons have no DialogResult, so the dialog stays open after a report starts
            // and another can be picked.
            btnRAB.Click += (s, e) => CetakRAB();

            Button btnBOQ = CreateReportButton("📋   Laporan BOQ", 20, 85);
            btnBOQ.Click += (s, e) => CetakBOQ();

            Button btnKurvaS = CreateReportButton("📈   Kurva-S", 20, 150);
            btnKurvaS.Click += (s, e) => LihatKurvaS();

            panelButtons.Controls.Add(btnRAB);
            panelButtons.Controls.Add(btnBOQ);
            panelButtons.Controls.Add(btnKurvaS);

            // ===== TOMBOL BAWAH =====
            Button btnBatal = new Button
            {
                Text = "✕  Batal",
                Left = 145,
                Top = 350,
                Width = 120,
                Height = 38,
                BackColor = Color.FromArgb(71, 85, 105),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                DialogResult = DialogResult.Cancel
            };
            btnBatal.FlatAppearance.BorderSize = 0;
            // MouseLeave must restore exactly the colour set in the initializer, or the button
            // keeps its hover shade.
            btnBatal.MouseEnter += (s, e) => btnBatal.BackColor = Color.FromArgb(100, 116, 139);
            btnBatal.MouseLeave += (s, e) => btnBatal.BackColor = Color.FromArgb(71, 85, 105);

            // With CancelButton set, Escape triggers btnBatal, and its DialogResult.Cancel makes a
            // modal ShowDialog close and return Cancel.
            CancelButton = btnBatal;

            Controls.Add(lblTitle);
            Controls.Add(lblSubtitle);
            Controls.Add(panelButtons);
            Controls.Add(btnBatal);
        }

        /// <summary>
        /// Builds one uniformly styled report button at the given panel position and leaves the
        /// Click handler to the caller; the left padding of 15 keeps the left-aligned text off the
        /// border.
        /// </summary>
        private Button CreateReportButton(string text, int left, int top)
        {
            Button btn = new Button
            {
                Text = text,
                Left = left,
                Top = top,
                Width = 335,
                Height = 50,
                BackColor = ColorBackground,
                ForeColor = ColorText,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(15, 0, 0, 0),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderColor = ColorBorder;
            btn.FlatAppearance.BorderSize = 1;

            // Each lambda captures its own btn, so hovering recolours only that button.
            btn.MouseEnter += (s, e) =>
            {
                btn.BackColor = ColorPrimary;
                btn.ForeColor = Color.White;
            };
            btn.MouseLeave += (s, e) =>
            {
                btn.BackColor = ColorBackground;
                btn.ForeColor = ColorText;
            };

            return btn;
        }

        private void CetakRAB()
        {
            // A missing key and a table with zero rows both count as empty, and ContainsKey runs
            // first so the indexer never throws; for example, a "RAB" table with 0 rows shows the
            // message and returns without calling the parent.
            if (!_moduleTables.ContainsKey("RAB") || _moduleTables["RAB"].Rows.Count == 0)
            {
                MessageBox.Show("Data RAB masih kosong.\n\nSilakan buat data RAB terlebih dahulu.", "Laporan RAB", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The pattern match both tests the type and casts it; if the parent is not a MainForm,
            // the click does nothing further.
            if (_parentForm is MainForm mainForm)
            {
                mainForm.CetakLaporanRabPdfDariMenu();
            }
        }

        private void CetakBOQ()
        {
            // This is the same guard as in CetakRAB, applied to the "BOQ" table.
            if (!_moduleTables.ContainsKey("BOQ") || _moduleTables["BOQ"].Rows.Count == 0)
            {
                MessageBox.Show("Data BOQ masih kosong.\n\nSilakan generate BOQ terlebih dahulu.", "Laporan BOQ", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (_parentForm is MainForm mainForm)
            {
                mainForm.CetakLaporanBoqPdfDariMenu();
            }
        }

        private void LihatKurvaS()
        {
            // Kurva-S depends on schedule rows, so this checks "JADWAL" rather than the RAB table.
            if (!_moduleTables.ContainsKey("JADWAL") || _moduleTables["JADWAL"].Rows.Count == 0)
            {
                MessageBox.Show("Data jadwal masih kosong.\n\nSilakan buat atau sinkronkan jadwal terlebih dahulu.", "Kurva-S", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (_parentForm is MainForm mainForm)
            {
                mainForm.CetakLaporanKurvaSPdfDariMenu();
            }
        }

        /// <summary>
        /// The components container is disposed only when disposing is true and the container
        /// exists; base.Dispose then handles the form itself.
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
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "FormPilihLaporan";
        }
    }
}
