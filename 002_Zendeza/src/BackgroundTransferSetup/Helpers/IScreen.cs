using System;

namespace BackgroundTransferSetup.Helpers
{
    /// <summary>
    /// A screen that can ask its window to close and be asked before the window closes.
    /// </summary>
    public interface IScreen
    {
        event EventHandler CloseRequested;

        /// <summary>
        /// Returns true if closing is cancelled.
        /// </summary>
        bool TryToClose();
    }
}
