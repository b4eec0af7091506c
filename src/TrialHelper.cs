/*
 * Tracks a seven-day trial by storing a start time and a last-seen time, both UTC ticks, signed
 * with a SHA-256 hash bound to the hardware ID. The record is kept in three places: a SQLite
 * table, a current-user registry value and a file under the common application data folder.
 * GetStatus reads all three and drops copies whose hash fails. It merges the rest by earliest
 * start and latest last-seen, rejects a clock set back beyond a tolerance, and rewrites the merged
 * record everywhere. The read and write helpers swallow their exceptions, so an unavailable store
 * simply counts as absent.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace RABProApp
{
    public static class TrialHelper
    {
        public const int TrialDays = 7;
        private const string Secret = "TRIAL_SECRET_PLACEHOLDER";

        private const string RegPath = @"Software\RABProEnterprise";
        private const string RegName = "TrialData";

        private const string FolderName = "RABProEnterprise";
        private const string FileName = "sysdata.bin";

        /// <summary>
        /// The clock may be up to ten minutes behind the stored last-seen time before it counts as
        /// turned back, which absorbs small clock corrections.
        /// </summary>
        private static readonly TimeSpan ClockTolerance = TimeSpan.FromMinutes(10);

        public static TrialStatus GetStatus()
        {
            var now = DateTime.UtcNow;
            string hwid = LicenseHelper.GetHardwareID();

            var records = new System.Collections.Generic.List<TrialRecord>();
            // Separates a first run, where no store holds anything, from stores that hold data
            // none of which verifies.
            bool anyExisted = false;

            foreach (var raw in new string[] { ReadFromDb(), ReadFromRegistry(), ReadFromFile() })
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                anyExisted = true;
                var rec = Parse(raw, hwid);
                if (rec != null) records.Add(rec);
            }

            // On a first run a fresh record is written with start and last both set to now, and
            // the full trial is granted.
            if (!anyExisted)
            {
                SaveEverywhere(now.Ticks, now.Ticks, hwid);
                return new TrialStatus { IsActive = true, DaysLeft = TrialDays };
            }

            // Data was found but every copy failed parsing or its hash check, so the trial is
            // refused rather than restarted.
            if (records.Count == 0)
            {
                return new TrialStatus { IsActive = false, Message = "Data trial tidak valid atau telah diubah." };
            }

            // Taking the earliest start and the latest last-seen across the valid copies means
            // that replacing or deleting one store cannot move the start later or the last-seen
            // earlier.
            long earliest = long.MaxValue, latest = 0;
            foreach (var r in records)
            {
                if (r.StartTicks < earliest) earliest = r.StartTicks;
                if (r.LastTicks > latest) latest = r.LastTicks;
            }

            var start = new DateTime(earliest, DateTimeKind.Utc);
            var last = new DateTime(latest, DateTimeKind.Utc);

            // Example: with last-seen at 12:00, a clock reading 11:55 passes, while 11:45 is more
            // than ten minutes behind and is rejected.
            if (now < last - ClockTolerance)
            {
                return new TrialStatus { IsActive = false, Message = "Tanggal komputer terdeteksi dimundurkan." };
            }

            // Taking the max keeps a clock that is slightly behind but within tolerance from
            // lowering last-seen. Rewriting all stores also restores any copy that was missing or
            // invalid.
            long newLast = Math.Max(latest, now.Ticks);
            SaveEverywhere(earliest, newLast, hwid);

            double usedDays = (now - start).TotalDays;
            if (usedDays >= TrialDays)
            {
                return new TrialStatus { IsActive = false, Message = $"Masa trial {TrialDays} hari sudah berakhir." };
            }

            // Example: 2.3 days used leaves 4.7, which is rounded up to 5 days left.
            int daysLeft = (int)Math.Ceiling(TrialDays - usedDays);
            if (daysLeft < 1) daysLeft = 1;

            return new TrialStatus { IsActive = true, DaysLeft = daysLeft };
        }

        /// <summary>
        /// The hash covers start, last, hardware ID and the embedded secret, so a record with
        /// edited ticks, or one copied to another machine, fails verification.
        /// </summary>
        private static string ComputeHash(long start, long last, string hwid)
        {
            using (var sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes($"{start}|{last}|{hwid}|{Secret}"));
                return Convert.ToHexString(bytes);
            }
        }

        /// <summary>
        /// The stored format is start|last|hexhash. The hardware ID is not stored itself, only
        /// folded into the hash.
        /// </summary>
        private static string Build(long start, long last, string hwid)
        {
            return $"{start}|{last}|{ComputeHash(start, last, hwid)}";
        }

        private class TrialRecord { public long StartTicks; public long LastTicks; }

        /// <summary>
        /// Returns null for a wrong part count, unparsable numbers or a hash mismatch. The
        /// comparison ignores case to accept the uppercase hex that Convert.ToHexString produces.
        /// </summary>
        private static TrialRecord? Parse(string raw, string hwid)
        {
            try
            {
                var parts = raw.Trim().Split('|');
                if (parts.Length != 3) return null;
                long start = long.Parse(parts[0]);
                long last = long.Parse(parts[1]);
                if (!string.Equals(parts[2], ComputeHash(start, last, hwid), StringComparison.OrdinalIgnoreCase))
                    return null;
                return new TrialRecord { StartTicks = start, LastTicks = last };
            }
            catch { return null; }
        }

        /// <summary>
        /// The three writes are independent and each swallows its errors, so one store can fail
        /// while the others are still updated.
        /// </summary>
        private static void SaveEverywhere(long start, long last, string hwid)
        {
            string raw = Build(start, last, hwid);
            WriteToDb(raw);
            WriteToRegistry(raw);
            WriteToFile(raw);
        }

        /// <summary>
        /// The table is created even on read, so an empty table returns null from ExecuteScalar and
        /// this store counts as absent.
        /// </summary>
        private static string? ReadFromDb()
        {
            try
            {
                using var conn = new SqliteConnection(DatabaseHelper.ConnectionString);
                conn.Open();
                EnsureTrialTable(conn);
                using var cmd = new SqliteCommand("SELECT value FROM Trial_Info WHERE key = 'trial';", conn);
                return cmd.ExecuteScalar()?.ToString();
            }
            catch { return null; }
        }

        private static void WriteToDb(string raw)
        {
            try
            {
                using var conn = new SqliteConnection(DatabaseHelper.ConnectionString);
                conn.Open();
                EnsureTrialTable(conn);
                // INSERT OR REPLACE on the primary key keeps exactly one 'trial' row.
                using var cmd = new SqliteCommand("INSERT OR REPLACE INTO Trial_Info (key, value) VALUES ('trial', @v);", conn);
                cmd.Parameters.AddWithValue("@v", raw);
                cmd.ExecuteNonQuery();
            }
            catch { }
        }

        private static void EnsureTrialTable(SqliteConnection conn)
        {
            using var cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS Trial_Info (key TEXT PRIMARY KEY, value TEXT);", conn);
            cmd.ExecuteNonQuery();
        }

        private static string? ReadFromRegistry()
        {
            try
            {
                // OpenSubKey returns null when the key does not exist, which makes this method
                // return null.
                using var key = Registry.CurrentUser.OpenSubKey(RegPath);
                return key?.GetValue(RegName)?.ToString();
            }
            catch { return null; }
        }

        private static void WriteToRegistry(string raw)
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(RegPath);
                key.SetValue(RegName, raw);
            }
            catch { }
        }

        /// <summary>
        /// Machine-wide location shared by all users, unlike the per-user registry value.
        /// </summary>
        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         FolderName, FileName);

        private static string? ReadFromFile()
        {
            try
            {
                return File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
            }
            catch { return null; }
        }

        private static void WriteToFile(string raw)
        {
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                // Creates the folder on first write, because File.WriteAllText fails when the
                // directory is missing.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, raw);
            }
            catch { }
        }
    }
}
