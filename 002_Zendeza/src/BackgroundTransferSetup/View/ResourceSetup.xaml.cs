using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.VisualStyles;

namespace BackgroundTransferSetup.View
{
    /// <summary>
    /// Interaction logic for ResourceSetup.xaml
    /// </summary>
    public partial class ResourceSetup : UserControl
    {
        public ResourceSetup()
        {
            // InitializeComponent creates both radio buttons. Their fields stay null until then,
            // and their shared panel keeps only one checked. They have no group name, which would
            // join them with the radio buttons of the other ResourceSetup views in the same window.
            this.InitializeComponent();
        }
    }
}
