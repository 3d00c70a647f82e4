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
            // and the shared group name keeps only one checked.
            this.InitializeComponent();
        }
    }
}
