using System.IO;
using System.Linq;

namespace Zendeza.Common.FileOperation
{
    /// <summary>
    /// File system steps of the exam transfers.
    /// </summary>
    public static class FileOperation
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Creates the folder that holds the file named by fileFullPath.
        /// </summary>
        public static void CreateDirectoryFromFullPath(string fileFullPath)
        {
            CreateDirectory(Path.GetDirectoryName(fileFullPath));
        }

        public static void RenameFile(string sourceFullPath, string destFullPath)
        {
            if (Path.GetFullPath(sourceFullPath) == Path.GetFullPath(destFullPath)) return;
            File.Move(sourceFullPath, destFullPath);
        }

        /// <summary>
        /// True when both files exist and have the same length.
        /// </summary>
        public static bool ExistSameLengthFile(string sourceFullPath, string destFullPath)
        {
            var source = new FileInfo(sourceFullPath);
            var dest = new FileInfo(destFullPath);
            return source.Exists && dest.Exists && source.Length == dest.Length;
        }

        /// <summary>
        /// With recursive, deletes the folder and everything in it. Without, deletes only the
        /// empty folders below it, deepest first, and keeps the folder itself and every folder
        /// that still holds a file; a folder that is not empty throws nothing.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            if (!Directory.Exists(path)) return;
            if (recursive)
            {
                Directory.Delete(path, true);
                return;
            }
            foreach (var folder in Directory.GetDirectories(path, "*", SearchOption.AllDirectories).OrderByDescending(f => f.Length))
            {
                DeleteDirectoryIfEmpty(folder);
            }
        }

        /// <summary>
        /// Deletes the folder of the file named by fileFullPath when that folder is empty; a folder
        /// that still holds anything stays.
        /// </summary>
        public static void DeleteDirectoryFromFullPath(string fileFullPath)
        {
            DeleteDirectoryIfEmpty(Path.GetDirectoryName(fileFullPath));
        }

        private static void DeleteDirectoryIfEmpty(string folder)
        {
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                Directory.Delete(folder);
        }
    }
}
