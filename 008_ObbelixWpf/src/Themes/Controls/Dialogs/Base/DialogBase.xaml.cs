/*
 * Base for modal dialogs whose view model is also the content and data context of its own
 * DialogWindow. ShowDialog blocks until the window closes and returns the value that Close(result)
 * stored. Closing through ForceClose or the window itself leaves the earlier value, which is
 * default(T) on a fresh instance.
 */
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Wpf.Themes.Controls.Dialogs.Base
{
    public abstract class Dialog<T> : BaseViewModel
    {
        protected T _dialogResult;
        protected readonly DialogWindow _window = new DialogWindow();

        #region Constructors

        public Dialog()
        {
            _window.Content = this;
            _window.DataContext = this;
            ForceClosingCommand = new RelayCommand(ForceClose);
        }

        #endregion

        #region Fields, properties

        public string Title
        {
            get { return _window.Title; }
            // A null title is stored as an empty string.
            set { _window.Title = value ?? ""; }
        }

        public RelayCommand ForceClosingCommand { get; }

        #endregion

        #region Methods

        public virtual void ForceClose()
        {
            _window.Close();
        }

        public virtual T ShowDialog()
        {
            // Setting the main window as Owner keeps the dialog in front of it.
            _window.Owner = AppHelper.Current.MainWindow;
            _window.ShowDialog();
            return _dialogResult;
        }

        protected void Close(T result)
        {
            _dialogResult = result;
            _window.Close();
        }

        #endregion
    }
}
