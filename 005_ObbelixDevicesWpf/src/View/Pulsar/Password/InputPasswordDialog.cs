/*
 * Asks for a single device password, prefilled with the supplied current value, and on submit
 * hands it to a caller-supplied callback whose result array is published for the view. Changing
 * the password clears earlier results. A Cancel command closes the dialog with false and cancels
 * the attached Job only if no submit has completed yet, tracked by IsNoOneAttempts.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Wpf.Themes.Controls.Dialogs.Base;


namespace Obbelix.Devices.Wpf.View.Pulsar.Password
{
    /// <summary>
    /// InputPasswordDialog
    /// Диалоговое окно ввода пароля устройства
    /// </summary>
	public sealed class InputPasswordDialog : Dialog<bool>
    {
        public bool IsNoOneAttempts { get; private set; } = true;

        private InputPasswordDialogContent view;
        private readonly Func<uint, Task<PasswordDialogResult[]>> _callback;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="actualPassword">Актуальный пароль</param>
        /// <param name="actionInfo">Информация о производимом действии с использованием пароля</param>
        /// <param name="callback">обработчик нажатия на кнопку Отправить (Submit)</param>
        public InputPasswordDialog(uint actualPassword, string actionInfo, Func<uint, Task<PasswordDialogResult[]>> callback)
        {
            Title = "Ввод пароля";

            view = new InputPasswordDialogContent() { DataContext = this };

            _window.Content = view;
            _callback = callback;
            ActionInfo = actionInfo;
            // Assigning through the property rather than the field also resets Results to null at
            // construction.
            Password = actualPassword;

            SubmitCommand = new AsyncCommand(Submit);
            CancelCommand = new RelayCommand(Cancel);
        }

        private uint password;
        public uint Password
        {
            get => password;
            set
            {
                // Each edit clears Results, so an outcome is shown only for the password that
                // produced it.
                Set(ref password, value);
                Results = null;
                DoPropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Информация о производимом действии с использованием пароля
        /// </summary>
        public string ActionInfo { get; }
        public PasswordDialogResult[] Results { get; private set; }
        public ITaskJobBase Job { get; set; }

        public ICommand SubmitCommand { get; }

        private async void Submit()
        {
            // After the callback returns, later submits no longer affect cancellation, because
            // IsNoOneAttempts stays false.
            var result = await _callback.Invoke(password);
            AsyncCommandHelper.AsyncFinalize(SubmitCommand);
            IsNoOneAttempts = false;
            DoPropertyChanged(nameof(IsNoOneAttempts));

            // A null array throws after the attempt is recorded, leaving Results unchanged.
            if (result == null) throw new InvalidOperationException($"Ошибка при получении ответа от функции callback в {nameof(InputPasswordDialogContent)}");

            Results = result;
            DoPropertyChanged(nameof(Results));
            view.btnClose.Focus();
        }

        public ICommand CancelCommand { get; }

        private void Cancel()
        {
            if (IsNoOneAttempts)
                Job?.Cancel();

            // Closing with false reports to the caller that the dialog was dismissed, whether or
            // not an attempt was made.
            Close(false);
        }
    }
}
