/*
 * Stores flash transaction records in the FlashTransactions table of a SQLite database that
 * FlashDb provides, with one insert, two targeted updates and two per-user reads. Every method
 * opens its own connection from FlashDb and disposes it before returning, so calls share no
 * connection or command. Statuses are written as enum names and timestamps as fixed-width
 * "yyyy-MM-dd HH:mm:ss" text, and GetTransactionsByUser parses back exactly those forms. Insert
 * and status-update failures are logged and rethrown, while the retry update and both reads log
 * the error and fall back instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using PhoneFlash.Models;

namespace PhoneFlash.DB
{
    // Provides methods to insert, update and query transactions
    public class FlashTransactionRepo
    {
        /// <summary>
        /// Holds only the connection factory, so no connection stays open between calls.
        /// </summary>
        private readonly FlashDb _db;
        public FlashTransactionRepo(FlashDb db)
        {
            // Rejecting null here lets every method call CreateConnection without its own check.
            _db = db ?? throw new ArgumentNullException(nameof(db));
        }

        /// <summary>
        /// Writes every column except Id, which is not supplied here; a constraint violation such
        /// as a repeated key surfaces from ExecuteNonQuery and reaches the caller after logging.
        /// </summary>
        public void InsertTransaction(FlashTransaction trx)
        {
            using var conn = _db.CreateConnection();
            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"
                INSERT INTO FlashTransactions
                (TransactionId, Username, DeviceId, Status, StartedAt, FinishedAt, RetryCount, LastSyncAttempt)
                VALUES
                (@transactionId, @username, @deviceId, @status, @startedAt, @finishedAt, @retryCount, @lastSyncAttempt);
            ";

            cmd.Parameters.AddWithValue("@transactionId", trx.TransactionId);
            cmd.Parameters.AddWithValue("@username", trx.Username);
            cmd.Parameters.AddWithValue("@deviceId", trx.DeviceId);
            // Stored as the enum name, so FlashStatus.Completed becomes "Completed", the same text
            // the status filters in the queries below compare against.
            cmd.Parameters.AddWithValue("@status", trx.Status.ToString());
            // Fractional seconds are dropped, and the year-first fixed-width layout makes text
            // comparison and ORDER BY StartedAt follow time order.
            cmd.Parameters.AddWithValue("@startedAt", trx.StartedAt.ToString("yyyy-MM-dd HH:mm:ss"));
            // A missing FinishedAt is written as SQL NULL rather than as text, which the reader's
            // IsDBNull checks depend on.
            cmd.Parameters.AddWithValue("@finishedAt", trx.FinishedAt.HasValue ? trx.FinishedAt.Value.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value);
            cmd.Parameters.AddWithValue("@retryCount", trx.RetryCount);
            cmd.Parameters.AddWithValue("@lastSyncAttempt", trx.LastSyncAttempt.HasValue ? trx.LastSyncAttempt.Value.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value);

            try
            {
                cmd.ExecuteNonQuery();

                Utilities.Logger.info($"Inserted transaction {trx.TransactionId}");
            }
            catch (Exception ex)
            {
                Utilities.Logger.error($"InsertTransaction failed for {trx.TransactionId}: {ex}");

                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// FinishedAt is always in the SET, so calling without finishedAt overwrites any stored
        /// value with NULL.
        /// </summary>
        public void UpdateStatus(string transactionId, FlashStatus status, DateTime? finishedAt = null)
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();

                cmd.CommandText = @"
            UPDATE FlashTransactions
            SET Status = @status,
                FinishedAt = @finishedAt
            WHERE TransactionId = @transactionId;
        ";

                cmd.Parameters.AddWithValue("@status", status.ToString());
                cmd.Parameters.AddWithValue("@finishedAt", finishedAt.HasValue ? finishedAt.Value.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value);
                cmd.Parameters.AddWithValue("@transactionId", transactionId);

                int rows = cmd.ExecuteNonQuery();
                // Zero affected rows means no row has this TransactionId; it is only logged, so
                // the caller cannot tell it apart from success.
                if (rows == 0)
                {
                    Utilities.Logger.warn("UpdateStatus: No transaction found with ID " + transactionId);
                }
                else
                {
                    Utilities.Logger.info($"UpdateStatus: Transaction {transactionId} updated to {status}");
                }
            }
            catch (Exception ex)
            {
                Utilities.Logger.error($"UpdateStatus failed for Transaction {transactionId}: {ex}");

                throw;
            }
        }

        /// <summary>
        /// Unlike UpdateStatus, this method logs failures and does not rethrow them, so callers get
        /// no sign that the retry data was not saved.
        /// </summary>
        public void UpdateRetry(string transactionId, int retryCount, DateTime lastAttempt)
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();

                cmd.CommandText = @"
            UPDATE FlashTransactions
            SET RetryCount = @retryCount,
                LastSyncAttempt = @lastAttempt
            WHERE TransactionId = @transactionId;
        ";

                cmd.Parameters.AddWithValue("@retryCount", retryCount);
                cmd.Parameters.AddWithValue("@lastAttempt", lastAttempt.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@transactionId", transactionId);

                int rows = cmd.ExecuteNonQuery();
                if (rows == 0)
                {
                    Utilities.Logger.warn("UpdateRetry: No transaction found with ID " + transactionId);
                }
                else
                {
                    Utilities.Logger.info($"UpdateRetry: Transaction {transactionId} retry count updated to {retryCount}");
                }
            }
            catch (Exception ex)
            {
                Utilities.Logger.error($"UpdateRetry failed for Transaction {transactionId}: {ex}");
            }
        }


        /// <summary>
        /// Returns at most five rows for the user in the given status, oldest StartedAt first;
        /// without a status argument only Completed rows are read.
        /// </summary>
        public List<FlashTransaction> GetTransactionsByUser(string userName, FlashStatus status = FlashStatus.Completed)
        {
            var transactions = new List<FlashTransaction>();
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();

                cmd.CommandText = @"
            SELECT * FROM FlashTransactions 
            WHERE Username = @userName AND Status = @status
            ORDER BY StartedAt ASC
            LIMIT 5;
        ";
                cmd.Parameters.AddWithValue("@userName", userName);
                cmd.Parameters.AddWithValue("@status", status.ToString());

                // The reader uses column positions with SELECT *, so the table's columns must stay
                // in the order Id, TransactionId, Username, DeviceId, Status, StartedAt,
                // FinishedAt, RetryCount, LastSyncAttempt.
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Status text that no longer matches an enum name becomes Pending; NULL
                    // DeviceId and NULL timestamps become null; a bad date string throws and ends
                    // the loop.
                    transactions.Add(new FlashTransaction
                    {
                        Id = reader.GetInt32(0),
                        TransactionId = reader.GetString(1),
                        Username = reader.GetString(2),
                        DeviceId = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Status = Enum.TryParse<FlashStatus>(reader.GetString(4), out var s) ? s : FlashStatus.Pending,
                        StartedAt = DateTime.Parse(reader.GetString(5)),
                        FinishedAt = reader.IsDBNull(6) ? null : DateTime.Parse(reader.GetString(6)),
                        RetryCount = reader.GetInt32(7),
                        LastSyncAttempt = reader.IsDBNull(8) ? null : DateTime.Parse(reader.GetString(8))
                    });
                }
            }
            catch (Exception ex)
            {
                // Rows read before a failure stay in the list, so the caller may get a partial or
                // empty list without any exception.
                Utilities.Logger.error($"GetTransactionsByUser failed for user {userName}: {ex}");
            }
            return transactions;
        }

        /// <summary>
        /// Returns true when at least one of the user's rows is in Completed status, for example
        /// one Completed and two Synced rows give a count of 1 and true.
        /// </summary>
        public bool HasUnsyncedTransactions(string userName)
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();

                cmd.CommandText = @"
            SELECT COUNT(*) FROM FlashTransactions 
            WHERE Username = @userName AND Status = @status;
        ";

                cmd.Parameters.AddWithValue("@userName", userName);
                cmd.Parameters.AddWithValue("@status", FlashStatus.Completed.ToString());

                // Convert.ToInt32 turns the 64-bit count that SQLite returns into an int.
                var count = Convert.ToInt32(cmd.ExecuteScalar());
                return count > 0;
            }
            catch (Exception ex)
            {
                Utilities.Logger.error($"HasUnsyncedTransactions failed for user {userName}: {ex}");
                // A query failure reports true: a finished job may still be waiting to sync.
                return true;
            }
        }


    }
}
