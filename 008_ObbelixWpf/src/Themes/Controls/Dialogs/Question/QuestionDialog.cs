/*
 * Asks a question with a set of answer buttons and gives back the chosen answer's text as the
 * dialog's string result. The constructor checks its inputs and sets the window content to a
 * QuestionDialogContent whose data context is this dialog. It also wraps each answer string with
 * flags for the default and cancel answers. The view runs AcceptAnswerCommand with the answer
 * text, and AcceptAnswer passes that text to Close.
 */
using System;
using System.Windows;
using Obbelix.Helpers.Commands;
using Obbelix.Wpf.Themes.Controls.Dialogs.Base;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Question {
    public class QuestionDialog : Dialog<string> {
        public const string YES = "Да";
        public const string NO  = "Нет";

        public class BindableAnswer {
            public bool IsDefault { get; set; }
            public bool IsCancel { get; set; }
            public string Content { get; set; } = String.Empty;
        }

        #region Binding

        public string Question { get; }

        public BindableAnswer[] Answers { get; }

        /// <summary>
        /// The index parameters default to -1, which matches no answer. For example, with answers
        /// (YES, NO) and defaultAnswerIndex 1, only the second answer gets IsDefault.
        /// </summary>
        public QuestionDialog(string question, string title,
            int defaultAnswerIndex = -1, int cancelAnswerIndex = -1, int focusedAnswerIndex = 0, params string[] answers) {

            if (String.IsNullOrWhiteSpace(question)) {
                throw new ArgumentException("Вопрос не может быть пустым", nameof(question));
            }
            if (answers.Length == 0) {
                throw new ArgumentException("Дайте пользователю хотя бы один вариант ответа", nameof(answers));
            }

            _window.Content = new QuestionDialogContent() { DataContext = this };
            Title = title;
            Question = question;

            FocusedAnswerIndex = focusedAnswerIndex;

            Answers = new BindableAnswer[answers.Length];
            for (int i = 0; i < answers.Length; i++) {
                Answers[i] = new BindableAnswer() {
                    Content = answers[i],
                    IsDefault = (i == defaultAnswerIndex),
                    IsCancel = (i == cancelAnswerIndex)
                };
            }

            AcceptAnswerCommand = new RelayCommand(AcceptAnswer, null);

            // Answers is filled after the content's DataContext was set, so this notification lets
            // bindings pick up the finished array.
            OnPropertyChanged(nameof(Answers));
        }

        public int FocusedAnswerIndex { get; }

        public RelayCommand AcceptAnswerCommand { get; }

        private void AcceptAnswer() {
            // The answer arrives as the parameter RelayCommand recorded, not as a method argument.
            // A null parameter throws here.
            var suggestion = AcceptAnswerCommand.LastParameter;
            if (suggestion == null) {
                throw new ArgumentNullException("param");
            }

            // The parameter must be a string; any other type fails this cast.
            var text = (string)suggestion;
            Close(text);
        }

        #endregion
    }
}
