/*
 * Drives TransferServer, TransferDispatcher and the licence check against the real settings path
 * and SQLite archives made by Fixtures. Each test writes its jobs through RealSettingsFile, which
 * restores the machine's file on Dispose, and sets a 100 ms poll so the server reacts quickly. The
 * log assertions cast LogManager.Adapter to CapturingLoggerFactoryAdapter, so that adapter must be
 * in place before these tests run, and the logs are cleared just before each server starts so that
 * earlier messages do not count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Common.Logging.Simple;
using Xunit;
using Zendeza.BackgroundTransferServer;
using Zendeza.Common.CodeRW;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;
using Zendeza.Domain.Transfer.Types;

/// <summary>
/// The service's server, its licence check and its exam lock, behind the licence that refuses here.
/// </summary>
public class ServiceTests : IDisposable
{
    private readonly RealSettingsFile _settings = new RealSettingsFile();
    private static CapturingLoggerFactoryAdapter Logs { get { return (CapturingLoggerFactoryAdapter)LogManager.Adapter; } }

    public void Dispose()
    {
        _settings.Dispose();
    }

    private static TransferJob Job(string name, Resource source, Resource move, bool enabled = true)
    {
        // The jobs are move-only, so only SourceResource and DestResourceMove matter to IsValid.
        return new TransferJob { Name = name, Enabled = enabled, TransferType = TransferType.MoveToWorkingArea, SourceResource = source, DestResourceMove = move };
    }

    private static int LockedExam(Resource resource)
    {
        var id = Fixtures.SeedExam(resource, "Bianchi", Fixtures.F(4, "REP_1.pdf"));
        // The lock flag is set directly in the table, so the server finds the exam already locked
        // when it starts.
        Fixtures.Sql(resource, "UPDATE Exam SET TransferLocked = 1 WHERE _ID = @p0", id);
        return id;
    }

    private void WriteSettings(params TransferJob[] jobs)
    {
        var context = new XmlDataContext(_settings.Path);
        // A 100 ms poll keeps the waits below short.
        context.GeneralSettings.DatabasePollingInterval = TimeSpan.FromMilliseconds(100);
        context.TransferJobs.AddRange(jobs);
        Assert.True(context.Save());
    }

    private static void StopsWithin(TransferServer server, int seconds)
    {
        // Stop and Dispose run on another task, so a hang fails the assertion after the timeout
        // instead of blocking the test run.
        var stop = Task.Run(() => { server.Stop(); server.Dispose(); });
        Assert.True(stop.Wait(TimeSpan.FromSeconds(seconds)), "Stop did not return");
    }

    [ArchiveFact]
    public void ServerClearsTheStaleLockOfItsValidJobAndStopsEveryThread()
    {
        var source = Fixtures.NewResource("Src");
        var otherSource = Fixtures.NewResource("Other");
        var sourceExam = LockedExam(source);
        var otherExam = LockedExam(otherSource);
        var invalidDestination = Fixtures.NewResource("Dest", createArchive: false);
        // An empty path makes this destination invalid, so the second job must be left out.
        invalidDestination.PathResource = "";
        WriteSettings(Job("valid", source, Fixtures.NewResource("Dest", createArchive: false)), Job("invalid", otherSource, invalidDestination));
        Logs.Clear();

        var server = new TransferServer();
        Assert.True(server.Start());
        // The test waits until the valid job's lock is cleared or 15 seconds pass, then gives the
        // threads a further 300 ms before stopping.
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (Fixtures.Count(source, "Exam", "TransferLocked = 1") > 0 && DateTime.UtcNow < deadline) Thread.Sleep(100);
        Thread.Sleep(300);
        StopsWithin(server, 15);

        Assert.Equal(0, Fixtures.Count(source, "Exam", "_ID = @p0 AND TransferLocked = 1", sourceExam));
        // The invalid job's source is never touched, so its lock stays set.
        Assert.Equal(1, Fixtures.Count(otherSource, "Exam", "_ID = @p0 AND TransferLocked = 1", otherExam));
        var messages = Logs.LoggerEvents.ToList().Select(e => e.RenderedMessage).ToList();
        // The licence refuses, so the valid job's watcher does not start, yet its stale lock was
        // still cleared; the invalid job leaves no line with its name.
        Assert.Contains(messages, m => m.StartsWith("Invalid codec, watcher will not be started. Name:valid."));
        Assert.DoesNotContain(messages, m => m.Contains("Name:invalid"));
        Assert.Single(messages, m => m == "Watcher stoped.");
        Assert.Contains("Dispatcher thread exited.", messages);
    }

    [Fact]
    public void ServerWithNoValidJobSaysSoAndStillStops()
    {
        // A disabled job is left out, so the server starts with an empty list and logs that.
        WriteSettings(Job("disabled", new Resource { Description = "Src", PathResource = "/src" }, new Resource { Description = "D", PathResource = "/d" }, enabled: false));
        Logs.Clear();
        var server = new TransferServer();
        Assert.True(server.Start());
        StopsWithin(server, 5);
        Assert.Contains(Logs.LoggerEvents.ToList(), e => e.RenderedMessage.StartsWith("No jobs in list"));
    }

    [Fact]
    public void LicenceIsNotActiveWithTheClientStandInAndNoCode()
    {
        // The client stand-in is set up by Fixtures' static constructor, which this test alone would not run.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Fixtures).TypeHandle);
        // With no activation code to be found, IsActive gives false.
        Assert.False(new Codec().IsActive(1));
        // Null, empty and malformed input all give 0 rather than an exception.
        Assert.Equal(0, ActivationCodes.ParseActivationCode(null));
        Assert.Equal(0, ActivationCodes.ParseActivationCode(""));
        Assert.Equal(0, ActivationCodes.ParseActivationCode("not an activation code"));
        Assert.Equal(0, ActivationCodes.ParseActivationCode(Convert.ToBase64String(new byte[32])));
    }

    [ArchiveFact]
    public void TryLockExamLocksAnExistingExamOnce()
    {
        var source = Fixtures.NewResource("Src");
        var id = Fixtures.SeedExam(source, "Bianchi", Fixtures.F(4, "REP_1.pdf"));
        var job = Job("job", source, Fixtures.NewResource("Dest", createArchive: false));
        // The dispatcher gets one worker for the job, and the using block disposes the dispatcher
        // when the test ends.
        using (var dispatcher = new TransferDispatcher(new Dictionary<TransferJob, ExamTransferWorker> { { job, new ExamTransferWorker() } }))
        {
            Assert.True(dispatcher.TryLockExam(new TransferRequest { Job = job, ExamSourceId = id }));
            Assert.Equal(1, Fixtures.Count(source, "Exam", "_ID = @p0 AND TransferLocked = 1", id));
            // Locking an exam that is already locked still returns true.
            Assert.True(dispatcher.TryLockExam(new TransferRequest { Job = job, ExamSourceId = id }));
            // An ID that is not in the archive returns false.
            Assert.False(dispatcher.TryLockExam(new TransferRequest { Job = job, ExamSourceId = id + 100 }));
            var unreachable = Job("gone", Fixtures.NewResource("Gone", createArchive: false), job.DestResourceMove);
            // A job whose source has no archive file returns false.
            Assert.False(dispatcher.TryLockExam(new TransferRequest { Job = unreachable, ExamSourceId = id }));
        }
    }
}
