/*
 * Partial of MainForm that styles WinForms controls with fixed sizes, colours and the Segoe UI
 * font. StyleActionButton turns a button into a flat, borderless header button at a given x.
 * CreateDashboardCard lays out a dark card panel, puts a grey title label and a large green value
 * label (starting at "0") inside it, and adds both to the card. Callers pass in controls they have
 * already created and still have to add the card or button to a parent themselves.
 */
using System.Drawing;
using System.Windows.Forms;
using RABProApp.Services;
using System.Text.Json;
using System.Net.Http;

namespace RABProApp.Forms
{
    public partial class MainForm : Form
    {
        // Style tombol utama di header pojok kanan atas
        private void StyleActionButton(Button btn, string text, Color bg, int xPos)
        {
            btn.Text = text;
            // Only x is a parameter; y is always 0, so buttons placed side by side must differ in
            // xPos by at least the 110-pixel width to avoid overlapping.
            btn.Location = new Point(xPos, 0); // Di area header
            btn.Size = new Size(110, 36);
            btn.BackColor = bg;
            btn.ForeColor = Color.White;
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 0;
            btn.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btn.Cursor = Cursors.Hand;
        }


        // Buat kartu dasbor estetik
        private void CreateDashboardCard(Panel card, Label title, Label value, string titleText, int left, int top)
        {
            card.Left = left;
            card.Top = top;
            // Inside the 190-pixel card, both labels start at x 15 and are 160 wide, leaving 15
            // pixels of margin on each side.
            card.Width = 190;
            card.Height = 135;
            card.BackColor = Color.FromArgb(30, 41, 59); // Warna card gelap
            
            title.Text = titleText;
            title.Left = 15;
            title.Top = 15;
            title.Width = 160;
            title.Height = 25;
            title.Font = new Font("Segoe UI", 8.5F, FontStyle.Bold);
            title.ForeColor = Color.FromArgb(148, 163, 184);

            value.Text = "0";
            value.Left = 15;
            value.Top = 50;
            value.Width = 160;
            // The value label runs from y 50 to 105, which stays inside the 135-pixel card height;
            // AutoEllipsis shortens text that is too wide for 160 pixels instead of clipping it.
            value.Height = 55; // Dipertinggi agar tidak terpotong
            value.Font = new Font("Segoe UI", 17F, FontStyle.Bold);
            value.ForeColor = Color.FromArgb(52, 211, 153);
            value.AutoEllipsis = true;

            card.Controls.Add(title);
            card.Controls.Add(value);
        }

    }
}
