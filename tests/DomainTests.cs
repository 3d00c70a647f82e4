/*
 * Exercises the domain rules of transfer jobs: the XML settings round trip and failed save, job
 * validity by transfer type, the bounds on general settings, when an exam may be transferred, how
 * a local path is rebuilt from internal IDs, the video list in a trace header, patient and
 * exam-file equality, and a move out of a temp folder. Tests that write files take a folder from
 * Fixtures.NewFolder, which is unique per call, so no two tests share files. The patient test
 * alone changes a global option, and it puts the option back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;
using Zendeza.Domain.Transfer.Types;
using Zendeza.Services.Archive;

/// <summary>
/// The rules the transfer jobs rest on that need no database.
/// </summary>
public class DomainTests
{
    /// <summary>
    /// Gives a resource with both a description and a path, the two fields the validity tests below
    /// clear to make a destination fail; the path is only text, and no folder is made for it.
    /// </summary>
    private static Resource ValidResource(string name)
    {
        return new Resource { Description = name, PathResource = "/data/" + name };
    }

    [Fact]
    public void XmlDataContextKeepsEveryFieldThroughSaveAndRead()
    {
        // The file sits in a fresh folder, so Save creates it rather than overwriting another
        // test's file.
        var path = Path.Combine(Fixtures.NewFolder("settings"), "ZendezaService.config");
        var context = new XmlDataContext(path);
        context.GeneralSettings.PruneHistoryEnabled = true;
        context.GeneralSettings.HistoryRetentionTime = TimeSpan.FromDays(3.5);
        context.GeneralSettings.DatabasePollingInterval = TimeSpan.FromSeconds(42);
        context.GeneralSettings.FolderHistory = "/h";
        context.GeneralSettings.FolderLogs = "/l";
        // Every settable field gets a non-default value, so a field that the writer or the reader
        // drops would come back as its default and fail an assertion below.
        var source = new Resource { ID = 7, Description = "Src", PathResource = "/src", ServerName = "srv", DatabaseName = "db", User = "u", Password = "p",
            DbLink = "link", Visible = true, ModeRW = true, Removable = true, DoubleSide = true, Icon = "i", Provider = "prov", UseSqlAuthentication = true };
        // ResourceType is filled in through the existing instance, so a new Resource must already
        // hold one, or these lines would throw.
        source.ResourceType.Description = "disk";
        source.ResourceType.ExtType = ResourceExtType.Printer;
        source.ResourceType.ID = 9;
        context.TransferJobs.Add(new TransferJob { Name = "n", Description = "d", SourceHost = "h", SourceHostDomain = "dom", SourceCredentialUsername = "cu",
            SourceCredentialPassword = "cp", SourceResource = source, Enabled = true, TransferType = TransferType.MoveToWorkingArea,
            DestResourceMove = ValidResource("Move"), DestResourceCopy = ValidResource("Copy"), PreTransferCommand = "pre", PostTransferCommand = "post",
            SourceHostLocalResourceDatabaseFolder = "/lr" });
        // Save reports failure by returning false rather than throwing; the next test covers that
        // case.
        Assert.True(context.Save());

        // A second context over the same path starts empty, so every value checked below can only
        // have come from the file that Read loads.
        var read = new XmlDataContext(path);
        read.Read();
        // Saving stamps the file with version 1.5, and after Read the context's CurrentVersion
        // matches what the file holds.
        Assert.Equal(new Version(1, 5), read.LastVersion);
        Assert.Equal(read.CurrentVersion, read.LastVersion);
        var g = read.GeneralSettings;
        Assert.True(g.PruneHistoryEnabled);
        Assert.Equal(TimeSpan.FromDays(3.5), g.HistoryRetentionTime);
        Assert.Equal(TimeSpan.FromSeconds(42), g.DatabasePollingInterval);
        Assert.Equal(new[] { "/h", "/l" }, new[] { g.FolderHistory, g.FolderLogs });
        var job = Assert.Single(read.TransferJobs);
        Assert.Equal(new[] { "n", "d", "h", "dom", "cu", "cp", "pre", "post", "/lr" }, new[] { job.Name, job.Description, job.SourceHost, job.SourceHostDomain,
            job.SourceCredentialUsername, job.SourceCredentialPassword, job.PreTransferCommand, job.PostTransferCommand, job.SourceHostLocalResourceDatabaseFolder });
        Assert.True(job.Enabled);
        Assert.Equal(TransferType.MoveToWorkingArea, job.TransferType);
        Assert.Equal(new[] { "Move", "Copy" }, new[] { job.DestResourceMove.Description, job.DestResourceCopy.Description });
        var s = job.SourceResource;
        Assert.Equal(7, s.ID);
        // ServerName, DatabaseName, User and Password are not asserted one by one; they are
        // covered only as far as ConnectionString depends on them.
        Assert.Equal(source.ConnectionString, s.ConnectionString);
        Assert.Equal(new[] { "Src", "/src", "link", "i", "prov" }, new[] { s.Description, s.PathResource, s.DbLink, s.Icon, s.Provider });
        Assert.True(s.Visible && s.ModeRW && s.Removable && s.DoubleSide && s.UseSqlAuthentication);
        Assert.Equal("disk", s.ResourceType.Description);
        Assert.Equal(ResourceExtType.Printer, s.ResourceType.ExtType);
        Assert.Equal(9, s.ResourceType.ID);
    }

    [Fact]
    public void XmlDataContextSaveReportsAFileThatCannotBeWritten()
    {
        var folder = Fixtures.NewFolder("settings");
        // The path handed over is the folder itself, which cannot be written as a file, so Save
        // must return false instead of throwing.
        Assert.False(new XmlDataContext(folder).Save());
    }

    [Theory]
    [InlineData(TransferType.CopyToSecurityMoveToWorkingArea)]
    [InlineData(TransferType.CopyToWorkingAreaMoveToSecurity)]
    public void CopyAndMoveJobsNeedBothDestinationsValid(TransferType type)
    {
        var job = new TransferJob { TransferType = type, DestResourceMove = ValidResource("M"), DestResourceCopy = ValidResource("C") };
        // SourceResource is never set here, so whatever a new job holds there passes IsValid; the
        // move-only test below shows that a null source fails.
        Assert.True(job.IsValid());
        // Clearing only the copy destination's path is enough to fail both copy-and-move types,
        // unlike the move-only type, which ignores the copy side.
        job.DestResourceCopy.PathResource = "";
        Assert.False(job.IsValid());
        // A missing copy destination must also give false rather than an exception.
        job.DestResourceCopy = null;
        Assert.False(job.IsValid());
    }

    [Fact]
    public void MoveJobNeedsOnlyTheMoveDestination()
    {
        // DestResourceCopy is null and the job is still valid, because MoveToWorkingArea looks
        // only at the move destination.
        var job = new TransferJob { TransferType = TransferType.MoveToWorkingArea, DestResourceMove = ValidResource("M"), DestResourceCopy = null };
        Assert.True(job.IsValid());
        // An empty description alone invalidates the move destination, just as an empty path does.
        job.DestResourceMove.Description = "";
        Assert.False(job.IsValid());
        // The move destination is made valid again after the source is nulled, so the null source
        // is the only fault left when IsValid runs.
        job.SourceResource = null;
        job.DestResourceMove = ValidResource("M");
        Assert.False(job.IsValid());
    }

    [Fact]
    public void GeneralSettingsRefuseSpansThatAreNotPositive()
    {
        var settings = new GeneralSettings();
        Assert.Equal(TimeSpan.FromDays(10), settings.HistoryRetentionTime);
        Assert.Equal(TimeSpan.FromMinutes(5), settings.DatabasePollingInterval);
        // Zero is refused as well as negative values, so both setters require a strictly positive
        // span and throw ArgumentException otherwise.
        Assert.Throws<ArgumentException>(() => settings.HistoryRetentionTime = TimeSpan.Zero);
        Assert.Throws<ArgumentException>(() => settings.DatabasePollingInterval = TimeSpan.FromSeconds(-1));
        // One tick, the smallest positive span, is accepted and kept unchanged, so there is no
        // lower bound beyond being positive.
        settings.DatabasePollingInterval = TimeSpan.FromTicks(1);
        Assert.Equal(TimeSpan.FromTicks(1), settings.DatabasePollingInterval);
    }

    [Fact]
    public void CanTransferOnlyAnUnlockedExamWithFreeFilesOnTheResource()
    {
        var resource = ValidResource("Src");
        // The resource path must be a real folder, because CanTransfer looks for the exam's files
        // on disk under it.
        resource.PathResource = Fixtures.NewFolder("res");
        var exam = new Exam { ID = 1, PatientID = 4, ExamFiles = new List<ExamFile>() };
        // An exam with no files at all cannot be transferred.
        Assert.False(exam.CanTransfer(resource));

        // PathLocal lies under the exam's relative folder; the file is held by a resource other
        // than this one, and that alone makes the exam untransferable.
        var file = new ExamFile { Exam = exam, ID = 2, UsedByResource = "Other", PathLocal = Path.Combine(exam.GetRelativePath(), "REP_2.pdf") };
        exam.ExamFiles.Add(file);
        Assert.False(exam.CanTransfer(resource));

        file.UsedByResource = "Src";
        // The file is now held by this resource, matched against its Description, but it does not
        // exist on disk yet, so the exam is still refused.
        Assert.False(exam.CanTransfer(resource));
        Directory.CreateDirectory(Path.GetDirectoryName(file.GetFileFullPath(resource)));
        File.WriteAllText(file.GetFileFullPath(resource), "report");
        // Once the file exists, all three conditions hold and the exam can be transferred.
        Assert.True(exam.CanTransfer(resource));

        // While another handle has the file open and shares only reads, the exam is refused;
        // closing that handle frees it again.
        using (File.Open(file.GetFileFullPath(resource), FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            Assert.False(exam.CanTransfer(resource));
        }
        // The background lock refuses a transfer on its own, and unlocking restores the result
        // with nothing else changed.
        exam.BackgroundTransferLock();
        Assert.False(exam.CanTransfer(resource));
        exam.BackgroundTransferUnlock();
        Assert.True(exam.CanTransfer(resource));
    }

    [Fact]
    public void NewLocalPathTakesTheFileIdOrTheFirstEegIdWithPrefix()
    {
        // The new paths use only PatientID and file IDs: the folder becomes TwRemExams/Patient_42,
        // whatever folder the old PathLocal named.
        var exam = new Exam { PatientID = 42, ExamFiles = new List<ExamFile>() };
        var eeg = new ExamFile { Exam = exam, ID = 77, ExamFileTypeID = 1, PathLocal = Path.Combine("old", "EEG_5.trc") };
        var persyst = new ExamFile { Exam = exam, ID = 80, ExamFileTypeID = 121, ExamFileType = new ExamFileType { ID = 121, Prefix = "LAY" }, PathLocal = "EEG_5.lay" };
        exam.ExamFiles.Add(eeg);
        exam.ExamFiles.Add(persyst);
        // The type-1 file keeps its extension and takes its own ID, so old/EEG_5.trc becomes
        // EEG_77.trc.
        Assert.Equal(Path.Combine("TwRemExams", "Patient_42", "EEG_77.trc"), eeg.GetModifiedLocalPathFromInternalID());
        // A file of another type takes the type-1 file's ID rather than its own 80, with its
        // type's prefix and an underscore in front, and it keeps its .lay extension.
        Assert.Equal(Path.Combine("TwRemExams", "Patient_42", "LAY_EEG_77.lay"), persyst.GetModifiedLocalPathFromInternalID());
        // With the type-1 file gone there is no ID to take, and the call throws
        // InvalidOperationException.
        exam.ExamFiles = new List<ExamFile> { persyst };
        Assert.Throws<InvalidOperationException>(() => persyst.GetModifiedLocalPathFromInternalID());
    }

    [Fact]
    public void EegHeaderVideoNumbersAreReadAndRewritten()
    {
        var path = Path.Combine(Fixtures.NewFolder("trc"), "EEG_1.TRC");
        // Writes a 6144-byte version-4 trace holding three video numbers, with the list closed by
        // -1 as Trc.Write lays it out.
        Trc.Write(path, 4, "MICMED", 6144, 5, 9, 11);
        var helper = new EegHeader4Helper();
        // Reading returns the numbers in file order and leaves out the closing -1.
        Assert.Equal(new List<int> { 5, 9, 11 }, helper.ReadVideoFileNumbers(path));
        // A shorter list replaces the old one in full: the old third number, 11, does not survive.
        helper.WriteVideoFileNumbers(path, new List<int> { 12, 20 });
        Assert.Equal(new List<int> { 12, 20 }, helper.ReadVideoFileNumbers(path));
        // An empty list leaves the stored numbers as they were rather than clearing them.
        helper.WriteVideoFileNumbers(path, new List<int>());
        Assert.Equal(new List<int> { 12, 20 }, helper.ReadVideoFileNumbers(path));
        // 1025 entries are too many and throw ArgumentOutOfRangeException; the list read further
        // down shows that the refused write left the file intact.
        Assert.Throws<ArgumentOutOfRangeException>(() => helper.WriteVideoFileNumbers(path, new List<int>(new int[1025])));
        // A recording of 2 GB or more (sparse here) is not too small.
        using (var stream = File.OpenWrite(path)) stream.SetLength(int.MaxValue + 1L);
        // Extending the file leaves the header bytes untouched, so the same list comes back at a
        // length one past int.MaxValue.
        Assert.Equal(new List<int> { 12, 20 }, helper.ReadVideoFileNumbers(path));
        // The file is deleted at once so the large sparse file does not stay in the temp folder.
        File.Delete(path);
    }

    [Theory]
    [InlineData("VIDEO_1.TRC", 4, "MICMED", 6144)]
    [InlineData("EEG_1.AVI", 4, "MICMED", 6144)]
    [InlineData("EEG_1.TRC", 4, "MICMED", 6000)]
    [InlineData("EEG_1.TRC", 3, "MICMED", 6144)]
    [InlineData("EEG_1.TRC", 4, "OTHER", 6144)]
    public void EegHeaderRejectsWrongNameSizeVersionOrSignature(string name, byte version, string signature, int length)
    {
        var path = Path.Combine(Fixtures.NewFolder("trc"), name);
        // Each case breaks a single thing in an otherwise valid trace: the name VIDEO_1 in place
        // of EEG_1, an .AVI extension, a length of 6000 instead of 6144, header version 3, or
        // another signature.
        Trc.Write(path, version, signature, length, 5);
        var before = File.ReadAllBytes(path);
        var helper = new EegHeader4Helper();
        var read = Assert.Throws<InvalidDataException>(() => helper.ReadVideoFileNumbers(path));
        // The read error names the file's path in its message.
        Assert.Contains(path, read.Message);
        Assert.Throws<InvalidDataException>(() => helper.WriteVideoFileNumbers(path, new List<int> { 1 }));
        // The refused write must leave every byte as it was, so the checks run before anything is
        // written.
        Assert.Equal(before, File.ReadAllBytes(path));
    }

    [Fact]
    public void PatientsWithTheCodeAsKeyMatchByCodeWhenBothHaveOneElseByName()
    {
        // The option makes PatientCode1 act as the key; it is reset in finally so that other tests
        // see the default.
        Globals.DbOptions.OptId1AsPrimaryKeyEnabled = true;
        try
        {
            var coded = new Patient { FirstName = "Mario", LastName = "Bianchi", PatientCode1 = "C-1" };
            // Two patients with the same code count as one under Distinct even though their first
            // names differ, so GetHashCode follows the code just as Equals does.
            Assert.Single(new[] { coded, new Patient { FirstName = "Marco", LastName = "Bianchi", PatientCode1 = "C-1" } }.Distinct());
            // When only one side has a code, the comparison falls back to names, so the coded
            // patient equals an uncoded one with the same first and last name.
            Assert.Equal(new Patient { FirstName = "Mario", LastName = "Bianchi" }, coded);
            Assert.NotEqual(new Patient { FirstName = "Ugo", LastName = "Verdi" }, new Patient { FirstName = "Mario", LastName = "Bianchi" });
        }
        finally
        {
            Globals.DbOptions.OptId1AsPrimaryKeyEnabled = false;
        }
    }

    [Fact]
    public void ExamFilesCompareAndHashTheirLengthOnlyWithANegativeDuration()
    {
        var date = new DateTime(2026, 3, 4);
        var first = new ExamFile { Date = date, Duration = 0, FileLen = 10 };
        var second = new ExamFile { Date = date, Duration = 0, FileLen = 20 };
        // With Duration 0 and the same Date, files of length 10 and 20 collapse into one under
        // Distinct, so neither Equals nor GetHashCode uses the length.
        Assert.Single(new[] { first, second }.Distinct());
        // A Duration of -1 brings FileLen into the comparison, and the same pair now counts as
        // two.
        first.Duration = second.Duration = -1;
        Assert.Equal(2, new[] { first, second }.Distinct().Count());
    }

    [Fact]
    public async Task MoveFromTempOntoADestinationFileOfTheSameLengthKeepsItAndDropsTheTempCopy()
    {
        // No exam is attached; GetFileFullPath is also called with a plain folder string, placing
        // PathLocal under that folder.
        var file = new ExamFile { PathLocal = Path.Combine("TwRemExams", "Patient_1", "REP_3.pdf") };
        var temp = Fixtures.NewFolder("temp");
        var dest = ValidResource("Dest");
        dest.PathResource = Fixtures.NewFolder("dest");
        // The same text is written under both the temp folder and the destination, so the two
        // files have equal length.
        foreach (var folder in new[] { temp, dest.PathResource })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.GetFileFullPath(folder)));
            File.WriteAllText(file.GetFileFullPath(folder), "report");
        }
        // The move still returns true even though the destination file already exists.
        Assert.True(await new TransferProcessor().MoveExamFileSystemFromTempAsync(new List<ExamFile> { file }, temp, dest, null, CancellationToken.None));
        Assert.Equal("report", File.ReadAllText(file.GetFileFullPath(dest)));
        // The temp copy is removed, so no duplicate is left in the temp folder.
        Assert.False(File.Exists(file.GetFileFullPath(temp)));
    }
}
