namespace Obbelix.Wpf.Themes.Controls.Dialogs.Message
{
    /// <summary>
    /// The sets of answer buttons <see cref="MessageDialog"/> offers.
    /// </summary>
    public enum MessageDialogButtons
    {
        Ok = (int)MessageDialogButton.Ok,
        OkCancel = (int)(MessageDialogButton.Ok | MessageDialogButton.Cancel),
        YesNo = (int)(MessageDialogButton.Yes | MessageDialogButton.No),
        YesNoCancel = (int)(MessageDialogButton.Yes | MessageDialogButton.No | MessageDialogButton.Cancel)
    }
}
