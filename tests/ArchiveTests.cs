/*
 * Exercises the archive data layer against SQLite files that Fixtures creates for each test. It
 * covers connection testing, the generic and detached repositories, each entity repository,
 * patient matching, copying an exam between archives and finding that copy again. Each test makes
 * its own resources, seeds rows through Fixtures, then reads results back through a fresh
 * ArchiveContext or through Fixtures' direct counts. That way the assertions see what was saved,
 * not what a context still caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zendeza.Data.Archive;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive;
using Zendeza.Services.Archive;
using Zendeza.Stubs;

/// <summary>
/// The archive data jobs on fresh SQLite archives made from the stand-in's schema.
/// </summary>
public class ArchiveTests
{
    /// <summary>
    /// Seeds an exam with two files, so tests that use this list expect ExamFiles.Count to be 2.
    /// </summary>
    private static readonly Tuple<int, string>[] EegAndReport = { Fixtures.F(1, "EEG_1.trc"), Fixtures.F(4, "REP_2.pdf") };

    [ArchiveFact]
    public void TestConnectionOpensAnExistingArchiveAndCreatesNoOther()
    {
        var existing = Fixtures.NewResource("Src");
        // With createArchive: false the resource's SQLite file does not exist. The connection
        // factory sets FailIfMissing, so the failed open must create no file either.
        var missing = Fixtures.NewResource("None", createArchive: false);
        Assert.True(ArchiveContext.TestConnection(existing.ConnectionString));
        Assert.False(ArchiveContext.TestConnection(missing.ConnectionString));
        Assert.False(File.Exists(ArchiveConnectionFactory.ArchiveFilePath(missing.ConnectionString)));
        // Same server and database with SQL authentication must reach the same file, because only
        // Server and Database build the file name.
        var withSqlAuthentication = new Resource { ServerName = existing.ServerName, DatabaseName = existing.DatabaseName, UseSqlAuthentication = true, User = "sa", Password = "pw" };
        Assert.True(ArchiveContext.TestConnection(withSqlAuthentication.ConnectionString));
    }

    [ArchiveFact]
    public void GenericRepositoryAddsReadsUpdatesFindsAndRemoves()
    {
        var r = Fixtures.NewResource("Src");
        int id;
        using (var archive = new ArchiveContext(r.ConnectionString))
        {
            var repository = new GenericRepository<Country>(archive);
            var added = repository.Add(new Country { Name = "Francia" });
            archive.SaveChanges();
            id = added.ID;
            // 2, not 1: the fresh archive already holds one Country, so the count is that row plus
            // the added one.
            Assert.Equal(2, repository.GetAll().Count);
            // Same instance: GetByID hands back the entity this context already tracks.
            Assert.Same(added, repository.GetByID(id));
            Assert.Equal(new[] { "Francia" }, repository.Find(c => c.ID == id).Select(c => c.Name));
            // Find with a null filter is expected to return every row, here the same 2.
            Assert.Equal(2, repository.Find(null).Count());
        }
        using (var archive = new ArchiveContext(r.ConnectionString))
        {
            var repository = new GenericRepository<Country>(archive);
            repository.Add(new Country { Name = "Spagna" });
            // Update gets a new object carrying an existing ID, in a context that never loaded it.
            // The read in the third context proves the change was saved.
            repository.Update(new Country { ID = id, Name = "France" });
            archive.SaveChanges();
        }
        // Counted straight from the file, so this checks the save rather than the context cache.
        Assert.Equal(1, Fixtures.Count(r, "Country", "Name = @p0", "Spagna"));
        using (var archive = new ArchiveContext(r.ConnectionString))
        {
            var repository = new GenericRepository<Country>(archive);
            var updated = repository.GetByID(id);
            Assert.Equal("France", updated.Name);
            repository.Remove(updated);
            archive.SaveChanges();
            // After Remove and SaveChanges, GetByID answers null instead of throwing.
            Assert.Null(repository.GetByID(id));
            Assert.Throws<ArgumentNullException>(() => repository.Add(null));
        }
    }

    [ArchiveFact]
    public void DetachedRepositoryReturnsUntrackedResultsWithTheirIncludes()
    {
        var r = Fixtures.NewResource("Src");
        var first = Fixtures.SeedExam(r, "Bianchi", EegAndReport);
        Fixtures.SeedExam(r, "Verdi", Fixtures.F(4, "REP_3.pdf"));
        IList<Exam> all, list;
        Exam single;
        using (var archive = new ArchiveContext(r.ConnectionString))
        {
            var repository = new GenericDetachedRepository<Exam>(archive);
            // The assertions run after the context is disposed, so only navigations passed as
            // includes can be read from these results.
            all = repository.GetAllDetached(e => e.Patient);
            list = repository.GetListDetached(e => e.ID == first, e => e.ExamFiles);
            // The filter reaches through Patient, and both navigations are included.
            single = repository.GetSingleDetached(e => e.Patient.LastName == "Verdi", e => e.Patient, e => e.ExamFiles);
            // An empty change tracker proves that all three calls used untracked queries.
            Assert.Empty(archive.ChangeTracker.Entries());
        }
        Assert.Equal(new[] { "Bianchi", "Verdi" }, all.Select(e => e.Patient.LastName).OrderBy(n => n));
        Assert.Equal(2, Assert.Single(list).ExamFiles.Count);
        Assert.Equal("Verdi", single.Patient.LastName);
        Assert.Single(single.ExamFiles);
    }

    [ArchiveFact]
    public void ExamRepositoryAddsFindsAndRemovesExams()
    {
        var r = Fixtures.NewResource("Src");
        var id = Fixtures.SeedExam(r, "Bianchi", EegAndReport);
        using (var archive = new ArchiveContext(r.ConnectionString))
        {
            var repository = new ExamRepository(archive);
            var exam = repository.GetByID(id);
            Assert.Equal("Bianchi", exam.Patient.LastName);
            // A second exam for the same patient, so GetAll then counts 2.
            var added = repository.Add(new Exam { PatientID = exam.PatientID, Comment = "second" });
            archive.SaveChanges();
            Assert.Equal(2, repository.GetAll().Count);
            Assert.Equal(added.ID, repository.Find(e => e.Comment == "second").Single().ID);
            repository.Remove(added);
            archive.SaveChanges();
            // Only the seeded exam remains after the removal.
            Assert.Single(repository.Find(null));
            Assert.Throws<NotImplementedException>(() => repository.GetExamDetached(e => true));
        }
    }

    /// <summary>
    /// Round trip shared by every entity repository. It counts rows, adds and saves, then calls
    /// Update on the same tracked entity and saves again. It then checks one extra row, identity
    /// through GetByID and Find, and that Find(null) covers all rows, before removing the entity
    /// and expecting GetByID to answer null.
    /// </summary>
    private static void AddFindRemove<T>(IRepository<T> repository, ArchiveContext archive, T entity, Func<T, int> id, System.Linq.Expressions.Expression<Func<T, bool>> match) where T : class
    {
        var before = repository.GetAll().Count;
        repository.Add(entity);
        archive.SaveChanges();
        repository.Update(entity);
        archive.SaveChanges();
        Assert.Equal(before + 1, repository.GetAll().Count);
        // id(entity) reads the key that SaveChanges wrote back into the object.
        Assert.Same(entity, repository.GetByID(id(entity)));
        Assert.Same(entity, repository.Find(match).Single());
        Assert.Equal(before + 1, repository.Find(null).Count());
        repository.Remove(entity);
        archive.SaveChanges();
        Assert.Null(repository.GetByID(id(entity)));
    }

    [ArchiveFact]
    public void EntityRepositoriesAddFindAndRemoveTheirRows()
    {
        var r = Fixtures.NewResource("Src");
        var examId = Fixtures.SeedExam(r, "Bianchi", EegAndReport);
        using (var a = new ArchiveContext(r.ConnectionString))
        {
            AddFindRemove(new CountryRepository(a), a, new Country { Name = "Svizzera" }, e => e.ID, e => e.Name == "Svizzera");
            AddFindRemove(new ProvinceRepository(a), a, new Province { Name = "CO" }, e => e.ID, e => e.Name == "CO");
            AddFindRemove(new MarkerRepository(a), a, new Marker { Name = "Red" }, e => e.ID, e => e.Name == "Red");
            AddFindRemove(new StorageRepository(a), a, new Storage { Name = "DVD" }, e => e.ID, e => e.Name == "DVD");
            AddFindRemove(new HospitalDepartmentRepository(a), a, new HospitalDepartment { Name = "Pediatria" }, e => e.ID, e => e.Name == "Pediatria");
            AddFindRemove(new DoctorTechnicianRepository(a), a, new DoctorTechnician { FirstName = "Luca", LastName = "Neri" }, e => e.ID, e => e.LastName == "Neri");
            AddFindRemove(new ExamFileTypeRepository(a), a, new ExamFileType { Type = "Photo", Priority = 3 }, e => e.ID, e => e.Type == "Photo");
            AddFindRemove(new PatientRepository(a), a, new Patient { FirstName = "Sara", LastName = "Gialli", BirthDate = new DateTime(1990, 1, 1) }, e => e.ID, e => e.LastName == "Gialli");
            // The file is attached to the exam seeded above.
            AddFindRemove(new ExamFileRepository(a), a, new ExamFile { ExamID = examId, ExamFileTypeID = 4, PathLocal = "REP_9.pdf" }, e => e.ID, e => e.PathLocal == "REP_9.pdf");
        }
    }

    [ArchiveFact]
    public void GetEqualsPatientMatchesByNameOrByCodeWhenTheOptionIsOn()
    {
        var r = Fixtures.NewResource("Src");
        Fixtures.SeedExam(r, "Bianchi", EegAndReport);
        // Same name as the seeded patient, but with a code that the stored one lacks.
        var incoming = new Patient { FirstName = "Mario", LastName = "Bianchi", BirthDate = new DateTime(1970, 5, 17), PatientCode1 = "C-1" };
        try
        {
            using (var a = new ArchiveContext(r.ConnectionString))
            {
                // With the option off, the seeded Bianchi is returned with its stored empty code.
                Assert.Equal("", a.GetEqualsPatient(incoming).PatientCode1);
                Globals.DbOptions.OptId1AsPrimaryKeyEnabled = true;
                // With the option on, the same call returns the patient with code C-1, and exactly
                // one stored row ends up with that code.
                Assert.Equal("C-1", a.GetEqualsPatient(incoming).PatientCode1);
            }
            Assert.Equal(1, Fixtures.Count(r, "Patient", "PatientCode1 = @p0", "C-1"));
            using (var a = new ArchiveContext(r.ConnectionString))
            {
                var renamed = new Patient { FirstName = "Marco", LastName = "Bianchi", BirthDate = new DateTime(1970, 5, 18), PatientCode1 = "C-1" };
                // Different first name and birth date but the same code: the result is named
                // Marco, and exactly one stored row carries that name afterwards.
                Assert.Equal("Marco", a.GetEqualsPatient(renamed).FirstName);
                // An unknown code with a name that matches no stored patient yields null.
                Assert.Null(a.GetEqualsPatient(new Patient { FirstName = "Ugo", LastName = "X", PatientCode1 = "C-2" }));
            }
            Assert.Equal(1, Fixtures.Count(r, "Patient", "FirstName = @p0", "Marco"));
            // Two rows written directly: a second patient with code C-1, and Luigi Verdi with a
            // null code.
            Fixtures.Insert(r, "Patient", "FirstName,LastName,BirthDate,SexMale,Height,Weight,CityID,ProvinceID,CountryID,HospitalDepartmentID,DoctorTechnicianID,MarkerID,RecDate,PatientCode1",
                new object[] { "Altro", "Bianchi", new DateTime(1950, 1, 1), false, 0, 0, 1, 1, 1, 8, 17, 3, new DateTime(2026, 1, 1), "C-1" },
                new object[] { "Luigi", "Verdi", new DateTime(1950, 1, 1), false, 0, 0, 1, 1, 1, 8, 17, 3, new DateTime(2026, 1, 1), DBNull.Value });
            using (var a = new ArchiveContext(r.ConnectionString))
            {
                // Two stored rows now share code C-1, so the lookup throws
                // InvalidOperationException rather than picking one.
                Assert.Throws<InvalidOperationException>(() => a.GetEqualsPatient(incoming));
                // A patient with no code is matched by name, not by the null code of another one.
                Assert.Null(a.GetEqualsPatient(new Patient { FirstName = "Ugo", LastName = "Neri" }));
            }
            // The row with the null code is still stored, exactly once.
            Assert.Equal(1, Fixtures.Count(r, "Patient", "FirstName = @p0", "Luigi"));
        }
        finally
        {
            // DbOptions is shared static state; resetting it here keeps the option from leaking
            // into other tests even when an assertion fails.
            Globals.DbOptions.OptId1AsPrimaryKeyEnabled = false;
        }
    }

    [ArchiveFact]
    public void AddExamAddsTheLookupsOnceAndReusesThemOnASecondExam()
    {
        var src = Fixtures.NewResource("Src");
        // The destination starts with lookups: false. After two exams each lookup table below must
        // hold one row, so the second copy has to reuse what the first one added.
        var dest = Fixtures.NewResource("Dest", lookups: false);
        var first = Fixtures.SeedExam(src, "Bianchi", EegAndReport);
        var second = Fixtures.SeedExam(src, "Bianchi", Fixtures.F(4, "REP_5.pdf"));
        Fixtures.Insert(src, "TB_StorageArchive", "IdStorage,DescStorage", new object[] { 1, "DVD" });
        // Every source file gets a storage and is marked primary, so the copy has a storage to
        // carry over and must settle on one primary itself.
        Fixtures.Sql(src, "UPDATE ExamFile SET _StorageID = 1, _Primary = 1");
        // Only the second exam gets a comment, which tells its copy apart in the destination.
        Fixtures.Sql(src, "UPDATE Exam SET Comment = @p0 WHERE _ID = @p1", "follow-up", second);
        using (var srcArchive = new ArchiveContext(src.ConnectionString))
        using (var destArchive = new ArchiveContext(dest.ConnectionString))
        {
            // AddExam gets the files of one source exam, read through the source context, and
            // builds the exam from them in the destination.
            var copy = TransferDifferentContextHelper.AddExam(destArchive, srcArchive.Exams.Find(first).ExamFiles.ToList());
            Assert.Equal(2, copy.ExamFiles.Count);
            // Both source files are primary, yet exactly one copied file is, and that is the EEG
            // file.
            Assert.Equal("EEG", Assert.Single(copy.ExamFiles, f => f.Primary).ExamFileType.Type);
            var otherCopy = TransferDifferentContextHelper.AddExam(destArchive, srcArchive.Exams.Find(second).ExamFiles.ToList());
            Assert.NotEqual(copy.ID, otherCopy.ID);
            // The same destination patient is reused for the second exam and not added again.
            Assert.Equal(copy.PatientID, otherCopy.PatientID);
            // With a single file, that file is the primary.
            Assert.True(Assert.Single(otherCopy.ExamFiles).Primary);
        }
        Assert.Equal(2, Fixtures.Count(dest, "Exam"));
        // 3 = the 2 files of the first exam + the 1 file of the second.
        Assert.Equal(3, Fixtures.Count(dest, "ExamFile"));
        foreach (var table in new[] { "Patient", "DoctorTechnician", "HospitalDepartment", "Marker", "TB_StorageArchive", "Country", "Province", "City" })
            Assert.Equal(1, Fixtures.Count(dest, table));
        // Two types, those of the first exam's files; the second exam's single file reuses one of
        // them.
        Assert.Equal(2, Fixtures.Count(dest, "ExamFileType"));
        Assert.Equal(1, Fixtures.Count(dest, "Exam", "Comment = @p0", "follow-up"));
    }

    [ArchiveFact]
    public void AnExamIsEqualAndPresentInAnArchiveHoldingItsCopy()
    {
        var src = Fixtures.NewResource("Src");
        var dest = Fixtures.NewResource("Dest");
        var id = Fixtures.SeedExam(src, "Bianchi", EegAndReport);
        using (var srcArchive = new ArchiveContext(src.ConnectionString))
        {
            var exam = srcArchive.Exams.Find(id);
            int copyId;
            using (var destArchive = new ArchiveContext(dest.ConnectionString))
            {
                // Before any copy, the destination holds no equal exam.
                Assert.False(exam.IsEqualInArchive(destArchive));
                Assert.Null(exam.GetExamPresentInArchive(destArchive));
                // The copy is made in a context that is then disposed, and the next checks use a
                // new context so they read saved rows.
                copyId = TransferDifferentContextHelper.AddExam(destArchive, exam.ExamFiles.ToList()).ID;
            }
            using (var destArchive = new ArchiveContext(dest.ConnectionString))
            {
                Assert.True(exam.IsEqualInArchive(destArchive));
                Assert.Equal(copyId, exam.GetExamPresentInArchive(destArchive).ID);
            }
            // Setting Flag3 on the copy makes it neither equal nor present any more.
            Fixtures.Sql(dest, "UPDATE Exam SET Flag3 = 1");
            using (var destArchive = new ArchiveContext(dest.ConnectionString))
            {
                Assert.False(exam.IsEqualInArchive(destArchive));
                Assert.Null(exam.GetExamPresentInArchive(destArchive));
            }
        }
    }
}
