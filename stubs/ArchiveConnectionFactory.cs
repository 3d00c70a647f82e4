// Stand-in for the archive SQL Server: maps the Server and Database of Resource.ConnectionString
// (SQL Server's form, with or without SQL authentication) onto one SQLite file in the archive
// folder. The folder is the environment variable ZENDEZA_ARCHIVE_DIR, else the appSettings key
// ArchiveDatabaseFolder, else "archives" beside the program. A missing file is never created.
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Zendeza.Stubs
{
    public class ArchiveConnectionFactory : IDbConnectionFactory
    {
        public const string FolderVariable = "ZENDEZA_ARCHIVE_DIR";
        public const string FolderSetting = "ArchiveDatabaseFolder";

        public static string ArchiveFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(folder)) folder = ConfigurationManager.AppSettings[FolderSetting];
                if (string.IsNullOrEmpty(folder)) folder = "archives";
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder));
            }
        }

        /// <summary>
        /// The SQLite file that stands for database Database on server Server.
        /// </summary>
        public static string ArchiveFilePath(string sqlServerConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = sqlServerConnectionString };
            var name = Value(builder, "Server") + "_" + Value(builder, "Database");
            var safe = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c).ToArray());
            return Path.Combine(ArchiveFolder, safe + ".sqlite");
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = ArchiveFilePath(nameOrConnectionString), FailIfMissing = true };
            return new SQLiteConnection(builder.ConnectionString);
        }

        private static string Value(DbConnectionStringBuilder builder, string key)
        {
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : "";
        }
    }
}
