using Common.Logging;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Transfer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zendeza.BackgroundTransferServer
{
    /// <summary>
    /// Manages the queues for the polling threads and the manager thread. A polling thread is 
    /// responsible for the archive database polling and the manager thread for dispatching the 
    /// transfer to the threads.
    /// </summary>
    public sealed class TransferServer:IDisposable
    {
        #region  Fields
        private bool _disposed;
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly object _lock = new Object();
        private readonly List<TransferWorker> _pollers;
        private TransferDispatcher _manager;
        private List<TransferJob> _jobs;
        private readonly string _owner;
        #endregion


        #region Ctor/Dtor
        /// <summary>
        /// Constructor
        /// </summary>
        public TransferServer()
        {
            _owner = GetType().Name;
            _pollers = new List<TransferWorker>();
        }
        #endregion

        #region Methods
        public bool Start()
        {
            Log.Debug("Start entry.");
            var pathfile = System.IO.Path.Combine(Globals.PathProgramData, Globals.XmlSettingsFileName);
            //start the server manager
            IDataContext context = new XmlDataContext(pathfile);
            context.Read();
            _jobs = context.TransferJobs;
            
            var workers = new Dictionary<TransferJob, ExamTransferWorker>();
            //Creates tasks pollers
            foreach (var job in _jobs)
            {
                //check if it is enabled
                if (!(job.Enabled && job.IsValid()))
                    continue;
                // The handler is attached before Start so that no exam reported by the poller is
                // missed.
                var poller = new TransferWorker(job, context.GeneralSettings.DatabasePollingInterval);
                poller.ExamAvailable += Queue;
                //start the new poller
                poller.Start();
                _pollers.Add(poller);
                // Only enabled and valid jobs get a worker. This dictionary holds the same job
                // instances that the pollers raise, and the dispatcher uses them as lookup keys.
                workers.Add(job, new ExamTransferWorker());
            }
            // With no valid jobs no dispatcher is created, and Queue then ignores every event.
            if(workers.Count == 0)
            {
                Log.Info("No jobs in list. Configure database file.");
            }
            else
            {
                _manager = new TransferDispatcher(workers);
                _manager.Start();
            }
            
            return true;
        }

        public bool Stop()
        {
            Log.Debug("Stop entry.");
            //stop the server
            foreach (var poller in _pollers)
            {
                //stop the new poller
                poller.Stop();
                // The handler is detached only after the poller has stopped, so no event arrives
                // while the manager is shutting down.
                poller.ExamAvailable -= Queue;
                poller.Dispose();
            }
            //stop the server manager
            if(_manager != null)
            {
                _manager.Stop();
                _manager.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Poller events may come from several threads. The lock makes the check of _manager, the
        /// exam lock and the enqueue happen as one step for each exam.
        /// </summary>
        private void Queue(object sender, ExamAvailableEventArgs e)
        { 
            try
            {
                lock (_lock)
                {
                    //if the manager is not started we cannot accept more tasks
                    if (_manager == null) return;
                    //create transfer request and add to the queue
                    var request = new TransferRequest();
                    request.ExamSourceId = e.Exam.ID;
                    request.Job = e.Job;
                    // The exam is locked in the source archive before it is queued. If the lock
                    // fails the request is dropped, and the poller can report the exam again
                    // later.
                    if(_manager.TryLockExam(request))
                    {
                        _manager.Enqueue(request);
                        Log.DebugFormat("Default: Received transfer request for exam {0}/{1}.", e.Exam, e.Job.Description);
                    }
                    
                    //now the processor will have the exam
                }
            }
            catch(Exception ex)
            {
                // Errors are only logged, so that a poller thread raising this event keeps
                // running.
                Log.ErrorFormat("Failed to queue exam transfer request.{0}.", ex.ToString());
            }
        }
        #region IDisposable
        /// <summary>
        /// Execute in a using block to configure deterministic finalization
        /// </summary>
        public void Dispose()
        {

            Dispose(true);
            // Take this object off the finalization queue
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// To detect redundant calls
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                foreach (var p in _pollers)
                {
                    p.Dispose();
                }
                if (_manager != null)
                    _manager.Dispose();
            }
            _disposed = true;
        }
        #endregion
        #endregion
    }
}
