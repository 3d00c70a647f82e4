using System;
using Common.Logging;

namespace BackgroundTransferInitialization
{
    /// <summary>
    /// Exposes the settings file path; keeps two fixed version markers and a settings store for the
    /// upgrade path.
    /// </summary>
    public class BackgroundTransferSettings : ISettingsInitializer
    {
        /// <summary>
        /// Logger is named after this class so its entries can be filtered apart.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Version _version1P4;
        private readonly Version _version1P5;
        private readonly ISettingsStore _backgroundTransferSettingsV1P5;
        private readonly string _startupDirectory;
        public string SettingsFilePath { get; }
    }
}
