using System;

using PhoneFlash.Utilities;

namespace PhoneFlash.DB
{
    public class DbMaintenance
    {
        private readonly FlashDb _db;

        public DbMaintenance(FlashDb db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
        }

        /// <summary>
        /// מוחק רשומות ישנות לפי ימי שמירה.
        /// ברירת מחדל: 30 ימים.
        /// </summary>
        public void CleanupOldData(int keepDays = 30)
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();

                cmd.CommandText = @"
                    DELETE FROM FlashTransactions
                    WHERE Status in ('Synced', 'Failed')
                        AND StartedAt < datetime('now', '-' || @days || ' days');
                ";

                cmd.Parameters.AddWithValue("@days", keepDays);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so cleanup never stops the caller.
                Logger.error($"CleanupOldData failed: {ex}");
            }
        }

        /// <summary>
        /// מסדר את קובץ הדטה בייס פיזית, מוריד פרגמנטציה,
        /// שטח מיותך ומקטין גודל.
        /// </summary>
        public void Vacuum()
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "VACUUM;";
                // Any error here is swallowed without logging.
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// בדיקה אם הדאטה-בייס נקי (לא הושחת).
        /// </summary>
        public bool CheckIntegrity()
        {
            try
            {
                using var conn = _db.CreateConnection();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "PRAGMA integrity_check;";

                // integrity_check yields the single row 'ok' when intact; otherwise the first
                // problem row is read and the result is false.
                var result = cmd.ExecuteScalar()?.ToString();

                // בד"כ מחזיר "ok" אם הכל טוב
                return string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // אם יש שגיאה - ניתן להניח שהדאטה בבעיה
                return false;
            }
        }
    }
}
