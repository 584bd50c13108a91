namespace Obbelix.Wpf.Themes.Controls.Dialogs.Message
{
    /// <summary>
    /// The sign shown beside the message of <see cref="MessageDialog"/>.
    /// </summary>
    public enum MessageDialogIcon
    {
        Info,
        Success,
        Warning,
        Error,
        Question
    }
}
