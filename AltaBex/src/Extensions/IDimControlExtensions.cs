/*
 * Shows a modal dialog while the owning control's overlay is visible, and collapses the overlay
 * once the dialog closes. Both overloads pass their ShowDialog call as a delegate to one helper,
 * which returns the dialog's nullable result.
 */
using System;
using System.Windows;
using AltaBex.Interfaces;
using MessageBox = AltaBex.DialogWindow.MessageBox;

namespace AltaBex.Extensions
{
    internal static class IDimControlExtensions
    {
        public static bool? ShowDialogAbove(this IDimControl dimControl, MessageBox messageBox)
        {
            return ShowDialog(dimControl, () => messageBox.ShowDialog());
        }

        public static bool? ShowDialogAbove(this IDimControl dimControl, Window messageBox)
        {
            return ShowDialog(dimControl, () => messageBox.ShowDialog());
        }

        /// <summary>
        /// The finally block collapses the overlay even if showing the dialog throws, so the dim
        /// layer is not left visible after an exception.
        /// </summary>
        private static bool? ShowDialog(IDimControl dimControl, Func<bool?> showDialogMethod)
        {
            try
            {
                dimControl.Overlay.Visibility = Visibility.Visible;
                return showDialogMethod.Invoke();
            }
            finally
            {
                dimControl.Overlay.Visibility = Visibility.Collapsed;
            }
        }
    }
}
