using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RABProApp.Forms
{
    partial class RegistrationForm
    {
        private IContainer components;

        private Label lblHWID;
        private TextBox txtHardwareID;
        private Button btnCopyHWID;
        private Label lblCompanyName;
        private TextBox txtCompanyName;
        private Label lblAddress;
        private TextBox txtAddress;
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblPhone;
        private TextBox txtPhone;
        private Label lblLicenseKey;
        private TextBox txtLicenseKey;
        private Button btnRegister;
        private Label lblTrialInfo;
        private Button btnContinueTrial;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblHWID = new System.Windows.Forms.Label();
            txtHardwareID = new System.Windows.Forms.TextBox();
            btnCopyHWID = new System.Windows.Forms.Button();
            lblCompanyName = new System.Windows.Forms.Label();
            txtCompanyName = new System.Windows.Forms.TextBox();
            lblAddress = new System.Windows.Forms.Label();
            txtAddress = new System.Windows.Forms.TextBox();
            lblEmail = new System.Windows.Forms.Label();
            txtEmail = new System.Windows.Forms.TextBox();
            lblPhone = new System.Windows.Forms.Label();
            txtPhone = new System.Windows.Forms.TextBox();
            lblLicenseKey = new System.Windows.Forms.Label();
            txtLicenseKey = new System.Windows.Forms.TextBox();
            btnRegister = new System.Windows.Forms.Button();
            lblTrialInfo = new System.Windows.Forms.Label();
            btnContinueTrial = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // lblHWID
            // 
            lblHWID.AutoSize = true;
            lblHWID.Location = new System.Drawing.Point(20, 20);
            lblHWID.Text = "Hardware ID (Kirim ke Admin):";
            // 
            // txtHardwareID
            // 
            txtHardwareID.Location = new System.Drawing.Point(23, 40);
            txtHardwareID.Size = new System.Drawing.Size(260, 23);
            txtHardwareID.ReadOnly = true;
            // 
            // btnCopyHWID
            // 
            btnCopyHWID.Location = new System.Drawing.Point(290, 39);
            btnCopyHWID.Size = new System.Drawing.Size(90, 25);
            btnCopyHWID.Text = "Salin HWID";
            btnCopyHWID.Click += new System.EventHandler(this.btnCopyHWID_Click);
            // 
            // lblCompanyName
            // 
            lblCompanyName.AutoSize = true;
            lblCompanyName.Location = new System.Drawing.Point(20, 80);
            lblCompanyName.Text = "Nama Perusahaan *:";
            // 
            // txtCompanyName
            // 
            txtCompanyName.Location = new System.Drawing.Point(23, 100);
            txtCompanyName.Size = new System.Drawing.Size(357, 23);
            // 
            // lblAddress
            // 
            lblAddress.AutoSize = true;
            lblAddress.Location = new System.Drawing.Point(20, 135);
            lblAddress.Text = "Alamat:";
            // 
            // txtAddress
            // 
            txtAddress.Location = new System.Drawing.Point(23, 155);
            txtAddress.Size = new System.Drawing.Size(357, 23);
            // 
            // lblEmail
            // 
            lblEmail.AutoSize = true;
            lblEmail.Location = new System.Drawing.Point(20, 190);
            lblEmail.Text = "Email:";
            // 
            // txtEmail
            // 
            txtEmail.Location = new System.Drawing.Point(23, 210);
            txtEmail.Size = new System.Drawing.Size(170, 23);
            // 
            // lblPhone
            // 
            lblPhone.AutoSize = true;
            lblPhone.Location = new System.Drawing.Point(205, 190);
            lblPhone.Text = "No. Telepon:";
            // 
            // txtPhone
            // 
            txtPhone.Location = new System.Drawing.Point(208, 210);
            txtPhone.Size = new System.Drawing.Size(172, 23);
            // 
            // lblLicenseKey
            // 
            lblLicenseKey.AutoSize = true;
            lblLicenseKey.Location = new System.Drawing.Point(20, 245);
            lblLicenseKey.Text = "Kode Lisensi *:";
            // 
            // txtLicenseKey
            // 
            txtLicenseKey.Location = new System.Drawing.Point(23, 265);
            txtLicenseKey.Size = new System.Drawing.Size(357, 23);
            // 
            // btnRegister
            // 
            btnRegister.Location = new System.Drawing.Point(23, 305);
            btnRegister.Size = new System.Drawing.Size(357, 35);
            btnRegister.Text = "Aktivasi Lisensi";
            btnRegister.UseVisualStyleBackColor = true;
            btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // lblTrialInfo
            // 
            lblTrialInfo.AutoSize = false;
            lblTrialInfo.Location = new System.Drawing.Point(23, 352);
            lblTrialInfo.Size = new System.Drawing.Size(357, 80);
            lblTrialInfo.Text = "";
            // 
            // btnContinueTrial
            // 
            btnContinueTrial.Location = new System.Drawing.Point(23, 440);
            btnContinueTrial.Size = new System.Drawing.Size(357, 35);
            btnContinueTrial.Text = "Lanjutkan Trial";
            btnContinueTrial.UseVisualStyleBackColor = true;
            btnContinueTrial.Click += new System.EventHandler(this.btnContinueTrial_Click);
            // 
            // RegistrationForm
            // 
            ClientSize = new System.Drawing.Size(404, 495);
            Controls.Add(lblHWID);
            Controls.Add(txtHardwareID);
            Controls.Add(btnCopyHWID);
            Controls.Add(lblCompanyName);
            Controls.Add(txtCompanyName);
            Controls.Add(lblAddress);
            Controls.Add(txtAddress);
            Controls.Add(lblEmail);
            Controls.Add(txtEmail);
            Controls.Add(lblPhone);
            Controls.Add(txtPhone);
            Controls.Add(lblLicenseKey);
            Controls.Add(txtLicenseKey);
            Controls.Add(btnRegister);
            Controls.Add(lblTrialInfo);
            Controls.Add(btnContinueTrial);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Registrasi Aplikasi - RABPro Enterprise";
            Load += new System.EventHandler(this.RegistrationForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
