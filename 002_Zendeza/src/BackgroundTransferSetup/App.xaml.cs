/*
 * Starts the setup tool. It configures AutoMapper self-maps for TransferJob, Resource and
 * ResourceType, builds the view model from the settings file under Globals.PathProgramData, and
 * shows the main window bound to it. If building the view model throws, its message is shown and
 * the application exits with code 1 before any window exists.
 */
using System;
using System.IO;
using System.Windows;
using AutoMapper;
using BackgroundTransferSetup.View;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;

namespace BackgroundTransferSetup
{
    /// <summary>
    /// Opens the main window over the settings file that the service reads.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Duplicate and Modify copy a job with its own resources.
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<TransferJob, TransferJob>();
                cfg.CreateMap<Resource, Resource>();
                cfg.CreateMap<ResourceType, ResourceType>();
            });

            MainViewModel viewModel;
            try
            {
                viewModel = new MainViewModel(Path.Combine(Globals.PathProgramData, Globals.XmlSettingsFileName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            var window = new MainWindow { DataContext = viewModel };
            // The view model closes the window through this event and holds no reference to it.
            viewModel.CloseRequested += (sender, args) => window.Close();
            // Every close goes through TryToClose first, and a true result cancels it.
            window.Closing += (sender, args) => args.Cancel = viewModel.TryToClose();
            MainWindow = window;
            window.Show();
        }
    }
}
