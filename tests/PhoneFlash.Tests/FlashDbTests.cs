/*
 * Exercises the local database the way App sets it up. Each test gets a new instance, which opens
 * FlashDb, runs DbMigration and builds the repository. The test then inserts rows under a user
 * name of its own and checks them through the repository or raw SQL. Every assertion filters by
 * that user, so rows from other tests don't affect it.
 */
using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using PhoneFlash.DB;
using PhoneFlash.Models;
using Xunit;

namespace PhoneFlash.Tests
{
    /// <summary>
    /// The local database as App sets it up: FlashDb, DbMigration, then FlashTransactionRepo and
    /// DbMaintenance on the same file. Each test uses a user of its own.
    /// </summary>
    public class FlashDbTests
    {
        private readonly FlashDb _db = new FlashDb();
        private readonly FlashTransactionRepo _repo;

        public FlashDbTests()
        {
            new DbMigration(_db).Run();
            _repo = new FlashTransactionRepo(_db);
        }

        /// <summary>
        /// Each row gets a new GUID as its transaction id, so repeated calls don't clash;
        /// FinishedAt stays unset.
        /// </summary>
        private FlashTransaction Insert(string username, FlashStatus status, DateTime startedAt)
        {
            var trx = new FlashTransaction
            {
                TransactionId = Guid.NewGuid().ToString(),
                Username = username,
                DeviceId = "PC-1",
                StartedAt = startedAt,
                Status = status
            };
            _repo.InsertTransaction(trx);
            return trx;
        }

        /// <summary>
        /// Reads one value by SQL, for tables the repository doesn't cover; gives null when no row
        /// matches.
        /// </summary>
        private string Scalar(string sql)
        {
            using var conn = _db.CreateConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar()?.ToString();
        }

        [Fact]
        public void Migration_MakesSchemaAndVersion_AndASecondRunChangesNothing()
        {
            // The constructor has already migrated, so this checks version 1, then checks that a
            // second run keeps both the version and the row inserted in between.
            Assert.Equal("1", Scalar("SELECT Value FROM DbMeta WHERE Key = 'schema_version';"));
            Insert("migration-user", FlashStatus.Completed, DateTime.Now);

            new DbMigration(_db).Run();

            Assert.Equal("1", Scalar("SELECT Value FROM DbMeta WHERE Key = 'schema_version';"));
            Assert.Single(_repo.GetTransactionsByUser("migration-user"));
        }

        [Fact]
        public void CompletedFlash_IsUnsyncedUntilSynced()
        {
            var startedAt = new DateTime(2026, 3, 4, 10, 20, 30);
            var finishedAt = startedAt.AddMinutes(5);
            var trx = Insert("sync-user", FlashStatus.Pending, startedAt);
            // A pending row is not unsynced. After the move to Completed it is, and after the move
            // to Synced it is not.
            Assert.False(_repo.HasUnsyncedTransactions("sync-user"));

            _repo.UpdateStatus(trx.TransactionId, FlashStatus.Completed, finishedAt);

            Assert.True(_repo.HasUnsyncedTransactions("sync-user"));
            var stored = Assert.Single(_repo.GetTransactionsByUser("sync-user", FlashStatus.Completed));
            Assert.Equal(trx.TransactionId, stored.TransactionId);
            Assert.Equal("sync-user", stored.Username);
            Assert.Equal("PC-1", stored.DeviceId);
            Assert.Equal(FlashStatus.Completed, stored.Status);
            // Assert.Equal compares ticks, so both times must come back exactly as stored.
            Assert.Equal(startedAt, stored.StartedAt);
            Assert.Equal(finishedAt, stored.FinishedAt);

            _repo.UpdateStatus(trx.TransactionId, FlashStatus.Synced, DateTime.Now);

            Assert.False(_repo.HasUnsyncedTransactions("sync-user"));
        }

        [Fact]
        public void InsertTransaction_WithATransactionIdAlreadyStored_Throws()
        {
            var trx = Insert("duplicate-user", FlashStatus.Pending, DateTime.Now);

            // A second insert with the same TransactionId fails in SQLite rather than being
            // skipped.
            Assert.Throws<SqliteException>(() => _repo.InsertTransaction(trx));
        }

        [Fact]
        public void GetTransactionsByUser_GivesTheFiveEarliest()
        {
            var first = new DateTime(2026, 1, 1, 8, 0, 0);
            // Seven rows at day offsets 0 to 6 are inserted out of order. Getting offsets 0 to 4
            // back in rising order shows that the query sorts by start time and keeps five.
            foreach (int day in new[] { 6, 2, 0, 5, 3, 1, 4 })
                Insert("five-user", FlashStatus.Completed, first.AddDays(day));

            var found = _repo.GetTransactionsByUser("five-user", FlashStatus.Completed);

            Assert.Equal(Enumerable.Range(0, 5).Select(day => first.AddDays(day)), found.Select(t => t.StartedAt));
        }

        [Fact]
        public void CleanupOldData_RemovesOnlySyncedAndFailedRowsOlderThanTheDaysKept()
        {
            var old = DateTime.Now.AddDays(-40);
            // One 40-day-old row per status, plus a 1-day-old synced row. Keeping 30 days removes
            // the old Synced and Failed rows and keeps the old Pending and Completed ones. The
            // Synced row left is the recent one, told apart by its start time.
            foreach (FlashStatus status in Enum.GetValues<FlashStatus>())
                Insert("cleanup-user", status, old);
            Insert("cleanup-user", FlashStatus.Synced, DateTime.Now.AddDays(-1));

            new DbMaintenance(_db).CleanupOldData(30);

            Assert.Single(_repo.GetTransactionsByUser("cleanup-user", FlashStatus.Pending));
            Assert.Single(_repo.GetTransactionsByUser("cleanup-user", FlashStatus.Completed));
            Assert.Empty(_repo.GetTransactionsByUser("cleanup-user", FlashStatus.Failed));
            var synced = Assert.Single(_repo.GetTransactionsByUser("cleanup-user", FlashStatus.Synced));
            Assert.True(synced.StartedAt > old.AddDays(1));
        }
    }
}
