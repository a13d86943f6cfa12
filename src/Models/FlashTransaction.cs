using System;

namespace PhoneFlash.Models
{
    /// <summary>
    /// Represents a flash transaction.
    /// </summary>
    public class FlashTransaction
    {
        /// <summary>
        /// Gets or sets the unique identifier for the transaction.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the transaction.
        /// </summary>
        public string TransactionId { get; set; } = "";

        /// <summary>
        /// Gets or sets the username associated with the transaction.
        /// </summary>
        public string Username { get; set; } = "";

        /// <summary>
        /// Gets or sets the device ID associated with the transaction.
        /// </summary>
        public string DeviceId { get; set; } = "";

        /// <summary>
        /// Gets or sets the current status of the transaction.
        /// </summary>
        public FlashStatus Status { get; set; } = FlashStatus.Pending;

        /// <summary>
        /// Gets or sets the number of sync attempts made for this transaction.
        /// </summary>
        public int RetryCount { get; set; } = 0;

        /// <summary>
        /// Gets or sets the date and time when the transaction was started.
        /// </summary>
        public DateTime StartedAt { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the transaction was finished.
        /// </summary>
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the last sync attempt for this transaction.
        /// </summary>
        public DateTime? LastSyncAttempt { get; set; }
    }
}
