/*
 * Runs queued transfer requests one at a time on a dedicated thread, handing each to the
 * ExamTransferWorker registered for the request's job. Enqueue adds to the new-request queue and
 * signals an auto-reset event. The Process loop waits on that event for up to five minutes, takes
 * new requests before retries, checks _codec.IsActive, and puts any request whose worker returns
 * false on the retry queue. TryLockExam marks the exam locked in the source archive, and the
 * worker unlocks it on completion. Stop disposes the workers, wakes the thread and joins it.
 */
using Zendeza.Common.CodeRW;
using Zendeza.Data.Archive;
using Zendeza.Domain.Transfer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

/// <summary>
/// Dispatches the queued transfer requests to the exam transfer worker of their job 
/// on a dedicated thread. Requests that fail are kept for a later retry.
/// </summary>
internal sealed class TransferDispatcher : IDisposable
{
    #region Fields
    private bool _disposed;
    private bool _active = true;
    private Thread _thread;
    private static readonly Common.Logging.ILog Log = Common.Logging.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Every job whose requests are enqueued must be a key here, or the lookup in Process throws.
    /// </summary>
    private readonly Dictionary<TransferJob, ExamTransferWorker> _workers;
    /// <summary>
    /// One lock guards both queues.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Auto-reset: each Set releases one wait and then resets. Several Sets before a wait count as
    /// one, which is fine because the loop handles one request per pass.
    /// </summary>
    private readonly EventWaitHandle _requestEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    private readonly Queue<TransferRequest> _retryRequests = new Queue<TransferRequest>();
    private readonly Queue<TransferRequest> _requests = new Queue<TransferRequest>();
    private readonly Codec _codec = new Codec();
    #endregion

    #region Ctor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="workers">The transfer worker of each job.</param>
    public TransferDispatcher(Dictionary<TransferJob, ExamTransferWorker> workers)
    {
        if (workers == null) throw new ArgumentNullException("workers");
        // At least one worker is required.
        if (workers.Count == 0) throw new ArgumentException("No transfer workers were specified.");
        _workers = workers;
    }
    #endregion

    #region Properties
    /// <summary>
    /// True if new transfer requests are queued.
    /// </summary>
    public bool HasPendingRequests
    {
        get
        {
            lock (_lock)
            {
                return _requests.Count > 0;
            }
        }
    }
    #endregion

    #region Methods
    public void Start()
    {
        Log.Debug("Start entry.");
        // Guards against starting a second thread. _active is reset so Start can run again after
        // Stop.
        if (_thread != null) return;
        _active = true;
        try
        {
            _thread = new Thread(new ThreadStart(Process));
            _thread.Start();
        }
        catch (Exception ex)
        {
            Log.ErrorFormat("Failed to start the dispatcher thread.{0}.", ex.Message);
        }
    }

    public void Stop()
    {
        if (_thread == null) return;
        // Clearing _active and then setting the event wakes the waiting thread so it sees the
        // flag. Disposing the workers first cancels any file operation in progress.
        _active = false;
        foreach (var worker in _workers.Values)
        {
            worker.Dispose();
        }
        _requestEvent.Set();
        if (_thread != null)
        {
            try
            {
                // Blocks until the current request, if any, has returned.
                _thread.Join();
                Log.Debug("Dispatcher thread stopped.");
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to stop the dispatcher thread.{0}.", ex.Message);
            }
            finally
            {
                _thread = null;
            }
        }
    }

    private void Process()
    {
        Log.Debug("Dispatcher thread started.");
        try
        {
            while (_active)
            {
                // The return value is ignored, so a timeout counts the same as a signal and
                // retries are attempted at least every five minutes.
                _requestEvent.WaitOne(TimeSpan.FromMinutes(5d));
                TransferRequest request;
                // New requests take priority; a retry is taken only when the new queue is empty.
                // In the shown code only this loop dequeues, so the count cannot drop between the
                // check and Dequeue.
                if (HasPendingRequests)
                {
                    request = Dequeue();
                }
                else
                {
                    if (!HasRetryRequests()) continue;
                    request = DequeueRetry();
                }

                bool active = false;
                try
                {
                    active = _codec.IsActive(1);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Activation check failed.{0}.", ex.ToString());
                    // A failed activation check leaves the loop and ends the thread.
                    break;
                }

                if (!active)
                {
                    // The request taken this pass is logged and not queued again.
                    Log.Error("Product is not active. Transfer request skipped.");
                }
                else
                {
                    Log.Debug("Processing transfer request.");
                    var worker = _workers[request.Job];
                    var succeeded = worker.ProcessRequest(request);
                    if (succeeded)
                    {
                        // Signalling after a success makes the next wait return at once, so the
                        // remaining requests drain without delay. A failure does not signal, so
                        // the next attempt waits for a new request or the timeout.
                        _requestEvent.Set();
                    }
                    else
                    {
                        // The same request object is queued again, carrying its stage flags.
                        EnqueueRetry(request);
                    }
                    Log.Debug("Transfer request processed.");
                }
            }
        }
        catch (Exception ex)
        {
            Log.ErrorFormat("Dispatcher thread failed.{0}.", ex.Message);
        }
        finally
        {
            Log.Debug("Dispatcher thread exited.");
        }
    }

    /// <summary>
    /// Locks the exam of the request in the source archive for the background transfer.
    /// </summary>
    /// <param name="request">The transfer request.</param>
    /// <returns><c>true</c> if the exam is locked; otherwise, <c>false</c>.</returns>
    public bool TryLockExam(TransferRequest request)
    {
        if (request == null) throw new ArgumentNullException("request");
        try
        {
            using (var archive = new ArchiveContext(request.Job.SourceResource.ConnectionString))
            {
                var exam = archive.Exams.Find(request.ExamSourceId);
                if (exam == null)
                {
                    Log.DebugFormat("Exam {0} of job {1} not found in source resource {2}.",
                        request.ExamSourceId,
                        request.Job.Name,
                        request.Job.SourceResource.Description);
                    return false;
                }
                // An exam that is already locked counts as locked and is not saved again.
                if (exam.IsLocked) return true;
                exam.BackgroundTransferLock();
                archive.SaveChanges();
                return true;
            }
        }
        catch (DataException ex)
        {
            Log.DebugFormat("Cannot access database {0}.{1}.", request.Job.SourceResource.DatabaseName, ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Log.DebugFormat("Failed to lock exam for job {0}.{1} {2}.",
                request.Job.Name,
                ex.Message,
                ex.InnerException != null ? ex.InnerException.Message : "none");
            return false;
        }
    }

    public void Enqueue(TransferRequest request)
    {
        if (request == null) throw new ArgumentNullException("request");
        lock (_lock)
        {
            _requests.Enqueue(request);
        }
        // Signalled outside the lock, after the request is visible in the queue.
        _requestEvent.Set();
    }

    public TransferRequest Dequeue()
    {
        lock (_lock)
        {
            return _requests.Dequeue();
        }
    }

    private bool HasRetryRequests()
    {
        lock (_lock)
        {
            return _retryRequests.Count > 0;
        }
    }

    private TransferRequest DequeueRetry()
    {
        lock (_lock)
        {
            return _retryRequests.Dequeue();
        }
    }

    private void EnqueueRetry(TransferRequest request)
    {
        if (request == null) throw new ArgumentNullException("request");
        lock (_lock)
        {
            _retryRequests.Enqueue(request);
        }
    }

    #region IDisposable
    /// <summary>
    /// Execute in a using block to configure deterministic finalization
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // Repeated calls do nothing after the first.
        if (_disposed) return;
        if (disposing && _requestEvent != null)
        {
            _requestEvent.Close();
        }
        _disposed = true;
    }
    #endregion
    #endregion
}
