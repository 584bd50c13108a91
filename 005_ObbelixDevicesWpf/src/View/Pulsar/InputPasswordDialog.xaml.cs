/*
 * A modal password dialog. Show loads the given value into a private view model, shows the window
 * and copies the edited value back only when the dialog reports success. Submit sets DialogResult
 * to true and then closes; Cancel only closes.
 */
#region Usings

using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

#endregion

namespace Obbelix.Devices.Wpf.View.Pulsar
{
    public sealed partial class InputPasswordDialog
    {
        #region Methods

        /// <summary>
        /// On false the ref argument keeps its input value, so callers can test the result and use
        /// password without a second copy.
        /// </summary>
        public static bool Show(ref uint password)
        {
            var dialog = new InputPasswordDialog();
            dialog.model.Password = password;
            if (!WindowHelper.ShowDialogExt(dialog))
                return false;
            password = dialog.model.Password;
            return true;
        }

        #endregion

        #region Constructors

        private InputPasswordDialog()
        {
            InitializeComponent();
            // The view model is both the binding source and the object Show reads the password
            // from.
            DataContext = model = new ViewModel(this);
        }

        #endregion

        #region Data

        private readonly ViewModel model;

        #endregion

        #region ViewModel type

        private sealed class ViewModel : BaseViewModel<System.Windows.Window>
        {
            private uint password;

            public ViewModel(System.Windows.Window parent) : base(parent)
            {
                SubmitCommand = new RelayCommand(() =>
                {
                    parent.DialogResult = true;
                    parent.Close();
                });
                CancelCommand = new RelayCommand(parent.Close);
            }

            public uint Password
            {
                get => password;
                set
                {
                    // Property change is raised only when the value really differs, which avoids
                    // redundant binding updates.
                    if (password == value) return;
                    password = value;
                    DoPropertyChanged();
                }
            }

            public ICommand SubmitCommand { get; private set; }
            public ICommand CancelCommand { get; private set; }
        }

        #endregion
    }
}
