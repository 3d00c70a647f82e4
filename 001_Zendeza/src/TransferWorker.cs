/*
 * Polls one transfer job's source database on a dedicated thread and raises ExamAvailable for an
 * exam that is ready to transfer. The thread first unlocks exams this resource left locked. It
 * then loops: it checks the client keys, queries for an exportable exam, raises the event, and
 * waits for the inactivity interval. Stop clears the running flag and signals the wait handle so
 * the wait ends early, then joins the thread. Handlers run on the worker thread, so the next poll
 * waits until they return.
 */
using System;
using System.Linq;
using System.Threading;
using Common.Logging;
using Zendeza.Common.CodeRW;
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Core.Archive.Types;
using Zendeza.Domain.Transfer;

class TransferWorker: IDisposable
{
    public event EventHandler<ExamAvailableEventArgs> ExamAvailable;
    private readonly EventWaitHandle _thread_exit_event = new AutoResetEvent(false);
    private Codec _client_keys_codec = new Codec();
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();
    private readonly TimeSpan _thread_inactivity;
    private readonly TransferJob _job;
    private bool _thread_alive;
    private Thread _thread;
    private bool _is_disposed;

    public TransferWorker(TransferJob job, TimeSpan thread_inactivity)
    {
        if (job == null)
        {
            throw new ArgumentNullException("job");
        }
        _thread_inactivity = thread_inactivity;
        _job = job;
    }

    /// <summary>
    /// Start does nothing once a thread exists, even after Stop, so a stopped worker cannot be
    /// restarted.
    /// </summary>
    public void Start()
    {
        if (_thread != null)
        {
            return;
        }
        _thread_alive = true;
        _thread = new Thread(Run);
        _thread.Start();
    }

    public void Stop()
    {
        // The flag is cleared before the event is set, so the woken loop sees it false and exits;
        // Join then blocks until the current iteration, including any running handler, finishes.
        _thread_alive = false;
        _thread_exit_event.Set();
        _thread.Join();
        _thread_exit_event.Close();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (_is_disposed) return;
        if (disposing && _thread_exit_event != null)
        {
            _thread_exit_event.Dispose();
        }
        _is_disposed = true;
    }

    private void Run()
    {
        // With no source resource the thread ends at once and this job is never polled.
        if (_job.SourceResource == null)
        {
            _log.DebugFormat("Skiped watching transfer job {0}. Reason: Source resource is null.", _job.Name);
            return;
        }
        // Runs only once per thread, before polling; if the database is unreachable at that
        // moment, the unlock is not retried.
        CheckResourceForDetachedExams(_job.SourceResource);
        while (_thread_alive)
        {
            try
            {
                bool is_authenticated;
                try
                {
                    // A throw here breaks out of the loop and ends the worker for good, while a
                    // false result only skips this round.
                    is_authenticated = _client_keys_codec.IsActive(1);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Problem with client keys validation. WatcherName:{0}, Error:{1}", _job.Name, ex.ToString());
                    break;
                }
                if (!is_authenticated)
                {
                    _log.WarnFormat("Invalid codec, watcher will not be started. Name:{0}.", _job.Name);
                    // continue still runs the finally block, so the retry comes one inactivity
                    // interval later.
                    continue;
                }
                var exam = FindExportableExam(_job.SourceResource, _job.Name);
                if (exam != null)
                {
                    OnTransferDetected(new ExamAvailableEventArgs(_job, exam));
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Error watching source resource: {0}; transfer job: {1}. {2}",  _job.SourceResource.Description, _job.Name, ex.ToString());
            }
            finally
            {
                // Returns after the inactivity interval or as soon as Stop sets the event,
                // whichever comes first.
                _thread_exit_event.WaitOne(_thread_inactivity);
            }
        }
        _log.Debug("Watcher stoped.");
    }

    private void CheckResourceForDetachedExams(Resource resource)
    {
        _log.DebugFormat("Started unlocking exams on: {0}", resource.Description);
        var db_is_connectable = ArchiveContext.TestConnection(resource.ConnectionString);
        if (!db_is_connectable)
        {
            _log.DebugFormat("Unlock and fix missing transferred files canceled. Reason: Connection timeout or database not exists. Server:{0}, Database:{1} ", resource.ServerName, resource.DatabaseName);
            return;
        }
        try
        {
            using (var context = new ArchiveContext(resource.ConnectionString))
            {
                // Loads this resource's files, maps them in memory to their distinct exams and
                // keeps only the locked ones; all unlocks are saved together by the single
                // SaveChanges.
                var exams_to_unlock = context.ExamFiles.Where(x => x.UsedByResource == resource.Description)
                    .ToList().Select(x => x.Exam).Distinct()
                    .ToList().FindAll(x => x.IsLocked);
                foreach (var exam in exams_to_unlock)
                {
                    _log.DebugFormat("Unlocking {0}", exam);
                    exam.BackgroundTransferUnlock();
                }
                context.SaveChanges();
            }
        }
        catch (Exception ex)
        {
            _log.ErrorFormat("Unable to check resource, because of the error: {0}", ex.ToString());
            return;
        }
        _log.DebugFormat("Ended unlocking exams on: {0}", resource.Description);
    }

    private Exam FindExportableExam(Resource resource, string watcher_id)
    {
        _log.DebugFormat("Looking for exportable exams resource:{0}; watcher:{1}", _job.SourceResource.Description, _job.Name);
        var db_is_connectable = ArchiveContext.TestConnection(resource.ConnectionString);
        if (!db_is_connectable)
        {
            _log.DebugFormat("Problems with connection on resource:{0}; db:{1}; watcher:{2}", resource.ServerName, resource.DatabaseName, watcher_id);
            return null;
        }
        try
        {
            using (var context = new ArchiveContext(resource.ConnectionString))
            {
                // Keeps files on this resource that are not PatMkr and have no StorageID, newest
                // Date first; Distinct keeps first occurrences, so exams are ordered by their
                // newest such file. Example: exam 1 files on days 1 and 5 and an exam 2 file on
                // day 3 give exam 1, then exam 2.
                var exams =
                    context.ExamFiles.Where(
                        x =>
                        x.UsedByResource == resource.Description &&
                        x.ExamFileTypeID != (int)ExamFileTypeId.PatMkr && 
                        x.StorageID == null)
                        .ToList()
                        .OrderBy(x => x.Date).Reverse()
                        .ToList()
                        .Select(x => x.Exam).Distinct()
                        .ToList();
                // Only the first exam that passes CanTransfer is returned, so each poll raises at
                // most one exam.
                foreach (var exam in exams)
                {
                    if (exam.CanTransfer(resource))
                    {
                        return exam;
                    }
                }
                _log.DebugFormat("There are no any new checked exams on resource:{0}; watcher:{1}", _job.SourceResource.Description, _job.Name);
            }
        }
        catch (System.Data.DataException)
        {
            // Data errors are treated as connection trouble and logged at debug level; other
            // exceptions are logged as errors and also end in null.
            _log.DebugFormat("Problems with connection on resource({0})/database({1}) - watcher({2})", resource.ServerName, resource.DatabaseName, watcher_id);
            return null;
        }
        catch (Exception ex)
        {
            _log.ErrorFormat("Unable to check resource. Watcher:{0}; Error:{1}", watcher_id, ex.ToString());
        }
        return null;
    }

    private void OnTransferDetected(ExamAvailableEventArgs e)
    {
        // Copying the delegate first means a handler removed on another thread between the check
        // and the call cannot cause a null invocation.
        var handler = ExamAvailable;
        if (handler != null) handler(this, e);
    }
}
