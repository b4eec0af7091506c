namespace RABProApp
{
    /// <summary>
    /// The program's SQLite database (trial, licence and users), the same file that
    /// DatabaseService opens; the relative Data Source resolves against the working directory.
    /// </summary>
    public static class DatabaseHelper
    {
        public const string ConnectionString = "Data Source=rab_database.db;";
    }
}
