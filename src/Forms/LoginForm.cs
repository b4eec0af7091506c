/*
 * Collects a username and password and checks them with UserStore.Authenticate. On success it
 * stores the name and the returned role in UserSession, then closes with OK. Every failure shows a
 * message and keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    /// <summary>
    /// Login dialog. On a correct username and password it sets UserSession.Username and
    /// UserSession.Role and closes with OK; "Batal" or closing the window gives Cancel.
    /// </summary>
    public class LoginForm : Form
    {
        private readonly TextBox txtUsername;
        private readonly TextBox txtPassword;

        public LoginForm()
        {
            Text = "Login - RAB Pro Enterprise";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            BackColor = Color.FromArgb(30, 41, 59);
            ForeColor = Color.White;
            Font = new Font("Segoe UI", 9.5f);
            ClientSize = new Size(400, 260);

            var header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.FromArgb(15, 23, 42) };
            header.Controls.Add(new Label { Text = "RAB Pro Enterprise", Location = new Point(20, 10), AutoSize = true, Font = new Font("Segoe UI", 14f, FontStyle.Bold), ForeColor = Color.White });
            header.Controls.Add(new Label { Text = "Silakan masuk dengan akun Anda", Location = new Point(22, 38), AutoSize = true, ForeColor = Color.FromArgb(148, 163, 184) });
            Controls.Add(header);

            txtUsername = AddField("Username", 90);
            txtPassword = AddField("Password", 130);
            txtPassword.PasswordChar = '●';

            // Masuk has no DialogResult of its own, so it closes the form only when BtnMasuk_Click
            // sets OK.
            var btnMasuk = new Button { Text = "Masuk", Location = new Point(120, 190), Size = new Size(120, 38), BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnMasuk.FlatAppearance.BorderSize = 0;
            btnMasuk.Click += BtnMasuk_Click;

            var btnBatal = new Button { Text = "Batal", Location = new Point(250, 190), Size = new Size(120, 38), BackColor = Color.FromArgb(100, 116, 139), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, DialogResult = DialogResult.Cancel };
            btnBatal.FlatAppearance.BorderSize = 0;

            Controls.Add(btnMasuk);
            Controls.Add(btnBatal);
            // Enter runs the login check through AcceptButton, and Escape closes with Cancel
            // through CancelButton.
            AcceptButton = btnMasuk;
            CancelButton = btnBatal;
        }

        /// <summary>
        /// Adds a bold caption at x 20 and a 250-wide box at x 120 on row y; the caption sits 3
        /// pixels lower so its text lines up with the box.
        /// </summary>
        private TextBox AddField(string caption, int y)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(20, y + 3), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(203, 213, 225) });
            var txt = new TextBox { Location = new Point(120, y), Width = 250, BackColor = Color.FromArgb(51, 65, 85), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(txt);
            return txt;
        }

        private void BtnMasuk_Click(object? sender, EventArgs e)
        {
            // The username is trimmed, but the password is passed exactly as typed, spaces
            // included.
            string username = txtUsername.Text.Trim();
            if (username.Length == 0 || txtPassword.Text.Length == 0)
            {
                MessageBox.Show("Username dan password wajib diisi.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string? role;
            // If the user store throws, the error is shown and UserSession is left unchanged.
            try
            {
                role = UserStore.Authenticate(username, txtPassword.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Gagal membuka data pengguna: " + ex.Message, "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // One message for an unknown user and a wrong password, so a name can't be probed.
            if (role == null)
            {
                MessageBox.Show("Username atau password salah.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Only the password is cleared, so the user can retype it without re-entering the
                // name.
                txtPassword.Clear();
                txtPassword.Focus();
                return;
            }

            // UserSession is filled before DialogResult is set, so the caller can read it as soon
            // as ShowDialog returns OK.
            UserSession.Username = username;
            UserSession.Role = role;
            DialogResult = DialogResult.OK;
        }
    }
}
