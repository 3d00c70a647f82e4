using Zendeza.Domain.Transfer;
using System;
using System.Windows.Forms;
using BackgroundTransferSetup.Helpers;
using BackgroundTransferSetup;
using System.Diagnostics;

/// <summary>
/// Set general options for transfer windows service 
/// </summary>
internal class GeneralSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The same GeneralSettings instance is held by the data context, so every setter below edits
    /// the configuration that MainViewModel saves.
    /// </summary>
    readonly GeneralSettings _generalSettings;
    public GeneralSettingsViewModel(GeneralSettings generalSettings)
    {
        _generalSettings = generalSettings;

        OpenHistoryCommand = new RelayCommand(OpenHistoryFolder);
        OpenLogsCommand = new RelayCommand(OpenLogsFolder);
    }

    #region Commands

    /// <summary>
    /// Gets or sets the open history command
    /// </summary>
    public RelayCommand OpenHistoryCommand { get; private set; }

    /// <summary>
    /// Gets or sets the open Logs command
    /// </summary>
    public RelayCommand OpenLogsCommand { get; private set; }
    #endregion  Commands

    #region Properties

    /// <summary>
    /// Gets or sets UpDownDatabasePolling (in minutes) 
    /// </summary>
    public int UpDownDatabasePollingMinutes
    {
        // Rounds to whole minutes for the up-down control, e.g. 90 seconds shows as 2 and 150
        // seconds as 3 (2.5 rounds away from zero).
        get { return (int)Math.Round(_generalSettings.DatabasePollingInterval.TotalMinutes, 0, MidpointRounding.AwayFromZero); }
        set 
        {
            // Zero or negative values are rejected with an exception rather than clamped.
            if (value <= 0)
                throw new ArgumentException("UpDownDatabasePollingMinutes value should be positive");

            // Only a real change writes back and raises PropertyChanged, so re-entering the same
            // value does not notify the view.
            if (_generalSettings.DatabasePollingInterval != TimeSpan.FromMinutes(value))
            {
                _generalSettings.DatabasePollingInterval = TimeSpan.FromMinutes(value);
                OnPropertyChanged("UpDownDatabasePollingMinutes");
            }
        }
    }

    /// <summary> 
    /// Gets or sets whether TxbCleanHistory checkbox is checked (means PruneHistoryEnabled is false)
    /// </summary>
    public bool KeepHistory
    {
        // KeepHistory is the inverse view of PruneHistoryEnabled; both KeepHistory and
        // PruneHistory write the same flag.
        get { return !_generalSettings.PruneHistoryEnabled; }
        set
        {
            // Equal here means the stored flag is the opposite of the requested KeepHistory, so a
            // change is needed.
            if(_generalSettings.PruneHistoryEnabled == value)
            {
                _generalSettings.PruneHistoryEnabled = !value;
                // Only "KeepHistory" is raised, so a view bound to PruneHistory is not told about
                // this change.
                OnPropertyChanged("KeepHistory");
            }
        }
    }

    /// <summary>
    /// Gets or sets whether history pruning is enabled
    /// </summary>
    public bool PruneHistory
    {
        get { return _generalSettings.PruneHistoryEnabled; }
        set
        {
            if (_generalSettings.PruneHistoryEnabled != value)
            {
                _generalSettings.PruneHistoryEnabled = value;
                OnPropertyChanged("PruneHistory");
            }
        }
    }

    /// <summary>
    /// Gets or sets the history retention (in days) 
    /// </summary>
    public int HistoryRetentionDays                               
    {
        // Rounds to whole days, e.g. 36 hours (1.5 days) shows as 2.
        get { return (int)Math.Round(_generalSettings.HistoryRetentionTime.TotalDays, 0, MidpointRounding.AwayFromZero); }
        set 
        {
            // Zero or negative retention is rejected with an exception.
            if (value <= 0)
                throw new ArgumentException("UpDownHistoryDays value should be positive");

            if (_generalSettings.HistoryRetentionTime != TimeSpan.FromDays(value))
            {
                _generalSettings.HistoryRetentionTime = TimeSpan.FromDays(value);
                OnPropertyChanged("HistoryRetentionDays");
            }
        }
    }
    
    /// <summary>
    /// Gets or sets TextHistoryFolder input text 
    /// </summary>
    public string TextHistoryFolder
    {
        get { return _generalSettings.FolderHistory; }
        set 
        {
            if (_generalSettings.FolderHistory != value)
            {
                _generalSettings.FolderHistory = value;
                OnPropertyChanged("TextHistoryFolder");
            }
        }
    }
    
    /// <summary>
    /// Gets or sets TextLogsFolder input text 
    /// </summary>
    public string TextLogsFolder
    {
        get { return _generalSettings.FolderLogs; }
        set
        {
            if (_generalSettings.FolderLogs != value)
            {
                _generalSettings.FolderLogs = value;
                OnPropertyChanged("TextLogsFolder");
            }
        }
    }

    #endregion Properties

    #region Command Functions
    private void OpenLogsFolder(object obj)
    {
        try
        {
            // An empty or null path does nothing; any failure to open the folder, such as a
            // missing path, is swallowed.
            if (!String.IsNullOrEmpty(TextLogsFolder))
                Process.Start(TextLogsFolder);
        }
        catch (Exception)
        {
            // Silently do nothing
        }
    }
    private void OpenHistoryFolder(object obj)
    {
        try
        {
            if (!String.IsNullOrEmpty(TextHistoryFolder))
                Process.Start(TextHistoryFolder);
        }
        catch (Exception)
        {
            // Silently do nothing
        }
    }
    #endregion Command Functions
}
