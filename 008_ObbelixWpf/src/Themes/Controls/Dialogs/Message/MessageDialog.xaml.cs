/*
 * Builds and shows a modal message box whose buttons come from a flags value and whose result is
 * the button the user pressed. The private constructor turns the flags into Answers, picks the
 * focused button and replaces the window content with MessageDialogContent bound to this instance.
 * AcceptAnswerCommand closes the window with the chosen button, and the static methods create an
 * instance and show it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers.Commands;
using Obbelix.Wpf.Themes.Controls.Dialogs.Base;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Message
{
    /// <summary>
    ///     Логика взаимодействия для MessageDialog.xaml
    /// </summary>
    public class MessageDialog : Dialog<MessageDialogButton>
    {
        #region Constructors

        private MessageDialog(string question, string title, MessageDialogIcon icon, MessageDialogButtons answers,
                              MessageDialogButton defaultAnswer = MessageDialogButton.None)
        {
            // Null, empty and whitespace-only questions are all rejected.
            if (String.IsNullOrWhiteSpace(question))
                throw new ArgumentException("Вопрос не может быть пустым", "question");

            Title = title;
            Message = question;
            Icon = icon;
            FocusedButton = defaultAnswer;

            var buttons = new List<MessageDialogButton>();
            // A button is kept when all of its bits are set in answers, so a mask combining two
            // buttons yields those two, in the order Enum.GetValues returns them.
            foreach (object answerObject in Enum.GetValues(typeof (MessageDialogButton)))
            {
                var answerInt = (int) answerObject;
                if ((answerInt & (int) answers) == answerInt)
                    buttons.Add((MessageDialogButton) answerObject);
            }
            Answers = buttons;
            // A default answer that is not among the buttons falls back to the first one. This
            // requires at least one button to match the mask, otherwise Answers[0] throws.
            if (!Answers.Contains(FocusedButton))
                FocusedButton = Answers[0];

            AcceptAnswerCommand = new RelayCommand(AcceptAnswer);

            // Replaces the content set by the base constructor. The window's DataContext still
            // refers to this instance.
            _window.Content = new MessageDialogContent {DataContext = this};
        }

        #endregion

        #region Fields, properties

        public string Message { get; }

        public MessageDialogIcon Icon { get; }

        public IReadOnlyList<MessageDialogButton> Answers { get; }

        public MessageDialogButton FocusedButton { get; }

        public RelayCommand AcceptAnswerCommand { get; }

        #endregion

        #region Methods

        private void AcceptAnswer()
        {
            // The pressed button arrives as the command parameter. A missing parameter throws, and
            // the cast requires a MessageDialogButton value.
            object answerObject = RelayCommandHelper.GetParameter(AcceptAnswerCommand);
            if (answerObject == null)
                throw new ArgumentNullException("param");

            var buttons = (MessageDialogButton)answerObject;

            Close(buttons);
        }

        /// <summary>
        /// Closing is allowed only when Cancel is offered or Ok is the sole button. Otherwise the
        /// request is ignored and the user has to pick an answer. A forced close stores no answer,
        /// so ShowDialog returns the base default.
        /// </summary>
        public override void ForceClose()
        {
            if (Answers.Contains(MessageDialogButton.Cancel))
                base.ForceClose();

            if (Answers.Count == 1 && Answers[0] == MessageDialogButton.Ok)
                base.ForceClose();
        }

        public static MessageDialogButton Show(string question,
                                               string title,
                                               MessageDialogIcon icon,
                                               MessageDialogButtons answers,
                                               MessageDialogButton defaultAnswer = MessageDialogButton.None)
        {
            return new MessageDialog(question,
                                     title,
                                     icon,
                                     answers,
                                     defaultAnswer).ShowDialog();
        }

        /// <summary>
        /// These helpers show a single Ok button and discard the result.
        /// </summary>
        public static void ShowError(string question, string title)
        {
            new MessageDialog(question, title, MessageDialogIcon.Error, MessageDialogButtons.Ok).ShowDialog();
        }

        public static void ShowInfo(string question, string title)
        {
            new MessageDialog(question, title, MessageDialogIcon.Info, MessageDialogButtons.Ok).ShowDialog();
        }

        public static void ShowWarning(string question, string title)
        {
            new MessageDialog(question, title, MessageDialogIcon.Warning, MessageDialogButtons.Ok).ShowDialog();
        }

        public static void ShowSuccess(string question, string title)
        {
            new MessageDialog(question, title, MessageDialogIcon.Success, MessageDialogButtons.Ok).ShowDialog();
        }

        #endregion
    }
}
