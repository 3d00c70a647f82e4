using System;
using System.IO;
using Common.Logging;
using Zendeza.Data.BackgroundTransfer;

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
        private readonly IDataContext _backgroundTransferSettingsV1P5;
        private readonly string _startupDirectory;
        public string SettingsFilePath { get; }

        /// <summary>
        /// Over the settings file that the service reads.
        /// </summary>
        public BackgroundTransferSettings()
        {
            _version1P4 = new Version(1, 4);
            _version1P5 = new Version(1, 5);
            _startupDirectory = AppDomain.CurrentDomain.BaseDirectory;
            SettingsFilePath = Path.Combine(Globals.PathProgramData, Globals.XmlSettingsFileName);
            _backgroundTransferSettingsV1P5 = new XmlDataContext(SettingsFilePath);
        }

        public bool ExistSettings()
        {
            return File.Exists(SettingsFilePath);
        }

        /// <summary>
        /// Writes default general settings and no jobs at the current version; true when written.
        /// </summary>
        public bool CreateSettings()
        {
            return _backgroundTransferSettingsV1P5.Save();
        }

        /// <summary>
        /// The version stored in the file; a file that stores none is a 1.4 file.
        /// </summary>
        public Version GetLastVersion()
        {
            _backgroundTransferSettingsV1P5.Read();
            return _backgroundTransferSettingsV1P5.LastVersion ?? _version1P4;
        }

        public Version GetCurrentVersion()
        {
            return _version1P5;
        }

        /// <summary>
        /// Reads the file and writes it back at the current version with its settings and jobs;
        /// true when written.
        /// </summary>
        public bool UpdateSettingsVersion()
        {
            try
            {
                _backgroundTransferSettingsV1P5.Read();
                return _backgroundTransferSettingsV1P5.Save();
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to update the settings file " + SettingsFilePath, ex);
                return false;
            }
        }
    }
}
