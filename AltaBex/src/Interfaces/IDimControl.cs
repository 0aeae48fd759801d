using System.Windows.Controls;

namespace AltaBex.Interfaces
{
    /// <summary>
    /// A window that can dim itself while a dialog is shown above it.
    /// </summary>
    public interface IDimControl
    {
        /// <summary>
        /// Covers the window; shown while a dialog is open, collapsed otherwise.
        /// </summary>
        Border Overlay { get; }
    }
}
