using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace RABProApp
{
    /// <summary>
    /// The licence: a key derived from this machine's hardware ID and the company name, and the
    /// one stored registration (Company_Registration in DatabaseHelper's database).
    /// </summary>
    public static class LicenseHelper
    {
        private const string Secret = "LICENSE_SECRET_PLACEHOLDER";

        /// <summary>
        /// Built from what stays the same for this machine across runs (name, processor count,
        /// operating system), so every call gives the same ID, on Mono too.
        /// </summary>
        public static string GetHardwareID()
        {
            string raw = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion.Platform}|{Environment.Is64BitOperatingSystem}";
            return Group(Sha256Hex(raw), 16);
        }

        public static string GenerateExpectedLicense(string hwid, string companyName)
        {
            return Group(Sha256Hex($"{hwid}|{companyName}|{Secret}"), 20);
        }

        public static bool RegisterCompany(string name, string address, string email, string phone, string licenseKey)
        {
            try
            {
                using var conn = Open();
                using var cmd = new SqliteCommand(
                    "INSERT OR REPLACE INTO Company_Registration (id, company_name, address, email, phone, license_key, hardware_id, registered_at) " +
                    "VALUES (1, @name, @address, @email, @phone, @key, @hwid, @at);", conn);
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@address", address);
                cmd.Parameters.AddWithValue("@email", email);
                cmd.Parameters.AddWithValue("@phone", phone);
                cmd.Parameters.AddWithValue("@key", licenseKey);
                cmd.Parameters.AddWithValue("@hwid", GetHardwareID());
                cmd.Parameters.AddWithValue("@at", DateTime.Now.ToString("s"));
                cmd.ExecuteNonQuery();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// True only when the stored key is the one expected for this machine and the stored
        /// company; an unreadable database counts as not activated.
        /// </summary>
        public static bool IsLicenseActivated()
        {
            try
            {
                using var conn = Open();
                using var cmd = new SqliteCommand("SELECT company_name, license_key FROM Company_Registration WHERE id = 1;", conn);
                using var reader = cmd.ExecuteReader();
                if (!reader.Read()) return false;
                string expected = GenerateExpectedLicense(GetHardwareID(), reader.GetString(0).Trim());
                return reader.GetString(1).Trim() == expected;
            }
            catch { return false; }
        }

        private static SqliteConnection Open()
        {
            var conn = new SqliteConnection(DatabaseHelper.ConnectionString);
            conn.Open();
            using var cmd = new SqliteCommand(
                "CREATE TABLE IF NOT EXISTS Company_Registration (id INTEGER PRIMARY KEY, company_name TEXT NOT NULL, address TEXT, " +
                "email TEXT, phone TEXT, license_key TEXT NOT NULL, hardware_id TEXT, registered_at TEXT);", conn);
            cmd.ExecuteNonQuery();
            return conn;
        }

        private static string Sha256Hex(string text)
        {
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>The first <paramref name="length"/> hex characters in groups of four.</summary>
        private static string Group(string hex, int length)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < length; i += 4)
                sb.Append(i == 0 ? "" : "-").Append(hex, i, 4);
            return sb.ToString();
        }
    }
}
