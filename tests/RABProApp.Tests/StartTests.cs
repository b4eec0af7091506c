/*
 * Checks the trial and licence gate: the trial status feeds RegistrationForm, continuing the trial
 * opens the main window with a button that shows the days left, and that button opens registration
 * again. Registration shows this machine's hardware ID, copies it, and refuses activation without
 * a company name or with a key that does not fit. Stored registration data alone does not activate
 * the licence.
 */
using System.Linq;
using System.Windows.Forms;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void TrialGateLeadsToTheMainWindowWithTheTrialButton()
        {
            Ui.Sta(() =>
            {
                // A fresh test setup must be inside its trial period, with 1 to TrialDays days
                // left.
                TrialStatus status = TrialHelper.GetStatus();
                Assert.True(status.IsActive);
                Assert.InRange(status.DaysLeft, 1, TrialHelper.TrialDays);

                using var registration = new RegistrationForm(status);
                using (new Modals(f => Ui.Click(f, "Lanjutkan Trial")))
                    Assert.Equal(DialogResult.OK, registration.ShowDialog());

                using var main = Ui.StartMain();
                // The button text includes the same day count the gate reported.
                Assert.Contains(Ui.All(main).OfType<Button>(), b => b.Text == $"🔑 Trial: {status.DaysLeft} hari - Aktivasi");
                using (var modals = new Modals())
                {
                    Ui.Click(main, "Trial:");
                    Assert.StartsWith("Registrasi", modals.Texts.Single());
                }
            });
        }

        [Fact]
        public void RegistrationRefusesAnEmptyCompanyAndAMadeUpKey()
        {
            Ui.Sta(() =>
            {
                using var registration = new RegistrationForm(TrialHelper.GetStatus());
                registration.Show();
                Assert.Equal(LicenseHelper.GetHardwareID(), Ui.Get<TextBox>(registration, "txtHardwareID").Text);

                // Three message boxes come in order: the copy notice, the missing company name and
                // the invalid key.
                using var modals = new Modals(Ui.Press("OK"), Ui.Press("OK"), Ui.Press("OK"));
                Ui.Click(registration, "Salin HWID");
                Assert.Equal(LicenseHelper.GetHardwareID(), Clipboard.GetText());
                Ui.Get<TextBox>(registration, "txtLicenseKey").Text = "ABCD-1234-EFGH-5678-IJKL";
                // The first attempt has a key but no company name; the second has both, but the
                // key is made up.
                Ui.Click(registration, "Aktivasi");
                Ui.Get<TextBox>(registration, "txtCompanyName").Text = "PT Contoh Bangun";
                Ui.Click(registration, "Aktivasi");

                Assert.Contains("disalin", modals.Texts[0]);
                Assert.Contains("wajib diisi", modals.Texts[1]);
                Assert.Contains("tidak valid", modals.Texts[2]);
                Assert.False(LicenseHelper.IsLicenseActivated());
                // A failed activation leaves the form's result anything but OK, so startup cannot
                // go on as licensed.
                Assert.NotEqual(DialogResult.OK, registration.DialogResult);
            });
        }

        [Fact]
        public void AStoredRegistrationWithAWrongKeyDoesNotActivate()
        {
            // Saving the company details succeeds, but activation still depends on the key, which
            // here does not fit.
            Assert.True(LicenseHelper.RegisterCompany("PT Contoh Bangun", "Jl. Merdeka 1", "a@b.id", "0812", "0000-0000-0000-0000-0000"));
            Assert.False(LicenseHelper.IsLicenseActivated());
        }
    }
}
