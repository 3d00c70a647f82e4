/*
 * Edits one router resource handed in by the caller and validates it against a source resource
 * according to a ValidationTarget mode. The constructor puts that resource into a one-item
 * Resources list and selects it. The browse command writes a chosen folder into
 * SelectedResource.PathResource, and the test command opens a SQL Server connection and shows the
 * outcome in a message box. Validate runs an ordered chain of checks on SelectedResource, adding
 * progress lines to a text report, and stops at the first failure, returning false with the report
 * so far.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using BackgroundTransferSetup.Helpers;

using Zendeza.Domain.Core.Archive;


/// <summary>
/// Router resources editing view model
/// </summary>
internal class ResourceEditViewModel : ViewModelBase
{
    /// <summary>
    /// Backing list for Resources; Validate searches it by Description, so it must be set before
    /// Validate runs.
    /// </summary>
    List<Resource> _resources;
    Resource _selectedResource;

    #region Commands

    /// <summary>
    /// Gets or sets the TestConnection command
    /// </summary>
    public RelayCommand TestConnectionCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets the BrowseResourcePath command
    /// </summary>
    public RelayCommand BrowseResourcePathCommand
    {
        get;
        private set;
    }
    #endregion Commands

    /// <summary>
    /// Get List of resources
    /// </summary>
    public List<Resource> Resources
    {
        get
        {
            return _resources;
        }
        set
        {
            if (_resources != value)
            {
                // The selection is saved and cleared before the swap, so the view sees no
                // selection while the list is replaced.
                Resource backupSelectedResource = SelectedResource;

                //If selected resource is in the new collection
                // keep it selected
                SelectedResource = null;

                _resources = value;
                OnPropertyChanged("Resources");

                if (backupSelectedResource != null)
                {
                    // Find matches on Description, not on reference, so a same-named resource in
                    // the new list becomes the selection; with no match Find returns null and
                    // nothing stays selected.
                    SelectedResource = _resources.Find(r => r.Description == backupSelectedResource.Description);
                }
            }

        }
    }

    /// <summary>
    /// Get or set the selected Resource
    /// </summary>
    public Resource SelectedResource
    {
        get
        {
            return _selectedResource;
        }
        set
        {
            // Comparison is by reference, so assigning the same instance raises no
            // PropertyChanged.
            if (_selectedResource != value)
            {
                _selectedResource = value;
                OnPropertyChanged("SelectedResource");
            }
        }
    }

    /// <summary>
    /// Chooses which comparisons against the source Validate applies; only SetSource and SetTarget
    /// have rules.
    /// </summary>
    private readonly ValidationTarget _mode;
 
    public ResourceEditViewModel(Resource selectedResource, ValidationTarget mode)
    {
        _mode = mode;

        //Setup commands
        BrowseResourcePathCommand = new RelayCommand(BrowseResourcePath);
        // Test is enabled only while CanTestConnection finds both a server name and a database
        // name, and RelayCommand re-queries it through CommandManager.
        TestConnectionCommand = new RelayCommand(TestConnection, CanTestConnection);

        //Build resource list
        Resources = new List<Resource>();
        // The Resources setter ran with nothing selected, so no selection was restored; the
        // resource is added to the new list here and then selected explicitly.
        Resources.Add(selectedResource);

        SelectedResource = selectedResource;
    }

    #region Command Functions

    private void BrowseResourcePath(object obj)
    {
        // The dialog starts at the current resource's folder, or at an empty path when nothing is
        // selected.
        FolderBrowserService folderBrowserDialog = new FolderBrowserService();

        folderBrowserDialog.Description = "Select resource directory";

        // Show the FolderBrowserDialog.
        folderBrowserDialog.SelectedPath = (SelectedResource == null) ? String.Empty : SelectedResource.PathResource;

        // The dialog is owned by the application's main window; a null or false result leaves the
        // path unchanged.
        bool? result = folderBrowserDialog.ShowDialog(Application.Current.MainWindow);

        if (result == true)
        {
            SelectedResource.PathResource = folderBrowserDialog.SelectedPath;
            // Resource has no change notification, so the view reads the new folder on this event.
            OnPropertyChanged("SelectedResource");
        }
    }

    private void TestConnection(object p)
    {
        try
        {
            // The outer try catches what the inner catch does not, such as a malformed connection
            // string rejected by the SqlConnection constructor, and reports it with its own
            // message.
            using (SqlConnection connection = new SqlConnection(SelectedResource.ConnectionString))
            {
                try
                {
                    connection.Open();

                    // A state other than Open after Open returns is reported as a connection
                    // problem rather than as an error.
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        MessageBox.Show("Connection OK!");
                    }
                    else
                    {
                        MessageBox.Show("Problem de connexion à la base de données !",
                                "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                catch (SqlException ex)
                {
                    MessageBox.Show("Erreur de connexion à la base de données" + ex.Message,
                        "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Procédure de connexion à la base de données incorrecte : " + ex.Message,
                        "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private bool CanTestConnection(object o)
    {
        if (SelectedResource == null)
            return false;               

        // Only the two names are checked here; the connection string itself is not examined until
        // the test runs.
        return !String.IsNullOrEmpty(SelectedResource.DatabaseName) && !String.IsNullOrEmpty(SelectedResource.ServerName);
    }

    #endregion Command Functions

    /// <summary>
    /// Validate current resource
    /// </summary>
    public bool Validate(Resource sourceResource, out string result)
    {
        // Every step appends to this builder, so the returned report shows the steps that passed
        // before the one that failed.
        var resultStringBuilder = new StringBuilder();

        try
        {
            // Check if a resource is selected
            if (SelectedResource == null)
            {
                resultStringBuilder.AppendLine("Attention, vous devez sélectionner un exploitant.");
                // Each early exit assigns the out parameter before returning, as C# requires on
                // every return path.
                result = resultStringBuilder.ToString();    
                return false;
            }

            // Check if the description is not null (i.e. nickname)
            if (String.IsNullOrEmpty(SelectedResource.Description))
            {
                resultStringBuilder.AppendLine("Attention, vous devez sélectionner un nom pour cet exploitant.");
                result = resultStringBuilder.ToString();
                return false;
            }            
        
            // Check that a resource with this description/nickname exists
            var selectedResources = _resources.Where(r => r.Description == SelectedResource.Description).ToList();
        
            // Zero matches means no resource in the list carries the selected Description, for
            // example after Resources was replaced by a list without that name.
            if (selectedResources.Count == 0)
            {
                resultStringBuilder.AppendLine("Erreur lors de la sélection de l'exploitant " + SelectedResource.Description + ".");
                result = resultStringBuilder.ToString();
                return false;
            }
        
            // Source and resources are the same
            switch (_mode)
            {
                case ValidationTarget.SetSource:
                case ValidationTarget.SetTarget:
                    // In both modes the selection is rejected when its Description equals the
                    // source's. A null sourceResource throws here, and the outer catch turns that
                    // into a false result.
                    if (SelectedResource.Description == sourceResource.Description)
                    {
                        resultStringBuilder.AppendLine("L'exploitant : " + SelectedResource.Description +
                                            " est déjà sélectionné en tant que source. Veuillez sélectionner un autre exploitant.");
                        result = resultStringBuilder.ToString();
                        return false;
                    }
                    break;
            }
            resultStringBuilder.AppendLine("Current Mode is create");

            // Check mandatory fields directories
            // Check that PathResource is not null
            if (String.IsNullOrEmpty(SelectedResource.PathResource))
            {
                resultStringBuilder.AppendLine("Erreur d'exploitant: veuillez sélectionner un dossier contenant l'ensemble des examens de l'exploitant");
                result = resultStringBuilder.ToString();
                return false;
            }
            
            // Check that for the exploitant PathResource points to an existing directory
            if (!Directory.Exists(SelectedResource.PathResource)) 
            {
                resultStringBuilder.AppendLine("Erreur d'exploitant : problème dans le chemin de sélection");
                result = resultStringBuilder.ToString();
                return false;
            }                

            resultStringBuilder.AppendLine("   => Répertoire validé");

            //Check directory accessibility
            try
            {
                // Reading the directory's access control list serves as a probe: a denial raises
                // UnauthorizedAccessException, any other failure is reported separately, and both
                // end validation.
                Directory.GetAccessControl(SelectedResource.PathResource);
            }
            catch (UnauthorizedAccessException)
            {
                resultStringBuilder.AppendLine("   !!! Droits d'accès insuffisant sur le répertoire source");
                result = resultStringBuilder.ToString();
                return(false);
            }                
            catch (Exception)
            {
                resultStringBuilder.AppendLine("   !!! Attention, une execption a été générée lors de l'accès aux droits d'accès du répertoire : ");
                result = resultStringBuilder.ToString();
                return (false);
            }

            resultStringBuilder.AppendLine("   => Droits d'accès ok");

            // Check Database and Archive ServerName  
            resultStringBuilder.AppendLine("   => Connexion à la base de données");
            // Server and database names are checked here as well, because Validate can be called
            // without the Test command's guard.
            if (String.IsNullOrEmpty(SelectedResource.ServerName))
            {
                resultStringBuilder.AppendLine("   !!! Attention, le serveur défini en paramètre est inexistant.");
                result = resultStringBuilder.ToString();
                return false;
            }

            // Check mandatory fields for the database
            if (String.IsNullOrEmpty(SelectedResource.DatabaseName))
            {
                resultStringBuilder.AppendLine("Erreur de base de données : veuillez renseigner une base de données");
                result = resultStringBuilder.ToString();
                return false;
            }
            
            // The database rules differ by mode. SetSource fails when both server and database
            // equal the source's, while SetTarget fails unless both equal them. For example, with
            // the source on S1/D1, a selection of S1/D2 passes SetSource and fails SetTarget.
            switch (_mode)
            {
                case ValidationTarget.SetSource:
                    // Of target and source databases
                    if (SelectedResource.ServerName == sourceResource.ServerName &&
                        SelectedResource.DatabaseName == sourceResource.DatabaseName)
                    {
                        resultStringBuilder.AppendLine("La base de données est déjà Source. Veuillez sélectionner une Database différente en target");
                        result = resultStringBuilder.ToString();
                        return false;
                    }
                    break;
                case ValidationTarget.SetTarget:
                    // or databases are the same
                    if (SelectedResource.ServerName != sourceResource.ServerName ||
                        SelectedResource.DatabaseName != sourceResource.DatabaseName)
                    {
                        resultStringBuilder.AppendLine("La base de données n'est pas la même que la source. Veuillez sélectionner la même base");
                        result = resultStringBuilder.ToString();
                        return false;
                    }
                    break;
            }
            resultStringBuilder.AppendLine("   => Validation nouvel exploitant, pas de contrainte");

            // This string appears only in the report text; the connection opened below uses
            // SelectedResource.ConnectionString instead.
            string connectionString = "Data Source=" + SelectedResource.ServerName + ";Initial Catalog=" + SelectedResource.DatabaseName + ";Integrated Security=True;Connection lifetime=1;Pooling=False";
            
            // Check we can open a connexion and we have correct credentials
            try
            {
                // This uses the same two-level catch as TestConnection. A SqlException fails with
                // the connection message, and any other exception, such as a malformed connection
                // string, fails with the open-error message.
                using (SqlConnection DBConnection = new SqlConnection(SelectedResource.ConnectionString))
                {
                    try
                    {
                        DBConnection.Open();

                        if (DBConnection.State != System.Data.ConnectionState.Open)
                        {
                            resultStringBuilder.AppendLine("   !!! Attention, connexion non opérationnelle avec la base \"" + connectionString + "\" (" + DBConnection.State + ").");
                            result = resultStringBuilder.ToString();
                            return false;
                        }
                    }
                    catch (SqlException se)
                    {
                        resultStringBuilder.AppendLine("   !!! Attention, connexion non opérationnelle avec la base \"" + connectionString + "\" (" + se.Message + ").");
                        result = resultStringBuilder.ToString();
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                resultStringBuilder.AppendLine("    >>> Erreur à l'ouverture de la database :" + SelectedResource.ConnectionString + " : " + e.Message + ").");
                result = resultStringBuilder.ToString();
                return false;
            }

            resultStringBuilder.AppendLine("   => La base de données \"" + connectionString + "\" est accessible");

        }
        catch (Exception e)
        {
            // An unexpected exception is written to the result text and fails the validation.
            resultStringBuilder.AppendLine("    >>> Une exception a été générée lors de la vérification des identifiants : " + e.Message);
            // Any exception not handled by an inner catch ends up here, so Validate reports
            // failures through its return value instead of throwing.
            result = resultStringBuilder.ToString();
            return false;
        }

        // Reaching this point means every check passed, including a successful open of the
        // database connection, and the report holds every progress line.
        result = resultStringBuilder.ToString();
        return true;
    }
}
