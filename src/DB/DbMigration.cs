/*
 * Creates the SQLite tables on first use and records a schema version in a key/value meta table.
 * Run opens one connection and passes it through each step in order: meta table, transaction
 * table, version read, then version write when the stored value is lower than
 * CurrentSchemaVersion. Table creation uses IF NOT EXISTS, so calling Run on an existing database
 * leaves its data in place.
 */
using System.Management;

using Microsoft.Data.Sqlite;

using PhoneFlash.Utilities;

namespace PhoneFlash.DB
{
    internal class DbMigration
    {
        private readonly FlashDb _db;
        /// <summary>
        /// Target version for DbMeta; with no row stored (read as 0) and this value 1, Run writes 1
        /// once and later runs skip the write.
        /// </summary>
        private const int CurrentSchemaVersion = 1;

        public DbMigration(FlashDb db)
        {
            _db = db;
        }

        public void Run()
        {
            using var conn = _db.CreateConnection();
            conn.Open();

            // 1. ודאי טבלת meta
            EnsureMetaTable(conn);

            // 2. ודאי טבלת FlashTransactions
            EnsureSchema(conn);

            // 3. קריאת גרסה נוכחית
            int dbVersion = GetSchemaVersion(conn);
            Logger.info($"DB schema version: {dbVersion}, CurrentSchemaVersion: {CurrentSchemaVersion}");

            // 4. עדכון גרסה (כרגע פשוט)
            if (dbVersion < CurrentSchemaVersion)
                SetSchemaVersion(conn, CurrentSchemaVersion);
        }

        /// <summary>
        /// Status is stored as text, and StartedAt is the column DbMaintenance compares against
        /// datetime('now') when deleting old rows.
        /// </summary>
        public void EnsureSchema(SqliteConnection conn)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
                CREATE TABLE IF NOT EXISTS FlashTransactions (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    TransactionId TEXT NOT NULL UNIQUE,
                    Username TEXT NOT NULL,
                    DeviceId TEXT,
                    Status TEXT NOT NULL,
                    StartedAt DATETIME NOT NULL,
                    FinishedAt DATETIME,
                    RetryCount INTEGER DEFAULT 0,
                    LastSyncAttempt DATETIME
                );
            ";
            cmd.ExecuteNonQuery();
        }

        private void EnsureMetaTable(SqliteConnection connection)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = @"
                CREATE TABLE IF NOT EXISTS DbMeta (
                    Key TEXT PRIMARY KEY,
                    Value TEXT
                );
            ";
            cmd.ExecuteNonQuery();
        }

        private int GetSchemaVersion(SqliteConnection connection)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT Value FROM DbMeta WHERE Key = 'schema_version';";

            var result = cmd.ExecuteScalar();
            // A missing row yields null and maps to 0, so a fresh database counts as older than
            // any version.
            return result == null ? 0 : int.Parse(result.ToString());
        }

        private void SetSchemaVersion(SqliteConnection connection, int version)
        {
            using var cmd = connection.CreateCommand();
            // The upsert inserts the row the first time and overwrites Value afterwards, so the
            // Key primary key keeps a single schema_version row.
            cmd.CommandText = @"
                INSERT INTO DbMeta (Key, Value)
                VALUES ('schema_version', @version)
                ON CONFLICT(Key) DO UPDATE SET Value = @version;
            ";
            cmd.Parameters.AddWithValue("@version", version);
            cmd.ExecuteNonQuery();
        }
    }
}
