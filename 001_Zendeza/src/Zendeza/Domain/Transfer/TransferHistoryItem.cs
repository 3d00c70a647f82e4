using System;

namespace Zendeza.Domain.Transfer
{
    /// <summary>
    /// Represent a single item in a transfer history folder.
    /// </summary>
    public sealed class TransferHistoryItem
    {
        /// <summary>
        /// Start time
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Duration of transfer
        /// </summary>
        public TimeSpan Duration { get; set; }
        /// <summary>
        /// Result of transfer
        /// </summary>
        public String Result { get; set; }
        /// <summary>
        /// Time this folder must be retained
        /// </summary>
        public TimeSpan RetentionTime { get; set; }

        /// <summary>
        /// Parameterless constructor leaves every field at its default: a zero duration, a zero
        /// retention time and a null result.
        /// </summary>
        public TransferHistoryItem() { }

    }
}
