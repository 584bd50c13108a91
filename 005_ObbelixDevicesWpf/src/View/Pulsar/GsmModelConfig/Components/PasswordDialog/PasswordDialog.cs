/*
 * Shows a modal dialog that asks for a numeric password and returns it as the ShowDialog result
 * when Submit closes the dialog. Unless RememberPassword is set, the password is reset to 0 before
 * each showing. Changing the password clears InvalidPasswordError.
 */
using System.Windows;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Wpf.Themes.Controls.Dialogs.Base;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.PasswordDialog
{
    internal sealed class PasswordDialog : Dialog<uint?>
    {
        public PasswordDialog()
        {
            Title = "Ввод пароля";

            // The content binds directly to this dialog's properties and commands.
            _window.Content = new PasswordDialogContent()
            {
                DataContext = this,
            };

            SubmitCommand = new RelayCommand(Submit);
        }


        uint _password;


        public uint Password
        {
            get => _password;

            set
            {
                Set(ref _password, value, notify: true);

                // Any edit hides a previously shown invalid-password error.
                InvalidPasswordError = false;
            }
        }

        bool _rememberPassword;

        public bool RememberPassword
        {
            get => _rememberPassword;
            set => Set(ref _rememberPassword, value, notify: true);
        }

        bool _invalidPasswordError;

        public bool InvalidPasswordError
        {
            get => _invalidPasswordError;
            set => Set(ref _invalidPasswordError, value, notify: true);
        }

        public ICommand SubmitCommand { get; }

        void Submit()
        {
            Close(Password);
        }

        public override uint? ShowDialog()
        {
            if (!RememberPassword)
            {
                // The reset writes the field instead of the property so that InvalidPasswordError
                // is not cleared. A caller can therefore set the error flag and reopen the dialog
                // with the error still shown.
                Set(ref _password, 0u, notify: true);
            }

            return base.ShowDialog();
        }
    }
}
