/*
 * Stores work items in a local SQLite table that is created when the service is constructed. Each
 * call to list, insert or delete rows opens its own connection. Volume and unit price are decimals
 * in the model but REAL in the table, so every read and write converts them through double.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using RABProApp.Models;

namespace RABProApp.Services
{
    public class DatabaseService
    {
        /// <summary>
        /// The path is relative, so the database file is resolved against the process's current
        /// working directory and can change if the app is started from elsewhere.
        /// </summary>
        private const string ConnectionString = "Data Source=rab_database.db;";

        public DatabaseService()
        {
            InitDatabase();
        }

        /// <summary>
        /// Runs once per instance. IF NOT EXISTS makes it harmless on an existing file, and the
        /// column order here fixes the ordinal indexes that GetAllPekerjaan reads.
        /// </summary>
        private void InitDatabase()
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                string sql = @"CREATE TABLE IF NOT EXISTS Pekerjaan (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Kategori TEXT NOT NULL,
                NamaPekerjaan TEXT NOT NULL,
                Volume REAL NOT NULL,
                Satuan TEXT NOT NULL,
                HargaSatuan REAL NOT NULL
            );";
                using (var cmd = new SqliteCommand(sql, conn))
                    cmd.ExecuteNonQuery();
            }
        }

        public List<Pekerjaan> GetAllPekerjaan()
        {
            var list = new List<Pekerjaan>();
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // SELECT * ties reader ordinals 0 to 5 to the CREATE TABLE column order, so adding
                // or reordering columns would shift every index below.
                string sql = "SELECT * FROM Pekerjaan ORDER BY Id ASC";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // REAL columns come back as double and are cast to decimal, so precision
                        // is limited to what a double holds. The NOT NULL constraints keep
                        // GetString from meeting a null.
                        list.Add(new Pekerjaan
                        {
                            Id = reader.GetInt32(0),
                            Kategori = reader.GetString(1),
                            NamaPekerjaan = reader.GetString(2),
                            Volume = (decimal)reader.GetDouble(3),
                            Satuan = reader.GetString(4),
                            HargaSatuan = (decimal)reader.GetDouble(5)
                        });
                    }
                }
            }
            return list;
        }

        public void AddPekerjaan(Pekerjaan p)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // Id is left out so SQLite assigns it. Any Id set on p is ignored, and p is not
                // updated with the new key.
                string sql = "INSERT INTO Pekerjaan (Kategori, NamaPekerjaan, Volume, Satuan, HargaSatuan) VALUES (@kat, @nama, @vol, @sat, @harga)";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@kat", p.Kategori);
                    cmd.Parameters.AddWithValue("@nama", p.NamaPekerjaan);
                    // Converted to double to match the REAL column type.
                    cmd.Parameters.AddWithValue("@vol", (double)p.Volume);
                    cmd.Parameters.AddWithValue("@sat", p.Satuan);
                    cmd.Parameters.AddWithValue("@harga", (double)p.HargaSatuan);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// An id that matches no row deletes nothing and raises no error.
        /// </summary>
        public void DeletePekerjaan(int id)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                string sql = "DELETE FROM Pekerjaan WHERE Id = @id";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
