/*
 * Binds the window to one TransferJob and gives each of the three resource panels its own
 * ResourceEditViewModel. On OK the move destination is always validated against the source. The
 * copy destination is validated too, unless the job only moves to the working area. The first
 * failure's message is shown and the dialog stays open.
 */
using System;
using System.Windows;
using BackgroundTransferSetup.Helpers;
using Zendeza.Domain.Transfer;
using Zendeza.Domain.Transfer.Types;

namespace BackgroundTransferSetup
{
    /// <summary>
    /// Edits one transfer job and its resources; ShowDialog returns true on OK once the
    /// destinations its transfer type uses are valid.
    /// </summary>
    public partial class TransferJobEditWindow : Window
    {
        private readonly TransferJob _job;

        public TransferJobEditWindow(TransferJob job)
        {
            InitializeComponent();
            _job = job;
            DataContext = job;
            TransferTypes.ItemsSource = Enum.GetValues(typeof(TransferType));
            Source.DataContext = new ResourceEditViewModel(job.SourceResource, ValidationTarget.SetSource);
            Move.DataContext = new ResourceEditViewModel(job.DestResourceMove, ValidationTarget.SetTarget);
            Copy.DataContext = new ResourceEditViewModel(job.DestResourceCopy, ValidationTarget.SetSource);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            string result;
            // || short-circuits, so when Move fails, result holds Move's message and Copy is never
            // checked.
            if (!((ResourceEditViewModel)Move.DataContext).Validate(_job.SourceResource, out result)
                || (_job.TransferType != TransferType.MoveToWorkingArea && !((ResourceEditViewModel)Copy.DataContext).Validate(_job.SourceResource, out result)))
            {
                MessageBox.Show(result, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
