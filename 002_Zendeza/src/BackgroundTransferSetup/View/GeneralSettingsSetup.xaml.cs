/*
 * A WPF user control whose code only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BackgroundTransferSetup.View
{
    /// <summary>
    /// Interaction logic for GeneralSettingsSetup.xaml
    /// </summary>
    public partial class GeneralSettingsSetup : UserControl
    {
        public GeneralSettingsSetup()
        {
            // Builds the elements declared in the XAML; any named element fields stay null until
            // this call runs.
            this.InitializeComponent();
        }
    }
}
