namespace Obbelix.Wpf.Themes.Controls.Dialogs.Message
{
    /// <summary>
    /// One answer button of <see cref="MessageDialog"/>; the bits make up <see cref="MessageDialogButtons"/>.
    /// Declaration order is the order the buttons are shown in.
    /// </summary>
    public enum MessageDialogButton
    {
        Ok = 1,
        Yes = 4,
        No = 8,
        Cancel = 2,
        /// <summary>
        /// "No default answer": a bit that no <see cref="MessageDialogButtons"/> value holds, so the
        /// dialog never shows it as a button.
        /// </summary>
        None = 16
    }
}
