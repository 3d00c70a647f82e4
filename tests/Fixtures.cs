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
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "zendeza-tests-" + Guid.NewGuid().ToString("N"));
    private static int _counter;

    static Fixtures()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable(ArchiveConnectionFactory.FolderVariable, Path.Combine(Root, "db"));
    }

    public static string NewFolder(string name)
    {
        var path = Path.Combine(Root, name + "_" + Interlocked.Increment(ref _counter));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A resource over a new folder and, unless told otherwise, a new archive with the lookups.</summary>
    public static Resource NewResource(string description, bool createArchive = true)
    {
        var folder = NewFolder(description);
        var resource = new Resource { Description = description, PathResource = folder, ServerName = "localhost", DatabaseName = Path.GetFileName(folder) };
        if (createArchive)
        {
            Directory.CreateDirectory(ArchiveConnectionFactory.ArchiveFolder);
            Sql(resource, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archive-schema.sql")), create: true);
            Sql(resource, @"INSERT INTO Country(ID,Name) VALUES (1,'Italia'); INSERT INTO Province(ID,Name) VALUES (1,'MI');
                INSERT INTO City(_ID,_Name) VALUES (1,'Milano'); INSERT INTO Marker(_ID,_Name) VALUES (3,'Unknown');
                INSERT INTO HospitalDepartment(Id,Name) VALUES (8,'Neurologia');
                INSERT INTO DoctorTechnician(ID,Title,FirstName,LastName,IsDoctor,IsInternal) VALUES (17,'Dr','Anna','Rossi',1,1);
                INSERT INTO ExamFileType(Id,Type,""Primary"",Priority,IsVisible,File_Exclude,Prefix,Extension) VALUES
                  (1,'EEG',1,1,1,0,'EEG','trc'),(4,'Report',0,5,1,0,'REP','pdf'),(12,'PatMkr',0,9,0,0,'MKR','');");
        }
        return resource;
    }

    public static void Sql(Resource resource, string sql, bool create = false)
    {
        var builder = new SQLiteConnectionStringBuilder { DataSource = ArchiveConnectionFactory.ArchiveFilePath(resource.ConnectionString), FailIfMissing = !create };
        using (var connection = new SQLiteConnection(builder.ConnectionString))
        {
            connection.Open();
            using (var command = new SQLiteCommand(sql, connection)) command.ExecuteNonQuery();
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
            archive.SaveChanges();
            var date = new DateTime(2026, 3, 4, 10, 0, 0);
            foreach (var f in files)
            {
                var file = new ExamFile { Exam = exam, ExamFileTypeID = f.Item1, Date = date, UsedByResource = resource.Description, PathLocal = "x" };
                date = date.AddMinutes(1);
                exam.ExamFiles.Add(file);
                archive.SaveChanges();
                file.PathLocal = Path.Combine(exam.GetRelativePath(), f.Item2);
                var full = file.GetFileFullPath(resource);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                if (!File.Exists(full)) File.WriteAllBytes(full, Enumerable.Range(0, 64).Select(i => (byte)(i + file.ID)).ToArray());
            }
            archive.SaveChanges();
            return exam.ID;
        }
    }

    public static Tuple<int, string> F(int type, string name)
    {
        return Tuple.Create(type, name);
    }
}
