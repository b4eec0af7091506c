/*
 * Checks sign-in and user management against UserStore and UserSession. The login form shows the
 * same rejection for an unknown user as for a wrong password, and sets the session only on
 * success. The admin's user dialog refuses empty or duplicate usernames, will not delete the
 * signed-in admin, and asks for confirmation before deleting another user. A non-admin can see who
 * is signed in, and Keluar hides the main window.
 */
using System.Linq;
using System.Windows.Forms;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    public class UserTests
    {
        [Fact]
        public void LoginRefusesAnEmptyFieldAndAWrongPasswordThenSetsTheSession()
        {
            Ui.Sta(() =>
            {
                // The session is cleared first, so the username and role asserted at the end come
                // only from this login.
                UserSession.Clear();
                using var login = new LoginForm();
                using var modals = new Modals(f =>
                {
                    // The first text box is the username and the second is the password.
                    var fields = Ui.All(f).OfType<TextBox>().ToList();
                    fields[0].Text = "admin";
                    // With only a username filled in, the form refuses and shows Texts[1].
                    Ui.Click(f, "Masuk");
                    fields[1].Text = "salah";
                    Ui.Click(f, "Masuk");
                    fields[0].Text = "tidakada";
                    // An unknown username with a valid password is reported just like a wrong
                    // password (Texts[3]).
                    fields[1].Text = UserStore.DefaultAdminPassword;
                    Ui.Click(f, "Masuk");
                    fields[0].Text = "admin";
                    fields[1].Text = UserStore.DefaultAdminPassword;
                    Ui.Click(f, "Masuk");
                }, Ui.Press("OK"), Ui.Press("OK"), Ui.Press("OK"));

                // Texts[0] is the login form itself; the fourth attempt succeeds, so ShowDialog
                // returns OK.
                Assert.Equal(DialogResult.OK, login.ShowDialog());
                Assert.Contains("wajib diisi", modals.Texts[1]);
                Assert.Contains("salah", modals.Texts[2]);
                Assert.Contains("salah", modals.Texts[3]);
                Assert.Equal("admin", UserSession.Username);
                Assert.True(UserSession.IsAdmin);
            });
        }

        [Fact]
        public void AdminAddsAUserWhoLogsInAndDeletesHimButNeverHimself()
        {
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                using var modals = new Modals(f =>
                {
                    // Adding with empty fields gives the "wajib diisi" box; the first real add
                    // shows no box, so the second one, a duplicate name, is Texts[2].
                    Ui.Click(f, "Tambah");
                    for (int i = 0; i < 2; i++)
                    {
                        Ui.Get<TextBox>(f, "txtUsername").Text = "budi";
                        Ui.Get<TextBox>(f, "txtPassword").Text = "rahasia";
                        Ui.Get<ComboBox>(f, "cmbRole").SelectedItem = "User";
                        Ui.Click(f, "Tambah");
                    }
                    // Authenticate returns the role of a matching user, and null once the user is
                    // gone.
                    Assert.Equal("User", UserStore.Authenticate("budi", "rahasia"));

                    var grid = Ui.Get<DataGridView>(f, "dgvUsers");
                    foreach (var name in new[] { "admin", "budi" })
                    {
                        // The admin is tried first and refused (Texts[3]); deleting the new user
                        // asks for confirmation (Texts[4]), which is answered Yes.
                        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["Username"].Value == name).Cells[0];
                        Ui.Click(f, "Hapus");
                    }
                    f.Close();
                }, Ui.Press("OK"), Ui.Press("OK"), Ui.Press("OK"), Ui.Press("Yes"));
                Ui.Click(main, "Pengaturan User");

                Assert.Contains("wajib diisi", modals.Texts[1]);
                Assert.Contains("sudah terdaftar", modals.Texts[2]);
                Assert.Contains("tidak dapat dihapus", modals.Texts[3]);
                Assert.Contains("Hapus user 'budi'", modals.Texts[4]);
                Assert.Null(UserStore.Authenticate("budi", "rahasia"));
                Assert.Equal("Admin", UserStore.Authenticate("admin", UserStore.DefaultAdminPassword));
            });
        }

        [Fact]
        public void AUserSeesHisLoginAndKeluarClosesTheMainWindow()
        {
            Ui.Sta(() =>
            {
                // The window is opened with the User role, yet the account box reports the login
                // name admin.
                using var main = Ui.StartMain(role: "User");
                using var modals = new Modals(Ui.Press("OK"));
                Ui.Click(main, "Akun Pengguna");
                Assert.Equal("Login: admin", modals.Texts[0]);
                Ui.Click(main, "Keluar");
                // Keluar hides the main window rather than leaving it on screen.
                Assert.False(main.Visible);
            });
        }
    }
}
