/*
 * Collects an old and a new device password as unsigned numbers and, on submit, passes both to a
 * caller-supplied callback, then publishes the returned array of results for the view to show.
 * Editing either password clears the previous results, so an outcome never sits beside changed
 * input. IsNoOneAttempts stays true until the first callback has returned. Closing the dialog
 * cancels the attached Job only while it is still true, so the job is cancelled only if no submit
 * has yet completed.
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
    /// ChangePasswordDialog
    /// Диалоговое окно смены пароля устройства
    /// </summary>
    public sealed class ChangePasswordDialog : Dialog<bool>
    {
        /// <summary>
        /// Starts true and turns false once a submit's callback has returned; ForceClose reads it
        /// to choose whether to cancel Job.
        /// </summary>
        public bool IsNoOneAttempts { get; private set; } = true;

        private readonly ChangePasswordDialogContent view;
        private readonly Func<uint, uint, Task<PasswordDialogResult[]>> _callback;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="actionInfo">Информация о производимом действии с использованием пароля</param>
        /// <param name="callback">обработчик нажатия на кнопку Отправить (Submit)</param>
        public ChangePasswordDialog(string actionInfo, Func<uint, uint, Task<PasswordDialogResult[]>> callback)
        {
            Title = "Смена пароля";

            // The content view binds to this dialog, so its inputs write OldPassword and
            // NewPassword and its display reads Results.
            view = new ChangePasswordDialogContent() { DataContext = this };

            _window.Content = view;
            _callback = callback;
            ActionInfo = actionInfo;

            SubmitCommand = new AsyncCommand(Submit);
        }

        private uint oldPassword;
        public uint OldPassword
        {
            get => oldPassword;
            set
            {
                Set(ref oldPassword, value);
                // Any edit drops the previous attempt's results; the explicit notification lets
                // the view hide them.
                Results = null;
                DoPropertyChanged(nameof(Results));
            }
        }

        private uint newPassword;
        public uint NewPassword
        {
            get => newPassword;
            set
            {
                Set(ref newPassword, value);
                Results = null;
                DoPropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Информация о производимом действии с использованием пароля
        /// </summary>
        public string ActionInfo { get; }
        /// <summary>
        /// Результаты запроса к устройству
        /// </summary>
        public PasswordDialogResult[] Results { get; private set; }
        public ITaskJobBase Job { get; set; }

        public ICommand SubmitCommand { get; }

        private async void Submit()
        {
            // The callback gets the old password first, then the new one.
            var result = await _callback.Invoke(oldPassword, newPassword);
            AsyncCommandHelper.AsyncFinalize(SubmitCommand);
            IsNoOneAttempts = false;
            DoPropertyChanged(nameof(IsNoOneAttempts));

            // This check runs after IsNoOneAttempts is cleared, so a null answer still counts as
            // an attempt while Results keeps its last value.
            if (result == null) throw new InvalidOperationException($"Ошибка при получении ответа от функции callback в {nameof(InputPasswordDialogContent)}");

            Results = result;
            DoPropertyChanged(nameof(Results));
            // Focus moves to the close button once results are shown.
            view.btnClose.Focus();
        }

        public override void ForceClose()
        {
            // Job may be null, in which case nothing is cancelled.
            if (IsNoOneAttempts)
                Job?.Cancel();

            base.ForceClose();
        }
    }
}
