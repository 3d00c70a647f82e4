/*
 * Helpers shared by the tests: a per-run temp root with unique folders under it, archive resources
 * built from a SQL schema script plus lookup rows, parameterised SQL run against an archive file,
 * exam seeding through ArchiveContext, a guard for the settings file, an x64-only test attribute
 * and a trace-file writer. The static constructor runs before any member of Fixtures is used: it
 * creates the root, sets the archive folder variable to Root/db and writes a registry value. Run
 * opens a new SQLite connection for each call, so no helper shares a connection or a transaction
 * with another.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;
using Zendeza.Stubs;

/// <summary>
/// Archives made from the stand-in's schema in a fresh temp folder, with their resource folders.
/// </summary>
internal static class Fixtures
{
    /// <summary>
    /// There is one root per test run, named with a fresh GUID so that runs never collide; Fixtures
    /// never deletes it.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "zendeza-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// This counter is shared by tests running on several threads, which is why NewFolder
    /// increments it with Interlocked.
    /// </summary>
    private static int _counter;

    static Fixtures()
    {
        Directory.CreateDirectory(Root);
        // The variable named by ArchiveConnectionFactory.FolderVariable is set to Root/db before
        // any archive helper can run.
        Environment.SetEnvironmentVariable(ArchiveConnectionFactory.FolderVariable, Path.Combine(Root, "db"));
        // The installed client's stand-in, as the README's start command sets it up: the licence
        // check finds no activation code there.
        Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zendeza\H24\Client")
            .SetValue("InstallLocation", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client"));
    }

    public static string NewFolder(string name)
    {
        // The increment makes the suffix unique even across parallel tests, so two calls with the
        // same name give different folders, such as settings_1 and settings_2.
        var path = Path.Combine(Root, name + "_" + Interlocked.Increment(ref _counter));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A resource over a new folder and, unless told otherwise, a new archive with the lookups.</summary>
    public static Resource NewResource(string description, bool createArchive = true, bool lookups = true)
    {
        var folder = NewFolder(description);
        // DatabaseName takes the folder's name, which is unique, so each resource is given a name
        // of its own.
        var resource = new Resource { Description = description, PathResource = folder, ServerName = "localhost", DatabaseName = Path.GetFileName(folder) };
        if (createArchive)
        {
            // The archive folder is created here because SQLite creates a database file but not
            // the folder that holds it.
            Directory.CreateDirectory(ArchiveConnectionFactory.ArchiveFolder);
            // Passing create as true makes this the only call allowed to make a new database file;
            // the whole schema script runs as a single non-query with no parameters.
            Run(resource, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archive-schema.sql")), true, new object[0], c => c.ExecuteNonQuery());
            if (lookups)
            {
                // These rows are the ones that SeedExam's patient points at: city, province and
                // country 1, department 8, doctor 17 and marker 3.
                Insert(resource, "Country", "ID,Name", new object[] { 1, "Italia" });
                Insert(resource, "Province", "ID,Name", new object[] { 1, "MI" });
                Insert(resource, "City", "_ID,_Name", new object[] { 1, "Milano" });
                Insert(resource, "Marker", "_ID,_Name", new object[] { 3, "Unknown" });
                Insert(resource, "HospitalDepartment", "Id,Name", new object[] { 8, "Neurologia" });
                Insert(resource, "DoctorTechnician", "ID,Title,FirstName,LastName,IsDoctor,IsInternal", new object[] { 17, "Dr", "Anna", "Rossi", true, true });
                // Primary is quoted because SQLite would otherwise read it as a keyword.
                Insert(resource, "ExamFileType", "Id,Type,\"Primary\",Priority,IsVisible,File_Exclude,Prefix,Extension",
                    new object[] { 1, "EEG", true, 1, true, false, "EEG", "trc" }, new object[] { 4, "Report", false, 5, true, false, "REP", "pdf" },
                    new object[] { 5, "Video", false, 2, true, false, "VID", "avi" },
                    new object[] { 12, "PatMkr", false, 9, false, false, "MKR", "" });
            }
        }
        return resource;
    }

    /// <summary>Rows of table matching where, whose values are @p0, @p1, ...</summary>
    public static long Count(Resource resource, string table, string where = "1=1", params object[] values)
    {
        // The table name and the where text are pasted into the SQL; only the values are bound as
        // parameters.
        return Convert.ToInt64(Run(resource, "SELECT COUNT(*) FROM " + table + " WHERE " + where, false, values, c => c.ExecuteScalar()));
    }

    public static void Insert(Resource resource, string table, string columns, params object[][] rows)
    {
        // Each row becomes its own INSERT with as many placeholders as the row has values, so a
        // three-value row gives VALUES (@p0,@p1,@p2).
        foreach (var row in rows)
            Sql(resource, "INSERT INTO " + table + " (" + columns + ") VALUES (" + string.Join(",", row.Select((v, i) => "@p" + i)) + ")", row);
    }

    public static void Sql(Resource resource, string sql, params object[] values)
    {
        Run(resource, sql, false, values, c => c.ExecuteNonQuery());
    }

    private static object Run(Resource resource, string sql, bool create, object[] values, Func<SQLiteCommand, object> run)
    {
        // FailIfMissing is the inverse of create, so every call except schema creation fails on a
        // missing archive instead of quietly making an empty one.
        var builder = new SQLiteConnectionStringBuilder { DataSource = ArchiveConnectionFactory.ArchiveFilePath(resource.ConnectionString), FailIfMissing = !create };
        using (var connection = new SQLiteConnection(builder.ConnectionString))
        {
            connection.Open();
            using (var command = new SQLiteCommand(sql, connection))
            {
                // Parameters are named by position to match the @p0, @p1 placeholders that Insert
                // builds and that callers write in their where clauses.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                // The callback runs inside both using blocks, so it must read its result before
                // the connection closes.
                return run(command);
            }
        }
    }

    /// <summary>
    /// Adds a patient and an exam whose files (type id, file name) are held by the resource and
    /// written to its folder; returns the exam's ID.
    /// </summary>
    public static int SeedExam(Resource resource, string lastName, params Tuple<int, string>[] files)
    {
        using (var archive = new ArchiveContext(resource.ConnectionString))
        {
            var patient = new Patient
            {
                Title = "", FirstName = "Mario", LastName = lastName, BirthDate = new DateTime(1970, 5, 17), PatientCode1 = "",
                CityID = 1, ProvinceID = 1, CountryID = 1, HospitalDepartmentID = 8, DoctorTechnicianID = 17, MarkerID = 3,
                UsedByResource = resource.Description, RecDate = new DateTime(2026, 1, 2)
            };
            archive.Patients.Add(patient);
            var exam = new Exam { Patient = patient, ExamFiles = new List<ExamFile>() };
            archive.Exams.Add(exam);
            // Saving here gives the patient and the exam their IDs before any file path is built
            // from them.
            archive.SaveChanges();
            var date = new DateTime(2026, 3, 4, 10, 0, 0);
            foreach (var f in files)
            {
                // Each file is saved on its own, giving it an ID before its bytes are made; the
                // PathLocal set here is replaced after that save.
                var file = new ExamFile { Exam = exam, ExamFileTypeID = f.Item1, Date = date, UsedByResource = resource.Description, PathLocal = "x" };
                // Dates step one minute apart, so no two files of an exam share a Date.
                date = date.AddMinutes(1);
                exam.ExamFiles.Add(file);
                archive.SaveChanges();
                file.PathLocal = Path.Combine(exam.GetRelativePath(), f.Item2);
                var full = file.GetFileFullPath(resource);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                // A file that already exists is kept; a new one gets 64 bytes counting up from the
                // file's ID, for example 3, 4 and so on up to 66 for ID 3, so files differ in
                // content.
                if (!File.Exists(full)) File.WriteAllBytes(full, Enumerable.Range(0, 64).Select(i => (byte)(i + file.ID)).ToArray());
            }
            // This final save stores the real PathLocal values set after each file's own save.
            archive.SaveChanges();
            return exam.ID;
        }
    }

    /// <summary>
    /// Short form of the (type id, file name) pairs that SeedExam takes.
    /// </summary>
    public static Tuple<int, string> F(int type, string name)
    {
        return Tuple.Create(type, name);
    }
}

/// <summary>
/// The service's settings file at its real path; a file already there is put back on Dispose.
/// </summary>
internal sealed class RealSettingsFile : IDisposable
{
    /// <summary>
    /// This is the service's real settings path rather than a temp one, so tests using this class
    /// change state on the machine itself.
    /// </summary>
    public readonly string Path = System.IO.Path.Combine(Zendeza.Data.BackgroundTransfer.Globals.PathProgramData, Zendeza.Data.BackgroundTransfer.Globals.XmlSettingsFileName);
    private readonly byte[] _saved;

    public RealSettingsFile()
    {
        // A file already there is held in memory and deleted, so the test starts with no settings
        // file at all.
        if (!File.Exists(Path)) return;
        _saved = File.ReadAllBytes(Path);
        File.Delete(Path);
    }

    public void Dispose()
    {
        // The saved bytes are written back, or, when there was no file before, whatever the test
        // wrote is deleted.
        if (_saved != null) File.WriteAllBytes(Path, _saved);
        else File.Delete(Path);
    }
}

/// <summary>
/// A test that opens an archive: the native SQLite library exists for x64 only.
/// </summary>
public sealed class ArchiveFactAttribute : Xunit.FactAttribute
{
    public ArchiveFactAttribute()
    {
        // Setting Skip in the constructor makes xUnit report the test as skipped on other
        // architectures instead of running it.
        if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.X64)
            Skip = "The native SQLite library exists for x64 only.";
    }
}

/// <summary>
/// A .TRC trace with a version header whose video list holds the given numbers.
/// </summary>
internal static class Trc
{
    /// <summary>
    /// Byte position where the video list starts; it is also written into the header at byte 360.
    /// </summary>
    public const int Offset = 1024;

    public static void Write(string path, byte version, string signature, int length, params int[] videoNumbers)
    {
        var bytes = new byte[length];
        // Only files longer than 364 bytes get a header, since the offset field at 360 ends at
        // 364; shorter files stay all zero.
        if (length > 364)
        {
            bytes[175] = version;
            System.Text.Encoding.ASCII.GetBytes(signature).CopyTo(bytes, 352);
            BitConverter.GetBytes(Offset).CopyTo(bytes, 360);
            // The list ends with -1, and each entry sits 8 bytes into its own 16-byte slot: with
            // Offset 1024, the numbers 5, 9 and 11 and the -1 go at 1032, 1048, 1064 and 1080.
            var list = videoNumbers.Concat(new[] { -1 }).ToArray();
            for (int i = 0; i < list.Length; i++) BitConverter.GetBytes(list[i]).CopyTo(bytes, Offset + i * 16 + 8);
        }
        // The folder is made first, so callers may pass a path under a folder that does not exist
        // yet.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }
}
