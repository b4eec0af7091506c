/*
 * Activation dialog that either checks a license key typed by the user or, when a trial is
 * running, lets the user continue without one. The constructor builds the controls and then adapts
 * the layout to the optional TrialStatus. On Load the hardware ID is filled in. Register compares
 * the typed key with one derived from that hardware ID and the company name, and saves the company
 * data only when they match. Either success path closes the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RABProApp.Services;

namespace RABProApp.Forms
{
    public partial class RegistrationForm : Form
    {
        /// <summary>
        /// Null means no trial information was given, so the trial label and the continue button
        /// stay hidden.
        /// </summary>
        private readonly TrialStatus? _trial;

        public RegistrationForm() : this(null) { }

        public RegistrationForm(TrialStatus? trial)
        {
            // Must run before ApplyTrialUI, because that method reads and changes the controls
            // created here.
            InitializeComponent();
            _trial = trial;
            ApplyTrialUI();
        }

        private void ApplyTrialUI()
        {
            if (_trial == null)
            {
                lblTrialInfo.Visible = false;
                btnContinueTrial.Visible = false;
                // A height of 361 ends just below the register button (y 305 + 35 = 340), cutting
                // off the area where the trial controls sit.
                ClientSize = new Size(404, 361);
                return;
            }

            if (_trial.IsActive)
            {
                lblTrialInfo.ForeColor = Color.DarkGreen;
                lblTrialInfo.Text = $"Mode TRIAL: sisa {_trial.DaysLeft} hari.\n" +
                                    "Anda bisa mencoba aplikasi sekarang. Setelah trial habis, aplikasi wajib diaktivasi dengan Kode Lisensi.\n" +
                                    "Kode Lisensi: hubungi Admin WA 081200000000";
                btnContinueTrial.Text = $"Lanjutkan Trial ({_trial.DaysLeft} hari tersisa)";
                btnContinueTrial.Visible = true;
            }
            else
            {
                lblTrialInfo.ForeColor = Color.Firebrick;
                lblTrialInfo.Text = "Masa trial sudah HABIS. " + _trial.Message + "\n" +
                                    "Hubungi Administrator (WA 081200000000) untuk mendapatkan Kode Lisensi, lalu isi form di atas.";
                btnContinueTrial.Visible = false;
                // Keeps the trial label area visible for the expiry message, while the hidden
                // continue button at y 440 falls outside the window.
                ClientSize = new Size(404, 420);
            }
        }

        private void btnContinueTrial_Click(object? sender, EventArgs e)
        {
            // Checks the trial state again, so the button can only close the dialog while a trial
            // is active.
            if (_trial == null || !_trial.IsActive) return;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void RegistrationForm_Load(object sender, EventArgs e)
        {
            // Shown in a read-only box so the user can copy it and send it off to get a license
            // key.
            txtHardwareID.Text = LicenseHelper.GetHardwareID();
        }

        private void btnCopyHWID_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtHardwareID.Text))
            {
                Clipboard.SetText(txtHardwareID.Text);
                MessageBox.Show("Hardware ID berhasil disalin ke clipboard!", "Informasi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtCompanyName.Text) || string.IsNullOrWhiteSpace(txtLicenseKey.Text))
            {
                MessageBox.Show("Nama Perusahaan dan Kode Lisensi wajib diisi!", "Peringatan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string hwid = LicenseHelper.GetHardwareID();
            // The expected key depends on both the hardware ID and the trimmed company name, so
            // the same key typed with a different company name fails. The comparison below is an
            // exact, case-sensitive string match after trimming.
            string expectedLicense = LicenseHelper.GenerateExpectedLicense(hwid, txtCompanyName.Text.Trim());

            if (txtLicenseKey.Text.Trim() != expectedLicense)
            {
                MessageBox.Show("Kode Lisensi tidak valid atau tidak cocok dengan Hardware ID / Nama Perusahaan!", "Aktivasi Gagal", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Runs only after the key matches; a false result leaves the dialog open so the user
            // can try again.
            bool success = LicenseHelper.RegisterCompany(
                txtCompanyName.Text.Trim(),
                txtAddress.Text.Trim(),
                txtEmail.Text.Trim(),
                txtPhone.Text.Trim(),
                txtLicenseKey.Text.Trim()
            );

            if (success)
            {
                MessageBox.Show("Aktivasi Lisensi Berhasil!", "Sukses", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Gives the same result as continuing the trial, so a caller cannot tell
                // activation from trial use by DialogResult alone.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("Gagal menyimpan data registrasi.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
