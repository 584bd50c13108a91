/*
 * Holds one immutable outcome of a device password request, combining a success flag with a
 * message, as returned by the dialogs' callbacks.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.Password
{
    /// <summary>
    /// Результат введения пароля
    /// </summary>
    public sealed class PasswordDialogResult
    {
        public PasswordDialogResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool IsSuccess { get; }
        public string Message { get; }
    }
}
