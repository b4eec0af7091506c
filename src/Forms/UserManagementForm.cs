/*
 * Lists users from UserStore in a read-only grid and lets the operator add or delete accounts.
 * After a successful add or delete, LoadUsers rebinds the grid to a new UserStore.List result.
 * Errors from UserStore are caught and shown in a message box, and the form stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// Admin dialog over UserStore: lists the users with their roles, adds one, deletes the
    /// selected one (never the user who is logged in).
    /// </summary>
    public class UserManagementForm : Form
    {
        private readonly DataGridView dgvUsers;
        private readonly TextBox txtUsername;
        private readonly TextBox txtPassword;
        private readonly ComboBox cmbRole;

        public UserManagementForm()
        {
            Text = "Pengaturan User";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            BackColor = Color.FromArgb(30, 41, 59);
            ForeColor = Color.White;
            Font = new Font("Segoe UI", 9.5f);
            ClientSize = new Size(520, 470);

            Controls.Add(new Label { Text = "Daftar Pengguna", Location = new Point(20, 15), AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold) });

            // ReadOnly with FullRowSelect and no multi-select leaves one whole row current, which
            // BtnHapus_Click reads as the chosen user.
            dgvUsers = new DataGridView
            {
                Location = new Point(20, 45), Size = new Size(480, 200),
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.FromArgb(15, 23, 42), GridColor = Color.FromArgb(51, 65, 85),
                BorderStyle = BorderStyle.None, EnableHeadersVisualStyles = false
            };
            dgvUsers.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(51, 65, 85);
            dgvUsers.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(226, 232, 240);
            dgvUsers.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            dgvUsers.DefaultCellStyle.BackColor = Color.FromArgb(30, 41, 59);
            dgvUsers.DefaultCellStyle.ForeColor = Color.White;
            dgvUsers.DefaultCellStyle.SelectionBackColor = Color.FromArgb(79, 70, 229);
            dgvUsers.DefaultCellStyle.SelectionForeColor = Color.White;
            Controls.Add(dgvUsers);

            var btnHapus = MakeButton("🗑 Hapus User Terpilih", new Point(20, 255), new Size(200, 36), Color.FromArgb(220, 38, 38));
            btnHapus.Click += BtnHapus_Click;

            Controls.Add(new Label { Text = "Tambah Pengguna", Location = new Point(20, 305), AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold) });
            // Username and password share row 340 at x 20 and x 260; AddField puts each box 80
            // pixels right of its caption.
            txtUsername = AddField("Username", 340, 20);
            txtPassword = AddField("Password", 340, 260);
            txtPassword.PasswordChar = '●';

            Controls.Add(new Label { Text = "Role", Location = new Point(20, 385), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            cmbRole = new ComboBox { Location = new Point(100, 382), Width = 140, DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White };
            cmbRole.Items.AddRange(new object[] { "Admin", "User" });
            // Index 1 is "User", so new accounts default to it, and BtnTambah_Click resets to it
            // after each add.
            cmbRole.SelectedIndex = 1;
            Controls.Add(cmbRole);

            var btnTambah = MakeButton("➕ Tambah", new Point(260, 420), new Size(115, 36), Color.FromArgb(79, 70, 229));
            btnTambah.Click += BtnTambah_Click;
            var btnTutup = MakeButton("Tutup", new Point(385, 420), new Size(115, 36), Color.FromArgb(100, 116, 139));
            // Tutup and Escape close with Cancel; this form never returns OK.
            btnTutup.DialogResult = DialogResult.Cancel;
            CancelButton = btnTutup;

            // Fills the grid before the form is shown; a failed load shows a message and leaves
            // the grid empty.
            LoadUsers();
        }

        private TextBox AddField(string caption, int y, int x)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(x, y + 3), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            var txt = new TextBox { Location = new Point(x + 80, y), Width = 140, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(txt);
            return txt;
        }

        private Button MakeButton(string text, Point location, Size size, Color back)
        {
            var btn = new Button { Text = text, Location = location, Size = size, BackColor = back, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            btn.FlatAppearance.BorderSize = 0;
            Controls.Add(btn);
            return btn;
        }

        /// <summary>
        /// Replaces DataSource outright, so the columns follow whatever UserStore.List returns.
        /// BtnHapus_Click expects one of them to be named Username.
        /// </summary>
        private void LoadUsers()
        {
            try
            {
                dgvUsers.DataSource = UserStore.List();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal memuat data pengguna: " + ex.Message, "Pengaturan User", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnTambah_Click(object? sender, EventArgs e)
        {
            string username = txtUsername.Text.Trim();
            if (username.Length == 0 || txtPassword.Text.Length == 0)
            {
                MessageBox.Show("Username dan password wajib diisi.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The combo is a DropDownList, so SelectedItem is "Admin" or "User"; "User" is the
            // fallback when nothing is selected.
            string role = cmbRole.SelectedItem?.ToString() ?? "User";
            try
            {
                // A false result is reported as a duplicate name, and the typed fields are kept so
                // the name can be changed.
                if (!UserStore.Add(username, txtPassword.Text, role))
                {
                    MessageBox.Show($"Username '{username}' sudah terdaftar.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal menambah pengguna: " + ex.Message, "Pengaturan User", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Fields are cleared and the list reloaded only after a successful add.
            txtUsername.Clear();
            txtPassword.Clear();
            cmbRole.SelectedIndex = 1;
            LoadUsers();
        }

        private void BtnHapus_Click(object? sender, EventArgs e)
        {
            if (dgvUsers.CurrentRow == null)
            {
                MessageBox.Show("Pilih user yang akan dihapus.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A null cell becomes an empty string, which then fails to match the session name.
            string username = dgvUsers.CurrentRow.Cells["Username"].Value?.ToString() ?? "";
            // Compared without case against the trimmed session name, so the logged-in user cannot
            // delete their own account by typing the name in another case.
            if (string.Equals(username, UserSession.Username?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("User yang sedang login tidak dapat dihapus.", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Any answer other than Yes leaves the store unchanged.
            if (MessageBox.Show($"Hapus user '{username}'?", "Konfirmasi Hapus", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                UserStore.Delete(username);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal menghapus pengguna: " + ex.Message, "Pengaturan User", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only when Delete did not throw; the grid is rebound to the store's current
            // list.
            LoadUsers();
        }
    }
}
