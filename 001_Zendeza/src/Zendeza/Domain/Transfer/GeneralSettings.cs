using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Zendeza.Domain.Transfer
{
    /// <summary>
    /// Settings for history pruning and database polling; both intervals must stay strictly
    /// positive, which the setters enforce by throwing.
    /// </summary>
    public class GeneralSettings
    {
        private TimeSpan _historyRetentionTime;
        private TimeSpan _databasePollingInterval;

        /// <summary>
        /// Enable/Disable history pruning
        /// </summary>
        public Boolean PruneHistoryEnabled { get; set; } = false;

        /// <summary>
        /// Period of time after which folder history must prune stored data.
        /// </summary>
        public TimeSpan HistoryRetentionTime
        {
            get { return _historyRetentionTime; }
            set {
                // Zero and negative spans are rejected with ArgumentException, so a retention
                // period can never be empty or reversed.
                if (value <= TimeSpan.Zero)
                    throw new ArgumentException("History retention time must be a positive time span");

                _historyRetentionTime = value;
            }
        }

        /// <summary>
        /// Period of time between two database access to looking for a tranfer job
        /// </summary>
        public TimeSpan DatabasePollingInterval
        {
            get { return _databasePollingInterval; }
            set {
                // A zero interval is rejected as well as a negative one, so polling always waits
                // between database accesses.
                if (value <= TimeSpan.Zero)
                    throw new ArgumentException("Database polling interval be a positive time span");

                _databasePollingInterval = value;
            }
        }

        /// <summary>
        /// Position of folder containing history part of transferred resources
        /// </summary>
        public String FolderHistory { get; set; } = String.Empty;

        
        /// <summary>
        /// Position of folder containing service'logs
        /// </summary>
        public String FolderLogs { get; set; } = string.Empty;


        public GeneralSettings()
        {
            FolderHistory = "";
            FolderLogs = "";
            // Assigned through the property setters, so these defaults pass the same positive-span
            // checks as any later value, e.g. 10 days and 5 minutes.
            HistoryRetentionTime = TimeSpan.FromDays(10);
            DatabasePollingInterval = TimeSpan.FromMinutes(5);
        }

    }

}
