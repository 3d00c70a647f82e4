/*
 * Runs ExamTransferWorker.ProcessRequest against three Fixtures resources: a source with a Bianchi
 * exam of three files, a copy archive already holding another patient's exam, and a move
 * destination created with createArchive: false. Each test builds a request with Request, which
 * locks the exam through a short-lived TransferDispatcher, then runs it with Process and checks
 * the files on disk and the counted archive rows. A true result from Process means done or
 * dropped, and false means the request stays for a retry. AssertMovedInSourceArchive and
 * AssertCopied hold the expected end states shared by the success tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;
using Zendeza.Domain.Transfer.Types;
using Zendeza.Services.Archive;

/// <summary>
/// The three transfer types through ExamTransferWorker on SQLite archives and real files. The
/// licence refuses here, so each request is built as TransferServer.Queue builds it, locked with
/// TransferDispatcher.TryLockExam and processed directly.
/// </summary>
public class TransferTests
{
    private readonly Resource _source = Fixtures.NewResource("Src");
    private readonly Resource _copy = Fixtures.NewResource("Copy");
    /// <summary>
    /// The move destination gets no archive, so the moved files' rows stay in the source archive
    /// and are only marked with UsedByResource "Move".
    /// </summary>
    private readonly Resource _move = Fixtures.NewResource("Move", createArchive: false);
    private readonly int _examId;

    public TransferTests()
    {
        // The copy archive starts with one exam and one file, REP_1.pdf, which the error tests use
        // as the unchanged baseline.
        Fixtures.SeedExam(_copy, "Verdi", Fixtures.F(4, "REP_1.pdf"));
        // File types 1, 5 and 4 are the trace, the video and the report, in that order.
        _examId = Fixtures.SeedExam(_source, "Bianchi", Fixtures.F(1, "EEG_1.trc"), Fixtures.F(5, "VID_2.avi"), Fixtures.F(4, "REP_3.pdf"));
        // Writes trace content at the seeded EEG path; AssertCopied later reads its video numbers
        // with EegHeader4Helper.
        Trc.Write(Path.Combine(_source.PathResource, "TwRemExams", "Patient_1", "EEG_1.trc"), 4, "MICMED", 6144, 2);
    }

    private TransferRequest Request(TransferType type)
    {
        var job = new TransferJob { Name = type.ToString(), TransferType = type, Enabled = true, SourceResource = _source, DestResourceCopy = _copy, DestResourceMove = _move };
        var request = new TransferRequest { ExamSourceId = _examId, Job = job };
        // The dispatcher is disposed at once, but the lock it takes stays on the exam row; the
        // error test later still counts it as TransferLocked.
        using (var dispatcher = new TransferDispatcher(new Dictionary<TransferJob, ExamTransferWorker> { { job, new ExamTransferWorker() } }))
            Assert.True(dispatcher.TryLockExam(request));
        return request;
    }

    private static bool Process(TransferRequest request)
    {
        // Each call uses a fresh worker, so no state carries over between runs.
        using (var worker = new ExamTransferWorker()) return worker.ProcessRequest(request);
    }

    private static string[] Files(Resource resource)
    {
        // The path root and its separator are cut off, and sorting makes the comparison with
        // SourceFiles independent of listing order.
        return Directory.GetFiles(resource.PathResource, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(resource.PathResource.Length + 1)).OrderBy(f => f).ToArray();
    }

    private static readonly string[] SourceFiles = { "TwRemExams/Patient_1/EEG_1.trc", "TwRemExams/Patient_1/REP_3.pdf", "TwRemExams/Patient_1/VID_2.avi" };

    private void AssertMovedInSourceArchive()
    {
        Assert.Empty(Files(_source));
        Assert.Equal(SourceFiles, Files(_move));
        // All three rows of the exam stay in the source archive, now marked as used by Move.
        Assert.Equal(3, Fixtures.Count(_source, "ExamFile", "_ExamID = @p0 AND _UsedByResource = @p1", _examId, "Move"));
        // Exactly one type 12 row is marked Move; this is the marker.
        Assert.Equal(1, Fixtures.Count(_source, "ExamFile", "_ExamFileTypeID = 12 AND _UsedByResource = @p0", "Move"));
        // The lock taken in Request is released by a successful run.
        Assert.Equal(0, Fixtures.Count(_source, "Exam", "TransferLocked = 1"));
    }

    /// <summary>The copy in the copy archive: new IDs and names, the header rewritten, the marker, no lock.</summary>
    private void AssertCopied()
    {
        using (var archive = new ArchiveContext(_copy.ConnectionString))
        {
            // Excludes the Bianchi exam that only holds the type 12 marker.
            var copy = archive.Exams.Single(e => e.Patient.LastName == "Bianchi" && e.ExamFiles.Any(f => f.ExamFileTypeID != 12));
            Assert.False(copy.TransferLocked);
            var files = copy.ExamFiles.OrderBy(f => f.ExamFileTypeID).ToList();
            Assert.Equal(new[] { 1, 4, 5 }, files.Select(f => f.ExamFileTypeID));
            Assert.All(files, f => Assert.Equal("Copy", f.UsedByResource));
            Assert.All(files, f => Assert.Equal(f.GetModifiedLocalPathFromInternalID(), f.PathLocal));
            // The path comes from the new ID, so with ID 7 it is TwRemExams/Patient_2/EEG_7.trc.
            Assert.Equal(Path.Combine("TwRemExams", "Patient_2", "EEG_" + files[0].ID + ".trc"), files[0].PathLocal);
            Assert.NotEqual(1, files[0].ID);
            Assert.All(files, f => Assert.True(File.Exists(f.GetFileFullPath(_copy))));
            // The trace header has to point to the copy's own video ID, files[2] being type 5.
            Assert.Equal(new List<int> { files[2].ID }, new EegHeader4Helper().ReadVideoFileNumbers(files[0].GetFileFullPath(_copy)));
            Assert.Contains(copy.Patient.Exams.SelectMany(e => e.ExamFiles), f => f.ExamFileTypeID == 12 && f.UsedByResource == "Copy");
        }
        Assert.Equal(0, Fixtures.Count(_copy, "Exam", "TransferLocked = 1"));
        // No Temp_ working folder is left in the copy resource.
        Assert.Empty(Directory.GetDirectories(_copy.PathResource, "Temp_*"));
    }

    [ArchiveFact]
    public void MoveToWorkingAreaMovesTheFilesAndMarksThemUsedByTheDestination()
    {
        var request = Request(TransferType.MoveToWorkingArea);
        Assert.True(Process(request));
        Assert.True(request.MoveToWorkingAreaStageCompleted);
        AssertMovedInSourceArchive();
        // No emptied folder of the exam is left on the source; a deleted root would throw here.
        Assert.Empty(Directory.GetDirectories(_source.PathResource, "*", SearchOption.AllDirectories));
    }

    [ArchiveFact]
    public void CopyToSecurityThenMoveToWorkingAreaCopiesToTheCopyArchiveAndMoves()
    {
        var request = Request(TransferType.CopyToSecurityMoveToWorkingArea);
        Assert.True(Process(request));
        Assert.True(request.CopyToSecurityCompleted && request.MoveToWorkingAreaStageCompleted);
        AssertCopied();
        AssertMovedInSourceArchive();
    }

    [ArchiveFact]
    public void CopyToWorkingAreaThenMoveToSecurityCopiesAndRenamesOnTheSameDrive()
    {
        var request = Request(TransferType.CopyToWorkingAreaMoveToSecurity);
        Assert.True(Process(request));
        Assert.True(request.CopyToWorkingAreaStageCompleted && request.MoveToWorkingAreaStageCompleted);
        AssertCopied();
        AssertMovedInSourceArchive();
    }

    [ArchiveFact]
    public void ErrorPathsRetryDropOrLeaveNothingBehind()
    {
        // The source exam is gone: dropped, nothing changes.
        var gone = Request(TransferType.MoveToWorkingArea);
        // An ID that does not exist is dropped, which Process reports as true.
        gone.ExamSourceId = _examId + 100;
        Assert.True(Process(gone));
        Assert.Empty(Files(_move));

        // The source archive can't be opened: retried.
        var closed = Request(TransferType.MoveToWorkingArea);
        // A resource with no archive makes the source unreadable, and the request is kept for a
        // retry.
        closed.Job.SourceResource = Fixtures.NewResource("Src", createArchive: false);
        Assert.False(Process(closed));

        // A file held open: retried, stage not done, no partial files at the destination.
        var report = Path.Combine(_source.PathResource, SourceFiles[1]);
        // With only FileShare.Read allowed, the report can't be moved or deleted while this handle
        // is open.
        using (File.Open(report, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            foreach (var type in new[] { TransferType.MoveToWorkingArea, TransferType.CopyToSecurityMoveToWorkingArea, TransferType.CopyToWorkingAreaMoveToSecurity })
            {
                var request = Request(type);
                Assert.False(Process(request));
                Assert.False(request.MoveToWorkingAreaStageCompleted || request.CopyToSecurityCompleted || request.CopyToWorkingAreaStageCompleted);
            }
        }
        Assert.Empty(Files(_move));
        // A failed copy leaves no files and, as the next asserts show, no exam row in the copy
        // archive.
        Assert.Equal(new[] { "TwRemExams/Patient_1/REP_1.pdf" }, Files(_copy));
        Assert.Equal(SourceFiles, Files(_source));
        Assert.Equal(1, Fixtures.Count(_copy, "Exam"));
        // The single exam remains locked after the failures.
        Assert.Equal(1, Fixtures.Count(_source, "Exam", "TransferLocked = 1"));

        // No file of the exam on the source resource: the copy is retried.
        foreach (var file in SourceFiles) File.Move(Path.Combine(_source.PathResource, file), Path.Combine(_source.PathResource, file + ".away"));
        var missing = Request(TransferType.CopyToSecurityMoveToWorkingArea);
        Assert.False(Process(missing));
        Assert.False(missing.CopyToSecurityCompleted);
        Assert.Equal(new[] { "TwRemExams/Patient_1/REP_1.pdf" }, Files(_copy));
    }

    [ArchiveFact]
    public void RetryRunsOnlyTheStagesNotDone()
    {
        var retried = Request(TransferType.CopyToSecurityMoveToWorkingArea);
        // Marks the copy as done, so only the move should run and no second copy is made.
        retried.CopyToSecurityCompleted = true;
        Assert.True(Process(retried));
        Assert.Equal(1, Fixtures.Count(_copy, "Exam"));
        AssertMovedInSourceArchive();
    }

    [ArchiveFact]
    public void AnExamAlreadyEqualInTheCopyArchiveCountsAsCopied()
    {
        using (var source = new ArchiveContext(_source.ConnectionString))
        using (var copy = new ArchiveContext(_copy.ConnectionString))
            TransferDifferentContextHelper.AddExam(copy, source.Exams.Find(_examId).ExamFiles.ToList());
        var exams = Fixtures.Count(_copy, "Exam");
        var request = Request(TransferType.CopyToSecurityMoveToWorkingArea);
        Assert.True(Process(request));
        Assert.True(request.CopyToSecurityCompleted);
        Assert.Equal(exams, Fixtures.Count(_copy, "Exam"));
        // Only REP_1.pdf appears, since AddExam writes rows and no files.
        Assert.Equal(new[] { "TwRemExams/Patient_1/REP_1.pdf" }, Files(_copy));
        AssertMovedInSourceArchive();
    }
}
