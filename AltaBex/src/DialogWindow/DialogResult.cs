namespace AltaBex.DialogWindow
{
    /// <summary>
    /// The button a dialog was closed with; None while it is open or when it was closed otherwise.
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// The buttons a MessageBox shows.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK,
        OKCancel
    }
}
