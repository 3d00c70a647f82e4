/*
 * Windows service that owns one TransferServer. It creates and starts the server in OnStart, and
 * stops and disposes it from both OnStop and OnShutdown through a shared Shutdown method. Progress
 * is written both to a dedicated event log and to the Common.Logging logger.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

using Common.Logging;
using Zendeza.BackgroundTransferServer;

namespace BackgroundTransferService
{
    public class BackgroundTransferService : ServiceBase
    {
        private TransferServer _server;
        private IContainer _components;
        private EventLog _eventLog;
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        public BackgroundTransferService()
        {
            InitializeComponent();
            // The source and a log of the same name are created on first run; registering an event
            // source needs administrative rights, so a service account without them fails here.
            if (!EventLog.SourceExists("BackgroundTransferService"))
            {
                EventLog.CreateEventSource("BackgroundTransferService", "BackgroundTransferService");
            }
            _eventLog.Source = "BackgroundTransferService";
            _eventLog.Log = "BackgroundTransferService";
        }

        /// <summary>
        /// A failure in creating or starting the server is written to the event log and rethrown,
        /// so the service reports that it failed to start; the "started" entries are written only
        /// once the server has started.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                _log.Info("Starting background transfer service...");
                _server = new TransferServer();
                _server.Start();
                _eventLog.WriteEntry("DMServer started...");
                _log.Debug("DMServer started...");
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Exception occured: " + ex, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Windows calls this instead of OnStop at system shutdown only because CanShutdown is set,
        /// so both paths must release the server through Shutdown.
        /// </summary>
        protected override void OnShutdown()
        {
            base.OnShutdown();
            _eventLog.WriteEntry("Shutting Down Service Instance");
            Shutdown();
        }

        protected override void OnStop()
        {
            _eventLog.WriteEntry("Stopping Service Instance");
            Shutdown();
        }

        private void Shutdown()
        {
            // The server is null when OnStart failed before constructing it; in that case only the
            // stopped message is logged.
            if (_server != null)
            {
                _server.Stop();
                _server.Dispose();
            }
            _log.Info("DMServer stopped...");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _eventLog = new EventLog();
            ((ISupportInitialize)(_eventLog)).BeginInit();
            CanShutdown = true;
            ServiceName = "BackgroundTransferService";
            ((ISupportInitialize)(_eventLog)).EndInit();
        }
    }
}
