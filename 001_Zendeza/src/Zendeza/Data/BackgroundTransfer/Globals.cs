using System;
using System.IO;

namespace Zendeza.Data.BackgroundTransfer
{
    /// <summary>
    /// Fixed file names and standard folders for the service. Each folder is the "Zendeza"
    /// subfolder of a system special folder.
    /// </summary>
    public static class Globals
    {
        private static readonly string subFolder = "Zendeza";
        private static readonly string pathProgramData;

        /// <summary>
        /// Settings file name
        /// </summary>
        private static readonly string fileSettings = "ZendezaService.config";

        /// <summary>
        /// File Type Storage
        /// </summary>
        private static readonly string fileType = "ExtensionReport.xml";

        private static readonly string pathLocalAppData;
        private static readonly string pathPublicUserData;

        /// <summary>
        /// Runs once per process, so the paths reflect the account the service runs under.
        /// LocalApplicationData depends on that account, while the common folders are shared by
        /// every user. Folders are only named here, never created.
        /// </summary>
        static Globals()
        {
            // Path Program Data
            pathProgramData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                subFolder);

            // Path Local App Data
            pathLocalAppData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                subFolder);

            // Path Public User Data
            pathPublicUserData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                subFolder);
        }

        public static string SubFolderPath { get { return subFolder; } }

        public static string PathProgramData { get { return pathProgramData; } }

        public static string PathLocalAppData { get { return pathLocalAppData; } }

        public static string PathPublicUserData { get { return pathPublicUserData; } }

        /// <summary>
        /// Recomputed on each call from the public documents path, for example
        /// &lt;CommonDocuments&gt;\Zendeza\History. Log follows the same rule.
        /// </summary>
        public static string PathFolderHistory { get { return Path.Combine(pathPublicUserData, "History"); } }

        public static string PathFolderLog { get { return Path.Combine(pathPublicUserData, "Log"); } }


        /// <summary>
        /// File name only, with no folder. Callers combine it with a path themselves.
        /// </summary>
        public static string XmlFileType
        {
            get { return fileType; }
        }

        public static string XmlSettingsFileName
        {
            get { return fileSettings; }
        }

        /// <summary>
        /// Archive database options; each is off unless something sets it.
        /// </summary>
        public static class DbOptions
        {
            public static bool OptId1AsPrimaryKeyEnabled { get; set; }
        }
    }
}
