using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;

using Common.Logging;

using BackgroundTransferSetup.Helpers;

using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Transfer;

/// <summary>
/// Main view model of the transfer setup
/// </summary>
internal class MainViewModel : ViewModelBase, IScreen
{
    /// <summary>
    /// Set after a successful save in this session and never reset; TryToClose uses it to decide
    /// whether to offer a service restart.
    /// </summary>
    private bool _saved;
    private readonly IDataContext _dataContext;

    /// <summary>
    /// Gets or sets whether the setup has unsaved changes
    /// </summary>
    public static bool IsDirty { get; set; }

    /// <summary>
    /// Gets or sets the exit command
    /// </summary>
    public RelayCommand CommandExit { get; set; }

    /// <summary>
    /// Gets or sets the save command
    /// </summary>
    public RelayCommand CommandSave { get; set; }

    /// <summary>
    /// Raised when the screen asks to be closed
    /// </summary>
    public event EventHandler CloseRequested;

    public MainViewModel(string configurationFilePath)
    {
        if (string.IsNullOrEmpty(configurationFilePath))
        {
            throw new ArgumentNullException("configurationFilePath");
        }

        _dataContext = null;
        try
        {
            _dataContext = new XmlDataContext(configurationFilePath);
            _dataContext.Read();
        }
        catch (Exception ex)
        {
            Log.Error("Unable to read the transfer configuration", ex);
            // A read failure is logged and rethrown, so no view model is built from a partial
            // configuration.
            throw new InvalidDataException("Unable to read the transfer configuration", ex);
        }

        GeneralSettingsSetupView = new GeneralSettingsViewModel(_dataContext.GeneralSettings);
        // Its setters raise PropertyChanged only on a real change, and each one enables Save.
        GeneralSettingsSetupView.PropertyChanged += (sender, args) => IsDirty = true;
        TransferJobListSetupView = new TransferJobListViewModel(_dataContext.TransferJobs);

        CommandExit = new RelayCommand(Exit);
        CommandSave = new RelayCommand(Save, CanSave);
    }

    private bool CanSave(object obj)
    {
        return IsDirty;
    }

    private void Save(object obj)
    {
        try
        {
            // The data context list is rebuilt from the UI collection; the general settings object
            // is shared and already holds its edits.
            _dataContext.TransferJobs.Clear();
            _dataContext.TransferJobs.AddRange(TransferJobListSetupView.TransferJobs);
            // A file that could not be written (Save returns false) fails like an exception.
            if (!_dataContext.Save())
                throw new IOException("the settings file could not be written.");
            // Cleared only after a successful save; on failure the changes stay pending and Save
            // remains enabled.
            IsDirty = false;

            Log.Info("Transfer configuration saved");
            _saved = true;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Error while saving the configuration: " + ex.Message);
            Log.Error("Error while saving the configuration", ex);
        }
    }

    private void Exit(object obj)
    {
        EventHandler handler = CloseRequested;
        if (handler != null)
        {
            // Sends null event args; handlers must not rely on them.
            handler(this, null);
        }
    }

    /// <summary>
    /// Gets or sets the cancel command
    /// </summary>
    public RelayCommand CancelCommand { get; set; }

    /// <summary>
    /// Gets or sets the auxiliary command
    /// </summary>
    public RelayCommand AuxiliaryCommand { get; set; }

    /// <summary>
    /// Gets the transfer job names
    /// </summary>
    public List<string> TransferJobs { get; private set; }

    /// <summary>
    /// Gets the transfer job list view model
    /// </summary>
    public TransferJobListViewModel TransferJobListSetupView { get; private set; }

    /// <summary>
    /// Gets the general settings view model
    /// </summary>
    public GeneralSettingsViewModel GeneralSettingsSetupView { get; private set; }

    /// <summary>
    /// Asks the user to save pending changes and to restart the service.
    /// Returns true if closing is cancelled.
    /// </summary>
    public bool TryToClose()
    {
        bool cancel = false;

        if (IsDirty)
        {
            DialogResult answer = MessageBox.Show("Do you want to save the changes?", "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel)
            {
                cancel = true;
            }
            else if (answer == DialogResult.Yes)
            {
                // If this save fails, the changes are still pending and closing is cancelled.
                Save(this);
                cancel = IsDirty;
            }
        }

        // The restart is offered for any save made in this session, not only one made just now.
        if (!cancel && _saved)
        {
            DialogResult restartAnswer = MessageBox.Show("Do you want to restart the transfer service to apply the new configuration?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (restartAnswer == DialogResult.Yes)
            {
                RestartService("BackgroundTransferService", 10000);
            }
        }

        return cancel;
    }

    private void RestartService(string serviceName, int timeoutMilliseconds)
    {
        try
        {
            using ServiceController service = new ServiceController(serviceName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            if (service.Status == ServiceControllerStatus.Running)
            {
                // The time spent stopping is subtracted so stop and start share a single budget,
                // e.g. 10000 ms with a 3000 ms stop leaves 7000 ms for starting.
                int startTicks = Environment.TickCount;
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                int endTicks = Environment.TickCount;
                // If stopping took longer than the budget, the remaining timeout becomes negative.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (endTicks - startTicks));
            }

            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);

            string message = "The transfer service has been restarted.";
            MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Log.Info(message);
        }
        catch (Exception ex)
        {
            // Any failure, including a missing service or a timeout while waiting, is shown and
            // logged, not thrown.
            string message = string.Format("Unable to restart the transfer service: {0}", ex.ToString());
            MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Log.Error(message);
        }
    }

    private static readonly ILog Log = LogManager.GetCurrentClassLogger();
}
