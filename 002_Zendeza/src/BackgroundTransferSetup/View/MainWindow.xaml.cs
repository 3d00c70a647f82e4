using System.Windows;

namespace BackgroundTransferSetup.View
{
    /// <summary>
    /// The main window over MainViewModel: general settings, the job list, save and exit.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
