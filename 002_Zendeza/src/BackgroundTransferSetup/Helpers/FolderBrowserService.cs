using System;
using System.Windows;
using System.Windows.Interop;

namespace BackgroundTransferSetup.Helpers
{
    /// <summary>
    /// The WinForms folder dialog, shown over a WPF window.
    /// </summary>
    public class FolderBrowserService
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }

        /// <summary>
        /// True when a folder was chosen; SelectedPath then holds it.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath })
            {
                var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(owner).Handle));
                if (result != System.Windows.Forms.DialogResult.OK) return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private sealed class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
