using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace RABProApp
{
    /// <summary>
    /// The Users table in the program's SQLite database (DatabaseHelper.ConnectionString).
    /// Usernames are unique ignoring case; passwords are kept as UserSession.Hash; Role is
    /// "Admin" or "User". Whenever the table is empty it gets the account admin / admin123 (Admin).
    /// </summary>
    public static class UserStore
    {
        public const string DefaultAdminUsername = "admin";
        public const string DefaultAdminPassword = "admin123";

        /// <summary>Returns the user's role, or null for an unknown user or a wrong password.</summary>
        public static string? Authenticate(string username, string password)
        {
            using var conn = Open();
            using var cmd = new SqliteCommand("SELECT PasswordHash, Role FROM Users WHERE Username = @u;", conn);
            cmd.Parameters.AddWithValue("@u", username.Trim());
            using var reader = cmd.ExecuteReader();
            if (!reader.Read()) return null;
            string hash = UserSession.Hash(password);
            return hash.Length > 0 && string.Equals(reader.GetString(0), hash, StringComparison.OrdinalIgnoreCase)
                ? reader.GetString(1) : null;
        }

        /// <summary>All users as a table with the columns Username and Role, sorted by name.</summary>
        public static DataTable List()
        {
            var table = new DataTable("Users");
            table.Columns.Add("Username", typeof(string));
            table.Columns.Add("Role", typeof(string));
            using var conn = Open();
            using var cmd = new SqliteCommand("SELECT Username, Role FROM Users ORDER BY Username;", conn);
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) table.Rows.Add(reader.GetString(0), reader.GetString(1));
            return table;
        }

        /// <summary>Adds a user; returns false when the name is already taken (ignoring case).</summary>
        public static bool Add(string username, string password, string role)
        {
            using var conn = Open();
            using var cmd = new SqliteCommand("INSERT OR IGNORE INTO Users (Username, PasswordHash, Role) VALUES (@u, @h, @r);", conn);
            cmd.Parameters.AddWithValue("@u", username.Trim());
            cmd.Parameters.AddWithValue("@h", UserSession.Hash(password));
            cmd.Parameters.AddWithValue("@r", role);
            return cmd.ExecuteNonQuery() == 1;
        }

        /// <summary>Deletes a user; returns false when there was none of that name.</summary>
        public static bool Delete(string username)
        {
            using var conn = Open();
            using var cmd = new SqliteCommand("DELETE FROM Users WHERE Username = @u;", conn);
            cmd.Parameters.AddWithValue("@u", (username ?? "").Trim());
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>Opens a connection with the table present and, if it was empty, seeded.</summary>
        private static SqliteConnection Open()
        {
            var conn = new SqliteConnection(DatabaseHelper.ConnectionString);
            try
            {
                conn.Open();
                using (var create = new SqliteCommand(
                    "CREATE TABLE IF NOT EXISTS Users (Username TEXT PRIMARY KEY COLLATE NOCASE, " +
                    "PasswordHash TEXT NOT NULL, Role TEXT NOT NULL);", conn))
                    create.ExecuteNonQuery();
                using var seed = new SqliteCommand(
                    "INSERT INTO Users (Username, PasswordHash, Role) SELECT @u, @h, 'Admin' " +
                    "WHERE NOT EXISTS (SELECT 1 FROM Users);", conn);
                seed.Parameters.AddWithValue("@u", DefaultAdminUsername);
                seed.Parameters.AddWithValue("@h", UserSession.Hash(DefaultAdminPassword));
                seed.ExecuteNonQuery();
                return conn;
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }
    }
}
