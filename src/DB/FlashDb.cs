using System;
using System.IO;

using Microsoft.Data.Sqlite;

namespace PhoneFlash.DB
{
    /// <summary>
    /// Represents the database for flash transactions.
    /// </summary>
    public class FlashDb
    {
        private readonly string _dbPath;         
        private readonly string _connectionString;

       
        public FlashDb()
        {
            // Lives under the roaming ApplicationData folder; CreateDirectory does nothing when
            // the folder already exists.
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PhoneFlash"
            );

            Directory.CreateDirectory(folder);

            _dbPath = Path.Combine(folder, "flash.db");
            // Cache=Shared lets connections in this process share one SQLite cache.
            _connectionString = $"Data Source={_dbPath};Cache=Shared";

           
        }

        /// <summary>
        /// Creates a new SQLite connection.
        /// </summary>
        /// <returns>An open SqliteConnection.</returns>
        public SqliteConnection CreateConnection()
        {
            // The connection is returned already open; the caller owns it and must dispose it.
            var conn = new SqliteConnection(_connectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Checks if the database file exists.
        /// </summary>
        /// <returns>True if the database file exists; otherwise, false.</returns>
        public bool Exists() => File.Exists(_dbPath);

        /// <summary>
        /// Gets the full path to the database file.
        /// </summary>
        /// <returns>The path to the database file.</returns>
        public string GetDatabasePath() => _dbPath;
    }
}
