using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using Zendeza.Domain.Transfer;

using AutoMapper;

using BackgroundTransferSetup;
using BackgroundTransferSetup.Helpers;
using System.Windows;

/// <summary>
/// List of tranfers view model 
/// </summary>
internal class TransferJobListViewModel : ViewModelBase
{
    #region Fields
    private TransferJob _selectedJob;

    private ObservableCollection<TransferJob> _transferJobs;
    #endregion Fields


    #region Properties
    /// <summary>
    /// Gets or sets the jobs
    /// </summary>
    public ObservableCollection<TransferJob> TransferJobs
    {
        get { return _transferJobs; }
        private set { _transferJobs = value; }
    }

    /// <summary>
    /// Gets or sets the selected job
    /// </summary>
    public TransferJob SelectedJob
    {
        get { return _selectedJob; }
        set 
        {
            if (_selectedJob != value)
            {
                _selectedJob = value;
                OnPropertyChanged("SelectedJob");
            }
        }
    }

    #endregion Properties


    #region Constructor
    public TransferJobListViewModel(List<TransferJob> transferJobs)
    {
        // The list is copied into a new collection, so edits here do not reach the data context
        // until Save copies them back.
        TransferJobs = new ObservableCollection<TransferJob>(transferJobs);
        // Selects the first job, or null when the list is empty, which disables Duplicate, Modify
        // and Remove.
        SelectedJob = TransferJobs.FirstOrDefault();

        AddCommand = new RelayCommand(Add);
        DuplicateCommand = new RelayCommand(Duplicate, DuplicateCommand_CanExecute);
        RemoveCommand = new RelayCommand(Remove, RemoveCommand_CanExecute);
        ModifyCommand = new RelayCommand(Modify, ModifyCommand_CanExecute);
    }
    #endregion


    #region Commands

    /// <summary>
    /// Gets or sets the add command
    /// </summary>
    public RelayCommand AddCommand { get; set; }

    /// <summary>
    /// Gets or sets the duplicate command
    /// </summary>
    public RelayCommand DuplicateCommand { get; set; }

    /// <summary>
    /// Gets or sets the remove command
    /// </summary>
    public RelayCommand RemoveCommand { get; set; }

    /// <summary>
    /// Gets or sets the modify command
    /// </summary>
    public RelayCommand ModifyCommand { get; set; }

    #endregion Commands

    #region Command Functions

    private bool DuplicateCommand_CanExecute(object o)
    {
        return SelectedJob != null;
    }

    private void Duplicate(object obj)
    {
        // Maps the job onto a new instance so the copy can be changed without touching the
        // selected job.
        TransferJob duplicate = Mapper.Map<TransferJob, TransferJob>(SelectedJob);

        duplicate.Name = "Duplicate of " + duplicate.Name;

        // Like Add, Modify and Remove, this sets MainViewModel.IsDirty, which enables Save.
        TransferJobs.Add(duplicate);
        SelectedJob = duplicate;

        MainViewModel.IsDirty = true;
    }

    private bool ModifyCommand_CanExecute(object o)
    {
        return SelectedJob != null;
    }

    private void Modify(object obj)
    {
        // Create a copy of selectedJob, and open a window to let user modify it
        TransferJob mergedJob = Mapper.Map<TransferJob, TransferJob>(SelectedJob);

        TransferJobEditWindow window = new TransferJobEditWindow(mergedJob);
        window.Owner = Application.Current.MainWindow;

        bool? result = window.ShowDialog();

        //Si ok, on remplace dans la liste
        if (result == true)
        {
            // The index is taken before removal so the edited copy goes back to the same position.
            int index = TransferJobs.IndexOf(SelectedJob);

            TransferJobs.Remove(SelectedJob);
            TransferJobs.Insert(index, mergedJob);

            SelectedJob = mergedJob;

            MainViewModel.IsDirty = true;
        }
    }

    private bool RemoveCommand_CanExecute(object o)
    {
        return SelectedJob != null;
    }

    private void Remove(object obj)
    {
        const string message = "Confirmez-vous la supression de cet élément ?";

        if (MessageBox.Show(message, "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
        {
            // After removal the selection moves to the first job, or to null when the list is now
            // empty.
            TransferJobs.Remove(SelectedJob);

            SelectedJob = TransferJobs.FirstOrDefault();

            MainViewModel.IsDirty = true;
        }
    }

    private void Add(object obj)
    {
        // Create a new job, and open a window to let user edit it
        TransferJob newJob = new TransferJob();
        // The job is added only when the dialog returns true; otherwise it is discarded.
        newJob.Name = "New Transfer";
        
        TransferJobEditWindow window = new TransferJobEditWindow(newJob);
        window.Owner = Application.Current.MainWindow;

        bool? result = window.ShowDialog();

        //Si ok, on ajoute à la liste actuelle
        if (result == true)
        {
            TransferJobs.Add(newJob);
            SelectedJob = newJob;

            MainViewModel.IsDirty = true;
        }
    }
    #endregion Command Functions
}
