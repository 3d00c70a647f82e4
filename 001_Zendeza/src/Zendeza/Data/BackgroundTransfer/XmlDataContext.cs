/*
 * Reads and writes the settings file as XML through a DataContractSerializer over the private
 * SettingsFile shape. The constructor starts with empty settings and jobs, so a Save before any
 * Read writes defaults. Read swaps in the file's settings and jobs and records its stored version
 * in LastVersion, while Save writes CurrentVersion and sets LastVersion to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Common.Logging;
using Zendeza.Domain.Transfer;

namespace Zendeza.Data.BackgroundTransfer
{
    /// <summary>
    /// The service's settings file: general settings, transfer jobs and the version that wrote it,
    /// as XML.
    /// </summary>
    public class XmlDataContext : IDataContext
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private static readonly Version Current = new Version(1, 5);
        private readonly string _filePath;

        /// <summary>
        /// The contract name sets the root element, and Order fixes the element order that is
        /// written and expected back on read.
        /// </summary>
        [DataContract(Name = "ZendezaService", Namespace = "")]
        private class SettingsFile
        {
            [DataMember(Order = 0)] public string Version { get; set; }
            [DataMember(Order = 1)] public GeneralSettings GeneralSettings { get; set; }
            [DataMember(Order = 2)] public List<TransferJob> TransferJobs { get; set; }
        }

        public XmlDataContext(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            _filePath = filePath;
            GeneralSettings = new GeneralSettings();
            TransferJobs = new List<TransferJob>();
        }

        public List<TransferJob> TransferJobs { get; private set; }
        public GeneralSettings GeneralSettings { get; private set; }

        /// <summary>
        /// The version stored in the file by the last Read; null before a Read or when the file
        /// stores none.
        /// </summary>
        public Version LastVersion { get; private set; }
        public Version CurrentVersion { get { return Current; } }

        public void Read()
        {
            using (var reader = XmlReader.Create(_filePath))
            {
                var file = (SettingsFile)new DataContractSerializer(typeof(SettingsFile)).ReadObject(reader);
                Version version;
                // A missing or unparsable version string yields null instead of throwing, e.g.
                // "1.5" gives 1.5 and "" gives null.
                LastVersion = Version.TryParse(file.Version, out version) ? version : null;
                // Absent elements deserialize as null, so these fallbacks keep both properties
                // non-null for callers.
                GeneralSettings = file.GeneralSettings ?? new GeneralSettings();
                TransferJobs = file.TransferJobs ?? new List<TransferJob>();
            }
        }

        /// <summary>
        /// Writes the settings and jobs at the current version; false when the file can't be
        /// written.
        /// </summary>
        public bool Save()
        {
            // Failures here, including directory creation and serialization, are logged and
            // returned as false, whereas Read throws.
            try
            {
                // GetFullPath comes first so that a bare file name yields the working folder
                // instead of an empty directory name, which CreateDirectory rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
                var file = new SettingsFile { Version = Current.ToString(), GeneralSettings = GeneralSettings, TransferJobs = TransferJobs };
                using (var writer = XmlWriter.Create(_filePath, new XmlWriterSettings { Indent = true }))
                {
                    new DataContractSerializer(typeof(SettingsFile)).WriteObject(writer, file);
                }
                // This is set only after the write completes, so a failed Save leaves LastVersion
                // unchanged.
                LastVersion = Current;
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Unable to save settings file {0}: {1}", _filePath, ex);
                return false;
            }
        }
    }
}
