/*
 * Draws two cumulative percentage series as line charts against a week axis on a panel that
 * repaints in full on every resize. SetData copies the arrays into _rencana and _realisasi and
 * invalidates the panel. OnPaint then lays out a fixed-margin plot area, grid, labels and legend.
 * Every point goes through XDari and YDari, so both curves share one scale. The week count is the
 * longer array minus its index 0, and GambarKurva draws each polyline with markers up to a chosen
 * last index.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// Double-buffered S-curve chart for FormKurvaS: planned and realised cumulative percentages
    /// per week. Index 0 of both arrays is the zero baseline, weeks are 1..n.
    /// </summary>
    public class ChartKurvaSPanel : Panel
    {
        // ─── Warna (palette of FormKurvaS) ───────────────────────────────────
        private static readonly Color WarnaLatar     = Color.FromArgb(30, 41, 59);    // Slate 800
        private static readonly Color WarnaArea      = Color.FromArgb(15, 23, 42);    // Slate 900
        private static readonly Color WarnaGrid      = Color.FromArgb(51, 65, 85);    // Slate 700
        private static readonly Color WarnaSumbu     = Color.FromArgb(100, 116, 139); // Slate 500
        private static readonly Color WarnaTeks      = Color.FromArgb(203, 213, 225); // Slate 300
        private static readonly Color WarnaRencana   = Color.FromArgb(79, 70, 229);   // Indigo 600
        private static readonly Color WarnaRealisasi = Color.FromArgb(52, 211, 153);  // Emerald 400

        /// <summary>
        /// Neither array is ever null: both start empty and SetData turns a null argument into an
        /// empty array, so OnPaint reads Length without checks.
        /// </summary>
        private decimal[] _rencana = Array.Empty<decimal>();
        private decimal[] _realisasi = Array.Empty<decimal>();

        public ChartKurvaSPanel()
        {
            // All positions scale with Width and Height. ResizeRedraw repaints the whole area on
            // resize, and double buffering hides the full redraw.
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = WarnaLatar;
        }

        /// <summary>Stores copies of both cumulative series and redraws.</summary>
        public void SetData(decimal[] rencanaKumulatif, decimal[] realisasiKumulatif)
        {
            // Cloning keeps later changes to the caller's arrays off the chart until SetData is
            // called again.
            _rencana = (decimal[]?)rencanaKumulatif?.Clone() ?? Array.Empty<decimal>();
            _realisasi = (decimal[]?)realisasiKumulatif?.Clone() ?? Array.Empty<decimal>();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            using var font = new Font("Segoe UI", 8.5f);
            using var fontBold = new Font("Segoe UI", 9f, FontStyle.Bold);
            using var brushTeks = new SolidBrush(WarnaTeks);

            // Plot area inside fixed margins: Y labels left, legend top, X labels and title below.
            var area = new Rectangle(65, 35, Width - 65 - 25, Height - 35 - 50);
            // If either side is under 40 pixels, only the background is drawn; e.g. Height 120
            // gives 120 - 35 - 50 = 35, so painting stops here.
            if (area.Width < 40 || area.Height < 40) return;

            using (var b = new SolidBrush(WarnaArea)) g.FillRectangle(b, area);

            // Index 0 is the baseline, so length 5 gives 4 weeks. Both arrays empty gives -1 and a
            // single element gives 0, and either shows the no-data text instead.
            int minggu = Math.Max(_rencana.Length, _realisasi.Length) - 1;
            if (minggu < 1)
            {
                var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString("Belum ada data jadwal.", fontBold, brushTeks, area, sf);
                return;
            }

            using var penGrid = new Pen(WarnaGrid) { DashStyle = DashStyle.Dot };
            using var penSumbu = new Pen(WarnaSumbu, 1.5f);

            // Y axis: 0-100 % with a grid line every 10 %, labelled every 20 %.
            for (int p = 0; p <= 100; p += 10)
            {
                float y = YDari(area, p);
                g.DrawLine(penGrid, area.Left, y, area.Right, y);
                if (p % 20 == 0)
                {
                    string t = p + "%";
                    var sz = g.MeasureString(t, font);
                    g.DrawString(t, font, brushTeks, area.Left - sz.Width - 6, y - sz.Height / 2);
                }
            }

            // X axis: week 0..n, labels thinned so they never overlap.
            int langkah = Math.Max(1, (int)Math.Ceiling(minggu / (area.Width / 32f)));
            // langkah divides the weeks by the number of 32-pixel label slots; e.g. 52 weeks over
            // 640 pixels gives 20 slots and ceil(52 / 20) = 3, so every third week gets a label.
            for (int m = 0; m <= minggu; m++)
            {
                float x = XDari(area, m, minggu);
                // The last week is always labelled even off the step; with 52 weeks and step 3 the
                // labels are 0, 3, …, 51 and 52.
                if (m % langkah != 0 && m != minggu) continue;
                g.DrawLine(penGrid, x, area.Top, x, area.Bottom);
                string t = m.ToString();
                var sz = g.MeasureString(t, font);
                g.DrawString(t, font, brushTeks, x - sz.Width / 2, area.Bottom + 4);
            }

            g.DrawLine(penSumbu, area.Left, area.Top, area.Left, area.Bottom);
            g.DrawLine(penSumbu, area.Left, area.Bottom, area.Right, area.Bottom);

            // Axis titles.
            string judulX = "Minggu ke-";
            var szX = g.MeasureString(judulX, fontBold);
            g.DrawString(judulX, fontBold, brushTeks, area.Left + (area.Width - szX.Width) / 2, area.Bottom + 24);
            g.DrawString("Progres Kumulatif (%)", fontBold, brushTeks, 8, 10);

            // The planned curve spans every week. Realisation counts as entered up to its last
            // week above 0; the zero weeks after it are not drawn as a fall back to 0.
            GambarKurva(g, area, _rencana, _rencana.Length - 1, minggu, WarnaRencana);
            // FindLastIndex gives -1 when no value is above 0 and 0 when only the baseline is, and
            // the check below draws no _realisasi curve in either case.
            int akhirRealisasi = Array.FindLastIndex(_realisasi, v => v > 0);
            if (akhirRealisasi > 0)
                GambarKurva(g, area, _realisasi, akhirRealisasi, minggu, WarnaRealisasi);

            // Legend, top right.
            GambarLegenda(g, fontBold, brushTeks, new[] { ("Rencana", WarnaRencana), ("Realisasi", WarnaRealisasi) }, area.Right);
        }

        /// <summary>
        /// Linear map from week 0 at area.Left to totalMinggu at area.Right; e.g. week 2 of 4 in a
        /// 400-wide area starting at 65 gives 265. Callers pass totalMinggu of at least 1.
        /// </summary>
        private static float XDari(Rectangle area, int minggu, int totalMinggu) =>
            area.Left + area.Width * (float)minggu / totalMinggu;

        /// <summary>
        /// Screen y grows downward, so 0 % maps to area.Bottom and 100 % to area.Top; e.g. 25 % in
        /// a 200-high area ending at 235 gives 185.
        /// </summary>
        private static float YDari(Rectangle area, decimal persen)
        {
            // Values outside 0-100 % are clamped to the plot.
            float p = (float)Math.Max(0m, Math.Min(100m, persen));
            return area.Bottom - area.Height * p / 100f;
        }

        /// <summary>
        /// Reads data[0..sampai], so data needs sampai + 1 values. It returns when sampai &lt; 1
        /// because a line needs two points. The 7-pixel markers are centred on each point and drawn
        /// after the line.
        /// </summary>
        private static void GambarKurva(Graphics g, Rectangle area, decimal[] data, int sampai, int totalMinggu, Color warna)
        {
            if (sampai < 1) return;
            var titik = new PointF[sampai + 1];
            for (int m = 0; m <= sampai; m++)
                titik[m] = new PointF(XDari(area, m, totalMinggu), YDari(area, data[m]));

            using (var pen = new Pen(warna, 2.5f) { LineJoin = LineJoin.Round })
                g.DrawLines(pen, titik);
            using var brush = new SolidBrush(warna);
            foreach (var t in titik)
                g.FillEllipse(brush, t.X - 3.5f, t.Y - 3.5f, 7, 7);
        }

        /// <summary>
        /// Places items leftward from kanan, looping in reverse so the first item ends up leftmost.
        /// Each step moves left by the text width, then 26 pixels for a 20-pixel colour line with a
        /// 6-pixel gap, then 14 before the next item.
        /// </summary>
        private static void GambarLegenda(Graphics g, Font font, Brush brushTeks, (string Teks, Color Warna)[] item, int kanan)
        {
            float x = kanan;
            for (int i = item.Length - 1; i >= 0; i--)
            {
                var sz = g.MeasureString(item[i].Teks, font);
                x -= sz.Width;
                g.DrawString(item[i].Teks, font, brushTeks, x, 10);
                x -= 26;
                using var pen = new Pen(item[i].Warna, 3f);
                g.DrawLine(pen, x, 10 + sz.Height / 2, x + 20, 10 + sz.Height / 2);
                x -= 14;
            }
        }
    }
}
