using System;
using System.Windows.Forms;
using RABProApp.Forms;

namespace RABProApp
{
    internal static class Program
    {
        /// <summary>
        /// The licence or trial gate comes first, then the login; only then the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();

            if (!LicenseHelper.IsLicenseActivated())
            {
                using var registration = new RegistrationForm(TrialHelper.GetStatus());
                if (registration.ShowDialog() != DialogResult.OK) return;
            }

            using (var login = new LoginForm())
            {
                if (login.ShowDialog() != DialogResult.OK) return;
            }

            Application.Run(new MainForm());
        }
    }
}
